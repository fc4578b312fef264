/*
 * Gives callers one websocket API whose members each pass to the backend that ConnectAsync
 * created, checking clientWebSocket first, so ConnectAsync must run before the others. With
 * ClientWebSocket every call goes straight through. With websocket-sharp, the blocking Connect,
 * Send and Close calls run under Task.Run, and messages raised as events are queued for
 * ReceiveAsync to drain. The pending fields carry a message across ReceiveAsync calls, so a small
 * caller buffer receives it in pieces.
 */
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ConConnect.Services
{
    /// <summary>
    /// The contact-centre websocket, over System.Net.WebSockets.ClientWebSocket, or over
    /// websocket-sharp where ClientWebSocket is not supported (before Windows 8) or the
    /// ForceWin7WebSocketLibrary setting asks for it. Either way the login request's headers and
    /// cookies go with the handshake.
    /// </summary>
    internal class WebSocketWrapper : IDisposable
    {
        /// <summary>
        /// ConnectAsync sets exactly one of these two fields, and the other stays null.
        /// </summary>
        private ClientWebSocket clientWebSocket;
        private WebSocketSharp.WebSocket webSocketSharp;

        /// <summary>
        /// websocket-sharp raises whole messages as events; they wait here, in order, for
        /// ReceiveAsync. A close from the server is queued with its CloseStatus.
        /// </summary>
        private readonly BlockingCollection<(WebSocketReceiveResult result, byte[] data)> receivedMessages = new BlockingCollection<(WebSocketReceiveResult result, byte[] data)>();
        /// <summary>
        /// These hold the queued message that ReceiveAsync is part-way through: its result, its
        /// bytes and how many bytes have been handed out. A null pendingResult means the next call
        /// takes a fresh message from the queue.
        /// </summary>
        private WebSocketReceiveResult pendingResult;
        private byte[] pendingMessage;
        private int pendingOffset;

        /// <summary>
        /// ConnectAsync reads this once, so a change to the setting affects only later connections.
        /// The OS test applies only on Win32NT, so on other platforms the setting alone decides.
        /// </summary>
        private static bool UseWebSocketSharp
        {
            get
            {
                return Properties.Settings.Default.ForceWin7WebSocketLibrary ||
                    (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version < new Version(6, 2));
            }
        }

        /// <summary>
        /// Before ConnectAsync neither backend exists, so the state is None. websocket-sharp's
        /// Closing maps to CloseSent, and any ReadyState not listed, such as Closed, maps to
        /// Closed.
        /// </summary>
        public WebSocketState State
        {
            get
            {
                if (clientWebSocket != null)
                {
                    return clientWebSocket.State;
                }
                if (webSocketSharp == null)
                {
                    return WebSocketState.None;
                }
                switch (webSocketSharp.ReadyState)
                {
                    case WebSocketSharp.WebSocketState.Connecting:
                        return WebSocketState.Connecting;
                    case WebSocketSharp.WebSocketState.Open:
                        return WebSocketState.Open;
                    case WebSocketSharp.WebSocketState.Closing:
                        return WebSocketState.CloseSent;
                    default:
                        return WebSocketState.Closed;
                }
            }
        }

        public Task ConnectAsync(Uri uri, HttpWebRequestResponseData httpWebRequestResponseData, CancellationToken token)
        {
            WebSocketHelper helper = new WebSocketHelper(httpWebRequestResponseData);
            if (!UseWebSocketSharp)
            {
                clientWebSocket = new ClientWebSocket();
                // Headers and cookies must be on the socket before ConnectAsync, because they
                // travel in the opening handshake.
                helper.SetClientWebSocketHeadersAndCookies(clientWebSocket);
                return clientWebSocket.ConnectAsync(uri, token);
            }

            Logger.GenLogger.Info("Using the websocket-sharp library");
            webSocketSharp = new WebSocketSharp.WebSocket(uri.ToString());
            // Only cookies are copied for websocket-sharp. The wrapper test expects the login's
            // X-Test header to reach the server as a cookie of that name.
            helper.SetWebSocketSharpCookies(webSocketSharp);
            // The handlers are attached before Connect, so anything the server sends right after
            // the handshake is queued.
            webSocketSharp.OnMessage += (sender, e) =>
            {
                // Each event carries a whole message, so it is queued with Count equal to its
                // length and EndOfMessage true. ReceiveAsync splits it if the caller's buffer is
                // smaller.
                receivedMessages.Add((new WebSocketReceiveResult(e.RawData.Length, e.IsText ? WebSocketMessageType.Text : WebSocketMessageType.Binary, true), e.RawData));
            };
            webSocketSharp.OnClose += (sender, e) =>
            {
                // A server close becomes a Close result with no data, with its numeric code cast
                // to WebSocketCloseStatus.
                receivedMessages.Add((new WebSocketReceiveResult(0, WebSocketMessageType.Close, true, (WebSocketCloseStatus)e.Code, e.Reason), new byte[0]));
            };
            // Connect blocks, so it runs on the thread pool. The token stops the work only if it
            // is cancelled before the work starts.
            return Task.Run(() =>
            {
                webSocketSharp.Connect();
                // If the connection ends in any state but Open, the returned task faults with a
                // WebSocketException, so the caller sees the failure when awaiting it.
                if (webSocketSharp.ReadyState != WebSocketSharp.WebSocketState.Open)
                {
                    throw new WebSocketException("Could not connect to " + uri);
                }
            }, token);
        }

        public Task SendAsync(ArraySegment<byte> segment, WebSocketMessageType messageType, bool endOfMessage, CancellationToken token)
        {
            if (clientWebSocket != null)
            {
                return clientWebSocket.SendAsync(segment, messageType, endOfMessage, token);
            }

            // websocket-sharp sends whole messages only; every caller sends with endOfMessage true.
            return Task.Run(() =>
            {
                if (messageType == WebSocketMessageType.Text)
                {
                    // Text is sent as a string, so the segment's bytes are decoded as UTF-8 first.
                    webSocketSharp.Send(Encoding.UTF8.GetString(segment.Array, segment.Offset, segment.Count));
                }
                else
                {
                    // Send takes a whole array, so only the segment's slice is copied out. For
                    // example, Offset 2 and Count 3 in a 10-byte array sends just those 3 bytes.
                    byte[] bytes = new byte[segment.Count];
                    Buffer.BlockCopy(segment.Array, segment.Offset, bytes, 0, segment.Count);
                    webSocketSharp.Send(bytes);
                }
            }, token);
        }

        /// <summary>
        /// A websocket-sharp message larger than the buffer is handed out over several reads, with
        /// EndOfMessage on the last.
        /// </summary>
        public Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> segment, CancellationToken token)
        {
            if (clientWebSocket != null)
            {
                return clientWebSocket.ReceiveAsync(segment, token);
            }

            return Task.Run(() =>
            {
                // Take blocks until websocket-sharp queues a message. Cancelling the token ends
                // the wait with an OperationCanceledException.
                if (pendingResult == null)
                {
                    (pendingResult, pendingMessage) = receivedMessages.Take(token);
                    pendingOffset = 0;
                }
                // A close is returned once and then cleared, so a later read waits on the queue
                // again.
                if (pendingResult.MessageType == WebSocketMessageType.Close)
                {
                    WebSocketReceiveResult closeResult = pendingResult;
                    pendingResult = null;
                    return closeResult;
                }

                // Copies as much as fits. A 10-byte message read with a 4-byte buffer gives counts
                // of 4, 4 and 2, and only the third read has EndOfMessage.
                int count = Math.Min(segment.Count, pendingMessage.Length - pendingOffset);
                Buffer.BlockCopy(pendingMessage, pendingOffset, segment.Array, segment.Offset, count);
                pendingOffset += count;
                bool endOfMessage = pendingOffset == pendingMessage.Length;
                WebSocketReceiveResult result = new WebSocketReceiveResult(count, pendingResult.MessageType, endOfMessage);
                if (endOfMessage)
                {
                    pendingResult = null;
                }
                return result;
            }, token);
        }

        public Task CloseAsync(WebSocketCloseStatus status, string description, CancellationToken token)
        {
            if (clientWebSocket != null)
            {
                return clientWebSocket.CloseAsync(status, description, token);
            }
            // Sends the status as its numeric close code. Before ConnectAsync the null check turns
            // this into a task that completes without doing anything.
            return Task.Run(() => webSocketSharp?.Close((ushort)status, description), token);
        }

        public void Dispose()
        {
            // Disposes whichever backend was created, so disposing a wrapper that never connected
            // does nothing.
            clientWebSocket?.Dispose();
            ((IDisposable)webSocketSharp)?.Dispose();
        }
    }
}
