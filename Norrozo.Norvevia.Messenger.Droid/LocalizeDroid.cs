/*
 * Reads the Android device language as a .NET culture, falling back to English on any failure, and
 * applies a chosen culture to the calling thread.
 */
using System;
using System.Globalization;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(Norrozo.Norvevia.Messenger.Droid.LocalizeDroid))]

namespace Norrozo.Norvevia.Messenger.Droid
{
    class LocalizeDroid : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            CultureInfo result = null;
            try
            {
                // Only the language code is used, so a device locale of French (Canada) gives the
                // neutral culture "fr".
                result = new CultureInfo( Java.Util.Locale.Default.Language);
            }
            catch (CultureNotFoundException) 
            {
                return new CultureInfo("en");
            }
            catch (Exception)
            {
                return new CultureInfo("en");
            }
            return result;
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            // Setting both covers formatting and resource lookup, but only for the current thread.
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
