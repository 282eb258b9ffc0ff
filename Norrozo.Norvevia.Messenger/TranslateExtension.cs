/*
 * XAML markup extension that turns its Text key into a localized string from the assembly's
 * embedded resource set. On iOS and Android the culture comes from the platform ILocalize service.
 * Elsewhere it stays null, so ResourceManager uses the current UI culture. Missing keys fall back
 * to the key itself.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Norrozo.Norvevia.Messenger
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        const string ResourceId = "Norrozo.Norvevia.Messenger.Resources.Resource";

        public TranslateExtension()
        {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        public string Text { get; set; }

        public object ProvideValue(System.IServiceProvider serviceProvider)
        {
            // A null key yields an empty string rather than an error.
            if (Text == null)
                return "";

            // A new ResourceManager is built on every lookup.
            ResourceManager resmgr = new ResourceManager(ResourceId, typeof(TranslateExtension).
                    GetTypeInfo().Assembly);

            var translation = resmgr.GetString(Text, ci);
            if (translation == null)
            {
                translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
            }
            return translation;
        }
    }
}
