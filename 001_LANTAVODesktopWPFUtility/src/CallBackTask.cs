/*
 * Base for work that reports completion through its public TaskCompleted delegate field.
 */
using System;

namespace LANTAVO.Desktop.WPF.Utility
{
    public abstract class CallBackTask
    {
        public EventHandler<TaskCallBackEventArgs> TaskCompleted;
    }
}
