/*
 * Stores app settings in Xamarin.Essentials Preferences, one key per property, and takes each key
 * from the calling property's name. Most properties pass a string or bool straight through, with
 * an empty-string or false default. SetupCode converts between stored text and an int. The
 * accepted certificate hashes are kept as one JSON string list, and only
 * AddAcceptedServerCertificateHash rewrites it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Norrozo.Norvevia.Messenger.Helper
{
    public static class PreferencesHelper
    {
        #region Private fields
        /// <summary>
        /// When called inside an accessor, CallerMemberName supplies that property's name, so Debug
        /// is stored under "Debug". Renaming a property moves its value to a new key.
        /// </summary>
        private static string GetCallerMemberName([CallerMemberName] string propertyName = null)
        {
            return propertyName;
        }
        #endregion

        #region Public methods
        public static bool Debug
        {
            get => Preferences.Get(GetCallerMemberName(), false);
            set => Preferences.Set(GetCallerMemberName(), value);
        }

        public static string AuthorizationKey
        {
            get => Preferences.Get(GetCallerMemberName(), string.Empty);
            set => Preferences.Set(GetCallerMemberName(), value);
        }

        public static string PrimaryServerAddress
        {
            get => Preferences.Get(GetCallerMemberName(), string.Empty);
            set => Preferences.Set(GetCallerMemberName(), value);
        }

        public static string BackupServerAddress
        {
            get => Preferences.Get(GetCallerMemberName(), string.Empty);
            set => Preferences.Set(GetCallerMemberName(), value);
        }

        public static string ServerStoredToken
        {
            get => Preferences.Get(GetCallerMemberName(), string.Empty);
            set => Preferences.Set(GetCallerMemberName(), value);
        }

        public static int SetupCode
        {
            get
            {
                var setupCode = Preferences.Get(GetCallerMemberName(), string.Empty);
                // Stored text "OK" reads as 0, the same value an empty or unparseable code gives.
                if (setupCode == "OK")
                {
                    return 0;
                }
                else
                {
                    // Dashes are removed and then outer whitespace is trimmed, so a stored " 12-34
                    // " parses to 1234.
                    setupCode = setupCode.Replace("-", "");
                    setupCode = setupCode.Trim();
                    try
                    {
                        return int.Parse(setupCode);
                    }
                    catch
                    {
                        // A value that still fails to parse, including the empty default, is
                        // erased before 0 is returned, so reading this property can change what is
                        // stored.
                        Preferences.Set(GetCallerMemberName(), string.Empty);
                        return 0;
                    }
                }
            }
            set
            {
                // 0 is stored as the empty string, which the getter turns back into 0 through its
                // failing parse.
                if (value == 0)
                {
                    Preferences.Set(GetCallerMemberName(), string.Empty);
                }
                else
                {
                    Preferences.Set(GetCallerMemberName(), value.ToString());
                }
            }
        }

        public static string Token
        {
            get => Preferences.Get(GetCallerMemberName(), string.Empty);
            set => Preferences.Set(GetCallerMemberName(), value);
        }

        public static string RefreshedToken
        {
            get => Preferences.Get(GetCallerMemberName(), string.Empty);
            set => Preferences.Set(GetCallerMemberName(), value);
        }

        /// <summary>
        /// Write-only: nothing in this class reads the stored value back.
        /// </summary>
        public static string Version { set => Preferences.Set(GetCallerMemberName(), value); }

        public static List<string> AcceptedServerCertificateHashes
        {
            get
            {
                var hashes = new List<string>();

                var json = Preferences.Get(GetCallerMemberName(), string.Empty);

                if (string.IsNullOrEmpty(json))
                {
                    return hashes;
                }

                // Each read deserializes a fresh list, so changes to the returned list are not
                // stored until the private setter writes the list back.
                hashes = JsonConvert.DeserializeObject<List<string>>(Preferences.Get(GetCallerMemberName(), string.Empty));
                return hashes;
            }
            private set
            {
                var json = JsonConvert.SerializeObject(value);
                Preferences.Set(GetCallerMemberName(), json);
            }
        }

        public static void AddAcceptedServerCertificateHash(string thumbprint)
        {
            // The list is read, appended to and written back without a duplicate check, so adding
            // the same thumbprint twice stores it twice.
            var hashes = AcceptedServerCertificateHashes;
            hashes.Add(thumbprint);
            AcceptedServerCertificateHashes = hashes;
        }
        #endregion
    }
}
