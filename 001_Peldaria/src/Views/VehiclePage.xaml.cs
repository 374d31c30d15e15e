/*
 * Shows the current vehicle, with its edit state depending on whether the user is connected and a
 * vehicle exists. Each time the page appears, it checks the connection, loads the vehicle if
 * needed, then sets the title, opacity and toolbar item to match. The toolbar item opens the
 * attachment page only for a vehicle with a non-empty Immat.
 */
using Peldaria.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Peldaria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehiclePage : ContentPage
    {
        
        /// <summary>
        /// Loaded once and reused; reloaded only when null or its Immat is empty.
        /// </summary>
        Vehicle _vehicle;

        public VehiclePage()
        {
            InitializeComponent();
        }

        private void AllowEdits(bool yes, string title)
        {
            this.Title = title;

            if (yes)
            {
                StackLayoutVehicle.Opacity = 1;
                // The Contains checks keep PjItem from being added twice or removed when absent,
                // because this runs on every appearance.
                if (!this.ToolbarItems.Contains(PjItem))
                    this.ToolbarItems.Add(PjItem);
            }
            else
            {
                StackLayoutVehicle.Opacity = 0.5;
                if (this.ToolbarItems.Contains(PjItem))
                    this.ToolbarItems.Remove(PjItem);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // When offline, BindingContext keeps whatever it held before.
            if (App.AuthUser == null || !await App.AuthUser.IsUserConnectedAsync() || App.Vehicle == null)
            {
                AllowEdits(false, "Mon véhicule (Hors-Ligne)");
            }
            else
            {
                if (_vehicle == null || string.IsNullOrEmpty(_vehicle.Immat))
                    _vehicle = await App.Vehicle.GetCurrentVehicleAsync();

                // A null result and a vehicle with an empty Immat get different titles.
                if (_vehicle == null)
                    AllowEdits(false, "Mon véhicule (Hors-Service)");
                else if (string.IsNullOrEmpty(_vehicle.Immat))
                    AllowEdits(false, "Aucun véhicule");
                else
                    AllowEdits(true, "Mon véhicule");

                BindingContext = _vehicle;
            }
        }

        private async void GoToPJPage(object sender, EventArgs args)
        {
            // The same conditions are checked again here before navigating.
            if (App.Vehicle != null && _vehicle != null && !string.IsNullOrEmpty(_vehicle.Immat))
            {
                await Shell.Current.GoToAsync(nameof(SendPJPage));
            }
            else
                await Application.Current.MainPage.DisplayAlert("Erreur", "Pas de véhicule", "Fermer");

        }
    }
}
