/*
 * Code-behind that only loads its XAML layout, so everything this page shows comes from its
 * markup.
 */
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// InstallPage_Protocal.xaml 的互動邏輯
    /// </summary>
    public partial class InstallPage_Protocal : UserControl
    {
        private const string LOG_NAME = "InstallPage_Protocal";

        public InstallPage_Protocal()
        {
            InitializeComponent();
        }
    }
}
