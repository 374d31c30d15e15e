/*
 * Contract reporting whether the server is reachable, after async initialisation.
 */
using System.Threading.Tasks;
using Peldaria.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Peldaria.Services;

namespace Peldaria.Interfaces
{
    public interface IConnectionStatus : IInitializeAsync
    {
        Task<bool> IsServerOnlineAsync();
    }
}
