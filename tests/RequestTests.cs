using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ApiStandIn;
using EvveLio.Request;
using EvveLio.Request.Core;
using EvveLio.Request.RequestObjects;
using Xunit;

namespace EvveLio.Tests
{
    public class RequestTests
    {
        [Fact]
        public void signedCallsPassAndAWrongSecretIsRefused()
        {
            Client c = TestServer.signedIn("request-user");
            Assert.False(string.IsNullOrEmpty(c.accessToken));
            Assert.True(c.pingGrid().server_time > 1.5e9);
            // The same token with another secret fails signing, which surfaces as an ApiException
            // carrying the HTTP status.
            var e = Assert.Throws<ApiException>(() => new GridPingRequest().execute(c.accessToken, "wrong secret", c.userId));
            Assert.Equal(401, e.code);
        }

        [Fact]
        public void webExceptionsAreRetriedOnlyWhileTheFlagIsSet()
        {
            var spare = new ApiServer();
            try
            {
                RequestConfig.Protocol = "http";
                RequestConfig.Host = spare.host;
                // The spare server has not been started, so nothing answers on its host and a
                // plain request fails.
                Assert.Throws<WebException>(() => new GridPingRequest().execute("", "secret", 0));
                var retried = Task.Run(() => new AuthRequest("retry-user", "app secret", "app", "", "retry-device", 1) { infiniteRetryOnWebException = true }.execute("", "secret", 0));
                Thread.Sleep(1500);
                Assert.False(retried.IsCompleted);
                spare.start();
                Assert.True(retried.Wait(10000));
                Assert.False(string.IsNullOrEmpty(retried.Result.result.token));
            }
            finally
            {
                spare.Dispose();
                // RequestConfig.Host is static, so it is pointed back at the shared server for the
                // tests that follow.
                RequestConfig.Host = TestServer.server.host;
            }
        }
    }
}
