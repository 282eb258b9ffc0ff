/*
 * Static helpers that read stored preferences through PreferencesHelper. They tell whether the
 * stored authorization key equals the default messenger key and whether a backup server is set.
 * They also show a long toast through the platform IToast service.
 */
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;

using static Norrozo.Norvevia.Common.Constants;

namespace Norrozo.Norvevia.Messenger.Helper
{
    public static class MessengerHelper
    {
        #region Methods
        public static bool IsLocalMessenger()
        {
            return PreferencesHelper.AuthorizationKey == EntityIdentifier.DEFAULT_NORVEVIA_MESSENGER_AUTHORIZATION_KEY;
        }
        #endregion

        #region Properties
        /// <summary>
        /// An unset backup address reads as the empty string, so it counts as single-server mode.
        /// </summary>
        public static bool IsMultiServerMode => !string.IsNullOrEmpty(PreferencesHelper.BackupServerAddress);
        #endregion

        public static void ShowMessage(string message, bool showOnlyOnDebug = false)
        {
            // A debug-only message is shown only while the Debug preference is on.
            if (showOnlyOnDebug && !PreferencesHelper.Debug) return;
            // The toast is queued on the main thread, so ShowMessage can be called from any thread
            // and returns before the toast appears.
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IToast>().LongAlert(message);
            });
        }
    }
}
