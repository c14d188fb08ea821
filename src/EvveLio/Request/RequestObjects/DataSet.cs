/*
 * Names the two data sets, backup and sync, that file requests target.
 */
namespace EvveLio.Request.RequestObjects
{
    public enum DataSet
    {
        backup,
        sync
    }
}
