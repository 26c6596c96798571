/*
 * Code-behind for a user control that shows one comment. The three-argument constructor fills in
 * the time, user name and content elements defined in the XAML.
 */
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// Comment.xaml 的交互逻辑
    /// </summary>
    public partial class Comment : UserControl
    {
        public Comment()
        {
            InitializeComponent();
        }

        public Comment(string userName, string time, string content)
        {
            // InitializeComponent must run first, because it creates lbTime, lbUserName and
            // tblContent.
            InitializeComponent();
            lbTime.Content = time;
            lbUserName.Content = userName;
            tblContent.Text = content;
        }
    }
}
