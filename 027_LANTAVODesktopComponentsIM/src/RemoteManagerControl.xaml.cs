/*
 * Tab content for remote management of one chat record. Assigning a different UserChatRecord runs
 * InitControl, which disables the four device radio buttons and the auto checkbox unless the
 * current user is staff or the control is in MIS mode. Sessions are looked up in the
 * RemoteServiceManager singleton by the record's ToUserId: closing removes that entry, the
 * connected check reads it, and the auto checkbox sets its IsAuto flag. Closing starts either from
 * the stop click, which does not ask and then raises ControlClosing with key "Remote", or from
 * CloseControl, which asks first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Remote;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// RemoteManagerControl.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteManagerControl : UserControl, ISupportTabContent
    {
        /// <summary>
        /// 關閉提示
        /// </summary>
        public event EventHandler<ClosingEventArgs> ControlClosing;

        private UserChatRecord _userChatRecord;
        /// <summary>
        /// 聊天實體
        /// </summary>
        public UserChatRecord UserChatRecord
        {
            get { return _userChatRecord; }
            set
            {
                // Reassigning the same record does not run InitControl again.
                if (this._userChatRecord != value)
                {
                    this._userChatRecord = value;
                    this.InitControl();
                }
            }
        }

        /// <summary>
        /// IsMisMode is read only when InitControl runs, so it must be set before UserChatRecord to
        /// affect which controls are disabled.
        /// </summary>
        public static readonly DependencyProperty IsMisModeProperty =
            DependencyProperty.Register("IsMisMode", typeof(bool), typeof(RemoteManagerControl), new PropertyMetadata(false));
        /// <summary>
        /// 是否公司专属模式
        /// </summary>
        public bool IsMisMode
        {
            get { return (bool)GetValue(IsMisModeProperty); }
            set { SetValue(IsMisModeProperty, value); }
        }

        /// <summary>
        /// 是否文字服务单模式
        /// </summary>
        public bool IsTextService { get; set; }

        /// <summary>
        /// 遠控管理界面的構造函數
        /// </summary>
        public RemoteManagerControl()
        {
            InitializeComponent();
        }

        public RemoteManagerControl(UserChatRecord userChatRecord)
            : this()
        {
            this.UserChatRecord = userChatRecord;
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        private void InitControl()
        {
            // Invoke runs the body synchronously on the control's UI thread, so the record can be
            // assigned from another thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Controls are only disabled here and never re-enabled, so a later change of
                // record or mode does not restore them.
                if (!ChatConst.CurrentUserIsStaff && !this.IsMisMode)
                {
                    this.rbA.IsEnabled = false;
                    this.rbB.IsEnabled = false;
                    this.rbC.IsEnabled = false;
                    this.rbD.IsEnabled = false;
                    this.chkAuto.IsEnabled = false;
                }
            }));
        }

        /// <summary>
        /// Each radio button passes its own fixed value to NNHelpWrapper.NNSSetDevice; the four
        /// handlers differ only in that value.
        /// </summary>
        private void rbA_Click(object sender, RoutedEventArgs e)
        {
            NNHelpWrapper.NNSSetDevice(32);
        }

        private void rbB_Click(object sender, RoutedEventArgs e)
        {
            NNHelpWrapper.NNSSetDevice(24);
        }

        private void rbC_Click(object sender, RoutedEventArgs e)
        {
            NNHelpWrapper.NNSSetDevice(8);
        }

        private void rbD_Click(object sender, RoutedEventArgs e)
        {
            NNHelpWrapper.NNSSetDevice(4);
        }

        /// <summary>
        /// 遠控【取消】，即取消遠控
        /// 隱藏MassageControl中的遠控界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StopRemote_Click(object sender, MouseButtonEventArgs e)
        {
            // The session is removed before ControlClosing is raised, so handlers run after it is
            // already gone.
            this.CloseWithoutTip();

            if (this.ControlClosing != null)
            {
                this.ControlClosing(this, new ClosingEventArgs() { Key = "Remote" });
            }
        }

        /// <summary>
        /// 關閉遠程管理
        /// </summary>
        /// <param name="needSendMsg"></param>
        public void CloseWithoutTip(bool needSendMsg = true)
        {
            // Without a record there is no ToUserId to look up, so nothing is removed.
            var userChatRecord = this.UserChatRecord;
            if (userChatRecord == null) return;

            RemoteServiceManager.GetInstance().RemoveRemote(userChatRecord.ToUserId);
        }

        /// <summary>
        /// 獲取是否處於遠程連線狀態
        /// </summary>
        /// <returns></returns>
        public bool GetRemoteIsConnect()
        {
            var userChatRecord = this.UserChatRecord;
            if (userChatRecord == null) return false;

            // False is returned both when there is no record and when no session is registered for
            // that user id.
            var remoteService = RemoteServiceManager.GetInstance().GetRemoteService(userChatRecord.ToUserId);
            if (remoteService == null) return false;

            return remoteService.IsConnected;
        }

        /// <summary>
        /// 自動同意抓取屏幕之中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkAuto_Checked(object sender, RoutedEventArgs e)
        {
            // The value is taken from IsChecked == true, so both unchecked and indeterminate
            // states turn auto off.
            var userChatRecord = this.UserChatRecord;
            if (userChatRecord == null) return;

            var remoteService = RemoteServiceManager.GetInstance().GetRemoteService(userChatRecord.ToUserId);

            // If no session exists yet, the checkbox state is not stored anywhere.
            if (remoteService != null)
            {
                if (this.chkAuto.IsChecked == true)
                {
                    remoteService.IsAuto = true;
                }
                else
                {
                    remoteService.IsAuto = false;
                }
            }
        }

        #region ISupportTabContent 成員

        /// <summary>
        /// 關閉遠程管理
        /// </summary>
        /// <returns></returns>
        public bool CloseControl()
        {
            // Only an OK result from the warning box removes the session and returns true; any
            // other result leaves the session in place and returns false.
            if (ScpMessageBox.Show((TryFindResource("RemoteMsg") as String),
                TryFindResource("Warning") as string,
                ScpMessageButtonType.OKCancel,
                System.Windows.MessageBoxImage.Warning, null, true) == System.Windows.MessageBoxResult.OK)
            {
                this.CloseWithoutTip(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 刷新多語言
        /// </summary>
        public void ReloadMultiLanguage()
        {

        }

        #endregion
    }
}
