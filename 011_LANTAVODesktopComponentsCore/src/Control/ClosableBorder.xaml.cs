using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// A tag showing one active filter. It is hidden while DisplayText is empty; its close mark
    /// raises BorderClose and shows only when someone listens to it.
    /// </summary>
    public partial class ClosableBorder : UserControl
    {
        public ClosableBorder()
        {
            InitializeComponent();
        }

        public event EventHandler BorderClose;

        public string DisplayText
        {
            get { return txtDisplay.Text; }
            set
            {
                txtDisplay.Text = value;
                txtDisplay.ToolTip = value;
                Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void ClosableBorder_Loaded(object sender, RoutedEventArgs e)
        {
            btnClose.Visibility = BorderClose == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void btnClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var handler = BorderClose;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
