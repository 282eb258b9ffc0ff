/*
 * Turns a non-success response into SimpleHttpResponseException with the status code and the
 * framework's message. The content is read and disposed first, so the exception never carries the
 * body.
 */
using System;
using System.Net.Http;

namespace Norrozo.Common.AspNet.Client.Extensions
{
    public static class HttpResponseMessageExtensions
    {
        public static void EnsureSuccessStatusCode(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            response.Content?.ReadAsStringAsync().GetAwaiter().GetResult();

            if (response.Content != null)
            {
                response.Content.Dispose();
            }

            var message = string.Empty;

            try
            {
                // Called only to obtain the framework's message text; its exception is caught
                // right away.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            throw new SimpleHttpResponseException(response.StatusCode, message);
        }
    }
}
