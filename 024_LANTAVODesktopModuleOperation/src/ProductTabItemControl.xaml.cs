/*
 * A single warning row whose title and content text, tooltips and Tags come from three public
 * fields. Set the fields before the control loads, because Loaded copies them once and later
 * changes do not reach the text blocks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Module.Operation
{
    /// <summary>
    /// ProductTabItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProductTabItemControl : UserControl
    {
        public ProductTabItemControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbWarningTitle.Text = this.WarningTitle;
            this.tbWarningTitle.ToolTip = this.WarningTitle;
            this.tbWarningTitle.Tag = this.WarningId;

            this.tbWarningContent.Text = this.WarningContent;
            this.tbWarningContent.ToolTip = this.WarningContent;
            this.tbWarningContent.Tag = this.WarningId;
        }

        private void tbWarningTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the title is clickable. The sender is the title TextBlock, so listeners read
            // the warning id from its Tag.
            if (ReferenceWarningDetailButtonClick != null)
            {
                ReferenceWarningDetailButtonClick(sender, EventArgs.Empty);
            }
        }

        public event EventHandler ReferenceWarningDetailButtonClick;

        public string WarningId = "";

        public string WarningTitle = "";

        public string WarningContent = "";
    }
}
