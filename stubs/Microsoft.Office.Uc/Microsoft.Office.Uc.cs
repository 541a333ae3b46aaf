// Stand-in for Office's type-library interop assembly Microsoft.Office.Uc, which no package
// registry serves. Declarations only, written from this project's callers: the interfaces,
// coclass interfaces, enums and delegates that the code names, with the members that it
// implements explicitly or calls. It carries no COM attributes and does no work of its own.
using System;

namespace Microsoft.Office.Uc
{
    #region Enums

    public enum OIInterface
    {
        OI_INTERFACE_CLIENT = 1,
        OI_INTERFACE_AUTOMATION = 2,
    }

    [Flags]
    public enum OIFeature
    {
        OIFeature_UNLISTED = 1,
        OIFeature_CLIENT = 2,
        OIFeature_AUTOMATION = 4,
    }

    [Flags]
    public enum AutomationModalities
    {
        InstantMessage = 1,
    }

    public enum ClientState
    {
        SignedIn = 1,
    }

    public enum ClientType
    {
        Outlook = 1,
    }

    public enum ContactAvailability
    {
        Free = 1,
        Busy,
        DoNotDisturb,
        Away,
        BeRightBack,
        Offline,
    }

    public enum ContactInformationType
    {
        ContactType = 1,
        Uris,
        Uri,
        DisplayName,
        AvailabilityNumeric,
        Activity,
        ActivityId,
        DefaultUris,
        PersonalNote,
        Photo,
        PresenceAttribution,
    }

    public enum ContactType
    {
        IM = 1,
    }

    public enum ContactSetting
    {
        None = 0,
    }

    public enum ContactEndpointType
    {
        WorkPhone = 1,
    }

    public enum GroupType
    {
        Custom = 1,
    }

    public enum UnifiedCommunicationType
    {
        IM = 1,
    }

    /// <summary>
    /// These enums declare no members here, so their values can only come from casting numbers. The
    /// enums of these names in the interop assembly declare named members.
    /// </summary>
    public enum ContactSubscriptionRefreshRate { }
    public enum ModalityTypes { }
    public enum AutomationModalitySettings { }
    public enum LyncClientCapabilityTypes { }
    public enum SupportedFeatures { }
    public enum SearchProviders { }
    public enum SearchFields { }
    public enum SearchOptions { }
    public enum SearchProviderStatusType { }
    public enum GroupAction { }
    public enum OrganizationStructureTypes { }
    public enum PublishableContactInformationType { }
    public enum SettingItemTypeInternal { }

    #endregion

    #region Office integration

    public interface IUCOfficeIntegration
    {
        string GetAuthenticationInfo(string _version);
        object GetInterface(string _version, OIInterface _interface);
        OIFeature GetSupportedFeatures(string _version);
    }

    public interface _IUCOfficeIntegrationEvents { }

    public delegate void _IUCOfficeIntegrationEvents_OnShuttingDownEventHandler();

    public interface _IUCOfficeIntegrationEvents_Event
    {
        event _IUCOfficeIntegrationEvents_OnShuttingDownEventHandler OnShuttingDown;
    }

    public interface UCOfficeIntegration : IUCOfficeIntegration, _IUCOfficeIntegrationEvents_Event { }

    #endregion

    #region Client

    public interface ILyncClient
    {
        AsynchronousOperation SignIn(string _userUri, string _domainAndUsername, string _password, object _CommunicatorClientCallback, object _state);
        ClientState State { get; }
        string Uri { get; }
        Self Self { get; }
        ContactManager ContactManager { get; }
    }

    public interface _ILyncClientEvents { }

    public delegate void _ILyncClientEvents_OnStateChangedEventHandler(Client _source, ClientStateChangedEventData _eventData);
    public delegate void _ILyncClientEvents_OnNotificationReceivedEventHandler(Client _source, LyncClientNotificationReceivedEventData _eventData);
    public delegate void _ILyncClientEvents_OnCredentialRequestedEventHandler(Client _source, CredentialRequestedEventData _eventData);
    public delegate void _ILyncClientEvents_OnSignInDelayedEventHandler(Client _source, SignInDelayedEventData _eventData);
    public delegate void _ILyncClientEvents_OnCapabilitiesChangedEventHandler(Client _source, PreferredCapabilitiesChangedEventData _eventData);
    public delegate void _ILyncClientEvents_OnDelegatorClientAddedEventHandler(Client _source, DelegatorClientCollectionEventData _eventData);
    public delegate void _ILyncClientEvents_OnDelegatorClientRemovedEventHandler(Client _source, DelegatorClientCollectionEventData _eventData);

