/*
 * Checks two sets of rules: how IMClientContactInformationDictionary stores keyed values, which
 * needs no IM app, and how show values from the IM app map onto a contact's presence, which runs
 * against the shared fixture process. The presence test applies each show value both as a push to
 * a contact held by a client and to a newly built IMContact, and expects the two to agree.
 */
using Microsoft.Office.Uc;
using Xunit;

namespace OutOfProcCOM.Tests;

public class ContactInformationDictionaryTests
{
    [Fact]
    public void AddGrowsForANewKeyAndReplacesAnExistingOne()
    {
        // Add on a key already present replaces its value in place: after three adds there are two
        // entries, with DisplayName still at position 0 holding its newer value and Activity at
        // position 1.
        var information = new IMClientContactInformationDictionary();

        information.Add(ContactInformationType.DisplayName, "Alice");
        information.Add(ContactInformationType.Activity, "busy");
        information.Add(ContactInformationType.DisplayName, "Alice Jones");

        Assert.Equal(2, information.Count);
        Assert.Equal("Alice Jones", information[ContactInformationType.DisplayName]);
        Assert.Equal(ContactInformationType.Activity, information.GetKeyAt(1));
        Assert.Equal("busy", information.GetValueAt(1));
        Assert.Equal(new[] { ContactInformationType.DisplayName, ContactInformationType.Activity }, information.Keys);
        Assert.True(information.TryGetValue(ContactInformationType.Activity, out object activity));
        Assert.Equal("busy", activity);
    }

    [Fact]
    public void AMissingKeyIsNotFound()
    {
        var information = new IMClientContactInformationDictionary();
        information.Add(ContactInformationType.DisplayName, "Alice");

        // A missing key reads as null rather than throwing, and TryGetValue sets its out value to
        // null; with one entry, GetKeyAt(1) is one past the end and throws.
        Assert.Null(information[ContactInformationType.PersonalNote]);
        Assert.False(information.ContainsKey(ContactInformationType.PersonalNote));
        Assert.False(information.TryGetValue(ContactInformationType.PersonalNote, out object note));
        Assert.Null(note);
        Assert.Throws<IndexOutOfRangeException>(() => information.GetKeyAt(1));
    }
}

[Collection("IM app")]
public class PresenceRuleTests
{
    private readonly ImProviderFixture _imApp;

    public PresenceRuleTests(ImProviderFixture imApp)
    {
        _imApp = imApp;
    }

    [Fact]
    public void AnUnknownUserKeepsTheContactDefaults()
    {
        // Built directly, without a client, for an address no test pushes, the contact reports
        // these defaults: a single-space display name, the enum's default availability, and an
        // empty note and attribution.
        var nobody = new IMContact("nobody@garleto.com");

        Assert.Equal(" ", nobody.GetContactInformation(ContactInformationType.DisplayName));
        Assert.Equal(default(ContactAvailability), nobody.GetContactInformation(ContactInformationType.AvailabilityNumeric));
        Assert.Equal("none", nobody.GetContactInformation(ContactInformationType.Activity));
        Assert.Equal("None", nobody.GetContactInformation(ContactInformationType.ActivityId));
        Assert.Equal("", nobody.GetContactInformation(ContactInformationType.PersonalNote));
        Assert.Equal("", nobody.GetContactInformation(ContactInformationType.PresenceAttribution));
    }

    /// <summary>
    /// Each show value, as a reply to a presence request and as a push, gives the same presence.
    /// </summary>
    [Fact]
    public void ShowValuesMapToTheirAvailability()
    {
        // Each row pairs a show value with its availability, activity, activity id and
        // attribution; the six show values all differ, so each push below changes the contact and
        // raises an event.
        var cases = new (string Show, ContactAvailability Availability, string Activity, string ActivityId, string Attribution)[]
        {
            ("chat", ContactAvailability.Free, "online", "Free", "Available"),
            ("busy", ContactAvailability.Busy, "busy", "Busy", "Busy"),
            ("dnd", ContactAvailability.DoNotDisturb, "do-not-disturb", "DoNotDisturb", "Do not disturb"),
            ("away", ContactAvailability.Away, "away", "Away", "Away"),
            ("brb", ContactAvailability.BeRightBack, "be-right-back", "BeRightBack", "Be right back"),
            ("xa", ContactAvailability.Offline, "off-work", "Offline", "Offline"),
        };
        Contact pushed = ImProviderFixture.NewClient().ContactManager.GetContactByUri("dave@garleto.com");
        var changes = ImProviderFixture.RecordChanges(pushed);

        foreach (var expected in cases)
        {
            _imApp.Type($"dave@garleto.com {expected.Show}");
            // Taking the event first makes sure the push has been applied before either contact is
            // compared.
            ImProviderFixture.NextChange(changes);
            // A new IMContact is built after each push, so its presence comes from its own request
            // for the current show rather than from the push.
            var replied = new IMContact("dave@garleto.com");

            foreach (Contact contact in new[] { pushed, replied })
            {
                Assert.Equal(expected.Availability, contact.GetContactInformation(ContactInformationType.AvailabilityNumeric));
                Assert.Equal(expected.Activity, contact.GetContactInformation(ContactInformationType.Activity));
                Assert.Equal(expected.ActivityId, contact.GetContactInformation(ContactInformationType.ActivityId));
                Assert.Equal(expected.Attribution, contact.GetContactInformation(ContactInformationType.PresenceAttribution));
            }
        }
    }
}
