/*
 * Lets the user pick a new role for one user account from a combo box and submit it to the user
 * service. The two-argument constructor captures the session access token, the user id and the
 * current status, then loads the customer's roles synchronously. The Loaded handler binds that
 * list and preselects the current status. Confirm sends the selected value as the role id and
 * closes the window. Cancel closes it without sending a request.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Account.Model;

namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// ChangePermissions.xaml 的交互逻辑
    /// </summary>
    public partial class ChangePermissions : LANTAVO.Desktop.Components.Core.WindowBase
    {

        #region 私有字段

        private const string LOG_NAME = "ChangePermissions";
        private string _accessToken;
        private List<RoleBaseInfo> _roleBaseInfo;
        private string _userId = "";
        private string _userStatus = "";
        private IUserService _userService;
        private ICustomerService _customerService;

        #endregion

        public ChangePermissions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Roles are loaded here, before the window is shown, so _roleBaseInfo is already filled
        /// when WindowBase_Loaded binds it.
        /// </summary>
        public ChangePermissions(string userId, string userStatus)
        {
            InitializeComponent();
            _accessToken = LANTAVO.Desktop.Core.Session.UserSession.Current.AccessToken;
            _userId = userId;
            _userStatus = userStatus;
            _userService = new UserService();
            _customerService = new CustomerService();
            GetCustomerAllRoleInfo();
        }
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            cmb_rolelist.ItemsSource = _roleBaseInfo;
            // Preselects the entry whose selected value equals the status string passed to the
            // constructor.
            cmb_rolelist.SelectedValue = _userStatus;
        }

        /// <summary>
        /// 获取客户角色
        /// </summary>
        private void GetCustomerAllRoleInfo()
        {
            _roleBaseInfo = new List<RoleBaseInfo>();
            try
            {
                var result = _customerService.GetCustomerAllRoleInfo(_accessToken);
                // Blocks the calling thread until the request finishes. Any failure, including the
                // wrapped ErrorException thrown below, is logged and leaves the role list empty.
                result.Wait();
                if (result.Result.ErrorException != null)
                {
                    throw new Exception("获取客户角色异常", result.Result.ErrorException);
                }
                if (result.Result != null && result.Result.Data != null)
                {
                    _roleBaseInfo = result.Result.Data;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "获取客户角色异常", ex);
                return;
            }
        }

        private void Confirm_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With nothing selected the click is ignored and the window stays open.
            if (cmb_rolelist.SelectedValue == null)
            {
                return;
            }
            setJurisdiction(cmb_rolelist.SelectedValue.ToString());
        }
        private void Cancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// 改变用户角色
        /// </summary>
        /// <param name="roleId"></param>
        private void setJurisdiction(String roleId)
        {
            // No request is sent when the user id is null or empty, as with the parameterless
            // constructor.
            if (!string.IsNullOrEmpty(_userId))
            {
                // The request runs through Dispatcher.Invoke on the window's thread. The window is
                // closed whether or not an error message was shown.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    var result = _userService.SetUserRole(_accessToken, _userId, roleId);
                    try
                    {
                        if (result.Exception != null)
                        {
                            ScpMessageBox.Show(result.Exception.Message, System.Windows.MessageBoxImage.Error);
                        }
                        this.Close();
                    }
                    catch (Exception exception)
                    {
                        ScpMessageBox.Show(exception.Message, MessageBoxImage.Error);
                    }
                }));
            }
        }
    }
}
