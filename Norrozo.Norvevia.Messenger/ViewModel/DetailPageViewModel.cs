/*
 * Keeps the notification shown on the detail page and, whenever the primary or backup client
 * reports a connection-state change, asks that notification to refresh whether its commands can
 * run. Both subscriptions are made in the constructor.
 */
using Norrozo.Norvevia.Messenger.EnitityModel;
using Xamarin.Forms;

namespace Norrozo.Norvevia.Messenger.ViewModel
{
    public class DetailPageViewModel: ViewModelBase
    {
        private NotificationEntityModel notification;

        public DetailPageViewModel()
        {
            Core.Instance.PrimaryClient.ConnectedStateChanged += PrimaryClient_ConnectedStateChanged;
            Core.Instance.BackupClient.ConnectedStateChanged += BackupClient_ConnectedStateChanged;
        }

        public NotificationEntityModel Notification
        {
            get => notification;
            set => SetNotifyingProperty(ref notification, value, "Notification");
        }


        private void PrimaryClient_ConnectedStateChanged(object sender, Client.ConnectionState connectionState)
        {
            // The null-conditional covers a state change that arrives before any notification has
            // been assigned, in which case nothing is refreshed.
            Notification?.RefreshCanExecute();
        }

        private void BackupClient_ConnectedStateChanged(object sender, Client.ConnectionState connectionState)
        {
            Notification?.RefreshCanExecute();
        }
    }
}
