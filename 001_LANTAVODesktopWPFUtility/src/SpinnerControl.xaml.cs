/*
 * Busy indicator control. Executors make it visible when a request starts, and it collapses itself
 * when the executor it subscribed to raises TaskCompleted.
 */
using LANTAVO.Desktop.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace LANTAVO.Desktop.WPF.Utility
{
    /// <summary>
    /// SpinnerControl.xaml 的交互逻辑
    /// </summary>
    public partial class SpinnerControl : UserControl
    {
        public SpinnerControl()
        {
            InitializeComponent();
        }

        public void SetTaskCallBack(CallBackTask task)
        {
            // Removing the handler before adding it keeps repeated calls from subscribing it
            // twice.
            task.TaskCompleted -= TaskCompleted;
            task.TaskCompleted += TaskCompleted;
        }

        private void TaskCompleted(object sender, TaskCallBackEventArgs e)
        {
            var cbTask = sender as CallBackTask;
            if (cbTask != null)
            {
                // Unsubscribes, so each subscription reacts to one completion only.
                cbTask.TaskCompleted -= TaskCompleted;
            }
            // The event may be raised off the UI thread, so the change is marshaled through the
            // Dispatcher.
            Dispatcher.Invoke(new System.Action(() =>
            {
                Visibility = System.Windows.Visibility.Collapsed;
            }));
        }
    }
}
