using Peldaria.Interfaces;
using Peldaria.Models;
using Peldaria.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Peldaria.Services
{
    /// <summary>
    /// Serves the signed-in user's contact list from memory, refreshing from the server only when
    /// connected and older than SettingsHelper.RefreshRate seconds, and otherwise falling back to
    /// the rows stored in the local database.
    /// </summary>
    public class ContactInfo : IContactInfo, IInitializeAsync
    {
        // CurrentUserContactsInformations
        private IList<ContactInformations> _currentUserContactsInformations;

        /// <summary>
        /// Shared instance returned by every failed fetch, so callers must not add to or modify the
        /// list they get back.
        /// </summary>
        public static List<ContactInformations> EmptyContactsList { get { return _emptyContactsList; } }
        private static readonly List<ContactInformations> _emptyContactsList = new List<ContactInformations>();

        // Informations pour gèrer la récupération de mes infos de contacts du serveur
        DateTime _lastUpdateDate;
        bool _isConnected;
        private readonly IConnectionStatus _connectionStatus;

        //Informations nécessaire pour accéder au système d'authentification
        private readonly IAuthToken _authToken;

        #region # Constructeurs

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactInfo"/> class.
        /// </summary>
        /// <param name="connectionStatus">The connection status.</param>
        /// <param name="authToken">The authentication token.</param>
        public ContactInfo(IConnectionStatus connectionStatus, IAuthToken authToken)
        {
            // Null means nothing has been loaded yet; GetContactInformationsAsync then tries the
            // database before the server.
            _currentUserContactsInformations = null;

            this._authToken = authToken;
            this._connectionStatus = connectionStatus;

            // MinValue makes the first elapsed-time check exceed any refresh rate, so the first
            // call made while connected goes to the server.
            _lastUpdateDate = DateTime.MinValue;
            _isConnected = false;
        }

        /// <summary>
        /// Initialise the service.
        /// </summary>
        public async Task InitializeAsync()
        {
            // The connection state is read once here and is not refreshed by any later call in
            // this class.
            _isConnected = await _connectionStatus.IsServerOnlineAsync();
        }
        #endregion


        /// <summary>
        /// Récupère les infos de contacts.
        /// </summary>
        /// <returns></returns>
        public async Task<IList<ContactInformations>> GetContactInformationsAsync()
        {
            // Le temps écoulé depuis la dernière MAJ
            TimeSpan duration = DateTime.Now - _lastUpdateDate;

            // on récupère les infos si on est connecté et si la durée de mise en cache est dépassée 
            if (_isConnected && duration.TotalSeconds > SettingsHelper.RefreshRate)
            {
                // A failed fetch returns the empty shared list: the cached copy, else the stored
                // rows, is returned untouched and the timer is not restarted, so the next call
                // tries the server again.
                IList<ContactInformations> webContactsInformations = await GetWebContactInformationsAsync();
                if (webContactsInformations == _emptyContactsList)
                    return _currentUserContactsInformations ??= await GetDBContactInformationsAsync();
                _currentUserContactsInformations = webContactsInformations;
                //Il faut stocker en BD les informations récupérées
                await SaveContactsData();
                // The timestamp moves only after a server fetch; the database path leaves it
                // alone, so the next connected call past the refresh rate goes back to the server.
                _lastUpdateDate = DateTime.Now;
        } else
            {
                // With a non-null in-memory copy, even an empty one, this call returns it without
                // touching the database or the server.
                if (_currentUserContactsInformations == null)
                {
                    _currentUserContactsInformations = await GetDBContactInformationsAsync();

                    if (_isConnected == true) {
                        // si Pas de ContactsInformations et qu'on est connecté au serveur, on requete
                        if (_currentUserContactsInformations == null || _currentUserContactsInformations.Count == 0) {
                            // An empty database copy while connected falls through to the server,
                            // even though the refresh rate has not passed, and the timer is not
                            // reset here.
                            _currentUserContactsInformations = await GetWebContactInformationsAsync();
                            //Il faut stocker en BD les informations récupérées
                            await SaveContactsData();
                        }
                    }
                }
            }

            // Retourne les infos (peut être null, il faut alors que tu gères ce cas)
            return _currentUserContactsInformations;

        }

        /// <summary>
        /// Protected method to retrieve the contacts informations from the webserver
        /// </summary>
        /// <returns>A list with all contacts informations or if error, an empty list.</returns>
        protected async Task<IList<ContactInformations>> GetWebContactInformationsAsync()
        {
            // Default alert text, used only if a branch reaches conclusion without setting its own
            // message.
            string strResp = "Erreur GetWebContactInfo !";

            // on demande toujours le token utilisateur juste avant !
            JWToken userToken = await _authToken.GetJWTokenAsync();
            // An invalid or missing token skips the request entirely and ends with the alert and
            // an empty list.
            if (userToken == null || !userToken.IsValid())
            {
                strResp = "Erreur GetWebContactInfo userToken !";
                goto conclusion;
            }
      

            using (HttpClientHandler clientHandler = App.OsFactory!.WfOsHttpClientHandler())
            {
                using (var client = App.OsFactory!.WfOsHttpClient(clientHandler))
                {
                    client.Timeout = SettingsHelper.GwApiTimeout;
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userToken.TokenComplet);

                    string gwapi = UrlHelper.GetUserContactsInfos ?? "";

                    AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Request);
                    try
                    {
                        using (HttpResponseMessage response = await client.GetAsync(gwapi))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                // The status code goes into the alert as a number, e.g.
                                // "GetWebContactInfo Erreur 401".
                                strResp = "GetWebContactInfo Erreur " + Convert.ToDecimal(response.StatusCode);
                                goto conclusion;
                            }

                            string resp = await response.Content.ReadAsStringAsync();
                            if (string.IsNullOrEmpty(resp))
                            {
                                strResp = "Erreur GetWebContactInfo réponse vide !";
                                goto conclusion;
                            }

                            // A body made of the literal text "timeout" is handled as a failure,
                            // even though the HTTP status was a success.
                            if (resp == "timeout")
                            {
                                strResp = "Erreur GetWebContactInfo est timeout !";
                                goto conclusion;
                            }

                            var options = new JsonSerializerOptions{ PropertyNameCaseInsensitive = true };
                            var myListContactInfo = JsonSerializer.Deserialize<List<ContactInformations>>(resp, options); // Pour les listes

                            var lsContactInfo = new List<ContactInformations>();
                            // Entries failing IsValid are left out of both the returned list and
                            // the database.
                            foreach (var ci in myListContactInfo.Where(ci => ci.IsValid()))
                            {
                                lsContactInfo.Add(ci);

                                ContactInformationModel ciModel = ci.GetModel();
                                ciModel.Token = userToken.TokenComplet;
                                // Each valid contact is saved here under the current token, and
                                // SaveContactsData later deletes and saves the same rows again.
                                await App.ContactInfoDatabase!.SaveUserContactAsync(ciModel);
                            }

                            AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Okay);
                            return lsContactInfo;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        strResp = "Erreur GetWebContactInfo sans réponse !";
                        AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Timedout);
                        goto conclusion;
                    }
                    catch (Exception e)
                    {
                        strResp = "Erreur GetWebContactInfo: " + e.Message + " !";
                        AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Exceptioned);
                        goto conclusion;
                    }
                }
            }

        // Every failure path ends here, shows one short alert and returns the shared empty list,
        // never null.
        conclusion:
            // Si on est arrivé là, le résultat est incohérent
            // on affiche un message et une liste vide bien sûr !
            DependencyService.Get<IMessage>().ShortAlert(strResp);
            return _emptyContactsList;
        }
       
        /// <summary>
        /// Protected method to retrieve the contacts informations from the sqlDatabase
        /// </summary>
        /// <returns>List of contacts Informations.</returns>
        protected async Task<IList<ContactInformations>> GetDBContactInformationsAsync()
        {
            // Stored contacts are keyed by the full token string, so a different token finds no
            // rows.
            JWToken userToken = await _authToken.GetJWTokenAsync();
            if (userToken != null)
            {
                List<ContactInformationModel> lstConv = await App.ContactInfoDatabase!.GetUserContactsAsync(userToken.TokenComplet);
                // Every row is mapped back into a ContactInformations object; an empty result
                // gives an empty list.
                return lstConv.ConvertAll(c => new ContactInformations(c));
            }

            // A null token returns the shared empty list.
            return EmptyContactsList;
        }

        /// <summary>
        /// Protected method to save contacts Informations datas in sqlDatabase.
        /// </summary>
        protected async Task SaveContactsData()
        {
            JWToken userToken = await _authToken.GetJWTokenAsync();
            if (userToken != null)
            {
                // The delete must finish before the inserts start, or it could remove rows that
                // were just saved.
                await App.ContactInfoDatabase!.DeleteUserContactsAsync(userToken.TokenComplet);

                List<Task> lsTask = new List<Task>();
                foreach (var ci in _currentUserContactsInformations)
                {
                    ContactInformationModel cimodel = ci.GetModel();
                    cimodel.Token = userToken.TokenComplet;
                    // The saves are started together and then awaited as a group.
                    lsTask.Add( App.ContactInfoDatabase!.SaveUserContactAsync(cimodel) );
                }
                await Task.WhenAll(lsTask);                    
            }
        }
    }
}
