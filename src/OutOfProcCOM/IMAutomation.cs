/*
 * Forwards conversation requests from the COM host to the shared WebSocket client as JSON, without
 * waiting for any reply. StartConversation and StartConversationEx send the same
 * start-conversation body; only the modes and participant URIs are passed on, while context types,
 * context data, callback and state are dropped.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.Office.Uc;
using MyWebSocket;

namespace OutOfProcCOM
{
    [ComVisible(true)]
    public class IMAutomation 
        : Automation
    {
        /// <summary>
        /// The shared singleton; nothing in this class connects it, so sends are dropped unless
        /// IMClient or another caller has already connected.
        /// </summary>
        private MyWebSocketClient _webSocketClient = MyWebSocketClient.Instance;
        public IMAutomation()
        {
            Trace.WriteLine("IMAutomation()");
        }

        void IAutomation.LaunchAddContactWizard(string _contactEmail)
        {
            throw new NotImplementedException();
        }

        ConversationWindow IAutomation.StartConversation(
            AutomationModalities _conversationModes, 
            string[] _participantUris, 
            AutomationModalitySettings[] _contextTypes, 
            object[] _contextDatas)
        {
            Trace.WriteLine("IAutomation.StartConversation()");
            // Serialized as
            // {"body":{"action":"start-conversation","conversationModes":N,"participantUris":[...]}},
            // with N the modality flags as an integer and no requestId; Wait blocks the COM call
            // until the send finishes or is dropped.
            _webSocketClient.SendAsync(JsonSerializer.Serialize(new 
                    {
                        body = new
                        {
                            action = "start-conversation",
                            conversationModes = (int)_conversationModes,
                            participantUris = _participantUris,
                        }
                    }
                    )).Wait();
            return null;
        }


        ConversationWindow IAutomation.JoinConference(string _conferenceUrl)
        {
            throw new NotImplementedException();
        }

        AsynchronousOperation IAutomation.StartConversationEx(
            AutomationModalities _conversationModes, 
            string[] _participantUris, 
            AutomationModalitySettings[] _contextTypes, 
            object[] _contextDatas, 
            object _callback, 
            object _state)
        {
            Trace.WriteLine("IAutomation.StartConversationEx()");

            // Sends the same body as StartConversation but without Wait, so the method returns
            // while the send may still be in progress.
            return _webSocketClient.SendAsync(JsonSerializer.Serialize(
                new
                {
                    body = new
                    {
                        action = "start-conversation",
                        conversationModes = (int)_conversationModes,
                        participantUris = _participantUris,
                    }
                }
            )) as AsynchronousOperation;
        }

        AsynchronousOperation IAutomation.JoinConferenceEx(string _conferenceUrl, Int64 _parentHWND, object _callback, object _state)
        {
            Trace.WriteLine("IAutomation.JoinConferenceEx()");
            return null;
        }

        ConversationWindow IAutomation.GetConversationWindow(Conversation _conversation)
        {
            throw new NotImplementedException();
        }
    }
}
