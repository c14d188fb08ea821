using System;
using System.IO;
using System.Net;
using EvveLio;
using MellaTix.Utilities;
using Newtonsoft.Json;

namespace EvveLio.GridRecovery
{
    /// <summary>
    /// Single instance holding the remote throttle setting that decides which users may use the
    /// grid.
    /// </summary>
    public class Recovery
    {
        public static string CONFIG_URL = "http://grid-config.example/gridbackoff.json";
        private static Recovery _instance;
        public static Recovery Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Only the first of threads that race here sets it, so all get the same instance.
                    System.Threading.Interlocked.CompareExchange(ref _instance, new Recovery(), null);
                }

                return _instance;
            }

        }

        private Config _config;
        private string _lastConfigStr = "";
        private object CONFIG_LOCK = new object();

        private Recovery()
        {

        }

        /// <summary>
        /// Fetches the setting when none is loaded yet, or when it has expired and traffic is below
        /// 100 percent; at 100 every user passes, so an expired setting is kept.
        /// </summary>
        public bool isUserAllowedToUseGrid(long userId)
        {
            
            if (_config == null || (_config.allowed_traffic_percent < 100 && _config.HasExpired))
            {
                getGridConfig();
            }

            // Buckets users by their last two digits, 0 to 99; with 30 percent, user 1234 falls in
            // bucket 34 and is refused. Buckets below the percent pass, so 30 lets 30 buckets in
            // and 0 lets none.
            var bucket = userId % 100;
            return bucket < _config.allowed_traffic_percent;
        }

        public void refreshConfig()
        {
            getGridConfig();
        }

        private void getGridConfig()
        {
            lock (CONFIG_LOCK)
            {
                // Checked again inside the lock, so threads that waited while one fetched do not
                // fetch again.
                if (_config != null && !_config.HasExpired) return;

                var request = WebRequest.Create(CONFIG_URL);
                using (var resp = request.GetResponse())
                using (var stream = resp.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    var configStr = reader.ReadToEnd();    
                    _config = JsonConvert.DeserializeObject<Config>(configStr);
                    var lf = LoggerM.LogFile.GRID_RECOVERY_INIT;
                    // The first config loaded goes to the init log; only a later changed one goes
                    // to the events log.
                    if (!string.IsNullOrEmpty(_lastConfigStr) && _lastConfigStr != configStr)
                    {
                        lf = LoggerM.LogFile.GRID_RECOVERY_EVENTS;
                    }

                    LoggerM.logMessage(configStr, lf);
                    _lastConfigStr = configStr;
                  
                }                
            }
        }

        /// <summary>
        /// Blocks until the current setting expires, then loads the new one; returns at once if
        /// that time has passed.
        /// </summary>
        public void sleepUntilRefresh()
        {
            var sleepInMs = (int)(_config.NextRefreshTime - DateTime.UtcNow).TotalMilliseconds;
            if (sleepInMs < 1) return;

            LoggerM.logMessage(String.Format("GRID DOWN FOR THIS USER - Sleeping for {0}ms until next refresh interval", sleepInMs), LoggerM.LogFile.GRID_RECOVERY);
            // One millisecond past the cut-off fraction, so the setting has expired on waking.
            Sleeper.Sleep(sleepInMs + 1);

            getGridConfig();
            return;
        }
    }
}
