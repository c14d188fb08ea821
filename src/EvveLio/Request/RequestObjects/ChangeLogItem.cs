namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// One change to a resource; microtime is seconds since the epoch with a fraction, and event is
    /// "add", "rename", "change" or "delete".
    /// </summary>
    public class ChangeLogItem
    {
        public string resource_id { get; set; }
        public ResourceType resource_type { get; set; }
        public string resource_name { get; set; }
        public string parent { get; set; }
        public double microtime { get; set; }
        public string @event { get; set; }
    }
}
