/*
 * Tab header content holding a title in lblTitle and an optional close button. Setting Title
 * pushes the value into the label, and setting IsShowCloseButton switches btnClose between Visible
 * and Collapsed.
 */
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// CloseableTabItemHeader.xaml 的交互逻辑
    /// </summary>
    public partial class CloseableTabItemHeader : UserControl
    {
        /// <summary>
        /// Starts false without touching btnClose, so the button's visibility comes from the XAML
        /// until the property is first set.
        /// </summary>
        bool isShowCloseButton = false;
        string _title;

        public CloseableTabItemHeader()
        {
            InitializeComponent();
            // Takes the text already in the XAML label; non-string content gives null.
            Title = lblTitle.Content as string;
        }

        public bool IsShowCloseButton
        {
            get { return isShowCloseButton; }
            set
            {
                isShowCloseButton = value;
                if (value)
                    this.btnClose.Visibility = Visibility.Visible;
                else
                    this.btnClose.Visibility = Visibility.Collapsed;
            }
        }

        public CloseableTabItemHeader(string title)
        {
            InitializeComponent();
            Title = title;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                lblTitle.Content = _title;
            }
        }
    }
}
