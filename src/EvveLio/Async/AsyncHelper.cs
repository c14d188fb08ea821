using System;
using System.Collections.Generic;

namespace EvveLio.Async
{
    public static class AsyncHelper
    {
        public delegate void ExectionDelegate();

        /// <summary>
        /// Runs a void delegate through the bool-typed helper by wrapping it to return true, so
        /// both share one completion path.
        /// </summary>
        public static IAsyncResult beginExecute(ExectionDelegate executionDelegate, AsyncCallback callback = null,
            bool useThreadPool = true, object state = null)
        {
            return AsyncHelper<bool>.beginExecute(() =>
            {
                executionDelegate();
                return true;
            }, callback, useThreadPool, state);
        }

        /// <summary>
        /// Rethrows, through the generic helper, any exception the delegate raised.
        /// </summary>
        public static void endExecute(IAsyncResult result)
        {
            AsyncHelper<bool>.endExecute(result);
        }

        /// <summary>
        /// Blocks until every given async result has completed. Waiting on async work from the
        /// thread it may need can deadlock; use only if really necessary
        /// </summary>
        public static void waitComplete(IEnumerable<IAsyncResult> results)
        {
            foreach (var ar in results)
            {
                ar.AsyncWaitHandle.WaitOne();
            }
        }

        /// <summary>
        /// Builds an unfinished result with no state, for callers that need an already-completed
        /// result.
        /// </summary>
        private static AsyncResult<bool> _getAsyncResult(AsyncCallback callback = null)
        {
            return new AsyncResult<bool>(callback)
            {
                AsyncState = null
            };
        }

        /// <summary>
        /// Returns a completed runAsync task with a successful status
        /// </summary>
        public static IAsyncResult success(AsyncCallback callback = null)
        {
            var ar = _getAsyncResult(callback);
            ar.setComplete();
            return ar;
        }

        /// <summary>
        /// Returns a completed runAsync task with an exception
        /// </summary>
        public static IAsyncResult fail(Exception err, AsyncCallback callback = null)
        {
            var ar = _getAsyncResult(callback);
            ar.setException(err);
            ar.setComplete();

            return ar;
        }
    }
}
