/*
 * The three kinds of machine a device can be recorded as.
 */
namespace EvveLio.Request.RequestObjects
{
    public enum DeviceType
    {
        desktop,
        laptop,
        server
    }
}
