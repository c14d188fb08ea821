namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// A file resource; microtime is its last change in seconds since the epoch, with a fraction.
    /// </summary>
    public class FileDetail
    {
        public string resource_id { get; set; }
        public string name { get; set; }
        public string parent { get; set; }
        public ResourceStatus state { get; set; }
        public string checksum { get; set; }
        public string sighash { get; set; }
        public long size { get; set; }
        public double microtime { get; set; }

        // a deleted file becomes a "delete" event, any other an "add"
        public ChangeLogItem convertToChangeLogItem()
        {
            return new ChangeLogItem
            {
                resource_id = resource_id,
                resource_type = ResourceType.file,
                resource_name = name,
                parent = parent,
                microtime = microtime,
                @event = (state & ResourceStatus.deleted) != 0 ? "delete" : "add"
            };
        }
    }
}
