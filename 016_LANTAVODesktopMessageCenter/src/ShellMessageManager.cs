/*
 * Routes messages from one message-center service to the shell's user interface and to a separate
 * chat client process. The private constructor subscribes handlers to the service's events. Each
 * handler checks the session's area and login state and filters the message. It then shows a
 * prompt or notification on the parent window's dispatcher, passes the serialized event to a
 * running chat window through WM_COPYDATA, or launches the chat executable with command-line
 * switches. Confirmation prompts use timer fields that close their dialog by window title after a
 * timeout. One instance is held statically: GetInstance creates it, and DisconnectRemote and
 * DisposeControl act on it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Notify;
using LANTAVO.Desktop.Remote;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.MessageCenter.Implement;

using agsXMPP;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// Callers reach the single instance through GetInstance and tear it down with DisposeControl;
    /// after that, the next GetInstance call builds a new one.
    /// </summary>
    public class ShellMessageManager
    {
        /// <summary>
        /// Created in the constructor; DisposeControl sets it to null before disconnecting, so code
        /// that reaches it through the instance after disposal sees null.
        /// </summary>
        private IMessageCenterService _messageCenterService;

        private ISubProcessService _subprocessSrv;

        private IMessageRecordService _messageRecordSrv;

        private IAnnouncementService _announcementSrv;

        private ITextCustomerService textCustomerSrv;

        private INotificationService notificationService;

        /// <summary>
        /// File name of the chat client; every launch method resolves it under the shared folder
        /// beside the application base directory.
        /// </summary>
        private const string CLIENT_IM_EXE_NAME = "LANTAVO.Desktop.Client.IM.exe";

        /// <summary>
        /// Clock used by FilterAnnouncement to compare against an announcement's expiry; the other
        /// handlers call EsCloudDateTimeService.Instence() directly.
        /// </summary>
        private EsCloudDateTimeService _esCloudDateTimeSrv;

        private const string LOG_NAME = "AnnouncementLog";

        /// <summary>
        /// Both this and _config are overwritten by CheckCode on each call, so the configuration is
        /// read again every time a remote code is checked.
        /// </summary>
        private IShellConfigService _shellConfigService;

        private ShellConfig _config;

        public IMessageCenterService MessageCenterService
        {
            get { return _messageCenterService; }
        }

        /// <summary>
        /// Raised when a notification is clicked and, in the CN area, when a chat message is
        /// displayed; it carries empty EventArgs, so no count travels with it.
        /// </summary>
        public event EventHandler MessageCountChanged;

        /// <summary>
        /// Created on first access and then cached, like the next three properties; this one takes
        /// the shared SubProcessService.Instance, while the others construct a new service.
        /// </summary>
        private ISubProcessService SubprocessSrv
        {
            get
            {
                if (_subprocessSrv == null)
                    _subprocessSrv = SubProcessService.Instance;

                return _subprocessSrv;
            }
        }

        private IMessageRecordService MessageRecordSrv
        {
            get
            {
                if (_messageRecordSrv == null)
                    _messageRecordSrv = new MessageRecordService();

                return _messageRecordSrv;
            }
        }

        private IAnnouncementService AnnouncementSrv
        {
            get
            {
                if (_announcementSrv == null)
                    _announcementSrv = new AnnouncementService();

                return _announcementSrv;
            }
        }

        public ITextCustomerService TextCustomerSrv
        {
            get
            {
                if (textCustomerSrv == null)
                    textCustomerSrv = new TextCustomerService();

                return textCustomerSrv;
            }
        }

        /// <summary>
        /// Taken from the parent window in the constructor; handlers call Invoke on it so that
        /// prompts and notifications run on that window's thread, whatever thread raised the event.
        /// </summary>
        private System.Windows.Threading.Dispatcher CurrentDispatcher { get; set; }

        private System.Windows.Window ParentWindow { get; set; }

        /// <summary>
        /// Session key passed to the message service and to AnnouncementManager,
        /// IssueEvaluationManager and DmplanManager; MisRemoteBeforeHandle also looks the session
        /// up by it, while most other checks use UserSession.Current.
        /// </summary>
        private string CurrentSessionKey { get; set; }

        private static ShellMessageManager _shellMessageManager;

        /// <summary>
        /// 启动后台客户端应用
        /// </summary>
        /// <param name="parentWindow"></param>
        /// <param name="sessionKey"></param>
        private ShellMessageManager(System.Windows.Window parentWindow, string sessionKey = "lantavo_session")
        {
            // The parent window is required: its Dispatcher is read on the next line, so a null
            // window makes construction fail.
            ParentWindow = parentWindow;
            CurrentDispatcher = parentWindow.Dispatcher;
            CurrentSessionKey = sessionKey;
            // The service is built with the same session key, and every handler below is attached
            // before the constructor returns; no handler is detached anywhere in this class.
            _messageCenterService = new MessageCenterServiceBase(sessionKey);

            _messageCenterService.RemoteConfirmRequest += new EventHandler<ConfirmRequestEventArgs>(MessageCenterService_ConfirmRequest);

            _messageCenterService.BeforeHandle += new EventHandler<BeforeHandleEventArgs>(MessageCenterService_BeforeHandle);

            _messageCenterService.MessageDisplayed += new EventHandler<MessageDisplayedEventArgs>(MessageCenterService_MessageDisplayed);

            _messageCenterService.ReceiptMessageDisplayed += new EventHandler<MessageDisplayedEventArgs>(MessageCenterService_ReceiptMessageDisplayed);

            _messageCenterService.AnnouncementMessageDisplayed += new EventHandler<MessageDisplayedEventArgs>(MessageCenterService_AnnouncementMessageDisplayed);

            _messageCenterService.IssuePushMessageDisplayed += new EventHandler<MessageDisplayedEventArgs>(MessageCenterService_IssuePushMessageDisplayed);

            _messageCenterService.DmpPlanMessageDisplayed += new EventHandler<MessageDisplayedEventArgs>(MessageCenterService_DmpPlanMessageDisplayed);
            _messageCenterService.TextServiceMessageDisplayed += new EventHandler<MessageDisplayedEventArgs>(_messageCenterService_TextServiceMessageDisplayed);

            _messageCenterService.AudioConfirmRequest += new EventHandler<ConfirmRequestEventArgs>(_messageCenterService_AudioConfirmRequest);

            // One ChatNotificationService backs every toast; MessageCenterService_MessageDisplayed
            // sets its ToUserId before each Show, and NotificationService_MessageClicked reads it
            // back, so a click refers to the sender of the latest toast.
            notificationService = new ChatNotificationService();

            _esCloudDateTimeSrv = EsCloudDateTimeService.Instence();

            notificationService.MessageClicked += new EventHandler(NotificationService_MessageClicked);

        }

        /// <summary>
        /// Only RemoteMessage instances are inspected; other message types pass with the event
        /// unchanged. Outside the CN area every remote message is cancelled; inside it
        /// MisRemoteBeforeHandle decides, and its return value is not used here.
        /// </summary>
        private void MessageCenterService_BeforeHandle(object sender, BeforeHandleEventArgs e)
        {
            if ((e.Message as RemoteMessage) is RemoteMessage remoteMsg)
            {
                if (!UserSession.Current.IsCNArea)
                {
                    e.IsCancel = true;
                    e.CancelReason = "TW area shell not handle remote message.";
                    return;
                }
                MisRemoteBeforeHandle(remoteMsg, e);
                return;
            }
        }

        /// <summary>
        /// Returns true only when it has cancelled the message. Messages whose ChatSource is not
        /// MIS_REMOTE, and MIS remote messages addressed to this device, return false and leave the
        /// event unchanged.
        /// </summary>
        private bool MisRemoteBeforeHandle(RemoteMessage remoteMsg, BeforeHandleEventArgs e)
        {
            if (remoteMsg.ChatSource != ChatSourceType.MIS_REMOTE)
                return false;

            // Looks the session up by this manager's key rather than through UserSession.Current,
            // so it checks the session the manager was created for.
            UserSession session = UserSession.GetCurrent(CurrentSessionKey);
            if (false == session.IsLogin)
            {
                e.IsCancel = true;
                e.CancelReason = "mis remote current user not login.";
                return true;
            }

            // The target is matched against the device id, not the user id: a message for the same
            // user on another device is cancelled and, unlike the not-logged-in case, flagged so
            // that no message is sent back.
            string device = session.DeviceId;
            if (remoteMsg.ToUserResourceKey != device)
            {
                e.IsCancel = true;
                e.NeedSendBackMessage = false;
                e.CancelReason = "mis remote not current " + device + " user.";

                return true;
            }
            return false;
        }

        /// <summary>
        /// Acts only outside the CN area; inside it, text-service messages are ignored here.
        /// Staff-initiated ApplyByStaff requests go through a confirmation prompt, and every other
        /// text-service message is forwarded unchanged to an open chat window.
        /// </summary>
        void _messageCenterService_TextServiceMessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            if (!UserSession.Current.IsCNArea)
            {
                var msg = e.Message;
                TextServiceMessage messageContent = msg as TextServiceMessage;
                // A staff request is acted on only when the user is logged in, the server still
                // reports the apply as E_INIT, and the request's deadline has not already passed.
                if (messageContent.IsChatStartFromStaff && TextServiceStatus.ApplyByStaff == messageContent.TextServiceCommand)
                {
                    if (false == UserSession.Current.IsLogin)
                    {
                        return;
                    }
                    // A blocking server call; it returns an empty string when the request fails,
                    // which is not E_INIT, so a failed lookup drops the request without a prompt.
                    string isTakeOverInfo = CheckIsTakeByApplyId(messageContent.ApplyId);
                    if (!"E_INIT".Equals(isTakeOverInfo))
                    {
                        return;
                    }
                    DateTime result = new DateTime();
                    // If the timestamp is missing or does not parse, this check is skipped and the
                    // prompt is still shown; a parsed time earlier than the server clock's now
                    // means the request expired before it arrived.
                    if (null != messageContent.ChatStartFromStaffTimeStamp && DateTime.TryParse(messageContent.ChatStartFromStaffTimeStamp, out result))
                    {
                        if (EsCloudDateTimeService.Instence().Now.CompareTo(result) > 0)
                        {
                            return;
                        }
                    }
                    // Stored in a field because chatStartFromStaffTimer_Elapsed reads it to close
                    // the prompt once that time is reached.
                    _ChatStartFromStaffTimeStamp = messageContent.ChatStartFromStaffTimeStamp;
                    //弹框
                    CurrentDispatcher.Invoke(new Action(() =>
                    {
                        // The timer starts before Show so it can close the open prompt by its
                        // title; both branches below switch it off again once Show returns.
                        StartChatFromStaffTimer();
                        if (ScpMessageBox.Show4(GetMultiLanguage("IsChatWithStaff_CrmId") + messageContent.IssueId + GetMultiLanguage("IsChatWithStaff_CrmId2") + GetMultiLanguage("IsChatWithStaff"),
                            GetMultiLanguage("StaffChatRequest"), ScpMessageButtonType.CustomerNameButton, MessageBoxImage.Asterisk, null, true, true) == MessageBoxResult.Yes)
                        {
                            chatStartFromStaffTimer.Enabled = false;
                            // The status is fetched again because it may have changed while the
                            // prompt was open; any value other than E_INIT shows a matching notice
                            // and opens no chat.
                            string isTakeOverInfoNew = CheckIsTakeByApplyId(messageContent.ApplyId);
                            if (!"E_INIT".Equals(isTakeOverInfoNew))
                            {
                                if ("E_CANCEL".Equals(isTakeOverInfoNew))
                                {
                                    ScpMessageBox.Show(GetMultiLanguage("StaffCancelChatRequest"), MessageBoxImage.Asterisk);
                                    return;
                                }
                                else if ("E_TAKING_OVER".Equals(isTakeOverInfoNew))
                                {
                                    ScpMessageBox.Show(GetMultiLanguage("StaffChatRequestIsTaking"), MessageBoxImage.Asterisk);
                                    return;
                                }
                                else if ("E_TAKE_OVER_DONE".Equals(isTakeOverInfoNew))
                                {
                                    ScpMessageBox.Show(GetMultiLanguage("StaffChatRequestIsEnd"), MessageBoxImage.Asterisk);
                                    return;
                                }
                                else
                                {
                                    ScpMessageBox.Show(GetMultiLanguage("StaffChatRequestError"), MessageBoxImage.Asterisk);
                                    return;
                                }
                            }
                            // If no window with the localized chat title exists, the chat client
                            // is started with the apply id, the product code and the
                            // contact-client switch; otherwise the whole event is serialized and
                            // handed to that window.
                            String windowTitle = GetMultiLanguage("IMChatWindowTitle");
                            IntPtr chatWindowHandle = FindWindow(null, windowTitle);
                            if (chatWindowHandle == IntPtr.Zero)
                            {
                                StartChatWindow(messageContent.FromUserId, "EXCLUSIVE_TEXT", messageContent.ProductCode, messageContent.ApplyId, true);
                            }
                            else
                            {
                                // Same WM_COPYDATA hand-off as SendToChatWindow, including the
                                // extra byte counted in cbData.
                                User32.CopyDataStruc data = new User32.CopyDataStruc();
                                data.lpData = JsonHelper.SerializeObject(e, true, true, "yyyy-MM-dd HH:mm:ss");
                                data.dwData = IntPtr.Zero;
                                data.cbData = Encoding.UTF8.GetByteCount(data.lpData) + 1;
                                User32.SendMessage(chatWindowHandle, (int)WM.COPYDATA, 0, ref data);
                            }
                        }
                        else
                        {
                            chatStartFromStaffTimer.Enabled = false;
                        }
                    }));

                    // Returning here keeps staff requests from also being forwarded by the
                    // SendToChatWindow call below.
                    return;
                }
                SendToChatWindow(e);
            }
        }

        /// <summary>
        /// Asks the text-customer service for the apply record and returns its Status string, such
        /// as the E_INIT, E_CANCEL, E_TAKING_OVER or E_TAKE_OVER_DONE values the caller compares.
        /// On a null response, a code other than "200", empty data or a transport error, it logs
        /// and returns an empty string.
        /// </summary>
        private string CheckIsTakeByApplyId(string applyId)
        {
            string status = "";
            var session = UserSession.Current;
            // status is captured by the response handler and read right after ExecuteSynch, so the
            // handler must have run by the time ExecuteSynch returns.
            new AsyncRequestExecuter<SimpleResponse>().ConfigureRequest(
                TextCustomerSrv.GetApplyInfoExclusiveService(applyId,
                session.AccessToken))
                .UseResponseHander(res =>
                {
                    if (null == res)
                    {
                        LogHelper.ExceptionLog("Chat", applyId + " get apply info fail, response is empty", new StackTrace().ToString());
                        return;
                    }

                    string code = res.Code;
                    if (code != "200")
                    {
                        LogHelper.ExceptionLog("Chat", applyId + " get apply info fail fail, code is:" + code, res.ErrMsg);
                        return;
                    }

                    var data = res.Data;

                    if (false == String.IsNullOrWhiteSpace(data))
                    {
                        // The Data field holds JSON that is deserialized to an ImOperationRecord;
                        // only its Status is kept.
                        ImOperationRecord record = JsonHelper.DeserializeJsonToObject<ImOperationRecord>(data);
                       
                        status = record.Status;

                        return;
                    }
                    LogHelper.ExceptionLog("Chat", applyId + " get apply info fail, data is empty", new StackTrace().ToString());
                })
                .Error(response =>
                {
                    // When the general error helper cannot interpret the response, the log text
                    // falls back to the exception text followed by the raw response body.
                    string errorMsg;

                    if (!ResponseErrorHelper.TryAnalysisGeneralError<SimpleResponse>(response, out errorMsg, "get apply info"))
                    {
                        StringBuilder builder = new StringBuilder();
                        if (null != response.ErrorException)
                            builder.AppendLine(response.ErrorException.ToString());
                        builder.Append(response.Content);

                        errorMsg = builder.ToString();
                    }
                    
                    LogHelper.ExceptionLog("Chat", applyId + " get apply info fail error.", errorMsg);

                }).ExecuteSynch(true);
            return status;
        }

        /// <summary>
        /// Hands the serialized event to the chat window found by its localized title, through
        /// WM_COPYDATA. When no such window exists, the message is not queued or retried; it is
        /// only written to the FilteredMessage operation log.
        /// </summary>
        private void SendToChatWindow(MessageDisplayedEventArgs e)
        {
            String windowTitle = GetMultiLanguage("IMChatWindowTitle");
            IntPtr result = FindWindow(null, windowTitle);
            if (result == IntPtr.Zero)
            {
                var logMessageBuilder = new StringBuilder("Message filter by can't get ");
                logMessageBuilder.Append(windowTitle);
                logMessageBuilder.Append(" message content:");
                logMessageBuilder.Append(JsonHelper.SerializeObject(e, true, false, "yyyy-MM-dd HH:mm:ss"));
                LogHelper.OperationLog("FilteredMessage", logMessageBuilder.ToString());
            }
            else
            {
                User32.CopyDataStruc data = new User32.CopyDataStruc();
                data.lpData = JsonHelper.SerializeObject(e, true, true, "yyyy-MM-dd HH:mm:ss");
                data.dwData = IntPtr.Zero;
                // cbData is the UTF-8 byte count plus one for a terminating zero: for lpData "{}"
                // that is 2 + 1 = 3, and each CJK character adds three bytes rather than one.
                data.cbData = Encoding.UTF8.GetByteCount(data.lpData) + 1;
                User32.SendMessage(result, (int)WM.COPYDATA, 0, ref data);
            }
        }

        /// <summary>
        /// Variant of SendToChatWindow that serializes with the third JsonHelper flag set to false
        /// and does nothing, not even logging, when the window is missing.
        /// </summary>
        private void SendToChatWindow2(MessageDisplayedEventArgs e)
        {
            String windowTitle = GetMultiLanguage("IMChatWindowTitle");
            IntPtr result = FindWindow(null, windowTitle);
            User32.CopyDataStruc data = new User32.CopyDataStruc();
            data.lpData = JsonHelper.SerializeObject(e, true, false, "yyyy-MM-dd HH:mm:ss");
            data.dwData = IntPtr.Zero;
            data.cbData = Encoding.UTF8.GetByteCount(data.lpData) + 1;
            if (result != IntPtr.Zero)
                User32.SendMessage(result, (int)WM.COPYDATA, 0, ref data);
        }

        /// <summary>
        /// Looks a string up in the application's resources. Without a running Application it
        /// returns an empty string; a missing key or a non-string resource gives null because of
        /// the as cast.
        /// </summary>
        private string GetMultiLanguage(string key)
        {
            var app = Application.Current;
            if (app == null)
                return string.Empty;
            else
                return app.TryFindResource(key) as string;
        }

        /// <summary>
        /// Only AnnouncementMessage instances are handled. A filtered announcement is logged with
        /// its id, type, region and the reason from FilterAnnouncement; otherwise
        /// AnnouncementManager shows it for the message's target user.
        /// </summary>
        private void MessageCenterService_AnnouncementMessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            var msg = e.Message;
            //检查过滤公告消息
            if ((e.Message as AnnouncementMessage) is AnnouncementMessage message)
            {
                string filterMsg;
                if (FilterAnnouncement(message, out filterMsg))
                {
                    var logMessageBuilder = new StringBuilder("Filter announcement id:");
                    logMessageBuilder.Append(message.AnnId);
                    logMessageBuilder.Append(" annMessageType:");
                    logMessageBuilder.Append(message.AnnMessageType.ToString());
                    logMessageBuilder.Append(" serviceRegion:");
                    logMessageBuilder.Append(message.ServiceRegion == null ? "" : message.ServiceRegion);
                    logMessageBuilder.Append(" reason is:");
                    logMessageBuilder.Append(filterMsg);
                    LogHelper.OperationLog("FilteredAnnouncement", logMessageBuilder.ToString());
                    return;
                }
                else
                {
                    //显示公告
                    AnnouncementManager.Instance(ParentWindow, CurrentSessionKey).ShowAnnouncement(message.AnnId.ToString(), msg.ToUserId);
                    return;
                }
            }
        }


        /// <summary>
        /// 问题评价推送消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void MessageCenterService_IssuePushMessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            // Only reached for IssuePushMessage instances while the user is logged in.
            // ESTIssueOverTime and agreed_date pushes are dropped without a log entry.
            // issueEvaluation pushes are logged and open the evaluation for their CrmId. Any other
            // push type falls through with no action.
            if ((e.Message as IssuePushMessage) is IssuePushMessage result)
            {
                if (false == UserSession.Current.IsLogin)
                {
                    LogHelper.OperationLog("IssueEvaluation", "Filter IssueEvaluationMessage. reason is: not login.");
                    return;
                }

                if ("ESTIssueOverTime" == result.issuePushType || "agreed_date" == result.issuePushType)
                    return;
                if ("issueEvaluation" == result.issuePushType)
                {
                    var logMessageBuilder = new StringBuilder("IssueEvaluation CrmId: ");
                    logMessageBuilder.Append(result.CrmId);
                    logMessageBuilder.Append(" ServiceCode:");
                    logMessageBuilder.Append(result.ServiceCode);
                    logMessageBuilder.Append(" serviceRegion:");
                    logMessageBuilder.Append(result.ServiceRegion == null ? "" : result.ServiceRegion);
                    LogHelper.OperationLog("IssueEvaluation", logMessageBuilder.ToString());
                    IssueEvaluationManager.Instance(ParentWindow, CurrentSessionKey).ShowIssueEvaluation(result.CrmId);
                    return;
                }
            }
        }

        /// <summary>
        /// dmpPlan通知处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MessageCenterService_DmpPlanMessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            var msg = e.Message;
            if ((e.Message as DmpPlanMessage) is DmpPlanMessage dmpPlanMessage)
            {
                if (false == UserSession.Current.IsLogin)
                {
                    LogHelper.OperationLog("DmpPlan", "Filter DmpPlanMessage. reason is: not login.");
                    return;
                }

                // The send time and the server clock are both rendered as yyyy-MM-dd and compared
                // as text, so a plan is shown only on the calendar day it was sent; a plan sent
                // the day before is dropped.
                if (!EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd").Equals(dmpPlanMessage.SendTime.ToString("yyyy-MM-dd")))
                    return;

                DmplanManager.Instance(ParentWindow, CurrentSessionKey).ShowDmpPlan(dmpPlanMessage.planId, msg.ToUserId);
            }
        }

        /// <summary>
        /// Asks the announcement service whether the current user matches the announcement's tags.
        /// Success here is code "0", and only a Data value of exactly "true" counts as a hit; a
        /// null response, another code or a transport error leaves the result false.
        /// </summary>
        private bool GetTagIsHit(long annId)
        {
            bool isHit = false;
            var session = UserSession.Current;
            new AsyncRequestExecuter<ResponseBase>().ConfigureRequest(
                this.AnnouncementSrv.GetTagIsHit(session.AccessToken, annId.ToString(), session.UserId, session.ServiceCode))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "GetTagIsHit api error", "response is empty.");
                        isHit = false;
                        return;
                    }
                    if (res.Code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "GetTagIsHit error", res.ErrMsg);
                        isHit = false;
                        return;
                    }
                    isHit = res.Data == "true" ? true : false;
                })
                .Error(response =>
                {
                    var errorMsgBuilder = new StringBuilder();
                    if (null != response.ErrorException)
                        errorMsgBuilder.Append(response.ErrorException);
                    errorMsgBuilder.Append(response.Content);

                    LogHelper.ExceptionLog("Chat", "GetTagIsHit error", errorMsgBuilder.ToString());

                }).ExecuteSynch(true);

            return isHit;
        }

        /// <summary>
        /// 过滤公告
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="filterMsg"></param>
        /// <returns></returns>
        private bool FilterAnnouncement(AnnouncementMessage msg, out string filterMsg)
        {
            // Returns true with a reason when the announcement must not be shown. The checks run
            // in order and the first match wins, so the reason text names only the first rule that
            // failed.
            var annMessageType = msg.AnnMessageType;
            var session = UserSession.Current;
            var sessionServiceRegion = session.ServiceRegion;
            // A logged-out user still receives System and External announcements, and any
            // announcement whose region equals the session's; only all three conditions together
            // filter here. Example: logged out, type Product, different region, so the
            // announcement is filtered.
            if (!session.IsLogin && annMessageType != AnnMessageType.System && annMessageType != AnnMessageType.External
                && sessionServiceRegion != msg.ServiceRegion)
            {
                filterMsg = "not login and annMessageType not system.";
                return true;
            }

            if (annMessageType == AnnMessageType.Internal)
            {
                filterMsg = "reciver is customer and annMessageType is internal.";
                return true;
            }

            if (annMessageType == AnnMessageType.RobotGreeting)
            {
                filterMsg = "does not handle the RobotGreeting type.";
                return true;
            }

            if (annMessageType == AnnMessageType.Ad)
            {
                filterMsg = "does not handle the Ad type.";
                return true;
            }

            // A region mismatch is tolerated when the announcement is addressed to this user id;
            // it is filtered only when both region and user differ.
            if (sessionServiceRegion != msg.ServiceRegion
                && session.UserId != msg.ToUserId)
            {
                filterMsg = "not some serviceregion.";
                return true;
            }

            DateTime now = _esCloudDateTimeSrv.Now;
            if (msg.LoseEffectTime.HasValue)
            {
                // The nullable value is turned into text and parsed back, so it goes through the
                // current culture's date format both ways. The announcement is dropped only when
                // the server clock is strictly later; one without an expiry never expires here.
                DateTime loseEffectTime = System.DateTime.Parse(msg.LoseEffectTime.ToString());
                if (now > loseEffectTime)
                {
                    var timeBuilder = new StringBuilder("currentTime is:");
                    timeBuilder.Append(now.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                    timeBuilder.Append(" announcement loseEffectTime is:");
                    timeBuilder.Append(loseEffectTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                    filterMsg = timeBuilder.ToString();
                    return true;
                }
            }

            // Read before the type check, so the session's customer product info must be available
            // for every announcement that reaches this point.
            string productCode = session.CustomerBasicInfo.ProductInfo.ProductCode;

            if (annMessageType == AnnMessageType.Product || annMessageType == AnnMessageType.Client)
            {
                string tempProductCode = msg.ProductCode;
                // Applies only to Product and Client types. ALL matches any product regardless of
                // letter case, so "all" passes too; otherwise the codes must match exactly, case
                // included. Example: session code A1 and announcement code a1 is filtered.
                if (("ALL".Equals(msg.ProductCode, StringComparison.InvariantCultureIgnoreCase) == false)
                    && productCode != tempProductCode)
                {
                    var msgBuilder = new StringBuilder("current product code:");
                    msgBuilder.Append(productCode);
                    msgBuilder.Append(" announcement product code:");
                    msgBuilder.Append(tempProductCode);
                    filterMsg = msgBuilder.ToString();
                    return true;
                }
            }

            filterMsg = null;
            return false;
        }

        /// <summary>
        /// 创建消息中心控制器，系统只有一个通知服务，故只能共用一个实例
        /// </summary>
        /// <returns></returns>
        public static ShellMessageManager GetInstance(System.Windows.Window parentWindow, string sessionKey = "lantavo_session")
        {
            // Creates the instance on the first call only; later calls return the existing one and
            // ignore the window and session key passed, until DisposeControl clears it.
            if (_shellMessageManager == null)
                _shellMessageManager = new ShellMessageManager(parentWindow, sessionKey);
            return _shellMessageManager;
        }

        /// <summary>
        /// Drops only the remote connection and keeps the instance and its message service; it does
        /// nothing when no instance exists.
        /// </summary>
        public static void DisconnectRemote()
        {
            if (_shellMessageManager != null)
            {
                if (_shellMessageManager._messageCenterService != null)
                    _shellMessageManager._messageCenterService.RemoteDisConnect();
            }
        }

        public static void DisposeControl()
        {
            if (_shellMessageManager != null)
            {
                ShellMessageManager manager = _shellMessageManager;
                // The static reference is cleared first, so a GetInstance call made during or
                // after teardown builds a fresh manager instead of returning this one.
                _shellMessageManager = null;

                if (manager._messageCenterService != null)
                {
                    IMessageCenterService service = manager._messageCenterService;
                    //防止其它线程访问时Dispose
                    manager._messageCenterService = null;
                    // The remote connection is closed before the main one; the announcement and
                    // plan managers are disposed even when the service was already null.
                    service.RemoteDisConnect();

                    service.DisConnect();
                }

                AnnouncementManager.DisposeControl();
                DmplanManager.DisposeControl();

            }
        }

        /// <summary>
        /// Raises MessageCountChanged, then opens the chat client: outside the CN area with the
        /// sender stored by the last toast, inside it with no target and the exclusive-text source.
        /// </summary>
        private void NotificationService_MessageClicked(object sender, EventArgs e)
        {
            if (MessageCountChanged != null)
                MessageCountChanged(this, new EventArgs());

            var chatNotificationService = notificationService as ChatNotificationService;
            if (!UserSession.Current.IsCNArea)
            {
                StartChatWindow(chatNotificationService.ToUserId);
            }
            else
            {
                // Two string arguments bind to the two-parameter overload rather than the audio
                // one, because C# prefers a candidate that needs no default values filled in.
                StartChatWindow("", "EXCLUSIVE_TEXT");
            }
        }

        /// <summary>
        /// Outside the CN area receipts are forwarded to the chat window. Inside it, an
        /// uploaded-document receipt opens the chat client with the file's name, MD5 and length; no
        /// other receipt type starts anything.
        /// </summary>
        private void MessageCenterService_ReceiptMessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            var msg = e.Message;
            if (!UserSession.Current.IsCNArea)
            {
                SendToChatWindow(e);
            }
            else
            {
                CurrentDispatcher.Invoke(new Action(() =>
                {
                    if (e.ESMessageType == ESMessageType.Document)
                    {
                        DocMessage docMessage = e.Message as DocMessage;
                        if (docMessage.DocMessageType == DocMessageType.Upload)
                        {
                            // DataSource is converted with ToString and parsed as
                            // CloudFileMetadata JSON; its Name, Md5 and Length become command-line
                            // switches.
                            var cloudFileMetadata = JsonHelper.DeserializeJsonToObject<CloudFileMetadata>(docMessage.DataSource.ToString(), false);

                            //通知对方拿下文件
                            StartChatWindowWithFile(e.Message.FromUserId, cloudFileMetadata.Name, cloudFileMetadata.Md5, cloudFileMetadata.Length);
                        }
                    }
                    if (e.ESMessageType == ESMessageType.Remote)
                    {
                        RemoteMessage remoteMessage = e.Message as RemoteMessage;
                        var remoteCommand = remoteMessage.RemoteCommand;
                    }
                }));
            }
        }

        /// <summary>
        /// Outside the CN area chat messages go to the chat window. Inside it, MessageCountChanged
        /// is raised on the calling thread first, then a toast is shown on the UI thread; image
        /// messages show the localized Image resource instead of their content.
        /// </summary>
        private void MessageCenterService_MessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            var msg = e.Message;
            if (!UserSession.Current.IsCNArea)
            {
                SendToChatWindow(e);
            }
            else
            {
                if (MessageCountChanged != null)
                    MessageCountChanged(this, new EventArgs());

                CurrentDispatcher.Invoke(new Action(() =>
                {
                    // ToUserId is set right before Show so that a later click opens a chat with
                    // this sender.
                    if (e.ESMessageType == ESMessageType.Image)
                    {
                        (notificationService as ChatNotificationService).ToUserId = e.Message.FromUserId;
                        notificationService.Show(e.Message.FromUserName, Application.Current.TryFindResource("Image") as string, "");
                    }
                    else
                    {
                        (notificationService as ChatNotificationService).ToUserId = e.Message.FromUserId;
                        notificationService.Show(e.Message.FromUserName, e.Message.Content, "");
                    }
                }));
            }
        }

        /// <summary>
        /// Each confirmation path creates a new timer when its prompt opens; the field holds the
        /// latest one so the handler can switch it off after Show returns.
        /// </summary>
        System.Timers.Timer timer;

        System.Timers.Timer audioTimer;

        /// <summary>
        /// 远程请求会话计时器
        /// </summary>
        /// <returns></returns>
        private void StartTimer()
        {
            // The remote request prompt gets 60 * 1000 ms, one minute, before timer_Elapsed closes
            // it by title.
            timer = new System.Timers.Timer();
            timer.Interval = 60 * 1000;
            timer.Elapsed += timer_Elapsed;
            timer.Enabled = true;
        }

        /// <summary>
        /// AUDIO计时器
        /// </summary>
        private void StartAudioTimer()
        {
            audioTimer = new System.Timers.Timer();
            audioTimer.Interval = 60 * 1000;
            audioTimer.Elapsed += audioTimer_Elapsed;
            audioTimer.Enabled = true;
        }

        /// <summary>
        /// One-second polling timer for the staff chat prompt; each tick disables it, checks the
        /// deadline and turns it back on only while the deadline is still ahead.
        /// </summary>
        System.Timers.Timer chatStartFromStaffTimer;

        /// <summary>
        /// Deadline text from the latest staff request; an empty or null value makes the next tick
        /// stop the timer without closing anything.
        /// </summary>
        private string _ChatStartFromStaffTimeStamp = "";

        /// <summary>
        /// 员工发起会话请求计时器
        /// </summary>
        private void StartChatFromStaffTimer()
        {
            chatStartFromStaffTimer = new System.Timers.Timer();
            chatStartFromStaffTimer.Interval = 1000;
            chatStartFromStaffTimer.Elapsed += chatStartFromStaffTimer_Elapsed;
            chatStartFromStaffTimer.Enabled = true;
        }

        /// <summary>
        /// Disabling the timer first keeps ticks from overlapping while the check runs; it is
        /// switched back on at the end only when the prompt stays open.
        /// </summary>
        private void chatStartFromStaffTimer_Elapsed(object sender, EventArgs e)
        {
            (sender as System.Timers.Timer).Enabled = false;
            if (string.IsNullOrEmpty(_ChatStartFromStaffTimeStamp))
                return;
            DateTimeFormatInfo dateTimeFormatInfo = new CultureInfo("en-US").DateTimeFormat;
            // The server time is formatted as yyyy/MM/dd HH:mm:ss with en-US formatting and
            // compared as text with the stored deadline, so closing on time depends on the
            // deadline using the same layout. When now is equal or later, the prompt is closed and
            // the timer stays off.
            if (EsCloudDateTimeService.Instence().Now.ToString("yyyy/MM/dd HH:mm:ss", dateTimeFormatInfo).CompareTo(_ChatStartFromStaffTimeStamp) >= 0)
            {
                KillChatStartFromStaffMessageBox();
                return;
            }
            (sender as System.Timers.Timer).Enabled = true;
            return;
        }

        /// <summary>
        /// Closes the audio prompt by title when its minute is up and stops the timer so it fires
        /// once; timer_Elapsed does the same for the remote request prompt.
        /// </summary>
        private void audioTimer_Elapsed(object sender, EventArgs e)
        {
            KillAudioMessageBox();
            (sender as System.Timers.Timer).Enabled = false;
        }

        private void timer_Elapsed(object sender, EventArgs e)
        {
            KillMessageBox();
            (sender as System.Timers.Timer).Enabled = false;
        }

        /// <summary>
        /// 系统应答窗口关闭
        /// </summary>
        private void KillMessageBox()
        {
            // The window is found by its localized title, which must match the title the prompt
            // was shown with, so both must come from the same resource key.
            String windowTitle = GetMultiLanguage("RemoteRequest");
            IntPtr result = FindWindow(null, windowTitle);
            if (result != IntPtr.Zero)
            {
                // PostMessage queues WM_CLOSE and returns without waiting, so the timer thread is
                // not held while the dialog closes.
                PostMessage(result, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Audio应答窗口的关闭
        /// </summary>
        private void KillAudioMessageBox()
        {
            String windowTitle = GetMultiLanguage("RequestAudioTitle");
            IntPtr result = FindWindow(null, windowTitle);
            if (result != IntPtr.Zero)
            {
                PostMessage(result, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private void KillChatStartFromStaffMessageBox()
        {
            String windowTitle = GetMultiLanguage("StaffChatRequest");
            IntPtr result = FindWindow(null, windowTitle);
            if (result != IntPtr.Zero)
            {
                PostMessage(result, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }

        }

        /// <summary>
        /// 关闭窗口消息
        /// </summary>
        public const int WM_CLOSE = 0x0010;

        /// <summary>
        /// With a null class name FindWindow matches top-level windows by title alone.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// 收到请求的音频消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _messageCenterService_AudioConfirmRequest(object sender, ConfirmRequestEventArgs e)
        {
            //需要Invoke到主窗口处理，否则absolute position窗口只能在主窗口的边框内移动
            CurrentDispatcher.Invoke(new Action(() =>
            {
                // The dispatcher and parent window are attached to the event args inside the
                // UI-thread call, before any user control is created.
                e.Dispatcher = CurrentDispatcher;
                e.ParentWindow = ParentWindow;

                // When IsShow is false nothing is shown and Confirmed keeps its prior value.
                if (e.IsShow)
                {
                    UIElement ctrl = null;
                    var creater = e.UserControlCreater;
                    if (creater != null)
                        ctrl = creater();

                    // The one-minute audio timer starts before Show and is disabled after Show
                    // returns, whatever the answer.
                    StartAudioTimer();
                    if (ScpMessageBox.Show(e.Message, e.Title, ScpMessageButtonType.YesNoButton,
                        MessageBoxImage.Asterisk, ctrl, true) == MessageBoxResult.Yes)
                    {
                        e.Confirmed = true;

                        // An accepted audio request opens the chat client with the audio switch
                        // and the room and audio ids; the owner flag picks the exclusive-text
                        // source.
                        StartChatWindow(e.ToUserId, e.IsOwner ? "EXCLUSIVE_TEXT" : "",
                            e.IsAudio, e.RoomId, e.AudioId
                             );

                    }
                    else
                        e.Confirmed = false;
                    audioTimer.Enabled = false;
                }
            }));
        }

        private void MessageCenterService_ConfirmRequest(object sender, ConfirmRequestEventArgs e)
        {
            //需要Invoke到主窗口处理，否则absolute position窗口只能在主窗口的边框内移动
            CurrentDispatcher.Invoke(new Action(() =>
            {
                e.Dispatcher = CurrentDispatcher;
                e.ParentWindow = ParentWindow;


                // An unattended request skips the prompt: it is confirmed only if CheckCode
                // accepts its remote code, and the IsShow path below is not reached.
                if (e.IsNobody)
                {
                    if (CheckCode(e.RemoteCode))
                    {
                        e.Confirmed = true;

                    }
                    else
                        e.Confirmed = false;

                    return;
                }


                if (e.IsShow)
                {
                    UIElement ctrl = null;
                    var creater = e.UserControlCreater;
                    if (creater != null)
                        ctrl = creater();

                    // Starts the one-minute timer that closes the RemoteRequest prompt if nobody
                    // answers; timer.Enabled is cleared after Show returns.
                    StartTimer();
                    if (ScpMessageBox.Show(e.Message, e.Title, ScpMessageButtonType.YesNoButton,
                        MessageBoxImage.Asterisk, ctrl, true) == MessageBoxResult.Yes)
                    {
                        e.Confirmed = true;
                    }
                    else
                    {
                        e.Confirmed = false; ;
                    }

                    timer.Enabled = false;
                }
            }));

        }

        /// <summary>
        /// por验证链接码
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private bool CheckCode(string code)
        {
            // Configuration is read fresh on every call. A code is accepted only when the
            // configuration exists, the code is not null, unattended mode is on and the code
            // equals the configured remote code exactly.
            _shellConfigService = new ShellConfigService();
            _config = _shellConfigService.Read();

            if (_config == null)
                return false;

            if (code == null)
                return false;

            if (_config.IsNoBody == false)
                return false;

            if (code == _config.RemoteCode)
                return true;

            return false;
        }

        /// <summary>
        /// 获取未读消息数量，用于提示用户有人找
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int GetUnreadMessageCount(string userId, string token)
        {
            // Waits up to 3000 ms for the task; reading Result afterwards blocks until the task
            // has finished. A response with Data and inner Data is converted to int; otherwise the
            // response content and exception are logged and 0 is returned.
            var getUnreadMessageCountTask = MessageRecordSrv.GetUnreadMessageCount(userId, token);
            getUnreadMessageCountTask.Wait(3000);
            if (null != getUnreadMessageCountTask.Result && null != getUnreadMessageCountTask.Result.Data)
            {
                return Convert.ToInt32(getUnreadMessageCountTask.Result.Data.Data);
            }
            LogHelper.ExceptionLog("Chat", "Error getting customer information", getUnreadMessageCountTask.Result.Content);
            LogHelper.ExceptionLog("Chat", "Error getting customer information", getUnreadMessageCountTask.Result.ErrorException);
            return 0;
        }

        /// <summary>
        /// Quotes a value for a Windows command line so the child receives it as one argument.
        /// Backslashes are counted and written only when the next character is known, because their
        /// meaning depends on whether a quote follows. Null becomes the empty argument "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
                value = string.Empty;

            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, each pending backslash is doubled and one more escapes the
                // quote: a"b becomes "a\"b", and x\"y gets 1*2+1 = 3 backslashes, giving x\\\"y.
                // Elsewhere backslashes are copied as they are.
                if (c == '"')
                    builder.Append('\\', backslashes * 2 + 1);
                else
                    builder.Append('\\', backslashes);
                backslashes = 0;
                builder.Append(c);
            }
            // Trailing backslashes are doubled so the closing quote is not escaped: C:\dir\
            // becomes "C:\dir\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// Starts the chat client from the shared folder with -sessionKey scp_session, whatever key
        /// this manager was created with, and -chat with the quoted user id when one is given. A
        /// failed launch shows the warning text from the process service.
        /// </summary>
        public void StartChatWindow(string toUserId)
        {
            string sharedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"shared");
            StringBuilder paramsBuilder = new StringBuilder("-sessionKey ");
            paramsBuilder.Append("scp_session");

            string clientIMPath = Path.Combine(sharedPath, CLIENT_IM_EXE_NAME);

            if (!string.IsNullOrEmpty(toUserId))
            {
                paramsBuilder.Append(" -chat ");
                paramsBuilder.Append(QuoteArgument(toUserId));
            }

            string warningMsg;
            if (!SubprocessSrv.OpenWithParams(clientIMPath, paramsBuilder.ToString(), sharedPath, out warningMsg))
            {
                ScpMessageBox.Show(warningMsg, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Same as the one-argument overload, plus the -isOwner switch when source is exactly
        /// EXCLUSIVE_TEXT; any other source adds nothing.
        /// </summary>
        public void StartChatWindow(string toUserId, string source)
        {
            string sharedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"shared");
            StringBuilder paramsBuilder = new StringBuilder("-sessionKey ");
            paramsBuilder.Append("scp_session");

            string clientIMPath = Path.Combine(sharedPath, CLIENT_IM_EXE_NAME);

            if (!string.IsNullOrEmpty(toUserId))
            {
                paramsBuilder.Append(" -chat ");
                paramsBuilder.Append(QuoteArgument(toUserId));
            }

            if (source == "EXCLUSIVE_TEXT")
            {
                paramsBuilder.Append(" -isOwner ");
            }

            string warningMsg;
            if (!SubprocessSrv.OpenWithParams(clientIMPath, paramsBuilder.ToString(), sharedPath, out warningMsg))
            {
                ScpMessageBox.Show(warningMsg, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Used for accepted staff chat requests. It adds -isContactClient, then -applyId and
        /// -productCode quoted, each only when set. Example: user u1, EXCLUSIVE_TEXT, apply 7, no
        /// product, contact true gives -sessionKey scp_session -chat "u1" -isOwner
        /// -isContactClient  -applyId "7".
        /// </summary>
        public void StartChatWindow(string toUserId, string source, string productCode, string applyId, bool isContactClient)
        {
            string sharedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"shared");
            StringBuilder paramsBuilder = new StringBuilder("-sessionKey ");
            paramsBuilder.Append("scp_session");

            string clientIMPath = Path.Combine(sharedPath, CLIENT_IM_EXE_NAME);

            if (!string.IsNullOrEmpty(toUserId))
            {
                paramsBuilder.Append(" -chat ");
                paramsBuilder.Append(QuoteArgument(toUserId));
            }

            if (source == "EXCLUSIVE_TEXT")
            {
                paramsBuilder.Append(" -isOwner ");
            }

            if (isContactClient)
            {
                paramsBuilder.Append(" -isContactClient ");
            }

            if (!string.IsNullOrEmpty(applyId))
            {
                paramsBuilder.Append(" -applyId ");
                paramsBuilder.Append(QuoteArgument(applyId));
            }


            if (!string.IsNullOrEmpty(productCode))
            {
                paramsBuilder.Append(" -productCode ");
                paramsBuilder.Append(QuoteArgument(productCode));
            }

            string warningMsg;
            if (!SubprocessSrv.OpenWithParams(clientIMPath, paramsBuilder.ToString(), sharedPath, out warningMsg))
            {
                ScpMessageBox.Show(warningMsg, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Audio variant: -isAudio is a bare switch, and -roomId and -audioId are added quoted only
        /// when non-empty.
        /// </summary>
        public void StartChatWindow(string toUserId, string source, bool isAudio = false,
            string roomId = "",
            string audioId = ""
            )
        {
            string sharedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"shared");
            StringBuilder paramsBuilder = new StringBuilder("-sessionKey ");
            paramsBuilder.Append("scp_session");

            string clientIMPath = Path.Combine(sharedPath, CLIENT_IM_EXE_NAME);

            if (!string.IsNullOrEmpty(toUserId))
            {
                paramsBuilder.Append(" -chat ");
                paramsBuilder.Append(QuoteArgument(toUserId));
            }

            if (source == "EXCLUSIVE_TEXT")
            {
                paramsBuilder.Append(" -isOwner ");
            }

            if (isAudio)
                paramsBuilder.Append(" -isAudio ");

            if (!string.IsNullOrEmpty(roomId))
            {
                paramsBuilder.Append(" -roomId ");
                paramsBuilder.Append(QuoteArgument(roomId));
            }
            if (!string.IsNullOrEmpty(audioId))
            {
                paramsBuilder.Append(" -audioId ");
                paramsBuilder.Append(QuoteArgument(audioId));
            }

            string warningMsg;
            if (!SubprocessSrv.OpenWithParams(clientIMPath, paramsBuilder.ToString(), sharedPath, out warningMsg))
            {
                ScpMessageBox.Show(warningMsg, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// This launch puts -isShowRobot first, with True or False as produced by bool.ToString,
        /// and forwards closedHanlder to OpenWithParams.
        /// </summary>
        public void StartChatWindow(bool isShowRobot, EventHandler closedHanlder = null)
        {
            string sharedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"shared");
            StringBuilder paramsBuilder = new StringBuilder("-isShowRobot ");
            string clientIMPath = Path.Combine(sharedPath, CLIENT_IM_EXE_NAME);

            paramsBuilder.Append(isShowRobot.ToString());
            paramsBuilder.Append(" -sessionKey ");
            paramsBuilder.Append("scp_session");

            string warningMsg;
            if (!SubprocessSrv.OpenWithParams(clientIMPath, paramsBuilder.ToString(), sharedPath, out warningMsg, closedHanlder))
            {
                ScpMessageBox.Show(warningMsg, MessageBoxImage.Error);
            }

        }

        public void StartChatWindowWithDescription(bool isShowRobot, String questionDescription, EventHandler closedHanlder = null)
        {
            string sharedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"shared");
            StringBuilder paramsBuilder = new StringBuilder("-isShowRobot ");
            string clientIMPath = Path.Combine(sharedPath, CLIENT_IM_EXE_NAME);

            paramsBuilder.Append(isShowRobot.ToString());

            // The description goes between -isShowRobot and -sessionKey, and only when non-empty;
            // quoting keeps its spaces and quotes together as one argument.
            if (!string.IsNullOrEmpty(questionDescription))
            {
                paramsBuilder.Append(" -questionDescription ");
                paramsBuilder.Append(QuoteArgument(questionDescription));
            }

            paramsBuilder.Append(" -sessionKey ");
            paramsBuilder.Append("scp_session");

            string warningMsg;
            if (!SubprocessSrv.OpenWithParams(clientIMPath, paramsBuilder.ToString(), sharedPath, out warningMsg, closedHanlder))
            {
                ScpMessageBox.Show(warningMsg, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Every switch is always present here, so a null user id, file name or MD5 becomes an
        /// empty quoted argument; the length is written as a plain number without quotes.
        /// </summary>
        public void StartChatWindowWithFile(string toUserId, string fileName, string md5, long length)
        {

            string sharedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"shared");
            StringBuilder paramsBuilder = new StringBuilder("-chat ");
            paramsBuilder.Append(QuoteArgument(toUserId));
            paramsBuilder.Append(" -sessionKey ");
            paramsBuilder.Append("scp_session");
            paramsBuilder.Append(" -fileName ");
            paramsBuilder.Append(QuoteArgument(fileName));
            paramsBuilder.Append(" -md5 ");
            paramsBuilder.Append(QuoteArgument(md5));
            paramsBuilder.Append(" -length ");
            paramsBuilder.Append(length);

            string clientIMPath = Path.Combine(sharedPath, CLIENT_IM_EXE_NAME);

            string warningMsg;
            if (!SubprocessSrv.OpenWithParams(clientIMPath, paramsBuilder.ToString(), sharedPath, out warningMsg))
            {
                ScpMessageBox.Show(warningMsg, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// -imSource is added only when imSource is not null, and the string then starts with a
        /// space before -dmpPlanId. dmpPlanId and dmpPlanProductCode must not be null because
        /// ToString is called on them. dmpPlanwebUrlStr is used only in the failure log.
        /// </summary>
        public void StartChatWindowWithDmpPlan(String imSource, String dmpPlanId, String dmpPlanProductCode, String dmpPlanwebUrlStr, EventHandler closedHanlder = null)
        {
            string sharedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"shared");
            string clientIMPath = Path.Combine(sharedPath, CLIENT_IM_EXE_NAME);
            StringBuilder paramsBuilder = new StringBuilder();
            if (null != imSource)
            {
                paramsBuilder.Append("-imSource ");
                paramsBuilder.Append(QuoteArgument(imSource.ToString()));
            }
            paramsBuilder.Append(" -dmpPlanId ");
            paramsBuilder.Append(QuoteArgument(dmpPlanId.ToString()));
            paramsBuilder.Append(" -dmpPlanProductCode ");
            paramsBuilder.Append(QuoteArgument(dmpPlanProductCode.ToString()));
            paramsBuilder.Append(" -sessionKey ");
            paramsBuilder.Append("scp_session");

            string warningMsg;
            if (!SubprocessSrv.OpenWithParams(clientIMPath, paramsBuilder.ToString(), sharedPath, out warningMsg, closedHanlder))
            {
                // A failed launch from the DmpPlan source also writes an operation log entry with
                // the plan's web URL before the warning is shown.
                if ("DmpPlan".Equals(imSource))
                {
                    var session = UserSession.Current;
                    RecordLogWriteHelper.AddOperationLogV2(dmpPlanwebUrlStr, OperateType.DmpV2OpenImWindowFail.ToString(), "It is open ChatWindow fail.", LOG_NAME, session.UserId, true, true);
                }
                ScpMessageBox.Show(warningMsg, MessageBoxImage.Error);
            }
        }
    }
}
