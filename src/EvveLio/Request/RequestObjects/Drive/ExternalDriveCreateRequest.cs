namespace EvveLio.Request.RequestObjects.Drive
{
    /// <summary>
    /// Registers an external drive the caller describes; the answer gives it an id and a root folder.
    /// </summary>
    public class ExternalDriveCreateRequest : RequestParams<ExternalDriveCreateResponse>
    {
        internal override string endPoint
        {
            get { return "drive/create"; }
        }

        public string name { get; set; }
        public string serial { get; set; }
        public long size { get; set; }
    }

    public class ExternalDriveCreateResponse
    {
        public string drive_id { get; set; }
        public string root_resource_id { get; set; }
    }
}
