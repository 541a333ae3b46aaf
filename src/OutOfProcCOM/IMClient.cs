/*
 * Presents the local user to the Office integration host as a signed-in client whose identity
 * comes from the WebSocket server. Construction connects the shared socket, attaches
 * HandleWebSocketMessage and sends a myself request with requestId 0; the reply arrives later on
 * the receive loop and fills _self, after which Uri and Self report that contact. Until then Self
 * is null and Uri returns an empty string. SignIn can also set the identity directly from a URI
 * and raises OnStateChanged, and the Raise helpers fire the declared COM events with this object
 * as sender.
 */
using Microsoft.Office.Uc;
using MyWebSocket;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Contract;

namespace OutOfProcCOM
{
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(_ILyncClientEvents))]
    public class IMClient
        : Client, LyncClient,  ILyncClient
    {
        /// <summary>
        /// Null until the myself reply is handled or SignIn is given a URI; it is assigned from the
        /// receive loop as well as from COM calls.
        /// </summary>
        private Self _self;
        /// <summary>
        /// Starts as SignedIn, so State reports signed in even before SignIn is called.
        /// </summary>
        private ClientState _clientState = ClientState.SignedIn;
        /// <summary>
        /// Created once per IMClient and returned unchanged by the ContactManager and
        /// ConversationManager getters.
        /// </summary>
        private ContactManager _contactManager = new IMContactManager();
        private ConversationManager _conversationManager = new IMConversationManager();
        /// <summary>
        /// The same object every IMClient and IMAutomation uses, so one connection and one set of
        /// message subscribers are shared.
        /// </summary>
        private MyWebSocketClient _MyWebSocketClient = MyWebSocketClient.Instance;
        public IMClient()
        {
            Trace.WriteLine("IMClient()");
            // Wait blocks construction until the connect and send complete, not until the reply
            // comes; connect and send errors are traced inside the client, but an invalid
            // WebSocketUri.Value would surface here wrapped in an AggregateException.
            InitializeAsync().Wait();
        }
        /// <summary>
        /// Only a top-level reply whose requestId is 0 sets _self; every other message is traced
        /// and ignored. A message it cannot read is traced too, so nothing escapes into the receive
        /// loop.
        /// </summary>
        private void HandleWebSocketMessage(string message)
        {
            // Handle received WebSocket messages here
            Trace.WriteLine("IMClient received message: " + message);
            // Every subscribed IMClient receives every message, so one requestId 0 reply sets
            // _self on each instance still waiting.
            try
            {
                using JsonDocument doc = JsonDocument.Parse(message);
                // Check if the 'requestId' property exists
                if (
                        doc.RootElement.TryGetProperty("requestId", out var requestIdProperty) 
                        && requestIdProperty.GetInt32() == 0
                )
                {
                    // If email is missing, or requestId is not a 32-bit integer, the exception
                    // lands in the catch below and the handler stays attached, so a later
                    // requestId 0 reply can still set _self.
                    JsonElement email = doc.RootElement.GetProperty("email");
                    string myemail = email.GetString() ?? "";
                    // For example, email "x" gives the contact URI "sip:x", which the Uri getter
                    // turns back into "x".
                    _self = new IMSelf(new IMContact("sip:" + myemail));
                    // Unsubscribing after the first good reply keeps later requestId 0 messages
                    // from replacing _self.
                    _MyWebSocketClient.OnMessageReceived -= HandleWebSocketMessage;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error deserializing JSON: " + ex.Message);
            }
        }
        /// <summary>
        /// The order is connect, attach the handler, then send, so the reply cannot arrive before
        /// the handler is there to see it.
        /// </summary>
        private async Task InitializeAsync()
        {
            // Connect to the WebSocket server
            await _MyWebSocketClient.ConnectAsync(new Uri(WebSocketUri.Value));

            // send request for login status
            var request = new
            {
                action = "myself"
            };
            // requestId 0 is the value HandleWebSocketMessage looks for; the text sent is
            // {"body":{"action":"myself"},"requestId":0}.
            var message = new { body = request, requestId = 0 };
            _MyWebSocketClient.OnMessageReceived += HandleWebSocketMessage;
            // If ConnectAsync failed, this send is dropped because the socket is not open, so no
            // reply comes and _self stays null.
            await _MyWebSocketClient.SendAsync(JsonSerializer.Serialize(message));
            Trace.WriteLine($"Send request: {message}");
        }

        public AsynchronousOperation SignIn(
            string _userUri,
            string _domainAndUsername,
            string _password,
            [IUnknownConstant] object _CommunicatorClientCallback,
            object _state)
        {

            Trace.WriteLine("ILyncClient.SignIn()");
            // Captured before the change so the event carries both states; starting from the
            // default, both are SignedIn.
            ClientState previousClientState = _clientState;
            _clientState = ClientState.SignedIn;

            var eventData = new IMClientStateChangedEventData(previousClientState, _clientState);
            // A null URI leaves the current _self as it is, whether it came from the myself reply
            // or an earlier SignIn.
            if (_userUri != null)
            {
                // Replaces any identity set by the WebSocket reply; a reply arriving later can
                // still overwrite it while the handler is attached.
                _self = new IMSelf(IMContact.BuildContact(_userUri));
            }
            // Raised directly, with the same null check that RaiseOnStateChangedEvent performs.
            OnStateChanged?.Invoke(this, eventData);

            // Synchronous return
            var asynchronousOperation = new MyAsyncOperation();
            // Done is called with 0 (uint.MinValue) before the operation is handed back.
            asynchronousOperation.Done(uint.MinValue);
            return asynchronousOperation;
        }

        public AsynchronousOperation SignOut(
            [IUnknownConstant] object _CommunicatorClientCallback,
            object _state)
        {

            Trace.WriteLine("ILyncClient.SignOut() - NotImplementedException");
            throw new NotImplementedException();
        }

        public ApplicationRegistration CreateApplicationRegistration(
            string _appGuid,
            string _appName)
        {

            Trace.WriteLine("ILyncClient.CreateApplicationRegistration() - NotImplementedException");
            throw new NotImplementedException();
        }

        public AsynchronousOperation Initialize(
            string _clientName,
            string _version,
            string _clientShortName,
            string _clientNameAbbreviation,
            string _clientLongName,
            SupportedFeatures _supportedFeatures,
            [IUnknownConstant] object _CommunicatorClientCallback,
            object _state)
        {
            Trace.WriteLine("ILyncClient.Initialize() - NotImplementedException");
            throw new NotImplementedException();
        }

        public AsynchronousOperation Shutdown(
            [IUnknownConstant] object _CommunicatorClientCallback,
            object _state)
        {

            Trace.WriteLine("ILyncClient.Shutdown() - NotImplementedException");
            throw new NotImplementedException();
        }

        #region ILyncClient Members

        public ClientType Type
        {
            get
            {
                Trace.WriteLine("ILyncClient.Type");
                // Reported as Outlook whatever the state.
                return ClientType.Outlook;
            }
        }

        public ClientState State
        {
            get
            {
                Trace.WriteLine($"ILyncClient.State => {_clientState}");
                return _clientState;
            }
        }

        public string Uri
        {
            get
            {
                try
                {
                    // Strips the 4-character "sip:" prefix, so "sip:x" becomes "x". Before _self
                    // is set the access throws NullReferenceException, which the catch turns into
                    // an empty string.
                    string uri = _self.Contact.Uri.Substring("sip:".Length);
                    Trace.WriteLine("ILyncClient.Uri => " + uri);
                    return uri;
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"ILyncClient.Uri error => {e}");
                    return "";
                }
            }
        }

        public Self Self
        {
            get
            {
                // Returns null while the identity is still unknown.
                Trace.WriteLine($"ILyncClient.Self => {_self}");
                return _self;
            }
        }

        public ContactManager ContactManager
        {
            get
            {
                Trace.WriteLine($"ILyncClient.ContactManager => {_contactManager}");
                return _contactManager;
            }
        }

        public ConversationManager ConversationManager
        {
            get
            {
                Trace.WriteLine($"ILyncClient.ConversationManager => {_conversationManager}");
                return _conversationManager;
            }
        }

        public ConferenceScheduler ConferenceScheduler
        {
            get
            {
                Trace.WriteLine("ILyncClient.ConferenceScheduler - NotImplementedException");
                throw new NotImplementedException();
            }
        }

        public SignInConfiguration SignInConfiguration
        {
            get
            {
                Trace.WriteLine("ILyncClient.SignInConfiguration - NotImplementedException");
                throw new NotImplementedException();
            }
        }

        public LyncClientCapabilityTypes Capabilities
        {
            get
            {
                Trace.WriteLine("ILyncClient.Capabilities - NotImplementedException");
                throw new NotImplementedException();
            }
        }

        public DeviceManager DeviceManager
        {
            get
            {
                Trace.WriteLine("ILyncClient.DeviceManager - NotImplementedException");
                throw new NotImplementedException();
            }
        }

        public DelegatorClient[] DelegatorClients
        {
            get
            {
                Trace.WriteLine("ILyncClient.DelegatorClients - NotImplementedException");
                throw new NotImplementedException();
            }
        }

        public Utilities Utilities
        {
            get
            {
                Trace.WriteLine("ILyncClient.Utilities - NotImplementedException");
                throw new NotImplementedException();
            }
        }

        public bool InSuppressedMode
        {
            get
            {
                Trace.WriteLine("ILyncClient.InSuppressedMode");
                return false;
            }
        }

        #endregion

        #region _ILyncClientEvents_Event Members

        /// <summary>
        /// Raised by SignIn as well as by RaiseOnStateChangedEvent.
        /// </summary>
        public event _ILyncClientEvents_OnStateChangedEventHandler OnStateChanged;

        public event _ILyncClientEvents_OnNotificationReceivedEventHandler OnNotificationReceived;

        public event _ILyncClientEvents_OnCredentialRequestedEventHandler OnCredentialRequested;

        public event _ILyncClientEvents_OnSignInDelayedEventHandler OnSignInDelayed;

        public event _ILyncClientEvents_OnCapabilitiesChangedEventHandler OnCapabilitiesChanged;

        public event _ILyncClientEvents_OnDelegatorClientAddedEventHandler OnDelegatorClientAdded;

        public event _ILyncClientEvents_OnDelegatorClientRemovedEventHandler OnDelegatorClientRemoved;

        #endregion

        #region Event Callbacks

        /// <summary>
        /// Each Raise helper fires its event with this object as sender when at least one handler
        /// is attached, and does nothing otherwise.
        /// </summary>
        internal void RaiseOnStateChangedEvent(ClientStateChangedEventData eventData)
        {
            if (OnStateChanged != null)
            {
                OnStateChanged(this, eventData);
            }
        }

        internal void RaiseOnNotificationReceivedEvent(LyncClientNotificationReceivedEventData eventData)
        {
            if (OnNotificationReceived != null)
            {
                OnNotificationReceived(this, eventData);
            }
        }

        internal void RaiseOnCredentialRequestedEvent(CredentialRequestedEventData eventData)
        {
            if (OnCredentialRequested != null)
            {
                OnCredentialRequested(this, eventData);
            }
        }

        internal void RaiseOnSignInDelayedEvent(SignInDelayedEventData eventData)
        {
            if (OnSignInDelayed != null)
            {
                OnSignInDelayed(this, eventData);
            }
        }

        internal void RaiseOnCapabilitiesChangedEvent(PreferredCapabilitiesChangedEventData eventData)
        {
            if (OnCapabilitiesChanged != null)
            {
                OnCapabilitiesChanged(this, eventData);
            }
        }

        internal void RaiseOnDelegatorClientAdded(DelegatorClientCollectionEventData eventData)
        {
            if (OnDelegatorClientAdded != null)
            {
                OnDelegatorClientAdded(this, eventData);
            }
        }

        internal void RaiseOnDelegatorClientRemoved(DelegatorClientCollectionEventData eventData)
        {
            if (OnDelegatorClientRemoved != null)
            {
                OnDelegatorClientRemoved(this, eventData);
            }
        }

        #endregion
    }
}
