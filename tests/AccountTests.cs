/*
 * Runs xUnit checks of the EvveLio client's account, device, report, drive, build and grid
 * back-off calls against the test server held in TestServer.server. Each test signs in under its
 * own user name through TestServer.signedIn, and the usage tests upload data with
 * TestServer.upload before reading the totals. run sends a request object directly with a client's
 * credentials, so a test can check that the raw request and the matching client method give the
 * same answer. RequestConfig and the Recovery singleton are static and shared across the process,
 * so the order of steps in those tests matters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EvveLio.GridRecovery;
using EvveLio.Request;
using EvveLio.Request.RequestObjects;
using EvveLio.Request.RequestObjects.Build;
using EvveLio.Request.RequestObjects.Drive;
using Xunit;

namespace EvveLio.Tests
{
    public class AccountTests
    {
        // a request class run with the client's credentials
        static T run<T>(Client c, RequestParams<T> r)
        {
            // Gives only the parsed result of the call, so any status or error fields on the
            // execute return value are not checked here.
            return r.execute(c.accessToken, c.tokenSecret, c.userId).result;
        }

        [Fact]
        public void signInKeepsTheTokenAndNeedsAUserName()
        {
            // the token and its signature go over https unless a protocol is given
            new Client("", "app", Path.GetTempPath(), DataSet.backup, false);
            // This reads the static RequestConfig rather than the client, so it checks what the
            // constructor just left there, and the next client's "http" replaces it for the
            // process.
            Assert.Equal("https", RequestConfig.Protocol);
            var c = new Client("", "app", Path.GetTempPath(), DataSet.backup, false, "", "http");
            // The host is set after the second client is built, so the sign-in below goes to the
            // test server over plain http.
            RequestConfig.Host = TestServer.server.host;
            c.deviceId = "device-sign in user";
            // no user name: the client throws before sending
            Assert.Throws<NullReferenceException>(() => c.getAuthToken("app secret", 1));
            // A failed sign-in leaves the token empty rather than partly set.
            Assert.Equal("", c.accessToken);
            c.username = "  sign in user ";
            // The token returned by getAuthToken is the one stored on the client.
            Assert.Equal(c.getAuthToken("app secret", 1), c.accessToken);
            // The leading and trailing spaces given at 439 are gone in the name the server reports
            // back.
            Assert.Equal("sign in user", c.getAccountDetails().username);
        }

        [Fact]
        public void rootResourceIsTheDatasetRootOnceAUserAndDeviceAreSet()
        {
            var c = TestServer.signedIn("roots user");
            long id = c.userId;
            // A user id of 0 counts as unset and makes rootResourceId empty even though the device
            // is set, and a null device does the same at 452.
            c.userId = 0;
            Assert.Equal("", c.rootResourceId);
            c.userId = id;
            c.deviceId = null;
            Assert.Equal("", c.rootResourceId);
            c.deviceId = "device-roots user";
            var roots = run(c, new RootResourcesRequest());
            Assert.NotEqual(roots.device_root, roots.sync_root);
            Assert.Equal(roots.device_root, c.rootResourceId);
            // A second client signed in under the same name gets the same device root, so the root
            // belongs to the account and device rather than to one client object.
            Assert.Equal(roots.device_root, TestServer.signedIn("roots user").rootResourceId);
            Assert.Equal(roots.sync_root, TestServer.signedIn("roots user", DataSet.sync).rootResourceId);
        }

        [Fact]
        public void accountUsageExclusionsAndLicence()
        {
            var c = TestServer.signedIn("usage user");
            var s = TestServer.signedIn("usage user", DataSet.sync);
            TestServer.upload(c, c.rootResourceId, "f.bin", new byte[100]);
            TestServer.upload(s, s.rootResourceId, "f.bin", new byte[50]);
            var usage = c.getAccountUsage();
            // Account usage adds both datasets: 100 backup bytes plus 50 sync bytes is 150, across
            // 2 files.
            Assert.Equal(150, usage.bytes);
            Assert.Equal(2, usage.file_count);
            Assert.Equal(TestServer.server.defaultExclusions, c.getDefaultFileExtensionExclusions().extensions);
            Assert.False(c.getAccountLicence().licensed);
        }

        [Fact]
        public void deviceUsageSettingsDevicesAndLicence()
        {
            var c = TestServer.signedIn("device user");
            TestServer.upload(c, c.rootResourceId, "f.bin", new byte[70]);
            var s = TestServer.signedIn("device user", DataSet.sync);
            TestServer.upload(s, s.rootResourceId, "f.bin", new byte[30]);
            var usage = c.getDeviceUsage();
            // Only the 70 backup bytes count, even though the sync client is signed in as the same
            // device, so device usage leaves out the 30 sync bytes.
            Assert.Equal(70, usage.bytes);
            Assert.Equal(1, usage.file_count);
            Assert.False(c.getDeviceLicence().licensed);

            var laptop = TestServer.signedIn("device user");
            laptop.deviceId = "laptop of device user";
            // The laptop gets a token under its new device id before its settings are sent, and
            // that sign-in adds a second device to the account.
            laptop.getAuthToken("app secret", 1);
            laptop.setDeviceSettings("My laptop", DeviceType.laptop);
            var list = c.getUserDevices().OrderBy(d => d.device_id).ToList();
            // There are two devices rather than three, so the sync client at 481 registered no
            // device of its own.
            Assert.Equal(new[] { "device-device user", "laptop of device user" }, list.Select(d => d.device_id));
            Assert.Equal("My laptop", list[1].name);
            Assert.Equal(DeviceType.laptop, list[1].device_type);
        }

        [Fact]
        public void deviceReportsArePostedAndThePollAnswersFromTheRecord()
        {
            var c = TestServer.signedIn("report user");
            Assert.Equal("1.4.0.18", c.sendDevicePoll().last_app_version);
            // A poll sent with a null argument gives the same version as the client's own poll.
            Assert.Equal("1.4.0.18", run(c, new DevicePollRequest(null)).last_app_version);
            Assert.NotNull(c.sendRestoreStats(3, 300, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow, false, c.deviceId));
            c.sendRiskFiles("a.doc.exe|b.pdf.scr");
            c.sendDeviceDebug(new List<DeviceDebugListItem> { new DeviceDebugListItem { key = "os", value = "mono" } });
            double now = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            // server_time is compared in Unix seconds, from one second before the local clock to
            // 60 seconds after it.
            Assert.InRange(c.pingGrid().server_time, now - 1, now + 60);
            var k1 = c.getS3UploadCredentials();
            var k2 = c.getS3UploadCredentials();
            // Each credentials call returns a new key and session token rather than a cached pair.
            Assert.NotEqual(k1.access_key, k2.access_key);
            Assert.NotEqual(k1.session_token, k2.session_token);
        }

        [Fact]
        public void invitesRemainingAreTheUsersCount()
        {
            Assert.Equal(5, TestServer.signedIn("invites user").getInvitesRemaining());
        }

        [Fact]
        public void freeUpgradeIsNeverExtended()
        {
            Assert.False(TestServer.signedIn("upgrade user").upgradeToFreeAccount(DateTime.UtcNow.Ticks, "verify").extended);
        }

        [Fact]
        public void externalDrivesAreStoredPerUserAndUpdatedBySerial()
        {
            var c = TestServer.signedIn("drive user");
            var a = c.sendExternalDeviceDetails(new ExternalDriveCreateRequest { name = "Backup disk", serial = "SN1", size = 1000 });
            Assert.NotEqual(a.drive_id, c.sendExternalDeviceDetails(new ExternalDriveCreateRequest { name = "Photos", serial = "SN2" }).drive_id);
            // Sending serial SN1 again returns the first drive's id instead of creating a new
            // drive, and its name becomes the new one.
            Assert.Equal(a.drive_id, c.sendExternalDeviceDetails(new ExternalDriveCreateRequest { name = "Renamed", serial = "SN1" }).drive_id);
            var list = c.getExternalDriveList().drives;
            // The renamed drive stays first, so updating a drive keeps its place in the list.
            Assert.Equal(new[] { "Renamed", "Photos" }, list.Select(d => d.name));
            Assert.Equal(a.root_resource_id, list[0].root_resource_id);
            Assert.Empty(TestServer.signedIn("drive other user").getExternalDriveList().drives);
        }

        [Fact]
        public void buildNumbersAndTheUpdateCheck()
        {
            var c = TestServer.signedIn("build user");
            // The random suffix makes the version new on every run, so the first request below
            // registers a fresh build number.
            string version = "9.9." + Guid.NewGuid();
            int n = run(c, new ApplicationBuildRequest("windows", version, true)).build_no;
            // Asking again with false returns the number already stored for that version.
            Assert.Equal(n, run(c, new ApplicationBuildRequest("windows", version, false)).build_no);
            var check = new CheckForUpdateRequest(1, c.userId, 0) { build_no = n - 1 };
            var older = run(c, check);
            Assert.True(older.update_available);
            // A build one below n is offered the upgrade, and the link ends with the platform and
            // the newest build number.
            Assert.EndsWith("/windows/" + n, older.upgrade_link);
            check.build_no = n;
            Assert.False(run(c, check).update_available);
        }

        // Recovery is a process-wide singleton that keeps its setting, and no other test uses it:
        // settings with refresh_interval 0 expire at once, and the one that does not comes last.
        [Fact]
        public void gridBackOffFollowsTheServedSetting()
        {
            var server = TestServer.server;
            // The config URL is set before Instance is used, so every fetch in this test goes to
            // the test server.
            Recovery.CONFIG_URL = server.baseUrl + "gridbackoff.json";
            var r = Recovery.Instance;
            server.gridTrafficPercent = 30;
            server.gridRefreshInterval = 0;
            r.refreshConfig();
            Assert.True(r.isUserAllowedToUseGrid(1229));
            // At 30 percent, 1229 is allowed and 1230 is not. Raising the share to 31 is therefore
            // the only thing that can let 1230 in at 570, which shows the config was fetched
            // again.
            Assert.False(r.isUserAllowedToUseGrid(1230));
            // expired below 100: fetched again
            server.gridTrafficPercent = 31;
            Assert.True(r.isUserAllowedToUseGrid(1230));
            // expired at 100: kept, and sleepUntilRefresh returns at once as its time has passed
            server.gridTrafficPercent = 100;
            Assert.True(r.isUserAllowedToUseGrid(1299));
            server.gridTrafficPercent = 0;
            var watch = Stopwatch.StartNew();
            r.sleepUntilRefresh();
            Assert.InRange(watch.ElapsedMilliseconds, 0, 1000);
            // The server now serves 0, but the kept 100 percent still allows 1299 until
            // refreshConfig fetches the 0.
            Assert.True(r.isUserAllowedToUseGrid(1299));
            r.refreshConfig();
            Assert.False(r.isUserAllowedToUseGrid(1299));
            // not expired: kept
            server.gridRefreshInterval = 60;
            r.refreshConfig();
            server.gridTrafficPercent = 100;
            // The 0 fetched at 583 with a 60 second interval is still current, so the server's new
            // 100 is not fetched and 1250 stays out.
            Assert.False(r.isUserAllowedToUseGrid(1250));
        }
    }
}
