/*
 * HTTP GET and POST that return the body as a string, with status and content type as outs.
 */
using System.Net;

namespace ConConnect.Interfaces
{
    public interface IHttpService
    {
        string Get(string url, int timeout, out HttpStatusCode statusCode, out string contentType);
        string Post(string url, string body, int timeout, out HttpStatusCode statusCode, out string contentType, out HttpWebRequest request);
    }
}
