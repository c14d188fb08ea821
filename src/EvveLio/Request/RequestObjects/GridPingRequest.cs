namespace EvveLio.Request.RequestObjects
{
    public class GridPingRequest : RequestParams<GridPingResponse>
    {
        internal override string endPoint
        {
            get { return "grid/ping"; }
        }
    }

    /// <summary>
    /// The server's time in seconds since the epoch, with a fraction.
    /// </summary>
    public class GridPingResponse
    {
        public double server_time { get; set; }
    }
}
