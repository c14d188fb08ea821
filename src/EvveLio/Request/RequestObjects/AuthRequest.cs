namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Signs in a user on a device and gets an access token; the only request that hands the token
    /// secret to the server, which checks later signatures with it.
    /// </summary>
    public class AuthRequest : RequestParams<AuthResponse>
    {
        internal override string endPoint
        {
            get { return "auth/token"; }
        }

        internal override bool sendsTokenSecret
        {
            get { return true; }
        }

        public string username { get; set; }
        public string app_secret { get; set; }
        public string app_key { get; set; }
        public string device_name { get; set; }
        public string device_id { get; set; }
        public long partner_id { get; set; }

        public AuthRequest(string username, string appSecret, string appKey, string deviceName, string deviceId, long partnerId)
        {
            this.username = username;
            app_secret = appSecret;
            app_key = appKey;
            device_name = deviceName;
            device_id = deviceId;
            partner_id = partnerId;
        }
    }

    public class AuthResponse
    {
        public string token { get; set; }
    }
}
