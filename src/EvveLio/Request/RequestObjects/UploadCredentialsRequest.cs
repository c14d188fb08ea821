/*
 * Asks upload/credentials for a temporary S3 key pair. The session_token must go with access_key
 * and secret_key on every call they sign.
 */
namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Gets temporary S3 credentials for uploading.
    /// </summary>
    public class UploadCredentialsRequest : RequestParams<UploadCredentialsResponse>
    {
        internal override string endPoint
        {
            get { return "upload/credentials"; }
        }
    }

    public class UploadCredentialsResponse
    {
        public string access_key { get; set; }
        public string secret_key { get; set; }
        public string session_token { get; set; }
    }
}
