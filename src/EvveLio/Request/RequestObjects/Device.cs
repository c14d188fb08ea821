/*
 * A device record: its id, its name and its DeviceType.
 */
namespace EvveLio.Request.RequestObjects
{
    public class Device
    {
        public string device_id { get; set; }
        public string name { get; set; }
        public DeviceType device_type { get; set; }
    }
}
