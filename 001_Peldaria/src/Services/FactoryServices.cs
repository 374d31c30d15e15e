/*
 * Hands out shared service instances kept in static fields: each getter creates its instance once,
 * then runs InitializeAsync on every call, cached or not. The auth user getter first builds the
 * connection status and auth token, and the vehicle getter goes through the auth user getter, so
 * the fields they pass to constructors are set.
 */
using Peldaria.Interfaces;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Peldaria.Services
{
	public class FactoryServices
	{
		private static IConnectionStatus _connectionStatus;
		private static IAuthUser _authUser;
		private static IAuthToken _authToken;
		private static IVehicle _vehicle;
		private static IDocumentHelper _attachmentHelper;
		private static IContactInfo _contactInfo;

		public static async Task<IAuthUser> GetServiceAuthUserAsync()
		{
			if (_authUser == null)
			{
				await GetServiceConnectionStatusAsync();
				await GetServiceAuthTokenAsync();

				_authUser = new AuthUser(_connectionStatus, _authToken);
			}

			await _authUser.InitializeAsync();

			return _authUser;
		}

		public static async Task<IAuthToken> GetServiceAuthTokenAsync()
		{
			if (_authToken == null)
			{
				_authToken = new AuthToken();
			}

			await _authToken.InitializeAsync();

			return _authToken;
		}

		public static async Task<IConnectionStatus> GetServiceConnectionStatusAsync()
		{
			if (_connectionStatus == null)
			{
				_connectionStatus = new ConnectionStatus();
			}

			await _connectionStatus.InitializeAsync();

			return _connectionStatus;
		}

		public static async Task<IVehicle> GetServiceVehicle()
		{
			// A blank vehicle service is replaced, so a failed earlier lookup is retried with a
			// fresh instance.
			if (_vehicle == null || _vehicle.IsBlank())
			{
				await GetServiceAuthUserAsync();

				_vehicle = new Vehicle(_connectionStatus, _authToken);
			}

			await _vehicle.InitializeAsync();

			return _vehicle;
		}

		public static async Task<IDocumentHelper> GetServiceAttachment()
		{
			// Rebuilt while the attachment type list is empty, so a load that produced no types is
			// attempted again.
			if (_attachmentHelper == null || _attachmentHelper.ListAttachmentTypes.Count <= 0)
			{
				await GetServiceAuthTokenAsync();

				_attachmentHelper = new DocumentHelper(_authToken);
			}

			await _attachmentHelper.InitializeAsync();

			return _attachmentHelper;
		}

		public static async Task<IContactInfo> GetServiceContactInfo()
		{
			if (_contactInfo == null)
			{
				await GetServiceAuthTokenAsync();

				// _connectionStatus is passed as it stands; this getter does not call
				// GetServiceConnectionStatusAsync, so it is only set if another getter ran first.
				_contactInfo = new ContactInfo(_connectionStatus, _authToken);
			}

			await _contactInfo.InitializeAsync();

			return _contactInfo;
		}
	}
}
