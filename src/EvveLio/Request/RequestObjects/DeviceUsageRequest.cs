namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Gets the space (bytes) and number of files the signed-in device's active files take.
    /// </summary>
    public class DeviceUsageRequest : RequestParams<DeviceUsageResponse>
    {
        internal override string endPoint
        {
            get { return "device/usage"; }
        }
    }

    public class DeviceUsageResponse
    {
        public long bytes { get; set; }
        public long file_count { get; set; }
    }
}
