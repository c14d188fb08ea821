/*
 * Asks account/invites how many invitations the user with user_id has left; the count comes back
 * as invites_left.
 */
namespace EvveLio.Request.RequestObjects
{
    public class InvitesRemainingRequest : RequestParams<InvitesRemainingResponse>
    {
        internal override string endPoint
        {
            get { return "account/invites"; }
        }

        public long user_id { get; set; }

        public InvitesRemainingRequest(long userId)
        {
            user_id = userId;
        }
    }

    public class InvitesRemainingResponse
    {
        public int invites_left { get; set; }
    }
}
