/*
 * Tells upload/complete about a batch of finished blob uploads, each with its datakey, bucket,
 * object key, size, checksum and delta flag. The answer carries one operation_result per upload.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Registers uploaded blobs under their data keys.
    /// </summary>
    public class UploadCompleteGoogleRequest : RequestParams<UploadCompleteGoogleResponse>
    {
        internal override string endPoint
        {
            get { return "upload/complete"; }
        }

        public List<UploadCompleteGoogleRequestItem> uploads { get; set; }

        public UploadCompleteGoogleRequest(List<UploadCompleteGoogleRequestItem> uploads)
        {
            this.uploads = uploads;
        }
    }

    public class UploadCompleteGoogleRequestItem
    {
        public string datakey { get; set; }
        public string bucket { get; set; }
        public long size { get; set; }
        public string checksum { get; set; }
        public bool is_delta { get; set; }
        /// <summary>
        /// The object key within bucket, as in GoogleSignedUpload; datakey is the separate name
        /// that a file version points at.
        /// </summary>
        public string key { get; set; }

        public UploadCompleteGoogleRequestItem(string datakey, string bucket, long size, string checksum, bool isDelta, string key)
        {
            this.datakey = datakey;
            this.bucket = bucket;
            this.size = size;
            this.checksum = checksum;
            is_delta = isDelta;
            this.key = key;
        }
    }

    public class UploadCompleteGoogleResponse
    {
        /// <summary>
        /// Its items carry no datakey or key, so they identify an upload only by their place in the
        /// list.
        /// </summary>
        public List<UploadCompleteGoogleResponseItem> upload_results { get; set; }
    }

    public class UploadCompleteGoogleResponseItem
    {
        public OperationResult operation_result { get; set; }
    }
}
