/*
 * Builds one instant-messaging contact for a COM client and fills its presence from a shared
 * websocket connection. The constructor normalizes the address and blocks on InitializeAsync,
 * which connects the singleton client, subscribes HandleWebSocketMessage, sends a JSON request
 * tagged with a per-instance id and waits two seconds. HandleWebSocketMessage accepts only the
 * reply carrying that id, unsubscribes, and copies name, note, avatar path and a mapped
 * availability into private fields. GetContactInformation and the getters read those fields on
 * demand, building a photo stream from the stored path on each request. Several interface members
 * return fixed answers or throw NotImplementedException.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.Office.Uc;
using MyWebSocket;

namespace OutOfProcCOM;

/// <summary>
/// Wraps one value so that System.Text.Json, with default options, serializes it as an object
/// holding a single "value" property.
/// </summary>
class RequestValue<T>
{
    public RequestValue(T value)
    {
        this.value = value;
    }
    public T value { get; set; }
}

/// <summary>
/// Pairs a payload with an id; InitializeAsync serializes it as
/// {"request":{"value":...},"requestId":N}, and HandleWebSocketMessage matches replies on that same
/// "requestId" name.
/// </summary>
class RequestMessage<T, S>
{
    public RequestMessage(T request, S requestId)
    {
        this.request = request;
        this.requestId = requestId;
    }
    public T request { get; set; }
    public S requestId { get; set; }
}


[ComVisible(true)]
[ComSourceInterfaces(typeof(_IContactEvents))]
public class IMContact : Contact, IContact
{
    /// <summary>
    /// Keeps two forms of the address: "sip:abc" gives _userUri "sip:abc" and _email "abc", while
    /// "abc" gives _userUri "sip:abc" and _email "abc".
    /// </summary>
    public IMContact(string userUri)
    {
        Trace.WriteLine("IMContact(" + userUri + ")");
        // The prefix test is case-sensitive, so "SIP:abc" takes the else branch and becomes
        // "sip:SIP:abc".
        if (userUri.StartsWith("sip:"))
        {
            _userUri = userUri;
            _email = userUri.Substring(4);
        }
        else
        {
            _userUri = "sip:" + userUri;
            _email = userUri;
        }

        // Stays a single space until a matching reply supplies "name".
        _DisplayName = " ";

        // Blocks until connect, send and the two-second delay finish; a failure inside
        // InitializeAsync surfaces from the constructor wrapped in an AggregateException.
        InitializeAsync().Wait();
    }

    // To convert an image to IStream 
    [DllImport("ole32.dll", EntryPoint = "CreateStreamOnHGlobal")]
    private static extern int CreateStreamOnHGlobal(
        IntPtr hGlobal,      // Handle to the global memory
        bool fDeleteOnRelease, // Whether to delete the memory when released
        out System.Runtime.InteropServices.ComTypes.IStream ppstm); // Output IStream

    /// <summary>
    /// Copies the whole file into unmanaged memory and wraps it as a COM IStream; returns null when
    /// the file is missing, stream creation fails or any exception is thrown.
    /// </summary>
    private static System.Runtime.InteropServices.ComTypes.IStream? ConvertImageToIStream(string imagePath)
    {
        Trace.WriteLine("ConvertImageToIStream : " + imagePath);
        try
        {
            if (System.IO.File.Exists(imagePath))
            {
                // 1. Read the Image Data
                byte[] imageBytes = System.IO.File.ReadAllBytes(imagePath);

                // 2. Allocate HGlobal Memory in COM
                nint hGlobal = Marshal.AllocHGlobal(imageBytes.Length);

                // 3. Copy the Image Data to HGlobal
                Marshal.Copy(imageBytes, 0, hGlobal, imageBytes.Length);

                // 4. Create an IStream wrapper around the memory
                System.Runtime.InteropServices.ComTypes.IStream? iStream;
                // Passing true hands the memory to the stream, which frees it on final release, so
                // the success path must not free hGlobal itself.
                int hr = CreateStreamOnHGlobal(hGlobal, true, out iStream);

                // Only an HRESULT of exactly 0 counts as success; any other value frees the buffer
                // and falls through to return null.
                if (hr == 0)
                {
                    return iStream; // Successfully created the IStream
                }
                else
                {
                    // Handle failure (e.g., free HGlobal if stream creation fails)
                    Marshal.FreeHGlobal(hGlobal);
                    Trace.WriteLine("Failed to create IStream from HGlobal.");
                }
            }
            else
            {
                Trace.WriteLine("The specified image file does not exist.");
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine("Error converting image to IStream: " + ex.Message);
        }

        return null; // Return null if there was an error
    }

    /// <summary>
    /// Runs for every message the shared client raises, so each live contact sees every reply and
    /// keeps only the one whose requestId equals its own; messages without requestId are ignored.
    /// </summary>
    private void HandleWebSocketMessage(string message)
    {
        try
        {

            // Parse the JSON string
            using JsonDocument doc = JsonDocument.Parse(message);

            // Find the key values
            if (doc.RootElement.TryGetProperty("requestId", out var requestIdProperty))
            {
                // A non-numeric requestId throws here and is caught by the outer handler, which
                // only traces it.
                int requestId = requestIdProperty.GetInt32();
                if (requestId == _requestId)
                {
                    // Unsubscribing before reading the body makes the handler act on at most one
                    // reply; if parsing below throws, the subscription is already gone and no
                    // later reply is applied.
                    _MyWebSocketClient.OnMessageReceived -= HandleWebSocketMessage;
                    // "error" must be present and numeric, otherwise GetProperty or GetInt16
                    // throws and every presence field keeps its earlier value; 404 also leaves
                    // them unchanged.
                    if (doc.RootElement.GetProperty("error").GetInt16() == 404)
                    {
                        Trace.WriteLine("Can't find presence data for: " + _email);
                    }
                    else
                    {
                        Trace.WriteLine($"IMContact Received response for request: {requestId}");
                        // "name", "show" and "status" are required; a missing one throws after
                        // earlier assignments, so a reply lacking "status" sets the display name
                        // but leaves the note and availability untouched.
                        var data = doc.RootElement.GetProperty("name");
                        _DisplayName = data.GetString();
                        data = doc.RootElement.GetProperty("show");
                        string? availability = data.GetString();    // "chat", "away", "busy", "dnd" or empty
                        data = doc.RootElement.GetProperty("status");
                        // A JSON null here stores null in the note field.
                        _PresencePersonalNote = data.GetString();

                        // Handle image
                        try
                        {
                            // Kept in its own try so a missing or non-string avatarPath does not
                            // skip the availability mapping; only the path is stored, and the
                            // stream is built later per request.
                            data = doc.RootElement.GetProperty("avatarPath");
                            var path = data.GetString();
                            if (path != null)
                            {
                                _PresencePhotoPath = path;
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("Failed to convert img to istream", ex.Message);
                        }

                        // Maps the reply's "show" value to four parallel presence fields; "chat"
                        // and "" both mean Free, "xa" falls to Offline, and a JSON null also
                        // reaches default because null matches no case label.
                        switch (availability)
                        {
                            case "chat":
                            case "":
                                _PresenceAvailabilityCode = ContactAvailability.Free;
                                _PresenceActivity = "online";
                                _PresenceActivityId = "Free";
                                _PresenceAttribution = "Available";
                                break;
                            case "busy":
                                _PresenceAvailabilityCode = ContactAvailability.Busy;
                                _PresenceActivity = "busy";
                                _PresenceActivityId = "Busy";
                                _PresenceAttribution = "Busy";
                                break;
                            case "dnd":
                                _PresenceAvailabilityCode = ContactAvailability.DoNotDisturb;
                                _PresenceActivity = "do-not-disturb";
                                _PresenceActivityId = "DoNotDisturb";
                                _PresenceAttribution = "Do not disturb";
                                break;
                            case "away":
                                _PresenceAvailabilityCode = ContactAvailability.Away;
                                _PresenceActivity = "away";
                                _PresenceActivityId = "Away";
                                _PresenceAttribution = "Away";
                                break;
                            case "brb":
                                _PresenceAvailabilityCode = ContactAvailability.BeRightBack;
                                _PresenceActivity = "be-right-back";
                                _PresenceActivityId = "BeRightBack";
                                _PresenceAttribution = "Be right back";
                                break;
                            default:
                                _PresenceAvailabilityCode = ContactAvailability.Offline;
                                _PresenceActivity = "off-work";
                                _PresenceActivityId = "Offline";
                                _PresenceAttribution = "Offline";
                                break;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Catches parse and lookup failures for the whole message, so one malformed reply
            // cannot throw out of the client's event.
            Trace.WriteLine("Error deserializing JSON: " + ex.Message);
        }


    }

    /// <summary>
    /// Field initializers run before the constructor body, so the client and the id are set when
    /// InitializeAsync uses them.
    /// </summary>
    MyWebSocketClient _MyWebSocketClient = MyWebSocketClient.Instance;
    /// <summary>
    /// Shared by all instances; the first contact created receives id 2, because Increment returns
    /// the incremented value.
    /// </summary>
    static int _requestCounter = 1;
    /// <summary>
    /// Interlocked.Increment makes contacts constructed concurrently get distinct ids.
    /// </summary>
    int _requestId = Interlocked.Increment(ref _requestCounter);

    /// <summary>
    /// Every contact calls ConnectAsync on the same singleton client, then sends its own request.
    /// </summary>
    async System.Threading.Tasks.Task InitializeAsync()
    {
        // The target URI comes from Contract.WebSocketUri.
        await _MyWebSocketClient.ConnectAsync(new Uri(Contract.WebSocketUri.Value));

        // Call API
        var requestValue = new RequestValue<string>(_email);
        var requestMessage = new RequestMessage<RequestValue<string>, int>(requestValue, _requestId);
        string msgToJson = JsonSerializer.Serialize(requestMessage);
        // Subscribing before SendAsync means a reply that arrives immediately is still seen by
        // this contact.
        _MyWebSocketClient.OnMessageReceived += HandleWebSocketMessage;
        await _MyWebSocketClient.SendAsync(msgToJson);
        Trace.WriteLine("Send request: " + msgToJson);
        // Gives the reply two seconds to arrive before the constructor returns; nothing checks
        // whether it did, so a later reply still updates the fields when it comes in.
        await Task.Delay(2000);
    }

    private string? _DisplayName;
    private readonly string _userUri;
    private readonly string _email;

    public string GetDisplayName()
    {
        return _DisplayName;
    }

    public void SetDisplayName(string value)
    {
        _DisplayName = value;
    }

    /// <summary>
    /// Holds the enum's default value until a matching reply is mapped.
    /// </summary>
    private ContactAvailability _PresenceAvailabilityCode;

    public ContactAvailability GetPresenceAvailabilityCode()
    {
        return _PresenceAvailabilityCode;
    }

    public void SetPresenceAvailabilityCode(ContactAvailability value)
    {
        _PresenceAvailabilityCode = value;
    }

    /// <summary>
    /// "none" and the "None" below are what callers read before any reply arrives.
    /// </summary>
    private string _PresenceActivity = "none";

    public string GetPresenceActivity()
    {
        return _PresenceActivity;
    }

    public void SetPresenceActivity(string value)
    {
        _PresenceActivity = value;
    }

    private string _PresenceActivityId = "None";

    public string GetPresenceActivityId()
    {
        return _PresenceActivityId;
    }

    public void SetPresenceActivityId(string value)
    {
        _PresenceActivityId = value;
    }

    private string _PresencePersonalNote = "";

    public string GetPresencePersonalNote()
    {
        return _PresencePersonalNote;
    }

    public void SetPresencePersonalNote(string value)
    {
        _PresencePersonalNote = value;
    }

    /// <summary>
    /// With the empty default, File.Exists is false, so a Photo request returns null.
    /// </summary>
    private string _PresencePhotoPath = "";

    private string? _PresenceAttribution = "";

    public string GetPresenceAttribution()
    {
        return _PresenceAttribution;
    }

    public void SetPresenceAttribution(string value)
    {
        _PresenceAttribution = value;
    }

    /// <summary>
    /// Each case reads the current field value at call time; Uri, Uris and DefaultUris all give the
    /// bare address, while the Uri property below gives the "sip:" form, and unsupported types
    /// return an empty string.
    /// </summary>
    public object GetContactInformation(ContactInformationType _contactInformationType)
    {
        Trace.WriteLine($"Contact.GetContactInformation({_contactInformationType})");
        switch (_contactInformationType)
        {
            case ContactInformationType.ContactType:
                Trace.WriteLine($"\t{ContactType.IM}");
                return ContactType.IM;
            case ContactInformationType.Uris:
                Trace.WriteLine("\t[" + _email + "]");
                return new string[] { _email };
            case ContactInformationType.Uri:
                Trace.WriteLine("\t" + _email);
                return _email;
            case ContactInformationType.DisplayName:
                Trace.WriteLine("\t" + _DisplayName);
                return _DisplayName;
            case ContactInformationType.AvailabilityNumeric:
                Trace.WriteLine($"\t{_PresenceAvailabilityCode}");
                return _PresenceAvailabilityCode;
            case ContactInformationType.Activity:
                Trace.WriteLine("\t" + _PresenceActivity);
                return _PresenceActivity;
            case ContactInformationType.ActivityId:
                Trace.WriteLine("\t" + _PresenceActivityId);
                return _PresenceActivityId;
            case ContactInformationType.DefaultUris:
                Trace.WriteLine("\t[" + _email + "]");
                return new string[] { _email };
            case ContactInformationType.PersonalNote:
                Trace.WriteLine("\t" + _PresencePersonalNote);
                return _PresencePersonalNote;
            case ContactInformationType.Photo:
                Trace.WriteLine("\t" + _PresencePhotoPath);
                // A new stream is read from disk on every Photo request.
                return ConvertImageToIStream(_PresencePhotoPath);
            case ContactInformationType.PresenceAttribution:
                Trace.WriteLine("\t" + _PresenceAttribution);
                return _PresenceAttribution;
            default:
                Trace.WriteLine("\tNot support");
                return "";
        }
    }

    // BatchGetContactInformation must be implemented
    // but need not implenent all the operations
    public ContactInformationDictionary BatchGetContactInformation(
        ContactInformationType[] _contactInformationTypes)
    {
        Trace.WriteLine($"Contact.BatchGetContactInformation({_contactInformationTypes})");
        // Fills one entry per requested type by calling GetContactInformation, so a Photo entry
        // reads the image file.
        IMClientContactInformationDictionary information = new();
        foreach (var type in _contactInformationTypes)
        {
            information.Add(type, GetContactInformation(type));
        }

        return information;
    }


    /// <summary>
    /// Reports every modality as startable.
    /// </summary>
    public bool CanStart(ModalityTypes _modalityTypes)
    {
        Trace.WriteLine($"Contact.CanStart({_modalityTypes})");
        return true;
    }

    public AsynchronousOperation ChangeSetting(ContactSetting _contactSettingType,
        object _contactSettingValue,
        [IUnknownConstant]
        object _contactCallback,
        object _state)
    {
        Trace.WriteLine($"Contact.ChangeSetting({_contactSettingType}, ...)");
        // Pairs with CanChangeSetting returning false for every setting.
        throw new System.NotImplementedException();
    }

    public bool CanChangeSetting(ContactSetting _contactSetting)
    {
        Trace.WriteLine($"Contact.CanChangeSetting({_contactSetting})");
        return false;
    }

    public AsynchronousOperation MoveToGroup(Group _targetGroup,
        Group _sourceGroup,
        [IUnknownConstant]
        object _contactCallback,
        object _state)
    {
        Trace.WriteLine($"Contact.MoveToGroup({_targetGroup}, {_sourceGroup}, ...)");
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Returns false for every pair, matching MoveToGroup throwing.
    /// </summary>
    public bool CanMoveToGroup(Group _targetGroup,
        Group _sourceGroup)
    {
        Trace.WriteLine($"Contact.CanMoveToGroup({_targetGroup}, {_sourceGroup})");
        return false;
    }

    public ContactEndpoint CreateContactEndpoint(string _telephoneUri)
    {
        Trace.WriteLine("Contact.CreateContactEndpoint(" + _telephoneUri + ")");
        // Builds a new endpoint on each call from the given telephone URI.
        return new MyContactEndpoint(_telephoneUri);
    }


    public AsynchronousOperation GetOrganizationInformation(
        OrganizationStructureTypes _orgInfoTypes,
        [IUnknownConstant]
        object _contactCallback,
        object _state)
    {
        Trace.WriteLine($"Contact.GetOrganizationInformation({_orgInfoTypes}, ...)");
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Unlike BatchGetContactInformation, this entry point throws for every request.
    /// </summary>
    public ContactInformationDictionary GetMultipleContactInformation(
        ContactInformationType[] _contactInformationTypes)
    {
        Trace.WriteLine($"Contact.GetMultipleContactInformation({_contactInformationTypes}, ...)");
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Each call creates a separate contact, so each one connects, sends its own request and blocks
    /// for about two seconds.
    /// </summary>
    internal static IMContact BuildContact(string userUri)
    {
        Trace.WriteLine("Contact.BuildContact(" + userUri + ")");
        return new IMContact(userUri);
    }

    // region IContact

    public string Uri
    {
        get
        {
            // Returns the "sip:"-prefixed form, not the bare address the information methods give.
            Trace.WriteLine("IContact.Uri => " + _userUri);
            return _userUri;
        }
    }

    public ContactSettingDictionary Settings
    {
        get
        {
            // A new dictionary is returned on every access, so changes made through one instance
            // are not visible through the next.
            Trace.WriteLine("IContact.Settings");
            return new IMClientContactSettingDictionary();
        }
    }

    public ContactManager ContactManager
    {
        get
        {
            // A new manager object is created on each access.
            Trace.WriteLine("IContact.ContactManager");
            return new IMContactManager();
        }
    }

    public GroupCollection CustomGroups
    {
        get
        {
            // A new, separate collection is returned on each read.
            Trace.WriteLine("IContact.CustomGroups");
            return new IMClientGroupCollection();
        }
    }

    public UnifiedCommunicationType UnifiedCommunicationType
    {
        get
        {
            Trace.WriteLine("IContact.UnifiedCommunicationType");
            return UnifiedCommunicationType.IM;
        }
    }

    /// <summary>
    /// Of these three events, this class raises only OnContactInformationChanged, and only from
    /// RaiseContactInfoChange.
    /// </summary>
    public event _IContactEvents_OnContactInformationChangedEventHandler OnContactInformationChanged;
    public event _IContactEvents_OnSettingChangedEventHandler OnSettingChanged;
    public event _IContactEvents_OnUriChangedEventHandler OnUriChanged;


    // endregion

    public void RaiseContactInfoChange(
        ContactInformationType[] changedContactInformation)
    {
        // Skips the raise when nobody is subscribed; HandleWebSocketMessage does not call this
        // method, so updated presence is announced only when something else calls it.
        if (OnContactInformationChanged != null)
        {
            Trace.WriteLine("IMContact: Contact information changed event trigger");
            OnContactInformationChanged(
                this,
                new MyContactInformationChangedEventData(changedContactInformation));
        }
    }


    /// <summary>
    /// Stores the caller's array by reference, so later writes to that array show through
    /// ChangedContactInformation.
    /// </summary>
    public class MyContactInformationChangedEventData :
        ContactInformationChangedEventData, IContactInformationChangedEventData
    {
        public MyContactInformationChangedEventData(
            ContactInformationType[] changedContactInformation)
        {
            _changedContactInformation = changedContactInformation;
        }

        public ContactInformationType[] ChangedContactInformation =>
            _changedContactInformation;


        private ContactInformationType[] _changedContactInformation;
    }

    public override string ToString()
    {
        // Before any reply this prints "IMContact( <sip:abc>)", since the display name is a single
        // space.
        return $"IMContact({_DisplayName}<{_userUri}>)";
    }
}
