/*
 * Drives the client objects that ExeServer hands out against the IM app process kept by the shared
 * fixture, covering identity, sign-in, lookup, contact information, pushed presence,
 * conversations, subscriptions, groups, the self object and reconnection. Most tests start from
 * ImProviderFixture.NewClient, which returns only after the client's Self is set. Presence pushes
 * go in through Type, which waits until the IM app prints that it pushed. They come back through
 * NextChange, which blocks up to 20 seconds for the next OnContactInformationChanged. The restart
 * test leaves a new IM app process on the same port for any test that runs after it in the
 * collection.
 */
using System.Collections;
using Microsoft.Office.Uc;
using MyWebSocket;
using Xunit;

namespace OutOfProcCOM.Tests;

/// <summary>
/// Joining the collection gives these tests the one fixture process and keeps them from running in
/// parallel with the other tests that use it.
/// </summary>
[Collection("IM app")]
public class JobTests
{
    private readonly ImProviderFixture _imApp;

    public JobTests(ImProviderFixture imApp)
    {
        _imApp = imApp;
    }

    /// <summary>
    /// Stores the three OnLookup arguments so the test can compare them with the manager, the
    /// result and the operation once Lookup has returned.
    /// </summary>
    private class LookupCallback : _IContactsAndGroupsCallback
    {
        public ContactManager Source;
        public object Result;
        public AsynchronousOperation Operation;

        public void OnLookup(ContactManager _source, object _lookupResult, AsynchronousOperation _asyncOperation)
        {
            Source = _source;
            Result = _lookupResult;
            Operation = _asyncOperation;
        }
    }

    [Fact]
    public void SignedInIdentityComesFromTheImApp()
    {
        LyncClient client = ImProviderFixture.NewClient();

        Assert.Equal(ClientState.SignedIn, client.State);
        // The client's Uri is the bare address, while the Self contact's Uri carries the sip:
        // prefix.
        Assert.Equal("me@garleto.com", client.Uri);
        Assert.Equal("sip:me@garleto.com", client.Self.Contact.Uri);
    }

    [Fact]
    public void SignInReplacesSelfAndReportsTheStates()
    {
        LyncClient client = ImProviderFixture.NewClient();
        ClientStateChangedEventData stateChange = null;
        // Signing in while already signed in still raises OnStateChanged, with SignedIn as both
        // the old and the new state, as checked below.
        client.OnStateChanged += (source, eventData) => stateChange = eventData;

        // The operation is checked as soon as SignIn returns, so sign-in must finish with status 0
        // before the call comes back; the four null arguments are accepted.
        AsynchronousOperation operation = client.SignIn("sip:alice@garleto.com", null, null, null, null);

        Assert.Equal(ClientState.SignedIn, client.State);
        Assert.Equal("sip:alice@garleto.com", client.Self.Contact.Uri);
        Assert.Equal("alice@garleto.com", client.Uri);
        Assert.NotNull(stateChange);
        Assert.Equal(ClientState.SignedIn, stateChange.OldState);
        Assert.Equal(ClientState.SignedIn, stateChange.NewState);
        Assert.True(operation.IsCompleted);
        Assert.True(operation.IsSucceeded);
        Assert.Equal(0, operation.StatusCode);
    }

    [Fact]
    public void LookupGivesOneContactPerUriWithItsPresence()
    {
        ContactManager manager = ImProviderFixture.NewClient().ContactManager;
        var callback = new LookupCallback();

        Contact alice = manager.GetContactByUri("alice@garleto.com");
        // Lookup calls the callback before it returns, which is why the recorded source, operation
        // and result can be asserted at once; 42u is the state that comes back as AsyncState.
        AsynchronousOperation operation = manager.Lookup("bob@garleto.com", callback, 42u);

        Assert.Same(alice, manager.GetContactByUri("alice@garleto.com"));
        Assert.Equal("Alice Jones", alice.GetContactInformation(ContactInformationType.DisplayName));
        Assert.Same(manager, callback.Source);
        Assert.Same(operation, callback.Operation);
        Assert.True(operation.IsCompleted);
        Assert.Equal(42u, operation.AsyncState);
        var bob = Assert.IsAssignableFrom<Contact>(callback.Result);
        // The lookup is given a bare address, but the contact's Uri gains the sip: prefix.
        Assert.Equal("sip:bob@garleto.com", bob.Uri);
        Assert.Equal("Bob Smith", bob.GetContactInformation(ContactInformationType.DisplayName));
    }

