/*
 * Wires up the app's startup and lifecycle. The constructor registers the application with the
 * shared Core singleton and creates a primary and a backup client. It then picks a master-detail
 * root page on Android, or a navigation stack rooted at the notifications page on iOS. OnStart
 * subscribes to token changes and either connects the primary client or sends the user to
 * settings. OnSleep and OnResume set Core's sleep flag and broadcast lifecycle messages, with
 * extra reconnect and refresh work on iOS.
 */
using System;
using System.Linq;
using Norrozo.Norvevia.Messenger.ViewModel;
using Norrozo.Norvevia.Messenger.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Norrozo.Norvevia.Messenger
{
    public partial class App : Xamarin.Forms.Application
    {
        public App()
        {
            InitializeComponent();

            Core.Instance.Application = Xamarin.Forms.Application.Current;

            Core.Instance.PrimaryClient = new Client(false);
            Core.Instance.BackupClient = new Client(true);

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                MasterDetailPageView masterDetailPage = new MasterDetailPageView();
                MainPage = masterDetailPage;
            }
            else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                NotificationsPageView notificationsPage = new NotificationsPageView();
                MainPage = new NavigationPage(notificationsPage);
                // Only the iOS branch stores the navigation object in Core, and only the iOS path
                // in OnResume reads it.
                Core.Instance.Navigation = MainPage.Navigation;
            }
        }

        private void OnErrorDialog(object o, string msg)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => MainPage.DisplayAlert("Debug", msg, "OK"));
        }

        private void OnTokenChanged(object o, string newToken)
        {
            // The token is passed on the main thread and only to the primary client.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Core.Instance.PrimaryClient.OnTokenChanged(newToken));
        }

        protected override void OnStart()
        {
            try
            {
                MessagingCenter.Subscribe<object, string>(this, "TokenChanged", OnTokenChanged);

                Core.Instance.CleanUpServerAddresses();

                // Connecting needs a primary server address plus either an authorization key or a
                // setup code above 100000. For example, a setup code of exactly 100000 with no key
                // fails the test and leads to settings.
                if (!String.IsNullOrEmpty(Helper.PreferencesHelper.PrimaryServerAddress) &&
                    (!String.IsNullOrEmpty(Helper.PreferencesHelper.AuthorizationKey) || Helper.PreferencesHelper.SetupCode > 100000))
                {
                    Core.Instance.PrimaryClient.ConnectAsync();
                }
                else
                {
                    Helper.MessengerHelper.ShowMessage(Messenger.Resources.Resource.MessageSettingsRequired, false);

                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                    {
                        Core.Instance.MasterDetailPageView.NavigateTo<SettingsPageView>();
                    }
                    else
                    {
                        MessagingCenter.Send<object>(this, "OpenSettingsIos");
                    }
                }
            }
            catch (Exception)
            {
                // ConnectAsync is not awaited, so only synchronous exceptions from it land here.
                Helper.MessengerHelper.ShowMessage("Error in OnStart occurred.", false);
            }
        }

        protected override void OnSleep()
        {
            Core.Instance.AppIsOnSleep = true;
            MessagingCenter.Send<object>(this, "AppOnSleep");
        }

        protected override void OnResume()
        {
            Core.Instance.AppIsOnSleep = false;

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                Core.Instance.CleanUpServerAddresses();
                Core.Instance.ReconnectOnChangedServerSettings();

                // On resume, the notifications view model is refreshed only when the detail page
                // is absent from the navigation stack.
                if (!Core.Instance.Navigation.NavigationStack.Contains(Core.Instance.GetPage<DetailPageView>()))
                {
                    NotificationsPageViewModel vm = Core.Instance.GetViewModel<NotificationsPageViewModel>();
                    vm?.ViewOnAppearing();
                }
            }

            MessagingCenter.Send<object>(this, "AppOnResume");
        }
    }
}
