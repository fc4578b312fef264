using System;

namespace ConConnect.Services
{
    /// <summary>
    /// Centralized WebSocket timeout constants used across ALTATEC client and service layers.
    /// </summary>
    public static class WebSocketTimeouts
    {
        /// <summary>
        /// Maximum time to wait for the WebSocket send mutex.
        /// Prevents indefinite blocking when concurrent sends occur during shutdown.
        /// </summary>
        public static readonly TimeSpan SendMutexTimeout = TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// Timeout for sending the WebSocket close frame handshake.
        /// </summary>
        public static readonly TimeSpan WebSocketCloseTimeout = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Delay between sending the shutdown signal and forcefully closing the WebSocket.
        /// Used as a graceful period when awaiting background receive tasks.
        /// </summary>
        public static readonly TimeSpan WebSocketCloseDelay = TimeSpan.FromMilliseconds(1000);

        /// <summary>
        /// Polling interval when waiting for the WebSocket to reach a target state
        /// (e.g. checking if it has closed after sending the close handshake).
        /// </summary>
        public static readonly TimeSpan WebSocketStateCheckInterval = TimeSpan.FromMilliseconds(200);
    }
}
