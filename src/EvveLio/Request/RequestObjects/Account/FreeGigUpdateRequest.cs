namespace EvveLio.Request.RequestObjects.Account
{
    /// <summary>
    /// Asks for the trial to be extended; the application time goes with it in execute's appTime.
    /// </summary>
    public class FreeGigUpdateRequest : RequestParams<FreeGigUpdateResponse>
    {
        internal override string endPoint
        {
            get { return "account/freeupgrade"; }
        }

        public string verify { get; set; }

        public FreeGigUpdateRequest(string verify)
        {
            this.verify = verify;
        }
    }

    public class FreeGigUpdateResponse
    {
        public bool extended { get; set; }
    }
}
