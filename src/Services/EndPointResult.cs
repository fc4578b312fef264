/*
 * Holds the outcome of one login attempt: the parsed login response, the request that produced it,
 * and any exception. Success needs no exception, a response, and a non-empty token.
 */
using System;
using System.Net;

namespace ConConnect.Services
{
    public class EndPointResult
    {
        public EndPointResult(LoginResponse loginResponse, HttpWebRequest httpWebRequest, Exception responseException)
        {
            LoginResponse = loginResponse;
            HttpWebRequest = httpWebRequest;
            ResponseException = responseException;
        }
        public LoginResponse LoginResponse { get; }
        public HttpWebRequest HttpWebRequest { get; }
        public Exception ResponseException { get; }

        public bool IsSuccess => ResponseException == null && LoginResponse != null && !string.IsNullOrEmpty(LoginResponse.token);
    }
}
