/*
 * Reports the gateway as up only when the device has internet access and a GET to
 * UrlHelper.IsServerUP returns a success status within SettingsHelper.GwApiTimeout. Each attempt
 * is counted in the same Auth statistics as AuthToken's requests. Failures give false without any
 * alert.
 */
using Peldaria.Interfaces;
using Peldaria.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Peldaria.Services
{
    /// <summary>
    /// Asks the gateway whether its services are up; no network access means offline.
    /// </summary>
    public class ConnectionStatus : IConnectionStatus, IInitializeAsync
    {
        public Task InitializeAsync()
        {
            // Nothing to prepare, so it completes at once.
            return Task.CompletedTask;
        }

        public async Task<bool> IsServerOnlineAsync()
        {
            // Local-only or no network counts as offline and sends no request.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return false;

            using (HttpClientHandler clientHandler = App.OsFactory!.WfOsHttpClientHandler())
            using (var client = App.OsFactory!.WfOsHttpClient(clientHandler))
            {
                client.Timeout = SettingsHelper.GwApiTimeout;

                AppStats.Inc(AppStats.AppStatsCategory.Auth, AppStats.AppStatsCounterType.Request);
                try
                {
                    using (HttpResponseMessage response = await client.GetAsync(UrlHelper.IsServerUP))
                    {
                        // Okay counts any answer; the status is judged on the next line.
                        AppStats.Inc(AppStats.AppStatsCategory.Auth, AppStats.AppStatsCounterType.Okay);
                        return response.IsSuccessStatusCode;
                    }
                }
                catch (OperationCanceledException)
                {
                    AppStats.Inc(AppStats.AppStatsCategory.Auth, AppStats.AppStatsCounterType.Timedout);
                }
                catch (Exception)
                {
                    AppStats.Inc(AppStats.AppStatsCategory.Auth, AppStats.AppStatsCounterType.Exceptioned);
                }
            }

            // Reached after a timeout or any other exception.
            return false;
        }
    }
}
