using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects.Account
{
    /// <summary>
    /// Gets the file extensions left out of backups by default.
    /// </summary>
    public class AccountDefaultExtensionExclusionRequest : RequestParams<AccountDefaultExtensionExclusionsResponse>
    {
        internal override string endPoint
        {
            get { return "account/exclusions"; }
        }
    }

    public class AccountDefaultExtensionExclusionsResponse
    {
        public List<string> extensions { get; set; }
    }
}
