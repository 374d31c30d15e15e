/*
 * Vehicle row stored through sqlite-net; Vehicle.GetCurrentVehicleAsync compares its UpdatedOn
 * with RefreshRate to decide whether to refetch from the gateway.
 */
using SQLite;
using System;

namespace Peldaria.Models
{
	/// <summary>
	/// The Vehicle Model will be used for SQLite DataBase
	/// </summary>
	public class VehicleModel
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[Indexed]
		public Guid Token { get; set; }
		public string? Brand { get; set; }
		public string? Model { get; set; }
		public int LatestKm { get; set; }
		public string? RegistrationId { get; set; }
		public string? RentCompanyName { get; set; }
		public DateTime ContractEndDate { get; set; }
		public int ContractDuration { get; set; }
		public double ContractMaxKms { get; set; }

		public DateTime UpdatedOn { get; set; }

		/// <summary>
		/// Copies the view model's descriptive and contract fields; ID and Token are left unset,
		/// and RegistrationId rather than Immat is copied.
		/// </summary>
		public VehicleModel(ViewModels.Vehicle vehicle)
		{
			Brand = vehicle.Brand;
			Model = vehicle.Model;
			LatestKm = vehicle.LatestKm;
			RegistrationId = vehicle.RegistrationId;
			RentCompanyName = vehicle.RentCompanyName;
			ContractDuration = vehicle.ContractDuration;
			ContractMaxKms = vehicle.ContractMaxKms;
			ContractEndDate = vehicle.ContractEndDate;
			UpdatedOn = vehicle.UpdatedOn;
		}

		/// <summary>
		/// Needed by sqlite-net, which creates rows through a parameterless constructor.
		/// </summary>
		public VehicleModel()
		{
		}
	}
}
