// Office's part, played in one process: creates ExeServer as COM would and calls it as Office does.
// Command line: the emails of the contacts to show. Start the IM app's stand-in first.
using Microsoft.Office.Uc;
using OutOfProcCOM;

// The same version string goes to both GetInterface calls below.
const string version = "7.0.0";
UCOfficeIntegration integration = new ExeServer();
// GetInterface returns object, and the cast picks the interface that the key asks for; if the
// object does not implement LyncClient, the cast throws InvalidCastException.
var client = (LyncClient)integration.GetInterface(version, OIInterface.OI_INTERFACE_CLIENT);
// Waits up to ten seconds for Self to become non-null. SpinUntil returns false on timeout, and
// either way the program goes on to print State and Uri.
SpinWait.SpinUntil(() => client.Self != null, TimeSpan.FromSeconds(10));
Console.WriteLine($"State: {client.State}, Uri: {client.Uri}");

// One callback object serves every lookup. The loop index goes in as the state argument, cast to
// uint.
var callback = new LookupCallback();
for (int i = 0; i < args.Length; i++)
{
    client.ContactManager.Lookup(args[i], callback, (uint)i);
}

var automation = (Automation)integration.GetInterface(version, OIInterface.OI_INTERFACE_AUTOMATION);
// Passes the whole args array as the participants, so the emails looked up above are the ones
// invited; the two nulls leave out context types and context data.
automation.StartConversation(AutomationModalities.InstantMessage, args, null, null);
Console.WriteLine("Started an instant-message conversation; waiting for presence changes until the input ends.");
// Keeps the process alive so the change handlers attached in OnLookup can still print; the loop
// ends only when standard input closes.
while (Console.ReadLine() != null)
{
}

class LookupCallback : _IContactsAndGroupsCallback
{
    /// <summary>
    /// The fields each lookup fetches in one batch, printed in this order.
    /// </summary>
    static readonly ContactInformationType[] Shown =
    {
        ContactInformationType.DisplayName,
        ContactInformationType.AvailabilityNumeric,
        ContactInformationType.Activity,
        ContactInformationType.PersonalNote,
        ContactInformationType.PresenceAttribution,
    };

    public void OnLookup(ContactManager _source, object _lookupResult, AsynchronousOperation _asyncOperation)
    {
        // The lookup result arrives as object and must be a Contact; anything else throws
        // InvalidCastException.
        var contact = (Contact)_lookupResult;
        ContactInformationDictionary information = contact.BatchGetContactInformation(Shown);
        Console.WriteLine($"Lookup {_asyncOperation.AsyncState}: {contact.Uri}");
        foreach (ContactInformationType type in Shown)
        {
            Console.WriteLine($"    {type}: {information[type]}");
        }
        // Attached after the first print, so only later changes are reported; the handler reads
        // each changed field singly from the source contact and stays attached for the life of the
        // process.
        contact.OnContactInformationChanged += (source, eventData) =>
        {
            Console.WriteLine($"Changed: {source.Uri}");
            foreach (ContactInformationType type in eventData.ChangedContactInformation)
            {
                Console.WriteLine($"    {type}: {source.GetContactInformation(type)}");
            }
        };
    }
}
