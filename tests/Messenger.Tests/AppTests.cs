/*
 * Drives end-to-end scenarios of the messenger app by starting a DeviceSession, sending it text
 * commands and waiting for lines of its rendered screen, mostly against one or two StubServer
 * instances whose state is read and changed through Admin calls. Helpers build notification
 * models, write data and push files to disk, enter the first settings, and look up messengers and
 * notifications in the server's state JSON. Several tests reopen a device on the same Home folder
 * to check what survives a restart, and some reuse one port so that a later server answers at the
 * address the stored settings point to. A fresh device is expected to open on the settings page,
 * so Settings has to run before anything that needs a server.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Norrozo.Norvevia.Common;
using Norrozo.Norvevia.Common.Data;
using Norrozo.Norvevia.Common.Data.WebApiModel.Messenger;
using Norrozo.Norvevia.WebApi.Messenger.Client;
using Norrozo.Norvevia.WebApi.Messenger.Entities;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The app as a user runs it: the device stand-in against the server stand-in.
    /// </summary>
    public class AppTests
    {
        /// <summary>
        /// Toast the tests expect while no server settings are stored; Settings waits for it before
        /// typing, so it marks the first-start state.
        /// </summary>
        const string SettingsRequired = "[toast] Login request not possible. Please check the settings.";
        /// <summary>
        /// Toast expected when the stored server cannot be reached; restart checks wait for it,
        /// after which any rows shown can only come from what the device kept locally.
        /// </summary>
        const string ConnectFailed = "[toast] NORVEVIA server connection not possible.";

        /// <summary>
        /// Builds an address on a port that StubServer.FreePort reports as free but on which no
        /// server is started here, so connecting to it fails; each call asks for its own port.
        /// </summary>
        static string Dead() => $"http://127.0.0.1:{StubServer.FreePort()}";

        /// <summary>
        /// Every call gets new ids, so two models with the same itemname still differ on the
        /// server; day sets the event day within a fixed month, and list order follows it, e.g. Fan
        /// on day 3 is shown above Pump on day 1.
        /// </summary>
        static NotificationModel Notification(string itemname, int day) => new NotificationModel
        {
            NorveviaServerSource = ServerRedundancyRole.Primary,
            NotificationId = Guid.NewGuid(),
            OccurredEventId = Guid.NewGuid(),
            ReceiverNotificationId = Guid.NewGuid(),
            EventOccurredTime = new DateTime(2026, 12, day, 9, 0, 0, DateTimeKind.Utc),
            Itemname = itemname,
            Message = "Level low",
        };

        /// <summary>
        /// Posts the notification to the running server and returns its item name, which callers
        /// pass straight to WaitFor to wait for the matching row.
        /// </summary>
        static string Add(StubServer server, NotificationModel notification)
        {
            server.Admin("notifications", JsonConvert.SerializeObject(notification));
            return notification.Itemname;
        }

        /// <summary>The sample data with other notifications.</summary>
        static string DataFile(params NotificationModel[] notifications)
        {
            // Starts from the sample data under StubServer.Root and replaces only its
            // Notifications array, so everything else in the sample stays; with no arguments the
            // array is empty.
            var data = JObject.Parse(File.ReadAllText(Path.Combine(StubServer.Root, "stubs/Server/sample-data.json")));
            data["Notifications"] = JArray.FromObject(notifications);
            // GetTempFileName creates an empty file with a unique name, which is then overwritten
            // with the edited JSON and handed to StubServer as dataFile.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, data.ToString());
            return file;
        }

        static string PushFile(string home, NotificationModel model, string title, PushNotificationType type)
        {
            // The file is named after the item inside the device home, so a second push for the
            // same item name overwrites the first payload.
            var file = Path.Combine(home, model.Itemname + ".json");
            // The anonymous object's member names become the JSON keys model and notification; the
            // notification body reuses the model's message.
            File.WriteAllText(file, JsonConvert.SerializeObject(new
            {
                model,
                notification = new LocalNotificationModel { Type = type, Title = title, Body = model.Message }
            }));
            return file;
        }

        /// <summary>Types the settings on the first start and goes back, which registers.</summary>
        static void Settings(DeviceSession device, string primary, string setupCode = "123-456", string backup = null)
        {
            // Waiting for the settings toast first means this only works on a session with no
            // settings stored yet; entries 1, 2 and 3 take primary address, setup code and backup
            // address, and entry 3 is typed only when a backup is given.
            device.WaitFor(SettingsRequired);
            device.Send("type 1 " + primary);
            device.Send("type 2 " + setupCode);
            if (backup != null)
                device.Send("type 3 " + backup);
            device.Send("back");
        }

        /// <summary>
        /// Reads the full server state on every call and returns the messenger registered under the
        /// key, or null while none is, which lets tests poll until registration happens.
        /// </summary>
        static JToken Messenger(StubServer server, string key) =>
            JObject.Parse(server.Admin("state"))["Messengers"].FirstOrDefault(x => (string)x["AuthorizationKey"] == key);

        /// <summary>
        /// Re-reads the state each call, so repeated calls see changes made after the previous one.
        /// </summary>
        static JArray ServerNotifications(StubServer server) => (JArray)JObject.Parse(server.Admin("state"))["Notifications"];

        [Fact]
        public void FirstStartAsksForSettingsKeepsThemAndShowsAPush()
        {
            string home;
            using (var device = new DeviceSession())
            {
                home = device.Home;
                var screen = device.WaitFor(SettingsRequired);
                Assert.Equal("== Settings", screen[0]);
                device.Send("menu");
                device.WaitFor("[menu 2] Settings");
                Assert.Contains("[menu 1] List", device.Output);
                // A dead address is stored so nothing registers; this session only checks the menu
                // pages and that typed values are kept.
                device.Send("type 1 " + Dead());
                device.Send("type 2 123-456");
                // Quitting ends the first session so the second one can open the same home.
                device.Quit();
            }

            using (var device = new DeviceSession(home))
            {
                device.Send("menu 2");
                var settings = device.WaitFor("Setup Code");
                Assert.Contains("[entry 2] 123-456", settings);
                // The reopened session shows the stored values: entry 2 keeps the setup code and
                // the third screen line holds the stored address.
                Assert.StartsWith("[entry 1] http://127.0.0.1:", settings[2]);

                device.Send("menu 1");
                // The push is handled without any server: it adds an occurred row and a system
                // notification line carrying the Occurred type code.
                device.Send("push " + PushFile(home, Notification("Tank", 2), "Tank alarm", PushNotificationType.Occurred));
                var list = device.WaitFor("Tank");
                Assert.Contains(list, x => x.StartsWith("[row 1] icon_occurred.png | Tank | Level low"));
                Assert.Contains("[notification 1] Tank alarm | Level low | 10_Occurred", device.Output);
            }
        }

        [Fact]
        public void RegistrationStoresTheKeySendsTheLanguageAndOffersANewCode()
        {
            using var server = new StubServer();
            using var device = new DeviceSession();
            // TrimEnd drops a trailing slash from the server URL before it is typed as the primary
            // address.
            Settings(device, server.Url.TrimEnd('/'));
            // Seeing the Pump 1 row shows that registration and the first load went through; the
            // messenger is then found under key-123456 with a language set.
            device.WaitFor("Pump 1");
            Assert.NotNull((string)Messenger(server, "key-123456")["Language"]);

            device.Send("menu 2");
            // Once registered the setup code entry is hidden, leaving two entries; tapping button
            // 1 brings the Setup Code entry back, empty.
            var settings = device.WaitFor("Is registered");
            Assert.DoesNotContain("Setup Code", settings);
            Assert.Equal(2, settings.Count(x => x.StartsWith("[entry ")));
            device.Send("tap 1");
            Assert.Contains("[entry 2] ", device.WaitFor("Setup Code"));
        }

        [Fact]
        public void SettingsErrorsAreShown()
        {
            using var server = new StubServer();
            using var device = new DeviceSession();
            // An unknown setup code is rejected with its own toast.
            Settings(device, server.Url.TrimEnd('/'), "999-999");
            device.WaitFor("[toast] TargetRoute server, setup-code is unknown!");

            device.Send("menu 2");
            // An address without a scheme gives the invalid-address toast and a path the server
            // does not serve gives the 404 toast; going back to menu 1 is what makes the app retry
            // with the changed setting.
            device.Send("type 1 127.0.0.1:" + server.Port);
            device.Send("menu 1");
            device.WaitFor("[toast] Invalid server address.");

            device.Send("menu 2");
            device.Send("type 1 " + server.Url + "nothing");
            device.Send("menu 1");
            device.WaitFor("[toast] The server address was not found (HTTP 404).");
        }

        [Fact]
        public void NotificationsAreListedNewestFirstKeptAndPruned()
        {
            // One port is reused so that the third session's server sits at the address stored by
            // the first.
            var port = StubServer.FreePort();
            var pump = Notification("Pump", 1);
            var fan = Notification("Fan", 3);
            string home;
            using (var server = new StubServer(dataFile: DataFile(pump, fan), port: port))
            using (var device = new DeviceSession())
            {
                home = device.Home;
                Settings(device, server.Url.TrimEnd('/'));
                // Index 0 is a heading line, so rows start at index 1; Fan (day 3) comes before
                // Pump (day 1).
                var list = device.Until(x => x.Count(y => y.StartsWith("[row")) == 2);
                Assert.StartsWith("[row 1] icon_occurred.png | Fan", list[1]);
                Assert.StartsWith("[row 2] icon_occurred.png | Pump", list[2]);
                device.Quit();
            }

            using (var device = new DeviceSession(home))
            {
                // With no server running, both rows come from local storage and the connect toast
                // still follows.
                device.Until(x => x.Count(y => y.StartsWith("[row")) == 2);
                device.WaitFor(ConnectFailed);
                device.Quit();
            }

            // This server only knows Fan, so the stored Pump row is removed after reconnecting.
            using (var server = new StubServer(dataFile: DataFile(fan), port: port))
            using (var device = new DeviceSession(home))
            {
                var list = device.Until(x => x.Count(y => y.StartsWith("[row")) == 1);
                Assert.StartsWith("[row 1] icon_occurred.png | Fan", list[1]);
            }
        }

        [Fact]
        public void DetailsSetInProgressAndShowARefusedAccept()
        {
            using var server = new StubServer();
            using var device = new DeviceSession();
            Settings(device, server.Url.TrimEnd('/'));
            device.WaitFor("Pump 1");
            device.Send("select 1");
            var details = device.Until(x => x.Contains("[button 1] In Progress"));
            // Details list the event time, then the item name and message labels, each followed by
            // its value.
            Assert.Equal(new[] { "== Details", "2026-12-01 08:00:00", "Item name", "Pump 1", "Message", "Pressure too high" }, details.Take(6));

            // Tapping In Progress marks the first server notification and disables the button.
            device.Send("tap 1");
            details = device.Until(x => x.Contains("Accepted"));
            Assert.Contains("[button 1] In Progress (disabled)", details);
            Assert.True((bool)ServerNotifications(server)[0]["InProgress"]);

            // A second client logs in with another key and acknowledges the same event directly on
            // the server, so the device's own accept through button 2 is refused and shown as an
            // alert.
            var elsewhere = new MessengerClient(server.Url);
            elsewhere.Login(new AuthorizationKeyModel { AuthorizationKey = "key-654321" });
            elsewhere.SetAckowledge(new System.Collections.Generic.List<AcknowledgeEventModel>
            {
                new AcknowledgeEventModel { OccurredEventId = (Guid)ServerNotifications(server)[0]["OccurredEventId"], ReceiverNotificationId = (Guid)ServerNotifications(server)[0]["ReceiverNotificationId"] }
            });
            device.Send("tap 2");
            device.WaitFor("[alert] Command failed | Notification already acknowledged.");
        }

        [Fact]
        public void ContextActionsRunOnTheRow()
        {
            using var server = new StubServer();
            using var device = new DeviceSession();
            Settings(device, server.Url.TrimEnd('/'));
            device.Until(x => x.Contains("[toolbar 1] Delete"));
            // Each hold opens the row's context menu; actions 1, 2 and 3 set in progress,
            // acknowledge and delete, checked through the row icon and the server state.
            device.Send("hold 1");
            device.Send("action 1");
            device.Until(x => x.Any(y => y.StartsWith("[row 1] icon_inprogress.png")));
            device.Send("hold 1");
            device.Send("action 2");
            device.Until(x => x.Any(y => y.StartsWith("[row 1] icon_acknowledged.png")));
            // The acknowledging receiver's name is recorded on the server notification.
            Assert.Equal("Operator One", (string)ServerNotifications(server)[0]["HasAcknowledgedReceiverName"]);
            device.Send("hold 1");
            device.Send("action 3");
            device.Until(x => !x.Any(y => y.StartsWith("[row")));
            Assert.Empty(ServerNotifications(server));
        }

        [Fact]
        public void DeleteAllAsksFirst()
        {
            string home;
            using (var server = new StubServer())
            using (var device = new DeviceSession())
            {
                home = device.Home;
                Settings(device, server.Url.TrimEnd('/'));
                device.Until(x => x.Contains("[toolbar 1] Delete"));
                device.Send("toolbar 1");
                device.WaitFor("[alert] Delete all notifications?");
                // Cancel keeps the rows; only answering Delete clears them on both the device and
                // the server.
                device.Send("answer Cancel");
                Assert.Contains(device.Screen(), x => x.StartsWith("[row 1]"));
                device.Send("toolbar 1");
                device.WaitFor("[alert] Delete all notifications?");
                device.Send("answer Delete");
                device.Until(x => !x.Any(y => y.StartsWith("[row")));
                Assert.Empty(ServerNotifications(server));
                device.Quit();
            }

            using (var device = new DeviceSession(home))
            {
                // After the restart with no server, no rows come back, so the deletion was kept
                // locally as well.
                Assert.DoesNotContain(device.WaitFor(ConnectFailed), x => x.StartsWith("[row"));
            }
        }

        [Fact]
        public void PushShowsRowAndNotificationAndOpensDetailsAlsoWhenClosed()
        {
            string home;
            using (var server = new StubServer())
            using (var device = new DeviceSession())
            {
                home = device.Home;
                Settings(device, server.Url.TrimEnd('/'));
                device.WaitFor("Pump 1");
                var tank = Notification("Tank", 2);
                // The notification is added on the server as well as pushed to the device.
                Add(server, tank);
                device.Send("push " + PushFile(home, tank, "Tank gone", PushNotificationType.Gone));
                device.WaitFor("[notification 1] Tank gone | Level low | 20_Gone");
                // Opening system notification 1 leads to the details page of the pushed item.
                device.Send("open 1");
                Assert.Contains("Tank", device.Until(x => x[0] == "== Details"));

                // After close the app is no longer shown, yet the next push must still raise a
                // system notification.
                device.Send("close");
                var valve = Notification("Valve", 4);
                Add(server, valve);
                device.Send("push " + PushFile(home, valve, "Valve alarm", PushNotificationType.Occurred));
                device.WaitFor("[notification 1] Valve alarm | Level low | 10_Occurred");
                var note = Path.Combine(home, "note.json");
                // A payload without a model only raises a notification and adds no row; it is
                // numbered 2, after the Valve notification.
                File.WriteAllText(note, JsonConvert.SerializeObject(new { notification = new LocalNotificationModel { Title = "Note", Body = "Only this" } }));
                device.Send("push " + note);
                device.WaitFor("[notification 2] Note | Only this");
                device.Quit();
            }

            using (var device = new DeviceSession(home))
            {
                var list = device.WaitFor(ConnectFailed);
                // After the restart, Valve on day 4 is the top row from stored data.
                Assert.Contains(list, x => x.StartsWith("[row 1] icon_occurred.png | Valve"));
            }
        }

        [Fact]
        public void PushTokenIsSentOnLoginAndAfterANewRegistration()
        {
            using var server = new StubServer();
            using var device = new DeviceSession();
            // The token is set before registration; the null-conditional keeps polling while no
            // messenger is registered yet.
            device.Send("token tok-1");
            Settings(device, server.Url.TrimEnd('/'));
            device.WaitFor("Pump 1");
            device.Until(x => (string)Messenger(server, "key-123456")?["FirebaseToken"] == "tok-1");

            device.Send("menu 2");
            // Asking for a new code and registering with 654-321 creates a second messenger under
            // key-654321, which must receive the same token.
            device.Send("tap 1");
            device.WaitFor("Setup Code");
            device.Send("type 2 654-321");
            device.Send("menu 1");
            device.Until(x => (string)Messenger(server, "key-654321")?["FirebaseToken"] == "tok-1");
        }

        [Fact]
        public void SelfSignedCertificateIsAskedForAndRemembered()
        {
            using var server = new StubServer(https: true);
            string home;
            using (var device = new DeviceSession())
            {
                home = device.Home;
                Settings(device, server.Url.TrimEnd('/'));
                device.WaitFor("[alert] Do you trust the certificate issued by the server: | Server " + server.Url + ", issued to localhost, issued by localhost");
                // Refusing the certificate stops the login: no rows appear and no messenger is
                // registered.
                device.Send("answer No");
                Assert.DoesNotContain(device.Screen(), x => x.StartsWith("[row"));
                Assert.Null(Messenger(server, "key-123456"));

                // Switching to settings and back retries, which asks again; answering Yes
                // completes registration.
                device.Send("menu 2");
                device.Send("menu 1");
                device.WaitFor("[alert] Do you trust the certificate");
                device.Send("answer Yes");
                device.WaitFor("Pump 1");
                device.Quit();
            }

            // The accepted certificate is remembered in the home, so the restarted session shows
            // no alert.
            using (var device = new DeviceSession(home))
            {
                device.Until(x => x.Contains("[toolbar 1] Delete"));
                Assert.DoesNotContain("[alert]", device.Output);
            }
        }

        [Fact]
        public void ConnectionBannersTellWhichServerIsDown()
        {
            using (var device = new DeviceSession())
            {
                // With only a primary the banner reports single mode; with a backup it names which
                // of the two servers is down.
                Settings(device, Dead());
                device.WaitFor("SingleMode connection failure");
            }

            using (var device = new DeviceSession())
            {
                Settings(device, Dead(), backup: Dead());
                device.WaitFor("TargetRoute MultiMode Primary and Backup connection failure");
            }

            using var primary = new StubServer();
            using var backup = new StubServer();
            using (var device = new DeviceSession())
            {
                Settings(device, primary.Url.TrimEnd('/'), backup: Dead());
                device.WaitFor("TargetRoute MultiMode Backup connection failure");
                device.WaitFor("Pump 1");
                device.Send("menu 2");
                // After registration the setup code entry is hidden, so entry 2 takes the backup
                // address here; a reachable backup clears the banner and the device registers on
                // it.
                device.Send("type 2 " + backup.Url.TrimEnd('/'));
                device.Send("menu 1");
                device.Until(x => !x.Any(y => y.Contains("connection failure")) && x.Contains("[toolbar 1] Delete"));
                Assert.NotNull(Messenger(backup, "key-123456"));
            }
        }

        [Fact]
        public void LiveChangesArriveOverTheHub()
        {
            using var primary = new StubServer();
            using var backup = new StubServer();
            using var device = new DeviceSession();
            Settings(device, primary.Url.TrimEnd('/'), backup: backup.Url.TrimEnd('/'));
            device.WaitFor("Pump 1");
            // Waits until the device has registered on the backup too, so hub changes from both
            // servers can reach it.
            device.Until(x => Messenger(backup, "key-123456") != null);

            var live = Notification("Live", 5);
            Add(backup, live);
            // The same notification goes to both servers; the wait uses the item name returned by
            // the primary add.
            device.WaitFor(Add(primary, live));

            // Making the backup the active server switches the device to it: a notification added
            // only there appears, and Delete all then clears the backup while the primary keeps
            // its two.
            backup.Admin("serverinformation", JsonConvert.SerializeObject(new ServerInformation
            {
                ServerRedundancyRole = ServerRedundancyRole.Backup,
                ServerRedundancyState = ServerRedundancyState.Active
            }));
            device.WaitFor(Add(backup, Notification("Switch", 6)));
            device.Send("toolbar 1");
            device.WaitFor("[alert] Delete all notifications?");
            device.Send("answer Delete");
            device.Until(x => !x.Any(y => y.StartsWith("[row")));
            Assert.Empty(ServerNotifications(backup));
            Assert.Equal(2, ServerNotifications(primary).Count);
        }

        [Fact]
        public void SleepStopsRetriesResumeAndNetworkLogIn()
        {
            var port = StubServer.FreePort();
            using (var device = new DeviceSession())
            {
                Settings(device, $"http://127.0.0.1:{port}");
                device.WaitFor(ConnectFailed);
                // While paused no retries run, so a server started on the stored port sees no
                // messenger until resume.
                device.Send("pause");
                using var server = new StubServer(port: port);
                Assert.Null(Messenger(server, "key-123456"));
                device.Send("resume");
                device.WaitFor("Pump 1");
            }

            using (var server = new StubServer())
            using (var device = new DeviceSession())
            {
                // With the network off, saving settings shows no rows; turning it on triggers the
                // login and the first load.
                device.Send("network off");
                Settings(device, server.Url.TrimEnd('/'));
                Assert.DoesNotContain(device.Screen(), x => x.StartsWith("[row"));
                device.Send("network on");
                device.WaitFor("Pump 1");
            }
        }
    }
}
