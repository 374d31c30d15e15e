/*
 * Holds the signed-in driver's session token and JWT in memory, reading them from
 * App.TokenDatabase when memory is empty and writing both there at sign-in. InitializeAsync runs
 * the database's outdated-token cleanup, reloads the latest session token and forces the JWT to be
 * reread. ConnectByMailAndPasswordAsync posts the credentials, parses one answer into both tokens,
 * saves them and the user, and only then caches them. The invalidate and remove methods delete
 * rows and clear the matching field. SendAuthRequestAsync is also what AuthUser uses for its
 * gateway calls.
 */
using Peldaria.Interfaces;
using Peldaria.Models;
using Peldaria.ViewModels;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Peldaria.Services
{
    /// <summary>
    /// Keeps the session token and the JWT of the signed-in driver, in memory and in
    /// App.TokenDatabase.
    /// </summary>
    public class AuthToken : IAuthToken, IInitializeAsync
    {
        /// <summary>
        /// Null means not loaded or invalidated; GetTokenAsync then falls back to the database.
        /// </summary>
        private Token _token;
        private JWToken _jwToken;

        public async Task InitializeAsync()
        {
            // Cleanup runs first, so the load that follows only sees tokens it kept.
            await RemoveOutdatedTokensAsync();
            _token = await GetTokenFromDBAsync();
            // Dropping the cached JWT makes GetJWTokenAsync read the latest one from the database.
            _jwToken = null;
            await GetJWTokenAsync();
        }

        public async Task<Token> GetTokenAsync()
        {
            // Never returns null. A token read from the database is not stored in _token, so while
            // _token is null every call reads the database again.
            return _token ?? await GetTokenFromDBAsync() ?? Token.GetEmptyToken();
        }

        public async Task<Token> GetTokenFromDBAsync()
        {
            TokenModel dbToken = await App.TokenDatabase.GetLatestTokenAsync();
            return dbToken == null ? null : new Token(dbToken);
        }

        public async Task<User> ConnectByMailAndPasswordAsync(string mail, string password = "")
        {
            var login = new LoginModel() { UserName = mail, Password = password };
            string resp = await SendAuthRequestAsync("Connexion", UrlHelper.Login, login);
            // A failed request has already shown its toast and gives null here.
            if (resp == null)
                return null;

            // The same JSON answer is read twice, once per token type, and each type takes its own
            // properties.
            Token token = JsonSerializer.Deserialize<Token>(resp);
            JWToken jwt = JsonSerializer.Deserialize<JWToken>(resp);

            await App.TokenDatabase.SaveTokenAsync(token.GetModel());
            // The stored model is built from JWTValue put into TokenComplet, and the cache below
            // comes from that same model, so memory and database hold the same JWT.
            JWTokenModel jwtModel = new JWToken() { TokenComplet = jwt.JWTValue }.GetModel();
            await App.TokenDatabase.SaveJWTokenAsync(jwtModel);

            // The Guid and JWT are copied onto the user before saving, so AuthUser.InitializeAsync
            // can later find this row by the JWT.
            User user = token.CurrentUser;
            user.Token = token.Guid;
            user.JWToken = jwt.JWTValue;
            await App.UserDatabase.SaveUserAsync(user.GetModel());

            // The fields change only after every save has succeeded; if a save throws, the old
            // tokens stay cached.
            _token = token;
            _jwToken = new JWToken(jwtModel);
            return user;
        }

        public async Task InvalidateToken()
        {
            // With nothing in memory this does nothing, even if the database has rows.
            if (_token == null)
                return;

            // Every row with the cached Guid is deleted, duplicates included.
            foreach (TokenModel t in await App.TokenDatabase.GetTokenAsync())
                if (t.Guid == _token.Guid)
                    await App.TokenDatabase.DeleteTokenAsync(t);
            _token = null;
        }

        public async Task RemoveOutdatedTokensAsync()
        {
            await App.TokenDatabase.DeleteOutdatedTokensAsync();
            // Also forgets a cached token whose EndOfValidationToken is before the local time now.
            if (_token != null && _token.EndOfValidationToken < DateTime.Now)
                _token = null;
        }

        public async Task<JWToken> GetJWTokenAsync()
        {
            // Loaded lazily; if the database has none, null is returned and the read is tried
            // again on the next call.
            if (_jwToken == null)
            {
                JWTokenModel dbJWToken = await App.TokenDatabase.GetLatestJWTokenAsync();
                if (dbJWToken != null)
                    _jwToken = new JWToken(dbJWToken);
            }
            return _jwToken;
        }

        public async Task InvalidateJWToken()
        {
            // With nothing cached, the database is left untouched.
            if (_jwToken != null)
                await App.TokenDatabase.DeleteJWTokenAsync(_jwToken.GetModel());
            _jwToken = null;
        }

        public async Task RemoveAllJWTokensAsync()
        {
            await App.TokenDatabase.DeleteAllJWTokensAsync();
            _jwToken = null;
        }

        /// <summary>
        /// Sends one request to the gateway's auth part, a GET without body, else a POST of the
        /// body as JSON. Returns the answer's text on a success status; any failure is told in a
        /// short alert and gives null.
        /// </summary>
        internal static async Task<string> SendAuthRequestAsync(string name, string url, object body, JWToken userToken = null)
        {
            string strResp = "Erreur " + name;

            // Handler and client come from the platform factory; App.OsFactory must be set before
            // any call.
            using (HttpClientHandler clientHandler = App.OsFactory!.WfOsHttpClientHandler())
            {
                using (var client = App.OsFactory!.WfOsHttpClient(clientHandler))
                {
                    client.Timeout = SettingsHelper.GwApiTimeout;
                    if (userToken != null)
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userToken.TokenComplet);

                    // Request is counted before sending, and Okay for any answer, error statuses
                    // included.
                    AppStats.Inc(AppStats.AppStatsCategory.Auth, AppStats.AppStatsCounterType.Request);
                    try
                    {
                        // A null body selects GET; the JSON content is still built but only a POST
                        // sends it.
                        using (var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"))
                        using (HttpResponseMessage response = body == null ? await client.GetAsync(url) : await client.PostAsync(url, content))
                        {
                            AppStats.Inc(AppStats.AppStatsCategory.Auth, AppStats.AppStatsCounterType.Okay);
                            if (!response.IsSuccessStatusCode)
                            {
                                // The status is shown as its number, so a 401 on sign-in gives
                                // "Connexion Erreur 401".
                                strResp = name + " Erreur " + Convert.ToDecimal(response.StatusCode);
                                goto conclusion;
                            }
                            return await response.Content.ReadAsStringAsync();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        strResp = "Erreur " + name + " sans réponse !";
                        AppStats.Inc(AppStats.AppStatsCategory.Auth, AppStats.AppStatsCounterType.Timedout);
                        goto conclusion;
                    }
                    catch (Exception e)
                    {
                        strResp = "Erreur réseau " + name + ": " + e.Message + " !";
                        AppStats.Inc(AppStats.AppStatsCategory.Auth, AppStats.AppStatsCounterType.Exceptioned);
                        goto conclusion;
                    }
                }
            }

        // Every failure path ends here: one short alert through IMessage, then null.
        conclusion:
            DependencyService.Get<IMessage>().ShortAlert(strResp);
            return null;
        }
    }
}
