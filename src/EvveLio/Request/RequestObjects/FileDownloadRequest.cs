using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Gets a download link to the current data of each resource, in the order asked.
    /// </summary>
    public class FileDownloadRequest : RequestParams<FileDownloadResponse>
    {
        internal override string endPoint
        {
            get { return "file/download"; }
        }

        public List<string> resource_ids { get; set; }
    }

    public class FileDownloadResponse
    {
        public List<FileDownloadResponseItem> download_links { get; set; }
    }

    public class FileDownloadResponseItem
    {
        public string link { get; set; }
    }
}
