/*
 * Bindable view model of the driver's vehicle and contract, copied from a VehicleModel and turned
 * back into one through VehicleModel's own constructor. Each property setter except UpdatedOn goes
 * through Set, which stores the value and raises PropertyChanged with the property's name, so
 * bound pages refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace Peldaria.ViewModels
{
    /// <summary>
    /// The driver's vehicle and contract. Immat is the plate, the same value as RegistrationId.
    /// Every property the pages bind raises PropertyChanged.
    /// </summary>
    public class Vehicle : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _brand, _model, _registrationId, _rentCompanyName;
        private int _latestKm, _contractDuration;
        private double _contractMaxKms;
        private DateTime _contractEndDate;

        public string Brand { get => _brand; set => Set(ref _brand, value); }
        public string Model { get => _model; set => Set(ref _model, value); }
        public int LatestKm { get => _latestKm; set => Set(ref _latestKm, value); }
        public string RegistrationId { get => _registrationId; set => Set(ref _registrationId, value); }
        public string RentCompanyName { get => _rentCompanyName; set => Set(ref _rentCompanyName, value); }
        public DateTime ContractEndDate { get => _contractEndDate; set => Set(ref _contractEndDate, value); }
        public int ContractDuration { get => _contractDuration; set => Set(ref _contractDuration, value); }
        public double ContractMaxKms { get => _contractMaxKms; set => Set(ref _contractMaxKms, value); }
        /// <summary>
        /// Plain auto-property: changing it raises no PropertyChanged.
        /// </summary>
        public DateTime UpdatedOn { get; set; }

        /// <summary>
        /// Kept out of JSON so the plate is written once, as RegistrationId. Setting Immat raises
        /// PropertyChanged for "RegistrationId" only, since the name comes from that setter.
        /// </summary>
        [JsonIgnore]
        public string Immat { get => RegistrationId; set => RegistrationId = value; }

        public Vehicle()
        {
        }

        /// <summary>
        /// The setters raise PropertyChanged here too, but no handler can be attached yet, so none
        /// runs.
        /// </summary>
        public Vehicle(Models.VehicleModel model)
        {
            Brand = model.Brand;
            Model = model.Model;
            LatestKm = model.LatestKm;
            RegistrationId = model.RegistrationId;
            RentCompanyName = model.RentCompanyName;
            ContractEndDate = model.ContractEndDate;
            ContractDuration = model.ContractDuration;
            ContractMaxKms = model.ContractMaxKms;
            UpdatedOn = model.UpdatedOn;
        }

        public Models.VehicleModel GetModel()
        {
            return new Models.VehicleModel(this);
        }

        /// <summary>
        /// Raises the event on every assignment, even of an equal value. CallerMemberName fills
        /// name with the calling property, for example "Brand".
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
