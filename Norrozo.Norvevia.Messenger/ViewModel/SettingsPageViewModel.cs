/*
 * View model for the settings page. The server addresses and setup code read and write stored
 * preferences directly. Two notifying flags, IsSetupCodeVisible and IsRegistered, are derived from
 * the stored setup code and authorization key, and the constructor and RefreshAfterRegister
 * compute them with the same expressions. SetNewSetupCodeCommand shows the setup code entry and
 * can run only while the entry is hidden.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using Norrozo.Norvevia.Messenger.Common.Command;
using Norrozo.Norvevia.Messenger.Helper;

namespace Norrozo.Norvevia.Messenger.ViewModel
{
    public class SettingsPageViewModel : ViewModelBase
    {
        #region Fields

        private bool isSetupCodeVisible;
        private bool isRegistered;
        #endregion

        #region Properties
        public string PrimaryServerAddress
        {
            get => PreferencesHelper.PrimaryServerAddress;
            set => PreferencesHelper.PrimaryServerAddress = value;
        }

        public string SetupCode
        {
            // nameof(SetupCode) is the same key PreferencesHelper.SetupCode uses, so both read one
            // stored value. This property keeps the dashes, and the helper strips them before
            // parsing.
            get => Preferences.Get(nameof(SetupCode), string.Empty);
            set
            {
                var temp = value.Replace("-", "");
                try
                {
                    // The input is stored only if it converts to an Int32 once dashes are removed.
                    // "12-34" is stored as typed; "12a4" or an out-of-range number is silently
                    // dropped.
                    Convert.ToInt32(temp);
                    Preferences.Set(nameof(SetupCode), value);
                }
                catch { }
            }
        }

        public string BackupServerAddress
        {
            get => PreferencesHelper.BackupServerAddress;
            set => PreferencesHelper.BackupServerAddress = value;
        }

        public bool IsSetupCodeVisible
        {
            get => isSetupCodeVisible;
            set => SetNotifyingProperty(ref isSetupCodeVisible, value);
        }

        public bool IsRegistered
        {
            get => isRegistered;
            set => SetNotifyingProperty(ref isRegistered, value);
        }
        #endregion

        public IAsyncCommand SetNewSetupCodeCommand { get; protected set; }

        public SettingsPageViewModel() : base()
        {
            string setupCode = Preferences.Get(nameof(SetupCode), string.Empty);
            // The entry is visible when neither a setup code nor a key is stored, or when the
            // stored code parses to a positive number. For example, "12-34" reads as 1234 and
            // shows the entry even when registered. The second clause, which may erase an
            // unparseable code, runs only if the first is false.
            IsSetupCodeVisible = (string.IsNullOrWhiteSpace(setupCode) && string.IsNullOrEmpty(PreferencesHelper.AuthorizationKey)) || PreferencesHelper.SetupCode > 0;
            IsRegistered = !string.IsNullOrEmpty(PreferencesHelper.AuthorizationKey);

            SetNewSetupCodeCommand = new AsyncCommand(SetNewSetupCode, CanSetNewSetupCode);
        }

        private Task SetNewSetupCode()
        {
            // Only flips visibility, on the UI thread, which the bound entry is updated from.
            return Device.InvokeOnMainThreadAsync(() =>
            {
                IsSetupCodeVisible = true;
            });
        }

        private bool CanSetNewSetupCode()
        {
            // This reads the field. RefreshAfterRegister calls ChangeCanExecute so the command
            // checks it again after the flags are recomputed.
            return !isSetupCodeVisible;
        }

        public void RefreshAfterRegister()
        {
            try
            {
                // Bindings re-read the stored setup code, and the flags below are then recomputed
                // from that same value.
                NotifyPropertyChanged(() => SetupCode);
                IsSetupCodeVisible = (string.IsNullOrWhiteSpace(SetupCode) && string.IsNullOrEmpty(PreferencesHelper.AuthorizationKey)) || PreferencesHelper.SetupCode > 0;
                IsRegistered = !string.IsNullOrEmpty(PreferencesHelper.AuthorizationKey);

                ((AsyncCommand)SetNewSetupCodeCommand).ChangeCanExecute();
            }
            catch (Exception)
            {
                // Passes true for showOnlyOnDebug, so the toast shows only while the Debug
                // preference is on.
                MessengerHelper.ShowMessage("Failed to refresh settings view model after register", true);
            }
        }
    }
}
