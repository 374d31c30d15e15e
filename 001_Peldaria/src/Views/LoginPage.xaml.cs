/*
 * Code-behind of the sign-in page, which switches among three panels: the sign-in form, with a
 * matricule part for a forgotten password, the renewal form and the welcome frame. Each time the
 * page appears it starts the App services, titles itself by the server's state and either resumes
 * a connected driver or shows the sign-in form. Signing in and changing the password both end in
 * WelcomeAsync, through RenewOrWelcomeAsync when the gateway may ask for a renewal. Every server
 * request first passes IsOnlineAsync.
 */
using System;
using System.Threading.Tasks;
using Peldaria.Classes;
using Peldaria.Models;
using Peldaria.Services;
using Peldaria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Peldaria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The start sequence: the services that need no server, then the signed-in driver's.
            await App.InitializeFactoryServicesAsync();
            await App.InitializeConnectedAuthFactoryServicesAsync();

            // The title follows the gateway's answer, not only the phone's network.
            Title = await App.ConnectionStatus.IsServerOnlineAsync() ? "Accueil" : "Accueil (Hors-Ligne)";

            // The renewal that the gateway asked for stays on screen until it is done.
            if (StackLayoutRenew.IsVisible)
                return;

            // AuthUser is null when the driver's services could not be created, so it is checked
            // before use.
            if (App.AuthUser != null && await App.AuthUser.IsUserConnectedAsync())
            {
                await RenewOrWelcomeAsync();
            }
            else
            {
                // The renewal form is already hidden here, since a visible one returned above.
                FrameBienvenue.IsVisible = false;
                StackLayoutLogin.IsVisible = true;
            }
        }

        /// <summary>
        /// Starts the connected services, sends the attachments kept for later and greets the
        /// driver.
        /// </summary>
        private async Task WelcomeAsync()
        {
            await App.InitializeConnectedFactoryServicesAsync();
            await ImageHelper.SendPendingImages();

            // Callers reach this only after IsUserConnectedAsync or SetCurrentUser, so a driver is
            // loaded.
            User user = await App.AuthUser.CurrentUserAsync();
            LblBienvenue.Text = $"Bonjour {user.FirstName} {user.LastName}";
            LblMessage.Text = user.Content;
            StackLayoutLogin.IsVisible = false;
            // Also hides the renewal form, since a successful password change comes here.
            StackLayoutRenew.IsVisible = false;
            FrameBienvenue.IsVisible = true;
        }

        /// <summary>
        /// The driver's services are created only while the server answers; without them nothing
        /// can be asked of it.
        /// </summary>
        private async Task<bool> IsOnlineAsync()
        {
            // Called again at each request, so the services appear once the server answers.
            await App.InitializeConnectedAuthFactoryServicesAsync();
            if (App.AuthUser != null)
                return true;

            await DisplayAlert("Erreur réseau", "Vous n'êtes pas connecté\nVeuillez vérifier votre connexion", "Fermer");
            return false;
        }

        private async void BtnConnexionClicked(object sender, EventArgs e)
        {
            // The mail is trimmed; the password is kept as typed.
            var login = new LoginModel() { UserName = EntryMail.Text?.Trim(), Password = EntryPassword.Text };
            if (!MailAddress.IsValid(login.UserName) || !login.IsValid())
            {
                await DisplayAlert("Erreur de saisie", "Veuillez saisir une adresse mail valide et votre mot de passe", "Fermer");
                return;
            }

            // Input is checked first, so bad input never reaches the network.
            if (!await IsOnlineAsync())
                return;

            User user = await App.AuthToken.ConnectByMailAndPasswordAsync(login.UserName, login.Password);
            // Null after any failure, a timeout included; the toast of SendAuthRequestAsync has
            // then already told the cause.
            if (user == null)
            {
                await DisplayAlert("Echec de connexion", "Adresse mail ou mot de passe incorrect", "Fermer");
                return;
            }

            // Set before RenewOrWelcomeAsync, since WelcomeAsync reads the current driver.
            App.AuthUser.SetCurrentUser(user);
            await NotificationHelper.SaveLoggedInNotifications(user);

            await RenewOrWelcomeAsync();
        }

        /// <summary>
        /// Shows the renewal form while the gateway asks for one, else greets the driver.
        /// </summary>
        private async Task RenewOrWelcomeAsync()
        {
            if (await App.AuthUser.CheckIfRenewPassword())
            {
                StackLayoutLogin.IsVisible = false;
                FrameBienvenue.IsVisible = false;
                StackLayoutRenew.IsVisible = true;
                return;
            }

            await WelcomeAsync();
        }

        private void BtnMotDePasseOublieClicked(object sender, EventArgs e)
        {
            // The same button goes from the sign-in form to the request of a new password and back.
            bool forgotten = !StackLayoutMatricule.IsVisible;
            StackLayoutMatricule.IsVisible = forgotten;
            BtnEnvoyerDemande.IsVisible = forgotten;
            StackLayoutPassword.IsVisible = !forgotten;
            BtnConnexion.IsVisible = !forgotten;
        }

        private async void BtnEnvoyerDemandeClicked(object sender, EventArgs e)
        {
            string mail = EntryMail.Text?.Trim();
            if (string.IsNullOrWhiteSpace(EntryMatricule.Text) || !MailAddress.IsValid(mail))
            {
                await DisplayAlert("Erreur de saisie", "Veuillez saisir votre matricule et une adresse mail valide", "Fermer");
                return;
            }

            if (!await IsOnlineAsync())
                return;

            if (await App.AuthUser.AskForNewPassword(EntryMatricule.Text.Trim(), mail))
            {
                await DisplayAlert("Mot de passe oublié", "Un nouveau mot de passe vous a été envoyé", "OK");
                // Runs the toggle again to return to the sign-in form; the shared mail entry stays
                // filled.
                BtnMotDePasseOublieClicked(sender, e);
            }
            else
            {
                await DisplayAlert("Mot de passe oublié", "Aucun conducteur ne correspond à ce matricule et cette adresse mail", "Fermer");
            }
        }

        private async void BtnChangePasswordClicked(object sender, EventArgs e)
        {
            // Null entries become empty text, so a missing new password is refused by
            // ChangePassword's check; the order is confirmation, old, new, as ChangePassword takes
            // them.
            if (await App.AuthUser.ChangePassword(EntryConfirmPassword.Text ?? "", EntryOldPassword.Text ?? "", EntryNewPassword.Text ?? ""))
            {
                await DisplayAlert("Mot de passe", "Votre mot de passe a été modifié", "OK");
                await WelcomeAsync();
            }
            else
            {
                // Shown both for a wrong confirmation checked locally and for any failed request.
                await DisplayAlert("Mot de passe", "Mot de passe non modifié\nVérifiez l'ancien mot de passe et la confirmation", "Fermer");
            }
        }
    }
}
