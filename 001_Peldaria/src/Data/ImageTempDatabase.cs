/*
 * Holds temporary image records in SQLite, creating the ImageTempModel table at construction and
 * exposing read, save and delete calls that return the library's tasks unawaited for the caller to
 * await.
 */
using SQLite;
using Peldaria.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peldaria.Data
{
    public class ImageTempDatabase
    {
        readonly SQLiteAsyncConnection databaseDisplayVehicle;

        public ImageTempDatabase(string dbPath)
        {
            databaseDisplayVehicle = new SQLiteAsyncConnection(dbPath);
            databaseDisplayVehicle.CreateTableAsync<ImageTempModel>().Wait();
        }

        public Task<List<ImageTempModel>> GetImageTempAsync()
        {
            return databaseDisplayVehicle.Table<ImageTempModel>().ToListAsync();
        }

        public Task<ImageTempModel> GetImageTempAsync(int id)
        {
            // Yields null when no image has this ID.
            return databaseDisplayVehicle.Table<ImageTempModel>().Where(i => i.ID == id).FirstOrDefaultAsync();
        }

        public Task<int> SaveImageTempAsync(ImageTempModel imageTemp)
        {
            // ID zero inserts a new row; any other ID updates the existing one.
            if (imageTemp.ID != 0)
            {
                return databaseDisplayVehicle.UpdateAsync(imageTemp);
            }
            else
            {
                return databaseDisplayVehicle.InsertAsync(imageTemp);
            }
        }

        public Task<int> DeleteImageTempAsync(ImageTempModel imageTemp)
        {
            // Matches by Name, not ID: every row sharing the given image's name is removed, and
            // the count of removed rows is returned.
            return databaseDisplayVehicle.Table<ImageTempModel>().DeleteAsync(img => img.Name == imageTemp.Name);
        }
    }
}
