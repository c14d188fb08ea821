/*
 * The check that follows FileQueueVersionRequest: each queued version is named again by
 * resource_id and checksum and sent to file/validateversion. Answer items carry only resource_id
 * and a valid flag, with no checksum or ikey, so results are matched to what was sent by resource
 * id.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects.File
{
    /// <summary>
    /// Asks, per queued version (resource and checksum), whether the server's check of it passed.
    /// </summary>
    public class FileValidateVersionRequest : RequestParams<FileValidateVersionResponse>
    {
        internal override string endPoint
        {
            get { return "file/validateversion"; }
        }

        public List<FileValidateVersionRequestItem> files { get; set; }
    }

    public class FileValidateVersionRequestItem
    {
        public string resource_id { get; set; }
        public string checksum { get; set; }
    }

    public class FileValidateVersionResponse
    {
        public List<FileValidateVersionResponseItem> files { get; set; }
    }

    public class FileValidateVersionResponseItem
    {
        public string resource_id { get; set; }
        public bool valid { get; set; }
    }
}
