/*
 * Contract for vehicle data: listing vehicles, getting the current one and a Kms plot image that
 * can be force-refreshed, and uploading a new Kms value.
 */
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Peldaria.ViewModels;

namespace Peldaria.Interfaces
{
    public interface IVehicle : IInitializeAsync
    {
        Task<ObservableCollection<Vehicle>> GetVehiclesAsync();
        Task<ImageTemp> GetKmsPlotAsync(bool forceRefresh = false);
        Task<Vehicle> GetCurrentVehicleAsync();
        bool IsBlank();
        Task<string> UploadKms(int newKmValue);
    }
}
