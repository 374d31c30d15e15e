using System.Net.Http;
using Peldaria.Droid;
using Peldaria.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(WfOsFactory))]
namespace Peldaria.Droid
{
    /// <summary>
    /// HTTP handler and client for the gateway calls, and the Android error log.
    /// </summary>
    public class WfOsFactory : IWfOsFactory
    {
        public HttpClientHandler WfOsHttpClientHandler()
        {
            return new HttpClientHandler();
        }

        public HttpClient WfOsHttpClient(HttpClientHandler clientHandler)
        {
            return new HttpClient(clientHandler, false);
        }

        public void WfOsLogError(string msg)
        {
            Android.Util.Log.Error("Peldaria", msg);
        }
    }
}
