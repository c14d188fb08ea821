using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Asks, per data key (checksum.sighash), whether the server holds the data; where it does not,
    /// the answer carries a signed upload for it.
    /// </summary>
    public class FileDatacheckRequest : RequestParams<FileDatacheckResponse>
    {
        internal override string endPoint
        {
            get { return "file/datacheck"; }
        }

        public List<string> datakeys { get; set; }

        public FileDatacheckRequest(List<string> datakeys)
        {
            this.datakeys = datakeys;
        }
    }

    public class FileDatacheckResponse
    {
        public List<FileDataCheckResponseItem> check_results { get; set; }
    }

    public class FileDataCheckResponseItem
    {
        public bool found { get; set; }
        public GoogleSignedUpload signed { get; set; }
    }
}
