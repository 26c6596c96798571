/*
 * Dialog asked before an issue is closed: whether to send a notification and how many hours were
 * spent. Values placed in infornChoose and processHour before the window loads are shown on
 * Loaded, with CN area users always starting on "0". OK checks that a choice exists and that the
 * hours parse to a non-negative number, then stores the hours in processHour and sets DialogResult
 * to true. The caller reads both public fields after the dialog returns true.
 */
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// IssueCloseInformChooseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IssueCloseInformChooseWindow : WindowBase
    {
        /// <summary>
        /// "0" is set by rdoNotSend and "1" by rdoSend; empty means no choice and blocks OK.
        /// </summary>
        public string infornChoose = "";
        /// <summary>
        /// Default shown in the hours box; overwritten by the parsed value only when OK succeeds.
        /// </summary>
        public double processHour = 0.01;

        public IssueCloseInformChooseWindow()
        {
            InitializeComponent();
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(infornChoose))
            {
                ScpMessageBox.Show(this.TryFindResource("InformChoose").ToString(), MessageBoxImage.Information);
                return;
            }

            var protectValue = hours.Text;
            if (string.IsNullOrWhiteSpace(protectValue))
            {
                ScpMessageBox.Show(this.TryFindResource("HoursIsEmpty").ToString(), MessageBoxImage.Information);
                return;
            }
            double output;
            // Parses with the current culture; zero is accepted and negatives are rejected, for
            // example "1.5" gives 1.5 while "-2" or "1..5" shows HoursError2.
            if (!double.TryParse(protectValue, out output) || output < 0)
            {
                ScpMessageBox.Show(this.TryFindResource("HoursError2").ToString(), MessageBoxImage.Information);
                return;
            }

            processHour = output;
            this.DialogResult = true;
        }

        private void hours_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text containing any character other than digits, '.' or '-';
            // btnOk_Click still validates the whole value, since this allows inputs such as "--"
            // or "1.2.3".
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void rdoNotSend_Checked(object sender, RoutedEventArgs e)
        {
            infornChoose = "0";
        }

        private void rdoSend_Checked(object sender, RoutedEventArgs e)
        {
            infornChoose = "1";
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // CN area users always start on "0", overriding any preset value.
            if (ChatConst.CurrentUser.IsCNArea)
            {
                infornChoose = "0";
            }

            if (!string.IsNullOrWhiteSpace(infornChoose))
            {
                if (infornChoose.CompareTo("0") == 0)
                {
                    rdoNotSend.IsChecked = true;
                }
                else if (infornChoose.CompareTo("1") == 0)
                {
                    rdoSend.IsChecked = true;
                }
            }

            // Formatted with the current culture, so the preset value goes back through the same
            // parsing on OK.
            hours.Text = processHour.ToString();
        }
    }
}
