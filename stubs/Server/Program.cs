// Stand-in for the alarm server (a primary or a backup) that the messenger app talks to. It is not
// the real server: it serves the messenger API routes that MessengerClient calls, a small ASP.NET
// SignalR 2 hub (negotiate, connect over server-sent events, start, abort) and admin routes for a
// tester, with its state loaded from the JSON file given with --data and kept in memory.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 --data $PWD/stubs/Server/sample-data.json
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Norrozo.Norvevia.Common;
using Norrozo.Norvevia.Common.Data;
using Norrozo.Norvevia.Common.Data.WebApiModel;
using Norrozo.Norvevia.Common.Data.WebApiModel.Messenger;
using Norrozo.Norvevia.WebApi.Entities;
using Norrozo.Norvevia.WebApi.Messenger.Entities;

namespace Norrozo.Stubs.Server
{
    public class SetupCodeEntry
    {
        public int SetupCode { get; set; }
        public string AuthorizationKey { get; set; }
        public string ReceiverName { get; set; }
    }

    public class ServerData
    {
        public string ApiVersion { get; set; } = "2";
        public string ProductVersion { get; set; } = "1.0.0.0";
        public ServerInformation ServerInformation { get; set; } = new ServerInformation();
        public List<SetupCodeEntry> SetupCodes { get; set; } = new List<SetupCodeEntry>();
        public List<UserLoginModel> Users { get; set; } = new List<UserLoginModel>();
        public List<NotificationModel> Notifications { get; set; } = new List<NotificationModel>();
    }

    public class MessengerEntry
    {
        public Guid MessengerId { get; set; }
        public string AuthorizationKey { get; set; }
        public string ReceiverName { get; set; }
        public string FirebaseToken { get; set; }
        public string Language { get; set; }
    }

    public static class Program
    {
        static ServerData data;
        static readonly object locker = new object();
        static readonly HashSet<int> usedSetupCodes = new HashSet<int>();
        static readonly Dictionary<string, MessengerEntry> messengers = new Dictionary<string, MessengerEntry>();
        static readonly Dictionary<string, MessengerEntry> tokens = new Dictionary<string, MessengerEntry>();
        static readonly Dictionary<string, Channel<string>> hubClients = new Dictionary<string, Channel<string>>();
        static int messageId;

