using System.Runtime.InteropServices;
using Microsoft.Office.Uc;

namespace OutOfProcCOM
{
    /// <summary>
    /// The constructor discards both states, so instances carry no data.
    /// </summary>
    [ComVisible(true)]
    public class IMClientStateChangedEventData
    {
        public IMClientStateChangedEventData(ClientState previousClientState, ClientState clientState)
        {
        }
    }
}
