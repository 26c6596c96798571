/*
 * Handles tab switching in the chat main window and a set of background lookups that fill static
 * ChatConst settings. The asynchronous requests for robot access flags, transfer reply counts and
 * transfer keywords each pair a response handler with an error handler. Every failure path writes
 * a fallback value into ChatConst instead of throwing. Tab clicks go through SelectPage, which
 * restyles the tab borders, and ChangeCurrentControl, which swaps the single control hosted in
 * chatPanel; the activation handler relies on that single child to know which list is showing.
 * Window activation also runs a guarded background contract check that sends its dialogs and chat
 * changes back to the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using Forms = System.Windows.Forms;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Desktop.Components.IM.Utils;
using LANTAVO.Desktop.Components.Notify;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using System.Windows.Interop;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Client.IM
{
    /// <summary>
    /// ChatMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChatMainWindow : WindowBase
    {
        #region 获取机器人账户白名单

        /// <summary>
        ///     获取机器人账户白名单
        /// </summary>
        /// <param name="response"></param>
        private void GetRobotAwResponseHandler(BaseResponse<List<AwInfo>> response)
        {
            //权限返回为空时命中白名单
            if (response == null)
            {
                ChatConst.IsRobotWhitelist = false;
                ChatConst.isNewRobotService = false;
                ChatConst.isChatFileRobot = false;
                ChatConst.isIndepthAiRobot = true;
                // The null case logs and returns before anything reads response.status, which the
                // branch below depends on.
                LogHelper.ExceptionLog(LOG_NAME, " GetRobotAw response is null", "");
                return;
            }

            // Only status 200 reads the list. Each of the four application codes is looked up
            // together with the current user's service region, and FirstOrDefault takes the first
            // match, so a second entry with the same code and region is ignored.
            if (response.status == 200)
            {
                var awInfoList = response.response;
                var awInfo = awInfoList.FirstOrDefault(c => c.applicationCode == "ROBOT" && c.serviceRegion == ChatConst.CurrentUser.ServiceRegion);
                var awNewRobotInfo = awInfoList.FirstOrDefault(c => c.applicationCode == "SMART" && c.serviceRegion == ChatConst.CurrentUser.ServiceRegion);
                var aAwChatFileRobotInfo = awInfoList.FirstOrDefault(c => c.applicationCode == "CHATFILEROBOT" && c.serviceRegion == ChatConst.CurrentUser.ServiceRegion);
                var AwIndepthAiRobotInfo = awInfoList.FirstOrDefault(c => c.applicationCode == "INDEPTHAIROBOT" && c.serviceRegion == ChatConst.CurrentUser.ServiceRegion);

                // Each flag follows the same rule: a missing entry or a null data value gives
                // false, otherwise the data is cast to bool. For example, an entry with
                // applicationCode ROBOT, the user's region and data true sets IsRobotWhitelist to
                // true, while the same entry for another region leaves it false.
                if (awInfo != null)
                {
                    if (awInfo.data != null)
                    {
                        ChatConst.IsRobotWhitelist = (bool)awInfo.data;
                    }
                    else
                    {
                        ChatConst.IsRobotWhitelist = false;
                    }
                }
                else
                {
                    ChatConst.IsRobotWhitelist = false;
                }
                
                // The SMART entry drives isNewRobotService by the same missing-or-null-gives-false
                // rule.
                if(awNewRobotInfo != null)
                {
                    if (awNewRobotInfo.data != null)
                    {
                        ChatConst.isNewRobotService = (bool)awNewRobotInfo.data;
                    }
                    else
                    {
                        ChatConst.isNewRobotService = false;
                    }
                }
                else
                {
                    ChatConst.isNewRobotService = false;
                }
                //IM恢复机器人文件问答的开关
                if(aAwChatFileRobotInfo != null)
                {
                    if (aAwChatFileRobotInfo.data != null)
                    {
                        ChatConst.isChatFileRobot = (bool)aAwChatFileRobotInfo.data;
                    }
                    else
                    {
                        ChatConst.isChatFileRobot = false;
                    }
                }
                else
                {
                    ChatConst.isChatFileRobot = false;
                }

                //判断AI问答路由
                if(AwIndepthAiRobotInfo != null)
                {
                    if (AwIndepthAiRobotInfo.data != null)
                    {
                        ChatConst.isIndepthAiRobot = (bool)AwIndepthAiRobotInfo.data;
                    }
                    else
                    {
                        ChatConst.isIndepthAiRobot = false;
                    }
                }
                else
                {
                    ChatConst.isIndepthAiRobot = false;
                }
                
            }
            else
            {
                // Any other status sets all four flags to false and logs the server's status
                // description, so the robot features read as disabled.
                ChatConst.IsRobotWhitelist = false;
                ChatConst.isNewRobotService = false;
                ChatConst.isChatFileRobot = false;
                ChatConst.isIndepthAiRobot = false;
                LogHelper.ExceptionLog(LOG_NAME, " GetRobotAw status is not 200", response.statusDescription);
            }
        }
        
        /// <summary>
        ///     获取机器人账户白名单返回处理
        /// </summary>
        /// <param name="response"></param>
        private void GetRobotAwRequestErrorHandler(RestSharp.IRestResponse<BaseResponse<List<AwInfo>>> response)
        {
            // On a request-level failure all four flags are set to false, and the exception
            // carried on the RestSharp response is logged.
            ChatConst.IsRobotWhitelist = false;
            ChatConst.isNewRobotService = false;
            ChatConst.isChatFileRobot = false;
            ChatConst.isIndepthAiRobot = false;
            LogHelper.ExceptionLog(LOG_NAME, "  GetRobotAw is error", response.ErrorException);
        }
        #endregion

        #region 获取转接直接回复场景 转接数量
        /// <summary>
        /// 获取转接直接回复场景 转接数量
        /// </summary>
        private void GetTurnChatServiceCount()
        {
            // The request runs asynchronously with a spinner owned by this window. The session
            // token, sid, service region and product code go into the request, and the result
            // arrives in one of the two handlers below.
            var client = TextCustomerSrv;
            var userSession = ChatConst.CurrentUser;
            new AsyncRequestExecuter<ResponseBaseV2<List<RobotTurnServiceCountInfo>>>().UseSpinner(new Spinner() { Owner = this })
                    .ConfigureRequest(client.GetTurnChatServiceCount(userSession.Token, userSession.Sid.ToString(), userSession.ServiceRegion, ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode))
                    .UseResponseHander(CheckTurnChatServiceCountResponseHandler)
                    .Error(CheckTurnChatServiceCountRequestErrorHandler)
                    .Execute();
        }

        private void CheckTurnChatServiceCountResponseHandler(ResponseBaseV2<List<RobotTurnServiceCountInfo>> response)
        {
            // Code "0" means success, and only then is the count of the first list element stored.
            // An empty or null list leaves turnChatServiceCount at whatever it held before.
            if (response.Code == "0")
            {
                if (response.Data != null && response.Data.Count > 0)
                {
                    ChatConst.turnChatServiceCount = response.Data[0].count;
                }
            }
            else
            {
                // -1 is written both on a non-zero code and on a request error, so readers see one
                // failure value for both.
                ChatConst.turnChatServiceCount = -1;
                LogHelper.ExceptionLog(LOG_NAME, "CheckTurnChatServiceCount Code is not 0", response.ErrMsg);
            }
        }

        private void CheckTurnChatServiceCountRequestErrorHandler(IRestResponse<ResponseBaseV2<List<RobotTurnServiceCountInfo>>> response)
        {
            ChatConst.turnChatServiceCount = -1;
            LogHelper.ExceptionLog(LOG_NAME, " CheckTurnChatServiceCount is error", response.ErrorMessage);
        }
        #endregion


        #region 获取转接单子直接回复 关键词配置

        /// <summary>
        /// 获取转接单子直接回复 关键词配置
        /// </summary>
        private void GetTurnChatServiceKeyWords()
        {
            var client = TextCustomerSrv;
            var userSession = ChatConst.CurrentUser;
            new AsyncRequestExecuter<ResponseBaseV2<List<RobotTurnServiceKeywordInfo>>>().UseSpinner(new Spinner() { Owner = this })
                    .ConfigureRequest(client.GetTurnChatServiceKeyWords(userSession.Token, userSession.Sid.ToString(), userSession.ServiceRegion, ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode))
                    .UseResponseHander(CheckTurnChatServiceKeyWordsResponseHandler)
                    .Error(CheckTurnChatServiceKeyWordsRequestErrorHandler)
                    .Execute();
        }

        private void CheckTurnChatServiceKeyWordsResponseHandler(ResponseBaseV2<List<RobotTurnServiceKeywordInfo>> response)
        {
            if (response.Code == "0")
            {
                // On success Data is stored as is, so a null Data also ends up as null, the same
                // value both failure paths store.
                ChatConst.turnChatServiceKeyWords = response.Data;
            }
            else
            {
                ChatConst.turnChatServiceKeyWords = null;
                LogHelper.ExceptionLog(LOG_NAME, "CheckTurnChatServiceKeyWords Code is not 0", response.ErrMsg);
            }
        }

        private void CheckTurnChatServiceKeyWordsRequestErrorHandler(IRestResponse<ResponseBaseV2<List<RobotTurnServiceKeywordInfo>>> response)
        {
            ChatConst.turnChatServiceKeyWords = null;
            LogHelper.ExceptionLog(LOG_NAME, " CheckTurnChatServiceKeyWords is error", response.ErrorMessage);
        }
        #endregion

        /// <summary>
        /// 根据接水平台staffId，productCode，serviceRegion 去获取认领人信息
        /// </summary>
        /// <param name="toUserId"></param>
        /// <param name="accessToken"></param>
        /// <param name="productCode"></param>
        /// <param name="serviceRegion"></param>
        /// <returns></returns>
        private ServiceStaffGetResponse GetServiceStaffInfo(string toUserId, string accessToken, string productCode, string serviceRegion)
        {
            // The asynchronous user-service call is waited on for at most 5000 ms, so the calling
            // thread blocks for up to five seconds.
            Task<IRestResponse<ServiceStaffGetResponse>> request = new UserService().GetServiceStaffInfo(accessToken, toUserId, productCode, serviceRegion);
            try
            {
                // A faulted or cancelled task makes Wait throw AggregateException. It is swallowed
                // because the status check below handles every case that did not run to
                // completion.
                request.Wait(5000);
            }
            catch (AggregateException)
            {
            }
            // A timeout leaves the task still running and a fault leaves it Faulted. Both log a
            // stack trace and return an empty ServiceStaffGetResponse, so callers never receive
            // null from this method.
            if (request.Status != TaskStatus.RanToCompletion)
            {
                LogHelper.ExceptionLog("Chat", "get service staff info fail.", new StackTrace().ToString());
                return new ServiceStaffGetResponse();
            }

            IRestResponse<ServiceStaffGetResponse> result = request.Result;
            // The next two checks cover a completed task with no response, and a response whose
            // body produced no Data; for the latter the raw Content is logged.
            if (result == null)
            {
                LogHelper.ExceptionLog("Chat", "get service staff info result is empty.", request.Exception?.ToString() ?? new StackTrace().ToString());
                return new ServiceStaffGetResponse();
            }

            ServiceStaffGetResponse response = result.Data;
            if (response == null)
            {
                LogHelper.ExceptionLog("Chat", "get service staff info data is empty.", result.ErrorException?.ToString() + result.Content);
                return new ServiceStaffGetResponse();
            }

            return response;
        }

        private void UserListControl_ChatAdded(object sender, ChatAddedEventArgs e)
        {
            // A chat needs a sender id, so without a logged-in user id a warning is shown and no
            // record is created.
            var userId = ChatConst.CurrentUser.UserId;
            if (string.IsNullOrEmpty(userId))
            {
                ScpMessageBox.Show(TryFindResource("LoginMsg") as string, MessageBoxImage.Warning);
                return;
            }

            // The receiver profile is copied field by field from the selected user view; the
            // view's Company becomes CustomerServiceCode and CompanyName becomes CustomerName.
            var chatRecord = new UserChatRecord(userId, e.UserView.Id);
            chatRecord.ReceiverInfo = new UserInfo();
            chatRecord.ReceiverInfo.UserId = e.UserView.Id;
            chatRecord.ReceiverInfo.UserName = e.UserView.Name;
            chatRecord.ReceiverInfo.Name = e.UserView.Name;
            chatRecord.ReceiverInfo.Phone = e.UserView.Phone;
            chatRecord.ReceiverInfo.Email = e.UserView.Email;
            chatRecord.ReceiverInfo.NoteName = e.UserView.NoteName;
            chatRecord.ReceiverInfo.CustomerServiceCode= e.UserView.Company;
            chatRecord.ReceiverInfo.CustomerName = e.UserView.CompanyName;
            chatRecord.ToUserStatus = e.UserView.Status;
            chatRecord.ProductCode = e.UserView.IssueProductCode;
            chatRecord.ProductCategory = e.UserView.IssueProductCategory;
            // ChatClick switches to the chat tab first, so the new list item is created in the
            // control that is now on screen.
            ChatClick();
            _chatListControl.CreateChatListItem(chatRecord, true);
        }

        private void ChatAddedByStaff(object sender, ChatAddedEventArgs e)
        {
            var userId = ChatConst.CurrentUser.UserId;
            if (string.IsNullOrEmpty(userId))
            {
                ScpMessageBox.Show(TryFindResource("LoginMsg") as string, MessageBoxImage.Warning);
                return;
            }

            // Unlike UserListControl_ChatAdded, this record is flagged as started by staff and
            // carries the issue id and exclusive-staff state, but it does not copy ToUserStatus.
            var chatRecord = new UserChatRecord(userId, e.UserView.Id) { ReceiverInfo = new UserInfo() };
            chatRecord.ReceiverInfo.UserId = e.UserView.Id;
            chatRecord.ReceiverInfo.UserName = e.UserView.Name;
            chatRecord.ReceiverInfo.Name = e.UserView.Name;
            chatRecord.ReceiverInfo.Phone = e.UserView.Phone;
            chatRecord.ReceiverInfo.Email = e.UserView.Email;
            chatRecord.ReceiverInfo.NoteName = e.UserView.NoteName;
            chatRecord.ReceiverInfo.CustomerServiceCode = e.UserView.Company;
            chatRecord.ReceiverInfo.CustomerName = e.UserView.CompanyName;
            chatRecord.IsChatByStaff = true;
            chatRecord.IssueId = e.UserView.IssueId;
            chatRecord.IsChatingExclusiveStaff = e.UserView.IsChatingExclusiveStaff;
            chatRecord.ProductCode = e.UserView.IssueProductCode;
            chatRecord.ProductCategory = e.UserView.IssueProductCategory;
            ChatClick();
            _chatListControl.CreateChatListItem(chatRecord, true);
            // The same record is passed to ChatApplyByStaffFromIssue only after its list item
            // exists.
            _chatListControl.ChatApplyByStaffFromIssue(chatRecord);
        }

        private void chatBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChatClick();
            // 更改未选中状态的样式
            imgChatBor.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Client.IM;component/Resources/chat1.png"));
            // The popup key joins the notify type and the peer id, for example InBound-u42 for
            // peer u42. TryRemove takes the entry out of the dictionary before the window is
            // closed, so the same popup is not closed twice.
            if (_chatListControl.TryGetCurrentUserChatRecord(out UserChatRecord currentUser) && _popMessageDic.TryRemove($"{ChatNotifyWindowType.InBound}-{currentUser.ToUserId}", out ChatTextNotifyWindow chatTextNotifyWindow))
            {
                chatTextNotifyWindow.Close();
            }
        }

        private void ChatClick()
        {
            SelectPage(chatBor);
            ChangeCurrentControl(_chatListControl);
        }

        private void ChangeCurrentControl(UserControl control)
        {
            // Clearing before adding keeps exactly one child in chatPanel, which
            // WindowBase_Activated relies on when it inspects Children[0].
            chatPanel.Children.Clear();
            chatPanel.Children.Add(control);
        }

        private void textChatBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectPage(textChatBor);
            ChangeCurrentControl(_textServiceListControl);
            // 更改未选中状态的样式
            imgTextChatBor.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Client.IM;component/Resources/chat1_03.png"));
        }

        private void webChatBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectPage(webChatBor);
            ChangeCurrentControl(_webServiceListControl);
            imgWebChatBor.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Client.IM;component/Resources/chat_web.png"));
        }

        private void SelectPage(Border selectedBorder, Brush chatPanelBackground = null)
        {
            // A null border leaves the current selection and all styles unchanged.
            if (selectedBorder == null)
                return;
            _currentSelectTab = selectedBorder;
            // All eight tab borders are reset to the general background before the chosen one is
            // highlighted, so at most one tab looks selected.
            SolidColorBrush generalBackground = _generalBackground;
            chatBor.Background = generalBackground;
            textChatBor.Background = generalBackground;
            webChatBor.Background = generalBackground;
            usersBor.Background = generalBackground;
            remoteBor.Background = generalBackground;
            issueBor.Background = generalBackground;
            searchBor.Background = generalBackground;
            driveBor.Background = generalBackground;
            selectedBorder.Background = _selectedBackground;
            // With the default null brush, the panel background is cleared.
            this.chatPanel.Background = chatPanelBackground;
            // Selecting a tab ends its flashing: its timer is taken out of _flashTab and
            // FlashTabHandler is detached from it.
            if (_flashTab.TryRemove(selectedBorder, out DispatcherTimer dispatcherTimer))
            {
                dispatcherTimer.Tick -= FlashTabHandler;
            }
        }

        private void usersBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectPage(usersBor);
            ChangeCurrentControl(_userListControl);
        }

        private void driveBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The cloud drive program receives the session key on its command line, so it is
            // started only for a logged-in user.
            if (!ChatConst.CurrentUser.IsLogin)
            {
                ScpMessageBox.Show(this.TryFindResource("LoginFirst") as string, MessageBoxImage.Warning);
                return;
            }

            string basePath = AppDomain.CurrentDomain.BaseDirectory;
            // The executable path and the working directory both come from the application's base
            // directory, and the argument is "-sessionKey " followed by the key. A launch failure
            // shows the returned message in an error box.
            if (!this.SubProcessSrv.OpenWithParams(Path.Combine(basePath, CLOUDDRIVE_EXE), "-sessionKey " + ChatConst.SessionKey, basePath, out var errorMessage, null))
            {
                ScpMessageBox.Show(errorMessage, MessageBoxImage.Error);
            }
        }

        private void remoteBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The VNC window is restored and shown in the taskbar. Turning Topmost on and then off
            // brings it in front of other windows without leaving it pinned above them.
            RemoteVNC.Visibility = Visibility.Visible;
            RemoteVNC.WindowState = WindowState.Normal;
            this.RemoteVNC.ShowInTaskbar = true;
            this.RemoteVNC.Show();
            this.RemoteVNC.Topmost = true;
            this.RemoteVNC.Topmost = false;
            // This flag makes StackPanel_DragOver skip its next DragMove once.
            _isRemoteVNCClick = true;

        }

        private void issueBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An empty customer and the default empty crmId take the unfiltered path of
            // viewIssueList.
            viewIssueList("");
        }

        private void viewIssueList(string customer, string crmId = "")
        {
            SelectPage(issueBor);
            ChangeCurrentControl(_issueListControl);
            // With a crmId, the issue list is searched by that id, and the machine region lookup
            // runs first only outside the CN area.
            if (!string.IsNullOrEmpty(crmId))
            {
                if(!ChatConst.CurrentUser.IsCNArea)
                {
                    _issueListControl.GetMachineRegionByStaffId();
                }
                IssueFilterCondition filter = new IssueFilterCondition();
                filter.CrmId = crmId;
                _issueListControl.SearchIssueByExternalConditions(filter);
            }
            else
            {
                // Without a crmId, issue data is loaded only outside the CN area; inside it, the
                // tab is only switched.
                if(!ChatConst.CurrentUser.IsCNArea)
                {
                    _issueListControl.GetMachineRegionByStaffId();
                    _issueListControl.InitIssueData();
                }

            }
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="filePath">文件地址</param>
        private void Open(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            // Process.Start opens the path with its associated program and may return null when no
            // new process is started, in which case the loop exits at once.
            Process process = System.Diagnostics.Process.Start(filePath);
            // The process is polled up to five times, two seconds apart, and its working set is
            // written out each time. The caller is held for at most about ten seconds, or less if
            // the process exits first.
            for (int i = 0; i < 5; i++)
            {
                if (process == null || process.HasExited)
                {
                    break;
                }
                process.Refresh();
                Console.WriteLine("Physical Memory Usage: " + process.WorkingSet64);
                Thread.Sleep(2000);
            }
        }

        private void StackPanel_DragOver(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press moves the window.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
            {
                // When the press follows a remote tab click, the one-time flag is consumed instead
                // of starting a drag.
                if (!_isRemoteVNCClick)
                {
                    this.DragMove();
                }
                else
                {
                    _isRemoteVNCClick = false;
                }
            }
        }

        private void WindowBase_Activated(object sender, EventArgs e)
        {
            // 停止闪烁
            WindowFlashUtil.StopFlash(new WindowInteropHelper(this).Handle);
            WindowFlashUtil.IsActived = true;

            // 每次激活时，都检查文字服务合同
            CheckTextServiceContract();

            try
            {
                // The clipboard is checked for a knowledge-base share to paste only when a control
                // is shown in chatPanel.
                if (chatPanel.Children.Count > 0)
                {
                    var isClipboardHaveKBShare = false;
                    // The clipboard text counts as a share when it contains kbshare anywhere, or a
                    // #kb...# span. The second pattern is non-greedy and also matches across
                    // lines, so "see #kb12# now" qualifies while "#kb12" with no closing # does
                    // not.
                    string data = Forms.Clipboard.GetText(Forms.TextDataFormat.UnicodeText);
                    if (!string.IsNullOrEmpty(data))
                    {
                        if (Regex.Match(data, "kbshare").Success)
                        {
                            isClipboardHaveKBShare = true;
                        }
                        else if (Regex.Match(data, "#kb([\\s\\S]*?)#").Success)
                        {
                            isClipboardHaveKBShare = true;
                        }
                    }

                    if (isClipboardHaveKBShare)
                    {
                        // The type of the single child in chatPanel decides which of the three
                        // lists receives the pasted text; any other shown control receives
                        // nothing.
                        if (_chatListControl != null && chatPanel.Children[0].GetType() == _chatListControl.GetType())
                        {
                            _chatListControl.PasteKBShareLink(data);
                        }
                        else if (_textServiceListControl != null && chatPanel.Children[0].GetType() == _textServiceListControl.GetType())
                        {
                            _textServiceListControl.PasteKBShareLink(data);
                        }
                        else if (_webServiceListControl != null && chatPanel.Children[0].GetType() == _webServiceListControl.GetType())
                        {
                            _webServiceListControl.PasteKBShareLink(data);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Clipboard access can throw, for example while another process holds the
                // clipboard. Errors are logged so activation still completes.
                LoggerUtils.Error("Chat", TryFindResource("WindowBase_Activated_ERROR") as string, exception);
            }
        }

        private void CheckTextServiceContract()
        {
            UserSession userSession = ChatConst.CurrentUser;
            // The contract check applies only to a known session outside the CN area.
            if (userSession == null || userSession.IsCNArea)
                return;

            // _isCheckingContract stops a second check from starting while one is running, since
            // activation can fire repeatedly.
            if (this._isCheckingContract)
                return;

            this._isCheckingContract = true;
            // The check runs on a background task. Every message box and chat change inside it
            // goes through Dispatcher.Invoke because those touch UI objects.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // 检查文本服务合同变化
                    TextServiceContractChangeType textServiceContractChangeType =
                        TextServiceContractCheckHelper.CheckTextServiceContract(out StaffUserInfo staffUserInfo);

                    // 合同到期
                    if (textServiceContractChangeType == TextServiceContractChangeType.NonTextChange
                        || textServiceContractChangeType == TextServiceContractChangeType.TeamOwnerChange)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            ScpMessageBox.Show(TryFindResource("TextServiceContractChangeTip") as string, MessageBoxImage.Information);
                            this.NotTipCloseWindow();
                        });
                    }
                    // 合同下线
                    else if (textServiceContractChangeType == TextServiceContractChangeType.OwnerStaffChagne)
                    {
                        var chatListControl = this._chatListControl;
                        // Returning here still runs the finally block, so the guard flag is
                        // cleared.
                        if (chatListControl == null)
                            return;

                        // The new owner staff becomes the shared OwnerServiceStaffUserInfo. If
                        // that staff member's user info cannot be fetched, an empty UserInfo is
                        // used so the record still has a receiver.
                        string ownerServiceStaffUserId = staffUserInfo.UserId;
                        ChatConst.OwnerServiceStaffUserInfo = staffUserInfo;
                        if (!TryGetToUserInfo(ownerServiceStaffUserId, userSession.AccessToken, out UserInfo receiverInfo))
                        {
                            receiverInfo = new UserInfo();
                        }
                        var record = new UserChatRecord(userSession.UserId, ownerServiceStaffUserId);
                        // The record gets a fresh apply id in N format (32 hex digits without
                        // hyphens) and status End before the chat is switched to this staff
                        // member.
                        record.ApplyId = Guid.NewGuid().ToString("N");
                        record.ReceiverInfo = receiverInfo;
                        record.ChatStatus = TextServiceStatus.End;
                        this.Dispatcher.Invoke(() => 
                            { chatListControl.ChangeStaffChat(record); }
                        );
                    }
                    // 切换合同
                    else if (textServiceContractChangeType == TextServiceContractChangeType.OwnerStaffSettingWrong)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            ScpMessageBox.Show(TryFindResource("StaffUserInfoIsEmpty") as string, MessageBoxImage.Information);
                            this.NotTipCloseWindow();
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the check is logged and swallowed so it cannot escape the
                    // background task.
                    LogHelper.ExceptionLog(LOG_NAME, "check contract fail!", ex);
                }
                finally
                {
                    // The flag is cleared in finally so that a failed or early-ended check does
                    // not block the check on the next activation.
                    this._isCheckingContract = false;
                }
            });
        }
    }
}
