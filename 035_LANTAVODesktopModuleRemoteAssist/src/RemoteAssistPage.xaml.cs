using System.Windows.Controls;

namespace LANTAVO.Desktop.Module.RemoteAssist
{
    /// <summary>
    /// The shell's RemoteAssist tab in the CN area: the remote-support control of the IM components
    /// (RemoteServerControlCN), which starts the attended or unattended remote-support program.
    /// </summary>
    public partial class RemoteAssistPage : Page
    {
        public RemoteAssistPage()
        {
            InitializeComponent();
        }
    }
}
