/*
 * Sends whole-file versions to file/queueversion for one DataSet, each named by resource_id with
 * its size, checksum and sighash. Every answer item pairs an ikey and resource_id with its own
 * Error, so outcomes are read item by item rather than from the envelope alone.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Queues whole-file versions for the server to check before storing; FileValidateVersionRequest
    /// then asks whether each passed.
    /// </summary>
    public class FileQueueVersionRequest : RequestParams<FileQueueVersionResponse>
    {
        internal override string endPoint
        {
            get { return "file/queueversion"; }
        }

        public List<FileQueueVersionRequestItem> files { get; set; }
        public DataSet dataset { get; set; }

        public FileQueueVersionRequest(List<FileQueueVersionRequestItem> files, DataSet dataset)
        {
            this.files = files;
            this.dataset = dataset;
        }
    }

    public class FileQueueVersionRequestItem
    {
        /// <summary>
        /// Key of the caller's choosing, matched against FileQueueVersionResponseItem.ikey to pair
        /// each answer with its item.
        /// </summary>
        public string ikey { get; set; }
        public string resource_id { get; set; }
        public long size { get; set; }
        public string checksum { get; set; }
        public string sighash { get; set; }
    }

    public class FileQueueVersionResponse
    {
        public List<FileQueueVersionResponseItem> files { get; set; }
    }

    public class FileQueueVersionResponseItem
    {
        public string ikey { get; set; }
        public string resource_id { get; set; }
        /// <summary>
        /// This version's own outcome; code 200 on success.
        /// </summary>
        public Error error { get; set; }
    }
}
