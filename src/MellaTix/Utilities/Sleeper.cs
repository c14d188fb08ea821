/*
 * Wraps Thread.Sleep, so callers pause the current thread for ms milliseconds through one method.
 */
using System.Threading;

namespace MellaTix.Utilities
{
    public static class Sleeper
    {
        public static void Sleep(int ms)
        {
            Thread.Sleep(ms);
        }
    }
}
