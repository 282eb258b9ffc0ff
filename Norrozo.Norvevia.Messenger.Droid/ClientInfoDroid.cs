/*
 * Registers the Android IClientInfo with the Xamarin.Forms DependencyService, reporting the
 * Android client type and a SQLite database in the app's personal folder.
 */
using System;

[assembly: Xamarin.Forms.Dependency(typeof(Norrozo.Norvevia.Messenger.Droid.ClientInfoDroid))]

namespace Norrozo.Norvevia.Messenger.Droid
{
    class ClientInfoDroid : IClientInfo
    {
        public Norrozo.Norvevia.Common.MessengerClientType ClientType => Norrozo.Norvevia.Common.MessengerClientType.Android;

        /// <summary>
        /// Each read of this property creates a new async connection to the same file.
        /// </summary>
        public SQLite.SQLiteAsyncConnection Connection => new SQLite.SQLiteAsyncConnection(
                            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "database.db3"));

        public string Version => "TODO";

        public void OpenSettings()
        { 
        }
    }
}
