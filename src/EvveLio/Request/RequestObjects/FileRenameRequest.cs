/*
 * Renames files in one DataSet through file/rename. Each FileRenameRequestItem pairs a resource_id
 * with its new name, and each answer item returns resource_id, name and an Error, so a caller can
 * compare the name returned with the one it asked for.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    public class FileRenameRequest : RequestParams<FileRenameResponse>
    {
        internal override string endPoint
        {
            get { return "file/rename"; }
        }

        public List<FileRenameRequestItem> files { get; set; }
        public DataSet dataset { get; set; }

        public FileRenameRequest(List<FileRenameRequestItem> files, DataSet dataset)
        {
            this.files = files;
            this.dataset = dataset;
        }
    }

    public class FileRenameRequestItem
    {
        public string resource_id { get; set; }
        public string name { get; set; }

        public FileRenameRequestItem(string resourceId, string name)
        {
            resource_id = resourceId;
            this.name = name;
        }
    }

    public class FileRenameResponse
    {
        public List<FileRenameResponseItem> files { get; set; }
    }

    public class FileRenameResponseItem
    {
        public string resource_id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Per-file outcome; check its code before trusting name.
        /// </summary>
        public Error error { get; set; }
    }
}
