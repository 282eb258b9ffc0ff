#region

using Microsoft.AspNet.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Norrozo.Norvevia.Common.Data;
using Norrozo.Norvevia.Common.Data.WebApiModel;
using Norrozo.Norvevia.Common.Data.WebApiModel.Messenger;
using Norrozo.Norvevia.WebApi.Entities;
using Norrozo.Norvevia.WebApi.Messenger.Entities;
using Norrozo.Norvevia.WebApi.Messenger.Services;
using Norrozo.Common.AspNet.Client;

#endregion

namespace Norrozo.Norvevia.WebApi.Messenger.Client
{
    /// <summary>
    ///     Web Api Client
    /// </summary>
    public class MessengerClient : BaseHttpWebClient
    {
        /// <summary>
        ///     Result of the login action, stored to automatically add the Token when needed.
        /// </summary>
        private LoginResultModel loginResultModel;

        private HubConnection hubConnection;

        #region Login

        public LoginResultModel Login(UserLoginModel user)
        {
            const string uri = "Authentication/Login";
            var loginResult = Post<UserLoginModel, LoginResultModel>(uri, user);
            // Stored so that later HTTP requests and the hub connection use this token. IsLoggedIn
            // becomes true as soon as this is non-null.
            loginResultModel = loginResult;
            return loginResultModel;
        }

        /// <summary>
        ///     Login User, Overloaded
        /// </summary>
        /// <param name="userName">Username of the User to be logged In</param>
        /// <param name="password">Password of the User to be logged in</param>
        public LoginResultModel Login(string userName, string password)
        {
            var userLoginModel = new UserLoginModel
            {
                Username = userName,
                Password = password,
                UseActiveDirectoryLogin = false
            };
            return Login(userLoginModel);
        }

        public LoginResultModel Login(AuthorizationKeyModel authorizationKeyModel)
        {
            const string uri = "Authentication/LoginAuthorizationKey";
            var loginResult = Post<AuthorizationKeyModel, LoginResultModel>(uri, authorizationKeyModel);
            // Replaces any earlier login result, including one from a username/password login.
            loginResultModel = loginResult;
            return loginResult;
        }


        public bool Logout()
        {
            const string uri = "Authentication/Logout";
            // Sends the token held from the last login, so a login must have happened first. The
            // stored result is then dropped, so IsLoggedIn turns false and no request carries the token.
            var loggedOut = Post<TokenModel, bool>(uri, loginResultModel.Token);
            loginResultModel = null;
            return loggedOut;
        }

        #endregion Login

        #region SystemService

        /// <summary>
        ///     Initializes the WebApi Client to the specified address, ensuring that the Address is correct and can be accessed.
        /// </summary>
        /// <param name="address">Url of the WebApi without the Api part</param>
        public MessengerClient(string address) : base(address)
        {

        }

        public MessengerClient(string address, string user, string pwd) : base(address)
        {
            // The version is fetched before logging in so the login request already carries the
            // versioned prefix.
            ApiVersion = GetVersion();
            Login(user, pwd);
        }

        public ApiVersionModel ApiVersion { get; private set; }

        public bool IsLoggedIn => loginResultModel != null;

        /// <summary>
        ///     Helper function to build a valid uri
        /// </summary>
        public override string BuildUri(string uri)
        {
            // The version prefix is skipped only for paths starting with "/system/version" (any
            // case), because that call is what fills ApiVersion in the first place. Until
            // ApiVersion is set, every path gets just "Api/". For example, with ApiVersion "2",
            // "Notification/All" becomes "Api/2/Notification/All".
            uri = !uri.ToLower().StartsWith("/system/version") && ApiVersion != null ?
                $"Api/{ApiVersion.ApiVersion}/{uri}" :
                $"Api/{uri}";

            // Collapses the double slash that leading-slash paths produce. "/System/Version" gives
            // "Api//System/Version", which becomes "Api/System/Version". With version "2",
            // "/System/ProductVersion" gives "Api/2//System/ProductVersion", which becomes
            // "Api/2/System/ProductVersion".
            uri = uri.Replace("//", "/");
            uri = base.BuildUri(uri);
            return uri;
        }

