using System.IO;
using ApiStandIn;
using EvveLio.Request;
using EvveLio.Request.RequestObjects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvveLio.Tests
{
    // one web API stand-in for the whole run; the library is pointed at it
    static class TestServer
    {
        static ApiServer _server;

        public static ApiServer server
        {
            get
            {
                if (_server == null)
                {
                    _server = new ApiServer();
                    _server.start();
                }
                RequestConfig.Host = _server.host;
                return _server;
            }
        }

        // a Client signed in as the caller would: user name, device id, app secret
        public static Client signedIn(string user, DataSet dataset = DataSet.backup)
        {
            var c = new Client("", "app", Path.GetTempPath(), dataset, false, "", "http");
            RequestConfig.Host = server.host;
            c.username = user;
            c.deviceId = "device-" + user;
            c.getAuthToken("app secret", 1);
            c.userId = c.getAccountDetails().user_id;
            return c;
        }
    }
}
