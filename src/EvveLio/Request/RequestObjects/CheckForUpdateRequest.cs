/*
 * Asks the application/version endpoint whether an update exists for a given partner, user and
 * device, always reporting the platform as windows and the running build from Version.Build; the
 * response gives an update_available flag and an upgrade_link.
 */
using System;

namespace EvveLio.Request.RequestObjects
{
    public class CheckForUpdateRequest : RequestParams<CheckForUpdateResponse>
    {
        internal override string endPoint
        {
            get { return "application/version"; }
        }
        public string application { get; set; }
        public long partner_id { get; set; }
        public long user_id { get; set; }
        public long device_id { get; set; }
        public int build_no { get; set; }

        public CheckForUpdateRequest(long partnerId, long userId, long deviceId)
        {
            application = "windows";
            partner_id = partnerId;
            user_id = userId;
            device_id = deviceId;
            build_no = Version.Build;
        }
    }


    public class CheckForUpdateResponse
    {
        public string upgrade_link { get; set; }
        public bool update_available { get; set; }
    }
}