        protected override HttpClient InitializeHttpClient()
        {
            var client = base.InitializeHttpClient();

            if (client.DefaultRequestHeaders.Contains("Authorization"))
            {
                // Keeps the Authorization header in step with the most recent login result. A
                // header from an earlier login is replaced whenever the stored token has changed.
                if (client.DefaultRequestHeaders.GetValues("Authorization").First() != loginResultModel.Token.GetFullToken())
                {
                    client.DefaultRequestHeaders.Remove("Authorization");
                    client.DefaultRequestHeaders.Add("Authorization", loginResultModel.Token.GetFullToken());
                }
            }
            else if (loginResultModel != null)
            {
                // With no header yet, one is added only after a login has stored a result. Before
                // that, requests go out without authorization.
                client.DefaultRequestHeaders.Add("Authorization", loginResultModel.Token.GetFullToken());
            }
            return client;
        }

        protected override string GetClientIdentifier()
        {
            return "Msger";
        }

        #endregion SystemService

        #region MessengerService


        /// <summary>
        ///     Calls the Messenger/Register API method.
        /// </summary>
        /// <param name="setupCodeModel">Contains the SetupCode to register</param>
        /// <returns>Registration data</returns>
        public RegisterMessengerResultModel Register(SetupCodeModel setupCodeModel)
        {
            const string uri = "Messenger/Register";
            return Post<SetupCodeModel, RegisterMessengerResultModel>(uri, setupCodeModel);
        }


        /// <summary>
        ///     Calls the Messenger/FirebaseToken API method.
        /// </summary>
        /// <param name="firebaseTokenModel">Contains the Firebase Token</param>
        public void PutFirebaseToken(FirebaseTokenModel firebaseTokenModel)
        {
            const string uri = "Messenger/FirebaseToken";
            Put<FirebaseTokenModel, object>(uri, firebaseTokenModel);
        }

        /// <summary>
        ///     Calls the Messenger/Language API method.
        /// </summary>
        /// <param name="languageModel">Contains the Language </param>
        public void PutLanguage(LanguageModel languageModel)
        {
            const string uri = "Messenger/Language";
            Put<LanguageModel, object>(uri, languageModel);
        }

        #endregion MessengerService

        #region NotificationService

        /// <summary>
        ///     Calls the Notification/All API method.
        /// </summary>
        public List<NotificationModel> GetNotifications()
        {
            const string uri = "Notification/All";
            return Get<List<NotificationModel>>(uri);
        }

        /// <summary>
        ///     Calls the Notification/{Id} API method.
        /// </summary>
        /// <param name="id">Id of the Notifications</param>
        public List<NotificationModel> GetNotification(Guid id)
        {
            // The Guid is appended in its default hyphenated form.
            var uri = "Notification/" + id;
            return Get<List<NotificationModel>>(uri);
        }

        /// <summary>
        ///     Calls the Notification/SetAcknowledge API method.
        /// </summary>
        /// <param name="acknowlegdeEventModel">Property holding the Id of notifications to acknowledge</param>
        public AcknowledgeEventResults SetAckowledge(List<AcknowledgeEventModel> acknowlegdeEventModel)
        {
            const string uri = "Notification/SetAcknowledge";
            return Post<List<AcknowledgeEventModel>, AcknowledgeEventResults>(uri, acknowlegdeEventModel);
        }

        /// <summary>
        ///     Calls the Notification/SetInProgress API method.
        /// </summary>
        /// <param name="inProgressModels">Id's of the notification to set In Progress</param>
        public SetNotificationInProgressResults SetInProgress(List<SetNotificationInProgressModel> inProgressModels)
        {
            const string uri = "Notification/SetInProgress";
            return Post<List<SetNotificationInProgressModel>, SetNotificationInProgressResults>(uri, inProgressModels);
        }

        /// <summary>
        ///     Calls the Notification/Delete API method.
        /// </summary>
        /// <param name="notificationIds">List of notifications IDs to delete</param>
        public DeleteNotificationResults DeleteNotifications(List<Guid> notificationIds)
        {
            const string uri = "Notification/Delete";
            return Post<List<Guid>, DeleteNotificationResults>(uri, notificationIds);
        }

