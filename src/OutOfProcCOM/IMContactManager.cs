/*
 * Keeps one IMContact per SIP uri in a concurrent cache and keeps their presence in line with JSON
 * push messages from the websocket client. Construction blocks until InitializeAsync has
 * connected, started a periodic connection check and attached the message handler. COM callers
 * reach the cache through GetContactByUri and Lookup. Both prefix "sip:" and go through
 * LookupContact, so a contact is created on first request and reused after that. A presence_update
 * message finds its contact by building the same uri form from its username, writes only the
 * fields that differ and raises one change event naming them. Most other IContactManager members
 * trace the call and throw NotImplementedException.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.Office.Uc;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Collections.Concurrent;
using MyWebSocket;
using System.Threading.Tasks;
using System.Text.Json;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Net.WebSockets;
using System.Threading;
using System.Diagnostics;

namespace OutOfProcCOM
{
    /// <summary>
    /// Contact manager exposed to the Office client over COM.
    /// 
    /// NOTE: Keeps one contact object per SIP uri and updates the presence of those contacts
    ///         from the notifications received over the websocket connection.
    /// </summary>
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(_IContactManagerEvents))]
    public class IMContactManager : ContactManager, IContactManager, _IContactManagerEvents_Event
    {
        // DO NOT remove this constructor. The underlying marshalling classes expect to have the constructor there
        // for their use. If it is removed, you'll get file load errors while trying to run an OOP COM client.

		// The key of this dictionary is the SIP uri of the contact, which should look like sip:user@domain. The value should be the contact object. 
		private ConcurrentDictionary<string, IMContact> _contacts = new ConcurrentDictionary<string, IMContact>();
        /// <summary>
        /// Obtained from MyWebSocketClient.Instance rather than constructed here. The connect call
        /// and the message handler in InitializeAsync therefore act on whatever object that
        /// property returns, which may be shared with other instances.
        /// </summary>
        MyWebSocketClient _WebsocketClient = MyWebSocketClient.Instance;
        /// <summary>
        /// Kept in a field so the timer stays reachable; a System.Threading.Timer with no remaining
        /// reference can be garbage collected and stop firing.
        /// </summary>
        private Timer _connectionCheckTimer;


        public IMContactManager() : base()
        {
            // write an init statement to Trace
            Trace.WriteLine("IMContactManager()");
            // Blocks the constructor until connection and handler setup finish. A failure in
            // ConnectAsync comes out of the constructor wrapped in an AggregateException, so the
            // object is never handed to the COM client.
            InitializeAsync().Wait();
        }
        /// <summary>
        /// The client is connected first, then the check timer is started, and only then is the
        /// message handler attached, so notifications are processed only once all three steps have
        /// run.
        /// </summary>
        private async Task InitializeAsync()
        {
            // Connect to the WebSocket server
            await _WebsocketClient.ConnectAsync(new Uri(Contract.WebSocketUri.Value));
            // Both the first check and each repeat come after CheckWebSocketConnectionInterval. The
            // timer callback is async void, so an exception thrown by CheckConnection is not
            // observed here.
            _connectionCheckTimer = new System.Threading.Timer(async (state) =>
            {
                await _WebsocketClient.CheckConnection();
            }, null, Contract.Constants.CheckWebSocketConnectionInterval, Contract.Constants.CheckWebSocketConnectionInterval);
            Trace.WriteLine("IMContactManager connected to websocket server");
            // Every incoming message goes through this handler. A message that lacks
            // notification_type, or carries any other type, falls through without effect. A
            // presence_update message changes a contact only if the cache already holds one for
            // the derived uri.
            _WebsocketClient.OnMessageReceived += (message) =>
            {
                Trace.WriteLine("ContactManager received notification from CalvoVik: " + message);
                try
                {
                    // The using declaration disposes the document when the handler returns; every
                    // value needed later is copied out as a string before that.
                    using var push_notification = JsonDocument.Parse(message);
                    // TryGetProperty lets messages without a type pass quietly. The later
                    // GetProperty calls for username, show, name and status throw
                    // KeyNotFoundException when the field is missing, and that exception is caught
                    // below and only traced.
                    if (push_notification.RootElement.TryGetProperty("notification_type", out var notification_type_property))
                    {
                        var notification_type = notification_type_property.GetString();
                        if (notification_type == "presence_update")
                        {
                            var username = push_notification.RootElement.GetProperty("username").GetString();
                            // The key must equal the string stored by LookupContact exactly,
                            // because the dictionary uses the default case-sensitive comparer.
                            // Example: username "jdoe" gives "sip:jdoe@" followed by the fixed
                            // domain, and a contact looked up with different casing stays
                            // unmatched. A JSON null username becomes an empty segment in the
                            // concatenation.
                            string contactSipUri = "sip:" + username + "@garleto.com";
                            Trace.WriteLine("Listing all contacts in OnMessageReceived event");
                            foreach (KeyValuePair<string, IMContact> entry in _contacts)
                            {
                                Trace.WriteLine($"Key: {entry.Key}, Value: {entry.Value}");
                            }
                            Trace.WriteLine("Looking for contact: " + contactSipUri);
                            if (_contacts != null && _contacts.ContainsKey(contactSipUri))
                            {
                                var contact = _contacts[contactSipUri];
                                // A JSON null yields null. A number or other non-string value
                                // makes GetString throw InvalidOperationException, which the catch
                                // handles.
                                var availability = push_notification.RootElement.GetProperty("show").GetString();
                                // Each case of the switch below assigns all four variables, so
                                // these starting values never survive it.
                                var availability_code = ContactAvailability.Offline;
                                var activityValue = "off-work";
                                var activityIdValue = "Offline";
                                var attributionValue = "Offline";
                                // Maps "show" to an availability code plus three presence strings.
                                // "chat" and the empty string both count as Free/"online", and
                                // "busy", "dnd", "away" and "brb" each have their own entry.
                                // Anything else, including null or a value such as "xa", falls to
                                // the default and marks the contact Offline. Matching is exact, so
                                // "Busy" is also Offline.
                                switch (availability)
                                {
                                    case "chat":
                                    case "":
                                        availability_code = ContactAvailability.Free;
                                        activityValue = "online";
                                        activityIdValue = "Free";
                                        attributionValue = "Available";
                                        break;
                                    case "busy":
                                        availability_code = ContactAvailability.Busy;
                                        activityValue = "busy";
                                        activityIdValue = "Busy";
                                        attributionValue = "Busy";
                                        break;
                                    case "dnd":
                                        availability_code = ContactAvailability.DoNotDisturb;
                                        activityValue = "do-not-disturb";
                                        activityIdValue = "DoNotDisturb";
                                        attributionValue = "Do not disturb";
                                        break;
                                    case "away":
                                        availability_code = ContactAvailability.Away;
                                        activityValue = "away";
                                        activityIdValue = "Away";
                                        attributionValue = "Away";
                                        break;
                                    case "brb":
                                        availability_code = ContactAvailability.BeRightBack;
                                        activityValue = "be-right-back";
                                        activityIdValue = "BeRightBack";
                                        attributionValue = "Be right back";
                                        break;
                                    default:
                                        availability_code = ContactAvailability.Offline;
                                        activityValue = "off-work";
                                        activityIdValue = "Offline";
                                        attributionValue = "Offline";
                                        break;
                                }
                                // Each comparison below appends one information type to this list
                                // only when its value actually changes.
                                List<ContactInformationType> changedInformationTypes = new List<ContactInformationType>();
                                // Get contact/presence information of this contact before update
                                string displayName = push_notification.RootElement.GetProperty("name").GetString();
                                string personalNote = push_notification.RootElement.GetProperty("status").GetString();
                                // By this point show, name and status have all been read. A
                                // message missing one of them aborts in the catch before any
                                // setter runs, so the contact is not left partly updated.
                                var currentAvailabilityCode = contact.GetPresenceAvailabilityCode();
                                var currentActivity = contact.GetPresenceActivity();
                                var currentDisplayName = contact.GetDisplayName();
                                var currentActivityId = contact.GetPresenceActivityId();
                                var currentPersonalNote = contact.GetPresencePersonalNote();
                                var currentAttributionValue = contact.GetPresenceAttribution();
                                // Update contact/presence information
                                
                                if (availability_code != currentAvailabilityCode)
                                {
                                    Trace.WriteLine($"Get new presence availability code {availability_code}, old one is {currentAvailabilityCode}");
                                    contact.SetPresenceAvailabilityCode(availability_code);
                                    changedInformationTypes.Add(ContactInformationType.AvailabilityNumeric);
                                }

                                // String != compares contents, not references; a null from the
                                // message against a null current value counts as unchanged.
                                if (activityValue != currentActivity)
                                {
                                    Trace.WriteLine("Get new presence activity " + activityValue + ", old one is " + currentActivity);
                                    contact.SetPresenceActivity(activityValue);
                                    changedInformationTypes.Add(ContactInformationType.Activity);
                                }
                                if (activityIdValue != currentActivityId)
                                {
                                    Trace.WriteLine("Get new presence activity ID " + activityIdValue + ", old one is " + currentActivityId);
                                    contact.SetPresenceActivityId(activityIdValue);
                                    changedInformationTypes.Add(ContactInformationType.ActivityId);
                                }
                                // Display name and personal note are copied straight from the
                                // message, null included. The four presence values come only from
                                // the switch table.
                                if (displayName != currentDisplayName) {
                                    Trace.WriteLine("Get new presence display name " + displayName + ", old one is " + currentDisplayName);
                                    contact.SetDisplayName(displayName);
                                    changedInformationTypes.Add(ContactInformationType.DisplayName);
                                }
                                if (personalNote != currentPersonalNote)
                                {
                                    Trace.WriteLine("Get new presence personal note " + personalNote + ", old one is " + currentPersonalNote);
                                    contact.SetPresencePersonalNote(personalNote);
                                    changedInformationTypes.Add(ContactInformationType.PersonalNote);
                                }
                                if (attributionValue != currentAttributionValue)
                                {
                                    Trace.WriteLine("Get new presence attribution " + attributionValue + ", old one is " + currentAttributionValue);
                                    contact.SetPresenceAttribution(attributionValue);
                                    changedInformationTypes.Add(ContactInformationType.PresenceAttribution);
                                }

                                // Example: an "away" message for a contact already Away with the
                                // same name and status leaves the list empty, so no event is
                                // raised for the repeat. Otherwise one RaiseContactInfoChange call
                                // carries every changed type at once. When only the availability
                                // moved, that is AvailabilityNumeric, Activity, ActivityId and
                                // PresenceAttribution.
                                ContactInformationType[] infoTypes = changedInformationTypes.ToArray();
                                if (infoTypes.Length > 0)
                                {
                                    Trace.WriteLine($"IMContactManager: Contact information changed data {infoTypes}");
                                    contact.RaiseContactInfoChange(infoTypes);
                                }
                            }
                            else
                            {
                                Trace.WriteLine("No contact with email " + contactSipUri + " found");
                            }
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    // Catches parse errors, missing or wrongly typed fields and anything thrown by
                    // the contact's setters or its change event, so no exception escapes into the
                    // websocket client. Setters that already ran before a throw are not rolled
                    // back.
                    Trace.WriteLine($"IContactManager failed to parse JSON: {ex}");
                }
            };
        }

        // Helper function to Lookup a contact based on a url.
        // If the url matches an existing Contact, return the existing Contact object,
        // otherwise create a new Contact object. If we can't create a new Contact,
        // return null
        public IMContact LookupContact(string uri)
        {
            Trace.WriteLine("Lookup contact for uri: " + uri);
            // Stays null only when the try block throws. This happens, for example, when uri is
            // null, since ConcurrentDictionary rejects null keys, or when the IMContact
            // constructor throws.
            IMContact contact = null;
            try
            {
				if (_contacts != null && _contacts.ContainsKey(uri))
				{
					Trace.WriteLine($"IMContactManager found existing contact");
					contact = _contacts[uri];
				}
				else
				{
					Trace.WriteLine("IMContactManager: there is no existing contact, creating one...");
                    // Any unseen string becomes a new cached entry, even a uri that no presence
                    // notification will ever produce. Entries are never removed in this class.
                    contact = new IMContact(uri);
					_contacts.TryAdd(uri, contact);
				}

            }
            catch (Exception e)
            {
                Trace.WriteLine("Lookup contact for url:" + uri + " failed: " + e.Message);
            }
            Trace.WriteLine("List all existing contacts:");
            // Enumerating a ConcurrentDictionary does not throw when the notification handler or
            // another lookup changes it at the same time. The loop may or may not show changes
            // made while it runs.
            foreach (KeyValuePair<string, IMContact> entry in _contacts)
            {
                Trace.WriteLine($"Key: {entry.Key}, Value: {entry.Value}");
            }
            return contact;
        }
        #region IContactManager implementation
        Contact IContactManager.GetContactByUri(string _contactUri)
        {
            Trace.WriteLine("IContactManager.GetContactByUri(" + _contactUri + ")");
            // The COM caller passes the address without a scheme, so "user@domain" becomes
            // "sip:user@domain". That is the form used as the cache key and built by the
            // notification handler.
            return LookupContact("sip:" + _contactUri);
        }

        /// <summary>
        /// Runs synchronously: OnLookup receives the found or new contact before this method
        /// returns, and the returned operation already reports completion. _state must be a boxed
        /// UInt32 and the callback must implement _IContactsAndGroupsCallback, otherwise the casts
        /// throw InvalidCastException. A null _state throws NullReferenceException in the first
        /// trace line.
        /// </summary>
        AsynchronousOperation IContactManager.Lookup(string _lookupString, object _contactsAndGroupsCallback, object _state)
        {
            Trace.WriteLine($"IContactManager.Lookup({_lookupString}, {_contactsAndGroupsCallback}, {_state}: {_state.GetType()})");
            Trace.WriteLine($"\t_contactsAndGroupsCallback is _IContactsAndGroupsCallback? {_contactsAndGroupsCallback is _IContactsAndGroupsCallback}");
            Trace.WriteLine($"\t_state is UInt32? {_state is UInt32}");
            _IContactsAndGroupsCallback cCallback = (_IContactsAndGroupsCallback)_contactsAndGroupsCallback;
            MyAsyncOperation ret = new MyAsyncOperation();
            // Done runs before the callback, so the operation handed to OnLookup already carries
            // the caller's state in AsyncState.
            ret.Done((UInt32)_state);
            cCallback.OnLookup(this, LookupContact("sip:" + _lookupString), ret);
            return ret;
        }

        ContactSubscription IContactManager.CreateSubscription()
        {
            Trace.WriteLine("IContactManager.CreateSubscription()");
            // Each call returns a fresh MyContactSubscription, which keeps no link to this manager
            // or its cache.
            return new MyContactSubscription();
        }

        AsynchronousOperation IContactManager.Search(string _searchString, SearchProviders _providers, SearchFields _searchFields, SearchOptions _searchOptions, uint _maxResults, object _contactsAndGroupsCallback, object _state)
        {
            Trace.WriteLine("IContactManager.Search(" + _searchString + ", ...) - NotImplementedException");
            throw new NotImplementedException();
        }

        AsynchronousOperation IContactManager.RemoveContactFromAllGroups(Contact _contact, object _contactsAndGroupsCallback, object _state)
        {
            Trace.WriteLine($"IContactManager.RemoveContactFromAllGroups({_contact})");
            throw new NotImplementedException();
        }

        string IContactManager.GetSearchProviderID(SearchProviders _provider)
        {
            Trace.WriteLine($"IContactManager.GetSearchProviderID({_provider})");
            throw new NotImplementedException();
        }

        AsynchronousOperation IContactManager.AddCustomGroup(string _customGroupName, object _contactsAndGroupsCallback, object _state)
        {
            Trace.WriteLine("IContactManager.AddCustomGroup(" + _customGroupName + ", ...)");
            throw new NotImplementedException();
        }

        AsynchronousOperation IContactManager.AddDistributionGroup(DistributionGroup _distributionGroup, object _contactsAndGroupsCallback, object _state)
        {
            Trace.WriteLine($"IContactManager.AddDistributionGroup({_distributionGroup}, ...)");
            throw new NotImplementedException();
        }

        AsynchronousOperation IContactManager.RemoveGroup(Group _group, object _contactsAndGroupsCallback, object _state)
        {
            Trace.WriteLine($"IContactManager.RemoveGroup({_group}, ...)");
            throw new NotImplementedException();
        }

        void IContactManager.SuspendSubscriptions()
        {
            Trace.WriteLine("IContactManager.SuspendSubscriptions()");
            throw new NotImplementedException();
        }

        void IContactManager.ResumeSubscriptions()
        {
            Trace.WriteLine("IContactManager.ResumeSubscriptions()");
            throw new NotImplementedException();
        }

        SearchFields IContactManager.GetSearchFields()
        {
            Trace.WriteLine("IContactManager.GetSearchFields()");
            throw new NotImplementedException();
        }

        SearchProviderStatusType IContactManager.GetSearchProviderStatus(SearchProviders _provider)
        {
            Trace.WriteLine($"IContactManager.GetSearchProviderStatus({_provider})");
            throw new NotImplementedException();
        }

        string IContactManager.GetExpertSearchQueryString(string _searchString)
        {
            Trace.WriteLine("IContactManager.GetExpertSearchQueryString(" + _searchString + ")");
            throw new NotImplementedException();
        }

        Contact IContactManager.GetSelfContact()
        {
            Trace.WriteLine("IContactManager.GetSelfContact()");
            throw new NotImplementedException();
        }

        Contact IContactManager.GetContactByTel(string _telUri)
        {
            Trace.WriteLine("IContactManager.GetContactByTel(" + _telUri + ")");
            throw new NotImplementedException();
        }

        GroupCollection IContactManager.Groups
        {
            get
            {
                // Each new collection builds its own IMGroup, whose three contacts are created
                // there and are not the objects held in this manager's cache.
                Trace.WriteLine("IContactManager.Groups");
                // A new collection is built on every access.
                return new IMGroupCollection();
            }
        }
        #endregion // #region IContactManager implementation

        #region _IContactManagerEvents implementation
        public event _IContactManagerEvents_OnGroupAddedEventHandler OnGroupAdded;
        public event _IContactManagerEvents_OnGroupRemovedEventHandler OnGroupRemoved;
        public event _IContactManagerEvents_OnSearchProviderStateChangedEventHandler OnSearchProviderStateChanged;
        #endregion // #region _IContactManagerEvents implementation
    }
}
