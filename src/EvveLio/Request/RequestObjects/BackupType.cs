/*
 * Two backup kinds, full and incremental; no other value is defined.
 */
namespace EvveLio.Request.RequestObjects
{
    public enum BackupType
    {
        full,
        incremental
    }
}
