/*
 * Keeps the notification list shown on the notifications page in step with two server clients, the
 * local notification database and incoming push messages. Notifications come from the saved
 * database at construction, from each client's NotificationsChanged event and from Firebase
 * messages, and all of them pass through AddOrUpdateNotificationModel, which keeps
 * notificationsList and notificationIdsDictionary in step by NotificationId and starts the
 * matching database writes. After each change ApplySortingAndFilter copies the list, newest first,
 * into the bound Notifications collection on the UI thread, and RefreshCanExecute updates the
 * delete-all command. Connection events set the warning and error flags and message. Choosing a
 * notification, or tapping a local notification, hands it to the detail page's view model and
 * pushes that page if it is not already on the stack.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Norrozo.Norvevia.Common.Data.WebApiModel.Messenger;
using System.Threading.Tasks;
using Norrozo.Norvevia.Common;
using Norrozo.Norvevia.Common.Helper;
using Norrozo.Norvevia.Messenger.Common.Command;
using Norrozo.Norvevia.Messenger.Helper;
using Norrozo.Norvevia.Messenger.Resources;
using Xamarin.Forms;
using Norrozo.Norvevia.Messenger.Views;
using Newtonsoft.Json;
using Plugin.LocalNotification;
using Norrozo.Norvevia.Messenger.EnitityModel;

namespace Norrozo.Norvevia.Messenger.ViewModel
{
    /// <summary>
    /// Property changes are raised through SetNotifyingProperty and NotifyPropertyChanged, which
    /// the class calls without defining them itself.
    /// </summary>
    public class NotificationsPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Set when a Firebase message arrives while Core.Instance.AppIsOnSleep is true;
        /// ViewOnAppearing clears it and rebuilds the bound collection once.
        /// </summary>
        private bool refreshNotificationsOnResume;

        private bool showConnectionWarning;
        private bool showConnectionError;
        private string connectionFailureMessage;

        /// <summary>
        /// Bound to the view; its contents are fully replaced by each ApplySortingAndFilter call,
        /// so an item added here directly would be lost at the next rebuild.
        /// </summary>
        public ObservableCollection<NotificationEntityModel> Notifications { get; set; } = new ObservableCollection<NotificationEntityModel>();

        public NotificationsPageViewModel()
        {
            // The command's enabled state is only re-read when RefreshCanExecute is called.
            DeleteAllCommand = new AsyncCommand(DeleteAll, CanDeleteAll);
            
            // A "FirebaseMessageReceived" message carries the push payload as a string dictionary,
            // handled by OnFirebaseMessageCallback.
            MessagingCenter.Subscribe<object, IDictionary<string, string>>(this, "FirebaseMessageReceived", OnFirebaseMessageCallback);
            MessagingCenter.Subscribe<object>(this, "OpenSettingsIos", OnOpenSettingsIos);
            // Tapping a local notification shown by OnFirebaseMessageCallback returns its
            // ReturningData JSON to LoadPageFromNotification.
            NotificationCenter.Current.NotificationTapped += LoadPageFromNotification;

            // Both clients share the same handlers; the role passed on later tells
            // UpdateNotifications which server a list came from.
            Core.Instance.PrimaryClient.ConnectedStateChanged += PrimaryClientOnConnectedStateChanged;
            Core.Instance.PrimaryClient.NotificationsChanged += PrimaryClient_NotificationsChanged;
            Core.Instance.BackupClient.ConnectedStateChanged += BackupClientOnConnectedStateChanged;
            Core.Instance.BackupClient.NotificationsChanged += BackupClient_NotificationsChanged;

            // Blocks on the database task to load saved notifications. Passing
            // ServerRedundancyRole.Undefined makes UpdateNotifications only add entries and never
            // remove any.
            var allSavedNotifications = Core.Instance.NotificationModelDatabase.GetAll().Result;
            var notifications = new List<NotificationModel>();
            foreach (var savedNotification in allSavedNotifications)
            {
                notifications.Add(savedNotification.ConvertToNotificationModel());
            }
            UpdateNotifications(notifications, ServerRedundancyRole.Undefined);

            // The backing fields are written directly, so no change notification is raised for
            // these starting values.
            showConnectionWarning = false;
            showConnectionError = false;
        }

        /// <summary>
        /// Index over notificationsList by NotificationId; every add and remove changes both
        /// collections together so they hold the same entries.
        /// </summary>
        private readonly Dictionary<Guid, NotificationEntityModel> notificationIdsDictionary = new Dictionary<Guid, NotificationEntityModel>();
        /// <summary>
        /// Guards notificationsList and notificationIdsDictionary. C# lock is reentrant on the same
        /// thread, so the nested calls (UpdateNotifications into AddOrUpdateNotificationModel into
        /// AddNotificationModel) take it again without blocking.
        /// </summary>
        private readonly object NotificationsLock = new object();
        /// <summary>
        /// Unsorted master list; Notifications is only a sorted copy of it.
        /// </summary>
        private readonly List<NotificationEntityModel> notificationsList = new List<NotificationEntityModel>();

        public bool ShowAcknowledged { get; private set; }
        public bool ShowGone { get; private set; }
        public bool ShowInProgress { get; private set; }
        public NotificationsOrder NotificationsOrder { get; private set; }
        public bool ShowConnectionWarning
        {
            get => showConnectionWarning;
            set { SetNotifyingProperty(ref showConnectionWarning, value); }
        }
        public bool ShowConnectionError
        {
            get => showConnectionError;
            set { SetNotifyingProperty(ref showConnectionError, value); }
        }
        public string ConnectionFailureMessage
        {
            get => connectionFailureMessage;
            set { SetNotifyingProperty(ref connectionFailureMessage, value); }
        }

        /// <summary>
        /// Removes one entry from both in-memory collections and rebuilds the view; no database
        /// call is made on this path.
        /// </summary>
        internal void DeleteNotification(NotificationEntityModel eventObjectModel)
        {
            lock (NotificationsLock)
            {
                if (notificationIdsDictionary.ContainsKey(eventObjectModel.NotificationId))
                {
                    notificationIdsDictionary.Remove(eventObjectModel.NotificationId);
                }
                notificationsList.Remove(eventObjectModel);
                ApplySortingAndFilter();
            }

            RefreshCanExecute();
        }

        private NotificationEntityModel selectedNotification;

        /// <summary>
        /// A null value keeps the previous selection but still raises the change. Each non-null
        /// value, even the same item again, opens the detail page.
        /// </summary>
        public NotificationEntityModel SelectedNotification
        {
            get => selectedNotification;
            set
            {
                if (value != null)
                {
                    selectedNotification = value;
                    OpenDetails(selectedNotification);
                }

                NotifyPropertyChanged(() => SelectedNotification);
            }
        }

        /// <summary>
        /// Connection state depends on both clients together, so either client's change
        /// re-evaluates the whole state.
        /// </summary>
        private void PrimaryClientOnConnectedStateChanged(object sender, Client.ConnectionState connectionState)
        {
            HandleConnectionState();
            RefreshCanExecute();
        }

        private void BackupClientOnConnectedStateChanged(object sender, Client.ConnectionState connectionState)
        {
            HandleConnectionState();
            RefreshCanExecute();
        }

        /// <summary>
        /// In multi-server mode a client counts as failed only when it is not logged in and is past
        /// its first login attempt. Checks run in order: both failed gives an error, then a failed
        /// primary, then a failed backup, each giving a warning. Example: primary logged in, backup
        /// logged out after its first attempt, so the first two checks fail and the backup warning
        /// is shown. In single mode only the primary's login matters, and IsFirstLoginAttempt is
        /// not checked.
        /// </summary>
        private void HandleConnectionState()
        {
            if (MessengerHelper.IsMultiServerMode)
            {
               // handle error
               if (!Core.Instance.PrimaryClient.IsLoggedIn &&
                    !Core.Instance.PrimaryClient.IsFirstLoginAttempt &&
                    !Core.Instance.BackupClient.IsLoggedIn &&
                    !Core.Instance.BackupClient.IsFirstLoginAttempt)
                {
                    ShowConnectionWarning = false;
                    ShowConnectionError = true;
                    ConnectionFailureMessage = Resource.ConnectionFailureMultiModePrimaryAndBackup;

                    return;
                }

                // handle warning
                if (!Core.Instance.PrimaryClient.IsLoggedIn &&
                    !Core.Instance.PrimaryClient.IsFirstLoginAttempt)
                {
                    ShowConnectionWarning = true;
                    ShowConnectionError = false;
                    ConnectionFailureMessage = Resource.ConnectionFailureMultiModePrimary;

                    return;
                }
                if (!Core.Instance.BackupClient.IsLoggedIn &&
                    !Core.Instance.BackupClient.IsFirstLoginAttempt)
                {
                    ShowConnectionWarning = true;
                    ShowConnectionError = false;
                    ConnectionFailureMessage = Resource.ConnectionFailureMultiModeBackup;

                    return;
                }

                // no issue - clear all
                ShowConnectionWarning = false;
                ShowConnectionError = false;
                ConnectionFailureMessage = string.Empty;
            }
            else
            {
                if (Core.Instance.PrimaryClient.IsLoggedIn)
                {
                    ShowConnectionWarning = false;
                    ShowConnectionError = false;
                    ConnectionFailureMessage = string.Empty;
                }
                else
                {
                    ShowConnectionWarning = false;
                    ShowConnectionError = true;
                    ConnectionFailureMessage = Resource.ConnectionFailureSingleMode;
                }
            }
        }

        /// <summary>
        /// Merges the incoming list into the stored one. With a known role, stored entries from
        /// that same server whose id is missing from the list are removed from memory and the
        /// database; entries from the other server are kept. Example: primary sends A and B while
        /// the store holds A and C from primary and D from backup, so C is removed and D stays. A
        /// null list returns early without refreshing the command.
        /// </summary>
        private void UpdateNotifications(IList<NotificationModel> notificationModels, ServerRedundancyRole serverRedundancyRole)
        {
            if (notificationModels == null) return;

            lock (NotificationsLock)
            {
                // add any new notification
                foreach (var notificationModel in notificationModels)
                {
                    AddOrUpdateNotificationModel(notificationModel);
                }

                // delete any notifications that are no longer valid
                if (serverRedundancyRole != ServerRedundancyRole.Undefined)
                {
                    // ToList takes a snapshot, so removing from notificationsList inside the loop
                    // does not break the enumeration.
                    foreach (var notificationToBeDeleted in notificationsList
                        .Where(x => x.NorveviaServerSource == serverRedundancyRole)
                        .Where(x => !notificationModels.Any(x2 => x2.NotificationId == x.NotificationId))
                        .ToList())
                    {
                        var deletedEntry = notificationIdsDictionary[notificationToBeDeleted.NotificationId];
                        notificationsList.Remove(deletedEntry);
                        notificationIdsDictionary.Remove(notificationToBeDeleted.NotificationId);
                        Core.Instance.NotificationModelDatabase.DeleteAsync(notificationToBeDeleted.NotificationId);
                    }
                }

                ApplySortingAndFilter();
            }

            RefreshCanExecute();
        }

        /// <summary>
        /// A NotificationId not yet in the dictionary creates an entry; a known one only has its
        /// status fields updated.
        /// </summary>
        private void AddOrUpdateNotificationModel(NotificationModel notificationModel)
        {
            lock (NotificationsLock)
            {
                if (!notificationIdsDictionary.ContainsKey(notificationModel.NotificationId))
                {
                    AddNotificationModel(notificationModel);
                }
                else
                {
                    UpdateNotificationModel(notificationModel);
                }
            }
        }

        /// <summary>
        /// An Undefined source is stored as Primary, so entries from the database or Firebase
        /// without a role count as primary and can later be removed by a primary update. The
        /// database insert is started without waiting and uses the incoming model, not the new
        /// entity.
        /// </summary>
        private void AddNotificationModel(NotificationModel notificationModel)
        {
            lock (NotificationsLock)
            {
                var newEntry = new NotificationEntityModel
                    {
                        NorveviaServerSource = notificationModel.NorveviaServerSource == ServerRedundancyRole.Undefined
                                                       ? ServerRedundancyRole.Primary
                                                       : notificationModel.NorveviaServerSource,
                        EventOccurredTimeUtc = notificationModel.EventOccurredTime,
                        Message = notificationModel.Message,
                        HasAcknowledged = notificationModel.HasAcknowledged,
                        HasAcknowledgedReceiverName = notificationModel.HasAcknowledgedReceiverName,
                        HasAcknowledgedTime = notificationModel.HasAcknowledgedTime,
                        HasGone = notificationModel.HasGone,
                        HasGoneTime = notificationModel.HasGoneTime,
                        InProgress = notificationModel.InProgress,
                        InProgressReceiverName = notificationModel.InProgressReceiverName,
                        InProgressTime = notificationModel.InProgressTime,
                        Itemname = notificationModel.Itemname,
                        IsTestMessage = notificationModel.IsTestMessage,
                        NotificationId = notificationModel.NotificationId,
                        OccurredEventId = notificationModel.OccurredEventId,
                        ReceiverNotificationId = notificationModel.ReceiverNotificationId,
                    };
                notificationsList.Add(newEntry);
                notificationIdsDictionary.Add(notificationModel.NotificationId, newEntry);

                Core.Instance.NotificationModelDatabase.InsertAsync(Data.NotificationData.Convert(notificationModel));
            }
            RefreshCanExecute();
        }

        /// <summary>
        /// The database is written only when UpdateMessengerNotificationModel reports a change, so
        /// repeated identical updates cost no writes.
        /// </summary>
        private void UpdateNotificationModel(NotificationModel notificationModel)
        {
            lock (NotificationsLock)
            {
                var notificationEntityModel = notificationIdsDictionary[notificationModel.NotificationId];
                if (UpdateMessengerNotificationModel(ref notificationEntityModel, notificationModel))
                {
                    Core.Instance.NotificationModelDatabase.UpdateAsync(Data.NotificationData.Convert(notificationModel));
                }
            }
        }

        /// <summary>
        /// Compares and copies only the eight acknowledged, gone and in-progress fields; the
        /// message, item name, event time and source stored at first insert stay as they were.
        /// Returns true when any of the eight differ.
        /// </summary>
        private bool UpdateMessengerNotificationModel(ref NotificationEntityModel notificationEntityModel, NotificationModel notificationModel)
        {
            lock (NotificationsLock)
            {
                bool changed = notificationEntityModel.HasAcknowledged != notificationModel.HasAcknowledged ||
                               notificationEntityModel.HasAcknowledgedReceiverName != notificationModel.HasAcknowledgedReceiverName ||
                               notificationEntityModel.HasAcknowledgedTime != notificationModel.HasAcknowledgedTime ||
                               notificationEntityModel.HasGone != notificationModel.HasGone ||
                               notificationEntityModel.HasGoneTime != notificationModel.HasGoneTime ||
                               notificationEntityModel.InProgress != notificationModel.InProgress ||
                               notificationEntityModel.InProgressReceiverName != notificationModel.InProgressReceiverName ||
                               notificationEntityModel.InProgressTime != notificationModel.InProgressTime;

                if (changed)
                {
                    notificationEntityModel.HasAcknowledged = notificationModel.HasAcknowledged;
                    notificationEntityModel.HasAcknowledgedReceiverName = notificationModel.HasAcknowledgedReceiverName;
                    notificationEntityModel.HasAcknowledgedTime = notificationModel.HasAcknowledgedTime;
                    notificationEntityModel.HasGone = notificationModel.HasGone;
                    notificationEntityModel.HasGoneTime = notificationModel.HasGoneTime;
                    notificationEntityModel.InProgress = notificationModel.InProgress;
                    notificationEntityModel.InProgressReceiverName = notificationModel.InProgressReceiverName;
                    notificationEntityModel.InProgressTime = notificationModel.InProgressTime;
                }

                return changed;
            }
        }

        /// <summary>
        /// Passes the default role used when the client has no server information and no
        /// notifications.
        /// </summary>
        private void PrimaryClient_NotificationsChanged(object sender, EventArgs e)
        {
            ClientNotificationsChanged(Core.Instance.PrimaryClient, ServerRedundancyRole.Primary);
        }
        private void BackupClient_NotificationsChanged(object sender, EventArgs e)
        {
            ClientNotificationsChanged(Core.Instance.BackupClient, ServerRedundancyRole.Backup);
        }

        /// <summary>
        /// The role comes from the client's server information first, then from the first
        /// notification's source, then from the default. Example: a backup client with no server
        /// information whose first model is tagged Primary is treated as Primary. A role taken from
        /// a model may be Undefined, and then UpdateNotifications removes nothing.
        /// </summary>
        private void ClientNotificationsChanged(Client client, ServerRedundancyRole defaultServerRedundancyRole)
        {
            var notificationModels = client.NotificationModels;
            
            ServerRedundancyRole serverRedundancyRole;
            if (client.ServerInformation != null)
            {
                serverRedundancyRole = client.ServerInformation.ServerRedundancyRole;
            }
            else if (client.NotificationModels != null && client.NotificationModels.Count > 0)
            {
                serverRedundancyRole = notificationModels[0].NorveviaServerSource;
            }
            else
            {
                serverRedundancyRole = defaultServerRedundancyRole;
            }

            UpdateNotifications(notificationModels, serverRedundancyRole);
        }

        /// <summary>
        /// Rebuilds the bound collection from scratch, newest event first. Clearing it and adding
        /// items one by one raises a change event for each item. The list is read under the lock,
        /// and the bound collection is rebuilt on the UI thread, in the order the lists were read.
        /// </summary>
        private void ApplySortingAndFilter()
        {
            lock (NotificationsLock)
            {
                // The sorted copy is taken under the lock, and the UI callback uses that copy, so
                // later changes to notificationsList do not alter a rebuild already queued.
                var notifications = notificationsList
                        .OrderByDescending(x => x.EventOccurredTimeUtc)
                        .ToList();

                Device.BeginInvokeOnMainThread(() =>
                {
                    Notifications.Clear();
                    foreach (var obj in notifications)
                    {
                        Notifications.Add(obj);
                    }
                });
            }
        }

        /// <summary>
        /// Applies a rebuild that was put off while the app was asleep; otherwise does nothing.
        /// </summary>
        public void ViewOnAppearing()
        {
            if (refreshNotificationsOnResume)
            {
                refreshNotificationsOnResume = false;
                ApplySortingAndFilter();
            }
        }

        /// <summary>
        /// async void with an empty catch, so any failure while setting up or pushing the page is
        /// dropped. The detail view model always gets the new notification, while the page is
        /// pushed only when not already on the stack, so it is never pushed twice.
        /// </summary>
        private async void OpenDetails(NotificationEntityModel selectedNotification)
        {

            try
            {
                Core.Instance.GetViewModel<DetailPageViewModel>().Notification = selectedNotification;
                if (!Core.Instance.Navigation.NavigationStack.Contains(Core.Instance.GetPage<DetailPageView>()))
                {
                    var detailPage = Core.Instance.GetPage(typeof(DetailPageView));
                    await Core.Instance.Navigation.PushAsync(detailPage, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// e.Data is the JSON of the NotificationModel stored as ReturningData in
        /// OnFirebaseMessageCallback. Only ids still held in notificationIdsDictionary open the
        /// detail page; a tap for a notification removed since then does nothing.
        /// </summary>
        private async void LoadPageFromNotification(NotificationTappedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.Data))
            {
                return;
            }

            try
            {
                var notificationModel = JsonConvert.DeserializeObject<NotificationModel>(e.Data);

                if (notificationIdsDictionary.ContainsKey(notificationModel.NotificationId))
                {
                    var notificationEntity = notificationIdsDictionary[notificationModel.NotificationId];

                    Core.Instance.GetViewModel<DetailPageViewModel>().Notification = notificationEntity;
                    if (!Core.Instance.Navigation.NavigationStack.Contains(Core.Instance.GetPage<DetailPageView>()))
                    {
                        var detailPage = Core.Instance.GetPage(typeof(DetailPageView));
                        await Core.Instance.Navigation.PushAsync(detailPage, false);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only the "gzip" key is read: its value is decompressed to a JSON object whose optional
        /// "model" holds the notification data and optional "notification" holds the local
        /// notification's title, body and type. The view is rebuilt, or the rebuild deferred, even
        /// when neither part was present.
        /// </summary>
        private void OnFirebaseMessageCallback(object sender, IDictionary<string, string> messageData)
        {
            NotificationModel notificationModel = null;
            LocalNotificationModel localNotificationModel = null;

            foreach (var message in messageData)
            {
                switch (message.Key)
                {
                    case "gzip":
                        var json = CompressionHelper.GZipDecompress(message.Value);
                        var content = Newtonsoft.Json.Linq.JObject.Parse(json);
                        if (content["model"] != null)
                        {
                            notificationModel = content["model"].ToObject<NotificationModel>();
                        }
                        if (content["notification"] != null)
                        {
                            localNotificationModel = content["notification"].ToObject<LocalNotificationModel>();
                        }
                        break;
                }
            }

            if (notificationModel != null)
            {
                AddOrUpdateNotificationModel(notificationModel);
            }

            // While the app sleeps the rebuild is put off and runs in ViewOnAppearing.
            if (!Core.Instance.AppIsOnSleep)
            {
                ApplySortingAndFilter();
            }
            else
            {
                refreshNotificationsOnResume = true;
            }

            // Only Android shows a local notification here. Each message takes the next counter
            // value as its id, so a new notification does not replace an earlier one; the channel
            // comes from the notification type.
            if (Device.RuntimePlatform == Device.Android && localNotificationModel != null)
            {
                notificationIdCounter++;
                NotificationRequest notification = new NotificationRequest
                {
                    NotificationId = notificationIdCounter,
                    Title = localNotificationModel.Title,
                    Description = localNotificationModel.Body,
                    ReturningData = JsonConvert.SerializeObject(notificationModel),
                    Android = new AndroidOptions
                    {
                        ChannelId = PushNotificationTypeHelper.ToString(localNotificationModel.Type)
                    }
                };
                NotificationCenter.Current.Show(notification);
            }
        }

        /// <summary>
        /// Starts at zero, so the first shown notification gets id 1; it counts per view model
        /// instance.
        /// </summary>
        private int notificationIdCounter = 0;

        /// <summary>
        /// Shows a yes/no alert on the UI thread; a yes opens the device settings through the
        /// platform IClientInfo service.
        /// </summary>
        private void OnOpenSettingsIos(object obj)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await Application.Current.MainPage.DisplayAlert(Resource.MessageOpenSettingsTitle, Resource.MessageOpenSettingsMessage, Resource.Yes, Resource.No);
                if (answer)
                {
                    DependencyService.Get<IClientInfo>().OpenSettings();
                }
            });
        }
        #region DeleteAllCommand
        /// <summary>
        /// Created in the constructor as an AsyncCommand; RefreshCanExecute casts it back to that
        /// type.
        /// </summary>
        public IAsyncCommand DeleteAllCommand { get; protected set; }

        /// <summary>
        /// Deletion runs on a worker thread. The ids are read and the lists changed under
        /// NotificationsLock, and the bound collection is rebuilt on the UI thread.
        /// </summary>
        private async Task DeleteAll()
        {
            // The user must confirm before anything is sent to the server or removed locally.
            var answer = await Core.Instance.Application.MainPage.DisplayAlert("Delete all notifications?", "Please confirm to delete all notifications.", "Delete", "Cancel");
            if (!answer)
            {
                return;
            }

            // Runs the blocking server call off the caller's thread.
            await Task.Run(() =>
            {
                try
                {
                    List<Guid> notificationIds;
                    lock (NotificationsLock)
                    {
                        notificationIds = notificationsList.Select(notification => notification.NotificationId).ToList();
                    }

                    // Called outside the lock so the list is not held during the server round
                    // trip; the result holds one success flag per id.
                    var results = Core.Instance.ActiveClient.MessengerClient.DeleteNotifications(notificationIds);
                    lock (NotificationsLock)
                    {
                        // When the server confirms every id and none came in since they were
                        // sent, everything is cleared locally. Otherwise only the confirmed ids are
                        // removed, the others stay, and an error is shown when any failed.
                        if (results.Results.Count(x => !x.Result) == 0 && notificationsList.All(x => notificationIds.Contains(x.NotificationId)))
                        {
                            notificationsList.Clear();
                            notificationIdsDictionary.Clear();
                            Core.Instance.NotificationModelDatabase.DeleteAllAsync();
                        }
                        else
                        {
                            // Example: A, B and C are sent, the server confirms A and C and fails
                            // B, so A and C are removed locally and in the database, B stays, and
                            // the failure message is shown. Confirmed ids no longer stored locally
                            // are skipped.
                            foreach (var item in results.Results)
                            {
                                if (item.Result)
                                {
                                    if (notificationIdsDictionary.ContainsKey(item.NotificationId))
                                    {
                                        var entry = notificationIdsDictionary[item.NotificationId];
                                        notificationsList.Remove(entry);
                                        notificationIdsDictionary.Remove(item.NotificationId);
                                        Core.Instance.NotificationModelDatabase.DeleteAsync(item.NotificationId);
                                    }
                                }
                            }
                            if (results.Results.Any(x => !x.Result))
                            {
                                MessengerHelper.ShowMessage(Resource.MessageDeleteNotificationsFailed, false);
                            }
                        }
                        ApplySortingAndFilter();
                    }

                    // Re-evaluates the command now that the list may be empty.
                    RefreshCanExecute();
                }
                catch (Exception)
                {
                    // Any exception shows the same failure message as a partial failure; if it
                    // occurs during the server call, nothing local has been changed.
                    MessengerHelper.ShowMessage(Resource.MessageDeleteNotificationsFailed, false);
                }
            });
        }

        /// <summary>
        /// Enabled only when the active client is logged in and at least one notification is
        /// stored.
        /// </summary>
        private bool CanDeleteAll()
        {
            return Core.Instance.ActiveClient.IsLoggedIn && (notificationsList?.Count > 0);
        }

        /// <summary>
        /// Public so callers outside can re-check the command; called after list and connection
        /// changes here.
        /// </summary>
        public void RefreshCanExecute()
        {
            ((AsyncCommand)DeleteAllCommand).ChangeCanExecute();
        }
        #endregion
    }
}
