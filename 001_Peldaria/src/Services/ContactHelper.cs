/*
 * Static helpers over Xamarin.Essentials: one opens the phone dialer on a number, the other puts
 * text on the clipboard.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Peldaria.Services
{
    /// <summary>
    /// Dials a contact's number or copies a contact's text.
    /// </summary>
    public class ContactHelper
    {
        public static async Task CallFleetManager(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // A device without a dialer throws this, shown as an alert on the main page; other
                // exceptions go to the caller.
                await Application.Current.MainPage.DisplayAlert("Fonctionnalité non supportée", "Erreur : " + fnsEx.Message, "Fermer");
            }
        }

        public static Task CopyToClipboard(string text)
        {
            return Clipboard.SetTextAsync(text);
        }
    }
}
