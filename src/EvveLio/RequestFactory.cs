/*
 * Every WebRequest is built here, and execute calls this again on each retry.
 */
using System.Net;

namespace EvveLio
{
    public static class RequestFactory
    {
        public static WebRequest create(string url)
        {
            return WebRequest.Create(url);
        }
    }
}
