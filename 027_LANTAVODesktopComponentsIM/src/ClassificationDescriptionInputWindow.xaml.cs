/*
 * Collects a free-text issue description and, when the constructor flag asks for it, an issue
 * attribute chosen from a combo box. The flag decides whether the attribute panel is shown, how
 * tall the window is, and whether OK requires and reads a selection. A caller may preset
 * _classificationNo and then call changeClassificationNo to preselect the matching item before
 * showing the dialog. On a validated OK the results land in _descriptionInput and
 * _classificationNo, and the dialog closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.WPF.Utility;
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
    /// ClassificationDescriptionInputWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ClassificationDescriptionInputWindow : WindowBase
    {
        public string _classificationNo;
        public string _descriptionInput;
        /// <summary>
        /// Kept so that OK validation and result reading follow the same mode as the layout chosen
        /// in the constructor.
        /// </summary>
        private bool _isShowIssueAttributes;

        public ClassificationDescriptionInputWindow(List<IssueAttributes> listAttributes,bool isShowIssueAttributes)
        {
            this.InitializeComponent();
            this.Title = TryFindResource("IssueDes") as string;
            _isShowIssueAttributes = isShowIssueAttributes;
            if (isShowIssueAttributes)
            {
      
                foreach (IssueAttributes issueAttributes in listAttributes)
                {
                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                    comboBoxItem.Content = issueAttributes.IssueClassificationDesc;
                    comboBoxItem.Tag = issueAttributes.IssueClassification;
                    this.cmbIssueAttributes.Items.Add(comboBoxItem);
                }
                // This check applies only in attribute mode: an empty list makes the window close
                // itself once it has loaded.
                if (cmbIssueAttributes.Items.Count == 0)
                {
                    this.Loaded += (sender, e) => this.Close();
                }
                // The taller height leaves room for the visible attribute panel; 301 is used when
                // the panel is collapsed.
                this.Height = 371;
                this.spIssueAttributes.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.spIssueAttributes.Visibility = System.Windows.Visibility.Collapsed;
                this.Height = 301;
            }
        
        }

        /// <summary>
        /// set selection
        /// </summary>
        public void changeClassificationNo()
        {
            // Needs both items and a preset code. If no item's Tag matches, FirstOrDefault yields
            // null, IndexOf returns -1 and the selection is cleared.
            if(cmbIssueAttributes.Items.Count>0&&!string.IsNullOrEmpty(_classificationNo))
            {
                ComboBoxItem comboBoxItem = this.cmbIssueAttributes.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Tag.ToString() == _classificationNo);
                this.cmbIssueAttributes.SelectedIndex = this.cmbIssueAttributes.Items.IndexOf(comboBoxItem);
            }

        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (_isShowIssueAttributes&&string.IsNullOrEmpty(this.cmbIssueAttributes.Text))
            {
                ScpMessageBox.Show(this, TryFindResource("SelectIssueAttributes") as string, System.Windows.MessageBoxImage.Error);
                return;
            }
            // Whitespace-only input counts as empty, but the stored description keeps the
            // untrimmed text.
            if (string.IsNullOrEmpty(this.txtSearchNo.Text.Trim()))
            {
                ScpMessageBox.Show(this, TryFindResource("Inputdescription") as string, System.Windows.MessageBoxImage.Error);
                return;
            }

            if (_isShowIssueAttributes)
            {
                // In description-only mode _classificationNo is left as the caller set it.
                _classificationNo = this.cmbIssueAttributes.SelectedIndex == -1 ? "" : ((ComboBoxItem)this.cmbIssueAttributes.SelectedItem).Tag.ToString();
            }
            _descriptionInput = this.txtSearchNo.Text;
            base.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = false;
        }
    }
}
