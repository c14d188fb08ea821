namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Gets the root folders: the signed-in device's backup root and the user's sync root.
    /// </summary>
    public class RootResourcesRequest : RequestParams<RootResourcesResponse>
    {
        internal override string endPoint
        {
            get { return "resource/roots"; }
        }
    }

    public class RootResourcesResponse
    {
        public string device_root { get; set; }
        public string sync_root { get; set; }
    }
}
