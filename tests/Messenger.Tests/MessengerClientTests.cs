/*
 * Exercises MessengerClient against a StubServer child process started for each test, and seeds or
 * inspects the stub's data through its admin routes. Most tests read the version first, which puts
 * the API version into request paths. They then log in with an authorization key before calling
 * notification, version and hub methods. Client failures surface as a wrapping exception whose
 * inner exception carries the cause, so the tests unwrap it with Inner. Two tests use a bare
 * HttpListener or an https stub to check number parsing and certificate acceptance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Norrozo.Common.AspNet.Client;
using Norrozo.Norvevia.Common;
using Norrozo.Norvevia.Common.Data;
using Norrozo.Norvevia.Common.Data.WebApiModel.Messenger;
using Norrozo.Norvevia.WebApi.Messenger.Client;
using Norrozo.Norvevia.WebApi.Messenger.Entities;
using Xunit;

namespace Messenger.Tests
{
    public class MessengerClientTests
    {
        /// <summary>
        /// These are ids the tests expect in the stub's default data: one notification, and an
        /// occurred-event and receiver pair that can be acknowledged once.
        /// </summary>
        static readonly Guid OccurredEventId = Guid.Parse("11111111-0000-0000-0000-000000000001");
        static readonly Guid NotificationId = Guid.Parse("22222222-0000-0000-0000-000000000001");
        static readonly Guid ReceiverNotificationId = Guid.Parse("33333333-0000-0000-0000-000000000001");

        /// <summary>
        /// GetVersion comes before Login so that later paths carry the version. The key has the
        /// key-plus-setup-code form that Register returns.
        /// </summary>
        static MessengerClient LoggedIn(StubServer server)
        {
            var client = new MessengerClient(server.Url);
            client.GetVersion();
            client.Login(new AuthorizationKeyModel { AuthorizationKey = "key-654321" });
            return client;
        }

        /// <summary>
        /// Requires the action to throw and returns the wrapped cause, which is null if the thrown
        /// exception has no inner exception.
        /// </summary>
        static Exception Inner(Action action) => Assert.ThrowsAny<Exception>(action).InnerException;

        [Fact]
        public void RegisterLoginPutTokenAndLanguageLogout()
        {
            using var server = new StubServer();
            var client = new MessengerClient(server.Url);
            client.GetVersion();

            var registered = client.Register(new SetupCodeModel { SetupCode = 123456, MessengerClientType = MessengerClientType.Android });
            Assert.Equal("key-123456", registered.AuthorizationKey);
            // A setup code works only once: the second Register returns no key and the message key
            // UnknownSetupCode.
            var again = client.Register(new SetupCodeModel { SetupCode = 123456 });
            Assert.Null(again.AuthorizationKey);
            Assert.Equal("UnknownSetupCode", again.Message.Key);

            var login = client.Login(new AuthorizationKeyModel { AuthorizationKey = registered.AuthorizationKey });
            Assert.True(client.IsLoggedIn);
            Assert.NotEqual(Guid.Empty, login.MessengerId);
            client.PutFirebaseToken(new FirebaseTokenModel { Token = "push-token" });
            client.PutLanguage(new LanguageModel { TwoLetterIsoLanguage = "de" });

            // Reads the stub's stored state through the admin route to confirm that the token and
            // language reached the messenger registered above.
            var messenger = JObject.Parse(server.Admin("state"))["Messengers"].Single(x => (string)x["AuthorizationKey"] == "key-123456");
            Assert.Equal("push-token", (string)messenger["FirebaseToken"]);
            Assert.Equal("de", (string)messenger["Language"]);

            Assert.True(client.Logout());
            Assert.False(client.IsLoggedIn);
            // After Logout, a notification request is refused with 401.
            var unauthorized = Assert.IsType<SimpleHttpResponseException>(Inner(() => client.GetNotifications()));
            Assert.Equal(HttpStatusCode.Unauthorized, unauthorized.StatusCode);
        }

        [Fact]
        public void ConstructorWithUserReadsVersionAndLogsIn()
        {
            using var server = new StubServer();
            var client = new MessengerClient(server.Url, "admin", "secret");
            Assert.Equal("2", client.ApiVersion.ApiVersion);
            Assert.True(client.IsLoggedIn);
            Assert.Single(client.GetNotifications());

            // The constructor that takes a user and password logs in by itself, so a wrong
            // password fails during construction.
            var wrong = Inner(() => new MessengerClient(server.Url, "admin", "wrong"));
            Assert.Equal(HttpStatusCode.Unauthorized, Assert.IsType<SimpleHttpResponseException>(wrong).StatusCode);
        }

        [Fact]
        public void NotificationsAreListedAcknowledgedSetInProgressAndDeleted()
        {
            using var server = new StubServer();
            var second = new NotificationModel { NotificationId = Guid.NewGuid(), OccurredEventId = Guid.NewGuid(), Itemname = "Valve", Message = "Open" };
            // Adds a second notification beside the one in the default data, so two are listed.
            server.Admin("notifications", JsonConvert.SerializeObject(second));
            var client = LoggedIn(server);

            Assert.Equal(2, client.GetNotifications().Count);
            Assert.Equal("Valve", client.GetNotification(second.NotificationId).Single().Itemname);

            var ack = client.SetAckowledge(new List<AcknowledgeEventModel>
            {
                new AcknowledgeEventModel { OccurredEventId = OccurredEventId, ReceiverNotificationId = ReceiverNotificationId },
                new AcknowledgeEventModel { OccurredEventId = OccurredEventId, ReceiverNotificationId = ReceiverNotificationId },
                new AcknowledgeEventModel { OccurredEventId = Guid.NewGuid(), ReceiverNotificationId = Guid.NewGuid() },
            });
            // Results follow the request order: the first acknowledgement succeeds, the repeated
            // pair is already acknowledged and the unknown ids fail.
            Assert.Equal(new[] { EventSetAcknowledgedResult.Success, EventSetAcknowledgedResult.AlreadyAcknowledged, EventSetAcknowledgedResult.Failed },
                ack.Results.Select(x => x.Result));

            var progress = client.SetInProgress(new List<SetNotificationInProgressModel>
            {
                new SetNotificationInProgressModel { NotificationId = second.NotificationId },
                new SetNotificationInProgressModel { NotificationId = second.NotificationId },
                new SetNotificationInProgressModel { NotificationId = Guid.NewGuid() },
            });
            Assert.Equal(new[] { NotificationSetInProgressResult.Success, NotificationSetInProgressResult.AlreadyInProgress, NotificationSetInProgressResult.Failed },
                progress.Results.Select(x => x.Result));

            // Acknowledging the event and setting the in-progress state both appear on the stored
            // notifications, together with a time and the receiver name the stub gives this login.
            var stored = client.GetNotifications();
            var first = stored.Single(x => x.NotificationId == NotificationId);
            Assert.True(first.HasAcknowledged);
            Assert.NotNull(first.HasAcknowledgedTime);
            Assert.Equal("Operator Two", first.HasAcknowledgedReceiverName);
            var inProgress = stored.Single(x => x.NotificationId == second.NotificationId);
            Assert.True(inProgress.InProgress);
            Assert.Equal("Operator Two", inProgress.InProgressReceiverName);

            var unknown = Guid.NewGuid();
            var deleted = client.DeleteNotifications(new List<Guid> { NotificationId, unknown });
            // Deleting reports one result per id, in order: true for the existing id and false for
            // the unknown one. Deleting the same id twice gives true and then false.
            Assert.Equal(new[] { true, false }, deleted.Results.Select(x => x.Result));
            Assert.Equal(new[] { unknown }, deleted.Results.Where(x => !x.Result).Select(x => x.NotificationId));
            Assert.True(client.DeleteNotification(second.NotificationId).Results.Single().Result);
            Assert.False(client.DeleteNotification(second.NotificationId).Results.Single().Result);
            Assert.Empty(client.GetNotifications());
        }

        [Fact]
        public void VersionsAndServerInformationSetTheApiPrefix()
        {
            using var server = new StubServer();
            var client = new MessengerClient(server.Url);
            // Before GetVersion no version is known, so paths are Api/<path>; afterwards they are
            // Api/2/<path>. A leading slash skips the version, so /System/Version becomes
            // Api/System/Version.
            Assert.Equal("Api/Notification/All", client.BuildUri("Notification/All"));
            Assert.Equal("2", client.GetVersion().ApiVersion);
            Assert.Equal("Api/2/Notification/All", client.BuildUri("Notification/All"));
            Assert.Equal("Api/System/Version", client.BuildUri("/System/Version"));

            client.Login(new AuthorizationKeyModel { AuthorizationKey = "key-654321" });
            var product = client.GetProductVersion();
            Assert.Equal("3.1.2.0", product.DisplayName);
            Assert.Equal("3.1 SP2", product.DisplayNameServicePack);
            var information = client.GetServerInformation();
            Assert.True(information.Success);
            Assert.Equal(ServerRedundancyRole.Primary, information.ServerInformation.ServerRedundancyRole);
            Assert.Equal(new Version(3, 1, 2, 0), information.ServerInformation.Version);
        }

        [Fact]
        public void HubRaisesNotificationAndRedundancyChanges()
        {
            using var server = new StubServer();
            var client = LoggedIn(server);
            using var notificationChanged = new ManualResetEventSlim();
            using var redundancyChanged = new ManualResetEventSlim();
            // The handlers are attached before connecting to the hub, and each one sets an event
            // that the test waits on for up to 20 seconds.
            client.NotificationChanged += s => notificationChanged.Set();
            client.ServerRedundancyChanged += s => redundancyChanged.Set();
            client.Connect2SignalRHub();

            server.Admin("notifications", JsonConvert.SerializeObject(new NotificationModel { NotificationId = Guid.NewGuid() }));
            Assert.True(notificationChanged.Wait(TimeSpan.FromSeconds(20)));
            // A notification change must not raise the redundancy event, while posting new server
            // information must raise it.
            Assert.False(redundancyChanged.IsSet);
            server.Admin("serverinformation", JsonConvert.SerializeObject(new ServerInformation { ServerRedundancyRole = ServerRedundancyRole.Backup, ServerRedundancyState = ServerRedundancyState.Active }));
            Assert.True(redundancyChanged.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal(ServerRedundancyState.Active, client.GetServerInformation().ServerInformation.ServerRedundancyState);
            client.DisconnectFromSignalRHubAsync();
        }

        [Fact]
        public void ErrorsCarryTheirCause()
        {
            using var server = new StubServer();
            // A base address under a path the stub doesn't serve gives 404. A free port with no
            // listener gives NoResponseException. A base address under the admin state route
            // returns a body that fails JSON deserialization.
            var notFound = Inner(() => new MessengerClient(server.Url + "nothing").GetVersion());
            Assert.Equal(HttpStatusCode.NotFound, Assert.IsType<SimpleHttpResponseException>(notFound).StatusCode);

            Assert.IsType<NoResponseException>(Inner(() => new MessengerClient($"http://127.0.0.1:{StubServer.FreePort()}").GetVersion()));
            Assert.IsType<JsonSerializationException>(Inner(() => new MessengerClient(server.Url + "admin/state").GetNotifications()).GetBaseException());

            var client = new MessengerClient(server.Url);
            var wrongKey = Inner(() => client.Login(new AuthorizationKeyModel { AuthorizationKey = "wrong" }));
            Assert.Equal(HttpStatusCode.Unauthorized, Assert.IsType<SimpleHttpResponseException>(wrongKey).StatusCode);
            // A refused login leaves the client logged out.
            Assert.False(client.IsLoggedIn);
        }

        [Fact]
        public void RequestsLeaveNoConnectionOpen()
        {
            using var server = new StubServer();
            // Counts established TCP connections to the stub's port. Equal counts before and after
            // five calls show that each request's connection was closed.
            int Open() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(x => x.RemoteEndPoint.Port == server.Port && x.State == TcpState.Established);
            var before = Open();
            var client = new MessengerClient(server.Url);
            for (var i = 0; i < 5; i++)
            {
                client.GetVersion();
            }
            Assert.Equal(before, Open());
        }

        /// <summary>
        /// A minimal client over BaseHttpWebClient that reads a bare number from the number route.
        /// </summary>
        class NumberClient : BaseHttpWebClient
        {
            public NumberClient(string address) : base(address) { }
            protected override string GetClientIdentifier() => "Number";
            public double Number() => Get<double>("number");
        }

        [Fact]
        public void PrimitiveResultsReadAlikeInEveryCulture()
        {
            var url = $"http://127.0.0.1:{StubServer.FreePort()}/";
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Answers exactly one request with the body 1.5 and then closes the response.
            Task.Run(() =>
            {
                var context = listener.GetContext();
                context.Response.OutputStream.Write(System.Text.Encoding.UTF8.GetBytes("1.5"));
                context.Response.Close();
            });

            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as decimal separator and a dot as group separator, so
            // current-culture parsing would turn 1.5 into 15. The finally block restores the
            // thread's culture for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5, new NumberClient(url).Number());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SelfSignedCertificateIsAcceptedOnlyByItsThumbprint()
        {
            using var server = new StubServer(https: true);
            var client = new MessengerClient(server.Url);
            // The first call fails on the self-signed certificate, but the client records the SSL
            // error and the certificate it saw.
            Assert.IsType<NoResponseException>(Inner(() => client.GetVersion()));
            Assert.True(client.HasSslErrors);
            Assert.True(client.ServerCertificate.WasFound);
            Assert.Equal("localhost", client.ServerCertificate.IssuedBy);

            // Adding that certificate's thumbprint to the accepted hashes lets the same client get
            // through.
            client.AcceptedServerCertificateHashes.Add(client.ServerCertificate.ThumbPrint);
            Assert.Equal("2", client.GetVersion().ApiVersion);
        }
    }
}
