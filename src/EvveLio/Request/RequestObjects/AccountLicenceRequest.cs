/*
 * Asks account/licence whether the account is licensed; the answer holds that one flag.
 */
namespace EvveLio.Request.RequestObjects
{
    public class AccountLicenceRequest : RequestParams<AccountLicenceResponse>
    {
        internal override string endPoint
        {
            get { return "account/licence"; }
        }
    }

    public class AccountLicenceResponse
    {
        public bool licensed { get; set; }
    }
}
