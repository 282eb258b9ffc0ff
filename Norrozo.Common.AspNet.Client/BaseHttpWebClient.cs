/*
 * Base for typed JSON clients. The short protected helpers wrap a relative URI, and a body where
 * there is one, in a request object. They pass it to a verb method that holds the instance lock,
 * builds the URI with BuildUri and sends through a fresh HttpClient, blocking on .Result. The verb
 * method then checks the status with HttpResponseMessageExtensions and converts the body with
 * HandleResponse. Certificate validation during the send records the server certificate and policy
 * errors in instance properties. A certificate with errors is accepted only if its thumbprint is
 * in AcceptedServerCertificateHashes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Norrozo.Common.AspNet.Client.Extensions;
using Norrozo.Common.AspNet.Security;

namespace Norrozo.Common.AspNet.Client
{
    /// <summary>
    /// Base for typed JSON clients. Each call builds a fresh HttpClient under a per-instance lock
    /// and disposes it when the call ends, and non-success statuses surface as exceptions.
    /// </summary>
    public abstract class BaseHttpWebClient
    {
        /// <summary>
        /// Taken by every verb method, so an instance sends one request at a time. This keeps the
        /// certificate properties written during validation tied to the call that holds the lock.
        /// </summary>
        private object locker = new object();

        protected BaseHttpWebClient(string address)
        {
            BaseAddress = address;

            if (!string.IsNullOrEmpty(BaseAddress) && !BaseAddress.EndsWith("/"))
            {
                BaseAddress = $"{BaseAddress}/";
            }

            // Starts empty, so by default any certificate with policy errors is rejected.
            AcceptedServerCertificateHashes = new HashSet<string>();
        }

        protected abstract string GetClientIdentifier();

        public virtual string BaseAddress { get; protected set; }

        /// <summary>
        /// When true, HandleResponse passes every JSON-deserialized result through Base64.Decode
        /// before loading it. Primitive results skip this.
        /// </summary>
        public bool PasswordEncryption { get; protected set; }

        /// <summary>
        /// Written only when validation sees policy errors: true if rejected, false if accepted by
        /// thumbprint. An error-free connection leaves it unchanged.
        /// </summary>
        public bool HasSslErrors { get; protected set; }

        public SslPolicyErrors SslPolicyErrors { get; protected set; }

        /// <summary>
        /// Overwritten on every connection that reaches the validation callback.
        /// </summary>
        public CertificateInfo ServerCertificate { get; protected set; }

        /// <summary>
        /// Each verb method calls this once and disposes the client when its lock block ends. With
        /// redirects off, a 3xx reply is not followed and fails the status check as non-success.
        /// </summary>
        protected virtual HttpClient InitializeHttpClient()
        {
            var httpClientHandler = new HttpClientHandler();
            httpClientHandler.AllowAutoRedirect = false;

            // Set on this handler alone, so each client validates only its own connections.
            httpClientHandler.ServerCertificateCustomValidationCallback = ServerCertificateValidation;
            // new Uri requires BaseAddress to be an absolute URI string, or it throws.
            HttpClient httpClient = new HttpClient(httpClientHandler)
            {
                MaxResponseContentBufferSize = int.MaxValue,
                BaseAddress = new Uri(BaseAddress),
            };

            // Clearing first leaves application/json as the only Accept value.
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));

            return httpClient;
        }

        /// <summary>
        /// Copies the raw bytes into an X509Certificate2 to build CertificateInfo. Returning false
        /// aborts the connection, which the verb methods then report as NoResponseException.
        /// </summary>
        private bool ServerCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            SslPolicyErrors = sslPolicyErrors;
            var cert = new X509Certificate2(certificate.GetRawCertData());

            ServerCertificate = new CertificateInfo(cert);

            // No policy errors: the certificate is accepted whatever the hash set holds.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true; // Is valid
            }

            // HashSet<string> compares ordinally and case-sensitively unless it was built with
            // another comparer. ThumbPrint must match a stored entry exactly.
            bool isAccepted = AcceptedServerCertificateHashes.Contains(ServerCertificate.ThumbPrint);
            HasSslErrors = !isAccepted;

            return isAccepted;
        }

        /// <summary>
        /// Public and settable, so callers can add thumbprints between calls; it is read again on
        /// each validation.
        /// </summary>
        public HashSet<string> AcceptedServerCertificateHashes { get; set; }

        /// <summary>
        /// Replace is not rescanned: "api//items" becomes "api/items", but "a///b" becomes "a//b".
        /// string.Format then parses braces with no arguments. "{{" becomes "{", and a lone "{" or
        /// "{0}" throws FormatException.
        /// </summary>
        public virtual string BuildUri(string uri)
        {
            // Avoid double slashes
            uri = uri.Replace("//", "/");

            return string.Format(CultureInfo.InvariantCulture, uri, Array.Empty<object>());
        }

        private void ThrowNoResponse(string uri, Exception ex = null, [CallerMemberName]string caller = null)
        {
            throw new NoResponseException($"No response from '{BaseAddress}{uri}'", ex);
        }

        /// <summary>
        /// The message is the response's ToString text, followed by "|-&gt; Content : " and the
        /// body when the body is not empty.
        /// </summary>
        private void ThrowNotSuccesfulException(string uri, string content, HttpResponseMessage response, Exception ex = null, [CallerMemberName]string caller = null)
        {
            var error = response.ToString() ?? "";
            if (!string.IsNullOrEmpty(content))
            {
                error += "|-> Content : " + content;
            }

            throw new Exception(error, ex);
        }

        /// <summary>
        /// Turns a response into a typed result. A failure while reading or converting a success
        /// body is thrown to the caller.
        /// </summary>
        private async Task<_Response_> HandleResponse<_Response_>(string uri, HttpResponseMessage responseMessage, [CallerMemberName] string method = "")
            where _Response_ : BaseResponse, new()
        {
            // Created first so its ResultType decides how the body is parsed. The body is read as
            // a string up front so it can go into the error message.
            _Response_ response = new _Response_();
            string content = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (responseMessage.IsSuccessStatusCode)
            {
                try
                {
                    // IsPrimitive covers bool, char and the numeric types, but not string or
                    // decimal. A body "42" with an int result gives 42. A string result goes
                    // through JSON, so its body must be a quoted JSON string.
                    if (response.ResultType.IsPrimitive)
                    {
                        content = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // The invariant culture reads "1.5" alike under every current culture.
                        var primitive = Convert.ChangeType(content, response.ResultType, CultureInfo.InvariantCulture);

                        response.LoadObjectResult(primitive);
                        return response;
                    }

                    // Uses a default JsonSerializer, not the request's settings.
                    using (var stream = responseMessage.Content.ReadAsStreamAsync().Result)
                    using (var reader = new StreamReader(stream))
                    using (JsonReader json = new JsonTextReader(reader))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        var result = serializer.Deserialize(json, response.ResultType);

                        // The decoded value must still be a _Result_, or LoadObjectResult throws.
                        if (PasswordEncryption)
                        {
                            result = Common.Helper.Base64.Decode<object>(result);
                        }

                        response.LoadObjectResult(result);
                        return response;
                    }
                }
                catch (Exception)
                {
                    // A bare throw rethrows with the original stack trace.
                    throw;
                }
            }

            ThrowNotSuccesfulException(uri, content, responseMessage, caller: "HandleResponse");

            return response;
        }

        #region Get

        /// <summary>
        /// Any failure is wrapped in an exception "Error while GET-{uri}". A status failure
        /// (SimpleHttpResponseException) or a connection failure (NoResponseException) sits in
        /// InnerException.
        /// </summary>
        protected _Result_ Get<_Result_>(string uri)
        {
            try
            {
                var request = new GetRequest<BaseResponse<_Result_>>(uri);
                var response = Get<GetRequest<BaseResponse<_Result_>>, BaseResponse<_Result_>>(request);

                return response.Result;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error while GET-{uri}", ex);
            }
        }

        protected _Response_ Get<_Request_, _Response_>(_Request_ request)
            where _Request_ : GetRequest<_Response_>
            where _Response_ : BaseResponse, new()
        {
            // The client is disposed at the end of this block, after HandleResponse has read the
            // body.
            lock (locker)
            {
                using HttpClient httpClient = InitializeHttpClient();

                // Avoid double slashes
                var uri = BuildUri(request.Uri);

                HttpResponseMessage responseMessage = null;

                try
                {
                    // ResponseHeadersRead returns once the headers arrive. The body is read later
                    // in HandleResponse, while the client is still alive.
                    responseMessage = httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).Result;
                    // A non-success status throws SimpleHttpResponseException, which goes to the
                    // caller unwrapped. Other failures, including the AggregateException from
                    // .Result on a network error or a rejected certificate, become
                    // NoResponseException.
                    HttpResponseMessageExtensions.EnsureSuccessStatusCode(responseMessage);
                }
                catch (SimpleHttpResponseException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    // ThrowNoResponse always throws, so responseMessage is set after this block.
                    ThrowNoResponse(uri, ex);
                }

                var response = HandleResponse<_Response_>(uri, responseMessage).Result;

                return response;
            }
        }

        #endregion



        #region Post

        /// <summary>
        /// Same wrapping as Get, with "Error while POST-{uri}".
        /// </summary>
        protected _Result_ Post<_Body_, _Result_>(string uri, _Body_ body) where _Body_ : class
        {
            try
            {
                var request = new PostRequest<BaseResponse<_Result_>, _Body_>(body, uri);
                var response = Post<PostRequest<BaseResponse<_Result_>, _Body_>, BaseResponse<_Result_>>(request);

                return response.Result;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error while POST-{uri}", ex);
            }
        }

        protected _Response_ Post<_Request_, _Response_>(_Request_ request)
            where _Request_ : BaseBodyRequest<_Response_>
            where _Response_ : BaseResponse, new()
        {
            lock (locker)
            {
                using HttpClient httpClient = InitializeHttpClient();

                // Avoid double slashes
                var uri = BuildUri(request.Uri);

                // Serialized before sending, with the indented settings that the URI constructor
                // created.
                string requestBody = request.GetRequestBody();

                HttpResponseMessage responseMessage = null;
                StringContent stringContent = new StringContent(requestBody, Encoding.UTF8, "application/json");

                try
                {
                    // Without a completion option, PostAsync returns only after the whole body is
                    // buffered.
                    responseMessage = httpClient.PostAsync(uri, stringContent).Result;
                    HttpResponseMessageExtensions.EnsureSuccessStatusCode(responseMessage);
                }
                catch (SimpleHttpResponseException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    ThrowNoResponse(uri, ex);
                }
                
                var response = HandleResponse<_Response_>(uri, responseMessage).Result;

                return response;
            }
        }

        #endregion

        #region Put

        protected _Result_ Put<_Body_, _Result_>(string uri, _Body_ body)
        {
            try
            {
                var request = new PutRequest<BaseResponse<_Result_>, _Body_>(body, uri);
                var response = Put<PutRequest<BaseResponse<_Result_>, _Body_>, BaseResponse<_Result_>>(request);

                return response.Result;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error while PUT-{uri}", ex);
            }
        }

        protected _Response_ Put<_Request_, _Response_>(_Request_ request)
            where _Request_ : BaseBodyRequest<_Response_>
            where _Response_ : BaseResponse, new()
        {
            lock (locker)
            {
                using HttpClient httpClient = InitializeHttpClient();

                // Avoid double slashes
                var uri = BuildUri(request.Uri);

                StringContent stringContent = new StringContent(request.GetRequestBody(), Encoding.UTF8, "application/json");
                HttpResponseMessage responseMessage = null;

                try
                {
                    responseMessage = httpClient.PutAsync(uri, stringContent).Result;
                    HttpResponseMessageExtensions.EnsureSuccessStatusCode(responseMessage);
                }
                catch (SimpleHttpResponseException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    ThrowNoResponse(uri, ex);
                }
                
                var response = HandleResponse<_Response_>(uri, responseMessage).Result;

                return response;
            }
        }

        #endregion

        #region Delete

        protected _Result_ Delete<_Result_>(string uri)
        {
            try
            {
                var request = new DeleteRequest<BaseResponse<_Result_>>(uri);
                var response = Delete<DeleteRequest<BaseResponse<_Result_>>, BaseResponse<_Result_>>(request);

                return response.Result;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error while DELETE-{uri}", ex);
            }
        }

        protected _Response_ Delete<_Request_, _Response_>(_Request_ request)
            where _Request_ : BaseRequest<_Response_>
            where _Response_ : BaseResponse, new()
        {
            lock (locker)
            {
                using HttpClient httpClient = InitializeHttpClient();

                // Avoid double slashes
                var uri = BuildUri(request.Uri);

                HttpResponseMessage responseMessage = null;

                try
                {
                    responseMessage = httpClient.DeleteAsync(uri).Result;
                    HttpResponseMessageExtensions.EnsureSuccessStatusCode(responseMessage);
                }
                catch (SimpleHttpResponseException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    ThrowNoResponse(uri, ex);
                }

                var response = HandleResponse<_Response_>(uri, responseMessage).Result;

                return response;
            }
        }

        /// <summary>
        /// HttpClient.DeleteAsync takes no content, so this path builds an HttpRequestMessage by
        /// hand.
        /// </summary>
        protected _Result_ DeleteWithBody<_Body_, _Result_>(string uri, _Body_ body)
        {
            try
            {
                var request = new DeleteBodyRequest<BaseResponse<_Result_>, _Body_>(body, uri);
                var response  = DeleteWithBody<DeleteBodyRequest<BaseResponse<_Result_>, _Body_>, BaseResponse<_Result_>>(request);

                return response.Result;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error while DELETE-{uri}", ex);
            }
        }

        protected _Response_ DeleteWithBody<_Request_, _Response_>(_Request_ request)
            where _Request_ : BaseBodyRequest<_Response_>
            where _Response_ : BaseResponse, new()
        {
            lock (locker)
            {
                var uri = BuildUri(request.Uri);

                using HttpClient httpClient = InitializeHttpClient();

                StringContent stringContent = new StringContent(request.GetRequestBody(), Encoding.UTF8, "application/json");
                HttpResponseMessage responseMessage = null;

                try
                {

                    HttpRequestMessage httpRequestMessage = new HttpRequestMessage
                    {
                        Content = stringContent,
                        Method = HttpMethod.Delete,
                        RequestUri = new Uri(httpClient.BaseAddress + uri)
                    };

                    // Copies the client's default headers, which hold the JSON Accept value, onto
                    // this message.
                    foreach (var header in httpClient.DefaultRequestHeaders)
                    {
                        httpRequestMessage.Headers.Add(header.Key, header.Value);
                    }

                    responseMessage = httpClient.SendAsync(httpRequestMessage).Result;
                    HttpResponseMessageExtensions.EnsureSuccessStatusCode(responseMessage);
                }
                catch (SimpleHttpResponseException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    ThrowNoResponse(uri, ex);
                }
                
                var result = HandleResponse<_Response_>(uri, responseMessage).Result;

                return result;
            }
        }

        #endregion
    }
}
