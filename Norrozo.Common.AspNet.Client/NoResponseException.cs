using System;

namespace Norrozo.Common.AspNet.Client
{
    /// <summary>
    /// The server could not be reached; the transport failure is the inner exception.
    /// </summary>
    public class NoResponseException : Exception
    {
        public NoResponseException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
