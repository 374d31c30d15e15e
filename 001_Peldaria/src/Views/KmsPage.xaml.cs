/*
 * Shows the current vehicle's mileage and a mileage plot image, and lets a permitted, connected
 * user submit a new reading. OnAppearing loads the vehicle and user from the App services into the
 * two fields, starts refreshing the screen and sets the title and edit state. UpdateKms checks
 * vehicle, connection, permission and input before uploading. On success it refreshes the screen
 * and records a notification.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Peldaria.ViewModels;
using Peldaria.Models;

namespace Peldaria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KmsPage : ContentPage
    {
        /// <summary>
        /// Cached across appearances; reloaded only while null or without an Immat.
        /// </summary>
        Vehicle _vehicle;
        /// <summary>
        /// Fetched once per page instance, on the first appearance where App.Vehicle exists.
        /// </summary>
        User _user;

        public KmsPage ()
        {
            InitializeComponent();
        }

        private void AllowEdits(bool yes, string title)
        {
            Title = title;
            // Button Maj kms
            FrameBtnUpdateKms.IsVisible = yes;
            // Edits off dims the mileage area to half opacity instead of hiding it.
            StackLayoutKms.Opacity = yes ? 1.0 : 0.5;
        }

        protected override async void OnAppearing()
        {
            // The refresh is started here but awaited only at the end, so the title and edit state
            // are set without waiting for the plot image to load.
            Task tLoad = null;
            base.OnAppearing();                       

            if(App.Vehicle != null)
            {
                // A cached vehicle that already has an Immat is reused, not fetched again.
                if (_vehicle ==  null || string.IsNullOrEmpty(_vehicle.Immat))
                    _vehicle = await App.Vehicle.GetCurrentVehicleAsync();

                if (!string.IsNullOrEmpty(_vehicle.Immat))
                {
                    tLoad = RefreshKmsScreenValues();
                }
            }
            if (App.Vehicle != null && _user == null)
            {
                _user = await App.AuthUser.CurrentUserAsync();
                // AllowEdits below sets the button visibility again; UpdateKms checks CanUpdateKms
                // once more before uploading.
                NewKilometrageLayout.IsVisible = _user.CanUpdateKms;
                FrameBtnUpdateKms.IsVisible = _user.CanUpdateKms;
            }

            // Any of a missing service, a disconnected user or no loaded vehicle gives the offline
            // title.
            if (App.AuthUser == null || !(await App.AuthUser.IsUserConnectedAsync()) || App.Vehicle == null || _vehicle == null) // Chargement pas fini
            {
                AllowEdits(false, "Kilométrage (Hors-Ligne)");
            }
            else
            {
                if (string.IsNullOrEmpty(_vehicle.Immat))
                {
                    AllowEdits(false, "Kilométrage (Aucun véhicule)");
                }
                else
                {
                    AllowEdits(true, "Kilométrage");
                }
            }

            // Wait
            if (tLoad != null)
                await tLoad;
        }

        /// <summary>
        /// Met à jour le kilométrage du véhicule.
        /// </summary>
        private async void UpdateKms(object sender, EventArgs e)
        {
            // This checks RegistrationId, while OnAppearing decides on Immat.
            if (_vehicle == null || string.IsNullOrEmpty(_vehicle.RegistrationId))
            {
                await Application.Current.MainPage.DisplayAlert("Erreur", "Aucun véhicule à mettre à jour", "Fermer");
                return;
            }

            if (! await App.AuthUser.IsUserConnectedAsync())
            {
                await Application.Current.MainPage.DisplayAlert("Erreur", "Vous n'êtes pas connecté\nVeuillez vérifier votre connexion", "Fermer");
                return;
            }

            if (!_user.CanUpdateKms)
            {
                await Application.Current.MainPage.DisplayAlert("Erreur", "Vous n'êtes pas autorisé à mettre à jour votre kilométrage", "Fermer");
                return;
            }

            // Empty text, non-digits or values outside the Int32 range fail parsing and show the
            // number prompt.
            if (Int32.TryParse(EditorKms.Text, out int newKmValue))
            {
                // An equal value is accepted: with LatestKm 12000, entering 12000 uploads,
                // entering 11999 is refused.
                if (newKmValue >= _vehicle.LatestKm)
                {
                    var message = await App.Vehicle.UploadKms(newKmValue);
                    // An empty or null message from UploadKms means success; any other text is
                    // shown as the error.
                    if (string.IsNullOrEmpty(message))
                    {
                        // Set before the refresh so rebinding shows the new value; the refresh
                        // also clears the editor.
                        _vehicle.LatestKm = newKmValue;
                        // Notification
                        await RefreshKmsScreenValues();

                        await App.NotificationDatabase.SaveNotifAsync(new Notification($"{newKmValue} kms enregistrés", System.DateTime.Now, "#00D882", "Fuel_Station_Icon.jpg"));
                        DependencyService.Get<Interfaces.IMessage>().ShortAlert("Kilométrage mis à jour");
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Erreur Kilométrage", "Non mis à jour\n" + message, "Fermer");
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Erreur de saisie", "Le kilométrage actuel ne peut être inférieur à l'ancien kilométrage", "Fermer");
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Erreur de saisie", "Veuillez saisir un nombre", "Fermer");
            }
        }

        /// <summary>
        /// Affiche la photo des kms
        /// </summary>
        /// <param name="forceRefresh"></param>
        /// <returns></returns>
        private async Task LoadKmsImgPlot(bool forceRefresh = false)
        {
            // RefreshKmsScreenValues always passes true here.
            var image = await App.Vehicle.GetKmsPlotAsync(forceRefresh);

            // With a null image the previous source stays on screen.
            if (image != null)
                ImgPlotKms.Source = ImageSource.FromFile(image.Path);
        }

        /// <summary>
        /// Actualise les kms
        /// </summary>
        /// <returns></returns>
        private async Task RefreshKmsScreenValues()
        {
            // Refresh
            BindingContext = _vehicle;
            // EditorKms init
            EditorKms.Text = string.Empty;
            // Rafraichi la photo des kms
            await LoadKmsImgPlot(true);
        }
    }
}
