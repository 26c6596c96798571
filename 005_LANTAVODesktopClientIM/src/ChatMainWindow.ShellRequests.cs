/*
 * Handles the requests the chat main window receives from outside its own UI, and the work around
 * its shutdown. Argument strings are split on spaces and parsed into key/value pairs. They are
 * then routed either to the knowledge-search core, which falls back to launching a separate search
 * executable, or to the CRM issue list after a region check. Incoming message JSON goes to
 * whichever list control is present, and several asynchronous feature checks share one request
 * pattern that stores each answer as a static flag on ChatConst. DisposeTimer and
 * DisposeEventHandler copy each field to a local and clear it before releasing it, so CloseChat
 * and GetCloseWindowTipMessage skip any control cleared there.
 */
namespace LANTAVO.Desktop.Client.IM
{
    using RestSharp;
    using LANTAVO.Common;
    using LANTAVO.Desktop.Components.Core;
    using LANTAVO.Desktop.Components.Core.Control;
    using LANTAVO.Desktop.Components.Core.KnowledgeSearch;
    using LANTAVO.Desktop.Components.IM;
    using LANTAVO.Desktop.Components.Notify;
    using LANTAVO.Desktop.Core;
    using LANTAVO.Desktop.Core.Services.Process;
    using LANTAVO.Desktop.Core.Session;
    using LANTAVO.Desktop.Domain.Model;
    using LANTAVO.Desktop.Integration;
    using LANTAVO.Desktop.MessageCenter;
    using LANTAVO.Desktop.RestfulService;
    using LANTAVO.Desktop.RestfulService.Account;
    using LANTAVO.Desktop.RestfulService.Issue;
    using LANTAVO.Desktop.RestfulService.KnowledgeBase;
    using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
    using LANTAVO.Desktop.WPF.Utility;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Web.Script.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// 会话聊天主窗口（实现消息机制的处理：如j接收到当前的消息，则弹出窗口
    /// 实现客户登陆认证的服务
    /// </summary>
    public partial class ChatMainWindow : WindowBase
    {
        /// <summary>
        /// 初始化服务问题更新信息
        /// </summary>
        /// <param name="runType"></param>
        /// <param name="crmId"></param>
        /// <param name="fileName"></param>
        /// <param name="issueId"></param>
        /// <param name="token"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        private IssueSelfUpdateInfo SetIssueSelfUpdateInfo(string runType, string crmId, string fileName, string issueId, string token, string userId)
        {
            // Builds three records that share the issue id, CRM id, timestamp and acting user. The
            // type and status fields are filled only for the "uploadfile" run type; for any other
            // run type they keep their defaults.
            IssueSelfUpdateInfo issueSelfUpdateInfo = new IssueSelfUpdateInfo();
            // 问题推进信息
            IssueSelfUpdateSystemFile issueSelfUpdateSystemFile = new IssueSelfUpdateSystemFile();
            // 问题推进日志对象
            IssueSelfUpdateSystemLog issueSelfUpdateSystemLog = new IssueSelfUpdateSystemLog();
            // 问题下载路径
            IssueProgress issueProgress = new IssueProgress();
            // 客户信息
            ApplicationContext applicationContext = ApplicationContext.Current;
            // 用户信息
            UserSession userSession = UserSession.Current;

            // A non-numeric issueId only gets logged, so id stays 0. For "A12", the file and log
            // records carry issueId 0, while issueProgress keeps the string "A12".
            long id = 0;
            if (!long.TryParse(issueId, out id))
            {
                LogHelper.ExceptionLog(LOG_NAME, "SetIssueSelfUpdateInfo error, issueid is not long type", issueId);
            }
            // Chained assignment gives the file and log records the same parsed value.
            issueSelfUpdateSystemFile.issueId = issueSelfUpdateSystemLog.issueId = id;
            issueProgress.issueId = issueId;
            issueSelfUpdateSystemFile.fileName = fileName;
            issueSelfUpdateSystemFile.crmId = issueSelfUpdateSystemLog.crmId = issueProgress.crmId = crmId;
            issueSelfUpdateSystemFile.maderWorkNo = applicationContext.UserBasicInfo.Workno;
            // One timestamp, taken from the service clock, is formatted as 24-hour "yyyy-MM-dd
            // HH:mm:ss" and shared by all three records, so their times match exactly.
            issueSelfUpdateSystemFile.uploadTime = issueSelfUpdateSystemLog.operationTime = issueProgress.processTime = LANTAVO.Desktop.RestfulService.EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss");
            issueSelfUpdateSystemFile.uploadUser = issueSelfUpdateSystemLog.operationUser = userSession.UserNickName;
            issueSelfUpdateSystemLog.operationUserId = userSession.UserId;
            issueSelfUpdateSystemLog.deviceName = userSession.DeviceId;
            // The processor is the userId argument, while the file and log records use the
            // session's nick name, user id and device id.
            issueProgress.processor = userId;
            // 缺省都是Message

            // A：推送进度，G：自服推进
            issueProgress.replyType = IssueReplyType.A.ToString("G");
            // 数据没有同步给BO
            issueProgress.syncStatus = "P";
            // This must run after the timestamp assignment above, because it reads operationTime
            // from the log record; moved earlier, the description would end without a time.
            issueProgress.description = ProgressDescription(runType, crmId, issueId, token, userId, issueSelfUpdateSystemLog.operationTime, fileName);
            // The comparison ignores case, so "UploadFile" and "UPLOADFILE" also take this branch.
            if ("uploadfile".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
            {
                // 更新类型资源解密
                issueSelfUpdateSystemFile.updateType = IssueSelfUpdateSystemUpdateType.UPDATESERVICE.ToString("G");
                // 操作类型自动软件加载解密	
                issueSelfUpdateSystemLog.typeId = 1;
                // 操作类型自动软件加载解密	
                issueProgress.processType = IssueProcessType.Process.ToString("G");
                // 上传附件自服状态
                issueProgress.currentStatus = IssueStatus.C.ToString("G");
                // 操作状态失败解密
                issueSelfUpdateSystemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                // 结果下载附件更新升级失败解密
                issueSelfUpdateSystemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G");
            }

            // The three records are returned together in one wrapper so the caller can send them
            // as a single update.
            issueSelfUpdateInfo.issueSelfUpdateSystemFile = issueSelfUpdateSystemFile;
            issueSelfUpdateInfo.issueSelfUpdateSystemLog = issueSelfUpdateSystemLog;
            issueSelfUpdateInfo.issueProgress = issueProgress;
            return issueSelfUpdateInfo;
        }

        /// <summary>
        /// 问题上传更新描述
        /// </summary>
        /// <param name="runType"></param>
        /// <param name="crmId"></param>
        /// <param name="issueId"></param>
        /// <param name="token"></param>
        /// <param name="userId"></param>
        /// <param name="operationTime"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string ProgressDescription(string runType, string crmId, string issueId, string token, string userId, string operationTime, string fileName)
        {
            // Joins four localized fragments with the file name and time, in the order upload01,
            // upload02, ",", upload03, fileName, ",", upload04, operationTime.
            StringBuilder sbDescription = new StringBuilder();
            // TryFindResource returns null for an unknown key, and "as string" also gives null for
            // a non-string resource; appending null adds nothing, so a missing fragment simply
            // drops out of the text.
            sbDescription.Append(this.TryFindResource("ProgressDescription_upload01") as string);
            sbDescription.Append(this.TryFindResource("ProgressDescription_upload02") as string);
            sbDescription.Append(",");
            // 产品资源文件
            sbDescription.Append(this.TryFindResource("ProgressDescription_upload03") as string);
            // 添加文件名
            sbDescription.Append(fileName);
            sbDescription.Append(",");
            // 操作时间
            sbDescription.Append(this.TryFindResource("ProgressDescription_upload04") as string);
            sbDescription.Append(operationTime);
            return sbDescription.ToString();
        }


        /// <summary>
        /// 调用知识库相关搜索接口呼出窗口
        /// </summary>
        /// <param name="my_Args">参数</param>
        private void CallKbWindows(string my_Args)
        {
            // 参数处理-通过命令行解析处理启动调用
            string[] args = my_Args.Split(' ');

            if (args.Length == 0)
            {
                return;
            }

            // Consecutive spaces in my_Args produce empty elements, which are passed to the parser
            // as they are.
            var argsInfo = LANTAVO.Common.Command.CommandLine.Parse(args);

            // Only a source of exactly "WEB" with mode exactly "Search" is handled; both tests are
            // case-sensitive, and any other input returns without feedback.
            if (argsInfo != null && argsInfo.ArgPairs.ContainsKey("s") && argsInfo.ArgPairs["s"] == "WEB" && argsInfo.ArgPairs.ContainsKey("m") && (argsInfo.ArgPairs["m"]).Equals("Search"))
            {
                // Optional arguments default to an empty string when absent.
                string op = (argsInfo != null && argsInfo.ArgPairs.ContainsKey("op")) ? argsInfo.ArgPairs["op"] : "";
                string opid = (argsInfo != null && argsInfo.ArgPairs.ContainsKey("opid")) ? argsInfo.ArgPairs["opid"] : "";
                string kbid = (argsInfo != null && argsInfo.ArgPairs.ContainsKey("kbid")) ? argsInfo.ArgPairs["kbid"] : "";
                string datasource = (argsInfo != null && argsInfo.ArgPairs.ContainsKey("datasource")) ? argsInfo.ArgPairs["datasource"] : "";

                var app = ApplicationContext.Current;
                // The in-process search core is tried first. Only when Run returns false does the
                // method fall back to launching SEARCH_EXE with an extended argument string.
                KnowledgeSourceType knowledgeSourceType = KnowledgeSourceType.KCCCommonKnowledgeSource;
                ModuleType type = ModuleType.Search;
                UserInfoParameter userInfoParameter = null;
                SetUserInfoParameter(out userInfoParameter);
                // The open type is 分享 only when op is exactly "kbshare"; any other value, or none,
                // gives 查询.
                if (!this.knowledgeSearchCore.Run(knowledgeSourceType, type, app.AccessToken,
                    (!string.IsNullOrWhiteSpace(op) && op.Equals("kbshare")) ? OpenType.分享 : OpenType.查询, opid, kbid, "", "", userInfoParameter, datasource, "scp_session"))
                {
                    string userName = string.Empty;
                    UserBasicInfo userBasicInfo = app.UserBasicInfo;
                    if (userBasicInfo != null)
                    {
                        userName = userBasicInfo.NickName;
                    }
                    // The fallback keeps the caller's arguments and appends flags. For "-s WEB -m
                    // Search -op kbshare -kbid 42" with user id u1, the result is "... -showdetail
                    // Y -ki 42 -u u1 -username <base64> -at <token>".
                    StringBuilder strbArgs = new StringBuilder(my_Args);
                    //分享需要增加参数，其他打开方式不考虑
                    if (!string.IsNullOrWhiteSpace(op) && op.Equals("kbshare"))
                    {
                        // The share case requests the detail view and passes the knowledge id as
                        // -ki only when one was given.
                        strbArgs.Append(" -showdetail Y");

                        if (!string.IsNullOrWhiteSpace(kbid))
                        {
                            strbArgs.Append(" -ki ");
                            strbArgs.Append(kbid);
                        }
                    }
                    else
                    {
                        // Non-share opens explicitly request no detail view.
                        strbArgs.Append(" -showdetail N");
                    }

                    // User id, user name and access token are each appended only when non-blank,
                    // so the child process sees only the flags that have values.
                    string uid = app.UserId;
                    if (!string.IsNullOrWhiteSpace(uid))
                    {
                        strbArgs.Append(" -u ");
                        strbArgs.Append(uid);
                    }
                    if (!string.IsNullOrWhiteSpace(userName))
                    {
                        strbArgs.Append(" -username ");
                        // The nick name is Base64 of its UTF-8 bytes; Base64 has no spaces, so a
                        // name with spaces or non-ASCII text stays one token in the
                        // space-separated string.
                        strbArgs.Append(LANTAVO.Common.Base64Helper.EncodeBase64(Encoding.UTF8, userName));
                    }
                    string at = app.AccessToken;
                    if (!string.IsNullOrWhiteSpace(at))
                    {
                        strbArgs.Append(" -at ");
                        strbArgs.Append(at);
                    }

                    // The executable path is resolved against the application base directory,
                    // which is also used as the child's working directory.
                    string workDir = AppDomain.CurrentDomain.BaseDirectory;
                    string error;
                    // The error text from the launcher is shown only when the launch fails.
                    if (!this.SubProcessSrv.OpenWithParams(System.IO.Path.Combine(workDir, SEARCH_EXE), strbArgs.ToString(), workDir, out error))
                    {
                        ScpMessageBox.Show(error, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// 调用服务问题相关呼出窗口
        /// </summary>
        /// <param name="my_Args">参数</param>
        public void CallIssueListWindows(string my_Args)
        {
            // 参数处理-通过命令行解析处理启动调用
            string[] args = my_Args.Split(' ');
            if (args.Length == 0)
            {
                return;
            }

            // Only a source of exactly "CRM" is accepted; anything else falls to the Error04
            // message at the end.
            var argsInfo = LANTAVO.Common.Command.CommandLine.Parse(args);
            // 来源是CRM
            if (argsInfo != null && argsInfo.ArgPairs.ContainsKey("s") && "CRM".Equals(argsInfo.ArgPairs["s"]))
            {
                //国内国外判断
                string datasource = (argsInfo != null && argsInfo.ArgPairs.ContainsKey("datasource")) ? argsInfo.ArgPairs["datasource"] : "";
                //客户名称
                string customer = (argsInfo != null && argsInfo.ArgPairs.ContainsKey("customer")) ? argsInfo.ArgPairs["customer"] : "";
                //crm编号
                string crmid = (argsInfo != null && argsInfo.ArgPairs.ContainsKey("crmid")) ? argsInfo.ArgPairs["crmid"] : ""; ;
                // The window stays topmost while the error boxes or the issue list are shown. Both
                // early returns reset it before leaving, and every other path reaches the reset at
                // the end.
                this.Topmost = true;
                // datasource must be present and not the literal "true" (any case); otherwise
                // Error03 is shown.
                if (!string.IsNullOrEmpty(datasource) && !"true".Equals(datasource, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The user's service region and datasource must both be "CN" or both be
                    // something else. Region "CN" with datasource "TW" fails here; region "US"
                    // with "CN" fails below; "US" with "TW" passes.
                    if ("CN".Equals(ChatConst.CurrentUser.ServiceRegion) && !"CN".Equals(datasource))
                    {
                        ScpMessageBox.Show(this, this.TryFindResource("CrmIssueTrans_Error01") as string, MessageBoxImage.Error);
                        this.Topmost = false;
                        return;
                    }
                    else if (!"CN".Equals(ChatConst.CurrentUser.ServiceRegion) && "CN".Equals(datasource))
                    {
                        ScpMessageBox.Show(this, this.TryFindResource("CrmIssueTrans_Error01") as string, MessageBoxImage.Error);
                        this.Topmost = false;
                        return;
                    }
                    // crmid follows the same rule as datasource: empty or "true" counts as missing
                    // and shows Error02 instead of opening the list.
                    if (!string.IsNullOrEmpty(crmid) && !"true".Equals(crmid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.viewIssueList(customer, crmid);
                    }
                    else
                    {
                        ScpMessageBox.Show(this, this.TryFindResource("CrmIssueTrans_Error02") as string, MessageBoxImage.Error);
                    }
                }
                else
                {
                    ScpMessageBox.Show(this, this.TryFindResource("CrmIssueTrans_Error03") as string, MessageBoxImage.Error);
                }
            }
            else
            {
                ScpMessageBox.Show(this, this.TryFindResource("CrmIssueTrans_Error04") as string, MessageBoxImage.Error);
            }
            this.Topmost = false;
        }

        /// <summary>
        ///不显示提示关闭窗口
        /// </summary>
        private void NotTipCloseWindow()
        {
            // Each list control that exists is switched to no-prompt mode before the close below.
            if (_chatListControl != null)
            {
                _chatListControl.SetIsNotTipClose(true);
            }
            if (_textServiceListControl != null)
            {
                _textServiceListControl.SetIsNotTipClose(true);
            }
            if (_webServiceListControl != null)
            {
                _webServiceListControl.SetIsNotTipClose(true);
            }
            // The _isClosing guard keeps an already-closing window from disconnecting and calling
            // Close a second time.
            if (!_isClosing)
            {
                this.MessageCenterService.RemoteDisConnect();
                //不提示再块在退出
                this.Close();
            }
        }

        private void ShowMessage(string innerData)
        {
            // The JSON payload is turned back into the event args that the list controls accept,
            // so one object flows unchanged to whichever control handles it.
            var receiveMessage = LANTAVO.Common.JsonHelper.DeserializeJsonToObject<MessageDisplayedEventArgs>(innerData, true);
            var message = receiveMessage.Message;
            // Once the exclusive-service control exists, every message goes to it, and the
            // text-service branch below is not reached.
            if (_chatListControl != null) //专机专服
            {
                //专机专服客户端已经打开好了以后，再次收到消息时，
                _chatListControl.ShowMainWindowMessage(receiveMessage);
            }
            else
            {
                //首次收到专机专服坐席的消息时的处理 
                // 1.专机专服 
                // 2.打开的是服务优化客户端
                // 3.服务问题的和服务问题对应的交互内容
                if (message.IsChatStartFromStaff && !ChatConst.CurrentUser.IsCNArea) //专机专服坐席发起
                {
                    // The hidden chat tab is made visible, with a 30-pixel top margin.
                    this.chatBor.Visibility = System.Windows.Visibility.Visible;
                    this.chatBor.Margin = new Thickness(0, 30, 0, 0);
                    ParamsContext parmas = null;
                    if (parmas == null)
                    {
                        parmas = new ParamsContext();
                        parmas.SelectUserId = message.FromUserId;
                        ChatConst.IsShowRobot = false;
                        parmas.IsOwner = true;
                        parmas.IsOwner = true;
                        parmas.IsAudio = false;
                        parmas.IsContactClient = true;
                        parmas.ApplyId = message.SessionId;
                        // The record is constructed with the ids in one order and then From and To
                        // are set explicitly. This makes the local user (the message's recipient)
                        // the From side and the staff sender the To side.
                        var record = new UserChatRecord(message.ToUserId, message.FromUserId);
                        record.IsChatByStaff = true;
                        record.IssueId = message.IssueId;
                        // The new staff session starts in the Waiting status and carries the
                        // message's issue id and session id, as ApplyId above.
                        record.ChatStatus = MessageCenter.TextServiceStatus.Waiting;
                        record.FromUserId = message.ToUserId;
                        record.ToUserId = message.FromUserId;
                        record.FromUserResourceKey = "ChatWindow";
                        parmas.StaffRecord = record;
                    }
                    // The control is created and made current, and its tab is selected, before the
                    // message is handed to it, so the first staff message appears in the new tab.
                    var control = GetChatListControl(this.MessageCenterService, this, parmas, false);
                    ChangeCurrentControl(control);
                    _currentSelectTab = this.chatBor;
                    this.SelectPage(this.chatBor, null);
                    control.ShowMainWindowMessage(receiveMessage);
                    // The text-chat tab is hidden because the exclusive-service tab takes its
                    // place.
                    this.textChatBor.Visibility = System.Windows.Visibility.Collapsed;

                    TextServiceChatControl singleRobotChatControl;
                    // Events are detached from the two cached single-chat controls, keyed
                    // "smartRobot" and "noRobot". The field is then cleared, so CloseChat,
                    // DisposeEventHandler and the close-tip text skip the text-service list from
                    // then on.
                    this._textServiceListControl._cacheSingleChatCol.TryGetValue("smartRobot", out singleRobotChatControl);
                    if (singleRobotChatControl != null)
                    {
                        singleRobotChatControl.DisposeEvents();
                    }
                    TextServiceChatControl singleNoRobotChatControl;
                    this._textServiceListControl._cacheSingleChatCol.TryGetValue("noRobot", out singleNoRobotChatControl);
                    if (singleNoRobotChatControl != null)
                    {
                        singleNoRobotChatControl.DisposeEvents();
                    }

                    ChatConst.IsShowRobot = false;
                    _textServiceListControl = null;
                    return;
                }
                else //文字客服
                {
                    if (_textServiceListControl != null)
                    {
                        _textServiceListControl.ShowMainWindowMessage(receiveMessage);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// 检查是否在线
        /// </summary>
        private void CheckIsOnline()
        {
            // The check runs on a thread-pool thread 3 seconds after start and then every 60
            // seconds, until DisposeTimer disposes _timer.
            _timer = new System.Threading.Timer(CheckCore, null, 3000, 60000);
        }

        /// <summary>
        /// 核心检查
        /// </summary>
        /// <param name="state">声明周期</param>
        private void CheckCore(System.Object state)
        {
            // Invoke marshals onto the UI thread because the message box and Close need the
            // window's thread; the timer thread waits until the delegate finishes.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // An empty user id in the session means the user is no longer signed in, so the
                // window warns and closes.
                if (string.IsNullOrEmpty(UserSession.GetCurrent(SessionKey).UserId))
                {
                    // _isShowTip lets the warning appear only once; later ticks return without
                    // showing it again.
                    if (_isShowTip)
                    {
                        return;
                    }
                        _isShowTip = true;
                        ScpMessageBox.Show(this, this.TryFindResource("QuitMsg") as string, this.TryFindResource("Warning") as string, ScpMessageButtonType.Yes, MessageBoxImage.Warning);
                    this.Close();
                }
            }));
        }

        /// <summary>
        /// 释放时钟
        /// </summary>
        private void DisposeTimer()
        {
            // Each field is copied to a local and then cleared, so a second call finds null and
            // disposes nothing twice.
            System.Threading.Timer timerInstace = _timer;
            if (timerInstace != null)
            {
                timerInstace.Dispose();
                _timer = null;
            }

            timerInstace = _releaseNumberTimer;
            if (timerInstace != null)
            {
                timerInstace.Dispose();
                _releaseNumberTimer = null;
            }

            // The tick handler is detached before each flash timer is stopped, and the map is then
            // emptied so no stale entries remain.
            foreach (var flash in _flashTab.Values)
            {
                flash.Tick -= FlashTabHandler;
                flash.Stop();
            }
            _flashTab.Clear();

            System.Timers.Timer contractCheckTimerInstance = _contractCheckTimer;
            if (contractCheckTimerInstance != null)
            {
                // The contract timer field is cleared before stopping, so code that reads the
                // field afterwards sees no timer.
                _contractCheckTimer = null;
                contractCheckTimerInstance.Stop();
                contractCheckTimerInstance.Elapsed -= ContractCheckTimer_Elapsed;
                contractCheckTimerInstance.Dispose();
            }

            // The shared date-time service is released last, after every timer here has been
            // stopped.
            EsCloudDateTimeService.DoDispose();
        }

        /// <summary>
        /// 释放事件处理
        /// </summary>
        private void DisposeEventHandler()
        {
            // Same copy, clear, then detach pattern. Once a field is null, methods in this class
            // part that test it, such as CloseChat, NotTipCloseWindow and
            // GetCloseWindowTipMessage, skip that control.
            IMessageCenterService messageCenterServiceInstance = _messageCenterService;
            if (messageCenterServiceInstance != null)
            {
                this._messageCenterService = null;
                messageCenterServiceInstance.StatusOnLine -= this.MessageCenterService_StatusOnLine;
                messageCenterServiceInstance.StatusOffLine -= this.MessageCenterService_StatusOffLine;
                messageCenterServiceInstance.AnnouncementMessageDisplayed -= MessageCenterService_AnnouncementMessageDisplayed;
                messageCenterServiceInstance.DmpPlanMessageDisplayed -= MessageCenterService_DmpPlanMessageDisplayed;
            }

            ChatListControl chatListControlInstance = _chatListControl;
            if (chatListControlInstance != null)
            {
                _chatListControl = null;
                chatListControlInstance.UnreadMessage -= _chatListControl_UnreadMessage;
                chatListControlInstance.RequestProcessed -= this.CloseNotifyWindowHandler;
            }

            WebServiceListControl webServiceListControlInstance = _webServiceListControl;
            if (webServiceListControlInstance != null)
            {
                _webServiceListControl = null;
                webServiceListControlInstance.RequestProcessed -= this.CloseNotifyWindowHandler;
                webServiceListControlInstance.UnreadMessage -= _webServiceListControl_UnreadMessage;
            }

            TextServiceListControl textServiceListControlInstance = _textServiceListControl;
            if (textServiceListControlInstance != null)
            {
                _textServiceListControl = null;
                textServiceListControlInstance.UnreadMessage -= _textServiceListControl_UnreadMessage;
                textServiceListControlInstance.RequestProcessed -= this.CloseNotifyWindowHandler;
                textServiceListControlInstance.GotTransfer -= _textServiceListControl_GotTransfer;
            }

            UserListControl userListControlInstance = _userListControl;
            if (userListControlInstance != null)
            {
                _userListControl = null;
                userListControlInstance.ChatAdded -= UserListControl_ChatAdded;
            }

            IssueListControl issueListControlInstance = _issueListControl;
            if (issueListControlInstance != null)
            {
                _issueListControl = null;
                // The issue list shares the user list's ChatAdded handler, so both unsubscribe the
                // same method.
                issueListControlInstance.ChatAdded -= UserListControl_ChatAdded;
                issueListControlInstance.ChatAddedByStaff -= this.ChatAddedByStaff;
            }
        }

        /// <summary>
        /// 获取关闭窗口的提示消息
        /// </summary>
        /// <returns></returns>
        public string GetCloseWindowTipMessage(string lastMsg)
        {
            // Builds one labelled section per control with pending text, then appends lastMsg.
            // Whitespace-only sections are skipped, so with nothing pending the result is lastMsg
            // alone.
            StringBuilder retMsg = new StringBuilder();
            if (_chatListControl != null)
            {
                string temp = _chatListControl.GetCloseWindowTipMessage();
                if (!string.IsNullOrWhiteSpace(temp))
                {
                    // Trailing CR and LF are trimmed so each section ends exactly where this
                    // method decides.
                    temp = temp.TrimEnd(new char[] { '\r', '\n' });
                    retMsg.Append(this.TryFindResource("ExclusiveService") as string);
                    retMsg.AppendLine(":");
                    // The exclusive section ends with a line break, while the text and web
                    // sections use Append and do not. For chat "A\r\n" and text "B", the result is
                    // "<ExclusiveService>:\r\nA\r\n<WordService>:\r\nB" followed by lastMsg.
                    retMsg.AppendLine(temp);
                }
            }
            if (_textServiceListControl != null)
            {
                string temp = _textServiceListControl.GetCloseWindowTipMessage();
                if (!string.IsNullOrWhiteSpace(temp))
                {
                    temp = temp.TrimEnd(new char[] { '\r', '\n' });
                    retMsg.Append(this.TryFindResource("WordService") as string);
                    retMsg.AppendLine(":");
                    retMsg.Append(temp);
                }
            }
            if (_webServiceListControl != null)
            {
                string temp = _webServiceListControl.GetCloseWindowTipMessage();
                if (!string.IsNullOrWhiteSpace(temp))
                {
                    temp = temp.TrimEnd(new char[] { '\r', '\n' });
                    // The web section reuses the "WordService" label, so its heading matches the
                    // text-service heading.
                    retMsg.Append(this.TryFindResource("WordService") as string);
                    retMsg.AppendLine(":");
                    retMsg.Append(temp);
                }
            }
            retMsg.Append(lastMsg);
            return retMsg.ToString();
        }

        /// <summary>
        /// 关闭当前坐席的对话
        /// </summary>
        public void CloseChat()
        {
            // Only the text and web service lists receive CloseStaffChat; the exclusive-service
            // chat list is not called here.
            if (_textServiceListControl != null)
            {
                _textServiceListControl.CloseStaffChat();
            }
            if (_webServiceListControl != null)
            {
                _webServiceListControl.CloseStaffChat();
            }
        }

        /// <summary>
        /// 尝试获取对话对象用户信息
        /// </summary>
        /// <param name="toUserId">对象用户账号</param>
        /// <param name="accessToken">caesar token</param>
        /// <param name="info">out：成功获取的话返回的用户信息</param>
        /// <returns>true：成功获取用户信息；false：未成功获取；</returns>
        private bool TryGetToUserInfo(string toUserId, string accessToken, out UserInfo info)
        {
            // This blocks the calling thread for up to 5 seconds while the user lookup runs; a
            // slower request counts as a failure, and the task keeps running in the background.
            info = null;
            Task<IRestResponse<UserInfo>> task = this.UserSrv.GetUserInfo(accessToken, toUserId);
            // A faulted task makes Wait throw an AggregateException; it is swallowed because the
            // status check below already treats Faulted as a failure.
            try
            {
                task.Wait(5000);
            }
            catch (AggregateException)
            {
            }
            // Timeout, fault and cancellation all return false here. A missing response or missing
            // data are logged separately below, so the log shows which step failed.
            if (task.Status != TaskStatus.RanToCompletion)
            {
                LANTAVO.Common.LogHelper.OperationLog("Chat", toUserId + " get user info not completed.");
                return false;
            }
            var response = task.Result;
            if (response == null)
            {
                LANTAVO.Common.LogHelper.OperationLog("Chat", toUserId + " get user info result is empty.");
                return false;
            }
            else if (response.Data == null)
            {
                LANTAVO.Common.LogHelper.OperationLog("Chat", toUserId + " get user info data is empty.");
                return false;
            }
            info = task.Result.Data;
            return true;
        }
        /// <summary>
        ///  机器人白名单判断
        /// </summary>
        private void CheckIsRobotWhitelist()
        {
            // Each call creates a new knowledge-base service and stores it in the field, replacing
            // any earlier instance.
            this._knowledgeBaseSrv = new LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement.KnowledgeBaseService();
            Spinner spinner = new Spinner() { Owner = this };
            // The spinner, owned by this window, shows while the request runs. The "ROBOT" type,
            // together with customer code, product code, Sid, Eid and region, selects which
            // whitelist is checked.
            new AsyncRequestExecuter<ResponseBase>().UseSpinner(spinner).ConfigureRequest(
                this._knowledgeBaseSrv.CheckKnowledgeCenterRobotWhiteList(
                    ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode,
                    ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode,
                    "ROBOT",
                    LANTAVO.Desktop.Components.IM.ChatConst.CurrentUser.Sid.ToString(),
                    LANTAVO.Desktop.Components.IM.ChatConst.CurrentUser.Eid.ToString(),
                    LANTAVO.Desktop.Components.IM.ChatConst.CurrentUser.ServiceRegion
                )).UseResponseHander(this.CheckKnowledgeCenterRobotWhiteListResponseHandler).Error(this.CheckKnowledgeCenterRobotWhiteListRequestErrorHandler).Execute();

        }

        private void CheckKnowledgeCenterRobotWhiteListResponseHandler(ResponseBase response)
        {
            // The flag becomes true only when Code is "0" and Data equals the string "true"
            // exactly, including case. Every other reply, and any request error, leaves it false.
            if (response.Code == "0")
            {
                if ("true".Equals(response.Data))
                {
                    ChatConst.IsRobotWhitelist = true;
                }
                else
                {
                    ChatConst.IsRobotWhitelist = false;
                }
            }
            else
            {
                ChatConst.IsRobotWhitelist = false;
                LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "CheckKnowledgeCenterRobotWhiteList Code is not 0", response.ErrMsg);
            }
        }

        /// <summary>
        /// Transport-level failures also force the flag to false, so a failed check denies the
        /// feature.
        /// </summary>
        private void CheckKnowledgeCenterRobotWhiteListRequestErrorHandler(IRestResponse<ResponseBase> response)
        {
            ChatConst.IsRobotWhitelist = false;
            LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, " CheckKnowledgeCenterRobotWhiteList is error", response.ErrorMessage);
        }


        /// <summary>
        /// 新版本界面是否跳转
        /// </summary>
        private void CheckIsNewRobotWindow()
        {
            // Same request pattern as the whitelist check, sent through the text-customer service
            // with type "SMART". The answer lands in ChatConst.isNewRobotService.
            var txtSer = this.TextCustomerSrv;
            Spinner spinner = new Spinner() { Owner = this };
            new AsyncRequestExecuter<ResponseBase>().UseSpinner(spinner).ConfigureRequest(
                txtSer.CheckNewRobotWindow(
                    ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode,
                    ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode,
                    "SMART",
                    LANTAVO.Desktop.Components.IM.ChatConst.CurrentUser.Sid.ToString(),
                    LANTAVO.Desktop.Components.IM.ChatConst.CurrentUser.Eid.ToString(),
                    LANTAVO.Desktop.Components.IM.ChatConst.CurrentUser.ServiceRegion
                )).UseResponseHander(this.CheckNewRobotWindowResponseHandler).Error(this.CheckNewRobotWindowRequestErrorHandler).Execute();
        }

        private void CheckNewRobotWindowResponseHandler(ResponseBase response)
        {
            // As with the whitelist, only Code "0" with Data exactly "true" enables the new robot
            // window; every other reply, and any request error, disables it.
            if (response.Code == "0")
            {
                if ("true".Equals(response.Data))
                {
                    ChatConst.isNewRobotService = true;
                }
                else
                {
                    ChatConst.isNewRobotService = false;
                }
            }
            else
            {
                ChatConst.isNewRobotService = false;
                LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "CheckNewRobotWindow Code is not 0", response.ErrMsg);
            }
        }

        private void CheckNewRobotWindowRequestErrorHandler(IRestResponse<ResponseBase> response)
        {
            ChatConst.isNewRobotService = false;
            LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, " CheckNewRobotWindow is error", response.ErrorMessage);
        }


        /// <summary>
        /// 签约服务用户验证
        /// </summary>
        private void CheckIsChatFileRobot()
        {
            // Reuses the robot whitelist endpoint with the "CHATFILEROBOT" type; the answer goes
            // to ChatConst.isChatFileRobot.
            this._knowledgeBaseSrv = new LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement.KnowledgeBaseService();
            Spinner spinner = new Spinner() { Owner = this };
            new AsyncRequestExecuter<ResponseBase>().UseSpinner(spinner).ConfigureRequest(
                this._knowledgeBaseSrv.CheckKnowledgeCenterRobotWhiteList(
                    ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode,
                    ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode,
                    "CHATFILEROBOT",
                    LANTAVO.Desktop.Components.IM.ChatConst.CurrentUser.Sid.ToString(),
                    LANTAVO.Desktop.Components.IM.ChatConst.CurrentUser.Eid.ToString(),
                    LANTAVO.Desktop.Components.IM.ChatConst.CurrentUser.ServiceRegion
                )).UseResponseHander(this.CheckChatFileRobotResponseHandler).Error(this.CheckChatFileRobotRequestErrorHandler).Execute();

        }

        private void CheckChatFileRobotResponseHandler(ResponseBase response)
        {
            // Only Code "0" with Data exactly "true" sets isChatFileRobot; any other reply sets it
            // false and logs ErrMsg.
            if (response.Code == "0")
            {
                if ("true".Equals(response.Data))
                {
                    ChatConst.isChatFileRobot = true;
                }
                else
                {
                    ChatConst.isChatFileRobot = false;
                }
            }
            else
            {
                ChatConst.isChatFileRobot = false;
                LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, " CheckChatFileRobot Code is not 0", response.ErrMsg);
            }
        }

        private void CheckChatFileRobotRequestErrorHandler(IRestResponse<ResponseBase> response)
        {
            ChatConst.isChatFileRobot = false;
            LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "  CheckChatFileRobot is error", response.ErrorMessage);
        }

        /// <summary>
        /// Fetches a list through the same spinner-and-executor pattern but with no type string.
        /// The reply is typed as a list of AwInfo and handled by GetRobotAwResponseHandler or
        /// GetRobotAwRequestErrorHandler.
        /// </summary>
        private void GetRobotAw()
        {
            this._knowledgeBaseSrv = new LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement.KnowledgeBaseService();
            Spinner spinner = new Spinner() { Owner = this };
            new AsyncRequestExecuter<BaseResponse<List<AwInfo>>>().UseSpinner(spinner).ConfigureRequest(
                this._knowledgeBaseSrv.GetAwList(
                    ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode,
                    ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode,
                    LANTAVO.Desktop.Components.IM.ChatConst.CurrentUser.Sid.ToString(),
                    LANTAVO.Desktop.Components.IM.ChatConst.CurrentUser.Eid.ToString(),
                    LANTAVO.Desktop.Components.IM.ChatConst.CurrentUser.ServiceRegion
                )).UseResponseHander(this.GetRobotAwResponseHandler).Error(this.GetRobotAwRequestErrorHandler).Execute();

        }
    }
}
