using System;
using System.Net;

namespace Norrozo.Common.AspNet.Client
{
    /// <summary>
    /// The server answered with a status that is not a success.
    /// </summary>
    public class SimpleHttpResponseException : Exception
    {
        public HttpStatusCode StatusCode { get; private set; }

        public SimpleHttpResponseException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }
    }
}
