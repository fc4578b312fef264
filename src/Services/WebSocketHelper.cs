using System.Linq;
using System.Net;
using System.Net.WebSockets;
using WebSocketSharp;

namespace ConConnect.Services
{
    /// <summary>
    /// Helper class for setting up WebSocket options with headers and cookies. The ALTATEC Web integration requires that all headers
    /// and cookies from the auth flow must be passed to the WebSocket connection. 
    /// </summary>
    internal class WebSocketHelper
    {
        private readonly HttpWebRequestResponseData requestResponseData;

        public WebSocketHelper(HttpWebRequestResponseData requestResponseData)
        {
            this.requestResponseData = requestResponseData;
        }

        /// <summary>
        /// Sets headers and cookies for .NET ClientWebSocket WebSocket, from the HTTP response data.
        /// </summary>
        /// <param name="clientWebSocket">The WebSocket to configure</param>
        public void SetClientWebSocketHeadersAndCookies(ClientWebSocket clientWebSocket)
        {
            // Null response data or an empty header collection skips header copying, but cookies
            // are still assigned below.
            if (requestResponseData?.RequestHeaders != null && requestResponseData.RequestHeaders.Count > 0)
            {
                for (var i = 0; i < requestResponseData.RequestHeaders.Count; i++)
                {
                    var requestKey = requestResponseData.RequestHeaders.GetKey(i);
                    // Only the first value of a multi-valued header is forwarded; a header with no
                    // values passes null.
                    var requestValue = (requestResponseData.RequestHeaders.GetValues(i) ?? []).FirstOrDefault();

                    // Restricted headers such as Host or Content-Length would make
                    // SetRequestHeader throw, so they are left out.
                    if (!WebHeaderCollection.IsRestricted(requestKey))
                    {
                        clientWebSocket.Options.SetRequestHeader(requestKey, requestValue);
                    }
                }
            }

            // Assigned even when null, which clears any cookie container already on the options.
            clientWebSocket.Options.Cookies = requestResponseData?.CookieContainer;
        }
        
        /// <summary>
        /// Sets cookies for a websocket-sharp WebSocket, from the HTTP response data.
        /// </summary>
        /// <param name="webSocketSharp">The WebSocketSharp WebSocket to configure</param>
        public void SetWebSocketSharpCookies(WebSocketSharp.WebSocket webSocketSharp)
        {
            // Add the headers, as WebSocketSharp does not accept request headers directly in the WebSocket, but through the cookies only
            if (requestResponseData?.RequestHeaders != null && requestResponseData.RequestHeaders.Count > 0)
            {
                // Each header is sent as a cookie scoped to the request host and path "/", as
                // websocket-sharp offers no custom header option here.
                for (int i = 0; i < requestResponseData.RequestHeaders.Count; i++)
                {
                    // Skip restricted headers
                    if (!WebHeaderCollection.IsRestricted(requestResponseData.RequestHeaders.GetKey(i)))
                    {
                        webSocketSharp.SetCookie(new WebSocketSharp.Net.Cookie(requestResponseData.RequestHeaders.GetKey(i),
                            (requestResponseData.RequestHeaders.GetValues(i) ?? []).FirstOrDefault(), "/",
                            requestResponseData.HttpWebRequestUri.Host));
                    }
                }
            }

            // Add the cookies from the HttpWebResponse cookie container
            if (requestResponseData?.CookieContainer != null)
            {
                // Only cookies matching the original request URI are copied, keeping their own
                // path and domain.
                foreach (Cookie cookie in requestResponseData.CookieContainer.GetCookies(requestResponseData.HttpWebRequestUri)) 
                {
                    webSocketSharp.SetCookie(new WebSocketSharp.Net.Cookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain));
                }
            }
        }
    }
}
