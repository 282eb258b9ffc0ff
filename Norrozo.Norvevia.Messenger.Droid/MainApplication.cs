/*
 * Sets up push handling for the whole process and routes each Firebase data message by whether an
 * activity is being tracked. A refreshed token goes to "TokenChanged" subscribers. Each message is
 * copied into a string dictionary. With an activity present, the dictionary goes to
 * "FirebaseMessageReceived" subscribers. Otherwise the "gzip" entry is decompressed as JSON. Its
 * "model" part is inserted or updated in the local notification database under a static lock. Its
 * "notification" part is shown as a local notification on the channel for its type, using a static
 * running id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.CurrentActivity;
using Plugin.FirebasePushNotification;
using Plugin.FirebasePushNotification.Abstractions;
using Plugin.LocalNotification;
using Norrozo.Norvevia.Common;
using Norrozo.Norvevia.Common.Data.WebApiModel.Messenger;
using Norrozo.Norvevia.Common.Helper;
using Norrozo.Norvevia.Messenger.Data;
using NotificationRequest = Plugin.LocalNotification.NotificationRequest;
using AndroidOptions = Plugin.LocalNotification.AndroidOptions;
using NotificationCenter = Plugin.LocalNotification.NotificationCenter;
using Xamarin.Forms;

namespace Norrozo.Norvevia.Messenger.Droid
{
    [Application(Debuggable = false)]
    public class MainApplication : Android.App.Application
    {
        /// <summary>
        /// Shared by all received messages. The first notification shown gets id 1, the next gets
        /// 2, and the count starts again at zero with the process.
        /// </summary>
        private static int notificationIdCounter = 0;

        /// <summary>
        /// Guards the read-then-insert/update, so two messages with the same NotificationId cannot
        /// both see no stored row and both insert.
        /// </summary>
        private static object databaseLock = new object();

        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Application.OnCreate runs before any activity, so the handlers attached here exist
            // even when a push starts the process without UI.
            CrossCurrentActivity.Current.Init(this);
            FirebasePushNotificationManager.Initialize(this, new PushNotificationHandler(), false, true, true);
            CrossFirebasePushNotification.Current.OnNotificationReceived += Current_OnNotificationReceived;
            CrossFirebasePushNotification.Current.OnTokenRefresh += Current_OnTokenRefresh;
        }

        void Current_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            string token = e.Token;
            MessagingCenter.Send<object, string>(this, "TokenChanged", token);
        }

        void Current_OnNotificationReceived(object source, FirebasePushNotificationDataEventArgs e)
        {
            try
            {
                // Messages with an empty data payload are ignored.
                if (e.Data.Count > 0)
                {
                    IDictionary<string, string> data = new Dictionary<string, string>();
                    foreach (var param in e.Data)
                    {
                        // Every value is stored in its ToString form, so subscribers and the
                        // parsing below see only strings.
                        data.Add(param.Key, param.Value.ToString());
                    }
                    // When an activity is tracked, this class stores and shows nothing, and that
                    // work is left to the "FirebaseMessageReceived" subscribers.
                    if (CrossCurrentActivity.Current.Activity != null)
                    {
                        MessagingCenter.Send<object, IDictionary<string, string>>(this, "FirebaseMessageReceived", data);
                    }
                    else
                    {
                        NotificationModel model = null;
                        LocalNotificationModel notification = null;
                        foreach (var item in data)
                        {
                            // Only the "gzip" key is acted on, and every other key is skipped.
                            switch (item.Key)
                            {
                                case "gzip":
                                    // If decompressing or parsing fails, the outer catch ends
                                    // handling, so nothing is stored or shown for this message.
                                    var jsonString = CompressionHelper.GZipDecompress(item.Value);
                                    JObject content = JObject.Parse(jsonString);
                                    if (content["model"] != null)
                                    {
                                        model = content["model"].ToObject<NotificationModel>();
                                    }
                                    if (content["notification"] != null)
                                    {
                                        notification = content["notification"].ToObject<LocalNotificationModel>();
                                    }
                                    // A message without a "model" part stores nothing and only
                                    // shows its notification.
                                    if (model != null)
                                    {
                                        var notificationData = NotificationData.Convert(model);

                                        lock (databaseLock)
                                        {
                                            var db = new NotificationDataDatabase(new ClientInfoDroid().Connection);
                                            // Loads every stored row and filters them in memory. A
                                            // row with the same NotificationId leads to an update,
                                            // and no such row leads to an insert. Result and Wait
                                            // make this callback block until each step finishes.
                                            var storedData = db.GetAll().Result.FirstOrDefault(x => x.NotificationId == notificationData.NotificationId);
                                            if (storedData == null)
                                            {
                                                db.InsertAsync(notificationData).Wait();
                                            }
                                            else
                                            {
                                                db.UpdateAsync(notificationData).Wait();
                                            }
                                            // A new database object is created and closed for each
                                            // message, so no connection outlives the lock.
                                            db.CloseAsync().Wait();
                                        }
                                    }

                                    if (notification != null)
                                    {
                                        // The counter is raised only when a notification is
                                        // actually shown, so skipped messages use no id.
                                        notificationIdCounter += 1;
                                        var notificationRequest = new NotificationRequest
                                        {
                                            NotificationId = notificationIdCounter,
                                            Title = notification.Title,
                                            Description = notification.Body,
                                            ReturningData = JsonConvert.SerializeObject(model),
                                            Android = new AndroidOptions { ChannelId = PushNotificationTypeHelper.ToString(notification.Type) }
                                        };

                                        NotificationCenter.Current.Show(notificationRequest);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
