/*
 * Sends one restore's totals to device/restorestats. The file and byte counts are longs, so values
 * past 2^31 fit, and the answer carries no fields.
 */
using System;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Reports a restore: how many files and bytes, when, whether it was full, and from which device.
    /// </summary>
    public class SendDeviceRestoreStatsRequest : RequestParams<SendDeviceRestoreStatsResponse>
    {
        internal override string endPoint
        {
            get { return "device/restorestats"; }
        }

        public long files_restored { get; set; }
        public long bytes_restored { get; set; }
        /// <summary>
        /// By default Json.NET writes a DateTime as ISO 8601 text: a local time carries its offset
        /// and a UTC time ends in Z, so callers should pass the same kind for both times.
        /// </summary>
        public DateTime start_time { get; set; }
        public DateTime end_time { get; set; }
        public bool full_restore { get; set; }
        public string device_id { get; set; }

        public SendDeviceRestoreStatsRequest(long filesRestored, long bytesRestored, DateTime startTime, DateTime endTime,
                                             bool fullRestore, string deviceId)
        {
            files_restored = filesRestored;
            bytes_restored = bytesRestored;
            start_time = startTime;
            end_time = endTime;
            full_restore = fullRestore;
            device_id = deviceId;
        }
    }

    public class SendDeviceRestoreStatsResponse
    {
    }
}
