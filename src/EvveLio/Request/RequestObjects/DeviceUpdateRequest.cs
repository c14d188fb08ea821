/*
 * Builds the device/update call from a name and DeviceType given to its only constructor.
 * DeviceUpdateResponse has no fields, so the outcome shows only in the Response envelope's error
 * code.
 */
namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Sets the signed-in device's name and type.
    /// </summary>
    public class DeviceUpdateRequest : RequestParams<DeviceUpdateResponse>
    {
        internal override string endPoint
        {
            get { return "device/update"; }
        }

        public string name { get; set; }
        public DeviceType device_type { get; set; }

        public DeviceUpdateRequest(string name, DeviceType deviceType)
        {
            this.name = name;
            device_type = deviceType;
        }
    }

    public class DeviceUpdateResponse
    {
    }
}
