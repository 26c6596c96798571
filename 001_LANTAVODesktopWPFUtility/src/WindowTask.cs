/*
 * Runs an action once, after dueTime milliseconds, through a System.Threading.Timer that disposes
 * itself on its first callback.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LANTAVO.Desktop.WPF.Utility
{
    public class WindowTask
    {
        public static void Delay(Action delayTask, int dueTime)
        {
            Timer t = null;
            t = new Timer(o =>
            {
                if (t != null)
                {
                    t.Dispose();
                    t = null;
                }
                // Runs on a thread-pool thread, so the action must reach WPF objects through a
                // Dispatcher.
                delayTask.Invoke();
            }, null, dueTime, 100000);
        }
    }
}
