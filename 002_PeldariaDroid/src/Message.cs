/*
 * Android's IMessage, registered with DependencyService, so alerts such as the failures in
 * AuthToken appear as toasts; the two methods differ only in toast length.
 */
using Android.Widget;
using Peldaria.Droid;
using Peldaria.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Message))]
namespace Peldaria.Droid
{
    /// <summary>
    /// Short and long messages as Android toasts.
    /// </summary>
    public class Message : IMessage
    {
        public void LongAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
        }
    }
}