    [Fact]
    public void ContactInformationForOffice()
    {
        Contact carol = ImProviderFixture.NewClient().ContactManager.GetContactByUri("carol@garleto.com");

        ContactInformationDictionary information = carol.BatchGetContactInformation(new[]
        {
            ContactInformationType.DisplayName,
            ContactInformationType.AvailabilityNumeric,
            ContactInformationType.Activity,
            ContactInformationType.PersonalNote,
            ContactInformationType.PresenceAttribution,
            ContactInformationType.Uri,
            ContactInformationType.ContactType,
        });

        Assert.Equal("Carol White", information[ContactInformationType.DisplayName]);
        // Values come back typed: AvailabilityNumeric as a ContactAvailability and ContactType as
        // its enum, not as strings or numbers; the Uri entry is the bare address, without sip:.
        Assert.Equal(ContactAvailability.Away, information[ContactInformationType.AvailabilityNumeric]);
        Assert.Equal("away", information[ContactInformationType.Activity]);
        Assert.Equal("Back at two", information[ContactInformationType.PersonalNote]);
        Assert.Equal("Away", information[ContactInformationType.PresenceAttribution]);
        Assert.Equal("carol@garleto.com", information[ContactInformationType.Uri]);
        Assert.Equal(ContactType.IM, information[ContactInformationType.ContactType]);
        Assert.Equal(0, carol.Settings.Count);
        // A contact has no settings, and CreateContactEndpoint keeps a tel: URI unchanged.
        Assert.Equal("tel:+15550100", carol.CreateContactEndpoint("tel:+15550100").Uri);
    }

    [Fact]
    public void PresencePushReportsExactlyWhatChanged()
    {
        Contact alice = ImProviderFixture.NewClient().ContactManager.GetContactByUri("alice@garleto.com");
        var changes = ImProviderFixture.RecordChanges(alice);

        _imApp.Type("alice@garleto.com dnd Focus time");
        ContactInformationType[] changed = ImProviderFixture.NextChange(changes);

        // The five types arrive in this order, and DisplayName is not among them because the push
        // leaves it as it was.
        Assert.Equal(new[]
        {
            ContactInformationType.AvailabilityNumeric,
            ContactInformationType.Activity,
            ContactInformationType.ActivityId,
            ContactInformationType.PersonalNote,
            ContactInformationType.PresenceAttribution,
        }, changed);
        Assert.Equal(ContactAvailability.DoNotDisturb, alice.GetContactInformation(ContactInformationType.AvailabilityNumeric));
        Assert.Equal("do-not-disturb", alice.GetContactInformation(ContactInformationType.Activity));
        Assert.Equal("DoNotDisturb", alice.GetContactInformation(ContactInformationType.ActivityId));
        Assert.Equal("Focus time", alice.GetContactInformation(ContactInformationType.PersonalNote));
        Assert.Equal("Do not disturb", alice.GetContactInformation(ContactInformationType.PresenceAttribution));

        // The same push again, and one for a user this manager does not know, raise nothing: the
        // next event is the next real change, and carries only the note.
        _imApp.Type("alice@garleto.com dnd Focus time");
        _imApp.Type("bob@garleto.com busy In a meeting");
        _imApp.Type("alice@garleto.com dnd Lunch");
        // The test relies on pushes being handled in order: had either earlier push raised an
        // event, it would be taken here instead of the note-only change.
        Assert.Equal(new[] { ContactInformationType.PersonalNote }, ImProviderFixture.NextChange(changes));
        Assert.Equal("Lunch", alice.GetContactInformation(ContactInformationType.PersonalNote));
        Assert.Empty(changes);

        // A push longer than one 1024-byte read still arrives whole.
        string longNote = string.Join(" ", Enumerable.Repeat("Working from the lake house this week.", 40));
        // Forty copies of a 38-character sentence joined by single spaces make a 1559-character
        // note, so with the address and show in front the push needs at least two reads; only the
        // note changes because the show stays dnd.
        _imApp.Type("alice@garleto.com dnd " + longNote);
        Assert.Equal(new[] { ContactInformationType.PersonalNote }, ImProviderFixture.NextChange(changes));
        Assert.Equal(longNote, alice.GetContactInformation(ContactInformationType.PersonalNote));
    }

