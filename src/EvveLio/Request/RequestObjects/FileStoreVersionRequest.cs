/*
 * Sends a batch of file versions to file/storeversion: RequestParams.execute serializes files and
 * dataset under those property names as the JSON body. Each item ties a version to a file
 * resource, its size, checksum and sighash, and the backup session and bucket it belongs to. The
 * answer's files list reports each item by resource_id, with its own error.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Stores new versions of files: a whole-file version points at its data key; a delta version
    /// names the delta's data, the base it applies to (old checksum and sighash) and the result.
    /// </summary>
    public class FileStoreVersionRequest : RequestParams<FileStoreVersionResponse>
    {
        internal override string endPoint
        {
            get { return "file/storeversion"; }
        }

        public List<FileStoreVersionRequestItem> files { get; set; }
        public DataSet dataset { get; set; }

        public FileStoreVersionRequest(List<FileStoreVersionRequestItem> files, DataSet dataset)
        {
            this.files = files;
            this.dataset = dataset;
        }
    }

    public class FileStoreVersionRequestItem
    {
        public string ikey { get; set; }
        public string resource_id { get; set; }
        public bool is_delta { get; set; }
        public string delta_checksum { get; set; }
        public string delta_sighash { get; set; }
        public string old_checksum { get; set; }
        public string old_sighash { get; set; }
        public long size { get; set; }
        public string checksum { get; set; }
        public string sighash { get; set; }
        public string backup_id { get; set; }
        public string bucket { get; set; }

        /// <summary>
        /// Twelve positional arguments, most of them strings: swapping deltaChecksum and
        /// oldChecksum, for example, still compiles, so callers must keep this order.
        /// </summary>
        public FileStoreVersionRequestItem(string ikey, string resourceId, bool isDelta, string deltaChecksum, string deltaSighash,
                                           string oldChecksum, string oldSighash, long size, string checksum, string sighash,
                                           string backupId, string bucket)
        {
            this.ikey = ikey;
            resource_id = resourceId;
            is_delta = isDelta;
            delta_checksum = deltaChecksum;
            delta_sighash = deltaSighash;
            old_checksum = oldChecksum;
            old_sighash = oldSighash;
            this.size = size;
            this.checksum = checksum;
            this.sighash = sighash;
            backup_id = backupId;
            this.bucket = bucket;
        }
    }

    public class FileStoreVersionResponse
    {
        public List<FileStoreVersionResponseItem> files { get; set; }
    }

    public class FileStoreVersionResponseItem
    {
        public string resource_id { get; set; }
        /// <summary>
        /// Set on an item that failed. It is separate from the envelope error that execute turns
        /// into an ApiException, so callers must check each item.
        /// </summary>
        public Error error { get; set; }
    }
}
