/*
 * Four backup states: started, running, and the ends completed or failed.
 */
namespace EvveLio.Request.RequestObjects
{
    public enum BackupStatus
    {
        started,
        running,
        completed,
        failed
    }
}
