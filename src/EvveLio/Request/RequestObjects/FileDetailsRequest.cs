/*
 * Fetches FileDetail records for the given resource ids from file/details. The constructor stores
 * the list it is given, not a copy, and each returned detail can be turned into a ChangeLogItem.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    public class FileDetailsRequest : RequestParams<FileDetailsResponse>
    {
        internal override string endPoint
        {
            get { return "file/details"; }
        }

        public List<string> resource_ids { get; set; }

        public FileDetailsRequest(List<string> resourceIds)
        {
            resource_ids = resourceIds;
        }
    }

    public class FileDetailsResponse
    {
        public List<FileDetail> file_data { get; set; }
    }
}
