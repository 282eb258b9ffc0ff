// Stand-in for the phone's platform (Android, Xamarin.Forms.Platform.Android, Xamarin.Essentials and
// the notification plug-ins), which these machines can't run. This file is the link between those
// stand-ins and the device program in stubs/Device: the main loop, the output that a person reads,
// the open alert, the notification shade and the network state.
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Android.Stubs
{
    public static class Phone
    {
        private static readonly object locker = new object();

        /// <summary>The thread of the main loop, the phone's UI thread.</summary>
        public static Thread MainThread { get; set; }

        /// <summary>Hands an action to the main loop.</summary>
        public static Action<Action> Post { get; set; } = action => action();

        /// <summary>Writes one line that the person at the device reads.</summary>
        public static Action<string> Output { get; set; } = Console.WriteLine;

        /// <summary>The alert or action sheet that waits for an answer.</summary>
        public static AlertArguments OpenAlert { get; private set; }

        public static ActionSheetArguments OpenActionSheet { get; private set; }

        /// <summary>Notifications in the shade by their id, in the order they came.</summary>
        public static SortedDictionary<int, Plugin.LocalNotification.NotificationRequest> Shade { get; } =
            new SortedDictionary<int, Plugin.LocalNotification.NotificationRequest>();

        public static void ShowAlert(AlertArguments alert)
        {
            OpenAlert = alert;
            Output($"[alert] {alert.Title} | {alert.Message} | {alert.Accept} / {alert.Cancel}");
        }

        public static void ShowActionSheet(ActionSheetArguments sheet)
        {
            OpenActionSheet = sheet;
            Output($"[alert] {sheet.Title} | {string.Join(" / ", sheet.Buttons)} | {sheet.Destruction} / {sheet.Cancel}");
        }

        /// <summary>Presses the button of the open alert or action sheet that bears this text.</summary>
        public static bool Answer(string text)
        {
            if (OpenAlert != null)
            {
                var alert = OpenAlert;
                OpenAlert = null;
                alert.SetResult(text == alert.Accept);
                return true;
            }
            if (OpenActionSheet != null)
            {
                var sheet = OpenActionSheet;
                OpenActionSheet = null;
                sheet.SetResult(text);
                return true;
            }
            return false;
        }

        public static void Notify(Plugin.LocalNotification.NotificationRequest request)
        {
            lock (locker)
            {
                Shade[request.NotificationId] = request;
            }
            Output(Describe(request));
        }

        public static string Describe(Plugin.LocalNotification.NotificationRequest request)
        {
            return $"[notification {request.NotificationId}] {request.Title} | {request.Description} | {request.Android?.ChannelId}";
        }

        public static void CancelAll()
        {
            lock (locker)
            {
                Shade.Clear();
            }
        }

        public static Plugin.LocalNotification.NotificationRequest TakeFromShade(int id)
        {
            lock (locker)
            {
                if (Shade.TryGetValue(id, out var request))
                {
                    Shade.Remove(id);
                }
                return request;
            }
        }
    }
}
