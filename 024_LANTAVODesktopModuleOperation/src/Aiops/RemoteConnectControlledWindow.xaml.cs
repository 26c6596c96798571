/*
 * Window shown on the controlled side of a remote assistance session. It names the controlling
 * user and reports when the session ends. IsConnecting starts true from the public constructor and
 * gates both the close confirmation and the EndRemoteConnect event. Ending the session by the
 * button or by closing the window therefore raises that event once.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Module.Operation.Aiops {
    /// <summary>
    /// 被远程协助窗口
    /// </summary>
    public partial class RemoteConnectControlledWindow : WindowBase {

        #region 依赖属性 
        /// <summary>
        /// Defaults to false. Only the public constructor turns it on, and the end button and
        /// OnClosed turn it off.
        /// </summary>
        public static readonly DependencyProperty IsConnectingProperty = DependencyProperty.Register("IsConnecting"
            , typeof(bool)
            , typeof(RemoteConnectControlledWindow)
            , new PropertyMetadata(false));

        public bool IsConnecting
        {
            get { return (bool)GetValue(IsConnectingProperty); }
            set { SetValue(IsConnectingProperty, value); }
        }

        public string MasterUserId { get; private set; }
        #endregion

        #region 公开事件
        public EventHandler EndRemoteConnect { get; set; }
        #endregion

        #region 构造方法
        private RemoteConnectControlledWindow() {
             InitializeComponent();        
        }

        public RemoteConnectControlledWindow(string masterUserId, string masterDisplayName)
            : this() {
            this.MasterUserId = masterUserId;
            this.txbMasterName.Text = masterDisplayName;
            this.IsConnecting = true;
        }
        #endregion

        #region 事件重载        
        private void _this_Loaded(object sender, RoutedEventArgs e) {
            this.SubTitle = string.Empty;
        }

        /// <summary>
        /// Asks for confirmation only while the session is live. Any answer other than OK cancels
        /// the close, so the window stays open.
        /// </summary>
        private void _this_Closing(object sender, CancelEventArgs e) {
            if (!IsConnecting) {
                return;
            }

            var result = ScpMessageBox.Show2(this.TryFindResource("RemoteControlWindowCloseTip") as string
                , this.TryFindResource("RemoteControlWindowCloseTipTitle") as string
                , ScpMessageButtonType.OkCancel);
            if (result != MessageBoxResult.OK) {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Handles a close that did not come from the end button: if the flag is still set, it is
        /// cleared and EndRemoteConnect is raised. After the button the flag is already false, so
        /// the event is not raised a second time.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            if (IsConnecting) {
                IsConnecting = false;
                EndRemoteConnect?.Invoke(this, EventArgs.Empty);
            }

            base.OnClosed(e);
        }

        private void btnEndRemoteConnect_Click(object sender, RoutedEventArgs e) {
            // Cleared before Close so the Closing handler skips its prompt and OnClosed does not
            // raise the event again.
            IsConnecting = false;
            EndRemoteConnect?.Invoke(this, EventArgs.Empty);
            this.Close();
        }
        #endregion
    }
}
