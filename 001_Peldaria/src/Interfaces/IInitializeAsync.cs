/*
 * Shared base contract letting services perform their setup asynchronously.
 */
using System.Threading.Tasks;

namespace Peldaria.Interfaces
{
    public interface IInitializeAsync
    {
        Task InitializeAsync();
    }
}
