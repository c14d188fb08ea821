/*
 * Asks folder/details for the folders with the given resource ids. The answer's folder_data holds
 * FolderDetail entries, which convertToChangeLogItem can turn into change events.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    public class FolderDetailsRequest : RequestParams<FolderDetailsResponse>
    {
        internal override string endPoint
        {
            get { return "folder/details"; }
        }

        public List<string> resource_ids { get; set; }

        public FolderDetailsRequest(List<string> resourceIds)
        {
            resource_ids = resourceIds;
        }
    }

    public class FolderDetailsResponse
    {
        public List<FolderDetail> folder_data { get; set; }
    }
}
