/*
 * Loads the stored notifications from the local notification database and shows them newest first,
 * each time the page appears and on pull-to-refresh. The page is its own binding context, so its
 * RefreshCommand and IsRefreshing serve the refresh control. The title marks offline mode when
 * there is no signed-in user or the user is not connected.
 */
using Peldaria.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Peldaria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        public NotificationsPage()
        {
            InitializeComponent();

            // Binding to the page itself lets the XAML reach RefreshCommand and IsRefreshing.
            BindingContext = this;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (App.AuthUser != null && await App.AuthUser.IsUserConnectedAsync())
                Title = "Notifications";
            else
                Title = "Notifications (Hors-Ligne)";

            await GetAllNotifications();
        }
        public async Task GetAllNotifications()
        {
            ListNotifs = await App.NotificationDatabase.GetNotifsAsync();

            ListNotifs.Sort(delegate (Models.Notification notif1, Models.Notification notif2)
            {
                // The arguments are swapped so later dates come first: if notif2 is newer, the
                // result is positive and notif1 sorts after it.
                return DateTime.Compare(notif2.Date, notif1.Date);
            });

            CollectionViewNotifications.ItemsSource = ListNotifs;
        }

        public bool isRefreshing;
        public List<Models.Notification> ListNotifs = new List<Models.Notification>();
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                // Raising the change notice lets the bound refresh view stop its spinner once the
                // value is set back to false.
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }
        public async Task ExecuteRefreshCommand()
        {
            // Any refresh request made while one is already running is ignored.
            if (IsRefreshing)
                return;

            IsRefreshing = true;

            await GetAllNotifications();

            IsRefreshing = false;
        }
        public ICommand RefreshCommand
        {
            // Each read of the property builds a new Command.
            get => new Command(async () =>
            {
                await ExecuteRefreshCommand();
            });
        }
    }
}
