/*
 * Turns a user close of the window into a hide, so the same instance can be shown again.
 * ForceClose sets a flag so that its own Close call actually closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.Components.Core;

namespace LANTAVO.Desktop.Client.IM
{
    /// <summary>
    /// RemoteVNC.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteVNC : WindowBase
    {
        private bool _isForceClose;

        public RemoteVNC()
        {
            InitializeComponent();
        }

        private void WindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this._isForceClose)
            {
                return;
            }
            // Cancelling keeps the window alive; it is hidden and removed from the taskbar, and
            // nothing here restores ShowInTaskbar.
            e.Cancel = true;
            this.ShowInTaskbar = false;
            this.Hide();
        }

        internal void ForceClose()
        {
            // The flag is set before Close because the Closing handler reads it during that call.
            this._isForceClose = true;
            this.Close();
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            this.SubTitle = string.Empty;
        }
    }
}