    [Fact]
    public void StartConversationReachesTheImApp()
    {
        var automation = (Automation)new ExeServer().GetInterface("7.0.0", OIInterface.OI_INTERFACE_AUTOMATION);
        string[] participants = { "alice@garleto.com", "bob@garleto.com" };

        automation.StartConversation(AutomationModalities.InstantMessage, participants, null, null);
        // The IM app prints the modality as its number, 1 for InstantMessage, and the participants
        // joined by commas; WaitForOutput removes the line it matches, so the next wait needs a
        // new print.
        _imApp.WaitForOutput("start-conversation modes 1 with alice@garleto.com, bob@garleto.com");
        // StartConversationEx, with its extra arguments null, sends a request of the same shape.
        automation.StartConversationEx(AutomationModalities.InstantMessage, new[] { "carol@garleto.com" }, null, null, null, null);
        _imApp.WaitForOutput("start-conversation modes 1 with carol@garleto.com");
    }

    [Fact]
    public void SubscriptionAcceptsItsContacts()
    {
        LyncClient client = ImProviderFixture.NewClient();

        ContactSubscription subscription = client.ContactManager.CreateSubscription();
        subscription.Subscribe(default, new[] { ContactInformationType.DisplayName });
        // Subscribe with a default first argument and AddContact with the Self contact must both
        // complete without throwing.
        subscription.AddContact(client.Self.Contact);

        Assert.IsType<MyContactSubscription>(subscription);
    }

    [Fact]
    public void GroupsHoldTheCustomGroupAndItsMembers()
    {
        LyncClient client = ImProviderFixture.NewClient();
        GroupCollection groups = client.ContactManager.Groups;

        // There is exactly one custom group, found by name at index 0; an unknown name returns
        // false rather than throwing.
        Assert.True(groups.TryGetGroup("Custom Group 1", out Group group));
        Assert.Equal("Custom Group 1", group.Name);
        Assert.Equal(0, groups.IndexOf(group));
        Assert.False(groups.TryGetGroup("Custom Group 2", out _));
        // members is a lazy query, so the Count below enumerates the group a second time instead
        // of reusing the first result.
        var members = ((IEnumerable)group).Cast<Contact>().Select(contact => contact.Uri);
        Assert.Equal(new[] { "sip:alice@company.example", "sip:bob.smith@mail.example", "sip:hello@email.bing.com" }, members);
        // Each enumeration starts again from the first group or member.
        Assert.Equal(3, members.Count());
        Assert.Single(((IEnumerable)groups).Cast<Group>());
        Assert.Single(((IEnumerable)groups).Cast<Group>());
        Assert.IsType<IMClientGroupCollection>(client.Self.Contact.CustomGroups);
    }

    [Fact]
    public void SelfHasItsContactAndNoPhones()
    {
        Self self = ImProviderFixture.NewClient().Self;

        Assert.Equal("sip:me@garleto.com", self.Contact.Uri);
        // Self reports no phones or permissions, and its test-call endpoint uses the Self
        // contact's own Uri.
        Assert.Empty(self.Phones);
        Assert.Empty(self.Permissions);
        Assert.Equal("sip:me@garleto.com", self.TestCallEndpoint.Uri);
    }

    [Fact]
    public async Task CheckConnectionReconnectsAfterTheImAppRestarts()
    {
        // Restart kills the IM app and starts a new process on the same port, so CheckConnection
        // has to open a new connection; NewClient then needs Self to be set, which only a working
        // connection gives.
        _imApp.Restart();
        await MyWebSocketClient.Instance.CheckConnection();

        Contact dave = ImProviderFixture.NewClient().ContactManager.GetContactByUri("dave@garleto.com");

        Assert.Equal("Dave Brown", dave.GetContactInformation(ContactInformationType.DisplayName));
    }
}
