/*
 * Sets up Shell navigation: loads the XAML, registers detail pages as routes named after their
 * types, makes the Android window resize for the soft keyboard, then opens on a bottom tab.
 */
using Peldaria.Views;
using Xamarin.Forms;

namespace Peldaria
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            // Must run first, since it creates BottomTab, which is read below.
            InitializeComponent();
            // Each route string is the class name, so navigating to nameof(VehiclePage) resolves
            // here.
            Routing.RegisterRoute(nameof(VehiclePage), typeof(VehiclePage));
            Routing.RegisterRoute(nameof(InfosPage), typeof(InfosPage));
            Routing.RegisterRoute(nameof(KmsPage), typeof(KmsPage));
            Routing.RegisterRoute(nameof(SendPJPage), typeof(SendPJPage));
            Routing.RegisterRoute(nameof(NotificationsPage), typeof(NotificationsPage));
            Routing.RegisterRoute(nameof(InfosPage), typeof(InfosPage));
            
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);


            // Index 2 selects the third tab, so BottomTab needs at least three items.
            CurrentItem = BottomTab.Items[2];
        }
    }
}
