/*
 * Sends a list of folder ids to folder/remove with the dataset and a register_sync flag. The
 * answer reports each folder by resource_id, with an error where it failed.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Marks folders deleted, each with its subtree; register_sync records the deletions as sync
    /// change events.
    /// </summary>
    public class FolderRemoveRequest : RequestParams<FolderRemoveResponse>
    {
        internal override string endPoint
        {
            get { return "folder/remove"; }
        }

        public DataSet dataset { get; set; }
        public bool register_sync { get; set; }
        public List<FolderRemoveRequestItem> folders { get; set; }

        public FolderRemoveRequest(DataSet dataset, bool registerSync, List<FolderRemoveRequestItem> folders)
        {
            this.dataset = dataset;
            register_sync = registerSync;
            this.folders = folders;
        }
    }

    public class FolderRemoveRequestItem
    {
        public string resource_id { get; set; }

        /// <summary>
        /// Wraps a single id so the JSON body holds objects with a resource_id key rather than bare
        /// strings.
        /// </summary>
        public FolderRemoveRequestItem(string resourceId)
        {
            resource_id = resourceId;
        }
    }

    public class FolderRemoveResponse
    {
        public List<FolderRemoveResponseItem> folders { get; set; }
    }

    public class FolderRemoveResponseItem
    {
        public string resource_id { get; set; }
        public Error error { get; set; }
    }
}
