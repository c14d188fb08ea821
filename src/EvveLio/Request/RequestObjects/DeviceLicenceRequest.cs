/*
 * Asks device/licence, with no parameters of its own, whether the device is licensed; the answer
 * is one flag.
 */
namespace EvveLio.Request.RequestObjects
{
    public class DeviceLicenceRequest : RequestParams<DeviceLicenceResponse>
    {
        internal override string endPoint
        {
            get { return "device/licence"; }
        }
    }

    public class DeviceLicenceResponse
    {
        public bool licensed { get; set; }
    }
}
