using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace Norrozo.Norvevia.Messenger.Data
{
    /// <summary>
    /// The local store of notifications. Every call hands back the connection's own task, which
    /// never resumes on the caller's context, so a caller may block on it.
    /// </summary>
    public class NotificationDataDatabase
    {
        private readonly SQLiteAsyncConnection connection;

        public NotificationDataDatabase(SQLiteAsyncConnection connection)
        {
            this.connection = connection;
            connection.CreateTableAsync<NotificationData>().Wait();
        }

        public Task<List<NotificationData>> GetAll() => connection.Table<NotificationData>().ToListAsync();

        public Task<int> InsertAsync(NotificationData notificationData) => connection.InsertAsync(notificationData);

        public Task<int> UpdateAsync(NotificationData notificationData) => connection.UpdateAsync(notificationData);

        public Task<int> DeleteAsync(Guid notificationId) => connection.DeleteAsync<NotificationData>(notificationId);

        public Task<int> DeleteAllAsync() => connection.DeleteAllAsync<NotificationData>();

        public Task CloseAsync() => connection.CloseAsync();
    }
}
