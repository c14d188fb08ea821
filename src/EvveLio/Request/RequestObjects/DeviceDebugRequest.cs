using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    /// <summary>
    /// Reports debug values of the device; the answer carries nothing the caller reads.
    /// </summary>
    public class DeviceDebugRequest : RequestParams<object>
    {
        internal override string endPoint
        {
            get { return "device/debug"; }
        }

        public List<DeviceDebugListItem> keys { get; set; }
    }
}
