/*
 * success is 0 and the default value, so an item whose result is missing from the answer reads as
 * success.
 */
namespace EvveLio.Request.RequestObjects
{
    public enum OperationResult
    {
        success,
        fail
    }
}
