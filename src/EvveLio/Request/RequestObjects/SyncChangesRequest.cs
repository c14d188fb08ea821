namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Gets at most limit change events of the sync dataset at or after from (seconds since the
    /// epoch).
    /// </summary>
    public class SyncChangesRequest : RequestParams<SyncChangesResponse>
    {
        internal override string endPoint
        {
            get { return "sync/changes"; }
        }

        public double from { get; set; }
        public int limit { get; set; }

        public SyncChangesRequest(double from, int limit)
        {
            this.from = from;
            this.limit = limit;
        }
    }

    public class SyncChangesResponse
    {
        public ChangeLog events { get; set; }
    }
}
