using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The app as a user runs it: the device stand-in against the server stand-in.
    /// </summary>
    public class AppTests
    {
        const string SettingsRequired = "[toast] Login request not possible. Please check the settings.";

        static string PushFile(string home, string notificationId, string itemname, string title, int type = 0)
        {
            var file = Path.Combine(home, itemname + ".json");
            File.WriteAllText(file, $@"{{""model"":{{""NorveviaServerSource"":1,""NotificationId"":""{notificationId}"",""OccurredEventId"":""{Guid.NewGuid()}"",""ReceiverNotificationId"":""{Guid.NewGuid()}"",""EventOccurredTime"":""2026-12-02T09:00:00Z"",""Itemname"":""{itemname}"",""Message"":""Level low""}},""notification"":{{""Type"":{type},""Title"":""{title}"",""Body"":""Level low""}}}}");
            return file;
        }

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
                device.Send($"type 1 http://127.0.0.1:{StubServer.FreePort()}");
                device.Send("type 2 123-456");
                device.Quit();
            }

            using (var device = new DeviceSession(home))
            {
                device.Send("menu 2");
                var settings = device.WaitFor("Setup Code");
                Assert.Contains("[entry 2] 123-456", settings);
                Assert.StartsWith("[entry 1] http://127.0.0.1:", settings[2]);

                device.Send("menu 1");
                device.Send("push " + PushFile(home, Guid.NewGuid().ToString(), "Tank", "Tank alarm"));
                var list = device.WaitFor("Tank");
                Assert.Contains(list, x => x.StartsWith("[row 1] icon_occurred.png | Tank | Level low"));
                Assert.Contains("[notification 1] Tank alarm | Level low | 10_Occurred", device.Output);
            }
        }
    }
}
