namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Gets the resources deleted since this device's last call of it.
    /// </summary>
    public class DeviceIgnoreRequest : RequestParams<DeviceIgnoreResponse>
    {
        internal override string endPoint
        {
            get { return "device/ignore"; }
        }
    }

    public class DeviceIgnoreResponse
    {
        public string[] resource_ids { get; set; }
    }
}
