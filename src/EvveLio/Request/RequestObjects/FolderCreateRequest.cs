/*
 * Sends new folders, each named under a parent_id, to folder/create in one POST with the dataset
 * and backup session id. The answer lists a resource_id or an error for each item.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Creates folders under their parents in a dataset; each answer item is matched to its request
    /// item by ikey.
    /// </summary>
    public class FolderCreateRequest : RequestParams<FolderCreateResponse>
    {
        internal override string endPoint
        {
            get { return "folder/create"; }
        }

        public DataSet dataset { get; set; }
        public List<FolderCreateRequestItem> folders { get; set; }
        public string backup_id { get; set; }

        public FolderCreateRequest(DataSet dataset, List<FolderCreateRequestItem> folders, string backupId)
        {
            this.dataset = dataset;
            this.folders = folders;
            backup_id = backupId;
        }
    }

    /// <summary>
    /// Has no constructor, so callers set its three values with an object initializer; a value left
    /// unset is serialized as null.
    /// </summary>
    public class FolderCreateRequestItem
    {
        public string ikey { get; set; }
        public string parent_id { get; set; }
        public string folder_name { get; set; }
    }

    public class FolderCreateResponse
    {
        public List<FolderCreateResponseItem> folders { get; set; }
    }

    public class FolderCreateResponseItem
    {
        public string ikey { get; set; }
        public string resource_id { get; set; }
        public Error error { get; set; }
    }
}
