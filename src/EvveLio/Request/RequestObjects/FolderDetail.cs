namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// A folder resource; microtime is its last change in seconds since the epoch, with a fraction.
    /// </summary>
    public class FolderDetail
    {
        public string resource_id { get; set; }
        public string folder_name { get; set; }
        public string parent { get; set; }
        public ResourceStatus state { get; set; }
        public double microtime { get; set; }

        // a deleted folder becomes a "delete" event, any other an "add"
        public ChangeLogItem convertToChangeLogItem()
        {
            return new ChangeLogItem
            {
                resource_id = resource_id,
                resource_type = ResourceType.folder,
                resource_name = folder_name,
                parent = parent,
                microtime = microtime,
                @event = (state & ResourceStatus.deleted) != 0 ? "delete" : "add"
            };
        }
    }
}
