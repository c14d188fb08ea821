/*
 * Lists the log targets; BACKUP is where the VSS code writes its messages.
 */
namespace EvveLio.Utilities
{
    public enum LogCFile { BACKUP }
}
