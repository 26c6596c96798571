/*
 * A single product tab that shows a localized title looked up by product code and raises
 * ReferenceProductTabButtonClick when its path is clicked. The public opacity field carries
 * highlight state. The parent sets it before load, Loaded copies it to the path and to the grid
 * Tag, and a click sets it to 0.78 after listeners have run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Module.Operation
{
    /// <summary>
    /// ProductTabControlMenuControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProductTabControlMenuControl : UserControl
    {
        public ProductTabControlMenuControl()
        {
            InitializeComponent();
        }

        public ProductTabControlMenuControl(string productCategory, string productCode)
        {
            InitializeComponent();

            this.tbTitle.Text = this.TryFindResource(productCode) as string;
            this.tbTitle.Tag = productCode;
        }

        private void Path_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Without a subscriber, the click neither raises the event nor changes the highlight.
            if (ReferenceProductTabButtonClick != null)
            {
                ReferenceProductTabButtonClick(sender, EventArgs.Empty);
                this.opacity = 0.78;
                this.btnpath.Opacity = this.opacity;
            }
        }

        public event EventHandler ReferenceProductTabButtonClick;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbTitle.Text = this.TryFindResource(productCode) as string;
            // The title text is reloaded from resources on every Loaded, and the code "default" is
            // tagged "ALL".
            this.tbTitle.Tag = productCode == "default" ? "ALL" : productCode;
            this.grid.Tag = this.opacity;
            this.btnpath.Opacity = this.opacity;
            // The path's right edge follows the measured title width plus 20. For example, a
            // 60-wide title puts both points at x=80, spanning y 0 to 30.
            this.widthPoint1.Point = new Point(this.tbTitle.ActualWidth + 20, 0);
            this.widthPoint2.Point = new Point(this.tbTitle.ActualWidth + 20, 30);
        }

        public string productCategory = "";
        public string productCode = "";
        public double opacity = 0.33;
    }
}
