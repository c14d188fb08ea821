/*
 * One key and value of debug text, sent in DeviceDebugRequest.keys.
 */
namespace EvveLio.Request.RequestObjects
{
    public class DeviceDebugListItem
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
