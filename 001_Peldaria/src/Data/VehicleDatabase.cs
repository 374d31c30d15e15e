/*
 * Keeps VehicleModel rows in SQLite: the table is created synchronously at construction, vehicles
 * are read all at once or by their Guid token, saved by insert or update depending on ID, and
 * deleted by primary key.
 */
using SQLite;
using Peldaria.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace Peldaria.Data
{
    public class VehicleDatabase
    {
        readonly SQLiteAsyncConnection _dbVehicle;

        public VehicleDatabase(string dbPath)
        {
            _dbVehicle = new SQLiteAsyncConnection(dbPath);
            _dbVehicle.CreateTableAsync<VehicleModel>().Wait();
        }

        public Task<List<VehicleModel>> GetVehicleAsync()
        {
            return _dbVehicle.Table<VehicleModel>().ToListAsync();
        }

        public Task<VehicleModel> GetVehicleAsync(Guid token)
        {

            return _dbVehicle.Table<VehicleModel>().Where(i => i.Token == token).FirstOrDefaultAsync();
        }

        public Task<int> SaveVehicleAsync(VehicleModel displayVehicle)
        {
            // Zero means never stored, so the vehicle is inserted; otherwise the row with that ID
            // is updated.
            if (displayVehicle.ID != 0)
            {
                return _dbVehicle.UpdateAsync(displayVehicle);
            }
            else
            {
                return _dbVehicle.InsertAsync(displayVehicle);
            }
        }

        public Task<int> DeleteVehicleAsync(VehicleModel displayVehicle)
        {
            return _dbVehicle.DeleteAsync(displayVehicle);
        }

    }

}
