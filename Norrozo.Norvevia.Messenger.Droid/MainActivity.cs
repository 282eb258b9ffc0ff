/*
 * Hosts the Xamarin.Forms app as the launcher activity. It swaps the splash theme for the main
 * theme, initializes Forms and Essentials, registers the local notification channels and then
 * loads the shared App. Intents from tapped notifications are passed to NotificationCenter both at
 * creation and when a new intent reaches the single-top instance. A "compressed" extra also goes
 * as a string to "OpenDetails" subscribers. Pausing sends "DisconnectSocket", and resuming clears
 * all of the app's notifications.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using Norrozo.Norvevia.Common;
using Norrozo.Norvevia.Common.Helper;
using Plugin.LocalNotification;
using Xamarin.Forms;
using Android.Support.V4.App;
using Android.Content;

namespace Norrozo.Norvevia.Messenger.Droid
{
    /// <summary>
    /// SingleTop sends a notification tap to OnNewIntent while this activity is on top, instead of
    /// starting a new instance, and the ConfigChanges flags keep rotation from recreating it.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@drawable/icon_alarm", Theme = "@style/SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        App app;
        public bool IsGooglePlayServicesAvailable { get; private set; }

        public string GooglePlayServicesAvailableErrorString { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            // These static layout settings are read by Forms, so they are assigned before
            // base.OnCreate.
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

            // SplashTheme from the attribute is shown only until this point, where MainTheme
            // replaces it before any content is created.
            Window.RequestFeature(Android.Views.WindowFeatures.ActionBar);
            SetTheme(Resource.Style.MainTheme);

            base.OnCreate(bundle);
            // Both Init calls must come before LoadApplication, since the App may use Forms and
            // Essentials as soon as it is constructed.
            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.Essentials.Platform.Init(this, bundle);

            // Four channels are created, one per notification type. Their ids must match what
            // MainApplication passes as ChannelId.
            NotificationCenter.CreateNotificationChannel(new NotificationChannelRequest
            {
                Id = PushNotificationTypeHelper.ToString(PushNotificationType.Occurred),
                Name = Resources.GetString(Resource.String.action_settings_channel),
                
            });
            NotificationCenter.CreateNotificationChannel(new NotificationChannelRequest
            {
                Id = PushNotificationTypeHelper.ToString(PushNotificationType.Gone),
                Name = Resources.GetString(Resource.String.action_settings_channel_netalert)
            });
            
            NotificationCenter.CreateNotificationChannel(new NotificationChannelRequest
            {
                Id = PushNotificationTypeHelper.ToString(PushNotificationType.Acknowledged),
                Name = Resources.GetString(Resource.String.action_settings_channel_informative)
            });
            NotificationCenter.CreateNotificationChannel(new NotificationChannelRequest
            {
                Id = PushNotificationTypeHelper.ToString(PushNotificationType.InProgress),
                Name = Resources.GetString(Resource.String.action_settings_channel_placeholder)
            });
            app = new App();
            LoadApplication(app);
            
            // Covers a cold start from a notification tap, where the tap arrives in the launching
            // Intent rather than through OnNewIntent.
            NotificationCenter.NotifyNotificationTapped(Intent);
        }
        
        protected override void OnNewIntent(Intent intent)
        {
            try
            {
                var keys = intent.Extras.KeySet();
                // The extra is forwarded unchanged, and decoding it is left to the "OpenDetails"
                // subscriber.
                if (intent.HasExtra("compressed"))
                {
                    var jsonString = intent.GetStringExtra("compressed");
                    MessagingCenter.Send<object, string>(this, "OpenDetails", jsonString);
                }
                // Lets the local notification plugin handle the tap for this intent as well.
                NotificationCenter.NotifyNotificationTapped(intent);
            }
            catch(System.Exception ex)
            {
            }


            // Runs whether or not the block above threw, because the catch swallows every
            // exception.
            base.OnNewIntent(intent);
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Sent on every pause, including when the app goes to the background, so subscribers
            // can drop their socket connection.
            MessagingCenter.Send<object>(this, "DisconnectSocket");
        }

        static void Sleep(int millisecondsTimeout)
        {
            System.Threading.Thread.Sleep(millisecondsTimeout);
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            // Clears every notification this app has posted, including those shown by
            // MainApplication, once the activity is visible again.
            NotificationManagerCompat.From(Android.App.Application.Context).CancelAll();
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards the result to Essentials so that its pending permission requests can
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
