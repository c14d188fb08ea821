namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Where a blob goes: its bucket and key, and the signed URL the bytes are PUT to.
    /// </summary>
    public class GoogleSignedUpload
    {
        public string bucket { get; set; }
        public string key { get; set; }
        public string url { get; set; }
    }
}
