/*
 * Keeps one process-wide object that caches pages and view models by type, owns the notification
 * database built from the platform client-info connection, and holds the primary and backup server
 * clients. The three client-selection properties return the stored client unless multi-server mode
 * is on, in which case they may swap to the other client based on its reported redundancy role or
 * state. Server addresses come from preferences. Trailing spaces left there would make the address
 * comparison in ReconnectOnChangedServerSettings fail and force a reconnect, which
 * CleanUpServerAddresses prevents.
 */
using Norrozo.Norvevia.Common;
using Norrozo.Norvevia.Messenger.Data;
using Norrozo.Norvevia.Messenger.Helper;
using Norrozo.Norvevia.Messenger.ViewModel;
using Norrozo.Norvevia.Messenger.Views;
using Norrozo.Common.AspNet.Client;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Norrozo.Norvevia.Messenger
{
    internal class Core
    {
        /// <summary>
        /// Eagerly created, so the constructor runs on first use of Core and the IClientInfo
        /// dependency must be registered by then.
        /// </summary>
        private static readonly Core instance = new Core();
        /// <summary>
        /// Each page type is created once and the same object is reused for the lifetime of Core.
        /// </summary>
        private Dictionary<Type, Page> Views = new Dictionary<Type, Page>();
        private Dictionary<Type, ViewModelBase> ViewModels = new Dictionary<Type, ViewModelBase>();

        private Core()
        {
            // NewInstance requests a fresh IClientInfo rather than a shared one; only its
            // Connection is kept.
            var clientInfo = DependencyService.Get<IClientInfo>(DependencyFetchTarget.NewInstance);
            NotificationModelDatabase = new NotificationDataDatabase(clientInfo.Connection);
        }

        public static Core Instance
        {
            get { return instance; }
        }

        public Xamarin.Forms.Application Application { get; set; }

        public Client PrimaryClient { get; set; }

        /// <summary>
        /// In multi-server mode, if the server PrimaryClient reached reports the Backup role,
        /// BackupClient is returned instead; a null ServerInformation compares unequal, so
        /// PrimaryClient is kept.
        /// </summary>
        public Client PrimaryServerConnectedClient
        {
            get
            {
                var serverClient = PrimaryClient;
                if (MessengerHelper.IsMultiServerMode)
                {
                    if (PrimaryClient.ServerInformation?.ServerRedundancyRole == ServerRedundancyRole.Backup)
                        serverClient = BackupClient;
                }
                return serverClient;
            }
        }

        public Client BackupClient { get; set; }
        /// <summary>
        /// Mirror of PrimaryServerConnectedClient: BackupClient is swapped for PrimaryClient when
        /// its server reports the Primary role.
        /// </summary>
        public Client BackupServerConnectedClient
        {
            get
            {
                var serverClient = BackupClient;
                if (MessengerHelper.IsMultiServerMode)
                {
                    if (BackupClient.ServerInformation?.ServerRedundancyRole == ServerRedundancyRole.Primary)
                        serverClient = PrimaryClient;
                }
                return serverClient;
            }
        }

        /// <summary>
        /// Unlike the two properties above, this checks BackupClient's redundancy state. It wins
        /// only when Active in multi-server mode; a null BackupClient falls through to
        /// PrimaryClient.
        /// </summary>
        public Client ActiveClient
        {
            get
            {
                var client = PrimaryClient;
                if (MessengerHelper.IsMultiServerMode)
                {
                    if (BackupClient?.ServerRedundancyState == ServerRedundancyState.Active)
                        client = BackupClient;
                }
                return client;
            }
        }

        public Page GetPage<T>()
        {
            return GetPage(typeof(T));
        }

        /// <summary>
        /// A null type returns null. A failed construction or a type that is not a Page shows an
        /// error message and returns null instead of throwing.
        /// </summary>
        public Page GetPage(Type type)
        {
            try
            {
                if (type == null) return null;

                if (!Views.ContainsKey(type))
                {
                    // Activator needs a public parameterless constructor; a non-Page result fails
                    // the pattern and throws into the catch below.
                    if (!(Activator.CreateInstance(type) is Page page))
                        throw new Exception(string.Format("Failed to create a new user control of type '{0}'", type));
                    Views.Add(type, page);
                }
                return Views[type];
            }
            catch (Exception e)
            {
                MessengerHelper.ShowMessage("Error: " + e.Message, false);
                return null;
            }
        }

        /// <summary>
        /// Unlike GetPage there is no catch here, so construction errors reach the caller; the
        /// as-cast succeeds because the entry under typeof(T) was created as T.
        /// </summary>
        public T GetViewModel<T>() where T : ViewModelBase
        {
            if (ViewModels.ContainsKey(typeof(T)) == false)
            {
                var instanceOfViewModel = Activator.CreateInstance<T>();
                ViewModels.Add(typeof(T), instanceOfViewModel);
            }
            return ViewModels[typeof(T)] as T;
        }

        public NotificationDataDatabase NotificationModelDatabase { get; private set; }

        public INavigation Navigation { get; set; }

        public MasterDetailPageView MasterDetailPageView { get; set; }


        public bool AppIsOnSleep { get; set; }

        public void CleanUpServerAddresses()
        {
            // TrimEnd(' ') strips only spaces, not tabs or slashes.
            PreferencesHelper.PrimaryServerAddress = PreferencesHelper.PrimaryServerAddress.TrimEnd(' ');
            PreferencesHelper.BackupServerAddress = PreferencesHelper.BackupServerAddress.TrimEnd(' ');
        }

        public void ReconnectOnChangedServerSettings()
        {
            // Trailing slashes are removed from the client's base address before comparing, so
            // "host/" and a stored "host" count as unchanged. Only the primary check also
            // reconnects whenever SetupCode exceeds 100000.
            if (PrimaryClient.MessengerClient == null
                || PrimaryClient.MessengerClient.BaseAddress.TrimEnd('/') != PreferencesHelper.PrimaryServerAddress || PreferencesHelper.SetupCode > 100000)
            {
                // The login flag is read before Disconnect and passed to it.
                var isLoggedIn = PrimaryClient.IsLoggedIn;
                PrimaryClient.Disconnect(isLoggedIn);
                PrimaryClient.ConnectAsync();
            }

            if (BackupClient.MessengerClient == null
                || BackupClient.MessengerClient.BaseAddress.TrimEnd('/') != PreferencesHelper.BackupServerAddress)
            {
                var isLoggedIn = BackupClient.IsLoggedIn;
                BackupClient.Disconnect(isLoggedIn);
                BackupClient.ConnectAsync();
            }

        }
    }

}
