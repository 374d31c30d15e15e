using System;
using System.Threading.Tasks;
using Peldaria.ViewModels;
using SQLite;

namespace Peldaria.Interfaces
{
    /// <summary>
    /// Session and JWT token handling; InitializeAsync comes from IInitializeAsync and is called
    /// before use.
    /// </summary>
    public interface IAuthToken : IInitializeAsync
    {
        /// <summary>
        /// Methode pour recuperer le token de connexion.
        /// </summary>
        /// <returns>Object Token de connexion</returns>
        Task<Token> GetTokenAsync();

        /// <summary>
        /// Méthode pour récupérer le token de connexion depuis la BDD locale
        /// </summary>
        /// <returns> Object Token de connexion </returns>
        Task<Token> GetTokenFromDBAsync();
        /// <summary>
        /// Password defaults to empty, so callers may pass the mail alone.
        /// </summary>
        Task<User> ConnectByMailAndPasswordAsync(string mail, string password = "");

        /// <summary>
        /// Invalidates the token.
        /// </summary>
        /// <returns>The token invalidation.</returns>
        Task InvalidateToken();

        /// <summary>
        /// Removes tokens whose end of validity has passed.
        /// </summary>
        Task RemoveOutdatedTokensAsync();

        Task<JWToken> GetJWTokenAsync();

        Task InvalidateJWToken();

        /// <summary>
        /// Clears every stored JWT, not only expired ones.
        /// </summary>
        Task RemoveAllJWTokensAsync();
    }
}
