/*
 * Holds a deserialized grid traffic setting whose age runs from when the object was built, not
 * from last_updated: with refresh_interval 5, it expires five minutes after creation.
 */
using System;

namespace EvveLio.GridRecovery
{
    public class Config
    {
        readonly DateTime _configCreated = DateTime.UtcNow;
        public int allowed_traffic_percent { get; set; }
        public int refresh_interval { get; set; }
        public int last_updated { get; set; }

        public bool HasExpired
        {
            get
            {
                return DateTime.UtcNow > _configCreated.AddMinutes(refresh_interval);
            }
        }
        public DateTime NextRefreshTime
        {
            get
            {
                return _configCreated.AddMinutes(refresh_interval);
            }
        }
    }
}
