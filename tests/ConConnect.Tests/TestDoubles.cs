/*
 * Provides test doubles for EndpointManager and HttpService: settings held in memory, a fixed
 * running version, an HTTP service driven by handlers that records every post, and a loopback
 * HttpListener that gives one canned JSON body. The tests combine them by handing the same
 * settings and version objects to the service and the manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ConConnect.Interfaces;
using ConConnect.Services;
using NLog;

namespace ConConnect.Tests
{
    /// <summary>
    /// Settings held in memory, so tests neither read nor save the user's settings.
    /// </summary>
    class TestSettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// Domains starts empty, so a test lists exactly the domains it needs.
        /// </summary>
        public StringCollection Domains { get; set; } = new StringCollection();
        public string DiscoveryEndpoint { get; set; }
        /// <summary>
        /// These timeouts and retry counts apply whenever discovery gives none of its own.
        /// </summary>
        public int DiscoveryTimeout { get; set; } = 1000;
        public int DiscoveryRetries { get; set; } = 2;
        public int LoginTimeout { get; set; } = 5000;
        public int LoginRetries { get; set; } = 2;
        public string SavedDomainJson { get; set; }
        public string DiscoveredDomainsJson { get; set; }
        public string DiscoveryEndpointPostfix { get; set; }
        public string AgentType { get; set; } = "ConConnect";
        public bool IsHttps { get; set; }
        public Version WarningClientVersion { get; set; }
        public Version MinimumClientVersion { get; set; }
    }

    class TestVersionProvider : IApplicationVersionProvider
    {
        /// <summary>
        /// This is a public field so a test can set the running version, which defaults to 1.2.3.4.
        /// </summary>
        public Version Version = new Version(1, 2, 3, 4);

        public Version GetRunningVersion() => Version;

        /// <summary>
        /// Parsing uses the real helper, so only the running version is faked.
        /// </summary>
        public Version TryParseOrNull(string versionString, string versionName, ILogger logger) =>
            JsonResponseVersionHelper.TryParseOrNull(versionString, versionName, logger);
    }

    /// <summary>
    /// Answers each request from a handler that gives the status and body, or throws.
    /// </summary>
    class FakeHttpService : IHttpService
    {
        /// <summary>
        /// By default both handlers throw, so a test that sets neither sees discovery and login
        /// fail as network errors.
        /// </summary>
        public Func<string, (HttpStatusCode status, string body)> OnGet = url => throw new WebException("no discovery");
        public Func<string, (HttpStatusCode status, string body)> OnPost = url => throw new WebException("no login");
        /// <summary>
        /// Records every posted URL in call order, so tests can count attempts and see which
        /// domains were tried.
        /// </summary>
        public readonly List<string> Posts = new List<string>();

        public string Get(string url, int timeout, out HttpStatusCode statusCode, out string contentType)
        {
            var (status, body) = OnGet(url);
            statusCode = status;
            contentType = "application/json";
            return body;
        }

        public string Post(string url, string body, int timeout, out HttpStatusCode statusCode, out string contentType, out HttpWebRequest request)
        {
            // Posts may arrive from several threads at once, so the list is locked while a URL is
            // added.
            lock (Posts)
            {
                Posts.Add(url);
            }
            var (status, response) = OnPost(url);
            statusCode = status;
            contentType = "application/json";
            // No HttpWebRequest is produced, so callers receive null here.
            request = null;
            return response;
        }
    }

    /// <summary>
    /// An HttpListener on 127.0.0.1 that answers every request with the handler's JSON body and
    /// keeps the last request's body and headers.
    /// </summary>
    class LocalHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Field initialisers run before the constructor body, so the port is chosen before the
        /// prefix is built from it.
        /// </summary>
        public readonly int Port = FreePort();
        public string LastBody;
        public WebHeaderCollection LastHeaders;

        public LocalHttpServer(string responseBody)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            // Serves requests in the background until Dispose closes the listener. GetContext then
            // throws, and the loop returns.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        // Each request overwrites the last body and headers, so a test reads them
                        // once its own call has returned.
                        LastBody = reader.ReadToEnd();
                    }
                    LastHeaders = (WebHeaderCollection)context.Request.Headers;
                    byte[] bytes = Encoding.UTF8.GetBytes(responseBody);
                    context.Response.ContentType = "application/json";
                    // The content length is set before the body is written, so the response is
                    // sent whole rather than chunked.
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose a free port. The listener is stopped at once so
        /// the caller can bind that port.
        /// </summary>
        public static int FreePort()
        {
            var tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            int port = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Closing the listener also ends the background loop.
            listener.Close();
        }
    }
}
