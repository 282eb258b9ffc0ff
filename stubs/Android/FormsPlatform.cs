// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and FormsAppCompatActivity. It renders
// nothing: the pages live as Xamarin.Forms objects that the device program in stubs/Device reads
// and drives, alerts go to the device, and the activity's life cycle reaches the Application.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.Stubs;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResourcesProvider>();
            IsInitialized = true;
        }
    }

    internal class PhoneSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Fixed sizes: 1080 by 1920 pixels at scale 3, which gives the 360 by 640 scaled size; Forms
    /// on Android measures the real display.
    /// </summary>
    internal class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    internal class PhoneTicker : Ticker
    {
        private Timer timer;

        protected override void EnableTimer()
        {
            timer = new Timer(_ => Phone.Post(() => SendSignals()), null, 0, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    internal class PhonePlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => Thread.CurrentThread != Phone.MainThread;

        /// <summary>
        /// Always Light here; Forms on Android follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Phone.Post(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(x => x.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Large: return 22;
                case NamedSize.Medium: return 18;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// The cancellation token is ignored here.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            new System.Net.Http.HttpClient().GetStreamAsync(uri);

        /// <summary>
        /// Throws here; Forms on Android returns isolated storage for the app.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Phone.Output("[open] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Phone.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
        }

        /// <summary>
        /// Always an empty size request here; Forms on Android measures the view's renderer.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Starts the Application on the first start, sends it to sleep on pause and wakes it on
    /// resume, hands the back key to the page and alerts to the device.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        private Application application;
        private bool started;
        private bool paused;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Phone.ShowAlert(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) => Phone.ShowActionSheet(sheet));
            application.MainPage.IsPlatformEnabled = true;
        }

        /// <summary>The page that the user sees: the top of the modal or navigation stack.</summary>
        public Page CurrentPage
        {
            get
            {
                Page page = application?.MainPage;
                while (true)
                {
                    if (page?.Navigation.ModalStack.Count > 0)
                        page = page.Navigation.ModalStack.Last();
                    else if (page is MasterDetailPage masterDetail)
                        page = masterDetail.Detail;
                    else if (page is NavigationPage navigation)
                        page = navigation.CurrentPage;
                    else
                        return page;
                }
            }
        }

        public Application Application => application;

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
            {
                started = true;
                application.SendStart();
                application.MainPage.SendAppearing();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
            {
                paused = false;
                application.SendResume();
                application.MainPage.SendAppearing();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application.MainPage.SendDisappearing();
            application.SendSleep();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        public override void OnBackPressed()
        {
            // The result is ignored here, so the activity never finishes; Forms' activity falls
            // back to Android's back handling when the page does not consume the key.
            application.MainPage.SendBackButtonPressed();
        }
    }
}
