/*
 * Handles clicks on the logged-in user's profile page. It checks the account state and
 * permissions, then either starts helper executables from the shared folder with command-line
 * flags or opens chat and knowledge-search windows. Most launch handlers follow the same order:
 * ask ApplicationContext whether the customer state blocks the action, write a browse operation
 * log, build a flag string from _userId, _accessToken and the bound product, and pass it to
 * SubProcessSrv.OpenWithParams, showing its message on failure. Issue submission adds a cached
 * product-permission lookup and, for one product code, a contract check whose handlers set the
 * shared isContact field. Chat handlers call remote services with timed waits, and a background
 * request sets _isSmartRobot.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Common;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.Record;
using System.IO;
using System.Text;
using System.Collections.Generic;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.Components.Core.KnowledgeSearch;
using System.Diagnostics;
using System.Threading.Tasks;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;
using LANTAVO.Desktop.Components.Core;
using System.Net;
using LANTAVO.Desktop.Components.Core.Control;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Module.Profile
{
    /// <summary>
    /// ProfilePage.xaml 的交互逻辑
    /// 用于获取个人信息（登录用户才可以）
    /// </summary>
    public partial class ProfilePage : Page
    {

        #region [Method]
        #region 工单相关
        /// <summary>
        /// 提交工单界面点击
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">消息参数</param>
        private void imgIssueSubmit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Held in a local so every check and flag below reads the same context instance.
            ApplicationContext applicationContext = ApplicationContext.Current;

            //检验客户状态，当禁用或客户取消保修的情况下，不能执行后续操作
            string checkCustomerStateMsg = applicationContext.CheckCustomerState(false);
            // CheckCustomerState returns a non-blank message when the action is blocked and a
            // blank or null one otherwise, so the message is both the verdict and the text shown.
            if (!string.IsNullOrWhiteSpace(checkCustomerStateMsg))
            {
                // Shown with an exclamation icon; returning here stops before the permission
                // lookup, so a blocked customer causes no product request.
                ScpMessageBox.Show(checkCustomerStateMsg, System.Windows.MessageBoxImage.Exclamation);
                return;
            }
			 // 判断客户所绑定的产品是否可维护工单
            if (!CheckCurrentProductCanSubmitIssue())
            {
                // CheckCurrentProductCanSubmitIssue has already shown its own message, so this
                // return only stops the launch.
                return;
            }
            // 产品代码为15时,验证当前客户是否有合同。
            if ("15".Equals(applicationContext.CustomerBasicInfo.ProductInfo.ProductCode))
            {
                // The contract check runs only for product code "15". isContact is read on the
                // next line, so the handlers must have run before CheckCustomerContactExpired
                // returns; that request is started with ExecuteSynch(true), not the Execute used
                // elsewhere in this class.
                CheckCustomerContactExpired(applicationContext.CustomerBasicInfo.CustomerServiceCode, applicationContext.CustomerBasicInfo.ProductInfo.ProductCode);
                if (!isContact)
                {
                    return;
                }
            }
            // The browse log is written only after every check has passed, so blocked attempts
            // leave no Issue entry.
            RecordLogWriteHelper.AddOperationLog("Issue", OperateType.Browse.ToString(), LOG_NAME);
            //组装参数命令字符串
            StringBuilder parameters = new StringBuilder();

            // Each flag is appended with a leading space only when its value is non-blank. For
            // example, user u1, token t1 and phone 123 with no mail give " -u u1 -at t1 -phone
            // 123".
            if (!string.IsNullOrWhiteSpace(_userId))
            {
                parameters.Append(" -u ");
                parameters.Append(_userId);
            }
            if (!string.IsNullOrWhiteSpace(_accessToken))
            {
                parameters.Append(" -at ");
                parameters.Append(_accessToken);
            }

            UserBasicInfo userBasicInfo = applicationContext.UserBasicInfo;
            // When UserBasicInfo is null, the phone and mail flags are left out and the launch
            // still goes ahead.
            if (userBasicInfo != null)
            {
                string userPhone = userBasicInfo.Cellphone;
                if (!string.IsNullOrWhiteSpace(userPhone))
                {
                    parameters.Append(" -phone ");
                    parameters.Append(userPhone);
                }

                string email = userBasicInfo.Mail;
                if (!string.IsNullOrWhiteSpace(email))
                {
                    parameters.Append(" -email ");
                    parameters.Append(email);
                }
            }
            ProductInfo productInfo = applicationContext.CustomerBasicInfo.ProductInfo;
            // The test is on ProductCode but the value passed is ProductCategory, so a customer
            // with no bound product code gets no -ProductCategory flag even if a category is set.
            if (!string.IsNullOrWhiteSpace(productInfo.ProductCode))
            {
                parameters.Append(" -ProductCategory ");
                parameters.Append(productInfo.ProductCategory);
            }
            // -callme Y is added only outside the CN area and only when _isCallMe is set; CN users
            // never get it.
            if (!UserSession.Current.IsCNArea && _isCallMe) // 临时，对应界面写死隐藏然后代码控制
            {
                parameters.Append(" -callme ");
                parameters.Append("Y");
            }

            //获取工单程序路径y
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
            string message;
            // OpenWithParams starts the executable with the shared folder as its working
            // directory; when it returns false it fills message, which is shown as an error.
            if (!SubProcessSrv.OpenWithParams(Path.Combine(path, ISSUE_EXE), parameters.ToString(), path, out message))
            {
                ScpMessageBox.Show(message, System.Windows.MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// 检验客户的合同情况是否为已经维护合同
        /// </summary>
        /// <param name="serviceCode">客户服务代码</param>
        /// <param name="productCode">产品编码</param>
        private void CheckCustomerContactExpired(string serviceCode, string productCode)
        {
            // Wires this page's response handler and an inline error callback. Both write
            // isContact and show message boxes through this page's Dispatcher.
            var requester = new AsyncRequestExecuter<ServiceStaffContactResponse>();
            ICustomerService customerService = _customerService;

            requester
               .ConfigureRequest(customerService.CheckCustomerContactExpired(serviceCode, productCode))
               .UseResponseHander(CustomerContactExpiredResponseHandler)
               .Error(res =>
               {
                   this.Dispatcher.Invoke(() =>
                   {
                       LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Check Customer Contact Expired fail!", res.ErrorMessage);
                       // A failed request counts as no contract, so the issue launch in the caller
                       // stops.
                       isContact = false;
                       ScpMessageBox.Show(this.TryFindResource("CheckContactFail") as string,
                            System.Windows.MessageBoxImage.Error);
                   });
               })
               .ExecuteSynch(true);
        }
        /// <summary>
        /// 维护合同响应处理方法
        /// </summary>
        /// <param name="response"></param>
        private void CustomerContactExpiredResponseHandler(ServiceStaffContactResponse response)
        {
            // The whole handler runs through Dispatcher.Invoke, so the isContact write and the
            // message boxes happen on the page's thread.
            this.Dispatcher.Invoke(() =>
            {
                if (response != null && response.Code == "0")
                {
                    // With code "0", Data "Contact" allows the launch and "Expired" blocks it; any
                    // other Data value leaves isContact as it was.
                    if ("Contact".Equals(response.Data))
                    {
                        isContact = true;
                        LANTAVO.Common.LogHelper.OperationLog(LOG_NAME, "Customer is Contact.");
                    }
                    else if ("Expired".Equals(response.Data))
                    {
                        isContact = false;
                        LANTAVO.Common.LogHelper.OperationLog(LOG_NAME, "Customer is Expired.");
                        // A missing salesman contact and a contact with no name or no phone both
                        // show only ExpiredMessage01; the salesman details are added only when
                        // both are present.
                        if (response.salesmanContact == null)
                        {
                            ScpMessageBox.Show(this.TryFindResource("ExpiredMessage01") as string,
                                MessageBoxImage.Information);
                        }
                        else if (response.salesmanContact.Name == null || response.salesmanContact.Phone == null)
                        {
                            ScpMessageBox.Show(this.TryFindResource("ExpiredMessage01") as string,
                                MessageBoxImage.Information);
                        }
                        else
                        {
                            // Built as ExpiredMessage01, a newline, ExpiredMessage02 plus the
                            // name, a newline, then ExpiredMessage03 plus the phone, shown with a
                            // warning icon.
                            ScpMessageBox.Show(this.TryFindResource("ExpiredMessage01") as string + "\n" + this.TryFindResource("ExpiredMessage02") + response.salesmanContact.Name + " \n" +
                                this.TryFindResource("ExpiredMessage03") + response.salesmanContact.Phone,
                                MessageBoxImage.Warning);
                        }
                    }
                }
                else
                {
                    // A null response and a non-"0" code are logged differently, but both end as
                    // no contract with the CheckContactFail message.
                    if (response == null)
                    {
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Check Customer Contact Expired Fail. response is null", "");
                    }
                    else
                    {
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "Check Customer Contact Expired Fail. code is " + response.Code, response.ErrMsg);
                    }
                    //设不成功则为合同过期
                    isContact = false;
                    ScpMessageBox.Show(this.TryFindResource("CheckContactFail") as string,
                        MessageBoxImage.Error);

                }
            });
        }

        /// <summary>
        /// 工单子进程退出时，重新获取处理中工单数量并移除退出监控事件
        /// </summary>
        private void IssueSubProcess_Exited(object sender, EventArgs e)
        {
            // The processing-issue count is refreshed first; the unsubscribe below runs only when
            // sender is a Process.
            GetProcessingIssueCountAsync();

            Process proc = sender as Process;
            if (proc == null)
            {
                return;
            }
            // Detaching stops this page from being called again for the same Process object and
            // drops the reference that the event holds to this page.
            proc.Exited -= IssueSubProcess_Exited;
        }

        /// <summary>
        /// Fetches, on first use, the list of products the signed-in customer may submit issues
        /// for. Only a successful, non-null result is cached, so after a failure the next read
        /// queries the service again. Returns null when there is no service code or the lookup
        /// fails.
        /// </summary>
        private List<ProductInfo> CanSubmitIssueProductInfos
        {
            get
            {
                if (_canSubmitIssueProductInfos == null)
                {
                    // Without a service code no request is made and null is returned, which the
                    // caller reports as CannotGetSubmitIssueList.
                    string userServiceCode = UserSession.Current.ServiceCode;
                    if (!string.IsNullOrWhiteSpace(userServiceCode))
                    {
                        try
                        {
                            // CN users get the plain product list. Other areas request products by
                            // permission with the single value "F" and a wait length taken from
                            // configuration.
                            if (UserSession.Current.IsCNArea)
                            {
                                Task<IRestResponse<List<ProductInfo>>> task = new CustomerProductService().GetProductInfos(userServiceCode, "");
                                // The wait is capped at 5000 ms; a task that has not completed by
                                // then is treated as a failure.
                                task.Wait(5000);
                                // A timed-out or faulted task throws below, so the catch below
                                // logs the failure.
                                if (task.Status == TaskStatus.RanToCompletion && task.Result != null && task.Result.Data != null)
                                {
                                    // Only a completed task with a non-null response and data is
                                    // stored. The list itself may be empty, in which case every
                                    // product is refused.
                                    _canSubmitIssueProductInfos = task.Result.Data;
                                }
                                else
                                {
                                    throw new Exception("Response data is empty!!");
                                }
                            }
                            else
                            {
                                // If this wait runs out, nothing is thrown: the field stays null
                                // and null is returned without a log entry.
                                Task<IRestResponse<ResponseBase>> task = new CustomerProductService().GetProductInfosByPermission(userServiceCode, new string[] { "F" }, "");
                                task.Wait(SystemConfigManager.Instance.SystemConfig.ApiWaitMillisecond);
                                if (task.Status == TaskStatus.RanToCompletion)
                                {
                                    IRestResponse<ResponseBase> response = task.Result;
                                    if (response != null)
                                    {
                                        // A non-OK HTTP status raises the response's
                                        // ErrorException so the catch below logs it.
                                        if (response.StatusCode != HttpStatusCode.OK)
                                        {
                                            throw response.ErrorException;
                                        }
                                        ResponseBase responseBase = response.Data;
                                        if (responseBase != null)
                                        {
                                            // A service code of "0" marks success; any other code
                                            // becomes an exception carrying ErrMsg.
                                            if (!responseBase.Code.Equals("0"))
                                            {
                                                throw new Exception(responseBase.ErrMsg);
                                            }
                                            string productInfosJson;
                                            // Data holds the product list as a JSON string, which
                                            // is deserialized into ProductInfo items. A blank
                                            // string is treated as a failure, not as an empty
                                            // list.
                                            if (!string.IsNullOrWhiteSpace(productInfosJson = responseBase.Data))
                                            {
                                                _canSubmitIssueProductInfos = JsonHelper.DeserializeJsonToList<ProductInfo>(productInfosJson);
                                            }
                                            else
                                            {
                                                throw new Exception("Response data is empty!!");
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception("Response data is empty!");
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("Not get response!");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Every exception thrown in either branch ends here. It is logged and
                            // the field stays null, so callers see null and the next read retries.
                            LogHelper.ExceptionLog(LOG_NAME, "Get product by permission fail!", ex);
                        }
                    }
                    
                }
                return _canSubmitIssueProductInfos;
            }
        }

        /// <summary>
        /// 检查当前产品是否可维护工单
        /// 通过客户代码调用RESTful写入工单权限接口，返回查询到的ProductCode CategoryName写入权限数据，客户端取该权限数据集与当前客户绑定的产品集取交集，如果当前产品在返回数据中，则允许弹出工单，否则提示当前产品不可写入工单
        /// </summary>
        private bool CheckCurrentProductCanSubmitIssue()
        {
            // A blank product code skips the lookup and falls through to the cannot-submit
            // message.
            string currentProductCode = UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode;
            if (!string.IsNullOrWhiteSpace(currentProductCode))
            {
                List<ProductInfo> canSubmitIssueProductInfos = CanSubmitIssueProductInfos;
                // A null list means the lookup failed, which gets its own message, separate from
                // the product not being permitted.
                if (canSubmitIssueProductInfos == null)
                {
                    ScpMessageBox.Show(this.TryFindResource("CannotGetSubmitIssueList") as string, MessageBoxImage.Information);
                    return false;
                }
                // Product codes are matched by an exact, case-sensitive comparison; for example
                // "12" does not match "012".
                if (canSubmitIssueProductInfos.Find(x => x.ProductCode.Equals(currentProductCode, StringComparison.InvariantCulture)) != null)
                {
                    return true;
                }
            }
            // The message reads CurrentProductCannotSubmitIssue1, a space, the current category, a
            // space, then CurrentProductCannotSubmitIssue2.
            StringBuilder sb = new StringBuilder(this.TryFindResource("CurrentProductCannotSubmitIssue1") as string);
            sb.Append(" ");
            sb.Append(UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCategory);
            sb.Append(" ");
            sb.Append(this.TryFindResource("CurrentProductCannotSubmitIssue2"));
            ScpMessageBox.Show(sb.ToString(), MessageBoxImage.Information);
            return false;
        }
        #endregion
     

        /// <summary>
        /// 数字化商务系统图标单击事件
        /// 打开数字化商务系统
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgMall_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //检验客户状态，当禁用或客户取消保修的情况下，不能执行后续操作
            string checkCustomerStateMsg = ApplicationContext.Current.CheckCustomerState(false);
            // A blocked state stops the launch before anything is logged; this path uses a warning
            // icon, where issue submission uses an exclamation.
            if (!string.IsNullOrWhiteSpace(checkCustomerStateMsg))
            {
                ScpMessageBox.Show(checkCustomerStateMsg, System.Windows.MessageBoxImage.Warning);
                return;
            }
            RecordLogWriteHelper.AddOperationLog("SalesOrder", OperateType.Browse.ToString(), LOG_NAME);
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
            // Unlike the other launchers, -u and -at are appended even when blank; an empty user
            // and token give "-u  -at ".
            StringBuilder parameters = new StringBuilder("-u ");
            parameters.Append(_userId);
            parameters.Append(" -at ");
            parameters.Append(_accessToken);
            string message;
            // Starts TELBERA_EXE from the shared folder, which is also its working directory.
            if (!SubProcessSrv.OpenWithParams(Path.Combine(path, TELBERA_EXE), parameters.ToString(), path, out message))
            {
                    ScpMessageBox.Show(message, System.Windows.MessageBoxImage.Error);
            }
        }
        // 处理子窗体置底问题
        public static void bringToFront(string title)
        {
            // Get a handle to an application window.
            IntPtr intPtr = FindWindow(null, title);
            // Verify that the window was found
            if (!IntPtr.Zero.Equals(intPtr))
            {
                // Make the window the foregound window if it was found.
                BringWindowToTop(intPtr);
            }
        }

        /// <summary>
        /// 智能机器人单击事件
        /// 打开智能机器人
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgRobotService_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any pending re-enable timer is stopped and the icon is disabled, so repeated clicks
            // do nothing until the timer started on the way out enables it again.
            StopAvoidMultiClickTimer(_imgRobotServiceAvoidMultiClickTimer);
            imgRobotService.IsEnabled = false;

            ApplicationContext applicationContext = ApplicationContext.Current;

            //检验客户状态，当禁用或客户取消保修的情况下，不能执行后续操作
            string checkCustomerStateMsg = applicationContext.CheckCustomerState(false);
            // This early return, and the one for a missing product code, restart the timer first,
            // so imgRobotService is re-enabled afterwards.
            if (!string.IsNullOrWhiteSpace(checkCustomerStateMsg))
            {
                ScpMessageBox.Show(checkCustomerStateMsg, System.Windows.MessageBoxImage.Warning);
                // 目前使用设定的图标区分, 如果有不同类型的检测结果可以考虑改回提示图标

                StartAvoidMultiClickTimer(ref _imgRobotServiceAvoidMultiClickTimer, () => { imgRobotService.IsEnabled = true; });
                return;
            }
            ProductInfo productInfo = applicationContext.CustomerBasicInfo.ProductInfo;
            string productCode = productInfo.ProductCode;
            // A blank product code shows BindERPFirst and stops before anything is logged.
            if (string.IsNullOrWhiteSpace(productCode))
            {
                ScpMessageBox.Show(this.TryFindResource("BindERPFirst") as string, System.Windows.MessageBoxImage.Error);
                StartAvoidMultiClickTimer(ref _imgRobotServiceAvoidMultiClickTimer, () => { imgRobotService.IsEnabled = true; });
                return;
            }
            // Logged as a Search browse only once both checks have passed.
            RecordLogWriteHelper.AddOperationLog("Search", OperateType.Browse.ToString(), LOG_NAME);
            //路由选择知识文章
            LANTAVO.Desktop.Components.Core.UserInfoParameter userInfoParameter;
            // The out parameter always receives a new object holding copies of the current user,
            // customer and product data.
            SetUserInfoParameter(out userInfoParameter);
            // Run is tried first with the article source in a new window. Only when it returns
            // false does the code fall back to starting SEARCH_EXE with flags. The region argument
            // is "CN" for a CN service region and "TW" for any other value, null included.
            if (!knowledgeSearchCore.Run(LANTAVO.Desktop.Components.Core.KnowledgeSourceType.Article,
                                         LANTAVO.Desktop.Components.Core.KnowledgeSearch.ModuleType.General,
                                         _accessToken,
                                         OpenType.OpenNewWindow,
                                         string.Empty,
                                         string.Empty,
                                         string.Empty,
                                         string.Empty,
                                         userInfoParameter,
                                         _serviceRegion == "CN" ? "CN" : "TW",
                                         "scp_session"))
            {

                // The fallback string always starts with "-showdetail N" and always carries
                // -product and -ProductCategory, since a blank product code was rejected above.
                StringBuilder parameters = new StringBuilder("-showdetail N");
                if (!string.IsNullOrWhiteSpace(_userId))
                {
                    parameters.Append(" -u ");
                    parameters.Append(_userId);
                }
                if (!string.IsNullOrWhiteSpace(_userName))
                {
                    parameters.Append(" -username ");
                    // The name is Base64-encoded from its UTF-8 bytes. Base64 text holds no
                    // spaces, so a name containing spaces still arrives as one argument.
                    parameters.Append(Base64Helper.EncodeBase64(Encoding.UTF8, _userName));
                }
                if (!string.IsNullOrWhiteSpace(_accessToken))
                {
                    parameters.Append(" -at ");
                    parameters.Append(_accessToken);
                }
                parameters.Append(" -product ");
                parameters.Append(productCode);
                parameters.Append(" -ProductCategory ");
                parameters.Append(productInfo.ProductCategory);

                //获取知识文章程序路径y
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
                string message;
                if (!SubProcessSrv.OpenWithParams(Path.Combine(path, SEARCH_EXE), parameters.ToString(), path, out message))
                {
                    ScpMessageBox.Show(message, System.Windows.MessageBoxImage.Error);
                }
            }
            // Reached whether Run succeeded or the fallback ran, so the icon is re-enabled by the
            // timer on every path that got past the checks.
            StartAvoidMultiClickTimer(ref _imgRobotServiceAvoidMultiClickTimer, () => { imgRobotService.IsEnabled = true; });
        }

        /// <summary>
        /// 给informationView赋参数
        /// </summary>
        /// <param name="userInfoParameter"></param>
        private void SetUserInfoParameter(out LANTAVO.Desktop.Components.Core.UserInfoParameter userInfoParameter)
        {
            // Each nested object is created new and filled field by field, so the parameter shares
            // no ProductInfo, CustomerBasicInfo or UserBasicInfo instance with ApplicationContext.
            userInfoParameter = new LANTAVO.Desktop.Components.Core.UserInfoParameter();
            ApplicationContext applicationContext = ApplicationContext.Current;
            userInfoParameter.userId = _userId;
            userInfoParameter.accessToken = _accessToken;
            // userName takes the account user name from the context, while userNickName takes this
            // page's _userName.
            userInfoParameter.userName = applicationContext.UserBasicInfo.UserName;
            userInfoParameter.userNickName = _userName;
            userInfoParameter.isServiceProviderStaff = false;
            userInfoParameter.sid = applicationContext.Sid.ToString();
            userInfoParameter.eid = applicationContext.Eid.ToString();
            userInfoParameter.serviceCode = applicationContext.CustomerBasicInfo.CustomerServiceCode;
            userInfoParameter.language = applicationContext.Language;
            userInfoParameter.connectArea = applicationContext.ConnectArea;
            userInfoParameter.serviceRegion = _serviceRegion;
            userInfoParameter.machineRegion = applicationContext.MachineRegion;

            ProductInfo productInfo = new ProductInfo();
            productInfo.ProductCode = applicationContext.CustomerBasicInfo.ProductInfo.ProductCode;
            productInfo.ProductCategory = applicationContext.CustomerBasicInfo.ProductInfo.ProductCategory;
            userInfoParameter.currentProductInfo = productInfo;
            // 登记登录日志的 LoginId
            if (Application.Current != null)
            {
                System.Collections.IDictionary properties = Application.Current.Properties;
                LoginLog loginLogProperty = null;
                // LoginId is set only when the application properties hold a loginLog entry. A
                // stored null gives an empty LoginId, and a missing key leaves it at its default.
                if (properties.Contains("loginLog"))
                {
                    // 获取传递过来的参数
                    loginLogProperty = (LoginLog)properties["loginLog"];
                    userInfoParameter.LoginId = (loginLogProperty == null ? "" : loginLogProperty.LoginId);
                }
            }

            // The new CustomerBasicInfo gets only the six fields below; its ProductInfo is not set
            // here, because the product travels in currentProductInfo.
            CustomerBasicInfo customerBasicInfo = new CustomerBasicInfo();
            customerBasicInfo.CustomerServiceCode = applicationContext.CustomerBasicInfo.CustomerServiceCode;
            customerBasicInfo.ServiceStaffWorkNo = applicationContext.CustomerBasicInfo.ServiceStaffWorkNo;
            customerBasicInfo.ServiceStaffName = applicationContext.CustomerBasicInfo.ServiceStaffName;
            customerBasicInfo.ServiceStaffId = applicationContext.CustomerBasicInfo.ServiceStaffId;
            customerBasicInfo.ExprityDate = applicationContext.CustomerBasicInfo.ExprityDate;
            customerBasicInfo.ContractState = applicationContext.CustomerBasicInfo.ContractState;
            userInfoParameter.customerBasicInfo = customerBasicInfo;
            UserBasicInfo userBasicInfo = new UserBasicInfo();
            userBasicInfo.NickName = applicationContext.UserBasicInfo.NickName;
            userBasicInfo.UserId = applicationContext.UserBasicInfo.UserId;
            userBasicInfo.UserName = applicationContext.UserBasicInfo.UserName;
            userBasicInfo.Cellphone = applicationContext.UserBasicInfo.Cellphone;
            userBasicInfo.Mail = applicationContext.UserBasicInfo.Mail;
            userInfoParameter.userBasicInfo = userBasicInfo;
        }

        /// <summary>
        /// Clicking the enlarged QR code collapses it.
        /// </summary>
        private void imgQrcode_Big_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgQrcode_Big.Visibility = Visibility.Collapsed;
        }
        #region 我的反馈单击事件 处理中工单
        /// <summary>
        /// 工单数量单击事件
        /// 打开工单首页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtIssueCount_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ProductInfo productInfo = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
            // " -ty P -st N" is always sent, and " -ProductCategory <category>" is added when a
            // product code is bound. For example, category C gives " -ty P -st N -ProductCategory
            // C" after the user and token flags.
            OpenIssueViewCore(" -ty P -st N" + (string.IsNullOrWhiteSpace(productInfo.ProductCode) ? string.Empty : " -ProductCategory " + productInfo.ProductCategory));
        }
        #endregion
        #region 满意度回访 处理中工单
        /// <summary>
        /// 满意度回访工单数量单击事件
        /// 打开工单首页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtIssueScoreCount_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ProductInfo productInfo = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
            // Same pattern as the processing count, but with the flags " -ty P  -st Y  -we Y".
            OpenIssueViewCore(" -ty P  -st Y  -we Y" + (string.IsNullOrWhiteSpace(productInfo.ProductCode) ? string.Empty : " -ProductCategory " + productInfo.ProductCategory));
        }
        #endregion
        #region 我的反馈-我的留言 处理中工单
        /// <summary>
        /// 我的反馈-我的留言工单数量单击事件
        /// 打开工单首页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLeaveMessage_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ProductInfo productInfo = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
            // -lm Y is sent without any -st flag.
            OpenIssueViewCore(" -ty P  -lm Y" + (string.IsNullOrWhiteSpace(productInfo.ProductCode) ? string.Empty : " -ProductCategory " + productInfo.ProductCategory));
        }
        /// <summary>
        /// 我的反馈-系统文件升级工单数量单击事件
        /// 打开工单首页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdateSystemFile_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ProductInfo productInfo = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
            // -usf Y is also sent without any -st flag.
            OpenIssueViewCore(" -ty P  -usf Y" + (string.IsNullOrWhiteSpace(productInfo.ProductCode) ? string.Empty : " -ProductCategory " + productInfo.ProductCategory));
        }
        /// <summary>
        /// 我的反馈-权限文件升级工单数量单击事件
        /// 打开工单首页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdateAuthFile_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ProductInfo productInfo = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
            // -uaf Y is combined with -st N.
            OpenIssueViewCore(" -ty P  -st N  -uaf Y" + (string.IsNullOrWhiteSpace(productInfo.ProductCode) ? string.Empty : " -ProductCategory " + productInfo.ProductCategory));
        }
        #endregion
        /// <summary>
        /// Shared launcher for the issue view. After the customer-state check and an IssueView
        /// browse log, it sends " -u &lt;id&gt; -at &lt;token&gt;" followed by param as given, so
        /// param must bring its own leading space. A null param appends nothing.
        /// </summary>
        private void OpenIssueViewCore(string param = null)
        {
            //检验客户状态，当禁用或客户取消保修的情况下，不能执行后续操作
            string checkCustomerStateMsg = ApplicationContext.Current.CheckCustomerState(false);
            if (!string.IsNullOrWhiteSpace(checkCustomerStateMsg))
            {
                ScpMessageBox.Show(checkCustomerStateMsg, System.Windows.MessageBoxImage.Warning);
                return;
            }
            RecordLogWriteHelper.AddOperationLog("IssueView", OperateType.Browse.ToString(), LOG_NAME);
            StringBuilder sb = new StringBuilder();
            sb.Append(" -u ");
            sb.Append(_userId);
            sb.Append(" -at ");
            sb.Append(_accessToken);
            sb.Append(param);
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SHARED_FOLDER_NAME);
            string message;
            if (!SubProcessSrv.OpenWithParams(Path.Combine(path, ISSUE_VIEW_EXE), sb.ToString(), path, out message))
            {
                ScpMessageBox.Show(message, System.Windows.MessageBoxImage.Error);
            }
        }
        #endregion

        #region [Control Event]
        /// <summary>
        /// 未登录界面点击-直接跳登录界面
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">消息参数</param>
        private void txtUnLogin_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // LoginClicked is raised only when something has subscribed; the page itself opens no
            // login view.
            if (LoginClicked != null)
            {
                LoginClicked(this, e);
            }
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">消息参数</param>
        private void MenuItem1_Click(object sender, RoutedEventArgs e)
        {
            // Logout runs only for a logged-in user; with no UserId the menu item does nothing.
            ApplicationContext applicationContext = ApplicationContext.Current;
            string applicationContextUserId = applicationContext.UserId;
            if (!string.IsNullOrEmpty(applicationContextUserId))
            {
                // 退出登录
                Task<IRestResponse<ResponseBase>> responseTask = _scpUserLogoutService.Logout(applicationContext.AccessToken, applicationContextUserId);
                // 完成一个同步的调用。
                try
                {
                    // Blocks for up to 5000 ms. A faulted call makes Wait throw, so the catch
                    // shows its message and LogoutClicked is not raised. A wait that simply runs
                    // out still goes on to raise LogoutClicked.
                    responseTask.Wait(5000);
                    if (responseTask.Exception != null)
                    {
                        ScpMessageBox.Show(responseTask.Exception.Message, System.Windows.MessageBoxImage.Error);
                        return;
                    }
                    //进行登出的通知
                    LogoutClicked(this, EventArgs.Empty);
                }
                catch (Exception exp)
                {
                    ScpMessageBox.Show(exp.Message, System.Windows.MessageBoxImage.Error);
                }
            }
        }
        #endregion

        // 图片左键单击事件，打开处理中工单
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the processing issue list with fixed flags and, unlike txtIssueCount, no
            // product category.
            OpenIssueViewCore(" -ty P -st N");
        }

        private void lblCustomerServiceName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens unless isShowStaff is set.
            if (!isShowStaff)
            {
                return;
            }
            var appctx = ApplicationContext.Current;
            var userId = appctx.UserId;
            // A missing UserId shows LoginTip and stops before any service call.
            if (string.IsNullOrEmpty(userId))
            {
                ScpMessageBox.Show(this.TryFindResource("LoginTip") as string, System.Windows.MessageBoxImage.Error);
                return;
            }
            //根据后台控制功能决定是否启动在线客服或者智能客服
            if (!_isShowRobot)
            {
				//非工作时间不可发起与专属服务工程师／智能客服通讯
                CustomerBasicInfo customerBasicInfo = appctx.CustomerBasicInfo;
                var accesstoken = appctx.AccessToken;
                string productCode = customerBasicInfo.ProductInfo.ProductCode;
                // IsWorkingDay returns a nullable result. False stops here with a non-working-time
                // message, null is handled below as a lookup error, and only true goes on.
                var workingDay = WorkingTimeUtils.IsWorkingDay(productCode, appctx.AccessToken, appctx.ServiceRegion);
                if (workingDay == false)
                {
                    if (_isShowRobot)
                    {
                        // 智能客服
                        ScpMessageBox.Show(this.TryFindResource("NonWorkingTime") as string,
                            MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        // 专属服务工程师
                        ScpMessageBox.Show(this.TryFindResource("NonWorkingTime2") as string,
                            MessageBoxImage.Exclamation);
                    }
                    return;
                }
                // Reached only when the result was not false, so this branch catches the null
                // case.
                if (!workingDay.HasValue)
                {
                    ScpMessageBox.Show(this.TryFindResource("GetWorkDayError") as string,
                            MessageBoxImage.Exclamation);
                    return;
                }

                //当前账号是否正在使用IM聊天
                if (!UserSession.Current.IsCNArea &&
                    CheckIsImUsing(userId, productCode, appctx.AccessToken, customerBasicInfo.ServiceStaffId, out var imUsingMsg))
                {
                    // CheckIsImUsing returns true both when the account is already in a chat and
                    // when the check itself fails, so either case blocks the chat window. The
                    // check is skipped for the CN area.
                    ScpMessageBox.Show(ParentWindow, imUsingMsg, this.TryFindResource("ErrorTitleTip") as string, ScpMessageButtonType.Ok, MessageBoxImage.Error);
                    return;
                }
                // StartChatWindow gets false on this branch and true on the other, matching
                // _isShowRobot; ChatWindowClosedHandler is passed in both cases.
                ShellMessageManager.GetInstance(ParentWindow, "scp_session").StartChatWindow(false, ChatWindowClosedHandler);

            }
            else
            {
                ShellMessageManager.GetInstance(ParentWindow, "scp_session").StartChatWindow(true, ChatWindowClosedHandler);
            }


        }

        /// <summary>
        /// Returns true to block the chat, with message filled in, and returns false only when the
        /// service answers with code "200".
        /// </summary>
        private bool CheckIsImUsing(string userId, string productCode, string token, string staffId, out string message)
        {
            message = string.Empty;
            // The machine name and the fixed value "E" are sent along with the user, product,
            // token and staff ids.
            var task = TextCustomerSrv.CheckIMChatUsing(userId, productCode, token, staffId,
                Environment.MachineName, "E");
            // 5秒操作等待
            task.Wait(5000);
            // Any status other than RanToCompletion, such as a task still running when the 5000 ms
            // wait ends, is reported as ConnectServerFailed.
            if (task.Status != TaskStatus.RanToCompletion)
            {
                LogHelper.ExceptionLog("Chat", "CheckImChatUsing fail!", task.Exception);
                message = this.TryFindResource("ConnectServerFailed") as string;
                return true;
            }

            var response = task.Result;
            // A null response or a non-OK HTTP status is logged, with the transport exception when
            // a response exists, and reported as ConnectServerFailed.
            if (response == null || response.StatusCode != HttpStatusCode.OK)
            {
                if (response != null)
                {
                    LogHelper.ExceptionLog("Chat", "CheckImChatUsing get result fail!", response.ErrorException);
                }
                else
                {
                    LogHelper.ExceptionLog("Chat", "CheckImChatUsing result is empty", string.Empty);
                }

                message = this.TryFindResource("ConnectServerFailed") as string;
                return true;
            }

            var simpleResponse = response.Data;
            // An OK response whose Data is null still counts as a failure.
            if (simpleResponse == null)
            {
                LogHelper.ExceptionLog("Chat", "CheckImChatUsing data is empty", string.Empty);
                message = this.TryFindResource("ConnectServerFailed") as string;
                return true;
            }
            string code = simpleResponse.Code;
            switch (code)
            {
                // The message puts the returned Data between MultiplayerConnectionWarning1 and
                // MultiplayerConnectionWarning2; Data D gives warning1 + D + warning2.
                case "503": // 验证客户，当前账号被IM使用
                    {
                        StringBuilder sbBuilder = new StringBuilder();
                        sbBuilder.Append(this.TryFindResource("MultiplayerConnectionWarning1") as string);
                        sbBuilder.Append(simpleResponse.Data);
                        sbBuilder.Append(this.TryFindResource("MultiplayerConnectionWarning2") as string);
                        message = sbBuilder.ToString();
                        return true;
                    }
                case "200":
                    {
                        // 验证成功，账号可正常创建IM
                        return false;
                    }
                // Any other code blocks the chat and shows the service's ErrMsg as it is, after
                // logging it together with the code.
                default:
                    {
                        string responseMsg = simpleResponse.ErrMsg;
                        LogHelper.ExceptionLog("Chat", "CheckImChatUsing response fail!" + code, responseMsg);
                        message = responseMsg;
                        return true;
                    }
            }
        }
        /// <summary>
        /// 检查智能机器人窗口开关
        /// </summary>
        private void CheckIsSmartRobotWindow()
        {
            // The request is started with Execute and this method returns at once; _isSmartRobot
            // keeps its earlier value until one of the two handlers below runs.
            ITextCustomerService textCustomerSrv = TextCustomerSrv;
            
            // Sends the customer service code, the product code, the value "SMART", Sid, Eid and
            // the service region, all read from the context at the moment the check starts.
            new AsyncRequestExecuter<ResponseBase>()
                .ConfigureRequest(textCustomerSrv.CheckNewRobotWindow(ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode, ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode, "SMART", ApplicationContext.Current.Sid.ToString(), ApplicationContext.Current.Eid.ToString(), ApplicationContext.Current.ServiceRegion))
                .UseResponseHander(CheckSmartRobotWindowResponseHandler)
                .Error(CheckSmartRobotWindowRequestErrorHandler)
                .Execute();
        }
        /// <summary>
        /// Sets _isSmartRobot to true only for code "0" with Data exactly "true". Data "True" gives
        /// false, and code "1" gives false and is also logged with ErrMsg.
        /// </summary>
        private void CheckSmartRobotWindowResponseHandler(ResponseBase response)
        {

            if (response.Code == "0")
            {
                if ("true".Equals(response.Data))
                {
                    _isSmartRobot = true;
                }
                else
                {
                    _isSmartRobot = false;
                }
            }
            else
            {
                _isSmartRobot = false;
                LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "CheckSmartRobot Code is not 0", response.ErrMsg);
            }
        }
        /// <summary>
        /// A failed request always clears the flag and logs the transport error message.
        /// </summary>
        private void CheckSmartRobotWindowRequestErrorHandler(IRestResponse<ResponseBase> response)
        {
            _isSmartRobot = false;
            LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, " CheckSmartRobot is error", response.ErrorMessage);
        }
    }
}
