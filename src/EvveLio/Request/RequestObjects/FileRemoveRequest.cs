/*
 * Sends file/remove a DataSet, the register_sync flag and one FileRemoveRequestItem per resource
 * id, all set through the constructors. The answer lists each resource_id with its own Error, so
 * outcomes must be read per item as well as from the envelope's error.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Marks files deleted; register_sync records the deletions as sync change events.
    /// </summary>
    public class FileRemoveRequest : RequestParams<FileRemoveResponse>
    {
        internal override string endPoint
        {
            get { return "file/remove"; }
        }

        public DataSet dataset { get; set; }
        public bool register_sync { get; set; }
        public List<FileRemoveRequestItem> files { get; set; }

        public FileRemoveRequest(DataSet dataset, bool registerSync, List<FileRemoveRequestItem> files)
        {
            this.dataset = dataset;
            register_sync = registerSync;
            this.files = files;
        }
    }

    public class FileRemoveRequestItem
    {
        public string resource_id { get; set; }

        public FileRemoveRequestItem(string resourceId)
        {
            resource_id = resourceId;
        }
    }

    public class FileRemoveResponse
    {
        public List<FileRemoveResponseItem> files { get; set; }
    }

    public class FileRemoveResponseItem
    {
        public string resource_id { get; set; }
        /// <summary>
        /// Outcome for this resource alone; code 200 on success.
        /// </summary>
        public Error error { get; set; }
    }
}
