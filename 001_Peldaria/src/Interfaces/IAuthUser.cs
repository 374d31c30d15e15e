/*
 * Contract for the user session service: reading, setting and clearing users, checking connection
 * state and handling password renewal or change, plus inherited async initialisation.
 */
using Peldaria.ViewModels;
using System.Threading.Tasks;

namespace Peldaria.Interfaces
{
    public interface IAuthUser : IInitializeAsync
    {
        Task<User> CurrentUserAsync();
        Task DeleteAllUsersAsync();
        Task<bool> IsUserConnectedAsync();
        Task<bool> AskForNewPassword(string matricule, string mail);
        Task<bool> CheckIfRenewPassword();
        Task<bool> ChangePassword(string confirmPassword, string password, string newPassword);
        void SetCurrentUser(User user);
    }
}
