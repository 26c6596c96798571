/*
 * Profile page handlers that decide which robot entries to show, open chat windows and external
 * sites from menu clicks, sign users on to those sites, and load the list of service regions. Two
 * requests record robot permissions in the shared _isSmartRobot and _isChatFileRobot flags. Their
 * failure paths clear the flags rather than keep old values. The sign-on helpers block until their
 * request finishes and return a token through an out parameter, which
 * imgShoppingMall_MouseLeftButtonDown uses to build its address. Chat windows run as separate
 * processes, and their exit triggers a fresh check of customer service visibility on the UI
 * thread.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using LANTAVO.Common;
using System.Collections;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.RestfulService.ServiceRegion;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.Module.Profile.Model;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.MessageCenter;
using System.Timers;
using LANTAVO.Desktop.Domain.Model;
using RestSharp;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.Core.Session;

#endregion

namespace LANTAVO.Desktop.Module.Profile
{
    /// <summary>
    /// Interaction logic for ProfilePage.xaml
    /// </summary>
    public partial class ProfilePage : Page
    {
        #region 检查客服是否拥有知识中心显示智能机器人的权限

        /// <summary>
        /// Asks the knowledge base service whether the current customer and product are on the
        /// white list for the "CHATFILEROBOT" application, sending the customer, product, Sid, Eid
        /// and service region from ApplicationContext. The answer lands in _isChatFileRobot through
        /// the two handlers below. GetRobotAwResponseHandler also writes this flag, so whichever
        /// response arrives last decides its value.
        /// </summary>
        private void CheckIsChatFileRobot()
        {
            new AsyncRequestExecuter<ResponseBase>()
                .ConfigureRequest(_kbService.CheckKnowledgeCenterRobotWhiteList(ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode,
                    ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode, "CHATFILEROBOT",
                    ApplicationContext.Current.Sid.ToString(), ApplicationContext.Current.Eid.ToString(), ApplicationContext.Current.ServiceRegion))
                .UseResponseHander(CheckChatFileRobotResponseHandler)
                .Error(CheckChatFileRobotRequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// Handles a completed white-list request. Only a Code of "0" with Data exactly equal to
        /// the lowercase string "true" turns the flag on. "True", "1" or an empty Data leave it
        /// off. A non-zero code also clears the flag and logs ErrMsg.
        /// </summary>
        private void CheckChatFileRobotResponseHandler(ResponseBase response)
        {
            if (response.Code == "0")
            {
                if ("true".Equals(response.Data))
                {
                    _isChatFileRobot = true;
                }
                else
                {
                    _isChatFileRobot = false;
                }
            }
            else
            {
                _isChatFileRobot = false;
                LogHelper.ExceptionLog(LOG_NAME, " CheckChatFileRobot Code is not 0", response.ErrMsg);
            }
        }

        /// <summary>
        /// Runs when the request itself fails, for example on a transport error. It clears the flag
        /// so a failed call never leaves the robot enabled, and logs the error message.
        /// </summary>
        private void CheckChatFileRobotRequestErrorHandler(IRestResponse<ResponseBase> response)
        {
            _isChatFileRobot = false;
            LogHelper.ExceptionLog(LOG_NAME, "  CheckChatFileRobot is error", response.ErrorMessage);
        }
        #endregion


        #region 获取菜单上的机器人图标是否显示

        /// <summary>
        /// Fetches the list of application switches for the current customer, product, Sid, Eid and
        /// service region. GetRobotAwResponseHandler turns that list into the smart robot and chat
        /// file robot flags.
        /// </summary>
        private void GetRobotAw()
        {
            AsyncRequestExecuter<BaseResponse<List<AwInfo>>> executer = new AsyncRequestExecuter<BaseResponse<List<AwInfo>>>();
            executer.ConfigureRequest(_kbService.GetAwList(ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode, ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode, ApplicationContext.Current.Sid.ToString(), ApplicationContext.Current.Eid.ToString(), ApplicationContext.Current.ServiceRegion))
                .UseResponseHander(GetRobotAwResponseHandler)
                .Error(GetRobotAwRequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// Converts the returned list into the two flags. A null response, a status other than 200,
        /// a missing entry or a null data value all give false. Only an entry whose data holds true
        /// gives true.
        /// </summary>
        private void GetRobotAwResponseHandler(BaseResponse<List<AwInfo>> response)
        {
            if (response == null)
            {
                _isSmartRobot = false;
                _isChatFileRobot = false;
                LogHelper.ExceptionLog(LOG_NAME, " GetRobotAw response is null", "");
            }
            else
            {
                if (response.status == 200)
                {
                    List<AwInfo> awInfos = response.response;
                    // An entry counts only when both its application code and its serviceRegion
                    // match the current ServiceRegion. For example, a "SMART" entry for a
                    // different region is ignored, and _isSmartRobot ends up false unless a
                    // same-region entry exists.
                    AwInfo smartAwInfo = awInfos.FirstOrDefault(c => c.applicationCode == "SMART" && c.serviceRegion == ApplicationContext.Current.ServiceRegion);
                    AwInfo chatFileAwInfo = awInfos.FirstOrDefault(c => c.applicationCode == "CHATFILEROBOT" && c.serviceRegion == ApplicationContext.Current.ServiceRegion);

                    if (smartAwInfo != null)
                    {
                        if (smartAwInfo.data != null)
                        {
                            // data is a nullable boolean here. The null check above keeps Value
                            // from throwing.
                            _isSmartRobot = smartAwInfo.data.Value;
                        }
                        else
                        {
                            _isSmartRobot = false;
                        }
                    }
                    else
                    {
                        _isSmartRobot = false;
                    }

                    if (chatFileAwInfo != null)
                    {
                        if (chatFileAwInfo.data != null)
                        {
                            _isChatFileRobot = chatFileAwInfo.data.Value;
                        }
                        else
                        {
                            _isChatFileRobot = false;
                        }
                    }
                    else
                    {
                        _isChatFileRobot = false;
                    }
                }
                else
                {
                    _isSmartRobot = false;
                    _isChatFileRobot = false;
                    LogHelper.ExceptionLog(LOG_NAME, " GetRobotAw status is not 200", response.statusDescription);
                }
            }
        }

        /// <summary>
        /// A failed request clears both robot flags and logs the exception object rather than just
        /// the message text.
        /// </summary>
        private void GetRobotAwRequestErrorHandler(IRestResponse<BaseResponse<List<AwInfo>>> response)
        {
            _isSmartRobot = false;
            _isChatFileRobot = false;
            LogHelper.ExceptionLog(LOG_NAME, "  GetRobotAw is error", response.ErrorException);
        }
        #endregion

        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // The image and the count text share one action. The mouse arguments are passed as
            // null because the target handler ignores them.
            txtAnnouncementCount_MouseLeftButtonDown(this, null);
        }

        private void txtAnnouncementCount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.OpenAnnouncementCore();
        }

        /// <summary>
        /// Opens the non-robot chat window after two gates: the user must be logged in, and the day
        /// must be a working day. Failing either shows a message and stops.
        /// </summary>
        private void imgTextService_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationContext appContext = ApplicationContext.Current;

            //检查是否登录
            if (string.IsNullOrEmpty(appContext.UserId))
            {
                var message = TryFindResource("LoginTip") as string;
                ScpMessageBox.Show(message, MessageBoxImage.Hand);
                return;
            }

            //检查非工作日
            var isWorkingDay = WorkingTimeUtils.IsWorkingDay(appContext.CustomerBasicInfo.ProductInfo.ProductCode, appContext.AccessToken, appContext.ServiceRegion);
            if (isWorkingDay == false)
            {
                // The non-working-day text differs depending on whether the robot entry is shown,
                // so users with a robot can be given a different hint.
                if (_isShowRobot)
                {
                    ScpMessageBox.Show(TryFindResource("NonWorkingTime") as string, MessageBoxImage.Exclamation);
                }
                else
                {
                    ScpMessageBox.Show(TryFindResource("NonWorkingTime2") as string, MessageBoxImage.Exclamation);
                }
                return;
            }
            else if (isWorkingDay == null)
            {
                var message = TryFindResource("GetWorkDayError") as string;
                ScpMessageBox.Show(message, MessageBoxImage.Exclamation);
                return;
            }

            var shell = ShellMessageManager.GetInstance(ParentWindow, "scp_session");
            // false selects the non-robot chat mode. ChatWindowClosedHandler refreshes the
            // customer service state once the chat process exits.
            shell.StartChatWindow(false, ChatWindowClosedHandler);
        }

        /// <summary>
        /// Opens the robot chat window. Checks run in a fixed order: login, then contract state and
        /// job category outside the CN area, then, only when the robot entry is hidden, working day
        /// and whether the service staff is already busy. Any failed check shows a message and
        /// returns before the window starts.
        /// </summary>
        private void smartChat_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ApplicationContext appContext = ApplicationContext.Current;
            string userId = appContext.UserId;
            //检查是否登录
            if (string.IsNullOrEmpty(userId))
            {
                var message = TryFindResource("LoginTip") as string;
                ScpMessageBox.Show(message, MessageBoxImage.Hand);
                return;
            }

            //检查合约状态
            var isInContractStates = ContractStateList;
            var productCodeList = ProductCodeList;
            var customerInfo = appContext.CustomerBasicInfo;
            // Outside the CN area, a contract state missing from ContractStateList blocks the
            // chat. Products in ProductCodeList get the ContractTip text and all others get
            // ContractTip1. The product code is upper-cased before the lookup, so the list must
            // hold upper-case codes.
            if (appContext.IsCNArea == false && isInContractStates.Contains(customerInfo.ContractState) == false)
            {
                if (productCodeList.Contains(customerInfo.ProductInfo.ProductCode.ToUpper()))
                {
                    ScpMessageBox.Show(TryFindResource("ContractTip") as string, MessageBoxImage.Exclamation);
                    return;
                }
                ScpMessageBox.Show(TryFindResource("ContractTip1") as string, MessageBoxImage.Exclamation);
                return;
            }
            //检查职能类别
            var serviceUserInfo = appContext.UserBasicInfo;
            // A user with no JobSelectTime has never chosen a job category, so the modal dialog
            // asks for one first. Cancelling it (DialogResult false) stops the chat. Accepting it
            // reloads the personal info when _userId is set.
            if (appContext.IsCNArea == false && serviceUserInfo != null && string.IsNullOrEmpty(serviceUserInfo.JobSelectTime))
            {
                var jobCompetencyWindow = new JobCompetencyWindow(UserSession.Current.UserId, System.Windows.Window.GetWindow(this));
                jobCompetencyWindow.ShowDialog();

                if (jobCompetencyWindow.DialogResult == false)
                {
                    return;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(_userId))
                    {
                        GetCustomerUserPersonalInfoAsync();
                    }
                }
            }

            // These working-day and busy-staff checks are skipped when the robot entry is shown.
            if (!_isShowRobot)
            {
                var isWorkingDay = WorkingTimeUtils.IsWorkingDay(customerInfo.ProductInfo.ProductCode, appContext.AccessToken, appContext.ServiceRegion);
                if (isWorkingDay == false)
                {
                    ScpMessageBox.Show(TryFindResource("NonWorkingTime") as string, MessageBoxImage.Exclamation);
                    return;
                }
                if (isWorkingDay == null)
                {
                    var message = TryFindResource("GetWorkDayError") as string;
                    ScpMessageBox.Show(message, MessageBoxImage.Exclamation);
                    return;
                }

                //检查客服是否处于正在被用的状态
                if (appContext.IsCNArea == false)
                {

                    string errorMsg;
                    // CheckIsImUsing returns true when the chat cannot start, and gives the reason
                    // in errorMsg, which is shown as-is.
                    if (CheckIsImUsing(userId, appContext.CustomerBasicInfo.ProductInfo.ProductCode, appContext.AccessToken, customerInfo.ServiceStaffId, out errorMsg))
                    {
                        ScpMessageBox.Show(this.ParentWindow, errorMsg, TryFindResource("ErrorTitleTip") as string, ScpMessageButtonType.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
            }
            var shell = ShellMessageManager.GetInstance(ParentWindow, "scp_session");
            // true selects the robot chat mode. Both chat modes share the same close handler.
            shell.StartChatWindow(true, ChatWindowClosedHandler);
        }

        /// <summary>
        /// Renders the page into a PNG file at 96 DPI. The pixel size comes from the page Content's
        /// ActualWidth and ActualHeight, truncated to integers, so the Content must be a laid-out
        /// FrameworkElement. A 640.7 by 480.2 content gives a 640 by 480 image.
        /// </summary>
        private void SaveWindowContent(ProfilePage source, string fileName)
        {
            var ui = source.Content as FrameworkElement;
            var rtb = new RenderTargetBitmap((int)ui.ActualWidth, (int)ui.ActualHeight, 96d, 96d,
                PixelFormats.Default);
            rtb.Render(source);

            var png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(rtb));
            using (Stream fs = File.Open(fileName, FileMode.OpenOrCreate))
            {
                png.Save(fs);
            }
        }

        /// <summary>
        /// Runs when a chat window process exits. Process.Exited may fire off the UI thread, so the
        /// visibility check is marshalled through the Dispatcher. The handler detaches itself first
        /// so one exit cannot trigger it twice. Senders that are not a Process are ignored.
        /// </summary>
        void ChatWindowClosedHandler(object sender, EventArgs e)
        {
            var process = sender as Process;
            if (process == null)
            {
                return;
            }
            process.Exited -= ChatWindowClosedHandler;
            this.Dispatcher.Invoke(new Action(() => CheckCustomerServiceVisible(_userId, _accessToken, _product, _serviceRegion)));
        }

        #region  登录市场服务网
        /// <summary>
        /// Gets a sign-on token from the identity URL by a form POST carrying the grant type, the
        /// tenant (customer service code), the user id and the app id. The request times out after
        /// 5 * 1000 = 5000 ms. The handlers write captured locals that are read after ExecuteSynch
        /// returns, so the result depends on the call finishing its handlers before returning.
        /// </summary>
        private bool TryGetSignOnToken(out string signOnToken)
        {
            string identityUrl = ApplicationParameter.ZentelixMarketIamURL;
            RestAsyncExecuter<IAMTokenResponse> restExecuter = new RestAsyncExecuter<IAMTokenResponse>(identityUrl);
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            ApplicationContext appContext = ApplicationContext.Current;
            string userId = appContext.UserId;
            parameters.Add("grant_type", "verifyUser_credentials");
            parameters.Add("tenantId", appContext.CustomerBasicInfo.CustomerServiceCode);
            parameters.Add("verifyUserId", userId);
            parameters.Add("appId", "YOUR_APP_ID");

            bool isSuccess = false;
            string token = string.Empty;
            new AsyncRequestExecuter<IAMTokenResponse>()
                .SetRequestTimeOut(5 * 1000)
                .ConfigureRequest(restExecuter.ExecutePostTask(parameters))
                .UseResponseHander((IAMTokenResponse res) =>
                {
                    if (res == null)
                    {
                        SaveGetSignOnTokenLog(userId, identityUrl, parameters, " result is emtpy!", new StackTrace().ToString());
                        return;
                    }

                    token = res.token;
                    if (string.IsNullOrWhiteSpace(token))
                    {
                        SaveGetSignOnTokenLog(userId, identityUrl, parameters, " token is empty");
                    }

                    // Success means any non-null response arrived. A blank token is logged but
                    // still returns true with an empty token, so callers cannot rely on the return
                    // value alone for a usable token.
                    isSuccess = true;
                })
                .Error((response) =>
                {
                    StringBuilder logWriteHelper = new StringBuilder();
                    Exception exception = response.ErrorException;
                    if (exception != null)
                        logWriteHelper.AppendLine(exception.ToString());
                    logWriteHelper.Append(response.Content);

                    // A transport failure returns false. The log gathers the exception text, when
                    // there is one, followed by the raw response body.
                    SaveGetSignOnTokenLog(userId, identityUrl, parameters, " error!", logWriteHelper.ToString());
                })
                .ExecuteSynch(true);
            signOnToken = token;
            return isSuccess;
        }

        /// <summary>
        /// Same contract as TryGetSignOnToken, but the request comes from AuthorizeSrv using the
        /// user id and customer service code, with the executer's default timeout. It returns true
        /// for any non-null result, even one with a blank token.
        /// </summary>
        private bool TryGetSignOnToken_V2(out string signOnToken)
        {
            bool isSuccess = false;
            string token = string.Empty;
            ApplicationContext appContext = ApplicationContext.Current;
            string userId = appContext.UserId;
            new AsyncRequestExecuter<MarketSSOTokenResult>()
                .ConfigureRequest(AuthorizeSrv.TryGetSignOnToken(userId, appContext.CustomerBasicInfo.CustomerServiceCode))
                .UseResponseHander((MarketSSOTokenResult res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "Get ZentelixMarket SignOn Token result is emtpy. userId:" + userId, "");
                        return;
                    }

                    var code = res.Code;
                    token = res.token;
                    if (string.IsNullOrWhiteSpace(token))
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "Get ZentelixMarket token is empty. userId:" + userId, "");
                    }

                    isSuccess = true;
                })
                .Error((response) =>
                {
                    StringBuilder logWriteHelper = new StringBuilder();
                    Exception exception = response.ErrorException;
                    if (exception != null)
                        logWriteHelper.AppendLine(exception.ToString());
                    logWriteHelper.Append(response.Content);

                    LogHelper.ExceptionLog(LOG_NAME, "Get ZentelixMarket SignOn Token error. userId:" + userId, logWriteHelper.ToString());
                })
                .ExecuteSynch(true);
            signOnToken = token;
            return isSuccess;
        }

        /// <summary>
        /// Requests a sign-on token for the knowledge site using the user's name as email and the
        /// cellphone. The token arrives in Data when Code is "0".
        /// </summary>
        private bool TryGetSignOnDigiKnowToken(out string signOnToken)
        {
            bool isSuccess = false;
            string token = string.Empty;
            ApplicationContext appContext = ApplicationContext.Current;
            string userId = appContext.UserId;
            string email = appContext.UserBasicInfo.UserName;
            string tel = appContext.UserBasicInfo.Cellphone;
            Dictionary<string, string> datas = new Dictionary<string, string>();
            datas.Add("email", email);
            datas.Add("phone", tel);
            // The JSON of email and phone is built only for the log lines below; the request
            // itself takes the two values directly.
            string data = JsonHelper.SerializeObject(datas, true, false, "yyyy-MM-dd HH:mm:ss");
            new AsyncRequestExecuter<ResponseBase>()
                .ConfigureRequest(AuthorizeSrv.TryGetSignOnKnowToken(email, tel))
                .UseResponseHander((ResponseBase res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "Get DigiKnow SignOn Token result is emtpy. email:" + email, "");
                        return;
                    }

                    if (res.Code == "0")
                    {
                        token = res.Data;
                    }
                    else
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "Get DigiKnow token fail. data:" + data, "");
                    }

                    // This is reached for every non-null result, including a non-zero Code. In
                    // that case the method returns true with an empty token.
                    isSuccess = true;
                })
                .Error((response) =>
                {
                    StringBuilder logWriteHelper = new StringBuilder();
                    Exception exception = response.ErrorException;
                    if (exception != null)
                        logWriteHelper.AppendLine(exception.ToString());
                    logWriteHelper.Append(response.Content);

                    LogHelper.ExceptionLog(LOG_NAME, "Get DigiKnow SignOn Token error. data:" + data, logWriteHelper.ToString());
                })
                .ExecuteSynch(true);
            signOnToken = token;
            return isSuccess;
        }

        /// <summary>
        /// Builds one log entry of the form "userId" + id + " login " + url + content, a line
        /// "parameter:", then the parameters as JSON. For user u1 and content " error!" the first
        /// line reads "userIdu1 login &lt;url&gt; error!". The content strings passed in start with
        /// a space for that reason. otherLog carries a stack trace or the response details.
        /// </summary>
        private void SaveGetSignOnTokenLog(string userId, string identityUrl, Dictionary<string, string> parameters, string content, string otherLog = null)
        {
            var errMsg = new StringBuilder("userId");
            errMsg.Append(userId);
            errMsg.Append(" login ");
            errMsg.Append(identityUrl);
            errMsg.AppendLine(content);
            errMsg.AppendLine("parameter:");
            errMsg.Append(JsonHelper.SerializeObject(parameters, true, false, "yyyy-MM-dd HH:mm:ss"));
            LogHelper.ExceptionLog(LOG_NAME, errMsg.ToString(), otherLog);
        }
        #endregion

        #region 市场服务网

        /// <summary>
        /// Opens the market site in a browser. When the customer state check passes and a token is
        /// obtained, the address becomes the sso-login path with the token and tracking parameters.
        /// Otherwise it is the base URL with only the tracking parameters. A token failure also
        /// shows a connection hint before the page opens.
        /// </summary>
        private void imgShoppingMall_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StringBuilder builder = new StringBuilder(ApplicationParameter.ZentelixMarketURL);
            string errorMessage = ApplicationContext.Current.CheckCustomerState(false);
            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                string signOnToken = string.Empty;
                if (TryGetSignOnToken_V2(out signOnToken))
                {
                    builder.Append("/sso-login?userToken=");
                    builder.Append(signOnToken);
                    builder.Append("&utm_source=es_ZentelixCloudMain&hmsr=es_ZentelixCloudMain&utm_medium=referral&hmpl=referral");
                }
                else
                {
                    StringBuilder mesage = new StringBuilder(TryFindResource("ZentelixEscloudMallConnectFail1") as string);
                    if (UserSession.Current.IsCNArea)
                    {
                        // The hint names a different domain pattern for the CN area than for
                        // elsewhere, placed between the two resource texts.
                        mesage.Append("*.zentelixcloud.com.cn");
                    }
                    else
                    {
                        mesage.Append("*.zentelixcloud.com");
                    }
                    mesage.Append(TryFindResource("ZentelixEscloudMallConnectFail2") as string);
                    ScpMessageBox.Show(mesage.ToString(), MessageBoxImage.Asterisk);
                    builder.Append("?utm_source=es_ZentelixCloudMain&hmsr=es_ZentelixCloudMain&utm_medium=referral&hmpl=referral");
                }
            }
            else
            {
                builder.Append("?utm_source=es_ZentelixCloudMain&hmsr=es_ZentelixCloudMain&utm_medium=referral&hmpl=referral");
            }

            string customInfo = "ZentelixCloudMain " + ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode;

            IDictionary<string, BrowserInfo> dicBrowser = DicMarketBrowser;
            string finalProcessName;
            // TryGetOpenBrowser picks an installed browser from DicMarketBrowser. If none is
            // found, the CN area falls back to the system default handler, while other areas list
            // the supported browsers and stop without opening anything or writing the operation
            // log.
            if (!UrlOpenBrowserHelper.TryGetOpenBrowser(dicBrowser, true, out finalProcessName))
            {
                if (UserSession.Current.IsCNArea)
                {
                    Process.Start(builder.ToString());
                    RecordLogWriteHelper.AddOperationLog(customInfo, OperateType.AccessMarket.ToString(), LOG_NAME);
                }
                else
                {
                    StringBuilder mesage = new StringBuilder(TryFindResource("NotInstallMarketSupportBorwser1") as string);

                    bool any = false;
                    // Each browser adds "DisplayName:Version、" to the message. With two entries
                    // the text ends "A:1、B:2、", and the last separator is removed below before the
                    // closing resource text is added.
                    foreach (var item in dicBrowser.Values)
                    {
                        mesage.Append(item.DisplayName);
                        mesage.Append(":");
                        mesage.Append(item.Version.ToString());
                        mesage.Append("、");
                        any = true;
                    }
                    var length = mesage.Length;
                    if (any && length > 0)
                    {
                        mesage.Remove(length - 1, 1);
                        mesage.Append(TryFindResource("NotInstallMarketSupportBorwser2") as string);
                    }
                    ScpMessageBox.Show(mesage.ToString(), System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
            }
            else
            {
                // The chosen browser's process name is started with the address as its argument.
                // The access is recorded in the operation log along with the customer service
                // code.
                Process.Start(finalProcessName, builder.ToString());
                RecordLogWriteHelper.AddOperationLog(customInfo, OperateType.AccessMarket.ToString(), LOG_NAME);
            }
        }

        #endregion

        /// <summary>
        /// Opens the knowledge site after the customer state check; a non-empty error message is
        /// shown and stops the open. The tracking parameters are appended with "&amp;", so
        /// ZentelixKnowURL must already contain a query string.
        /// </summary>
        private void imgDigiKnow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string knowURL = ApplicationParameter.ZentelixKnowURL;
            string errorMsg = ApplicationContext.Current.CheckCustomerState(false);
            if (string.IsNullOrWhiteSpace(errorMsg) == false)
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Exclamation);
                return;
            }

            knowURL += "&utm_source=es_ZentelixCloudMain&hmsr=es_ZentelixCloudMain&utm_medium=referral&hmpl=referral";

            var optSys = "Profile";

            Process.Start(knowURL);

            RecordLogWriteHelper.AddOperationLog(optSys, OperateType.AccessZentelixKnow.ToString(), LOG_NAME);
        }

        /// <summary>
        /// Opens the community site after the customer state check. The configured URL is a format
        /// string whose {0} placeholder receives the access token. The record log uses _role and
        /// _userId from page state.
        /// </summary>
        private void imgDigiAsk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string zentelixMarketURL = ApplicationParameter.ZentelixAskURL;

            string strErrMessage = ApplicationContext.Current.CheckCustomerState(false);
            if (string.IsNullOrWhiteSpace(strErrMessage) == false)
            {
                ScpMessageBox.Show(strErrMessage, System.Windows.MessageBoxImage.Exclamation);
                return;
            }

            ApplicationContext context = ApplicationContext.Current;
            zentelixMarketURL = string.Format(zentelixMarketURL, context.AccessToken);

            System.Diagnostics.Process.Start(zentelixMarketURL);
            RecordLogWriteHelper.AddOperationRecordLog("Community", "", _role, "SCPMain", _userId);
        }

        /// <summary>
        /// Scrolls the sv1 strip 100 units left. A move that would pass zero snaps to the left end
        /// instead. For example, an offset of 60 goes to 0 and an offset of 250 goes to 150.
        /// </summary>
        private void imgLeftScroll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sv1.HorizontalOffset < 0)
            {
                return;
            }
            if ((this.sv1.HorizontalOffset - 100) < 0)
            {
                this.sv1.ScrollToLeftEnd();
            }
            else
            {
                this.sv1.ScrollToHorizontalOffset(this.sv1.HorizontalOffset - 100);
            }
        }

        /// <summary>
        /// Scrolls 100 units right, snapping to the right end when the move would pass
        /// ScrollableWidth. For example, with ScrollableWidth 350, an offset of 300 snaps to 350
        /// and an offset of 200 goes to 300.
        /// </summary>
        private void imgRightScroll_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((this.sv1.HorizontalOffset + 100) > this.sv1.ScrollableWidth)
            {
                this.sv1.ScrollToRightEnd();
            }
            else
            {
                this.sv1.ScrollToHorizontalOffset(this.sv1.HorizontalOffset + 100);
            }
        }

        #region  ServiceRegionCode

        /// <summary>
        /// Loads the service region list and binds it to lstServiceRegion, selecting the cached
        /// region. When the cached region is not on the list, the selection is corrected and the
        /// cache fixed. A null response, a non-zero code or an empty list is logged and leaves the
        /// list unbound.
        /// </summary>
        private void LoadServiceRegionList()
        {
            IServiceRegionService service = new ServiceRegionService();
            List<ServiceRegionInfo> serviceRegionList = null;
            var appCurrent = ApplicationContext.Current;
            new AsyncRequestExecuter<ServiceRegionResponse>()
                .ConfigureRequest(service.GetServiceRegionList(appCurrent.AccessToken, 1))
                .UseResponseHander((ServiceRegionResponse res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get service region list fail, response is empty.", new StackTrace().ToString());
                        return;
                    }

                    var code = res.Code;
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get service region list fail, code is " + code, res.ErrMsg);
                        return;
                    }

                    serviceRegionList = res.ServiceRegionInfoList;
                    if (serviceRegionList == null || serviceRegionList.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get service region list fail, language list is empty.", new StackTrace().ToString());
                        return;
                    }

                    // Display names are filled in before binding, because DisplayMemberPath below
                    // reads RegionDisplayName.
                    ReloadServiceRegionDisplayValue(serviceRegionList, false);

                    // The response handler may run off the UI thread, so all control updates go
                    // through the Dispatcher.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.lstServiceRegion.ItemsSource = serviceRegionList;
                        lstServiceRegion.DisplayMemberPath = "RegionDisplayName";
                        lstServiceRegion.SelectedValuePath = "Region";

                        string serviceRegion = appCurrent.ServiceRegion;
                        // With no cached region, nothing is selected and SelectionChanged is never
                        // attached in this method.
                        if (string.IsNullOrEmpty(serviceRegion) == false)
                        {
                            string defaultServMsg = string.Empty;
                            //检查缓存区域在服务段中是否存在
                            if (CheckServiceRegionCurrentItem(serviceRegionList, serviceRegion, out defaultServMsg) == false)
                            {
                                //切换选中事件
                                lstServiceRegion.SelectionChanged += lstServiceRegion_SelectionChanged;
                                //若不存在， 则提示并取第一个服务器语言作为当前语言。
                                if (string.IsNullOrWhiteSpace(defaultServMsg))
                                {
                                    // With no default region offered, the first list entry is
                                    // used. The list is known to be non-empty at this point.
                                    LogHelper.OperationLog(LOG_NAME, "fix service region fail by default is empty.");

                                    ScpMessageBox.Show(TryFindResource("ServiceRegionValueNotExist") as string,
                                        MessageBoxImage.Exclamation);

                                    lstServiceRegion.SelectedIndex = 0;
                                }
                                else
                                {
                                    ScpMessageBox.Show(TryFindResource("ServiceRegionValueNotExist2") as string,
                                        MessageBoxImage.Exclamation);
                                    lstServiceRegion.SelectedValue = defaultServMsg;
                                }
                                //修正缓存服务区域
                                this.FixServiceRegion();
                            }
                            else
                            {
                                // The handler is attached only after the cached value is selected,
                                // so restoring the saved region does not raise a change.
                                lstServiceRegion.SelectedValue = serviceRegion;
                                lstServiceRegion.SelectionChanged += lstServiceRegion_SelectionChanged;
                            }
                        }
                    }));
                })
                .Error((response) =>
                {
                    string errorMsg;
                    StringBuilder logWriteHelper = new StringBuilder();
                    Exception exception = response.ErrorException;
                    if (exception != null)
                        logWriteHelper.AppendLine(exception.ToString());
                    logWriteHelper.Append(response.Content);
                    // A known general error supplies its own message. Otherwise the generic
                    // load-failure text is used, both for the log and for the message box shown on
                    // the UI thread.
                    if (ResponseErrorHelper.TryAnalysisGeneralError(response,
                        out errorMsg, TryFindResource("LoadServiceRegionList") as string) == false)
                    {
                        errorMsg = TryFindResource("ServiceRegionListLoadFail") as string;
                    }
                    LogHelper.ExceptionLog(LOG_NAME, errorMsg, logWriteHelper.ToString());

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                }).Execute();
        }
        #endregion
    }
}
