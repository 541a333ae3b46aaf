using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.Office.Uc;
using System.Security.Cryptography;

// COM

// https://learn.microsoft.com/en-us/previous-versions/office/developer/office-2007/ms565997(v=office.12)
// https://learn.microsoft.com/en-us/openspecs/office_protocols/ms-ucciwe/eac8c5ad-ad6b-40f9-8f44-abc49714fd5a
namespace OutOfProcCOM
{
    /// <summary>
    /// Conversation manager exposed to the Office client over COM.
    /// 
    /// NOTE: Conversations are not supported; the members only trace their calls.
    /// </summary>
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(_IConversationManagerEvents))]
    public class IMConversationManager : ConversationManager, IConversationManager, _IConversationManagerEvents_Event
    {
        // DO NOT remove this constructor. The underlying marshalling classes expect to have the constructor there
        // for their use. If it is removed, you'll get file load errors while trying to run an OOP COM client.
        public IMConversationManager() : base()
        {
            // write an init statement to Trace
            Trace.WriteLine("IMConversationManager()");
        }

        #region IConversationManager implementation

        /// <summary>
        /// Throws, so the client cannot start a conversation through this manager.
        /// </summary>
        public Conversation AddConversation()
        {
            Trace.WriteLine("ConversationManager.AddConversation()");
            throw new NotImplementedException();
        }

        public Conversation JoinConference(string _conferenceUrl)
        {
            Trace.WriteLine($"ConversationManager.JoinConference({_conferenceUrl})");
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws on every read, as do the other collection properties below.
        /// </summary>
        public ConversationSummarizerStates SummarizerStates
        {
            get
            {
                Trace.WriteLine("ConversationManager.ConversationSummarizerStates => Not Implemented");
                throw new NotImplementedException();
            }
        }

        public ConversationCollection Conversations
        {
            get
            {
                Trace.WriteLine("ConversationManager.ConversationCollection");
                throw new NotImplementedException();
            }
        }

        public VoiceMailsManager VoiceMailsManager
        {
            get
            {
                Trace.WriteLine("ConversationManager.VoiceMailsManager");
                throw new NotImplementedException();
            }
        }

        public PreviousConversationsManagerDictionary PreviousConversationsManagers
        {
            get
            {
                Trace.WriteLine("ConversationManager.PreviousConversationsManagers");
                throw new NotImplementedException();
            }
        }
        #endregion // #region IConversationManager implementation

        #region _IConversationManagerEvents implementation
        /// <summary>
        /// Declared to satisfy the events interface; nothing in this class raises them.
        /// </summary>
        public event _IConversationManagerEvents_OnConversationAddedEventHandler OnConversationAdded;
        public event _IConversationManagerEvents_OnConversationRemovedEventHandler OnConversationRemoved;
        public event _IConversationManagerEvents_OnSummarizerStatesChangedEventHandler OnSummarizerStatesChanged;
        #endregion // #region _IConversationManagerEvents implementation
    }

}
