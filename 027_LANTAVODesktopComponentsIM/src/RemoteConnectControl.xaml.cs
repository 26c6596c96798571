/*
 * Hosts the vncServer element, forwards its GettingId and GotId events to this control's
 * subscribers, and chooses which tabs appear from UseMode and the signed-in user name. The tab
 * list is built in the constructor and rebuilt whenever UseMode is set through the property setter
 * to a different value. The remaining public methods pass straight through to vncServer and do
 * nothing, or return false, when it is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core;


namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// RemoteConnectControl.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteConnectControl : UserControl
    {
        /// <summary>
        /// Defaults to Customer, which is not Staff, so a control whose UseMode is never set gets
        /// the non-staff tab layout.
        /// </summary>
        public static readonly DependencyProperty UseModeProperty = DependencyProperty.Register("UseMode", typeof(VNCUseMode), typeof(RemoteConnectControl), new PropertyMetadata(VNCUseMode.Customer));
        public event EventHandler GettingId;
        public event EventHandler GotId;

        public RemoteConnectControl()
        {
            InitializeComponent();

            // The sender from vncServer is passed on unchanged, so subscribers see the inner
            // control as the sender.
            this.vncServer.GettingId += (s, e) =>
            {
                if (this.GettingId != null)
                {
                    this.GettingId(s, e);
                }
            };
            this.vncServer.GotId += (s, e) =>
            {
                if (this.GotId != null)
                {
                    this.GotId(s, e);
                }
            };

            this.InitializeTabPage();
        }

        public VNCUseMode UseMode
        {
            get { return (VNCUseMode)this.GetValue(UseModeProperty); }
            set
            {
                // Reading the old value first lets the setter skip rebuilding when nothing
                // changed; values written directly to the dependency property, as WPF bindings do,
                // bypass this setter and do not rebuild the tabs.
                var oldValue = this.UseMode;
                this.SetValue(UseModeProperty, value);

                // 是否需要根據 UseMode 重新刷新 TabPage
                if (oldValue != value)
                {
                    this.InitializeTabPage();
                }
            }
        }

        #region Method

        /// <summary>
        /// 根據 UseMode 和 帳號來初始化要顯示 TabPage
        /// </summary>
        private void InitializeTabPage()
        {
            var tabs = this.tabControl.Items;
            var context = ApplicationContext.Current;

            // Clearing first means the same tab objects are re-added rather than duplicated on
            // each rebuild.
            tabs.Clear();

            // Non-staff always get the controlled tab. They get the controlling tab only when
            // their user name passes IsZentelixEmail. Staff get both tabs, with the controlling tab
            // first.
            if (this.UseMode != VNCUseMode.Staff)
            {
                tabs.Add(this.tab_Controlled);
                // 客戶只有專屬帳號才有機會可以使用主控端
                if (RegexUtil.IsZentelixEmail(context.UserBasicInfo.UserName))
                {
                    tabs.Add(this.tab_MasterControl);
                }
            }
            else
            {
                tabs.Add(this.tab_MasterControl);
                tabs.Add(this.tab_Controlled);
            }
        }

        #endregion

        /// <summary>
        /// 設置關閉事件偵測
        /// </summary>
        public void InitClosedEvent()
        {
            this.vncServer?.SetWinVNCClosedEvent();
        }

        public void PerformGetId(bool onlyGetFirstId = true)
        {
            this.vncServer?.PerformGetId(onlyGetFirstId);
        }

        public bool HasIds()
        {
            // A null vncServer is reported as having no ids.
            return this.vncServer?.HasIds() ?? false;
        }
    }
}
