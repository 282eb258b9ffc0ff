/*
 * Binds one notification to the pages and runs its three actions (set in progress, acknowledge,
 * delete) against the MessengerClient of the server that sent it: the backup's connected client
 * when NorveviaServerSource is Backup, otherwise the primary's. Setters store through
 * SetNotifyingProperty and also notify each derived name that depends on them, the local time
 * strings or ImagePath. The InProgress and HasAcknowledged setters also make all three commands
 * ask CanExecute again. Each action calls the client inside Task.Run, turns any exception into a
 * failure, and on success updates the flags here or has NotificationsPageViewModel remove this
 * entity; a failure is shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrozo.Norvevia.Common;
using Norrozo.Norvevia.Common.Data.WebApiModel.Messenger;
using Norrozo.Norvevia.Messenger.Common.Command;
using Norrozo.Norvevia.Messenger.Helper;
using Norrozo.Norvevia.Messenger.Resources;
using Norrozo.Norvevia.Messenger.ViewModel;

namespace Norrozo.Norvevia.Messenger.EnitityModel
{
    /// <summary>
    /// A notification as the pages show it, with the commands that run its next steps on the
    /// client of the server that sent it.
    /// </summary>
    public class NotificationEntityModel : BaseEntityModel
    {
        private ServerRedundancyRole norveviaServerSource;
        private DateTime eventOccurredTimeUtc;
        private string itemname;
        private string message;
        private bool hasGone;
        private DateTime? hasGoneTime;
        private bool hasAcknowledged;
        private DateTime? hasAcknowledgedTime;
        private string hasAcknowledgedReceiverName;
        private bool inProgress;
        private DateTime? inProgressTime;
        private string inProgressReceiverName;
        private bool isTestMessage;

        /// <summary>
        /// The predicates are read each time CanExecute is asked, but bound controls only ask again
        /// after RefreshCanExecute. The InProgress and HasAcknowledged setters call it, so a change
        /// of login state alone reaches the buttons only through an explicit call.
        /// </summary>
        public NotificationEntityModel()
        {
            // Example: logged in, InProgress false and HasAcknowledged true gives false, so an
            // acknowledged notification can't be set in progress.
            SetInProgressCommand = new AsyncCommand(SetInProgress, () => IsClientLoggedIn && !InProgress && !HasAcknowledged);
            SetAcknowledgeCommand = new AsyncCommand(SetAcknowledge, () => IsClientLoggedIn && !HasAcknowledged);
            DeleteCommand = new AsyncCommand(Delete, () => IsClientLoggedIn);
        }

        public Guid NotificationId { get; set; }
        public Guid OccurredEventId { get; set; }
        public Guid ReceiverNotificationId { get; set; }

        public ServerRedundancyRole NorveviaServerSource
        {
            get => norveviaServerSource;
            set => SetNotifyingProperty(ref norveviaServerSource, value);
        }

        public DateTime EventOccurredTimeUtc
        {
            get => eventOccurredTimeUtc;
            set
            {
                SetNotifyingProperty(ref eventOccurredTimeUtc, value);
                // EventOccurredTimeLocalLocalized is derived from this value, so its bindings are
                // told to read it again.
                NotifyPropertyChanged(nameof(EventOccurredTimeLocalLocalized));
            }
        }

        public string Itemname
        {
            get => itemname;
            set => SetNotifyingProperty(ref itemname, value);
        }

        public string Message
        {
            get => message;
            set => SetNotifyingProperty(ref message, value);
        }

        public bool HasGone
        {
            get => hasGone;
            set
            {
                SetNotifyingProperty(ref hasGone, value);
                // ImagePath depends on all three flags, so the HasGone, HasAcknowledged and
                // InProgress setters each notify it.
                NotifyPropertyChanged(nameof(ImagePath));
            }
        }

        public DateTime? HasGoneTime
        {
            get => hasGoneTime;
            set
            {
                SetNotifyingProperty(ref hasGoneTime, value);
                NotifyPropertyChanged(nameof(HasGoneTimeLocalLocalized));
            }
        }

        public bool HasAcknowledged
        {
            get => hasAcknowledged;
            set
            {
                SetNotifyingProperty(ref hasAcknowledged, value);
                NotifyPropertyChanged(nameof(ImagePath));
                RefreshCanExecute();
            }
        }

        public DateTime? HasAcknowledgedTime
        {
            get => hasAcknowledgedTime;
            set
            {
                SetNotifyingProperty(ref hasAcknowledgedTime, value);
                NotifyPropertyChanged(nameof(HasAcknowledgedTimeLocalLocalized));
            }
        }

        public string HasAcknowledgedReceiverName
        {
            get => hasAcknowledgedReceiverName;
            set => SetNotifyingProperty(ref hasAcknowledgedReceiverName, value);
        }

        public bool InProgress
        {
            get => inProgress;
            set
            {
                SetNotifyingProperty(ref inProgress, value);
                NotifyPropertyChanged(nameof(ImagePath));
                RefreshCanExecute();
            }
        }

        public DateTime? InProgressTime
        {
            get => inProgressTime;
            set
            {
                SetNotifyingProperty(ref inProgressTime, value);
                NotifyPropertyChanged(nameof(InProgressTimeLocalLocalized));
            }
        }

        public string InProgressReceiverName
        {
            get => inProgressReceiverName;
            set => SetNotifyingProperty(ref inProgressReceiverName, value);
        }

        public bool IsTestMessage
        {
            get => isTestMessage;
            set => SetNotifyingProperty(ref isTestMessage, value);
        }

        public string EventOccurredTimeLocalLocalized => Localize(EventOccurredTimeUtc);
        public string HasGoneTimeLocalLocalized => Localize(HasGoneTime);
        public string HasAcknowledgedTimeLocalLocalized => Localize(HasAcknowledgedTime);
        public string InProgressTimeLocalLocalized => Localize(InProgressTime);

        /// <summary>
        /// ToLocalTime treats a Kind of Utc or Unspecified as UTC and leaves Local as it is. For
        /// example, 12:00 UTC on a device at UTC+2 becomes 14:00, which is then formatted with
        /// Resource.formatTimeStamp in the current culture. A null time gives an empty string.
        /// </summary>
        private static string Localize(DateTime? utc) => utc?.ToLocalTime().ToString(Resource.formatTimeStamp) ?? string.Empty;

        /// <summary>
        /// The first true flag wins, in the order gone, acknowledged, in progress. For example,
        /// HasGone and HasAcknowledged both true gives icon_gone.png, and all three false gives
        /// icon_occurred.png.
        /// </summary>
        public string ImagePath => HasGone ? "icon_gone.png"
            : HasAcknowledged ? "icon_acknowledged.png"
            : InProgress ? "icon_inprogress.png"
            : "icon_occurred.png";

        public IAsyncCommand SetInProgressCommand { get; }
        public IAsyncCommand SetAcknowledgeCommand { get; }
        public IAsyncCommand DeleteCommand { get; }

        /// <summary>
        /// Read on every use, so it follows whatever clients Core holds at that moment; any role
        /// other than Backup picks the primary.
        /// </summary>
        private Client ServerClient => NorveviaServerSource == ServerRedundancyRole.Backup
            ? Core.Instance.BackupServerConnectedClient
            : Core.Instance.PrimaryServerConnectedClient;

        /// <summary>
        /// False when no client is connected for the role, which turns off all three commands.
        /// </summary>
        private bool IsClientLoggedIn => ServerClient?.IsLoggedIn ?? false;

        /// <summary>
        /// The casts hold because the constructor assigns only AsyncCommand instances; another
        /// IAsyncCommand there would throw InvalidCastException.
        /// </summary>
        public void RefreshCanExecute()
        {
            ((AsyncCommand)SetInProgressCommand).ChangeCanExecute();
            ((AsyncCommand)SetAcknowledgeCommand).ChangeCanExecute();
            ((AsyncCommand)DeleteCommand).ChangeCanExecute();
        }

        private async Task SetInProgress()
        {
            // Read outside the try, so a missing client surfaces as an exception from the command
            // and not as the failure alert; CanExecute requires a logged-in client.
            var client = ServerClient.MessengerClient;
            // Starts as Failed, so an exception, or a reply without an entry for this
            // notification, ends in the generic failure text.
            var result = NotificationSetInProgressResult.Failed;
            try
            {
                var results = await Task.Run(() => client.SetInProgress(new List<SetNotificationInProgressModel>
                {
                    new SetNotificationInProgressModel { NotificationId = NotificationId, ReceiverNotificationId = ReceiverNotificationId }
                }));
                // Only the entry for this NotificationId counts. A null reply or result list
                // throws inside the try and leaves Failed.
                result = results.Results.FirstOrDefault(x => x.NotificationId == NotificationId)?.Result ?? result;
            }
            catch (Exception)
            {
            }

            if (result == NotificationSetInProgressResult.Success)
            {
                // The time comes from this device's clock, not from the server.
                InProgress = true;
                InProgressTime = DateTime.UtcNow;
                return;
            }

            // AlreadyInProgress and ReceiverHasNoPermission get their own texts; Failed and any
            // other value get messageSetInProgressFailed.
            await ShowFailure(result == NotificationSetInProgressResult.AlreadyInProgress ? Resource.messageSetInProgressAlreadyInProgress
                : result == NotificationSetInProgressResult.ReceiverHasNoPermission ? Resource.messageSetInProgressReceiverHasNoPermission
                : Resource.messageSetInProgressFailed);
        }

        private async Task SetAcknowledge()
        {
            var client = ServerClient.MessengerClient;
            var result = EventSetAcknowledgedResult.Failed;
            try
            {
                var results = await Task.Run(() => client.SetAckowledge(new List<AcknowledgeEventModel>
                {
                    new AcknowledgeEventModel { OccurredEventId = OccurredEventId, ReceiverNotificationId = ReceiverNotificationId }
                }));
                // Matched by ReceiverNotificationId here, whereas SetInProgress matches
                // NotificationId.
                result = results.Results.FirstOrDefault(x => x.ReceiverNotificationId == ReceiverNotificationId)?.Result ?? result;
            }
            catch (Exception)
            {
            }

            switch (result)
            {
                case EventSetAcknowledgedResult.Success:
                    HasAcknowledged = true;
                    HasAcknowledgedTime = DateTime.UtcNow;
                    break;
                case EventSetAcknowledgedResult.AlreadyAcknowledged:
                    await ShowFailure(Resource.messageSetAcknowledgedAlreadyAcknowledged);
                    break;
                case EventSetAcknowledgedResult.NotToAcknowledge:
                    await ShowFailure(Resource.messageSetAcknowledgedNotToAcknowledge);
                    break;
                case EventSetAcknowledgedResult.ReceiverHasNoPermission:
                    await ShowFailure(Resource.messageSetAcknowledgedReceiverHasNoPermission);
                    break;
                case EventSetAcknowledgedResult.AgentNotConnected:
                    await ShowFailure(Resource.messageSetAcknowledgedAgentNotConnected);
                    break;
                case EventSetAcknowledgedResult.NoResponse:
                    await ShowFailure(Resource.messageSetAcknowledgedNoResponse);
                    break;
                // Failed, and any value not listed above, gets the generic text.
                default:
                    await ShowFailure(Resource.messageSetAcknowledgedFailed);
                    break;
            }
        }

        private async Task Delete()
        {
            var client = ServerClient.MessengerClient;
            var deleted = false;
            try
            {
                var results = await Task.Run(() => client.DeleteNotification(NotificationId));
                // Counts as deleted only if some entry has this NotificationId and a true Result;
                // an empty list or an exception leaves false.
                deleted = results.Results.Any(x => x.NotificationId == NotificationId && x.Result);
            }
            catch (Exception)
            {
            }

            if (deleted)
            {
                // Only the page's view model is asked to drop this entity; this method does not
                // touch the local store.
                Core.Instance.GetViewModel<NotificationsPageViewModel>().DeleteNotification(this);
            }
            else
            {
                // Unlike the other two actions, a failed delete is reported through
                // MessengerHelper.ShowMessage and not through ShowFailure's alert.
                MessengerHelper.ShowMessage(Resource.MessageDeleteNotificationFailed, false);
            }
        }

        private Task ShowFailure(string message)
        {
            // The DisplayAlert task completes when the user dismisses the alert, so awaiting
            // callers wait for that. It needs Core's Application to have a MainPage.
            return Core.Instance.Application.MainPage.DisplayAlert(Resource.titleCommandFailed, message, Resource.dialogOk);
        }
    }
}