        /// <summary>
        ///     Calls the /Notification/Delete/{notificationId} Api method.
        /// </summary>
        /// <param name="notificationId">Notification ID to delete</param>
        public DeleteNotificationResults DeleteNotification(Guid notificationId)
        {
            // The id is part of the path here, while DeleteNotifications sends its ids in the
            // request body.
            var uri = "Notification/Delete/" + notificationId;
            return Delete<DeleteNotificationResults>(uri);
        }

        #endregion NotificationService

        #region SignalR

        public event MessengerEventHandler NotificationChanged;

        public event MessengerEventHandler ServerRedundancyChanged;

        public void Connect2SignalRHub()
        {
            var url = BaseAddress + "signalR";
            // Requires a prior login, because the messenger id and access token are read from the
            // stored login result. They travel in the query string of the hub URL.
            var queryString = new Dictionary<string, string>
            {
                { "Type", "Web" },
                { "MessengerId", loginResultModel.MessengerId.ToString() },
                { "access_token", loginResultModel.Token.access_token }
            };
            hubConnection = new HubConnection(url, queryString);
            hubConnection.StateChanged += HubConnection_StateChanged;
            // The proxy name and the event names must match the server hub exactly, or no events
            // arrive.
            var hubMessenger = hubConnection.CreateHubProxy("MessengerHub");
            hubMessenger.On("NotificationChanged", OnNotificationChanged);
            hubMessenger.On("ServerRedundancyChanged", OnServerRedundancyChanged);
            // ServicePointManager is process-wide, so this callback applies to every HTTPS
            // connection in the process, not just the hub.
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                RemoteCertificateValidationCallback;
            // Blocks the caller until the connection has started. A start failure surfaces here
            // wrapped in an AggregateException.
            hubConnection.Start().Wait();
        }

        public void DisconnectFromSignalRHubAsync()
        {
            // Returns at once without waiting for the connection to stop. Requires that
            // Connect2SignalRHub has already run.
            Task.Run(() =>
            {
                hubConnection.Stop();
            });
        }

        private void HubConnection_StateChanged(StateChange obj)
        {
        }

        #region Events

        private void OnServerRedundancyChanged()
        {
            // Dispatched the same way as NotificationChanged, so handlers run off the receive
            // loop.
            Task.Run(() =>
            {
                ServerRedundancyChanged?.Invoke(this);
            });
        }

        private void OnNotificationChanged()
        {
            // Handlers run on the thread pool so that slow subscribers do not hold up the SignalR
            // receive loop. As a result, the order of successive events is not guaranteed.
            Task.Run(() =>
            {
                NotificationChanged?.Invoke(this);
            });
        }

        #endregion Events

        private bool RemoteCertificateValidationCallback(object sender,
                                                         System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                                         System.Security.Cryptography.X509Certificates.X509Chain chain,
                                                         System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                return true;
            // A certificate with any policy error is accepted only if its hash is in
            // AcceptedServerCertificateHashes.
            return AcceptedServerCertificateHashes.Contains(certificate.GetCertHashString());
        }

        #endregion SignalR        

        #region SystemService

        /// <summary>
        ///     Calls the System/Version WebApi method.
        /// </summary>
        /// <returns>Returns the Version number of the Server</returns>
        public ApiVersionModel GetVersion()
        {
            const string uri = "/System/Version";
            var apiVersion = Get<ApiVersionModel>(uri);
            // Updating ApiVersion changes the prefix that BuildUri uses for every later request.
            ApiVersion = apiVersion;
            return apiVersion;
        }

        /// <summary>
        ///     Calls the System/ProductVersion WebApi method.
        /// </summary>
        /// <returns>Returns the Product Version number of the Server</returns>
        public ProductVersionModel GetProductVersion()
        {
            const string uri = "/System/ProductVersion";
            return Get<ProductVersionModel>(uri);
        }

        /// <summary>
        ///     Calls the System/ServerInformation WebApi method.
        /// </summary>
        /// <returns>Server Information</returns>
        public ServerInformationResultModel GetServerInformation()
        {
            const string uri = "/System/ServerInformation";
            return Get<ServerInformationResultModel>(uri);
        }

        #endregion SystemService
    }
}
