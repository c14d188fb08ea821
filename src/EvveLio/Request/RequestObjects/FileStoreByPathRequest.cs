/*
 * Builds the body for the file/storebypath endpoint: a batch of FileStoreByPathItem entries, each
 * with key, name, size, checksum, signature hash, backup id and path, plus the dataset and a
 * register_sync flag that the constructor sets to false.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EvveLio.Request.RequestObjects
{
    public class FileStoreByPathRequest : RequestParams<FileStoreResponse>
    {
        internal override string endPoint
        {
            get { return "file/storebypath"; }
        }

        /// <summary>
        /// StringEnumConverter sends the dataset as its member name, such as backup, rather than as
        /// its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DataSet dataset { get; set; }

        public List<FileStoreByPathItem> files { get; set; }
        public bool register_sync { get; set; }

        public FileStoreByPathRequest(List<FileStoreByPathItem> files, DataSet dataset)
        {
            this.files = files;
            this.infiniteRetryOnWebException = dataset == DataSet.backup;
            this.dataset = dataset;
            register_sync = false;
            this.infiniteRetryOnWebException = true;
        }
    }

    public class FileStoreByPathItem
    {
        public string ikey { get; set; }
        public string file_name { get; set; }
        public long size { get; set; }
        public string checksum { get; set; }
        public string sighash { get; set; }
        public string backup_id { get; set; }
        public string file_path { get; set; }
        
        public FileStoreByPathItem(string ikey, string file_name, long size, string checksum, string sighash,
                                    string backup_id, string file_path)
        {
            this.ikey = ikey;
            this.file_name = file_name;
            this.size = size;
            this.checksum = checksum;
            this.sighash = sighash;
            // An empty backup_id becomes null, so empty and null input both serialize as null.
            this.backup_id = String.IsNullOrEmpty(backup_id) ? null : backup_id;
            this.file_path = file_path;
        }
    }
}
