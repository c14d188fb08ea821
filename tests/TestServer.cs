using System;
using System.IO;
using ApiStandIn;
using EvveLio.Request;
using EvveLio.Request.RequestObjects;
using EvveLio.Utilities;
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

        // the bytes uploaded as a file of that name under the folder, as a caller does; its id
        public static string upload(Client c, string parent, string name, byte[] data)
        {
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, name);
            File.WriteAllBytes(path, data);
            string md5 = FileManager.getMD5FromByteArray(data);
            FileStoreResponseItem stored = c.uploadFile(path, parent, md5, md5, data.Length);
            Assert.Equal(200, stored.error.code);
            return stored.resource_id;
        }
    }
}
