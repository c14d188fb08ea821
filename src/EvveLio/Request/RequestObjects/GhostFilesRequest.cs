namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Reports the device's risk (ghost) files; the answer carries nothing the caller reads.
    /// </summary>
    public class GhostFilesRequest : RequestParams<object>
    {
        internal override string endPoint
        {
            get { return "device/ghostfiles"; }
        }

        public string files { get; set; }

        public GhostFilesRequest(string files)
        {
            this.files = files;
        }
    }
}
