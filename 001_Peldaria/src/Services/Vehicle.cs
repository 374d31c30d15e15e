/*
 * Supplies the current vehicle tied to the stored token, its mileage chart image and mileage
 * uploads, caching results in instance fields. GetCurrentVehicleAsync is the hub: it reads the
 * local vehicle row and, when the server is online and the row is missing or stale, fetches from
 * the gateway; GetVehiclesAsync, UploadKms and the chart fetch all call it. Each request sends the
 * JWT as a bearer header with GwApiTimeout and counts a Request in AppStats. The private fetchers
 * wrap their work in a local function returning error text, or null on success, and show any error
 * as a toast.
 */
using Peldaria.Interfaces;
using Peldaria.Models;
using Peldaria.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Peldaria.Services
{
	public class Vehicle : IVehicle, IInitializeAsync
	{
		/// <summary>
		/// Created on the first GetVehiclesAsync call with a single entry and returned unchanged
		/// afterwards.
		/// </summary>
		private ObservableCollection<ViewModels.Vehicle> _vehicles;
		/// <summary>
		/// Null until the first lookup; after a failed network fetch it holds a blank instance,
		/// which IsBlank reports so the next call retries.
		/// </summary>
		private ViewModels.Vehicle _vehicle;
		/// <summary>
		/// Chart image descriptor, null until a download succeeds or a cached file is found.
		/// </summary>
		private ImageTemp _imgKmsPlot;
		private readonly IAuthToken _authToken;
		private readonly IConnectionStatus _connectionStatus;

		public Vehicle(IConnectionStatus connectionStatus, IAuthToken authUserToken)
		{
			_connectionStatus = connectionStatus;
			_authToken = authUserToken;
		}

		/*
		 * --------------------------------- Interface --------------------------------
		 */
		public async Task InitializeAsync()
		{
			// Priming the collection also resolves the current vehicle through
			// GetCurrentVehicleAsync.
			await GetVehiclesAsync();
		}

		public async Task<ObservableCollection<ViewModels.Vehicle>> GetVehiclesAsync()
		{
			if (_vehicles == null)
			{
				_vehicles = new ObservableCollection<ViewModels.Vehicle>();
				// A blank vehicle stands in when none resolves, so the first entry is never null.
				_vehicles.Add(await GetCurrentVehicleAsync() ?? new ViewModels.Vehicle());
			}

			return _vehicles;
		}

		public async Task<ImageTemp?> GetKmsPlotAsync(bool forceRefresh = false)
		{
			// Even when forced, the fetch reuses a cached file with the same name, so a new
			// download happens only when plate or mileage changed.
			if (_imgKmsPlot == null || forceRefresh)
				await FetchKmsPlotAsync();

			return _imgKmsPlot;
		}

		public bool IsBlank()
		{
			// Any one of Brand, Immat or Model being set counts as loaded; FactoryServices
			// rebuilds the service while this returns true.
			return _vehicle == null || (String.IsNullOrEmpty(_vehicle.Brand) && String.IsNullOrEmpty(_vehicle.Immat) && String.IsNullOrEmpty(_vehicle.Model));
		}

		/// <summary>
		/// Uses the network only when the server is online and the cached row is missing or older
		/// than RefreshRate minutes. Otherwise the cached row is used, and with none _vehicle may
		/// remain null.
		/// </summary>
		public async Task<ViewModels.Vehicle?> GetCurrentVehicleAsync()
		{
			// A loaded vehicle is returned as is; only a null or blank one triggers the database
			// and network path.
			if (_vehicle == null || IsBlank())
			{
				var token = await _authToken.GetTokenAsync();
				var vehicle = await App.VehicleDatabase.GetVehicleAsync(token.Guid);

				// Freshness example: a row updated at 10:00 with the default RefreshRate of 3600
				// minutes is refetched only after 22:00 two days later.
				if (await _connectionStatus.IsServerOnlineAsync())
					if (vehicle == null || vehicle.UpdatedOn.AddMinutes(SettingsHelper.RefreshRate) < DateTime.Now)
					{
						_vehicle = await FetchVehicleAsync();
						// On success the row is saved again with UpdatedOn set to the local fetch
						// time; on failure a blank instance is kept, which also skips the
						// cached-row fallback below.
						if (_vehicle != null)
						{
							vehicle = _vehicle.GetModel();
							vehicle.UpdatedOn = DateTime.Now;
							App.VehicleDatabase.SaveVehicleAsync(vehicle);
						}
						else
							_vehicle = new ViewModels.Vehicle(); /* ATTENTION NE PAS METTRE À NULL */
					}

				// Offline, or with a cached row still fresh, the cached row is the vehicle.
				if (_vehicle == null && vehicle != null)
					_vehicle = new ViewModels.Vehicle(vehicle);
			}
			return _vehicle;
		}

		/// <summary>
		/// Returns an empty string on success and an error text otherwise, never null.
		/// </summary>
		public async Task<string> UploadKms(int newKmValue)
		{
			var erreur = "Erreur UploadKms";
			var userToken = await _authToken.GetJWTokenAsync();

			if (userToken == null || !userToken.IsValid())
				return "Erreur UploadKms GetJWTokenAsync";

			var vehicle = await GetCurrentVehicleAsync();
			if (vehicle == null)
				return "Erreur UploadKms GetCurrentVehicleAsync";

			using (var clientHandler = App.OsFactory.WfOsHttpClientHandler())
			{
				var newKms = new NewKms(vehicle.RegistrationId, newKmValue);
				using var content = new StringContent(System.Text.Json.JsonSerializer.Serialize(newKms), Encoding.UTF8, "application/json");
				using var client = App.OsFactory.WfOsHttpClient(clientHandler);
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userToken.TokenComplet);
				client.Timeout = SettingsHelper.GwApiTimeout;

				// Request is counted first; an error status or a non-empty body adds no outcome
				// counter.
				AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Request);
				try
				{
					using var response = await client.PostAsync(UrlHelper.UploadKms ?? "", content);
					var serverJsonResponse = await response.Content.ReadAsStringAsync();
					// Success needs both a success status and an empty body; any body text is
					// returned as the error, even under a success status.
					if (response.IsSuccessStatusCode && String.IsNullOrEmpty(serverJsonResponse))
					{
						erreur = "";
						AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Okay);
					}
					else if (!String.IsNullOrEmpty(serverJsonResponse))
						erreur = serverJsonResponse;
					else
						erreur = "UploadKms Erreur " + Convert.ToDecimal(response.StatusCode).ToString();
				}
				catch (OperationCanceledException)
				{
					erreur = "UploadKms sans réponse gateway";
					AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Timedout);
				}
				catch (Exception ex)
				{
					erreur = "Erreur réseau UploadKms: " + ex.Message;
					AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Exceptioned);
				}
			}

			return erreur;
		}

		/*
		 * -------------------------------------------- Fonctions privées ---------------------------------------------
		 */
		private async Task<ViewModels.Vehicle?> FetchVehicleAsync()
		{
			// Set by the local function only after the vehicle is parsed and saved, so every error
			// path returns null.
			ViewModels.Vehicle? fetchedVehicle = null;

			async Task<string?> FetchAsync()
			{
				var userToken = await _authToken.GetJWTokenAsync();
				if (userToken == null || String.IsNullOrEmpty(userToken.TokenComplet))
					return "Erreur FetchVehicle userToken !";

				using var clientHandler = App.OsFactory.WfOsHttpClientHandler();
				using var client = App.OsFactory.WfOsHttpClient(clientHandler);
				client.Timeout = SettingsHelper.GwApiTimeout;
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userToken.TokenComplet);

				var url = UrlHelper.GetVehicleInformations ?? "";
				AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Request);
				try
				{
					using var response = await client.GetAsync(url);
					if (!response.IsSuccessStatusCode)
						return "FetchVehicle Erreur " + Convert.ToDecimal(response.StatusCode).ToString();

					var serverJsonResponse = await response.Content.ReadAsStringAsync();
					if (String.IsNullOrEmpty(serverJsonResponse))
						return "Erreur FetchVehicle vide !";
					// A body reading exactly timeout is treated as a gateway timeout, not parsed.
					if (serverJsonResponse == "timeout")
						return "Erreur FetchVehicle est timeout !";

					var vehicle = System.Text.Json.JsonSerializer.Deserialize<ViewModels.Vehicle>(serverJsonResponse);
					if (vehicle == null)
						return "Erreur FetchVehicle sans véhicule !";

					// Saved here as parsed; GetCurrentVehicleAsync then saves it again with
					// UpdatedOn set to the local time.
					await App.VehicleDatabase.SaveVehicleAsync(vehicle.GetModel());
					AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Okay);
					fetchedVehicle = vehicle;
					return null;
				}
				catch (OperationCanceledException)
				{
					AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Timedout);
					return "Erreur FetchVehicle sans réponse !";
				}
				catch (Exception ex)
				{
					AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Exceptioned);
					return "Erreur réseau FetchVehicle: " + ex.Message + " !";
				}
			}

			// Any error text is shown as a short toast, and the method still returns null.
			var erreur = await FetchAsync();
			if (erreur != null)
				DependencyService.Get<IMessage>().ShortAlert(erreur);

			return fetchedVehicle;
		}

		private async Task FetchKmsPlotAsync()
		{
			async Task<string?> FetchAsync()
			{
				var userToken = await _authToken.GetJWTokenAsync();
				if (userToken == null || !userToken.IsValid())
					return "Erreur FetchKmsPlotAsync userToken !";

				var vehicle = await GetCurrentVehicleAsync();
				if (vehicle == null)
					return "Erreur FetchKmsPlotAsync GetVehicleAsync !";

				// The cache name includes plate and mileage, so plate AB-123-CD at 45210 km gives
				// PlotImg_AB123CD_45210.jpg in the cache directory.
				var fileName = $"{ImageHelper.PLOT_IMG_FILENAME}_{vehicle.Immat.Replace("-", "")}_{vehicle.LatestKm}.jpg";
				var filePath = Path.Combine(FileSystem.CacheDirectory, fileName);
				if (File.Exists(filePath))
				{
					// A descriptor is rebuilt only when absent or pointing at another file.
					if (_imgKmsPlot == null || !_imgKmsPlot.HasPath(filePath))
						_imgKmsPlot = new ImageTemp { Name = fileName, Path = filePath, Token = userToken.TokenComplet };
					return null;
				}

				using (var clientHandler = App.OsFactory.WfOsHttpClientHandler())
				using (var client = App.OsFactory.WfOsHttpClient(clientHandler))
				{
					client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userToken.TokenComplet);
					client.Timeout = SettingsHelper.GwApiTimeout;

					var url = UrlHelper.GetVehicleKmsGraph + "?userRegistrationId=" + vehicle.RegistrationId;
					AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Request);
					try
					{
						using var response = await client.GetAsync(url);
						if (!response.IsSuccessStatusCode)
							return "FetchKmsPlotAsync Erreur " + Convert.ToDecimal(response.StatusCode).ToString();
						try
						{
							// The file is written only after a success status, and _imgKmsPlot
							// changes only once the copy completes.
							using (var newStream = File.OpenWrite(filePath))
								await response.Content.CopyToAsync(newStream);

							_imgKmsPlot = new ImageTemp { Name = fileName, Path = filePath, Token = userToken.TokenComplet };

							AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Okay);
							return null;
						}
						catch (Exception ex) when (ex is UnauthorizedAccessException || ex is DirectoryNotFoundException)
						{
							return "FetchKmsPlotAsync " + ex.Message;
						}
					}
					catch (OperationCanceledException)
					{
						AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Timedout);
						return "FetchKmsPlotAsync sans réponse gateway!";
					}
					catch (Exception ex)
					{
						AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Exceptioned);
						return "Erreur réseau FetchKmsPlotAsync: " + ex.Message + " !";
					}
				}
			}

			// Errors only produce a toast; _imgKmsPlot keeps its previous value, possibly null.
			var erreur = await FetchAsync();
			if (erreur != null)
				DependencyService.Get<IMessage>().ShortAlert(erreur);
		}
	}
}
