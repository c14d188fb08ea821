/*
 * Sends a list of data keys to file/startupload and gets back ResumableUploadUrl items. Each item
 * names the datakey it belongs to, so a caller can pair URLs with the keys it sent by that field
 * rather than by their order in the list.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects.File
{
    /// <summary>
    /// Starts a resumable upload per data key (checksum.sighash).
    /// </summary>
    public class FileStartUploadRequest : RequestParams<FileStartUploadResponse>
    {
        internal override string endPoint
        {
            get { return "file/startupload"; }
        }

        public List<string> datakeys { get; set; }

        public FileStartUploadRequest(List<string> datakeys)
        {
            this.datakeys = datakeys;
        }
    }

    public class FileStartUploadResponse
    {
        public List<ResumableUploadUrl> upload_urls { get; set; }
    }

    public class ResumableUploadUrl
    {
        public string datakey { get; set; }
        public string url { get; set; }
    }
}
