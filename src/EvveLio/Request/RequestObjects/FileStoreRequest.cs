/*
 * Registers data as file resources with file/store. Each FileStoreItem gives the file name, parent
 * folder, size, checksum and sighash. The request carries a DataSet enum while each item repeats
 * the data set as a string, so the two should agree. Program gets a FileStoreResponseItem from
 * client.uploadFile and passes its resource_id to downloadResource.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Creates file resources pointing at data already on the server; a name already taken in the
    /// parent answers 412 in its item, with that file's resource_id.
    /// </summary>
    public class FileStoreRequest : RequestParams<FileStoreResponse>
    {
        internal override string endPoint
        {
            get { return "file/store"; }
        }

        public List<FileStoreItem> files { get; set; }
        public DataSet dataset { get; set; }

        public FileStoreRequest(List<FileStoreItem> files, DataSet dataset)
        {
            this.files = files;
            this.dataset = dataset;
        }
    }

    public class FileStoreItem
    {
        /// <summary>
        /// FileStoreResponseItem carries no ikey, so answers can only be paired with items by
        /// resource_id or by order.
        /// </summary>
        public string ikey { get; set; }
        public string file_name { get; set; }
        public string parent_id { get; set; }
        public long size { get; set; }
        public string checksum { get; set; }
        public string sighash { get; set; }
        // "backup" or "sync"
        public string dataset { get; set; }
        public string file_path { get; set; }

        public FileStoreItem(string ikey, string fileName, string parentId, long size, string checksum, string sighash,
                             string dataset, string filePath)
        {
            this.ikey = ikey;
            file_name = fileName;
            parent_id = parentId;
            this.size = size;
            this.checksum = checksum;
            this.sighash = sighash;
            this.dataset = dataset;
            file_path = filePath;
        }
    }

    public class FileStoreResponse
    {
        public List<FileStoreResponseItem> files { get; set; }
    }

    public class FileStoreResponseItem
    {
        public string resource_id { get; set; }
        /// <summary>
        /// On 412 the resource_id belongs to the file already holding that name, so check code
        /// before treating the id as new.
        /// </summary>
        public Error error { get; set; }
    }
}
