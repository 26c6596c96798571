/*
 * Confirmation dialog that shows a customer name and an authorization description, and closes with
 * DialogResult true when the user submits.
 */
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class IssueAuthInstallAgreeWindow : WindowBase
    {
        public IssueAuthInstallAgreeWindow()
        {
            InitializeComponent();
        }

        public IssueAuthInstallAgreeWindow(string customerName, string authDesc)
            : this()
        {
            this.txtDesc04.Text = customerName;
            // The description line is the localized AgreeActivateContent04 text followed by
            // authDesc. A missing resource adds nothing to the string.
            this.txtDesc05.Text = (TryFindResource("AgreeActivateContent04") as string) + authDesc;
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
