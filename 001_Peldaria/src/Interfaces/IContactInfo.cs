/*
 * Contract that asynchronously supplies the list of contact information entries.
 */
using Peldaria.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peldaria.Interfaces
{
    public interface IContactInfo : IInitializeAsync
    {
        Task<IList<ContactInformations>> GetContactInformationsAsync();
    }
}
