/*
 * Page that only loads its XAML-defined content and has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Shell
{
    /// <summary>
    /// WaitingPage.xaml 的互動邏輯
    /// </summary>
    public partial class WaitingPage : Page
    {
        public WaitingPage()
        {
            InitializeComponent();
        }
    }
}
