/*
 * Runs WebSocketWrapper against a websocket-sharp server on loopback, once with each backend,
 * through a full handshake, a text exchange read in small pieces, and a close. It also checks that
 * the login request's header and cookie reach the server.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ConConnect.Properties;
using ConConnect.Services;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;
using WebSocketCloseStatus = System.Net.WebSockets.WebSocketCloseStatus;
using WebSocketMessageType = System.Net.WebSockets.WebSocketMessageType;
using WebSocketReceiveResult = System.Net.WebSockets.WebSocketReceiveResult;
using WebSocketState = System.Net.WebSockets.WebSocketState;

namespace ConConnect.Tests
{
    public class WebSocketWrapperTests
    {
        /// <summary>
        /// The server creates behavior instances itself, so what it sees is kept in static fields
        /// for the test to read. The test resets them before each run.
        /// </summary>
        public class ReplyBehavior : WebSocketBehavior
        {
            public static string Header;
            public static string HeaderAsCookie;
            public static string Cookie;

            protected override void OnOpen()
            {
                // X-Test is read both as a header and as a cookie, because each backend delivers
                // it differently.
                Header = Context.Headers["X-Test"];
                HeaderAsCookie = Context.CookieCollection["X-Test"]?.Value;
                Cookie = Context.CookieCollection["session"]?.Value;
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                Send("reply to " + e.Data);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ConnectsWithTheLoginHeadersAndCookiesThenTalksAndCloses(bool forceWebSocketSharp)
        {
            int port = LocalHttpServer.FreePort();
            var server = new WebSocketServer(IPAddress.Loopback, port);
            server.AddWebSocketService<ReplyBehavior>("/ws");
            ReplyBehavior.Header = ReplyBehavior.HeaderAsCookie = ReplyBehavior.Cookie = null;
            server.Start();
            // The setting must be set before ConnectAsync, which reads it to choose the backend.
            // The finally block puts it back.
            Settings.Default["ForceWin7WebSocketLibrary"] = forceWebSocketSharp;
            try
            {
                // This request is never sent. Only its headers and cookies are carried into the
                // handshake.
                var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{port}/api/v1/login");
                request.Headers["X-Test"] = "header value";
                request.CookieContainer = new CookieContainer();
                // The cookie's domain matches the websocket host, 127.0.0.1.
                request.CookieContainer.Add(new System.Net.Cookie("session", "cookie-value", "/", "127.0.0.1"));

                using (var webSocket = new WebSocketWrapper())
                {
                    // The token cancels after 10 seconds, so a stuck wait fails the test instead
                    // of hanging it.
                    var token = new CancellationTokenSource(10000).Token;
                    await webSocket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/ws"), new HttpWebRequestResponseData(request), token);
                    Assert.Equal(WebSocketState.Open, webSocket.State);

                    await webSocket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("hello")), WebSocketMessageType.Text, true, token);
                    // A small buffer makes the reply arrive over several reads.
                    var reply = new StringBuilder();
                    // The 14-byte reply arrives as reads of 4, 4, 4 and 2 bytes.
                    byte[] buffer = new byte[4];
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                        reply.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    }
                    while (!result.EndOfMessage);
                    Assert.Equal("reply to hello", reply.ToString());
                    // The server has opened the session by the time it replies.
                    Assert.Equal("header value", forceWebSocketSharp ? ReplyBehavior.HeaderAsCookie : ReplyBehavior.Header);
                    Assert.Equal("cookie-value", ReplyBehavior.Cookie);

                    await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "done", token);
                    // Once the close completes, both backends report Closed.
                    Assert.Equal(WebSocketState.Closed, webSocket.State);
                }
            }
            finally
            {
                Settings.Default["ForceWin7WebSocketLibrary"] = false;
                server.Stop();
            }
        }
    }
}
