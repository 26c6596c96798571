/*
 * Message window whose two text blocks come from the plain resource keys when isSCP is true and
 * from the _SIM keys otherwise.
 */
using System.Windows;

namespace LANTAVO.Desktop.Components.Core.Control
{
    public partial class OSLimitMessageBoxWindow
    {
        private const string LOG_NAME = "OSLimitMessageBoxWindow";

        private bool _isSCP = false;
        public bool IsSCP
        {
            get { return _isSCP; }
            set { _isSCP = value; }
        }

        public OSLimitMessageBoxWindow()
        {
            InitializeComponent();
        }

        public OSLimitMessageBoxWindow(bool isSCP)
            : this()
        {
            IsSCP = isSCP;
            Content_OS01.Text = IsSCP ? this.TryFindResource("AppLimitContent_OS01") as string : this.TryFindResource("AppLimitContent_OS01_SIM") as string;
            Content03.Text = IsSCP ? this.TryFindResource("AppLimitContent03") as string : this.TryFindResource("AppLimitContent03_SIM") as string;
        }

        private void WindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Set on every close, including from the title bar, so ShowDialog returns true.
            DialogResult = true;
        }
    }
}
