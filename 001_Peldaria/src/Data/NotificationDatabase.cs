/*
 * Local SQLite store for Notification records, with list and by-ID reads, save and delete; the
 * table is created before the constructor returns.
 */
using SQLite;
using Peldaria.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peldaria.Data
{
    public class NotificationDatabase
    {
        readonly SQLiteAsyncConnection databaseNotifications;

        public NotificationDatabase(string dbPath)

        {
            databaseNotifications = new SQLiteAsyncConnection(dbPath);
            databaseNotifications.CreateTableAsync<Notification>().Wait();
        }

        public Task<List<Notification>> GetNotifsAsync()
        {
            return databaseNotifications.Table<Notification>().ToListAsync();
        }

        public Task<Notification> GetNotifsAsync(int id)
        {
            // FirstOrDefaultAsync yields null when no notification has that ID.
            return databaseNotifications.Table<Notification>().Where(i => i.ID == id).FirstOrDefaultAsync();
        }

        public Task<int> SaveNotifAsync(Notification notif)
        {
            // A zero ID is taken as unsaved and inserted; a non-zero ID updates that row.
            if (notif.ID != 0)
            {
                return databaseNotifications.UpdateAsync(notif);
            }
            else
            {
                return databaseNotifications.InsertAsync(notif);
            }
        }

        public Task<int> DeleteGetNotifsAsync(Notification notif)
        {
            // Deletes by the object's primary key, not by its other fields.
            return databaseNotifications.DeleteAsync(notif);
        }
    }
}
