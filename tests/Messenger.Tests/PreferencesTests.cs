/*
 * Checks how PreferencesHelper.SetupCode reads, cleans and writes the stored SetupCode preference.
 * HOME is pointed at a fresh temp folder so that the Personal folder, created next, resolves
 * inside it.
 */
using System;
using System.IO;
using Norrozo.Norvevia.Messenger.Helper;
using Xamarin.Essentials;
using Xunit;

namespace Messenger.Tests
{
    public class PreferencesTests
    {
        [Fact]
        public void SetupCodeIsReadWithoutDashesAndBadValuesAreCleared()
        {
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("messenger-prefs").FullName);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));

            // Spaces and dashes are dropped, so " 123-456 " reads as 123456.
            Preferences.Set("SetupCode", " 123-456 ");
            Assert.Equal(123456, PreferencesHelper.SetupCode);

            // A non-number reads as 0; "OK" is left stored, but "12a" is cleared to an empty
            // string.
            Preferences.Set("SetupCode", "OK");
            Assert.Equal(0, PreferencesHelper.SetupCode);
            Assert.Equal("OK", Preferences.Get("SetupCode", string.Empty));

            Preferences.Set("SetupCode", "12a");
            Assert.Equal(0, PreferencesHelper.SetupCode);
            Assert.Equal(string.Empty, Preferences.Get("SetupCode", "unset"));

            PreferencesHelper.SetupCode = 0;
            Assert.Equal(string.Empty, Preferences.Get("SetupCode", "unset"));
        }
    }
}
