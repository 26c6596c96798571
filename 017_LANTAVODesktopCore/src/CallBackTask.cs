/*
 * Base class holding a completion callback, plus event arguments reporting whether the task
 * succeeded.
 */
using System;

namespace LANTAVO.Desktop.Core
{
    public abstract class CallBackTask
    {
        public EventHandler<TaskCallBackEventArgs> TaskCompleted;
    }

    public class TaskCallBackEventArgs : EventArgs
    {
        public bool Success { get; set; }
    }
}
