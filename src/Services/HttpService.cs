/*
 * Sends the GET and POST requests used for discovery and login, each after checking that the URL
 * is an absolute http or https address with a host. Post adds a JSON content type, a user agent
 * and version header built from the settings and version providers, and a new cookie container,
 * then hands the request back to the caller. Get and Post share GetResponse, which returns the
 * body only for a 200 response and caps how much is read. HttpWebRequestResponseData keeps a
 * request's URI, headers and cookie container.
 */
using ConConnect.Interfaces;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ConConnect.Services
{
    public class HttpService : IHttpService
    {
        private readonly ISettingsProvider settingsProvider;
        private readonly IApplicationVersionProvider applicationVersionProvider;
        const string XAgentVersion = "X-Agent-Version";

        public HttpService() :this(new DefaultSettingsProvider(), new ApplicationVersionProvider())
        {
        }        
        public HttpService(ISettingsProvider settingsProvider) :this(settingsProvider, new ApplicationVersionProvider())
        {
        }
        public HttpService(ISettingsProvider settingsProvider, IApplicationVersionProvider applicationVersionProvider)
        {
            this.settingsProvider = settingsProvider;
            this.applicationVersionProvider = applicationVersionProvider;
        }
        public string Get(string url, int timeout, out HttpStatusCode statusCode, out string contentType)
        {
            if (!IsValidUrl(url))
            {
                throw new ArgumentException(InvalidUrl, nameof(url));
            }
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = "GET";
            // HttpWebRequest.Timeout is in milliseconds.
            webRequest.Timeout = timeout;
            return GetResponse(webRequest, out statusCode, out contentType);
        }

        const string ResponseTooLarge = "Response data exceeds 255 KB.";
        const string InvalidUrl = "Invalid URL.";
        /// <summary>
        /// 256 × 1024 − 1024 = 261,120 bytes, the 255 KB named in ResponseTooLarge.
        /// </summary>
        const int SizeLimit = 256 * 1024 - 1024;

        public string Post(string url, string body, int timeout, out HttpStatusCode statusCode, out string contentType, out HttpWebRequest request)
        {
            if (!IsValidUrl(url))
            {
                throw new ArgumentException(InvalidUrl, nameof(url));
            }
            string agentType = settingsProvider.AgentType;
            var version = applicationVersionProvider.GetRunningVersion();
            request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Timeout = timeout;
            // A new container per request collects the cookies from the response, and the request
            // is returned through the out parameter so callers can read them.
            request.CookieContainer = new CookieContainer();
            // The user agent is "{AgentType}/{version}", and the same version is sent in
            // X-Agent-Version.
            request.UserAgent = $"{agentType}/{version}";
            request.Headers[XAgentVersion] = version.ToString();

            byte[] bytes = Encoding.UTF8.GetBytes(body);
            // ContentLength must be the UTF-8 byte count, not the string length; the two differ
            // for non-ASCII characters.
            request.ContentLength = bytes.Length;

            // Write body:
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            return GetResponse(request, out statusCode, out contentType);            
        }
        private string GetResponse(HttpWebRequest request, out HttpStatusCode statusCode, out string contentType)
        {
            // Disposing the response releases the connection even when the size check throws.
            using (var res = (HttpWebResponse)request.GetResponse())
            {
                statusCode = res.StatusCode;
                contentType = res.ContentType;
                if (statusCode == HttpStatusCode.OK)
                {
                    using (var streamReader = res.GetResponseStream())
                    using (var memoryStream = new MemoryStream())
                    {
                        const int bufferSize = 8192;
                        var buffer = new byte[bufferSize];
                        int read;
                        long totalRead = 0;

                        // Reads in 8 KiB chunks and stops as soon as the running total passes the
                        // limit. Example: 31 full chunks make 253,952 bytes and pass, while a 32nd
                        // brings the total to 262,144 and throws.
                        while ((read = streamReader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            totalRead += read;
                            if (totalRead > SizeLimit)
                            {
                                throw new InvalidDataException(ResponseTooLarge);
                            }
                            memoryStream.Write(buffer, 0, read);
                        }

                        // Rewinds before decoding. StreamReader uses UTF-8 unless the body starts
                        // with a byte order mark.
                        memoryStream.Position = 0;
                        using (var reader = new StreamReader(memoryStream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
                else
                {
                    // A non-200 status that reaches here returns null, leaving callers to act on
                    // statusCode.
                    return null;
                }
            }
        }

        /// <summary>
        /// Rejects URLs that are blank, relative or malformed, use a scheme other than http or
        /// https, or have an empty host.
        /// </summary>
        private bool IsValidUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uriResult))
            {
                return false;
            }

            if (uriResult.Scheme != Uri.UriSchemeHttp && uriResult.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(uriResult.Host))
            {
                return false;
            }
            
            return true;
        }
    }
    /// <summary>
    /// Keeps a request's URI, headers and cookie container, read in the constructor.
    /// </summary>
    class HttpWebRequestResponseData
    {
        WebHeaderCollection headers;
        Uri httpWebRequestUri;
        CookieContainer cookieContainer;
        public HttpWebRequestResponseData(HttpWebRequest request)
        {
            httpWebRequestUri = request.RequestUri;
            headers = request.Headers;
            cookieContainer = request.CookieContainer;
        }

        public Uri HttpWebRequestUri { get { return httpWebRequestUri; } }
        public WebHeaderCollection RequestHeaders { get { return headers; } }
        public CookieContainer CookieContainer { get { return cookieContainer; } }
    }
}
