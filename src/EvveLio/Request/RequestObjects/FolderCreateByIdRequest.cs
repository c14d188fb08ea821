/*
 * Request for the folder/createbyid endpoint, naming a parent by parent_id and the new
 * folder_name; the response returns resource_id, created and already_exists.
 */
namespace EvveLio.Request.RequestObjects
{
    public class FolderCreateByIdRequest : RequestParams<FolderCreateByIdResponse>
    {
        internal override string endPoint
        {
            get { return "folder/createbyid"; }
        }

        public string parent_id { get; set; }
        public string folder_name { get; set; }

        public FolderCreateByIdRequest(string parentId, string folderName)
        {
            parent_id = parentId;
            folder_name = folderName;
        }
    }

    public class FolderCreateByIdResponse
    {
        public string resource_id { get; set; }
        public int created { get; set; }
        public bool already_exists { get; set; }
    }
}
