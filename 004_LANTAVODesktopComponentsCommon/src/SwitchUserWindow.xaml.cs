/*
 * Shows a small window that lists other saved accounts and their extra service codes, taken from
 * the shell configuration, and switches to the one the user clicks. Loading the window runs
 * InitializeListItems, which reads ApplicationContext and ShellConfigSrv.ReadAll to build UserItem
 * rows. Selecting a row hides the window and raises the cancellable BeforeUserChange. If
 * sub-processes are running, it asks the user to confirm and then closes them. It then raises
 * UserChanged with the chosen row and closes the window. If any step stops the switch, the
 * selection is cleared and the window is shown again.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Events;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.Common
{
    /// <summary>
    /// SwitchUserWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SwitchUserWindow : WindowBase
    {
        /// <summary>
        /// Used as the log category when closing sub-processes fails.
        /// </summary>
        private const string LOG_NAME = "Shell";
        /// <summary>
        /// One row in lstUserList. Each saved config gives at most one main row plus one row for
        /// each extra service code that differs from its main code.
        /// </summary>
        public class UserItem
        {
            public string NickName { get; set; }

            public string ServiceCode { get; set; }

            public string ServiceRegion { get; set; }

            public string LastLoginUserId { get; set; }

            /// <summary>
            /// True only for rows built from a config's MutiServiceCodeList. It is passed on
            /// unchanged in SwitchUserEventArgs.
            /// </summary>
            public bool IsMutiServicecode { get; set; }
        }

        /// <summary>
        /// Raised only after sub-processes were closed, or when none were running. It carries the
        /// selected row's LastLoginUserId, ServiceCode and IsMutiServicecode.
        /// </summary>
        public EventHandler<SwitchUserEventArgs> UserChanged;

        /// <summary>
        /// Raised before any confirmation prompt, even when no sub-process runs. If a handler sets
        /// Cancel, the switch stops and the window is shown again.
        /// </summary>
        public EventHandler<CancelEventArgs> BeforeUserChange;

        private Window _parentWindow;

        /// <summary>
        /// Resolved through Dispatcher.Invoke so it can be read from a non-UI thread. The value is
        /// cached once non-null; a null result is looked up again on the next read.
        /// </summary>
        private Window ParentWindow
        {
            get
            {
                if (this._parentWindow == null)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        this._parentWindow = Window.GetWindow(this);
                    }));
                }
                return this._parentWindow;
            }
        }

        private IShellConfigService _shellConfigSrv;

        /// <summary>
        /// Created on first use. It supplies the saved configs read in InitializeListItems.
        /// </summary>
        private IShellConfigService ShellConfigSrv
        {
            get
            {
                if (this._shellConfigSrv == null)
                {
                    this._shellConfigSrv = new ShellConfigService();
                }
                return this._shellConfigSrv;
            }
        }

        private ICustomerService _customerSrv;

        private ICustomerService CustomerSrv
        {
            get
            {
                if (this._customerSrv == null)
                {
                    this._customerSrv = new CustomerService();
                }
                return this._customerSrv;
            }
        }

        private IUserProductService _userProductSrv;

        private IUserProductService UserProductSrv
        {
            get
            {
                if (this._userProductSrv == null)
                {
                    this._userProductSrv = new UserProductService();
                }
                return this._userProductSrv;
            }
        }

        public SwitchUserWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the list each time the window is loaded.
        /// </summary>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitializeListItems();
        }

        private void InitializeListItems()
        {
            this.lstUserList.BeginInit();
            // The list is cleared before the early returns below, so any of those exits leaves it
            // empty.
            this.lstUserList.Items.Clear();

            // 如果currentUser信息为空，直接退出
            CustomerBasicInfo customerBasicInfo = ApplicationContext.Current.CustomerBasicInfo;
            if (customerBasicInfo == null)
            {
                return;
            }

            #region 根据ApplicationContext的服务类别来判定服务切换气泡窗体是呈现或退出
            ProductInfo customerProductInfo = customerBasicInfo.ProductInfo;
            if (customerProductInfo == null)
            {
                return;
            }

            // An empty product category shows the tip text and lists no accounts.
            if (string.IsNullOrWhiteSpace(customerProductInfo.ProductCategory))
            {
                this.txbTip.Visibility = Visibility.Visible;
                return;
            }
            #endregion
            // 获取当前登录用户
            UserBasicInfo user = ApplicationContext.Current.UserBasicInfo;
            if (user == null)
            {
                return;
            }

            this.tbCurrentNickName.Text = user.NickName;
            this.tbServiceCode.Text = customerBasicInfo.CustomerServiceCode;
            // The raw ServiceRegion value is the resource key here. A missing or non-string
            // resource gives null text.
            this.tbServiceRegion.Text = this.TryFindResource(ApplicationContext.Current.ServiceRegion) as string;

            // For a non-empty language other than zh-CN or zh-TW, the window is widened to 253 and
            // both current-user columns get a star width of 1.8.
            if (!string.IsNullOrWhiteSpace(ApplicationContext.Current.Language) && !ApplicationContext.Current.Language.Equals("zh-CN") && !ApplicationContext.Current.Language.Equals("zh-TW"))
            {
                this.Width = 253;
                this.gridCurrentUserCol1.Width = new GridLength(1.8, GridUnitType.Star);
                this.gridCurrentUserCol2.Width = new GridLength(1.8, GridUnitType.Star);
            }

            var sysConfigList = this.ShellConfigSrv.ReadAll();
            var userLst = new List<UserItem>();
            foreach (var config in sysConfigList)
            {
                // 空ui配置信息
                if (String.IsNullOrEmpty(config.NickName)
                    || String.IsNullOrEmpty(config.ServiceRegion)
                    || String.IsNullOrEmpty(config.ServiceCode)
                    || String.IsNullOrEmpty(config.LastLoginUserId))
                {
                    // Configs missing any of the four fields are skipped entirely, including their
                    // extra service codes.
                    continue;
                }
                // 过滤掉当前用户
                if (!user.UserId.Equals(config.LastLoginUserId))
                {
                    userLst.Add(new UserItem()
                    {
                        NickName = config.NickName,
                        ServiceRegion = this.TryFindResource("ServiceRegionDisplayName_" + config.ServiceRegion) as String,
                        ServiceCode = config.ServiceCode,
                        LastLoginUserId = config.LastLoginUserId,
                        IsMutiServicecode = false,
                    });
                }
                // 获取UI配置中的批量服务信息，并且一条记录一行显示
                foreach (var item in config.MutiServiceCodeList)
                {
                    // config.ServiceCode is non-empty here because of the check above, so Equals
                    // cannot be called on null.
                    if (!config.ServiceCode.Equals(item.MutiServiceCode))
                    {
                        userLst.Add(new UserItem()
                        {
                            NickName = config.NickName,
                            ServiceRegion = this.TryFindResource("ServiceRegionDisplayName_" + config.ServiceRegion) as String,
                            ServiceCode = item.MutiServiceCode,
                            LastLoginUserId = config.LastLoginUserId,
                            IsMutiServicecode = true,
                        });
                    }
                }
            }

            this.lstUserList.ItemsSource = userLst;
            this.lstUserList.EndInit();
        }

        /// <summary>
        /// Marking the second click of a double click as handled keeps it from reaching the list,
        /// so only single clicks select a row.
        /// </summary>
        private void WindowBase_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // 只能单击，双击事件屏蔽
            if (e.ClickCount >= 2)
            {
                e.Handled = true;
                return;
            }
        }

        private void lstUserList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 过滤script初始化和和当前登录用户的场合
            UserItem selectItem;
            // Returns when nobody is logged in or the selection is null. This includes the
            // re-entry caused by the finally block setting SelectedItem to null.
            if (String.IsNullOrEmpty(ApplicationContext.Current.UserId) || (selectItem = lstUserList.SelectedItem as UserItem) == null)
            {
                return;
            }

            // Decides in the finally block between closing the window and restoring it. It is set
            // only after the whole switch succeeds.
            bool isClosed = false;

            try
            {
                // Hidden while the events and dialogs run; the finally block either closes it or
                // shows it again.
                this.Visibility = Visibility.Hidden;

                //有任务进行时，给予提示
                ISubProcessService subProService = SubProcessService.Instance;
                IList<string> titles;
                StringBuilder msgBuilder = new StringBuilder();
                // The prompt is built as SelectUserInfoMsg1, then the non-blank titles joined by a
                // full-width comma, then SelectUserInfoMsg2. For titles ["A", "", "B"] the middle
                // part is "A，B".
                bool hasSubProcess = subProService.TryGetSubProcessTitle(out titles);
                if (hasSubProcess)
                {
                    msgBuilder.Append(this.TryFindResource("SelectUserInfoMsg1") as string);

                    bool isHasTaskName = false;

                    foreach (var item in titles)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            isHasTaskName = true;
                            msgBuilder.Append(item);
                            msgBuilder.Append("，");
                        }
                    }

                    if (isHasTaskName)
                    {
                        // Drops the trailing comma only when at least one title was appended.
                        msgBuilder.Remove(msgBuilder.Length - 1, 1);
                    }

                    msgBuilder.Append(this.TryFindResource("SelectUserInfoMsg2") as string);
                }

                CancelEventArgs cancelEArg = new CancelEventArgs(false);
                if (BeforeUserChange != null)
                {
                    BeforeUserChange(this, cancelEArg);
                }

                if (cancelEArg.Cancel)
                {
                    return;
                }

                // Short-circuit evaluation shows the confirmation only when sub-processes exist.
                // Choosing Cancel leaves isClosed false, so the window is restored.
                if (!hasSubProcess ||
                    ScpMessageBox.Show(this, msgBuilder.ToString(), this.TryFindResource("SelectUserInfoTitle") as String, ScpMessageButtonType.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    try
                    {
                        // If closing fails, the error is shown and logged and the method returns
                        // without raising UserChanged, so the window is restored.
                        subProService.CloseAll();
                    }
                    catch (Exception exception)
                    {
                        string msg = this.TryFindResource("SelectUserInfoError") as String;
                        ScpMessageBox.Show(this, msg, MessageBoxImage.Error);
                        LogHelper.ExceptionLog(LOG_NAME, msg, exception);
                        return;
                    }

                    // The window still closes when no handler is attached.
                    if (this.UserChanged != null)
                    {
                        SwitchUserEventArgs eventArgs = new SwitchUserEventArgs()
                        {
                            UserId = selectItem.LastLoginUserId,
                            IsMutiServicecode = selectItem.IsMutiServicecode,
                            ServiceCode = selectItem.ServiceCode
                        }; 

                        this.UserChanged(this, eventArgs);
                    }

                    // Set after UserChanged returns. If a handler throws, the finally block
                    // restores the window instead of closing it.
                    isClosed = true;

                }
            }
            finally
            {
                if (isClosed)
                {
                    this.Close();
                }
                else
                {
                    // Clearing the selection lets the same row be picked again. The
                    // SelectionChanged it triggers exits at the null check.
                    lstUserList.SelectedItem = null;
                    this.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Shows the template's "txbSwitch" marker while the pointer is over an unselected row.
        /// Selected rows and templates without that element are left unchanged.
        /// </summary>
        private void ListBoxItemMouseEnter(object sender, MouseEventArgs e)
        {
            var lsi = sender as ListBoxItem;
            if (lsi == null)
            {
                return;
            }

            if (lsi.IsSelected)
            {
                return;
            }

            // 制作“切换至”显示
            TextBlock tbSwitchMark = lsi.Template.FindName("txbSwitch", lsi) as TextBlock;
            if (tbSwitchMark != null)
            {
                tbSwitchMark.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the same "txbSwitch" marker again when the pointer leaves an unselected row,
        /// mirroring ListBoxItemMouseEnter.
        /// </summary>
        private void ListBoxItemMouseLeave(object sender, MouseEventArgs e)
        {
            var lsi = sender as ListBoxItem;
            if (lsi == null)
            {
                return;
            }

            if (lsi.IsSelected)
            {
                return;
            }

            // 制作“切换至”显示
            TextBlock tbSwitchMark = lsi.Template.FindName("txbSwitch", lsi) as TextBlock;
            if (tbSwitchMark != null)
            {
                tbSwitchMark.Visibility = Visibility.Collapsed;
            }
        }
    }
}
