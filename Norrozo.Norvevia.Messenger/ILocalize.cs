using System.Globalization;

namespace Norrozo.Norvevia.Messenger
{
    /// <summary>
    /// The device's language; implemented by each head.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
