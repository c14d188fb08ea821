// Part of the web API stand-in (see ApiServer.cs): the account, device, report and application
// calls, and the grid back-off file that GridRecovery.Recovery fetches. The licence server is a
// stand-in that refuses every user and device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using EvveLio.Request.Core;
using EvveLio.Request.RequestObjects;
using EvveLio.Request.RequestObjects.Account;
using EvveLio.Request.RequestObjects.Build;
using EvveLio.Request.RequestObjects.Drive;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiStandIn
{
    public partial class ApiServer
    {
        public partial class User
        {
            public List<ExternalDriveListItem> drives = new List<ExternalDriveListItem>();
        }

        // what the device reported: polls, restores, risk files, debug values
        public partial class DeviceState
        {
            public string app_version;
            public double last_poll;
            public List<JObject> restores = new List<JObject>();
            public string ghost_files;
            public Dictionary<string, string> debug = new Dictionary<string, string>();
        }

        // extensions left out of backups by default
        public List<string> defaultExclusions = new List<string> { "tmp", "temp", "bak", "swp", "lock" };
        // the grid back-off setting: users let in by userId % 100, and minutes until it is fetched again
        public int gridTrafficPercent = 100, gridRefreshInterval = 60;
        int[] gridServed;
        int gridUpdated;
        // latest build number per application (os), and the build given to each os and version
        public Dictionary<string, int> latestBuilds = new Dictionary<string, int>();
        readonly Dictionary<string, int> builds = new Dictionary<string, int>();

        void addAccountRoutes()
        {
            routes["account/usage"] = c =>
            {
                var f = activeFiles(c.user, null);
                return new AccountUsageResponse { bytes = f.Sum(n => n.size), file_count = f.Count };
            };
            routes["device/usage"] = c =>
            {
                var f = activeFiles(c.user, deviceRoot(c.device));
                return new DeviceUsageResponse { bytes = f.Sum(n => n.size), file_count = f.Count };
            };
            routes["account/exclusions"] = c => new AccountDefaultExtensionExclusionsResponse { extensions = defaultExclusions.ToList() };
            routes["account/licence"] = c => new AccountLicenceResponse { licensed = false };
            routes["device/licence"] = c => new DeviceLicenceResponse { licensed = false };
            routes["account/freeupgrade"] = c => new FreeGigUpdateResponse { extended = false };
            routes["device/update"] = c =>
            {
                c.device.name = c.arg<string>("name") ?? "";
                c.device.device_type = c.arg<DeviceType>("device_type");
                return new DeviceUpdateResponse();
            };
            routes["account/devices"] = c => new ListAccountDevicesResponse
            {
                devices = devices.Values.Where(d => d.user == c.user).Select(d => new Device { device_id = d.id, name = d.name, device_type = d.device_type }).ToList()
            };
            routes["device/poll"] = c =>
            {
                c.device.app_version = c.arg<string>("app_version") ?? c.device.app_version;
                c.device.last_poll = microtime();
                return new DevicePollResponse { last_app_version = c.device.app_version };
            };
            routes["device/restorestats"] = c =>
            {
                c.device.restores.Add(c.body);
                return new SendDeviceRestoreStatsResponse();
            };
            routes["device/ghostfiles"] = c =>
            {
                c.device.ghost_files = c.arg<string>("files");
                return null;
            };
            routes["device/debug"] = c =>
            {
                foreach (var k in c.arg<List<DeviceDebugListItem>>("keys") ?? new List<DeviceDebugListItem>()) c.device.debug[k.key] = k.value;
                return null;
            };
            routes["upload/credentials"] = c => new UploadCredentialsResponse { access_key = "ASIA" + random(8), secret_key = random(20), session_token = random(32) };
            routes["account/invites"] = c => new InvitesRemainingResponse { invites_left = c.user.invites_left };
            // a drive sent again with the same serial is the same drive, its details updated
            routes["drive/create"] = c =>
            {
                string serial = c.arg<string>("serial");
                var d = c.user.drives.FirstOrDefault(x => serial != null && x.serial == serial);
                if (d == null)
                {
                    d = new ExternalDriveListItem { drive_id = newId("dr"), serial = serial };
                    d.root_resource_id = addNode(c.user, null, d.drive_id, true, DataSet.backup).id;
                    c.user.drives.Add(d);
                }
                d.name = c.arg<string>("name");
                d.size = c.arg<long>("size");
                return new ExternalDriveCreateResponse { drive_id = d.drive_id, root_resource_id = d.root_resource_id };
            };
            routes["drive/list"] = c => JObject.FromObject(new ExternalDriveListResponse { drives = c.user.drives });
            routes["application/version"] = c =>
            {
                string app = c.arg<string>("application") ?? "";
                int latest;
                bool newer = latestBuilds.TryGetValue(app, out latest) && c.arg<int>("build_no") < latest;
                return new CheckForUpdateResponse { update_available = newer, upgrade_link = newer ? baseUrl + "download/" + app + "/" + latest : null };
            };
            routes["application/build"] = c =>
            {
                string os = c.arg<string>("os") ?? "", key = os + "/" + c.arg<string>("version_no");
                int build;
                if (c.arg<bool>("new_build"))
                {
                    latestBuilds.TryGetValue(os, out build);
                    builds[key] = latestBuilds[os] = ++build;
                }
                else if (!builds.TryGetValue(key, out build)) throw new ApiException(404, "no build for " + key);
                return new ApplicationBuildResult { build_no = build };
            };
            rawRoutes["gridbackoff.json"] = (ctx, rest) =>
            {
                string json;
                lock (stateLock)
                {
                    // last_updated moves only when the setting changes
                    if (gridServed == null || gridServed[0] != gridTrafficPercent || gridServed[1] != gridRefreshInterval)
                    {
                        gridServed = new[] { gridTrafficPercent, gridRefreshInterval };
                        gridUpdated = (int)microtime();
                    }
                    json = JsonConvert.SerializeObject(new { allowed_traffic_percent = gridServed[0], refresh_interval = gridServed[1], last_updated = gridUpdated });
                }
                write(ctx, 200, json);
            };
        }

        // the user's active files, all of them or those under a root folder
        List<Node> activeFiles(User u, string root)
        {
            return nodes.Values.Where(n => n.user == u && !n.folder && n.state == ResourceStatus.active && (root == null || within(n, root))).ToList();
        }

        // fresh temporary credential text
        static string random(int bytes)
        {
            var b = new byte[bytes];
            using (var r = RandomNumberGenerator.Create()) r.GetBytes(b);
            return BitConverter.ToString(b).Replace("-", "");
        }
    }
}
