/*
 * Loads the list of attachment document types from the server when the service is initialized and
 * exposes it through ListAttachmentTypes. InitializeAsync runs a single fetch: it gets the user
 * token, sends an authenticated GET, and parses the JSON body case-insensitively. The stored list
 * is replaced only when parsing succeeds. Each failure jumps to one label that shows a short alert
 * and keeps the previous list, which starts out empty.
 */
using Peldaria.Interfaces;
using Peldaria.Models;
using Peldaria.ViewModels;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Text.Json;


namespace Peldaria.Services
{
    public class DocumentHelper : IDocumentHelper, IInitializeAsync
    {
        private readonly IAuthToken _authUserToken;

        /// <summary>
        /// Starts as an empty list, and is only ever replaced by a new list, so ListAttachmentTypes
        /// is never null, even after a failed fetch.
        /// </summary>
        private IList<AttachmentDocumentType> _listDocumentTypes = new List<AttachmentDocumentType>();
        public IList<AttachmentDocumentType> ListAttachmentTypes { get { return _listDocumentTypes; } }
        
        public DocumentHelper(IAuthToken authUserToken)
        {
            _authUserToken = authUserToken;
        }

        public async Task InitializeAsync()
        {
            // Errors raised inside the request are caught and shown as an alert instead of being
            // thrown, so initialization still completes when the server fails.
            await FetchDocumentTypeListAsync();
        }

        private async Task FetchDocumentTypeListAsync()
        {
            string strResp = "Erreur InitDocTypeList";

            // on demande toujours le token utilisateur juste avant !
            JWToken userToken = await _authUserToken.GetJWTokenAsync();
            // A missing or invalid token skips the network call entirely.
            if (userToken == null || !userToken.IsValid())
            {
                strResp = "Erreur InitDocTypeList userToken !";
                goto conclusion;
            }
     
            using (HttpClientHandler clientHandler = App.OsFactory!.WfOsHttpClientHandler())
            {
                using (var client = App.OsFactory!.WfOsHttpClient(clientHandler))
                {
                    client.Timeout = SettingsHelper.GwApiTimeout;
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userToken.TokenComplet);

                    string gwapi = UrlHelper.GetPJTypes ?? "";

                    // Counted before the try, so every attempt is recorded; Okay, Timedout or
                    // Exceptioned then records how it ended.
                    AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Request);
                    try
                    {
                        using (HttpResponseMessage response = await client.GetAsync(gwapi))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                // The status code is shown as its number; for example, a 404 reply
                                // gives "InitDocTypeList Erreur 404".
                                strResp = "InitDocTypeList Erreur " + Convert.ToDecimal(response.StatusCode);
                                goto conclusion;
                            }

                            string resp = await response.Content.ReadAsStringAsync();
                            if (string.IsNullOrEmpty(resp))
                            {
                                strResp = "Erreur InitDocTypeList réponse vide !";
                                goto conclusion;
                            }

                            // A body that is exactly "timeout" is treated as a failure even when
                            // the HTTP status is a success.
                            if (resp == "timeout")
                            {
                                strResp = "Erreur InitDocTypeList est timeout !";
                                goto conclusion;
                            }

                            var options = new JsonSerializerOptions{ PropertyNameCaseInsensitive = true };
                            var types = JsonSerializer.Deserialize<IEnumerable<AttachmentDocumentType>>(resp, options);
                            // Deserialize returns null when the body is the JSON literal null;
                            // malformed JSON throws instead and is handled by the general catch.
                            if (types == null)
                            {
                                strResp = "Erreur InitDocTypeList sans types !";
                                goto conclusion;
                            }

                            // Assigned only after the whole array has parsed, so readers never see
                            // a partly filled list.
                            _listDocumentTypes = new List<AttachmentDocumentType>(types);

                            AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Okay);
                            return;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A client timeout surfaces as TaskCanceledException, which derives from
                        // OperationCanceledException and so is counted here.
                        strResp = "Erreur InitDocTypeList sans réponse !";
                        AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Timedout);
                        goto conclusion;
                    }
                    catch (Exception e)
                    {
                        strResp = "Erreur réseau InitDocTypeList: " + e.Message + " !";
                        AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Exceptioned);
                        goto conclusion;
                    }
                }
            }

        // Reached only on failure, because the success path returns earlier.
        conclusion:
            DependencyService.Get<IMessage>().ShortAlert(strResp);
        }

        
    }
}
