/*
 * Wraps one ClientWebSocket in a process-wide singleton that every COM object shares. ConnectAsync
 * opens the socket, remembers its address and starts a background receive loop; the loop
 * reassembles text messages and hands each one to OnMessageReceived subscribers, who must be
 * attached before a reply arrives. SendAsync writes one text message, and CheckConnection replaces
 * the socket and reconnects to the remembered address when it is no longer open. Connect, send and
 * disconnect failures are traced rather than thrown, so callers learn of them only through the
 * socket's state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MyWebSocket
{
    public class MyWebSocketClient
    {
        private ClientWebSocket clientWebSocket;
        private CancellationTokenSource cts;
        /// <summary>
        /// Set only after a successful connect; CheckConnection clears it so ConnectAsync will try
        /// again.
        /// </summary>
        private bool isConnected;
        /// <summary>
        /// Lazy builds the instance on first use of Instance, and its default mode lets only one
        /// thread run the factory.
        /// </summary>
        private static readonly Lazy<MyWebSocketClient> _instance = new Lazy<MyWebSocketClient>(() => new MyWebSocketClient());
        /// <summary>
        /// Remembered by ConnectAsync so CheckConnection can reconnect without being told the
        /// address; null until a connect succeeds.
        /// </summary>
        private Uri _uri;
        /// <summary>
        /// Subscribers are held by the singleton, not by the socket, so they stay attached when
        /// CheckConnection swaps in a new ClientWebSocket.
        /// </summary>
        public event Action<string> OnMessageReceived;

        private MyWebSocketClient()
        {
            clientWebSocket = new ClientWebSocket();
            cts = new CancellationTokenSource();
            isConnected = false;
        }

        public static MyWebSocketClient Instance
        {
            get { return _instance.Value; }
        }

        public async Task ConnectAsync(Uri uri)
        {
            // The connect is skipped only when a previous connect succeeded and the socket is
            // still open.
            if (!isConnected || clientWebSocket.State != WebSocketState.Open)
            {
                try
                {
                    await clientWebSocket.ConnectAsync(uri, cts.Token);
                    // The receive loop started below is async void and is not awaited, so
                    // ConnectAsync returns while it keeps reading in the background.
                    isConnected = true;
                    _uri = uri;
                    Trace.WriteLine($"Connected to WebSocket server {uri}");
                    Trace.WriteLine("Receive message event attached.");
                    // Start listening for messages

                    StartReceivingMessages();
                }
                catch (Exception ex)
                {
                    // The exception is swallowed: callers see a normal return and must check the
                    // socket state, as SendAsync does.
                    Trace.WriteLine("Error connecting to WebSocket server: " + ex.Message);
                }
            }
            else
            {
                Trace.WriteLine("WebSocket connection has been established, no need to re-connect");
            }
        }

        public async Task SendAsync(string message)
        {
            if (clientWebSocket.State != WebSocketState.Open)
            {
                Trace.WriteLine("WebSocket connection is not open.");
                return;
            }

            try
            {
                byte[] sendBytes = Encoding.UTF8.GetBytes(message);
                // The whole payload goes out as a single text message with endOfMessage true, and
                // it cannot be cancelled.
                await clientWebSocket.SendAsync(new ArraySegment<byte>(sendBytes), WebSocketMessageType.Text, true, CancellationToken.None);
                Trace.WriteLine("WebSocket client sent: " + message);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error sending message: " + ex.Message);
            }
        }

        private async void StartReceivingMessages()
        {
            // Holds the parts of a text message until its last part has arrived.
            var message = new MemoryStream();
            // The state is read from the field on each pass, and the loop ends once the socket
            // leaves Open, for example after a close frame arrives.
            while (clientWebSocket.State == WebSocketState.Open)
            {
                try
                {
                    // Each receive reads at most 1024 bytes; a longer text message is put together
                    // from its parts and decoded once, when EndOfMessage is set.
                    var buffer = new byte[1024];
                    var segment = new ArraySegment<byte>(buffer);
                    WebSocketReceiveResult result = await clientWebSocket.ReceiveAsync(segment, CancellationToken.None);
                    // Binary and Close messages fall through the switch without effect; a Close
                    // moves the state out of Open, which ends the loop.
                    switch (result.MessageType)
                    {
                        case WebSocketMessageType.Text:
                            message.Write(buffer, 0, result.Count);
                            // For example, a 2500-byte message can arrive as reads of 1024, 1024
                            // and 452 bytes, and only the last has EndOfMessage set.
                            if (!result.EndOfMessage)
                            {
                                break;
                            }
                            string receivedMessage = Encoding.UTF8.GetString(message.ToArray());
                            // Cleared so the next message starts empty; the same stream is reused
                            // for the life of the loop.
                            message.SetLength(0);
                            Trace.WriteLine("Websocket client got message " + receivedMessage);
                            // Handlers run on the receive loop, so the next receive waits until
                            // every handler returns.
                            OnMessageReceived?.Invoke(receivedMessage);
                            break;
                    }
                }
                catch (WebSocketException ex)
                {
                    Trace.WriteLine("WebSocket error: " + ex.Message);
                    break; // Stop listening if there's a WebSocket error
                }
            }
        }

        public async Task DisconnectAsync()
        {
            try
            {
                if (clientWebSocket.State == WebSocketState.Open)
                {
                    Trace.WriteLine("Disconnecting web socket connection");
                    await clientWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Client disconnecting", CancellationToken.None);
                    Trace.WriteLine($"Web socket is disconnected {clientWebSocket.State}");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error disconnecting from WebSocket server: " + ex.Message);
            }
        }

        public async Task CheckConnection()
        {
            Trace.WriteLine($"Checking web socket connection.....{clientWebSocket.State}");
            if (clientWebSocket.State != WebSocketState.Open)
            {
                Trace.WriteLine("Web socket connection is closed, reconnecting...");
                isConnected = false;
                // A ClientWebSocket cannot be connected twice, so a fresh instance is made;
                // ConnectAsync then starts a new receive loop on it.
                clientWebSocket = new ClientWebSocket();
                await ConnectAsync(_uri);
            }
            else
            {
                Trace.WriteLine("Web socket connection is open, no need to reconnect. Will check again in 10 minutes later");
            }
        }
    }
}
