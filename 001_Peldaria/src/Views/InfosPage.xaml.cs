/*
 * Shows the app's version, build and the request counters kept by AppStats for the Auth and Mobi
 * categories on this page. The page is its own BindingContext, so the IsRefreshing property and
 * RefreshCommand can be bound from XAML. RefreshAppStats is run when the page appears and by the
 * command. The title shows whether the current user is connected, and the logout button clears
 * stored tokens and ends the process.
 */
using Peldaria.Models;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Peldaria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfosPage : ContentPage
    {
        /// <summary>
        /// Guard flag that stops RefreshAppStats from running again while a refresh is already
        /// under way.
        /// </summary>
        private bool _isRefreshing;

        public InfosPage()
        {
            InitializeComponent();
            _isRefreshing = false;
            // Binding to the page itself lets XAML bindings to IsRefreshing and RefreshCommand
            // find these members.
            BindingContext = this;
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;

                // Raises change notification so that views bound to IsRefreshing see the new
                // value.
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
 
        /// <summary>
        /// Because this is an expression-bodied property, each read of the getter creates a new
        /// Command.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () => await RefreshAppStats());

        public async Task RefreshAppStats()
        {
            // A call made while the flag is already set does nothing and returns.
            if (false == IsRefreshing)
            {
                IsRefreshing = true;
                
                lblInfoAuthDiags.Text = string.Format(
                    "Auth Reqs:{0} OKs:{1} TOs:{2} Exceps:{3}",
                    AppStats.Value(AppStats.AppStatsCategory.Auth, AppStats.AppStatsCounterType.Request),
                    AppStats.Value(AppStats.AppStatsCategory.Auth, AppStats.AppStatsCounterType.Okay),
                    AppStats.Value(AppStats.AppStatsCategory.Auth, AppStats.AppStatsCounterType.Timedout),
                    AppStats.Value(AppStats.AppStatsCategory.Auth, AppStats.AppStatsCounterType.Exceptioned)
                    );

                lblInfoGwDiags.Text = string.Format(
                    "Mobi Reqs:{0} OKs:{1} TOs:{2} Exceps:{3}",
                    AppStats.Value(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Request),
                    AppStats.Value(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Okay),
                    AppStats.Value(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Timedout),
                    AppStats.Value(AppStats.AppStatsCategory.Mobi, AppStats.AppStatsCounterType.Exceptioned)
                    );

                IsRefreshing = false;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            lblInfoVersion.Text = "Version : " + VersionTracking.CurrentVersion;
            lblInfoBuild.Text = "Build : " + VersionTracking.CurrentBuild;

            await RefreshAppStats();

            // The title is "Infos" only when AuthUser is non-null and reports that it is
            // connected. The null check short-circuits before the await is reached.
            Title =
            (
                null != App.AuthUser 
                && true == await App.AuthUser.IsUserConnectedAsync()
            )
                ? "Infos" : "Infos (Hors-Ligne)";
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            await App.AuthToken.RemoveAllJWTokensAsync();
            await DisplayAlert("Déconnexion", "Déconnecté avec succès\nL'application va maintenant se fermer", "OK");
            // Runs only after the alert is dismissed, so all tokens are already removed when the
            // process is killed.
            Process.GetCurrentProcess().Kill();
        }

        void Button_InfosClicked(object sender, EventArgs e)
        {
            // Dims both diagnostic labels to half opacity, and nothing in this page sets them
            // back.
            lblInfoAuthDiags.Opacity = 0.5;
            lblInfoGwDiags.Opacity = 0.5;
        }

    }
}
