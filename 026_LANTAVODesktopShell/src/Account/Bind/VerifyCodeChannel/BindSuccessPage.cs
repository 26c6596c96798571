/*
 * A navigation page that only loads its XAML; neither the bind window nor the rebind window lists
 * it among its pages.
 */
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Enums;
using System.Windows;

namespace LANTAVO.Desktop.Shell.Account.Bind.VerifyCodeChannel
{
    /// <summary>
    /// BindSuccessPage.xaml 的交互逻辑
    /// </summary>
    public partial class BindSuccessPage : CNavPage
    {
        public BindSuccessPage()
        {
            InitializeComponent();
        }
    }
}
