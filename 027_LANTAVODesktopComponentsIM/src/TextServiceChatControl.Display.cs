/*
 * Shows chat messages in the conversation list and handles the clicks raised by the message
 * controls it creates, such as robot answers, knowledge links, guide questions, feedback buttons,
 * switching to human service and opening issues. DisplayMessage drops any message whose id is
 * already in _cacheAllMessage. It then moves to the UI dispatcher, builds the control through
 * MessageDisplayProvider, subscribes the handlers below and hands the control to
 * AddMessageToChatView, which may insert a time separator based on _latetMsgTime. The handlers
 * share state with the rest of the class, such as robotNoAnserList, forceStopFlag, _keyword,
 * _classificationNo and the TextServiceCommand/CanSendMessage gate. GetCustomer and
 * CheckCustomerContactExpired call REST services through AsyncRequestExecuter.ExecuteSynch.
 */
using agsXMPP;
using agsXMPP.protocol.client;
using Zentelix.EsClient.Appilication;
using Markdig;
using Microsoft.Win32;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.AutoCompleteTextBox;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Core.KnowledgeSearch;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.ExportExcel;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using LANTAVO.Desktop.WPF.Utility;
using SCP.Encryption;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Channels;
using System.Security.AccessControl;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// TextServiceChatControl.xaml 的交互逻辑
    /// </summary>
    public partial class TextServiceChatControl : UserControl
    {
        /// <summary>
        /// 客户信息
        /// </summary>
        private LANTAVO.Desktop.RestfulService.Account.Customer GetCustomer(string serviceCode)
        {
            // The lambda below captures this local, and it is read right after ExecuteSynch. It
            // stays null unless the response handler gets a non-null result, so callers get null
            // both on an empty reply and on any error.
            RestfulService.Account.Customer customerInfo = null;
            new AsyncRequestExecuter<LANTAVO.Desktop.RestfulService.Account.Customer>()
               .ConfigureRequest(CustomerSrv.GetCustomer(serviceCode, ChatConst.CurrentUser.AccessToken))
               .UseResponseHander(res =>
               {
                   // An empty result is not an error response, so it is logged here with the
                   // current stack trace and the return value stays null.
                   if (res == null)
                   {
                       LogHelper.ExceptionLog("Chat", serviceCode + " get team customer info result is empty.", new StackTrace().ToString());
                       return;
                   }
                   customerInfo = res;
               }).Error((response) =>
               {
                   // The log detail starts with the exception text, when there is one, followed by
                   // the raw response body. This keeps the transport failure and the server's
                   // reply together in one entry.
                   Exception innerException = response.ErrorException;
                   StringBuilder content = new StringBuilder();
                   if (innerException != null)
                   {
                       content.AppendLine(innerException.ToString());
                   }
                   content.Append(response.Content);
                   string error;
                   // ResponseErrorHelper may extract a specific message from the response. When it
                   // cannot, a generic message with the service code is used, so the log entry
                   // never has an empty title.
                   if (!ResponseErrorHelper.TryAnalysisGeneralError<RestfulService.Account.Customer>(response, out error, serviceCode + " get team customer info"))
                   {
                       error = serviceCode + " get team customer info error.";
                   }
                   LogHelper.ExceptionLog("Chat", error, content.ToString());
               }).SetRequestTimeOut(5000).ExecuteSynch(true);
            return customerInfo;
        }

        #region UI

        /// <summary>
        /// 尝试获取时间显示控件
        /// </summary>
        /// <param name="msgTime"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        private bool TryGetTimeDisControl(DateTime msgTime, out UserControl control)
        {
            // DateUtils decides whether msgTime is far enough from the last shown separator time.
            // When it is, the returned time becomes the new reference, so later messages are
            // compared against it and not against msgTime itself.
            DateTime timeToDisplay;
            if (!DateUtils.CheckIsDisplayTime(_latetMsgTime, msgTime, out timeToDisplay))
            {
                control = null;
                return false;
            }
            _latetMsgTime = timeToDisplay;
            control = new TimeDisControl(DateUtils.GetTime(timeToDisplay));
            return true;
        }

        /// <summary>
        /// 尝试获取时间显示控件(增加对单独时间的判断)
        /// </summary>
        /// <param name="msgTime"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        private bool TryGetTimeDisControl(DateTime msgTime, DateTime lastTime, out UserControl control, bool isDesc = false)
        {
            // Unlike the other overload, the comparison base is the caller's lastTime and isDesc
            // is passed through. The shared _latetMsgTime field is still overwritten, so a later
            // call to the two-argument overload compares against the time set here.
            DateTime timeToDisplay;
            if (!DateUtils.CheckIsDisplayTime(lastTime, msgTime, out timeToDisplay, isDesc))
            {
                control = null;
                return false;
            }
            _latetMsgTime = timeToDisplay;
            control = new TimeDisControl(DateUtils.GetTime(timeToDisplay));
            return true;
        }

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="model"></param>
        private void DisplayMessage(DisplayMessageModel model)
        {
            MessageBase messageBase = model.SendData;
            string message_id = messageBase.MessageId;
            // The message id is the key of the display cache. When TryAdd reports the id already
            // present, the message is treated as a repeat: it is logged with the serialized model
            // and dropped before any UI work, so a message received twice is shown once.
            if (!_cacheAllMessage.TryAdd(message_id, messageBase))
            {
                StringBuilder builder = new StringBuilder("filter displayed message:");
                builder.AppendLine(message_id);
                builder.Append(JsonHelper.SerializeObject(model, dateTimeFormat: "yyyy-MM-dd HH:mm:ss"));
                LogHelper.OperationLog("FilteredMessage", builder.ToString());
                return;
            }

            // Everything below runs later on the UI thread through BeginInvoke, so DisplayMessage
            // returns before the control exists. Exceptions inside are caught and logged rather
            // than reaching the caller.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Only a non-staff user's own sent messages start the timer. Messages received
                    // from the other side and all messages shown to staff leave it alone.
                    if (!ChatConst.CurrentUserIsStaff && model.DisplayType == DisplayType.Sended)
                    {
                        //开始“连接后3分钟 未发送消息 关闭会话” 的定时器
                        StartCloseChatTimer();
                    }

                    // The provider picks the control type from the model. The casts that follow
                    // are independent of each other, so one control can receive the display,
                    // star-rating and robot handlers all at once.
                    UserControl control = MessageDisplayProvider.GetControl(model, true, this.TextChatRecord, isShowAiSearch);
                    ISupportDisplay supportDisplayControl = control as ISupportDisplay;
                    if (supportDisplayControl != null)
                    {
                        supportDisplayControl.Withdrawed += MessageControl_Withdrawed; //消息撤回事件
                        supportDisplayControl.MessageSended += ImageMessageSended;
                        supportDisplayControl.AiSearch += MessageControl_AiSearch;
                    }
                    ISupportStarRecord supportStarControl = control as ISupportStarRecord;
                    if (supportStarControl != null)
                    {
                        supportStarControl.StarCheckEvent += MessageStarRecord;  //消息五星好评事件
                        supportStarControl.StarUnCheckEvent += MessageUnStarRecord;  //消息取消五星好评事件
                    }

                    // Robot text controls get the full set of click handlers defined below. They
                    // are also kept in _robotControls, so the class keeps a reference to each
                    // robot answer it has shown.
                    RobotTextMessageControl supportRO_TCore = control as RobotTextMessageControl;
                    if (supportRO_TCore != null)
                    {
                        supportRO_TCore.ReferenceLinkClick += RobotTextMessageControl_ReferenceLinkClick;
                        supportRO_TCore.KnowledgeBaseLinkClick += RobotTextMessageControl_KnowledgeBaseLinkClick;
                        supportRO_TCore.InstructionLinkClick += RobotTextMessageControl_InstructionLinkClick;
                        supportRO_TCore.KcMoreControlKcLinkClick += RobotTextMessageControl_KcMoreControlKcLinkClick;
                        supportRO_TCore.RobotOpenCreateIssueClick += RobotTextMessageControl_RobotOpenCreateIssueClick;
                        supportRO_TCore.RobotOpenChatServiceClick += RobotTextMessageControl_RobotOpenChatServiceClick;
                        supportRO_TCore.RobotLinkOpenChatServiceClick += RobotTextMessageControl_RobotLinkOpenChatServiceClick;
                        supportRO_TCore.RobotNoHelpClick += RobotTextMessageControl_RobotNoHelpClick;
                        supportRO_TCore.RobotHasHelpClick += RobotTextMessageControl_RobotHasHelpClick;
                        supportRO_TCore.RobotSubQuestionQuideTextClick += RobotTextMessageControl_RobotSubQuestionQuideTextClick;
                        supportRO_TCore.RobotRecommendTextClick += RobotTextMessageControl_RobotRecommendTextClick;
                        supportRO_TCore.SubmitIssueClick += RobotTextMessageControl_SubmitIssueClick;

                        _robotControls.Add(supportRO_TCore);
                    }
                    // The control is added only after its handlers are attached, so every event it
                    // raises once visible reaches this class.
                    AddMessageToChatView(control, model);

                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog("Chat", "display message error：", ex);
                }
            }));
        }

        /// <summary>
        /// Opens the issue window first, then marks the robot message with isClickIssue = "Y" and
        /// saves the robot log. The log type is chosen in a fixed order: indepthAI wins over
        /// chatfile, chatfile over kc, and a message with none of these flags gets "".
        /// </summary>
        private void RobotTextMessageControl_SubmitIssueClick(object sender, EventArgs e)
        {
            openCreateIssue();
            RobotTextMessageControl roBotTextControl = sender as RobotTextMessageControl;
            roBotTextControl.MessageEntity.isClickIssue = "Y";
            RobotChatRecordUtil.SaveRobotLogMessage(roBotTextControl.MessageEntity, "ask", null, roBotTextControl.MessageEntity.topStartDate, roBotTextControl.MessageEntity.topEndDate, roBotTextControl.MessageEntity.IsIndepthAiRobot ? "indepthAI" : (roBotTextControl.MessageEntity.IsChatFileRobot ? "chatfile" : (roBotTextControl.MessageEntity.IsKnowledgeCenterRobot ? "kc" : "")), this.ParentWindow);
        }

        /// <summary>
        /// AI search from a message is available to staff only. For customers the event is ignored.
        /// </summary>
        private void MessageControl_AiSearch(object sender, AiSearchEventArgs e)
        {
            if (ChatConst.CurrentUserIsStaff == false)
            {
                return;
            }

            ShowAiSearchWindow(e.MessageData, e.SearchText);
        }

        /// <summary>
        /// The dialog is modal. Because MessageControl_AiSearch only calls this for staff, that
        /// path always passes "SIM". The recommended text is sent as a chat message only when the
        /// dialog returns true and the text is non-empty. Cancelling, or confirming with no
        /// recommendation, sends nothing.
        /// </summary>
        private void ShowAiSearchWindow(MessageBase sendData, string searchText)
        {
            AiSearchWindow aiSearchWindow = new AiSearchWindow(sendData, searchText, this.TextChatRecord.ProductCode, ChatConst.CurrentUserIsStaff ? "SIM" : "SCP",aIsearchOrderList, checkInvalidKnowledgeNo);
            bool? result = aiSearchWindow.ShowDialog();
            if (result.HasValue && result.Value == true)
            {
                if (!string.IsNullOrEmpty(aiSearchWindow.recommendContentTouser))
                {
                    SendMessage(aiSearchWindow.recommendContentTouser);
                }
            }
        }

        /// <summary>
        /// 机器人文本推荐点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RobotTextMessageControl_RobotRecommendTextClick(object sender, EventArgs e)
        {
            // Opens the recommended knowledge item. Only in the CN or TW area, with the new robot
            // service, is the click also recorded through SaveRobotKb, using the guide info's
            // clickTypeName.
            RobotRecommendControlText RobotRecommendControl = sender as RobotRecommendControlText;
            if (RobotRecommendControl != null)
            {
                openKnowledge(RobotRecommendControl.kbId, RobotRecommendControl.kbDesc);
                UserSession customerSession = ChatConst.CurrentUser;
                if (customerSession.IsCNArea || customerSession.IsTWArea)
                {
                    if (ChatConst.isNewRobotService)
                    {
                        SaveRobotKb(RobotRecommendControl.kbId, RobotRecommendControl._robotQuestionQuideInfo.clickTypeName, RobotRecommendControl.kbDesc);
                    }
                }
            }
        }

        /// <summary>
        /// First tries to show the knowledge item through KnowledgeSearchCore. Only when Run
        /// returns false does it fall back to starting SEARCH_EXE from the application base
        /// directory with a command line built from the current session. The region sent to Run is
        /// "CN" only for a CN service region; every other region is sent as "TW".
        /// </summary>
        private void openKnowledge(string kbId, string description)
        {
            UserInfoParameter userParameter = new UserInfoParameter();
            // The instance created above is replaced by SetUserInfoParameter's out value, which
            // carries the footprint user info passed to Run.
            SetUserInfoParameter(out userParameter);
            UserSession userSession = ChatConst.CurrentUser;
            KnowledgeSearchCore core = new KnowledgeSearchCore();
            if (!core.Run(
                        KnowledgeSourceType.SCP, //知识来源 0：共享知识库 1:公司内部知识库
                        ModuleType.kb, //模块 0：普通搜索 1：QC 2:售前 3:AI搜索
                        userSession.AccessToken, //Access Token
                        OpenType.kbview, //类型 0: 客户手动搜索 1：AI搜索 2:机器人问题引导
                        "", //知识转移Id（仅当type=0时有效）
                        kbId, //KI 三十二位码（仅当type=1,2时有效）
                        "", //搜索关键字（仅当type=1时有效）
                        description,//问题描述（仅当type=1时有效）
                        userParameter, //足迹记录人信息   
                        userSession.ServiceRegion == "CN" ? "CN" : "TW", //设备所在区域，该字段由SIM提供，取值范围[CN, TW,EU,SEA,CA]
                        "scp_session" //SCP所提供的中间key,用于获取当前用户scp信息
                        ))
            {
                // Each optional switch is appended only when its value is not blank. For example,
                // user U1, token T, product P and KI K give "-showdetail Y -u U1 -at T -product P
                // -ki K". The -ki switch is always appended, even if kbId is empty.
                StringBuilder commandLine = new StringBuilder("-showdetail Y");
                string userNo = userSession.UserId;
                if (!string.IsNullOrWhiteSpace(userNo))
                {
                    commandLine.Append(" -u ");
                    commandLine.Append(userNo);
                }
                // The nickname goes through Base64Helper with UTF-8 before the blank check, and
                // the -username switch is added only when that result is not blank.
                string username = Base64Helper.EncodeBase64(Encoding.UTF8, userSession.UserNickName);
                if (!string.IsNullOrWhiteSpace(username))
                {
                    commandLine.Append(" -username ");
                    commandLine.Append(Base64Helper.EncodeBase64(Encoding.UTF8, username));
                }
                string accessToken = userSession.AccessToken;
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    commandLine.Append(" -at ");
                    commandLine.Append(accessToken);
                }
                // The symptom is the control's _descriptionInput, Base64-encoded with UTF-8 and
                // passed as -st.
                string symptom = Base64Helper.EncodeBase64(Encoding.UTF8, _descriptionInput);
                if (!string.IsNullOrWhiteSpace(symptom))
                {
                    commandLine.Append(" -st ");
                    commandLine.Append(symptom);
                }
                string productCode = userSession.CustomerBasicInfo.ProductInfo.ProductCode;
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    commandLine.Append(" -product ");
                    commandLine.Append(productCode);
                }
                //KI编号
                commandLine.Append(" -ki ");
                commandLine.Append(kbId);
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string error;
                // A false return from OpenWithParams carries an error text, which is shown to the
                // user in a message box; the fallback has no further retry.
                if (!SubProcessSrv.OpenWithParams(System.IO.Path.Combine(baseDirectory, SEARCH_EXE), commandLine.ToString(), out error))
                {
                    ScpMessageBox.Show(error, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// 机器人问题引导文本点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RobotTextMessageControl_RobotSubQuestionQuideTextClick(object sender, EventArgs e)
        {
            // When messages cannot be sent, the user gets one system message picked in a fixed
            // order: Apply or Waiting status first, then staff, then the new robot service,
            // otherwise the generic text. Nothing is sent in that case. Otherwise the guide
            // question is sent together with the top parent's start and end dates.
            RobotSubQuestionQuideControlText RobotSubQuestionQuideControl = sender as RobotSubQuestionQuideControlText;
            if (CanSendMessage == false)
            {
                if (TextServiceCommand == TextServiceStatus.Apply || TextServiceCommand == TextServiceStatus.Waiting)
                {
                    DisplaySystemMessage(this.TryFindResource("WaitingOrApply") as string);
                }
                else if (ChatConst.CurrentUserIsStaff)
                {
                    DisplaySystemMessage(this.TryFindResource("NotConnection2") as string);
                }
                else if (ChatConst.isNewRobotService)
                {
                    DisplaySystemMessage(this.TryFindResource("NotConnection02") as string);
                }
                else
                {
                    DisplaySystemMessage(this.TryFindResource("NotConnection") as string);
                }
                return;
            }

            if (RobotSubQuestionQuideControl != null)
            {
                SendQuestionQuideMessage(RobotSubQuestionQuideControl._robotQuestionQuideInfo, RobotSubQuestionQuideControl.topParentStartDate, RobotSubQuestionQuideControl.topParentEndDate);
            }
        }

        /// <summary>
        /// Stores "Y" as the helpful answer on the message model and saves the robot log with the
        /// same type order as the issue click: indepthAI, chatfile, kc, or "".
        /// </summary>
        private void RobotTextMessageControl_RobotHasHelpClick(object sender, EventArgs e)
        {
            RobotTextMessageControl roBotTextControl = sender as RobotTextMessageControl;
            roBotTextControl.MessageEntity.RobotHasHelp = "Y";
            RobotChatRecordUtil.SaveRobotLogMessage(roBotTextControl.MessageEntity, "ask", null, roBotTextControl.MessageEntity.topStartDate, roBotTextControl.MessageEntity.topEndDate, roBotTextControl.MessageEntity.IsIndepthAiRobot ? "indepthAI" : (roBotTextControl.MessageEntity.IsChatFileRobot ? "chatfile" : (roBotTextControl.MessageEntity.IsKnowledgeCenterRobot ? "kc" : "")), this.ParentWindow);
        }

        /// <summary>
        /// Records the message id in robotNoAnserList, with FindIndex keeping each id once. It then
        /// sets RobotHasHelp to "N" and saves the robot log, so clicking twice updates the log but
        /// does not duplicate the id.
        /// </summary>
        private void RobotTextMessageControl_RobotNoHelpClick(object sender, EventArgs e)
        {
            RobotTextMessageControl roBotTextControl = sender as RobotTextMessageControl;

            if (robotNoAnserList.FindIndex(x => x == roBotTextControl.MessageEntity.SendData.MessageId) < 0)
            {
                robotNoAnserList.Add(roBotTextControl.MessageEntity.SendData.MessageId);
            }
            roBotTextControl.MessageEntity.RobotHasHelp = "N";
            RobotChatRecordUtil.SaveRobotLogMessage(roBotTextControl.MessageEntity, "ask", null, roBotTextControl.MessageEntity.topStartDate, roBotTextControl.MessageEntity.topEndDate, roBotTextControl.MessageEntity.IsIndepthAiRobot ? "indepthAI" : (roBotTextControl.MessageEntity.IsChatFileRobot ? "chatfile" : (roBotTextControl.MessageEntity.IsKnowledgeCenterRobot ? "kc" : "")), this.ParentWindow);
        }

        /// <summary>
        /// This handler and the link variant below both pass the clicked message's model to
        /// turnChatService, so the two buttons behave the same.
        /// </summary>
        private void RobotTextMessageControl_RobotOpenChatServiceClick(object sender, EventArgs e)
        {
            RobotTextMessageControl roBotTextControl = sender as RobotTextMessageControl;
            turnChatService(roBotTextControl.MessageEntity);
        }

        private void RobotTextMessageControl_RobotLinkOpenChatServiceClick(object sender, EventArgs e)
        {
            RobotTextMessageControl roBotTextControl = sender as RobotTextMessageControl;
            turnChatService(roBotTextControl.MessageEntity);
        }

        /// <summary>
        /// Acts only in Robot or End status; in any other status the click does nothing. Both flags
        /// are raised before any check. A keyword on the message selects the keyword path, which
        /// needs the new robot service. A message without a keyword goes to RobotTurnChatservice,
        /// and only its true result marks the click, saves the log and stops _timer.
        /// </summary>
        private void turnChatService(DisplayMessageModel dmm)
        {
            if (TextServiceCommand == TextServiceStatus.Robot || TextServiceCommand == TextServiceStatus.End)
            {
                //检验工作时间
                isSendRobotDescription = true;
                forceStopFlag = true;
                if (dmm.showTurnChatSerivceKeyWord != null && "" != dmm.showTurnChatSerivceKeyWord)
                {
                    if (ChatConst.isNewRobotService)
                    {
                        if (checkWorkDay())
                        {
                            if (ChatConst.turnChatServiceKeyWords != null)
                            {

                                //找在工作时间内之内，有对应关键字的关键词配置
                                RobotTurnServiceKeywordInfo turnServiceKeyWord_WorkTime = ChatConst.turnChatServiceKeyWords.Find(x => x.keyword != null && x.changeMechanismId == 2 && x.keyword.Split(new char[] { ',' }).ToList().FindIndex(k => dmm.showTurnChatSerivceKeyWord.Contains(k)) >= 0);
                                if (turnServiceKeyWord_WorkTime != null)
                                {
                                    CreateRobotKeyWordTurnChatServiceMessage(this.TryFindResource("ChangeWait02") as string, this.TryFindResource("ChatKeyWord") as string, dmm.showTurnChatSerivceKeyWord, dmm.showTurnChatSerivceKeyWord);
                                    // The matched configuration supplies the service group
                                    // keyword, the attribute and the product code to apply with,
                                    // so the human service request can use a product other than
                                    // the session's own.
                                    _keyword = turnServiceKeyWord_WorkTime.serviceGroupKeyword;
                                    _classificationNo = turnServiceKeyWord_WorkTime.serviceGroupAttribute;
                                    applyTextService(turnServiceKeyWord_WorkTime.changeToProductCode);
                                    dmm.isClickTurnChatSerivce = "Y";
                                    RobotChatRecordUtil.SaveRobotLogMessage(dmm, "ask", null, dmm.topStartDate, dmm.topEndDate, dmm.IsIndepthAiRobot ? "indepthAI" : (dmm.IsChatFileRobot ? "chatfile" : (dmm.IsKnowledgeCenterRobot ? "kc" : "")), this.ParentWindow);
                                    if (_timer != null)
                                    {
                                        _timer.Stop();
                                    }
                                }
                            }
                        }
                        else
                        {
                            //先查询该登录用户所属的区域+产品力代码（区域+产品代码）是否配置工作日历，如果有则判断当前时间是否为工作日时间，如果不是则提示
                            UserSession customerSession = ChatConst.CurrentUser;
                            // Outside working time according to checkWorkDay, the server calendar
                            // for the session's product and region is asked. A false result shows
                            // a warning, whose text depends on whether a robot is configured. A
                            // null result means the lookup failed. Both clear forceStopFlag and
                            // stop. When the calendar reports a working day, nothing further
                            // happens here.
                            bool? isWorkingDay = WorkingTimeUtils.IsWorkingDay(customerSession.CustomerBasicInfo.ProductInfo.ProductCode, customerSession.AccessToken, customerSession.ServiceRegion);
                            if (isWorkingDay == false)
                            {
                                if (ChatConst.HasRobot)
                                {
                                    //如果配制了机器人(通过建议肯定有配过转微信的关键字)
                                    ScpMessageBox.Show(this.TryFindResource("NotWorkDay") as string, MessageBoxImage.Warning);
                                }
                                else
                                {
                                    ScpMessageBox.Show(this.TryFindResource("NotWorkDayAndNotRobot") as string, MessageBoxImage.Warning);
                                }
                                forceStopFlag = false;
                                return;
                            }
                            if (!isWorkingDay.HasValue)
                            {
                                ScpMessageBox.Show(this.TryFindResource("GetWorkDayError") as string, MessageBoxImage.Warning);
                                forceStopFlag = false;
                                return;
                            }
                        }
                    }

                }
                else
                {
                    if (RobotTurnChatservice())
                    {
                        dmm.isClickTurnChatSerivce = "Y";
                        RobotChatRecordUtil.SaveRobotLogMessage(dmm, "ask", null, dmm.topStartDate, dmm.topEndDate, dmm.IsIndepthAiRobot ? "indepthAI" : (dmm.IsChatFileRobot ? "chatfile" : (dmm.IsKnowledgeCenterRobot ? "kc" : "")), this.ParentWindow);
                        if (_timer != null)
                        {
                            _timer.Stop();
                        }

                    }
                }
            }
        }

        private bool RobotTurnChatservice()
        {
            // Both switch controls are disabled before any check is made.
            this.changeBor.IsEnabled = false;
            changeBor_knowledge.IsEnabled = false;
            //检验工作时间
            UserSession customerSession = ChatConst.CurrentUser;
            string productCode = customerSession.CustomerBasicInfo.ProductInfo.ProductCode;
            forceStopFlag = true;
            // IsWorkingDay has three states: false for a non-working day, null when the calendar
            // could not be read, and true to continue. Every false return of this method clears
            // forceStopFlag again; only the true return leaves it set.
            bool? isWorkingDay = WorkingTimeUtils.IsWorkingDay(productCode, customerSession.AccessToken, customerSession.ServiceRegion);
            if (isWorkingDay == false)
            {
                if (ChatConst.HasRobot)
                {
                    //如果配制了机器人(通过建议肯定有配过转微信的关键字)
                    ScpMessageBox.Show(this.TryFindResource("NotWorkDay") as string, MessageBoxImage.Warning);
                }
                else
                {
                    ScpMessageBox.Show(this.TryFindResource("NotWorkDayAndNotRobot") as string, MessageBoxImage.Warning);
                }
                forceStopFlag = false;
                return false;
            }
            if (!isWorkingDay.HasValue)
            {
                ScpMessageBox.Show(this.TryFindResource("GetWorkDayError") as string, MessageBoxImage.Warning);
                forceStopFlag = false;
                return false;
            }

            //如果是转技术支持(学习机器人) 则必须已经设置了联系电话才能进入
            if (string.IsNullOrEmpty(customerSession.UserCellPhone) && string.IsNullOrEmpty(customerSession.UserCellPhoneTw))
            {
                CellPhoneEditWindow cellPhoneEditWindow = new CellPhoneEditWindow(customerSession);
                cellPhoneEditWindow.ShowDialog();
                // Only an explicit false DialogResult aborts. Any other result continues and
                // copies the window's _cellPhone into UserCellPhone, even if it is empty.
                if (cellPhoneEditWindow.DialogResult == false)
                {
                    forceStopFlag = false;
                    return false;
                }
                else
                {
                    customerSession.UserCellPhone = cellPhoneEditWindow._cellPhone;
                }
            }

            // These fields are cleared so that only LoadIssueAttributesV2 can set them for this
            // request. If it leaves _chatServiceType empty, the switch is abandoned.
            this._keyword = "";
            this._classificationNo = "";
            this._chatServiceType = "";
            LoadIssueAttributesV2(productCode);
            if (this._chatServiceType == "")
            {
                forceStopFlag = false;
                return false;
            }

            // "learning" requests the knowledge text service. "system" requests the normal service
            // for the session product, but when attributes were loaded a classification must have
            // been chosen. Any other non-empty type returns true without requesting either
            // service.
            if ("learning" == this._chatServiceType)
            {
                CreateRobotKeyWordTurnChatServiceMessage(this.TryFindResource("ChangeWait02") as string, this.TryFindResource("NoAnswerCount") as string, "", "");
                applyKnowledgeTextService();
            }
            else if ("system" == this._chatServiceType)
            {

                if (listAttributes.Count > 0 && string.IsNullOrEmpty(_classificationNo))
                {
                    forceStopFlag = false;
                    return false;
                }

                CreateRobotKeyWordTurnChatServiceMessage(this.TryFindResource("ChangeWait02") as string, this.TryFindResource("NoAnswerCount") as string, "", "");
                applyTextService(productCode);
            }


            return true;

        }

        private void RobotTextMessageControl_RobotOpenCreateIssueClick(object sender, EventArgs e)
        {
            // The issue click is logged only in the CN or TW area with the new robot service. The
            // issue window opens in every case.
            UserSession customerSession = ChatConst.CurrentUser;

            if (customerSession.IsCNArea || customerSession.IsTWArea)
            {
                if (ChatConst.isNewRobotService)
                {
                    RobotTextMessageControl rtmc = sender as RobotTextMessageControl;
                    rtmc.MessageEntity.isClickIssue = "Y";
                    RobotChatRecordUtil.SaveRobotLogMessage(rtmc.MessageEntity, "ask", null, rtmc.MessageEntity.topStartDate, rtmc.MessageEntity.topEndDate, rtmc.MessageEntity.IsIndepthAiRobot ? "indepthAI" : (rtmc.MessageEntity.IsChatFileRobot ? "chatfile" : (rtmc.MessageEntity.IsKnowledgeCenterRobot ? "kc" : "")), this.ParentWindow);
                }
            }
            openCreateIssue();
        }

        private void openCreateIssue()
        {
            openIssueWin();
        }

        /// <summary>
        /// 机器人返回的过程中是否可以转call me
        /// </summary>
        /// <returns></returns>
        private bool isCallMe()
        {
            // Always false in the CN area. Elsewhere it is true only when the contract state is
            // not in ContractStateList and the upper-cased product code is in ProductCodeList. For
            // example, product "abc" is looked up as "ABC".
            bool iscallme = false;
            UserSession customerSession = ChatConst.CurrentUser;
            if (!customerSession.IsCNArea)
            {
                List<string> contractStateList = ContractStateList;
                List<string> productCodeList = ProductCodeList;
                if (contractStateList.Contains(customerSession.CustomerBasicInfo.ContractState))
                {
                    iscallme = false;
                }
                else if (!productCodeList.Contains(customerSession.CustomerBasicInfo.ProductInfo.ProductCode.ToUpper()))
                {
                    iscallme = false;
                }
                else
                {
                    iscallme = true;
                }
            }
            return iscallme;
        }

        /// <summary>
        /// 检查客户合约是否处于联系有效期
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="productCode"></param>
        private void CheckCustomerContactExpired(string serviceCode, string productCode)
        {
            // Success and failure both end on the UI thread through Dispatcher.Invoke, because
            // both set isContact and may show a message box. A transport error counts as not
            // contactable.
            new AsyncRequestExecuter<RestfulService.Account.Model.ServiceStaffContactResponse>()
               .ConfigureRequest(CustomerSrv.CheckCustomerContactExpired(serviceCode, productCode))
               .UseResponseHander(CustomerContactExpiredResponseHandler)
               .Error((res) =>
               {
                   Dispatcher.Invoke(new Action(() =>
                   {
                       LogHelper.ExceptionLog("Chat", "Check Customer Contact Expired fail!", res.ErrorMessage);
                       isContact = false;
                       ScpMessageBox.Show(this.TryFindResource("CheckContactFail") as string, MessageBoxImage.Error);
                   }));
               })
               .ExecuteSynch(true);
        }

        /// <summary>
        /// Only code "0" is a valid reply. "Contact" sets isContact true silently. "Expired" sets
        /// it false and shows ExpiredMessage01, adding the salesman's name and phone on separate
        /// lines only when both are present. Code "0" with any other Data leaves isContact
        /// unchanged and shows nothing. A null reply or any other code is logged, sets isContact
        /// false and shows an error.
        /// </summary>
        private void CustomerContactExpiredResponseHandler(ServiceStaffContactResponse response)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (response != null && response.Code == "0")
                {
                    if ("Contact".Equals(response.Data))
                    {
                        //客户联系有效
                        isContact = true;
                        LogHelper.OperationLog("Chat", "Customer is Contact.");
                        return;
                    }
                    else if ("Expired".Equals(response.Data))
                    {
                        //客户联系失效
                        isContact = false;
                        LogHelper.OperationLog("Chat", "Customer is Expired.");
                        if (response.salesmanContact == null)
                        {
                            ScpMessageBox.Show(this.TryFindResource("ExpiredMessage01") as string, MessageBoxImage.Information);
                        }
                        else
                        {
                            if (response.salesmanContact.Name == null || response.salesmanContact.Phone == null)
                            {
                                ScpMessageBox.Show(this.TryFindResource("ExpiredMessage01") as string, MessageBoxImage.Information);
                            }
                            else
                            {
                                ScpMessageBox.Show(this.TryFindResource("ExpiredMessage01") as string + "\n" + this.TryFindResource("ExpiredMessage02") + response.salesmanContact.Name + " \n" + this.TryFindResource("ExpiredMessage03") + response.salesmanContact.Phone, MessageBoxImage.Warning);
                            }
                        }
                        return;
                    }
                }
                else
                {
                    if (response == null)
                    {
                        LogHelper.ExceptionLog("Chat", "Check Customer Contact Expired Fail. response is null", "");
                    }
                    else
                    {
                        LogHelper.ExceptionLog("Chat", "Check Customer Contact Expired Fail. code is " + response.Code, response.ErrMsg);
                    }
                    isContact = false;
                    ScpMessageBox.Show(this.TryFindResource("CheckContactFail") as string, MessageBoxImage.Error);
                }
            }));
        }

        /// <summary>
        /// 回答里面的知识库知识点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RobotTextMessageControl_KcMoreControlKcLinkClick(object sender, EventArgs e)
        {
            // The link's Tag decides the source. It can be a knowledge center entry or a chat-file
            // knowledge entry; any other tag, or a sender that is not a Hyperlink, is ignored.
            Hyperlink link = sender as Hyperlink;
            if (link == null)
                return;

            LANTAVO.Desktop.RestfulService.KnowledgeBase.Model.KnowledgeCenterInfo knowledgeCenterTag = link.Tag as LANTAVO.Desktop.RestfulService.KnowledgeBase.Model.KnowledgeCenterInfo;
            LANTAVO.Desktop.RestfulService.ChatFile.Model.KnowledgeInfo knowledgeTag = link.Tag as LANTAVO.Desktop.RestfulService.ChatFile.Model.KnowledgeInfo;
            if (knowledgeCenterTag == null && knowledgeTag == null)
                return;

            UserSession customerSession = ChatConst.CurrentUser;
            // Uses the same gate and message order as the guide text click, so a knowledge link
            // cannot post to a conversation that cannot send messages.
            if (CanSendMessage == false)
            {
                if (TextServiceCommand == TextServiceStatus.Apply || TextServiceCommand == TextServiceStatus.Waiting)
                {
                    DisplaySystemMessage(this.TryFindResource("WaitingOrApply") as string);
                }
                else if (ChatConst.CurrentUserIsStaff)
                {
                    DisplaySystemMessage(this.TryFindResource("NotConnection2") as string);
                }
                else if (ChatConst.isNewRobotService)
                {
                    DisplaySystemMessage(this.TryFindResource("NotConnection02") as string);
                }
                else
                {
                    DisplaySystemMessage(this.TryFindResource("NotConnection") as string);
                }
                return;
            }
            if (knowledgeCenterTag != null)
            {

                // With no knowledge type, the link's DataContext is sent as the user's message.
                // The id is recorded once as unanswered, and the robot reply is built locally from
                // response_content under "kc". Outside the CN area, the query is also fed back to
                // the knowledge center.
                if (knowledgeCenterTag.knowledge_type == null) //机器人回复知识内容
                {
                    // _instructionReplyToRobot is cleared before each SendMessage in this handler,
                    // so the sent link text is not treated as a reply to a robot instruction.
                    this._instructionReplyToRobot = false;
                    SendMessage(link.DataContext.ToString());
                    if (robotNoAnserList.FindIndex(x => x == knowledgeCenterTag.MessageId) < 0)
                    {
                        robotNoAnserList.Add(knowledgeCenterTag.MessageId);
                    }
                    CreateRobotMessage(knowledgeCenterTag.response_content, "" , knowledgeCenterTag.query_content, knowledgeCenterTag.original_knowledge_subject, "kc");
                    if (!customerSession.IsCNArea)
                    {
                        FeedbackKnowledgeCenter(knowledgeCenterTag.query_content, knowledgeCenterTag.feedback_data);
                    }
                }
                else if (knowledgeCenterTag.knowledge_type == "0") //机器人询问客户命中内容
                {
                    this._instructionReplyToRobot = false;
                    SendMessage(link.DataContext.ToString());
                    //可以直接回复知识点上带出来的答案，不再去提问机器人问题，提高体验
                    CreateRobotMessage(knowledgeCenterTag.response_content, "", knowledgeCenterTag.query_content, knowledgeCenterTag.original_knowledge_subject, "kc");
                }
                else //机器人给出知识点可以有KI码的
                {
                    // Any other type has a KI number, so the knowledge result is opened instead of
                    // sending a message. It is recorded only in the CN or TW area with the new
                    // robot service.
                    ShowResultCore(knowledgeCenterTag.query_content, knowledgeCenterTag.knowledge_no.ToString());
                    if ((customerSession.IsCNArea || customerSession.IsTWArea) && ChatConst.isNewRobotService)
                    {
                        SaveRobotKb(knowledgeCenterTag.knowledge_no.ToString(), knowledgeCenterTag.query_content, knowledgeCenterTag.original_knowledge_subject);
                    }
                }
            }
            else if (knowledgeTag != null)
            {
                // The chat-file path mirrors the knowledge center one under "chatFile", with two
                // differences: it has no "0" type and no feedback call.
                if (knowledgeTag.knowledge_type == null) //机器人回复知识内容
                {
                    this._instructionReplyToRobot = false;
                    SendMessage(link.DataContext.ToString());
                    if (robotNoAnserList.FindIndex(x => x == knowledgeTag.MessageId) < 0)
                    {
                        robotNoAnserList.Add(knowledgeTag.MessageId);
                    }
                    CreateRobotMessage(knowledgeTag.response_content, "", knowledgeTag.query_content, knowledgeTag.original_knowledge_subject, "chatFile");
                }
                else //机器人给出知识点可以有KI码的
                {
                    ShowResultCore(knowledgeTag.query_content, knowledgeTag.knowledge_no.ToString());
                    if (customerSession.IsCNArea || customerSession.IsTWArea)
                    {
                        if (ChatConst.isNewRobotService)
                        {
                            SaveRobotKb(knowledgeTag.knowledge_no.ToString(), knowledgeTag.query_content, knowledgeTag.original_knowledge_subject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 消息显示到聊天窗体
        /// </summary>
        /// <param name="control"></param>
        /// <param name="model"></param>
        private void AddMessageToChatView(UserControl control, DisplayMessageModel model)
        {
            // A message without SendData uses DateTime.MaxValue as its time for the separator
            // check. System messages never get a separator, so they do not move _latetMsgTime.
            ItemCollection items = this.tbChatView.Items;
            MessageBase messBase = model.SendData;
            DateTime time = (messBase != null ? messBase.SendTime : DateTime.MaxValue);
            UserControl timeControl;
            if (model.MessageDisplayType != MessageDisplayType.System && TryGetTimeDisControl(time, out timeControl))
            {
                items.Add(timeControl);
            }
            items.Add(control);

            // The offset is read before scrolling. For a robot answer, the view moves down by one
            // viewport height less 80 rather than to the end. For example, offset 1000 and height
            // 500 give 1420, which keeps the start of a long answer in view. Every other message
            // scrolls to the end.
            double oldVerticalOffset = this.scrollViewer.VerticalOffset;
            switch (model.MessageDisplayType)
            {
                case MessageDisplayType.RobotText:
                    this.scrollViewer.ScrollToVerticalOffset(oldVerticalOffset + this.scrollViewer.ActualHeight - 80);
                    break;
                default:
                    this.scrollViewer.ScrollToEnd();
                    break;
            }
        }

        #endregion
    }
}
