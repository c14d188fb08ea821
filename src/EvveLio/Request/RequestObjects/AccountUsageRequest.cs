namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Gets the space (bytes) and number of files the user's active files take.
    /// </summary>
    public class AccountUsageRequest : RequestParams<AccountUsageResponse>
    {
        internal override string endPoint
        {
            get { return "account/usage"; }
        }
    }

    public class AccountUsageResponse
    {
        public long bytes { get; set; }
        public long file_count { get; set; }
    }
}
