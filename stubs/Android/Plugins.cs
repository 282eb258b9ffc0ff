// Stand-ins for Plugin.LocalNotification (the shade of the device), Plugin.FirebasePushNotification
// (the push service, fed by the device's push and token commands) and Plugin.CurrentActivity,
// none of which runs on these machines.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Stubs;
using Plugin.FirebasePushNotification.Abstractions;

namespace Plugin.LocalNotification
{
    public class AndroidOptions
    {
        public string ChannelId { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ReturningData { get; set; }
        public AndroidOptions Android { get; set; } = new AndroidOptions();
    }

    public class NotificationChannelRequest
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class NotificationTappedEventArgs : EventArgs
    {
        public string Data { get; set; }
    }

    public delegate void NotificationTappedEventHandler(NotificationTappedEventArgs e);

    public class NotificationService
    {
        public event NotificationTappedEventHandler NotificationTapped;

        public void Show(NotificationRequest request) => Phone.Notify(request);

        internal void OnNotificationTapped(string data) => NotificationTapped?.Invoke(new NotificationTappedEventArgs { Data = data });
    }

    public static class NotificationCenter
    {
        /// <summary>The intent extra that carries the ReturningData of a tapped notification.</summary>
        public const string ReturnRequest = "Plugin.LocalNotification.RETURN_REQUEST";

        public static NotificationService Current { get; } = new NotificationService();

        /// <summary>The device keeps no channel settings; the shade shows each notification's channel id.</summary>
        public static void CreateNotificationChannel(NotificationChannelRequest request)
        {
        }

        public static void NotifyNotificationTapped(Intent intent)
        {
            if (intent != null && intent.HasExtra(ReturnRequest))
            {
                Current.OnNotificationTapped(intent.GetStringExtra(ReturnRequest));
            }
        }
    }
}

namespace Plugin.FirebasePushNotification.Abstractions
{
    public class NotificationResponse
    {
        public IDictionary<string, object> Data { get; set; }
    }

    public interface IPushNotificationHandler
    {
        void OnError(string error);

        void OnOpened(NotificationResponse response);

        void OnReceived(IDictionary<string, object> parameters);
    }
}

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public class FirebasePushNotification
    {
        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        internal IPushNotificationHandler Handler { get; set; }

        /// <summary>A data message arrives from the push service.</summary>
        public void Receive(IDictionary<string, object> data)
        {
            Handler?.OnReceived(data);
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
        }

        /// <summary>The push service hands out a new token.</summary>
        public void RefreshToken(string token)
        {
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token));
        }
    }

    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotification Current { get; } = new FirebasePushNotification();
    }

    public static class FirebasePushNotificationManager
    {
        public static void Initialize(Context context, IPushNotificationHandler pushNotificationHandler, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            // Only the handler is kept; resetToken, the default channel and auto-registration are
            // ignored, so no token arrives until the device refreshes one.
            CrossFirebasePushNotification.Current.Handler = pushNotificationHandler;
        }
    }
}

namespace Plugin.CurrentActivity
{
    public class CurrentActivityImplementation
    {
        /// <summary>The activity in front, or null while no activity is open.</summary>
        public Activity Activity { get; set; }

        public void Init(Application application)
        {
            // The application argument is unused; activities report through
            // Activity.LifecycleChanged instead of the application's lifecycle callbacks.
            Activity.LifecycleChanged += (activity, alive) =>
            {
                if (alive)
                    this.Activity = activity;
                else if (this.Activity == activity)
                    this.Activity = null;
            };
        }
    }

    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }
}
