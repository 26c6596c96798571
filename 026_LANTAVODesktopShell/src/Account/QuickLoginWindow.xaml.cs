/*
 * Code-behind for a WPF window whose only logic is loading its XAML-defined content in the
 * constructor; it adds no fields or handlers, so any behavior comes from the markup and the Window
 * base class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.Authentication.Model;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.Components.Core.Control;
using RestSharp;
using LANTAVO.Desktop.RestfulService;
using System.Windows.Markup;
namespace LANTAVO.Desktop.Shell.Account
{
    /// <summary>
    /// 快捷登录对话框。
    /// </summary>
    public partial class QuickLoginWindow : Window, IComponentConnector
    {
        #region 构造函数

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public QuickLoginWindow()
        {
            // Builds the visual tree declared in the XAML, and named elements exist only after
            // this call.
            InitializeComponent();
        }

        #endregion
         
       
    }
}
