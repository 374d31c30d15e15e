/*
 * Contract supplying an HttpClientHandler, an HttpClient built on that handler, and error logging.
 */
using System.Net.Http;

namespace Peldaria.Interfaces
{
    public interface IWfOsFactory
    {
        HttpClientHandler WfOsHttpClientHandler();
        HttpClient WfOsHttpClient(HttpClientHandler clientHandler);
        void WfOsLogError(string msg);
    }
}