        public static void Main(string[] args)
        {
            var dataIndex = Array.IndexOf(args, "--data");
            data = dataIndex >= 0 ? JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(args[dataIndex + 1])) : new ServerData();

            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = MakeCertificate()));
            var app = builder.Build();
            app.Run(Handle);
            app.Run();
        }

        static X509Certificate2 MakeCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }

        static async Task Handle(HttpContext context)
        {
            var request = context.Request;
            var segments = request.Path.Value.Trim('/').Split('/');
            var body = await new StreamReader(request.Body).ReadToEndAsync();

            if (segments[0].Equals("admin", StringComparison.OrdinalIgnoreCase))
            {
                await Admin(context, segments.Length > 1 ? segments[1].ToLowerInvariant() : "", body);
                return;
            }

            if (segments[0].Equals("signalR", StringComparison.OrdinalIgnoreCase))
            {
                await Hub(context, segments.Last().ToLowerInvariant());
                return;
            }

            if (!segments[0].Equals("Api", StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 404;
                return;
            }

            var rest = segments.Skip(1).ToList();
            if (rest.Count > 1 && rest[0] == data.ApiVersion)
            {
                rest.RemoveAt(0);
            }
            var route = string.Join("/", rest).ToLowerInvariant();

            MessengerEntry messenger = null;
            var authorization = request.Headers["Authorization"].ToString();
            if (authorization.StartsWith("Bearer "))
            {
                lock (locker)
                {
                    tokens.TryGetValue(authorization.Substring(7), out messenger);
                }
            }

            var open = route == "system/version" || route == "messenger/register" ||
                       route == "authentication/login" || route == "authentication/loginauthorizationkey";
            if (!open && messenger == null)
            {
                context.Response.StatusCode = 401;
                return;
            }

            object result;
            lock (locker)
            {
                result = Api(context, request.Method, route, body, messenger);
            }

            if (context.Response.StatusCode == 200 && result != null)
            {
                await Write(context, result);
            }
        }

        static object Api(HttpContext context, string method, string route, string body, MessengerEntry messenger)
        {
            var parts = route.Split('/');
            switch (route)
            {
                case "system/version":
                    return new ApiVersionModel { Success = true, ApiVersion = data.ApiVersion };
                case "system/productversion":
                    return new ProductVersionModel(new Version(data.ProductVersion)) { Success = true };
                case "system/serverinformation":
                    return new ServerInformationResultModel { Success = true, ServerInformation = data.ServerInformation };
                case "messenger/register":
                    return Register(JsonConvert.DeserializeObject<SetupCodeModel>(body));
                case "authentication/loginauthorizationkey":
                    var key = JsonConvert.DeserializeObject<AuthorizationKeyModel>(body)?.AuthorizationKey;
                    var entry = data.SetupCodes.FirstOrDefault(x => x.AuthorizationKey == key);
                    return entry == null ? Unauthorized(context) : LoginResult(GetMessenger(key, entry.ReceiverName));
                case "authentication/login":
                    var user = JsonConvert.DeserializeObject<UserLoginModel>(body);
                    var known = data.Users.Any(x => x.Username == user?.Username && x.Password == user?.Password);
                    return !known ? Unauthorized(context) : LoginResult(GetMessenger("user:" + user.Username, user.Username));
                case "authentication/logout":
                    var token = JsonConvert.DeserializeObject<TokenModel>(body)?.access_token;
                    return token != null && tokens.Remove(token);
                case "messenger/firebasetoken":
                    messenger.FirebaseToken = JsonConvert.DeserializeObject<FirebaseTokenModel>(body)?.Token;
                    return true;
                case "messenger/language":
                    messenger.Language = JsonConvert.DeserializeObject<LanguageModel>(body)?.TwoLetterIsoLanguage;
                    return true;
                case "notification/all":
                    return data.Notifications;
                case "notification/setacknowledge":
                    return SetAcknowledge(JsonConvert.DeserializeObject<List<AcknowledgeEventModel>>(body), messenger);
                case "notification/setinprogress":
                    return SetInProgress(JsonConvert.DeserializeObject<List<SetNotificationInProgressModel>>(body), messenger);
                case "notification/delete":
                    return Delete(JsonConvert.DeserializeObject<List<Guid>>(body));
            }

            if (parts.Length == 2 && parts[0] == "notification" && Guid.TryParse(parts[1], out var id))
            {
                return data.Notifications.Where(x => x.NotificationId == id).ToList();
            }
            if (parts.Length == 3 && parts[1] == "delete" && method == "DELETE" && Guid.TryParse(parts[2], out id))
            {
                return Delete(new List<Guid> { id });
            }

            context.Response.StatusCode = 404;
            return null;
        }

        static object Unauthorized(HttpContext context)
        {
            context.Response.StatusCode = 401;
            return null;
        }

        static RegisterMessengerResultModel Register(SetupCodeModel model)
        {
            var entry = data.SetupCodes.FirstOrDefault(x => x.SetupCode == model?.SetupCode);
            if (entry == null || !usedSetupCodes.Add(entry.SetupCode))
            {
                return new RegisterMessengerResultModel
                {
                    Message = new ResultMessageModel { Key = "UnknownSetupCode", Description = "The setup code is unknown or already used." }
                };
            }

            GetMessenger(entry.AuthorizationKey, entry.ReceiverName);
            return new RegisterMessengerResultModel { AuthorizationKey = entry.AuthorizationKey };
        }

        static MessengerEntry GetMessenger(string key, string receiverName)
        {
            if (!messengers.TryGetValue(key, out var messenger))
            {
                messenger = new MessengerEntry { MessengerId = Guid.NewGuid(), AuthorizationKey = key, ReceiverName = receiverName };
                messengers.Add(key, messenger);
            }
            return messenger;
        }

        static LoginResultModel LoginResult(MessengerEntry messenger)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens.Add(token, messenger);
            return new LoginResultModel { Token = new TokenModel { access_token = token }, MessengerId = messenger.MessengerId };
        }

        static AcknowledgeEventResults SetAcknowledge(List<AcknowledgeEventModel> models, MessengerEntry messenger)
        {
            var results = new AcknowledgeEventResults { Success = true };
            foreach (var model in models)
            {
                var notification = data.Notifications.FirstOrDefault(x => x.OccurredEventId == model.OccurredEventId && x.ReceiverNotificationId == model.ReceiverNotificationId);
                var result = notification == null ? EventSetAcknowledgedResult.Failed :
                    notification.HasAcknowledged ? EventSetAcknowledgedResult.AlreadyAcknowledged : EventSetAcknowledgedResult.Success;
                if (result == EventSetAcknowledgedResult.Success)
                {
                    notification.HasAcknowledged = true;
                    notification.HasAcknowledgedTime = DateTime.UtcNow;
                    notification.HasAcknowledgedSource = EventAcknowledgedSource.Sender;
                    notification.HasAcknowledgedReceiverName = messenger.ReceiverName;
                }
                results.Results.Add(new AcknowledgeEventResultModel { OccurredEventId = model.OccurredEventId, ReceiverNotificationId = model.ReceiverNotificationId, Result = result });
            }
            return results;
        }

        static SetNotificationInProgressResults SetInProgress(List<SetNotificationInProgressModel> models, MessengerEntry messenger)
        {
            var results = new SetNotificationInProgressResults { Success = true };
            foreach (var model in models)
            {
                var notification = data.Notifications.FirstOrDefault(x => x.NotificationId == model.NotificationId);
                var result = notification == null ? NotificationSetInProgressResult.Failed :
                    notification.InProgress ? NotificationSetInProgressResult.AlreadyInProgress : NotificationSetInProgressResult.Success;
                if (result == NotificationSetInProgressResult.Success)
                {
                    notification.InProgress = true;
                    notification.InProgressTime = DateTime.UtcNow;
                    notification.InProgressReceiverName = messenger.ReceiverName;
                }
                results.Results.Add(new SetNotificationInProgressResultModel { NotificationId = model.NotificationId, ReceiverNotificationId = model.ReceiverNotificationId, Result = result });
            }
            return results;
        }

        static DeleteNotificationResults Delete(List<Guid> ids)
        {
            var results = new DeleteNotificationResults { Success = true };
            foreach (var id in ids)
            {
                results.Results.Add(new DeleteNotificationResultModel { NotificationId = id, Result = data.Notifications.RemoveAll(x => x.NotificationId == id) > 0 });
            }
            return results;
        }

        static async Task Admin(HttpContext context, string route, string body)
        {
            switch (route)
            {
                case "notifications" when context.Request.Method == "POST":
                    var notification = JsonConvert.DeserializeObject<NotificationModel>(body);
                    lock (locker)
                    {
                        data.Notifications.RemoveAll(x => x.NotificationId == notification.NotificationId);
                        data.Notifications.Add(notification);
                    }
                    Broadcast("NotificationChanged");
                    break;
                case "serverinformation" when context.Request.Method == "POST":
                    lock (locker)
                    {
                        data.ServerInformation = JsonConvert.DeserializeObject<ServerInformation>(body);
                    }
                    Broadcast("ServerRedundancyChanged");
                    break;
                case "state":
                    lock (locker)
                    {
                        body = JsonConvert.SerializeObject(new { Messengers = messengers.Values.ToList(), data.Notifications });
                    }
                    context.Response.ContentType = "application/json";
                    await context.Response.WriteAsync(body);
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
        }

        static void Broadcast(string method)
        {
            lock (locker)
            {
                var message = JsonConvert.SerializeObject(new { C = "d-" + (++messageId), M = new[] { new { H = "MessengerHub", M = method, A = new object[0] } } });
                foreach (var client in hubClients.Values)
                {
                    client.Writer.TryWrite(message);
                }
            }
        }

        /// <summary>
        /// The ASP.NET SignalR 2 protocol, far enough for the .NET client over server-sent events.
        /// </summary>
        static async Task Hub(HttpContext context, string action)
        {
            var query = context.Request.Query;
            var connectionToken = query["connectionToken"].ToString();
            lock (locker)
            {
                if (!tokens.ContainsKey(query["access_token"].ToString()))
                {
                    context.Response.StatusCode = 401;
                    return;
                }
            }

            switch (action)
            {
                case "negotiate":
                    // A real SignalR 2 server sets TryWebSockets to true where WebSockets are
                    // available, and sends a numeric KeepAliveTimeout by default. The false and
                    // null values sent here keep the .NET client off WebSockets and without
                    // keep-alive checks.
                    await Write(context, new
                    {
                        Url = context.Request.Path.Value.Substring(0, context.Request.Path.Value.Length - "/negotiate".Length),
                        ConnectionToken = Guid.NewGuid().ToString(),
                        ConnectionId = Guid.NewGuid().ToString(),
                        KeepAliveTimeout = (double?)null,
                        DisconnectTimeout = 30.0,
                        ConnectionTimeout = 110.0,
                        TryWebSockets = false,
                        ProtocolVersion = query["clientProtocol"].ToString(),
                        TransportConnectTimeout = 5.0,
                        LongPollDelay = 0.0
                    });
                    break;
                // The transport query parameter is not read, so every connect or reconnect gets a
                // server-sent event stream. This includes requests for long polling or forever
                // frame, which a real SignalR 2 server answers in their own transport.
                case "connect":
                case "reconnect":
                    var channel = Channel.CreateUnbounded<string>();
                    lock (locker)
                    {
                        hubClients[connectionToken] = channel;
                    }
                    context.Response.ContentType = "text/event-stream";
                    await context.Response.WriteAsync("data: initialized\n\n");
                    await context.Response.WriteAsync("data: " + JsonConvert.SerializeObject(new { C = "d-" + messageId, S = 1, M = new object[0] }) + "\n\n");
                    await context.Response.Body.FlushAsync();
                    try
                    {
                        await foreach (var message in channel.Reader.ReadAllAsync(context.RequestAborted))
                        {
                            await context.Response.WriteAsync("data: " + message + "\n\n");
                            await context.Response.Body.FlushAsync();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    lock (locker)
                    {
                        if (hubClients.TryGetValue(connectionToken, out var current) && current == channel)
                        {
                            hubClients.Remove(connectionToken);
                        }
                    }
                    break;
                case "start":
                    await Write(context, new { Response = "started" });
                    break;
                case "abort":
                    lock (locker)
                    {
                        if (hubClients.Remove(connectionToken, out var aborted))
                        {
                            aborted.Writer.TryComplete();
                        }
                    }
                    break;
                // A real SignalR 2 server also serves send, ping and poll. Here they, and every
                // other action not listed, get 404.
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
        }

        static Task Write(HttpContext context, object result)
        {
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(JsonConvert.SerializeObject(result));
        }
    }
}
