/*
 * Keeps a process-wide map from each executor to the request task it is waiting on, so executors
 * can find and dispose a finished task. It also offers a last cleanup for whatever is still
 * registered. DisposeNotCompletedTask returns at once when the map is empty. Otherwise it blocks
 * for five seconds so requests can finish, then disposes each remaining entry, logs any failure
 * and removes the entry either way.
 */
using LANTAVO.Desktop.Core;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace LANTAVO.Desktop.WPF.Utility
{
    public static class AsyncRequestManager
    {
        private const string LOG_NAME = "AsyncRequestManager";

        private const int FINAL_WAIT_MILLISECOND = 5000;

        /// <summary>
        /// One entry per executor instance; TryAdd keeps the first task stored for a key until that
        /// entry is removed.
        /// </summary>
        private static readonly ConcurrentDictionary<CallBackTask, IDisposable> _dicDisposeTask = new ConcurrentDictionary<CallBackTask, IDisposable>();
        public static ConcurrentDictionary<CallBackTask, IDisposable> DicDisposeTask {
            get
            {
                return _dicDisposeTask;
            }
        }

        public static void DisposeNotCompletedTask()
        {
            var tasks = _dicDisposeTask;
            if (tasks == null || tasks.Count <= 0)
            {
                return;
            }
            Thread.Sleep(FINAL_WAIT_MILLISECOND);
            tasks = _dicDisposeTask;
            if (tasks == null || tasks.Count <= 0)
            {
                return;
            }
            IDisposable value;
            // Enumerating a ConcurrentDictionary while removing from it is allowed and does not
            // throw.
            foreach (var item in tasks)
            {
                var key = item.Key;
                var v = item.Value;
                try
                {
                    // Task.Dispose throws InvalidOperationException for a task that has not
                    // completed. The exception is logged and the entry is still removed.
                    v.Dispose();
                }
                catch (Exception ex)
                {
                    Common.LogHelper.ExceptionLog(LOG_NAME, "DisposeNotCompletedTask error", ex);
                }
                finally
                {
                    tasks.TryRemove(key, out value);
                }
            }
        }
    }
}
