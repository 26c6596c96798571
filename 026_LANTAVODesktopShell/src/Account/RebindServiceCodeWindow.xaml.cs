/*
 * A dialog that submits a new service code to be rebound to a user ID. The confirm handler first
 * validates the text box locally, then calls the rebind service and hands the pending request to
 * an AsyncRequestExecuter with a success handler and an error handler. Both handlers go through
 * the Dispatcher before touching controls or the window. On success the returned customer code and
 * the trimmed service code are stored in public properties, and DialogResult is set to true so the
 * code that opened the dialog can read them. Every constructor chains to the parameterless one,
 * which creates the bind service.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;


using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.Authentication.Model;
using LANTAVO.Desktop.RestfulService.Authentication.Implement;
using LANTAVO.Desktop.WPF.Utility;
using System.Threading.Tasks;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using log4net;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.Components.Core.Control;
using RestSharp;
using LANTAVO.Desktop.Components.Core;

namespace LANTAVO.Desktop.Shell.Account
{
    /// <summary>
    /// 重新绑定服务编码界面
    /// </summary>
    public partial class RebindServiceCodeWindow : WindowBase
    {
        #region 字段

        /// <summary>
        /// Created in the parameterless constructor; the other constructors chain to it with
        /// this(), so it is set before the click handler can run.
        /// </summary>
        private IUserBindService _userBindService = null;        

        #endregion

        #region 属性

        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerCode { get; set; }

        /// <summary>
        /// 服务编码
        /// </summary>
        public string ServiceCode { get; set; }

        #endregion

        /// <summary>
        /// 用户ID。
        /// </summary>
        private string _userId = string.Empty;

        /// <summary>
        /// 登录账号。
        /// </summary>
        private string _userAccount = string.Empty;

        #region 构造函数

        /// <summary>
        /// Leaves _userId and _userAccount as empty strings; with no account the 8-digit check in
        /// the click handler is skipped.
        /// </summary>
        public RebindServiceCodeWindow()
        {
            InitializeComponent();
            base.SubTitle = "";
            _userBindService = new UserBindService();
        }

        public RebindServiceCodeWindow(string userId)
            : this()
        {
            _userId = userId;
        }

        /// <summary>
        /// Supplying the account turns on the check that rejects a service code equal to an 8-digit
        /// numeric account.
        /// </summary>
        public RebindServiceCodeWindow(string userId, string userAccount)
            : this()
        {
            _userId = userId;            
            _userAccount = userAccount;
        }

        #endregion


        #region 事件

        #region 用户登录

        /// <summary>
        /// 确定。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Empty or whitespace-only input is rejected before any request is sent.
            if (string.IsNullOrWhiteSpace(tbxServiceCode.Text))
            {
                ScpMessageBox.Show(this.TryFindResource(@"ServiceCodeNotNull") as string, System.Windows.MessageBoxImage.Hand);
                return;
            }

            // 8位纯数字服务编码和登录账号相同屏蔽
            if (!string.IsNullOrWhiteSpace(_userAccount) && _userAccount.Length == 8 && RegexUtil.IsInt(_userAccount) && tbxServiceCode.Text.Trim().Equals(_userAccount))
            {
                // For example, with account "12345678" (8 characters that pass RegexUtil.IsInt)
                // and input " 12345678 ", the trimmed text matches and the request is refused; a
                // 7-character account skips this check.
                ScpMessageBox.Show(this.TryFindResource(@"UserAccountIsServiceCode") as string, System.Windows.MessageBoxImage.Hand);
                return;
            }

            // The text is trimmed here and again at the success step, so the value sent and the
            // value stored in ServiceCode match.
            Task<IRestResponse<UserBindResponse>> response = _userBindService.RebindUser(_userId, tbxServiceCode.Text.Trim());

            new AsyncRequestExecuter<UserBindResponse>()
                 .ConfigureRequest(response)
                .UseResponseHander(delegate(UserBindResponse responseObject)
                {
                    // The handler marshals onto the window's UI thread because it reads the text
                    // box and sets DialogResult.
                    this.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            // Any code other than the string form of SUCCESS is shown through
                            // ResponseCode.GetMsg, and the dialog stays open for another try.
                            if (responseObject.Code != ResponseCode.SUCCESS.ToString())
                            {
                                ScpMessageBox.Show(this, ResponseCode.GetMsg(responseObject.Code), System.Windows.MessageBoxImage.Hand);
                                return;
                            }

                            this.CustomerCode = responseObject.Data;
                            this.ServiceCode = tbxServiceCode.Text.Trim();
                            // Both properties are set before DialogResult, because setting
                            // DialogResult closes a window shown with ShowDialog and the caller
                            // reads them afterwards.
                            this.DialogResult = true;

                        }));
                })
                .Error( res =>
                {
                    string errorMsg = null;
                    // When the general error analysis cannot interpret the failed response, the
                    // raw ErrorMessage is shown instead.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError<UserBindResponse>(res, out errorMsg))
                    {
                        errorMsg = res.ErrorMessage;
                    }

                    this.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            ScpMessageBox.Show(errorMsg, System.Windows.MessageBoxImage.Hand);
                        })
                        );
                })
                .Execute();

        }

        #endregion

        #endregion

    }
}
