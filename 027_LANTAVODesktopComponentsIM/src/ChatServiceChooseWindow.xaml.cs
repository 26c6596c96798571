/*
 * Modal dialog that asks whether a chat is for a system question or for learning, and which issue
 * classification applies to a system question. The constructor fills the combo box with one item
 * per IssueAttributes, showing its description and keeping the classification code in Tag. After
 * DialogResult comes back true, the caller reads _chatServiceType ("system" or "learning") and
 * _classificationNo from the public fields.
 */
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService.Issue;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// ChatServiceChooseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChatServiceChooseWindow : WindowBase
    {
        //詢問分類編號
        public string _classificationNo;
        //system 系統 learning 教育學習
        public string _chatServiceType;
        public ChatServiceChooseWindow()
        {
            this.InitializeComponent();
        }

        public ChatServiceChooseWindow(List<IssueAttributes> listAttributes)
        {
            this.InitializeComponent();
            base.Title = TryFindResource("AttributesSelect02") as string;
            // A null list leaves the combo box empty, and the OK handler then treats the request
            // as having nothing to choose.
            if (listAttributes != null )
            {
                foreach (IssueAttributes attr in listAttributes)
                {
                    var classificationItem = new ComboBoxItem();
                    classificationItem.Content = attr.IssueClassificationDesc;
                    classificationItem.Tag = attr.IssueClassification;
                    cmbIssueAttributes.Items.Add(classificationItem);
                }
            }
            rbtSystem.IsChecked = true;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (rbtSystem.IsChecked.Value)
            {
                // Blocks only when there are choices but none is shown; with zero items a system
                // request goes through with an empty classification.
                if (cmbIssueAttributes.Items.Count > 0 && string.IsNullOrEmpty(cmbIssueAttributes.Text))
                {
                    ScpMessageBox.Show(this, TryFindResource("SelectIssueAttributes") as string, MessageBoxImage.Error);
                    return;
                }
                else
                {
                    // The code comes from the selected item's Tag; with no selection, for example
                    // when the list is empty, it falls back to "".
                    _classificationNo = cmbIssueAttributes.SelectedIndex == -1 ? "" : (((ComboBoxItem)cmbIssueAttributes.SelectedItem).Tag).ToString();
                    _chatServiceType = "system";
                    this.DialogResult = true;
                }

            }
            else
            {
                // Learning requests never carry a classification.
                _classificationNo = "";
                _chatServiceType = "learning";
                this.DialogResult = true;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            // Height follows the dropdown: 233 when the classification row is shown, and 197 when
            // it is collapsed, either because learning is chosen or because there are no
            // classifications.
            if (rbtSystem.IsChecked.Value)
            {
                //如果沒有詢問分類就隱藏下拉
                if (cmbIssueAttributes == null || cmbIssueAttributes.Items.Count == 0)
                {
                    this.Height = 197;
                    gdClassifiaction.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.Height = 233;
                    gdClassifiaction.Visibility = Visibility.Visible;
                }
            }
            else if (rbtLearning.IsChecked.Value)
            {
                this.Height = 197;
                gdClassifiaction.Visibility = Visibility.Collapsed;
            }
        }
    }
}
