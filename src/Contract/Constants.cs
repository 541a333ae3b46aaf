/*
 * Holds fixed values shared across the program: a version string, GUID strings, a type library
 * name, the WebSocket address IMClient connects to, a check interval and presence strings.
 */
namespace Contract
{
    internal sealed class Constants
    {
        public const string Version = "7.0.0";
        public const string CLSID = "81C74777-DCFF-448F-98D3-9E59B60DE4A4";
        public const string TypeLibraryName = "Server.Contract.tlb";
        public const string ServerClass = "A8AD3C20-1916-406F-B8FA-A17C3C2475BC";
        /// <summary>
        /// Read as milliseconds, 600000 / 1000 / 60 gives the 10 minutes noted.
        /// </summary>
        public const int CheckWebSocketConnectionInterval = 600000; // 10 minutes
    }

    public static class WebSocketUri
    {
        /// <summary>
        /// A static field rather than a const, so it can be assigned before an IMClient is created;
        /// InitializeAsync reads it at that moment.
        /// </summary>
        public static string Value = "ws://localhost:49152/im-provider";
    }

    sealed class PresenceType
    {
        public const string ONLINE = "";
        public const string OFFLINE = "offline";
        public const string UNAVAILABLE = "unavailable";
        public const string CHAT = "chat";
        public const string BUSY = "busy";
        public const string DND = "dnd";
        public const string AWAY = "away";
        public const string BRB = "brb";
        public const string EXTENDED_AWAY = "xa";
        public const string DISCONNECTED = "disconnected";
    }
}
