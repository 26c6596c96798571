/*
 * Hosts a user control whose code only builds its XAML-defined content and holds no state or
 * behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// ChatfileLoadingControl.xaml 的交互逻辑
    /// </summary>
    public partial class ChatfileLoadingControl : UserControl
    {
        public ChatfileLoadingControl()
        {
            InitializeComponent();
        }
    }
}
