/*
 * Event data sent with CallBackTask.TaskCompleted, saying whether the work succeeded.
 */
using System;

namespace LANTAVO.Desktop.WPF.Utility
{
    public class TaskCallBackEventArgs : EventArgs
    {
        public bool Success { get; set; }
    }
}