    public interface _ILyncClientEvents_Event
    {
        event _ILyncClientEvents_OnStateChangedEventHandler OnStateChanged;
        event _ILyncClientEvents_OnNotificationReceivedEventHandler OnNotificationReceived;
        event _ILyncClientEvents_OnCredentialRequestedEventHandler OnCredentialRequested;
        event _ILyncClientEvents_OnSignInDelayedEventHandler OnSignInDelayed;
        event _ILyncClientEvents_OnCapabilitiesChangedEventHandler OnCapabilitiesChanged;
        event _ILyncClientEvents_OnDelegatorClientAddedEventHandler OnDelegatorClientAdded;
        event _ILyncClientEvents_OnDelegatorClientRemovedEventHandler OnDelegatorClientRemoved;
    }

    public interface Client : ILyncClient, _ILyncClientEvents_Event { }
    public interface LyncClient : ILyncClient, _ILyncClientEvents_Event { }

    public interface ClientStateChangedEventData
    {
        ClientState OldState { get; }
        ClientState NewState { get; }
    }

    public interface LyncClientNotificationReceivedEventData { }
    public interface CredentialRequestedEventData { }
    public interface SignInDelayedEventData { }
    public interface PreferredCapabilitiesChangedEventData { }
    public interface DelegatorClientCollectionEventData { }

    public interface ApplicationRegistration { }
    public interface ConferenceScheduler { }
    public interface SignInConfiguration { }
    public interface DeviceManager { }
    public interface DelegatorClient { }
    public interface Utilities { }

    #endregion

    #region Asynchronous operation

    public interface IAsynchronousOperation
    {
        void CancelOperation();
        object AsyncState { get; }
        int StatusCode { get; }
        bool IsCompleted { get; }
        bool IsSucceeded { get; }
        bool IsCancelable { get; }
        int DiagnosticCode { get; }
    }

    public interface AsynchronousOperation : IAsynchronousOperation { }

    #endregion

    #region Self

    public interface ISelf
    {
        Contact Contact { get; }
        Phone[] Phones { get; }
        AccessPermission[] Permissions { get; }
        ContactEndpoint TestCallEndpoint { get; }
    }

    public interface _ISelfEvents { }

    public delegate void _ISelfEvents_OnPhonesChangedEventHandler();
    public delegate void _ISelfEvents_OnResiliencyModeChangedEventHandler();

    public interface _ISelfEvents_Event
    {
        event _ISelfEvents_OnPhonesChangedEventHandler OnPhonesChanged;
        event _ISelfEvents_OnResiliencyModeChangedEventHandler OnResiliencyModeChanged;
    }

    public interface Self : ISelf, _ISelfEvents_Event { }

    public interface Phone { }
    public interface AccessPermission { }
    public interface CustomAvailabilityState { }

    #endregion

    #region Contact

    public interface IContact
    {
        string Uri { get; }
        object GetContactInformation(ContactInformationType _contactInformationType);
        ContactInformationDictionary BatchGetContactInformation(ContactInformationType[] _contactInformationTypes);
        ContactEndpoint CreateContactEndpoint(string _telephoneUri);
        ContactSettingDictionary Settings { get; }
        GroupCollection CustomGroups { get; }
    }

    public interface _IContactEvents { }

    public delegate void _IContactEvents_OnContactInformationChangedEventHandler(Contact _source, ContactInformationChangedEventData _eventData);
    public delegate void _IContactEvents_OnSettingChangedEventHandler();
    public delegate void _IContactEvents_OnUriChangedEventHandler();

    public interface _IContactEvents_Event
    {
        event _IContactEvents_OnContactInformationChangedEventHandler OnContactInformationChanged;
        event _IContactEvents_OnSettingChangedEventHandler OnSettingChanged;
        event _IContactEvents_OnUriChangedEventHandler OnUriChanged;
    }

    public interface Contact : IContact, _IContactEvents_Event { }

    public interface IContactInformationChangedEventData
    {
        ContactInformationType[] ChangedContactInformation { get; }
    }

    public interface ContactInformationChangedEventData : IContactInformationChangedEventData { }

    public interface ContactInformationDictionary
    {
        object this[ContactInformationType _key] { get; }
    }

    public interface ContactSettingDictionary
    {
        int Count { get; }
    }

    public interface ContactEndpoint
    {
        string Uri { get; }
    }

    public interface IContactCollection { }

    #endregion

    #region Contact manager

