using System.Windows.Controls;

namespace LANTAVO.Desktop.Module.RemoteAssist
{
    /// <summary>
    /// The shell's RemoteAssist tab outside the CN area: the VNC remote-connect control of the IM
    /// components. The shell asks it whether this computer holds VNC ids and has it fetch a new one.
    /// </summary>
    public partial class RemoteAssistPageTW : Page
    {
        public RemoteAssistPageTW()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Whether the signed-in user's VNC ids are fetched (or being fetched).
        /// </summary>
        public bool HasIds()
        {
            return this.remoteConnectControl.HasIds();
        }

        /// <summary>
        /// Fetches a VNC id; with onlyGetFirstId, only when none is held yet.
        /// </summary>
        public void PerformGetId(bool onlyGetFirstId = true)
        {
            this.remoteConnectControl.PerformGetId(onlyGetFirstId);
        }
    }
}
