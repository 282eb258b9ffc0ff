// Stand-in for the Android API members that the Android head calls (Android.App, Android.Content,
// Android.OS, Android.Runtime, Android.Views, Android.Widget, the support library's
// NotificationManagerCompat and Java.Util.Locale). Android itself can't run on these machines; the
// device program in stubs/Device drives the life cycle that Android would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Stubs;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Library projects' ids would be updated here; the head has none.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        /// <summary>
        /// Holds only string values in this stub; Android's Bundle holds values of many types.
        /// </summary>
        public ICollection<string> KeySet() => Values.Keys;
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// Looks up an id in the head's Resource class and reads that resource from the head's
    /// Resources folder, as aapt would have compiled it.
    /// </summary>
    public class Resources
    {
        private readonly Assembly assembly;

        public Resources(Assembly assembly)
        {
            this.assembly = assembly;
        }

        public string GetString(int id)
        {
            // A missing id or name throws InvalidOperationException here; Android throws
            // Resources.NotFoundException.
            var stringType = assembly.GetTypes().First(x => x.Name == "String" && x.DeclaringType?.Name == "Resource");
            var name = stringType.GetFields().First(x => x.IsLiteral && (int)x.GetRawConstantValue() == id).Name;
            var file = Path.Combine(Path.GetDirectoryName(assembly.Location), "Resources", "values", "strings.xml");
            return XDocument.Load(file).Root.Elements("string").First(x => (string)x.Attribute("name") == name).Value;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public virtual Res.Resources Resources => new Res.Resources(GetType().Assembly);
    }

    public class Intent
    {
        public Bundle Extras { get; } = new Bundle();

        public Intent PutExtra(string name, string value)
        {
            Extras.Values[name] = value;
            return this;
        }

        public bool HasExtra(string name) => Extras.Values.ContainsKey(name);

        public string GetStringExtra(string name) => Extras.Values.TryGetValue(name, out var value) ? value : null;
    }
}

namespace Android.Views
{
    public enum WindowFeatures
    {
        ActionBar = 8
    }

    /// <summary>The device draws no window, so a requested feature changes nothing.</summary>
    public class Window
    {
        /// <summary>
        /// Always true here; Android returns whether the feature is now on and throws if content
        /// was already added.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The context and duration are ignored, and Show prints the text at once.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Phone.Output("[toast] " + text);
    }
}

namespace Android.Support.V4.App
{
    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void CancelAll() => Phone.CancelAll();
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        /// <summary>
        /// Null until an Application is constructed in this stub; Xamarin.Android provides the
        /// app's context without that step.
        /// </summary>
        public static Context Context { get; private set; }

        public Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer)
        {
            Context = this;
        }

        public virtual void OnCreate()
        {
        }
    }

    /// <summary>
    /// The Perform methods are what the system calls; they run the activity's life cycle
    /// callbacks.
    /// </summary>
    public class Activity : Context
    {
        /// <summary>Raised when an activity comes to the front (true) or is destroyed (false).</summary>
        internal static event Action<Activity, bool> LifecycleChanged;

        public Intent Intent { get; set; } = new Intent();

        public Views.Window Window { get; } = new Views.Window();

        /// <summary>The device draws nothing, so a theme changes nothing.</summary>
        public void SetTheme(int resId)
        {
        }

        public void PerformCreate(Bundle savedInstanceState)
        {
            LifecycleChanged?.Invoke(this, true);
            OnCreate(savedInstanceState);
        }

        public void PerformStart() => OnStart();

        public void PerformResume()
        {
            LifecycleChanged?.Invoke(this, true);
            OnResume();
            OnPostResume();
        }

        public void PerformPause() => OnPause();

        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public void PerformDestroy()
        {
            OnStop();
            OnDestroy();
            LifecycleChanged?.Invoke(this, false);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPostResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>
        /// Empty here; Android's default finishes the activity.
        /// </summary>
        public virtual void OnBackPressed()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }
    }
}

namespace Java.Util
{
    public class Locale
    {
        private readonly CultureInfo culture;

        private Locale(CultureInfo culture)
        {
            this.culture = culture;
        }

        /// <summary>The phone's locale, taken from the machine's culture.</summary>
        public static Locale Default => new Locale(CultureInfo.CurrentUICulture);

        public string Language => culture.TwoLetterISOLanguageName;
    }
}
