/*
 * Shows a contacts page that is filled once, when the page appears while a user is connected, by
 * grouping the fetched contact entries by role into one view model per role. Tapping a label
 * either dials its trimmed text or copies it to the clipboard through ContactHelper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Peldaria.Services;
using Peldaria.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Peldaria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmergencyPage : ContentPage
    {
        public EmergencyPage()
        {
            InitializeComponent();
            ContactBook =   new ObservableCollection<ContactInformationsViewModel>();
            // The page is its own binding context, so XAML bindings resolve against ContactBook.
            BindingContext = this;
        }

        public ObservableCollection<ContactInformationsViewModel> ContactBook  { get; private set; }

        /// <summary>
        /// The sender must be a Label, or the cast throws.
        /// </summary>
        private async void CallFleetManager(object sender, EventArgs e)
        {
            await ContactHelper.CallFleetManager(((Label)sender).Text.Trim());
        }
            
        private async void CopyToClipboard(object sender, EventArgs e)
        {
            await ContactHelper.CopyToClipboard(((Label)sender).Text.Trim());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Without a user, a connection or a contact service, only the offline title is set and
            // the existing list is kept.
            if (App.AuthUser == null || !(await App.AuthUser.IsUserConnectedAsync()) || App.ContactInfo == null)
            {
                Title = "Contacts Utiles (Hors-Ligne)";
            }
            else
            {
                Title = "Contacts Utiles";

                // The list loads only once; if the fetch returns nothing, the list stays empty and
                // loading is retried on the next appearance.
                if (!ContactBook.Any())
                {
                    IList<ContactInformations> ContactInformations = (await App.ContactInfo.GetContactInformationsAsync());
                    Dictionary<Role, List<ContactInformations>> tempContactInfo = new Dictionary<Role, List<ContactInformations>>();

                    foreach (var contactInfo in ContactInformations)
                    {
                        Role tempRole = contactInfo.GetRole();
                        if (!tempContactInfo.ContainsKey(tempRole))
                            tempContactInfo.Add(tempRole, new List<ContactInformations>());

                        tempContactInfo[tempRole].Add(contactInfo);
                    }

                    var tempContactBook = new ObservableCollection<ContactInformationsViewModel>();

                    foreach (var role in tempContactInfo)
                    {
                        // A role's list is created only when an entry is added to it, so First()
                        // never sees an empty list; the heading is taken from that first entry.
                        string roleName = role.Value.First().RoleDescription;

                        // Contacts within a role are sorted by ascending RankOrder, so ranks 3 and
                        // 1 become 1, 3.
                        tempContactBook.Add(new ContactInformationsViewModel(roleName, role.Value.OrderBy(c => c.RankOrder).ToList()));
                    }

                    UpdateContactBook(tempContactBook);
                }
            }
        }

        void UpdateContactBook(ObservableCollection<ContactInformationsViewModel> data)
        {
            // The ContactBook setter raises no change notification, so the binding is removed and
            // set again to make ItemsSource pick up the new collection.
            _contactBook.RemoveBinding(ItemsView.ItemsSourceProperty);
            ContactBook = data;
            _contactBook.SetBinding(ItemsView.ItemsSourceProperty, nameof(ContactBook));
        }
    }
}
