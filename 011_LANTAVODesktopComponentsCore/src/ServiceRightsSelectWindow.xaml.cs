/*
 * Dialog offering two choices: each button stores a fixed key in SelectType and closes with
 * DialogResult true. The caller reads SelectType after ShowDialog returns true; an empty
 * SelectType means the window closed without either button.
 */
using LANTAVO.Desktop.Components.Core.Control;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// 服务权益选择窗口
    /// ServiceRightsSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceRightsSelectWindow : WindowBase
    {
        private Window _parentWindow;
        public string SelectType = "";

        public ServiceRightsSelectWindow()
        {
            InitializeComponent();
        }

        public ServiceRightsSelectWindow(Window parentWindow)
            : this()
        {
            ParentWindow = parentWindow;
            // Setting Owner keeps the dialog above its parent window.
            Owner = parentWindow;
            SelectType = "";
        }

        public Window ParentWindow
        {
            get
            {
                return _parentWindow;
            }
            private set
            {
                _parentWindow = value;
            }
        }

        /// <summary>
        /// Stores the key "ServiceRights", which the caller compares against, so the string must
        /// not change independently.
        /// </summary>
        private void btnServiceRights_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectType = "ServiceRights";
            this.DialogResult = true;
        }

        private void btnERPUseRecord_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectType = "ERPUseRecord";
            this.DialogResult = true;
        }
    }
}