    public interface IContactManager
    {
        Contact GetContactByUri(string _contactUri);
        AsynchronousOperation Lookup(string _lookupString, object _contactsAndGroupsCallback, object _state);
        ContactSubscription CreateSubscription();
        AsynchronousOperation Search(string _searchString, SearchProviders _providers, SearchFields _searchFields, SearchOptions _searchOptions, uint _maxResults, object _contactsAndGroupsCallback, object _state);
        AsynchronousOperation RemoveContactFromAllGroups(Contact _contact, object _contactsAndGroupsCallback, object _state);
        string GetSearchProviderID(SearchProviders _provider);
        AsynchronousOperation AddCustomGroup(string _customGroupName, object _contactsAndGroupsCallback, object _state);
        AsynchronousOperation AddDistributionGroup(DistributionGroup _distributionGroup, object _contactsAndGroupsCallback, object _state);
        AsynchronousOperation RemoveGroup(Group _group, object _contactsAndGroupsCallback, object _state);
        void SuspendSubscriptions();
        void ResumeSubscriptions();
        SearchFields GetSearchFields();
        SearchProviderStatusType GetSearchProviderStatus(SearchProviders _provider);
        string GetExpertSearchQueryString(string _searchString);
        Contact GetSelfContact();
        Contact GetContactByTel(string _telUri);
        GroupCollection Groups { get; }
    }

    public interface _IContactManagerEvents { }

    public delegate void _IContactManagerEvents_OnGroupAddedEventHandler();
    public delegate void _IContactManagerEvents_OnGroupRemovedEventHandler();
    public delegate void _IContactManagerEvents_OnSearchProviderStateChangedEventHandler();

    public interface _IContactManagerEvents_Event
    {
        event _IContactManagerEvents_OnGroupAddedEventHandler OnGroupAdded;
        event _IContactManagerEvents_OnGroupRemovedEventHandler OnGroupRemoved;
        event _IContactManagerEvents_OnSearchProviderStateChangedEventHandler OnSearchProviderStateChanged;
    }

    public interface ContactManager : IContactManager, _IContactManagerEvents_Event { }

    public interface _IContactsAndGroupsCallback
    {
        void OnLookup(ContactManager _source, object _lookupResult, AsynchronousOperation _asyncOperation);
    }

    public interface IContactSubscription
    {
        void Subscribe(ContactSubscriptionRefreshRate _subscriptionFreshness, ContactInformationType[] _contactInformationTypes);
        void AddContact(Contact _contact);
    }

    public interface ContactSubscription : IContactSubscription { }

    public interface DistributionGroup { }

    #endregion

    #region Groups

    public interface IGroup
    {
        string Name { get; }
    }

    public interface Group : IGroup { }

    public interface IGroupCollection
    {
        bool TryGetGroup(string _groupName, out Group _value);
        int IndexOf(Group _group);
    }

    public interface GroupCollection : IGroupCollection { }

    #endregion

    #region Automation and conversations

    public interface IAutomation
    {
        void LaunchAddContactWizard(string _contactEmail);
        ConversationWindow StartConversation(AutomationModalities _conversationModes, string[] _participantUris, AutomationModalitySettings[] _contextTypes, object[] _contextDatas);
        ConversationWindow JoinConference(string _conferenceUrl);
        AsynchronousOperation StartConversationEx(AutomationModalities _conversationModes, string[] _participantUris, AutomationModalitySettings[] _contextTypes, object[] _contextDatas, object _callback, object _state);
        AsynchronousOperation JoinConferenceEx(string _conferenceUrl, Int64 _parentHWND, object _callback, object _state);
        ConversationWindow GetConversationWindow(Conversation _conversation);
    }

    public interface Automation : IAutomation { }

    public interface ConversationWindow { }
    public interface Conversation { }

    public interface IConversationManager { }

    public interface _IConversationManagerEvents { }

    public delegate void _IConversationManagerEvents_OnConversationAddedEventHandler();
    public delegate void _IConversationManagerEvents_OnConversationRemovedEventHandler();
    public delegate void _IConversationManagerEvents_OnSummarizerStatesChangedEventHandler();

    public interface _IConversationManagerEvents_Event
    {
        event _IConversationManagerEvents_OnConversationAddedEventHandler OnConversationAdded;
        event _IConversationManagerEvents_OnConversationRemovedEventHandler OnConversationRemoved;
        event _IConversationManagerEvents_OnSummarizerStatesChangedEventHandler OnSummarizerStatesChanged;
    }

    public interface ConversationManager : IConversationManager, _IConversationManagerEvents_Event { }

    public interface ConversationSummarizerStates { }
    public interface ConversationCollection { }
    public interface VoiceMailsManager { }
    public interface PreviousConversationsManagerDictionary { }

    #endregion
}
