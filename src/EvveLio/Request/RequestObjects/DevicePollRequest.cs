namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Tells the server the device is alive and which application version it runs.
    /// </summary>
    public class DevicePollRequest : RequestParams<DevicePollResponse>
    {
        internal override string endPoint
        {
            get { return "device/poll"; }
        }

        public string app_version { get; set; }

        public DevicePollRequest(string appVersion)
        {
            app_version = appVersion;
        }
    }

    // the version on record for the device, this poll's included
    public class DevicePollResponse
    {
        public string last_app_version { get; set; }
    }
}
