/*
 * Has no serialized members of its own, so the body POSTed to account/devices is an empty JSON
 * object, and the answer lists the account's devices.
 */
using System.Collections.Generic;

namespace EvveLio.Request.RequestObjects
{
    public class ListAccountDevicesRequest : RequestParams<ListAccountDevicesResponse>
    {
        internal override string endPoint
        {
            get { return "account/devices"; }
        }
    }

    public class ListAccountDevicesResponse
    {
        public List<Device> devices { get; set; }
    }
}
