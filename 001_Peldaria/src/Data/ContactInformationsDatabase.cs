/*
 * Stores ContactInformationModel rows in SQLite, grouped by a Token string that both the filtered
 * read and the bulk delete key on; the table is created before the constructor returns.
 */
using Peldaria.Models;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peldaria.Data

{
    public class ContactInformationsDatabase
    {
        readonly SQLiteAsyncConnection dbContacts;

        public ContactInformationsDatabase(string dbPath)

        {
            dbContacts = new SQLiteAsyncConnection(dbPath);
            dbContacts.CreateTableAsync<ContactInformationModel>().Wait();
        }

        public Task<List<ContactInformationModel>> GetUserContactsAsync()
        {
            return dbContacts.Table<ContactInformationModel>().ToListAsync();
        }

        public Task<List<ContactInformationModel>> GetUserContactsAsync(string token)
        {
            // Returns every contact for the token, or an empty list if none match.
            return dbContacts.Table<ContactInformationModel>().Where(i => i.Token == token).ToListAsync();
        }

        public Task<int> SaveUserContactAsync(ContactInformationModel contactInfo)
        {
            // A zero ID is inserted as a new row; a non-zero ID updates the row with that key.
            if (contactInfo.ID != 0)
            {
                return dbContacts.UpdateAsync(contactInfo);
            }
            else
            {
                return dbContacts.InsertAsync(contactInfo);
            }
        }

        public Task<int> DeleteUserContactsAsync(string token)
        {
            // Removes every contact carrying this token and returns how many rows were deleted.
            return dbContacts.Table<ContactInformationModel>().DeleteAsync(ci => ci.Token == token);
        }

    }
}
