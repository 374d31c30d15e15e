/*
 * Uploads attachment photos queued in the local image table to the gateway as multipart posts.
 * SendPendingImages walks the queue and calls UploadPhoto per row; on success it records a
 * notification, shows a toast and deletes the file. UploadPhoto shows its own alert on failure and
 * returns false, which stops the walk.
 */
using Peldaria.Interfaces;
using Peldaria.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Peldaria.Services
{
	class ImageHelper
	{
		public const string PLOT_IMG_FILENAME = "PlotImg";

		/// <summary>
		/// Linear search of the loaded attachment types by ID; returns null when the list is absent
		/// or has no match, and the caller then falls back to Pièce.
		/// </summary>
		private static string? AttachmentTypeStr(int docType)
		{
			if (App.AttachmentHelper.ListAttachmentTypes != null)
				foreach (var t in App.AttachmentHelper.ListAttachmentTypes)
					if (t.ID == docType)
						return t.Name;
			return null;
		}

		public static async Task SendPendingImages()
		{
			var images = await App.ImageTempDatabase.GetImageTempAsync();

			foreach (var img in images)
			{
				// Rows whose file is gone skip the upload and are deleted from the queue below.
				if (File.Exists(img.Path))
				{
					var imgTemp = new ViewModels.ImageTemp(img);
					if (await UploadPhoto(imgTemp))
					{
						var type = AttachmentTypeStr(imgTemp.DocumentType);
						var notif = new Notification((type ?? "Pièce") + " transmis(e)", DateTime.Now, Notification.PJ_SENDED_COLOR, Notification.PJ_IMAGE);
						await App.NotificationDatabase.SaveNotifAsync(notif);
						DependencyService.Get<IMessage>().ShortAlert(notif.MessageContent);
						File.Delete(imgTemp.Path);
					}
					else
					{
						/* On ne continue pas l'upload dans le cas d'un timeout ou autre erreur */
						break;
					}
				}

				// Reached only after a successful upload or a missing file, since a failed upload
				// breaks out first and leaves its row and all later rows queued.
				await App.ImageTempDatabase.DeleteImageTempAsync(img);
			}
		}

		public static async Task<bool> UploadPhoto(ViewModels.ImageTemp imageTemp)
		{
			var erreur = "Erreur UploadPhoto";
			var userToken = await App.AuthToken.GetJWTokenAsync();
			var vehicle = await App.Vehicle.GetCurrentVehicleAsync();

			// The token is checked before the vehicle plate; either failure skips the request and
			// only sets the alert text.
			if (userToken == null || !userToken.IsValid())
			{
				erreur = "Erreur userToken";
			}
			else if (string.IsNullOrEmpty(vehicle?.Immat))
			{
				erreur = "Erreur UploadPhoto GetCurrentVehicleAsync";
			}
			else
			{
				using (var clientHandler = App.OsFactory.WfOsHttpClientHandler())
				{
					using var client = App.OsFactory.WfOsHttpClient(clientHandler);
					client.Timeout = SettingsHelper.GwApiTimeout;
					client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userToken.TokenComplet);

					using var content = new MultipartFormDataContent
					{
						{ new StringContent(vehicle.Immat), "vehicleRegistrationId" },
						{ new StringContent(imageTemp.DocumentType.ToString()), "attachmentTypeCode" }
					};

					// Random origin name: a Guid starting 3f2a9c71 loses its dashes and keeps the
					// first six characters, giving MF_3f2a9c.jpg.
					var guid = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 6);
					var ct = $"MF_{guid}.jpg";
					content.Add(new StringContent(ct), "origin");

					using var stream = new FileStream(imageTemp.Path, FileMode.Open);
					using var content_pjF = new StreamContent(stream);

					content_pjF.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
					// The file name prefix is the local time without zero padding, so 14:05:09
					// with Name photo gives 14_5_9_photo.jpg.
					var guid2 = DateTime.Now.Hour + "_" + DateTime.Now.Minute + "_" + DateTime.Now.Second;
					var id = guid2 + "_" + imageTemp.Name + ".jpg";
					content.Add(content_pjF, "fileImage", id);

					// Request is counted before posting; Okay, Timedout or Exceptioned follow,
					// while a non-success status adds no outcome counter.
					AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Request);
					try
					{
						using var response = await client.PostAsync(UrlHelper.UploadPicture, content);
						if (!response.IsSuccessStatusCode)
						{
							// The status enum is converted to its number, so a 404 reads Erreur
							// UploadPic 404 followed by the reason phrase on a new line.
							erreur = $"Erreur UploadPic {Convert.ToDecimal(response.StatusCode)}\n{response.ReasonPhrase}";
						}
						else
						{
							AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Okay);
							return true;
						}
					}
					catch (OperationCanceledException)
					{
						// HttpClient reports its Timeout as a cancellation, so slow gateways land
						// here.
						erreur = "Pas de réponse gateway";
						AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Timedout);
					}
					catch (Exception ex)
					{
						erreur = "Erreur réseau UploadPic: " + ex.Message;
						AppStats.Inc(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Exceptioned);
					}
				}
			}

			// Any failure path, including an invalid token or no vehicle, reaches this alert.
			await Application.Current.MainPage.DisplayAlert("Echec Envoi", erreur, "Fermer");

			return false;
		}
	}
}
