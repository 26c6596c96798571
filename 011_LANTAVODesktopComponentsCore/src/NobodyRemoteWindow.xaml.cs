using System.Windows;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// The notice shown when unattended remote assistance is switched on in the settings; it
    /// opens centred on the window that passes itself as owner.
    /// </summary>
    public partial class NobodyRemoteWindow : WindowBase
    {
        public NobodyRemoteWindow(Window owner)
        {
            InitializeComponent();

            if (owner != null)
            {
                Owner = owner;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
