/*
 * Builds gateway endpoint addresses by appending fixed paths to the API_BASE_URL setting,
 * authentication routes under /auth and app routes under /peldaria.
 */
using Peldaria.Models;

namespace Peldaria.Services
{
	class UrlHelper
	{
		/// <summary>
		/// Each property rereads the setting on every access, so a changed base address takes
		/// effect at once; a base ending in a slash yields a double slash.
		/// </summary>
		public static string IsServerUP => AppSettingsManager.Settings["API_BASE_URL"] + "/auth/isServicesUP";

		public static string Login => AppSettingsManager.Settings["API_BASE_URL"] + "/auth/login";
		public static string AskForNewPassword => AppSettingsManager.Settings["API_BASE_URL"] + "/auth/forgottenPwd";
		public static string ChangePassword => AppSettingsManager.Settings["API_BASE_URL"] + "/auth/changePwd";
		public static string CheckIsRenewPassword => AppSettingsManager.Settings["API_BASE_URL"] + "/auth/checkPwdRenew";

		public static string GetUserContactsInfos => AppSettingsManager.Settings["API_BASE_URL"] + "/peldaria/contacts";

		public static string GetVehicleInformations => AppSettingsManager.Settings["API_BASE_URL"] + "/peldaria/vehicle";
		/// <summary>
		/// Vehicle appends the userRegistrationId query to this address.
		/// </summary>
		public static string GetVehicleKmsGraph => AppSettingsManager.Settings["API_BASE_URL"] + "/peldaria/kmsPlot";

		public static string GetPJTypes => AppSettingsManager.Settings["API_BASE_URL"] + "/peldaria/attachmentTypes";

		public static string UploadKms => AppSettingsManager.Settings["API_BASE_URL"] + "/peldaria/newKms";

		public static string UploadPicture => AppSettingsManager.Settings["API_BASE_URL"] + "/peldaria/uploadAttachment";
	}
}
