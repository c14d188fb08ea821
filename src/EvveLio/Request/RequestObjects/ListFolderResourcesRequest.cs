using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Lists the folders and files in a parent, deleted ones included; the caller may leave out
    /// either kind.
    /// </summary>
    public class ListFolderResourcesRequest : RequestParams<ListFolderResourcesResponse>
    {
        internal override string endPoint
        {
            get { return "folder/list"; }
        }

        public string parent_id { get; set; }
        public bool exclude_files { get; set; }
        public bool exclude_folders { get; set; }
        public bool include_detail { get; set; }

        public ListFolderResourcesRequest(string parentId)
        {
            parent_id = parentId;
        }
    }

    public class ListFolderResourcesResponse
    {
        public List<FolderDetail> folders { get; set; }
        public List<FileDetail> files { get; set; }
    }
}
