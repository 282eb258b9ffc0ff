// Stand-in for Xamarin.Essentials, whose package throws on every platform member on these machines:
// Preferences kept in a file in the Personal folder, Connectivity with the device's network state,
// and Platform's Android hooks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object locker = new object();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "preferences.json");

        /// <summary>
        /// The whole file is read on every Get and rewritten on every Set, under one lock;
        /// Essentials on Android keeps values in SharedPreferences.
        /// </summary>
        private static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        private static T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (locker)
            {
                return Load().TryGetValue(key, out var value) && value != null ? parse(value) : defaultValue;
            }
        }

        private static void SetValue(string key, string value)
        {
            lock (locker)
            {
                var values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, x => x);

        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);

        public static int Get(string key, int defaultValue) => Get(key, defaultValue, x => int.Parse(x, CultureInfo.InvariantCulture));

        public static void Set(string key, string value) => SetValue(key, value);

        public static void Set(string key, bool value) => SetValue(key, value.ToString());

        public static void Set(string key, int value) => SetValue(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        private static NetworkAccess networkAccess = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>The device's network; setting it raises ConnectivityChanged on a change.</summary>
        public static NetworkAccess NetworkAccess
        {
            get => networkAccess;
            // Settable only in this stub, starting at Internet; in Essentials the property is
            // read-only and follows the device's network.
            set
            {
                if (networkAccess == value)
                {
                    return;
                }
                networkAccess = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
        }
    }

    public static class Platform
    {
        /// <summary>Nothing on the device needs the activity that Essentials would keep.</summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }

        /// <summary>No permission is ever asked on the device, so none waits for its result.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
