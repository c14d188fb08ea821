/*
 * Sends pairs of id and new name to folder/rename for one dataset. Each answer item repeats the
 * resource_id and a name, with an error where the rename failed.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    public class FolderRenameRequest : RequestParams<FolderRenameResponse>
    {
        internal override string endPoint
        {
            get { return "folder/rename"; }
        }

        public List<FolderRenameRequestItem> folders { get; set; }
        public DataSet dataset { get; set; }

        public FolderRenameRequest(List<FolderRenameRequestItem> folders, DataSet dataset)
        {
            this.folders = folders;
            this.dataset = dataset;
        }
    }

    public class FolderRenameRequestItem
    {
        public string resource_id { get; set; }
        public string name { get; set; }

        public FolderRenameRequestItem(string resourceId, string name)
        {
            resource_id = resourceId;
            this.name = name;
        }
    }

    public class FolderRenameResponse
    {
        public List<FolderRenameResponseItem> folders { get; set; }
    }

    public class FolderRenameResponseItem
    {
        public string resource_id { get; set; }
        public string name { get; set; }
        public Error error { get; set; }
    }
}
