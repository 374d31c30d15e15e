/*
 * Persists UserModel rows in SQLite, creating the table on construction and offering lookup by
 * session Guid or by JWT string, insert-or-update by ID, and per-row or whole-table deletion.
 */
using SQLite;
using Peldaria.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace Peldaria.Data
{
    public class UserDatabase
    {
        readonly SQLiteAsyncConnection _dbUser;

        public UserDatabase(string dbPath)

        {
            _dbUser = new SQLiteAsyncConnection(dbPath);
            _dbUser.CreateTableAsync<UserModel>().Wait();
        }

        public Task<List<UserModel>> GetUsersAsync()
        {
            return _dbUser.Table<UserModel>().ToListAsync();
        }

        public Task<UserModel> GetUserAsync(Guid token)
        {
            // Returns the first user whose Token equals the Guid, or null when none matches.
            return _dbUser.Table<UserModel>().Where(i => i.Token == token).FirstOrDefaultAsync();
        }

        public Task<int> SaveUserAsync(UserModel displayAuth)
        {
            if (displayAuth.ID != 0)
            {
                return _dbUser.UpdateAsync(displayAuth);
            }
            else
            {
                return _dbUser.InsertAsync(displayAuth);
            }
        }

        public Task<int> DeleteUserAsync(UserModel displayAuth)
        {
            return _dbUser.DeleteAsync(displayAuth);
        }

        public Task<int> DeleteUsersAsync()
        {
            // Removes every UserModel row regardless of key.
            return _dbUser.DeleteAllAsync<UserModel>();
        }

        public Task<UserModel> GetUserAsyncJWT(string jwt)
        {
            // Exact string match on the stored JWT; null if no user holds it.
            return _dbUser.Table<UserModel>().Where(i => i.JWToken == jwt).FirstOrDefaultAsync();
        }
    }
}
