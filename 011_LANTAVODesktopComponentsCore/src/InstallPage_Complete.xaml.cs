/*
 * A completion page whose only behavior is raising ConfirmSuccess when its confirm button is
 * clicked, leaving the next step to subscribers.
 */
using LANTAVO.Desktop.Components.Core.Control;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// InstallPage_Complete.xaml 的互動邏輯
    /// </summary>
    public partial class InstallPage_Complete : UserControl
    {
        private const string LOG_NAME = "InstallPage_Complete";

        /// <summary>
        /// If nothing has subscribed, clicking confirm does nothing.
        /// </summary>
        internal event EventHandler ConfirmSuccess;

        public InstallPage_Complete()
        {
            InitializeComponent();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            ConfirmSuccess?.Invoke(this, EventArgs.Empty);
        }
    }
}
