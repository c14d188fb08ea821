namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// An outcome code (200 on success) and its message.
    /// </summary>
    public class Error
    {
        public int code { get; set; }
        public string message { get; set; }
    }
}
