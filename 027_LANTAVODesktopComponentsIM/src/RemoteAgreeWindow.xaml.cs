/*
 * Shows a remote-assistance agreement dialog. Its texts are chosen by language area, and it
 * returns the user's choice through DialogResult.
 */
using LANTAVO.Desktop.Components.Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// RemoteAgreeWindow.xaml 的互動邏輯
    /// </summary>
    public partial class RemoteAgreeWindow : WindowBase
    {
        /// <summary>
        /// "TW" selects the TW resource keys. Any other value selects the CN keys.
        /// </summary>
        private string _languageArea = "TW";
        /// <summary>
        /// new RemoteAgreeWindow() binds to this overload, not to the optional-parameter one.
        /// ShowLanguage is never called, so the texts stay as the XAML defines them.
        /// </summary>
        public RemoteAgreeWindow()
        {
            this.InitializeComponent();
        }

        public RemoteAgreeWindow(string languageArea = "TW") : this()
        {
            _languageArea = languageArea;
            ShowLanguage();
        }

        private void ShowLanguage()
        {
            // The comparison is exact and case-sensitive, so "tw" or null also picks the CN texts.
            if (!"TW".Equals(_languageArea))
            {
                // TryFindResource returns null for a missing key, and that leaves the text block
                // empty.
                this.txtTitle.Text = this.TryFindResource("RemoteAgreeCNTitle") as string;
                this.txtDesc0.Text = this.TryFindResource("AgreeContentCN0") as string;
                this.txtDesc02.Text = this.TryFindResource("AgreeContentCN01") as string;
                this.txtDesc03.Text = this.TryFindResource("AgreeContentCN02") as string;
                this.txtDesc04.Text = this.TryFindResource("AgreeContentCN03") as string;
                this.txtDesc05.Text = this.TryFindResource("AgreeContentCN04") as string;
            }
            else
            {
                this.txtTitle.Text = this.TryFindResource("RemoteAgreeTitle") as string;
                this.txtDesc0.Text = this.TryFindResource("AgreeContent0") as string;
                this.txtDesc02.Text = this.TryFindResource("AgreeContent01") as string;
                this.txtDesc03.Text = this.TryFindResource("AgreeContent02") as string;
                this.txtDesc04.Text = this.TryFindResource("AgreeContent03") as string;
                this.txtDesc05.Text = this.TryFindResource("AgreeContent04") as string;
            }
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // In a window opened with ShowDialog, setting DialogResult closes it and returns true
            // to the caller.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false, so the caller can tell a refusal apart from consent.
            this.DialogResult = false;
        }
    }
}
