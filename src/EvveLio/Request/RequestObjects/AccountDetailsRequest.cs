/*
 * Asks account/details, with no parameters, for the account's numeric user id and username; the
 * answer has no other fields.
 */
namespace EvveLio.Request.RequestObjects
{
    public class AccountDetailsRequest : RequestParams<AccountDetailsResponse>
    {
        internal override string endPoint
        {
            get { return "account/details"; }
        }
    }

    public class AccountDetailsResponse
    {
        public long user_id { get; set; }
        public string username { get; set; }
    }
}
