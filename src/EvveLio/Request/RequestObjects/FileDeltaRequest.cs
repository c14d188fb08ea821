using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Gets, per file, a link to a delta that turns the version with the given checksum and sighash
    /// into the current one.
    /// </summary>
    public class FileDeltaRequest : RequestParams<FileDeltaResponse>
    {
        internal override string endPoint
        {
            get { return "file/delta"; }
        }

        public List<FileDeltaRequestItem> files { get; set; }

        public FileDeltaRequest(List<FileDeltaRequestItem> files)
        {
            this.files = files;
        }
    }

    public class FileDeltaRequestItem
    {
        public string resource_id { get; set; }
        public string checksum { get; set; }
        public string sighash { get; set; }

        public FileDeltaRequestItem(string resourceId, string checksum, string sighash)
        {
            resource_id = resourceId;
            this.checksum = checksum;
            this.sighash = sighash;
        }
    }

    public class FileDeltaResponse
    {
        public List<FileDeltaResponseItem> download_links { get; set; }
    }

    public class FileDeltaResponseItem
    {
        public string link { get; set; }
    }
}
