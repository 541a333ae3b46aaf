/*
 * Supplies the OldState and NewState values that IMClient.SignIn passes to its OnStateChanged
 * handlers.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Uc;

namespace OutOfProcCOM
{
    /// <summary>
    /// Carries the client's state before and after a change to OnStateChanged handlers.
    /// </summary>
    [ComVisible(true)]
    public class IMClientStateChangedEventData : ClientStateChangedEventData
    {
        /// <summary>
        /// The fields are set only here and have no setters, so an instance never changes; when
        /// SignIn runs from the default state both values are SignedIn.
        /// </summary>
        public IMClientStateChangedEventData(ClientState previousClientState, ClientState clientState)
        {
            _oldState = previousClientState;
            _newState = clientState;
        }

        #region ClientStateChangedEventData Members

        public ClientState OldState
        {
            get { return _oldState; }
        }

        public ClientState NewState
        {
            get { return _newState; }
        }

        #endregion

        ClientState _oldState;
        ClientState _newState;
    }
}
