/*
 * Stores two kinds of login tokens in one SQLite file: TokenModel rows, which carry an expiry
 * time, and JWTokenModel rows, which carry a creation time. Both tables are created synchronously
 * in the constructor before any query can run. Expired TokenModel rows are purged by comparing
 * against local time, and JWT freshness is judged by creation date within a one-month window.
 */
using SQLite;
using Peldaria.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace Peldaria.Data
{
    public class TokenDatabase
    {
        readonly SQLiteAsyncConnection database;

        public TokenDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            database.CreateTableAsync<TokenModel>().Wait();
            database.CreateTableAsync<JWTokenModel>().Wait();
        }

        public Task<List<TokenModel>> GetTokenAsync()
        {
            return database.Table<TokenModel>().ToListAsync();
        }

        public Task<TokenModel> GetTokenAsync(int id)
        {
            return database.Table<TokenModel>().Where(i => i.ID == id).FirstOrDefaultAsync();
        }

        public Task<TokenModel> GetLatestTokenAsync()
        {
            // Highest expiry first, so the token valid longest wins; null when the table is empty.
            return database.Table<TokenModel>().OrderByDescending(t => t.EndOfValidationToken).FirstOrDefaultAsync();
        }

        public Task<int> SaveTokenAsync(TokenModel token)
        {
            if (token.ID != 0)
            {
                return database.UpdateAsync(token);
            }
            else
            {
                return database.InsertAsync(token);
            }
        }

        public Task<int> DeleteTokenAsync(TokenModel token)
        {
            return database.DeleteAsync(token);
        }

        public Task<int> DeleteOutdatedTokensAsync()
        {
            // Captured once so every row is compared to the same instant; rows whose expiry is
            // strictly earlier are deleted and their count returned.
            DateTime now = DateTime.Now;
            return database.Table<TokenModel>().DeleteAsync(token => token.EndOfValidationToken < now);
        }

        public async Task<int> SaveJWTokenAsync(JWTokenModel jTM)
        {
            // Updates only when a positive ID already has a row; any other case inserts. Both
            // paths reset DateCreation to now, so saving restarts the token's one-month window.
            if (jTM.ID > 0 && await GetJWTokenAsync(jTM.ID) != null)
            {
                jTM.DateCreation = DateTime.Now;
                return await database.UpdateAsync(jTM);
            }
            else
            {
                jTM.DateCreation = DateTime.Now;
                return await database.InsertAsync(jTM);
            }
        }

        public Task<JWTokenModel> GetJWTokenAsync(int id)
        {
            return database.Table<JWTokenModel>().Where(i => i.ID == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Gets the most recent JWT token created less than a month ago.
        /// </summary>
        public Task<JWTokenModel> GetLatestJWTokenAsync()
        {
            DateTime dateLimite = DateTime.Now.AddMonths(-1);
            return database.Table<JWTokenModel>().Where(t => t.DateCreation > dateLimite).OrderByDescending(t => t.DateCreation).FirstOrDefaultAsync();
        }

        public Task<int> DeleteJWTokenAsync(JWTokenModel jwtoken)
        {
            return database.DeleteAsync(jwtoken);
        }

        public Task<int> DeleteAllJWTokensAsync()
        {
            // ID >= 0 matches every row with a non-negative key, emptying the table in practice.
            return database.Table<JWTokenModel>().DeleteAsync(t => t.ID >= 0);
        }

    }

}
