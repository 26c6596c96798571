/*
 * Builds a modal picker that lists issue attributes in a combo box, each item showing the
 * description and carrying the classification code in its Tag. On OK the chosen code is copied
 * into _classificationNo and the dialog closes with a true result; on Cancel it closes with false.
 * Callers read _classificationNo only after a true result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LANTAVO.Desktop.Domain.Model;

using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.Core.Services;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Common;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// ClassificationChooseWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ClassificationChooseWindow : WindowBase
    {
        /// <summary>
        /// Holds the chosen item's Tag as text and is set only on a validated OK.
        /// </summary>
        public string _classificationNo;

        public ClassificationChooseWindow(List<IssueAttributes> listAttributes)
        {
            this.InitializeComponent();
            this.Title = TryFindResource("SelectIssueAttributes") as string;

            foreach ( IssueAttributes issueAttributes in listAttributes)
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = issueAttributes.IssueClassificationDesc;
                comboBoxItem.Tag = issueAttributes.IssueClassification;
                this.cmbIssueAttributes.Items.Add(comboBoxItem);
            }
            if (cmbIssueAttributes.Items.Count == 0)
            {
                // With nothing to choose from, the window closes itself as soon as it is loaded,
                // so a caller that shows it gets control back without any user input.
                this.Loaded += (s, e) => this.Close();
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The Text is empty when nothing is selected, so the user is told to pick an attribute
            // and the dialog stays open.
            if (string.IsNullOrEmpty(this.cmbIssueAttributes.Text))
            {
                ScpMessageBox.Show(this, TryFindResource("SelectIssueAttributes") as string, System.Windows.MessageBoxImage.Error);
                return;
            }
                
            _classificationNo = this.cmbIssueAttributes.SelectedIndex == -1 ? "" : ((ComboBoxItem)this.cmbIssueAttributes.SelectedItem).Tag.ToString();
            base.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = false;
        }

    }
}
