/*
 * Immutable registration id and odometer pair that UploadKms serializes as its JSON body, exposing
 * both as read-only properties.
 */
namespace Peldaria.Models
{
	public class NewKms
	{
		private readonly string _registrationId;
		private readonly int _latestKm;

		public int LatestKm => _latestKm;
		public string RegistrationId => _registrationId;

		public NewKms(string registrationId, int latestKm)
		{
			_registrationId = registrationId;
			_latestKm = latestKm;
		}
	}
}
