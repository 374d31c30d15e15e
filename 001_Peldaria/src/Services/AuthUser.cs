/*
 * Keeps the current driver in memory, loaded at start from App.UserDatabase by the JWT that
 * IAuthToken holds, or set directly after sign-in. A driver counts as connected only when the
 * server answers, the JWT is valid and a driver is loaded. The password calls go through
 * AuthToken.SendAuthRequestAsync, which shows its own alert on failure, and turn its answer into a
 * bool.
 */
using Peldaria.Interfaces;
using Peldaria.Models;
using Peldaria.ViewModels;
using System.Threading.Tasks;

namespace Peldaria.Services
{
    /// <summary>
    /// The signed-in driver, found in App.UserDatabase by the current JWT, and the password
    /// requests made on the driver's behalf.
    /// </summary>
    public class AuthUser : IAuthUser, IInitializeAsync
    {
        private readonly IConnectionStatus _connectionStatus;
        private readonly IAuthToken _authToken;
        private User _currentUser;

        public AuthUser(IConnectionStatus connectionStatus, IAuthToken authToken)
        {
            _connectionStatus = connectionStatus;
            _authToken = authToken;
        }

        public async Task InitializeAsync()
        {
            JWToken userToken = await _authToken.GetJWTokenAsync();
            UserModel user = userToken == null ? null : await App.UserDatabase.GetUserAsyncJWT(userToken.TokenComplet);
            _currentUser = user == null ? null : new User(user);
        }

        /// <summary>
        /// No database read: the value is whatever InitializeAsync or SetCurrentUser left.
        /// </summary>
        public Task<User> CurrentUserAsync()
        {
            return Task.FromResult(_currentUser);
        }

        public void SetCurrentUser(User user)
        {
            _currentUser = user;
        }

        public async Task DeleteAllUsersAsync()
        {
            await App.UserDatabase.DeleteUsersAsync();
            _currentUser = null;
        }

        public async Task<bool> IsUserConnectedAsync()
        {
            // An offline server gives false even with a valid JWT and a loaded driver.
            if (!await _connectionStatus.IsServerOnlineAsync())
                return false;

            JWToken userToken = await _authToken.GetJWTokenAsync();
            return userToken != null && userToken.IsValid() && _currentUser != null;
        }

        public async Task<bool> AskForNewPassword(string matricule, string mail)
        {
            var forgotten = new ForgottenPassword() { RegistrationCode = matricule, Login = mail };
            // Any answer on a success status, even empty text, counts as done.
            return await AuthToken.SendAuthRequestAsync("Mot de passe oublié", UrlHelper.AskForNewPassword, forgotten) != null;
        }

        public async Task<bool> CheckIfRenewPassword()
        {
            string resp = await AuthToken.SendAuthRequestAsync("Renouvellement", UrlHelper.CheckIsRenewPassword, null, await _authToken.GetJWTokenAsync());
            // The answer must parse as a boolean: "true" or "True" gives true; a failure, "false"
            // or any other text gives false.
            return bool.TryParse(resp, out bool renew) && renew;
        }

        public async Task<bool> ChangePassword(string confirmPassword, string password, string newPassword)
        {
            // Checked locally; an empty new password or a wrong confirmation sends no request.
            if (string.IsNullOrEmpty(newPassword) || newPassword != confirmPassword)
                return false;

            var input = new NewPasswordInput() { OldPassword = password, NewPassword = newPassword };
            return await AuthToken.SendAuthRequestAsync("Changement de mot de passe", UrlHelper.ChangePassword, input, await _authToken.GetJWTokenAsync()) != null;
        }
    }
}
