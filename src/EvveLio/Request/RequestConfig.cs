namespace EvveLio.Request
{
    /// <summary>
    /// Process-wide settings of every request: the app key, the protocol and the server host.
    /// </summary>
    public static class RequestConfig
    {
        public static string AppKey = "";
        public static string Protocol = "https";
        public static string Host = "localhost";
    }
}
