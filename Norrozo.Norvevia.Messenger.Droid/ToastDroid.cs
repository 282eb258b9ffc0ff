/*
 * Android's IToast: shows a message as a long toast on the application context, registered with
 * Xamarin.Forms DependencyService.
 */
using Android.Widget;

[assembly: Xamarin.Forms.Dependency(typeof(Norrozo.Norvevia.Messenger.Droid.ToastDroid))]

namespace Norrozo.Norvevia.Messenger.Droid
{
    class ToastDroid : IToast
    {
        public void LongAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }
    }
}
