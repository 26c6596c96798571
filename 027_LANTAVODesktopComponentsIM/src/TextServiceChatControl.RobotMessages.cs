/*
 * Handles the robot side of a text service chat: it sends a user's question to the AI service,
 * shows the reply, and builds the robot's instruction, question-guide, recommendation and
 * keyword-transfer messages. A question runs SmartQA on a thread-pool thread, then
 * Dispatcher.Invoke returns to the UI thread to show the answer and cache it in _aiReponse. A
 * later numeric reply is then read against that cached knowledge list: 0 records "no answer", and
 * N opens the Nth titled entry. Each robot message is displayed first, then, depending on the
 * CN/TW area flags and the chat status, sent through MessageCenterService, stored with
 * SaveMessage, or logged with RobotChatRecordUtil. The methods share TextChatRecord, _aiReponse,
 * robotNoAnserList and hasRobotEvaluation, so they are meant to run on the UI thread.
 */
using LANTAVO.Desktop.Components.AutoCompleteTextBox;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.IM.Utils;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.ExportExcel;
using LANTAVO.Desktop.Integration;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.IndepthAi;
using LANTAVO.Desktop.RestfulService.IndepthAi.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.Robot;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using LANTAVO.Desktop.WPF.Utility;
using SCP.Encryption;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Zentelix.EsClient.Appilication;
using System.Diagnostics.CodeAnalysis;
using LANTAVO.Common;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents.Serialization;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Security.Policy;
using System.Windows.Interop;
using System.Net.Sockets;
using agsXMPP.protocol.extensions.chatstates;
using System.Windows.Markup;
using Markdig;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Aliyun.Acs.Core;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Resources;
using RestSharp;
using LANTAVO.Desktop.Domain.Model;
using System.Windows.Media.TextFormatting;
using System.Windows.Media.Animation;
using System.Windows.Automation;
using agsXMPP.protocol.client;
using agsXMPP.Xml;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// TextServiceChatControl.xaml 的交互逻辑
    /// </summary>
    public partial class TextServiceChatControl : UserControl, IComponentConnector
    {
        /// <summary>
        /// 智脑时，受理信息
        /// </summary>
        /// <param name="messageId"></param>
        private void SaveIndepthAiRobotMessage(string messageId)
        {
            // A null id means there is nothing to look up, so the method ends without touching any
            // control.
            if (messageId == null)
            {
                return;
            }
            var currentUser = ChatConst.CurrentUser;
            var currentTextChatRecord = TextChatRecord;
            // Finds the robot control already on screen whose outgoing data carries this id;
            // FirstOrDefault takes the first match, and with no match the method does nothing.
            var displayMessageModelDefault = _robotControls.FirstOrDefault(c => { return c.MessageEntity.SendData.MessageId == messageId; });
            if (displayMessageModelDefault != null)
            {
                // Rebuilds the visible text from the stored IndepthAiInfo. TryFindResource returns
                // null for a missing key, and the "as string" cast then passes null fallback texts
                // on to HandleContent.
                var messageBody = Utils.IndepthAiRobotUtils.HandleContent(displayMessageModelDefault.MessageEntity.IndepthAiInfo, TryFindResource("NotClearAnswer") as string, TryFindResource("NoAnswer") as string);
                // Writes the same body to both the displayed entity and its SendData, so what is
                // shown and what is sent or saved cannot differ.
                displayMessageModelDefault.MessageEntity.SendData.Content = displayMessageModelDefault.MessageEntity.Content = messageBody;
                // The CN area neither sends nor saves here; every other area goes one of the two
                // ways below.
                if (!ChatConst.CurrentUser.IsCNArea)
                {
                    // Once the chat has left Robot status (a human service session), the message
                    // is readdressed as coming from the current user to the receiver and pushed
                    // through the message center instead of being stored directly.
                    if (currentTextChatRecord.ChatStatus != MessageCenter.TextServiceStatus.Robot)
                    {
                        displayMessageModelDefault.MessageEntity.SendData.FromUserJid = currentTextChatRecord.FromUserJid;
                        displayMessageModelDefault.MessageEntity.SendData.FromUserName = currentUser.UserNickName;
                        displayMessageModelDefault.MessageEntity.SendData.ToUserJid = currentTextChatRecord.ToUserJid;
                        displayMessageModelDefault.MessageEntity.SendData.ToUserName = currentTextChatRecord.ReceiverInfo.Name;
                        MessageCenterService.SendMessage(displayMessageModelDefault.MessageEntity.SendData, ESMessageType.TextService, RequestType.None);
                    }
                    else
                    {
                        // While the chat is still with the robot, the message is only stored as a
                        // chat record.
                        SaveMessage(displayMessageModelDefault.MessageEntity.SendData);
                    }
                }
                // TW is not CN, so a TW user takes both the branch above and this logging step; a
                // CN user only logs here, and only with the new robot service enabled.
                if (currentUser.IsCNArea || currentUser.IsTWArea)
                {
                    if (ChatConst.isNewRobotService)
                    {
                        RobotChatRecordUtil.SaveRobotLogMessage(displayMessageModelDefault.MessageEntity, "ask", null, "", "", "indepthAI", ParentWindow);
                    }
                }
            }
        }



        /// <summary>
        ///不是以Q、q结尾或者不是数字时，获取机器人消息，智脑服务获得回复
        /// </summary>
        /// <param name="content"></param>
        /// <param name="isTurnToSearch"></param>
        private void GetRobotMessage_IndepthAI(string content, bool isTurnToSearch = false)
        {
            // Cleared at the start of every call; the UI callback below sets it once it has shown
            // the evaluation message.
            hasRobotEvaluation = false;
            var currentUser = ChatConst.CurrentUser;
            // A cached AI answer from the previous question lets a numeric input be read as a
            // choice from its knowledge list instead of as a new question.
            if (_aiReponse != null)
            {
                int optionSerialNo;
                // Accepts 0 through aiKbList.Count inclusive. With 3 entries, "2" is a choice,
                // while "4", "-1" or "abc" fall through and are asked as a new question.
                if (int.TryParse(content, out optionSerialNo) && optionSerialNo >= 0 && _aiReponse.aiKbList != null && optionSerialNo <= _aiReponse.aiKbList.Count)
                {
                    // Option 0 means none of the offered entries helped.
                    if (optionSerialNo == 0)
                    {
                        // The message id is added only once, so the list's count stays equal to
                        // the number of distinct unanswered AI replies.
                        if (robotNoAnserList.FindIndex(x => x == _aiReponse.MessageId) < 0)
                        {
                            robotNoAnserList.Add(_aiReponse.MessageId);
                        }
                        // Shows feedback built from the original query and the NoAnswer text, then
                        // returns; the cache is kept, so another number can still be picked.
                        CreateRobotMessage(TryFindResource("Feedback") as string, "", _aiReponse.query_content, TryFindResource("NoAnswer") as string, "chatFile");
                        return;
                    }
                    else
                    {
                        var knowledge_no = "";  //选中的知识库编号
                        var original_knowledge_subject = "";  //选中的知识库标题

                        // Counts only entries with a non-empty title, so untitled entries get no
                        // number. For [A, untitled, B], "2" selects B.
                        var index = 0;
                        _aiReponse.aiKbList.ForEach(x =>
                        {
                            if (x.title != null && !string.IsNullOrEmpty(x.title))
                            {
                                // The return inside the lambda ends only that one ForEach
                                // callback. Later entries still run, but index has already passed
                                // the choice, so they cannot overwrite it.
                                if (optionSerialNo == ++index)
                                {
                                    knowledge_no = x.id.ToString();
                                    original_knowledge_subject = x.title;
                                    return;
                                }
                            }

                        });
                        // If the number was within Count but did not reach a titled entry (for
                        // example "3" in the list above), knowledge_no stays empty and the input
                        // is treated as a new question.
                        if (!string.IsNullOrEmpty(knowledge_no))
                        {
                            // Opens the chosen knowledge entry for the original query. _aiReponse
                            // is left in place, so the user can pick another entry from the same
                            // list.
                            ShowResultCore(_aiReponse.query_content, knowledge_no.ToString());

                            if (currentUser.IsCNArea || currentUser.IsTWArea)
                            {
                                if (ChatConst.isNewRobotService)
                                {
                                    SaveRobotKb(knowledge_no.ToString(), _aiReponse.query_content, original_knowledge_subject);
                                }
                            }
                            return;
                        }
                    }
                }
            }

            // The transfer to a human agent happens only when the input is exactly "Q" or "q" and
            // a transfer target has already been set.
            if (ChatConst.isNewRobotService && _turnChatserviceByQ != null)
            {
                if ("Q".Equals(content) || "q".Equals(content))
                {
                    turnChatService(_turnChatserviceByQ);
                    return;
                }
            }
            // The loading indicator is skipped when the caller is redirecting an existing question
            // to search.
            if (!isTurnToSearch)
            {
                DisplayRobotLoadingMessage();
            }
            // Cleared before the request starts. Until the answer arrives, any numeric input is
            // treated as a fresh question rather than as a choice from an old list.
            _aiReponse = null;
            // The service call runs on the thread pool so the UI stays responsive; all control
            // access is pushed back through Dispatcher.Invoke.
            System.Threading.ThreadPool.QueueUserWorkItem(obj =>
            {
                // Both settings are read on every call; a missing key yields null, which is passed
                // on to SmartQA unchanged.
                var searchSource = ConfigurationManager.AppSettings["ChatRobot_IndepthAISource"];
                var ability = ConfigurationManager.AppSettings["ChatRobot_IndepthAIAbility"];
                var result = ChatService.Instance.SmartQA(content, ability, "", currentUser.AccessToken, currentUser.UserId, "", searchSource);
                string answerContent = "";
                string searchContent = content;
                string aiKbStr = "";
                string messageId = "";
                // A null result or feed leaves the answer empty and the query unchanged; the flow
                // still continues to display and caching.
                if (result != null && result.feedResult != null)
                {
                    // The error keys are checked in a fixed order and only the first one present
                    // is used. ERR_MOD shows the configured service-stopped text, and the others
                    // show the server's own text.
                    if (result.feedResult.ContainsKey("ERR_MOD"))
                    {
                        answerContent = ConfigurationManager.AppSettings["ChatRobot_RobotServiceStopDesc"];
                    }
                    else if (result.feedResult.ContainsKey("NO_TASK_ERR"))
                    {
                        answerContent = result.feedResult["NO_TASK_ERR"];
                    }
                    else if (result.feedResult.ContainsKey("SCP_NO_KB_ERR"))
                    {
                        answerContent = result.feedResult["SCP_NO_KB_ERR"];
                    }
                    else if (result.feedResult.ContainsKey("TASK_TIMEOUT_ERR"))
                    {
                        answerContent = result.feedResult["TASK_TIMEOUT_ERR"];
                    }
                    else if (result.feedResult.ContainsKey("ERROR"))
                    {
                        answerContent = result.feedResult["ERROR"];
                    }
                    else
                    {
                        // A normal reply can lack any of these four keys, and each missing key
                        // keeps its default: empty answer, original query, no knowledge list, no
                        // id.
                        if (result.feedResult.ContainsKey("CONTENT"))
                        {
                            answerContent = result.feedResult["CONTENT"];
                        }
                        if (result.feedResult.ContainsKey("query"))
                        {
                            searchContent = result.feedResult["query"];
                        }
                        if (result.feedResult.ContainsKey("AI_KB"))
                        {
                            aiKbStr = result.feedResult["AI_KB"];
                        }
                        if (result.feedResult.ContainsKey("MESSAGE_ID"))
                        {
                            messageId = result.feedResult["MESSAGE_ID"];
                        }
                    }
                }
                // Invoke blocks this pool thread until the UI thread has shown and cached the
                // answer.
                Dispatcher.Invoke(new Action(() =>
                {
                    // CreateRobotEvaluationMessage may change this value through ref, and
                    // ShowResult then receives the updated value.
                    RobotType robotType = RobotType.Tuling;
                    // Checked only once per answer. If the record carries an evaluation and the
                    // message is created, this answer is dropped and the same question is asked
                    // again about 100 ms later on the UI context.
                    if (!hasRobotEvaluation && TextChatRecord != null && TextChatRecord.RobotEvaluation != null)
                    {
                        hasRobotEvaluation = true;
                        if (CreateRobotEvaluationMessage(TextChatRecord.RobotEvaluation, ref robotType))
                        {
                            // FromCurrentSynchronizationContext captures the UI context here, so
                            // the re-asked question runs its UI steps on the dispatcher thread.
                            Task.Factory.StartNew(() => Thread.Sleep(100)).ContinueWith((lastMessageTask) =>
                            {
                                GetRobotMessage_IndepthAI(content);
                            }, TaskScheduler.FromCurrentSynchronizationContext());
                            return;
                        }
                    }
                    // The answer is shown as a plain robot text reply. Both branches build the
                    // same message, and the CN area passes one extra true to ShowResult.
                    {
                        if (currentUser.IsCNArea)
                        {
                            RobotText robotText = new RobotText();
                            robotText.RobotId = "998";  //智脑
                            robotText.Value = answerContent;
                            robotText.Type = "text";
                            List<RobotText> messageList = new List<RobotText>();
                            messageList.Add(robotText);
                            ShowResult(messageList, "Q", RobotLevel.Sencond.ToString(), robotType, RobotAnwersType.SingleMatched.ToString(), MessageLogSourceType.RobotIndepthAI.ToString(),
                                "", "", searchContent, false, true);
                        }
                        else
                        {
                            RobotText robotText = new RobotText();
                            robotText.RobotId = "998";  //智脑
                            robotText.Value = answerContent;
                            robotText.Type = "text";
                            List<RobotText> messageList = new List<RobotText>();
                            messageList.Add(robotText);
                            ShowResult(messageList, "Q", RobotLevel.Sencond.ToString(), robotType, RobotAnwersType.SingleMatched.ToString(), MessageLogSourceType.RobotIndepthAI.ToString(),
                                "", "", searchContent, false);
                        }

                    }
                    // Caching happens after display. Only from this point can a following numeric
                    // input select an entry from AI_KB.
                    SaveAiReponse(searchContent, answerContent, aiKbStr, messageId);

                }));
            });
        }

        /// <summary>
        /// Merges the latest answer into the cache. Because GetRobotMessage_IndepthAI nulls
        /// _aiReponse before each request, this normally creates a fresh IndepthAiInfo.
        /// </summary>
        private void SaveAiReponse(string searchContent, string resultContent, string aiKbStr, string messageId)
        {
            if (_aiReponse == null)
            {
                _aiReponse = new IndepthAiInfo();
            }
            _aiReponse.answer = resultContent;
            _aiReponse.query_content = searchContent;
            // aiKbList is replaced only when the AI_KB text is non-blank and parses; otherwise the
            // list keeps its previous value, which is null on a new object.
            if (aiKbStr != null && !string.IsNullOrWhiteSpace(aiKbStr))
            {
                try
                {
                    // The text must be a JSON array of aiKbInfo. A parse failure is logged and
                    // does not stop the answer from being cached.
                    List<aiKbInfo> aiKbList = JsonHelper.DeserializeJsonToList<aiKbInfo>(aiKbStr);
                    _aiReponse.aiKbList = aiKbList;
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog("Chat", "GetIndepthAi kb fail.", ex);
                }
            }
            // A blank id keeps any earlier MessageId, which option 0 uses to record an unanswered
            // reply.
            if (messageId != null && !string.IsNullOrWhiteSpace(messageId))
            {
                _aiReponse.MessageId = messageId;
            }
        }

        /// <summary>
        /// Builds a robot instruction reply addressed from the robot to the current user, shows it,
        /// and stores it outside the CN area.
        /// </summary>
        private void CreateRobotInstructionMessage(List<RobotInstructionDetail> message)
        {
            string messageBody = Utils.RobotInstructionUtils.HandleContent(message);
            //生成发送消息对象
            MessageBase mes = new MessageBase(TextChatRecord.RobotSessionId);
            mes.Content = messageBody;
            // From and To are swapped relative to the chat record, so the robot appears as the
            // sender.
            mes.FromUserJid = TextChatRecord.ToUserJid;
            mes.ToUserJid = TextChatRecord.FromUserJid;
            mes.ToUserName = ChatConst.CurrentUser.UserNickName;
            mes.FromUserName = TextChatRecord.ReceiverInfo.Name;
            mes.ChatSource = MessageCenter.ChatSourceType.ROBOT_TEXT;
            mes.SourceType = MessageCenter.SourceType.LANTAVO;
            mes.IsNeedReceipt = false;

            DisplayMessageModel messageReal = new DisplayMessageModel(false, 0);

            var noClearAnswerContent = TryFindResource("NotClearAnswer") as string;
            // A rendered body equal to the localized NotClearAnswer text marks this as an
            // unanswered reply. The UI then offers issue creation and shows the count of such
            // replies, without forcing a transfer.
            if (noClearAnswerContent == messageBody)
            {
                messageReal.isShowCreateIssue = RobotIssueType.Y.ToString();  //显示建议创单

                // The id is added only when absent, so RobotNoAnswerCount counts distinct
                // unanswered messages, including this one.
                if (robotNoAnserList.FindIndex(x => x == mes.MessageId) < 0)
                {
                    robotNoAnserList.Add(mes.MessageId);
                }
                messageReal.RobotNoAnswerCount = robotNoAnserList.Count;  //转真人
                messageReal.isShowTurnChatSerivce = RobotIssueType.N.ToString();  //不强制转真人
            }
            messageReal.Content = messageBody;
            messageReal.DisplayType = DisplayType.Received;
            messageReal.ESMessageType = ESMessageType.TextService;
            messageReal.IsInstruction = true;
            messageReal.InstructionList = message;
            messageReal.MessageDisplayType = MessageDisplayType.RobotText;
            messageReal.SendData = mes;

            DisplayMessage(messageReal);
            // The CN area only displays this message; other areas also store it as a chat record.
            if (!ChatConst.CurrentUser.IsCNArea)
            {
                SaveMessage(mes);
            }

        }


        /// <summary>
        /// Adds the top-level question guide menu to the chat view; clicks on its items arrive at
        /// RqqM_RobotQuestionQuideTextClick.
        /// </summary>
        private void CreateRobotQuestionListMessage()
        {
            RobotQuestionQuideMenu robotQuestionQuideMenu = new RobotQuestionQuideMenu(_smartQuestionQuideList, false);
            robotQuestionQuideMenu.RobotQuestionQuideTextClick += new EventHandler(RqqM_RobotQuestionQuideTextClick);
            UserControl timeDisUserControl;
            //显示发送时间
            bool hasTimeDisControl = TryGetTimeDisControl(robotQuestionQuideMenu.CurrentSendTime, out timeDisUserControl);
            if (hasTimeDisControl)
            {
                tbChatView.Items.Add(timeDisUserControl);
            }
            //显示文本内容
            tbChatView.Items.Add(robotQuestionQuideMenu);
            // Scrolls after both items are added so the new menu is visible.
            scrollViewer.ScrollToEnd();
        }

        /// <summary>
        /// Shows the sub-questions of a guide item; the date range is passed through to the display
        /// model and the log.
        /// </summary>
        private void CreateRobotSubQuestionListMessage(RobotQuestionQuideInfo robotQuestionQuideInfo, string topStartDate, string topEndDate)
        {
            string messageBody = Utils.RobotQuestionQuideUtils.HandleContent(robotQuestionQuideInfo);
            var currentTextChatRecord = TextChatRecord;
            //生成发送消息对象
            MessageBase mes = new MessageBase(currentTextChatRecord.ChatStatus == MessageCenter.TextServiceStatus.Robot ? TextChatRecord.RobotSessionId : currentTextChatRecord.ApplyId);
            mes.Content = messageBody;
            mes.FromUserJid = TextChatRecord.ToUserJid;
            mes.ToUserJid = TextChatRecord.FromUserJid;
            mes.ToUserName = ChatConst.CurrentUser.UserNickName;
            mes.FromUserName = TextChatRecord.ReceiverInfo.Name;
            mes.ChatSource = MessageCenter.ChatSourceType.ROBOT_TEXT;
            mes.SourceType = MessageCenter.SourceType.LANTAVO;
            mes.IsNeedReceipt = false;

            DisplayMessageModel messageReal = new DisplayMessageModel(false, 0);
            messageReal.RobotNoAnswerCount = robotNoAnserList.Count;
            messageReal.topStartDate = topStartDate;
            messageReal.topEndDate = topEndDate;
            messageReal.RobotInputQuestion = robotQuestionQuideInfo.nameShow;
            messageReal.Content = messageBody;
            messageReal.DisplayType = DisplayType.Received;
            messageReal.ESMessageType = ESMessageType.TextService;
            messageReal.IsRobotQuestionQuide = true;
            messageReal.RobotQuestionQuideInfo = robotQuestionQuideInfo;
            messageReal.MessageDisplayType = MessageDisplayType.RobotText;
            messageReal.SendData = mes;

            // The message is shown with robot-side addressing before the branch below readdresses
            // the same MessageBase that messageReal.SendData holds.
            DisplayMessage(messageReal);
            if (!ChatConst.CurrentUser.IsCNArea)
            {
                // Same rule as in SaveIndepthAiRobotMessage: outside Robot status the message is
                // sent through the message center as the user's, otherwise it is stored.
                if (currentTextChatRecord.ChatStatus != MessageCenter.TextServiceStatus.Robot)
                {
                    mes.FromUserJid = currentTextChatRecord.FromUserJid;
                    mes.FromUserName = ChatConst.CurrentUser.UserNickName;
                    mes.ToUserJid = currentTextChatRecord.ToUserJid;
                    mes.ToUserName = currentTextChatRecord.ReceiverInfo.Name;
                    MessageCenterService.SendMessage(mes, ESMessageType.TextService, RequestType.None);
                }
                else
                {
                    SaveMessage(mes);
                }
                // Only TW with the new robot service logs the guide click, with type category.
                if (ChatConst.CurrentUser.IsTWArea)
                {
                    if (ChatConst.isNewRobotService)
                    {
                        RobotChatRecordUtil.SaveRobotLogMessage(messageReal, RobotMessageLogType.category.ToString(), robotQuestionQuideInfo, topStartDate, topEndDate, "", ParentWindow);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches details for the item's recommended knowledge ids in the session language, then
        /// shows the recommendation. The message is shown whether the request succeeds, returns a
        /// code other than "0", or fails, and kbInfoList is null in the last two cases.
        /// </summary>
        private void GetRobotReCommendKbMessage(RobotQuestionQuideInfo robotQuestionQuideInfo, string topStartDate, string topEndDate)
        {
            List<KbInfo> kbInfoList = null;
            // A new service instance is stored in the shared field on every call.
            _knowledgeBaseSrv = new KnowledgeBaseService();
            var productCode = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCode;
            Spinner spinner = new Spinner();
            //显示等待信息
            new AsyncRequestExecuter<KbsGetResponse>()
                .UseSpinner(spinner)
           .ConfigureRequest(_knowledgeBaseSrv.GetKbIdInfo(UserSession.Current.Language, robotQuestionQuideInfo.kbIds))
                .UseResponseHander(delegate (KbsGetResponse res)
                {
                    if (res.Code != "0")
                    {
                        LogHelper.ExceptionLog("Chat", "get Robot ReCommend Kb info fail, code is " + res.Code, res.ErrMsg);
                        // Dispatcher.Invoke is used because the response handler may not run on
                        // the UI thread.
                        Dispatcher.Invoke(new Action(() => { CreateRobotReCommendMessage(robotQuestionQuideInfo, topStartDate, topEndDate, kbInfoList); }));
                        return;
                    }
                    kbInfoList = res.kbs;
                    Dispatcher.Invoke(new Action(() => { CreateRobotReCommendMessage(robotQuestionQuideInfo, topStartDate, topEndDate, kbInfoList); }));
                })
                .Error(delegate (IRestResponse<KbsGetResponse> response)
                {
                    var errorBuilder = new StringBuilder();
                    errorBuilder.Append("get Robot ReCommend Kb info fail");
                    LogHelper.ExceptionLog("Chat", errorBuilder.ToString(), response.ErrorException);
                    Dispatcher.Invoke(new Action(() => { CreateRobotReCommendMessage(robotQuestionQuideInfo, topStartDate, topEndDate, kbInfoList); }));

                }).ExecuteSynch(true);
        }

        /// <summary>
        /// Builds a recommendation message from the guide item and the fetched knowledge list,
        /// which may be null when the fetch failed.
        /// </summary>
        private void CreateRobotReCommendMessage(RobotQuestionQuideInfo robotQuestionQuideInfo, string topStartDate, string topEndDate,
            List<KbInfo> kbInfoList)
        {
            var currentTextChatRecord = TextChatRecord;
            // "，" is joined with the ClickViewInfo resource; if that resource is missing, the
            // concatenation yields just the comma.
            string messageBody = Utils.RobotReCommendUtils.HandleContent(robotQuestionQuideInfo, kbInfoList, TryFindResource("ForYou") as string, "，" + TryFindResource("ClickViewInfo"));
            //生成发送消息对象
            MessageBase mes = new MessageBase(currentTextChatRecord.ChatStatus == MessageCenter.TextServiceStatus.Robot ? TextChatRecord.RobotSessionId : currentTextChatRecord.ApplyId);
            mes.Content = messageBody;
            mes.FromUserJid = TextChatRecord.ToUserJid;
            mes.ToUserJid = TextChatRecord.FromUserJid;
            mes.ToUserName = ChatConst.CurrentUser.UserNickName;
            mes.FromUserName = TextChatRecord.ReceiverInfo.Name;
            mes.ChatSource = MessageCenter.ChatSourceType.ROBOT_TEXT;
            mes.SourceType = MessageCenter.SourceType.LANTAVO;
            mes.IsNeedReceipt = false;

            DisplayMessageModel messageReal = new DisplayMessageModel(false, 0);
            messageReal.RobotNoAnswerCount = robotNoAnserList.Count;
            messageReal.topStartDate = topStartDate;
            messageReal.topEndDate = topEndDate;
            messageReal.RobotInputQuestion = robotQuestionQuideInfo.nameShow;
            messageReal.Content = messageBody;
            messageReal.DisplayType = DisplayType.Received;
            messageReal.ESMessageType = ESMessageType.TextService;
            messageReal.IsRobotRecommed = true;
            messageReal.RobotRecommedInfo = robotQuestionQuideInfo;
            messageReal.kbInfoList = kbInfoList;
            messageReal.MessageDisplayType = MessageDisplayType.RobotText;
            messageReal.SendData = mes;
            DisplayMessage(messageReal);
            if (!ChatConst.CurrentUser.IsCNArea)
            {
                if (currentTextChatRecord.ChatStatus != MessageCenter.TextServiceStatus.Robot)
                {
                    mes.FromUserJid = currentTextChatRecord.FromUserJid;
                    mes.FromUserName = ChatConst.CurrentUser.UserNickName;
                    mes.ToUserJid = currentTextChatRecord.ToUserJid;
                    mes.ToUserName = currentTextChatRecord.ReceiverInfo.Name;
                    MessageCenterService.SendMessage(mes, ESMessageType.TextService, RequestType.None);
                }
                else
                {
                    SaveMessage(mes);
                }
                if (ChatConst.CurrentUser.IsTWArea)
                {
                    if (ChatConst.isNewRobotService)
                    {
                        RobotChatRecordUtil.SaveRobotLogMessage(messageReal, RobotMessageLogType.category.ToString(), robotQuestionQuideInfo, topStartDate, topEndDate, "", ParentWindow);
                    }
                }
            }

        }

        /// <summary>
        /// Shows the reply given when the input matched a transfer keyword, so the UI can offer
        /// moving to a human agent.
        /// </summary>
        private void CreateRobotKeyWordTurnChatServiceMessage(string message, string turnChatServiceType, string turnChatServiceKeyword, string inputContent)
        {
            //生成发送消息对象
            MessageBase mes = new MessageBase(TextChatRecord.RobotSessionId);
            // The sent copy runs the text through RobotAnswerUtils.HandleContent, while the
            // displayed model keeps the raw text at messageReal.Content.
            mes.Content = RobotAnswerUtils.HandleContent(message);
            mes.FromUserJid = TextChatRecord.ToUserJid;
            mes.ToUserJid = TextChatRecord.FromUserJid;
            mes.ToUserName = ChatConst.CurrentUser.UserNickName;
            mes.FromUserName = TextChatRecord.ReceiverInfo.Name;
            mes.ChatSource = MessageCenter.ChatSourceType.ROBOT_TEXT;
            mes.SourceType = MessageCenter.SourceType.LANTAVO;
            mes.IsNeedReceipt = false;

            DisplayMessageModel messageReal = new DisplayMessageModel(false, 0);
            messageReal.RobotInputQuestion = inputContent;  //输入内容
            messageReal.RobotNoAnswerCount = robotNoAnserList.Count;  //转真人计数
            messageReal.showTurnChatSerivceType = turnChatServiceType;  //显示转真人类型，系统设置上，如果都不开启转真人，不显示转真人
            messageReal.showTurnChatSerivceKeyWord = turnChatServiceKeyword;  //显示转真人关键词
            messageReal.isClickTurnChatSerivce = RobotIssueType.Y.ToString();  //点击转真人
            messageReal.Content = message;
            messageReal.DisplayType = DisplayType.Received;
            messageReal.ESMessageType = ESMessageType.TextService;
            messageReal.MessageDisplayType = MessageDisplayType.RobotText;
            messageReal.SendData = mes;

            DisplayMessage(messageReal);
            // Outside CN the message is always stored, since it always uses the robot session. TW
            // with the new robot service also logs it as an ask entry.
            if (!ChatConst.CurrentUser.IsCNArea)
            {
                SaveMessage(mes);
                if (ChatConst.CurrentUser.IsTWArea)
                {
                    if (ChatConst.isNewRobotService)
                    {
                        RobotChatRecordUtil.SaveRobotLogMessage(messageReal, RobotMessageLogType.ask.ToString(), null, "", "", "", ParentWindow);
                    }
                }
            }
        }


        /// <summary>
        /// Turns a displayed robot message into a RobotOperationLogInfo and posts it. The other
        /// logging points in this file call RobotChatRecordUtil.SaveRobotLogMessage, which takes
        /// the same arguments plus the parent window.
        /// </summary>
        private void SaveRobotLogMessage(DisplayMessageModel model,
            string type, RobotQuestionQuideInfo robotQuestionQuideInfo, string topStartDate, string topEndDate, string searchSource)
        {
            RobotOperationLogInfo robotOperationLogInfo = new RobotOperationLogInfo();
            robotOperationLogInfo.applyId = model.SendData.SessionId;
            robotOperationLogInfo.messageId = model.SendData.MessageId;
            robotOperationLogInfo.type = type;
            // Without a guide item, the business, level and click fields are empty strings rather
            // than null.
            robotOperationLogInfo.businessId = robotQuestionQuideInfo != null ? robotQuestionQuideInfo.businessCode : "";
            robotOperationLogInfo.businessName = robotQuestionQuideInfo != null ? robotQuestionQuideInfo.nameShow : "";
            robotOperationLogInfo.level = robotQuestionQuideInfo != null ? robotQuestionQuideInfo.level : "";
            robotOperationLogInfo.clickType = robotQuestionQuideInfo != null ? robotQuestionQuideInfo.clickType : "";
            robotOperationLogInfo.clickContent = robotQuestionQuideInfo != null ? robotQuestionQuideInfo.clickTypeName : "";
            robotOperationLogInfo.startDate = topStartDate;
            robotOperationLogInfo.endDate = topEndDate;
            robotOperationLogInfo.question = model.RobotInputQuestion;
            robotOperationLogInfo.answer = model.SendData.Content;
            robotOperationLogInfo.issue = model.isShowCreateIssue;
            robotOperationLogInfo.clickIssue = model.isClickIssue;
            robotOperationLogInfo.turnReal = model.isShowTurnChatSerivce;
            robotOperationLogInfo.turnRealType = model.showTurnChatSerivceType;
            robotOperationLogInfo.turnRealCount = model.RobotNoAnswerCount;
            robotOperationLogInfo.turnRealKeyword = model.showTurnChatSerivceKeyWord;
            robotOperationLogInfo.clickTurnReal = model.isClickTurnChatSerivce;
            // helpful is set only when the user gave a non-empty rating.
            if (model.RobotHasHelp != null && model.RobotHasHelp != "")
            {
                robotOperationLogInfo.helpful = model.RobotHasHelp;
            }
            // searchSource is recorded only for ask entries that have a non-empty source.
            if (RobotMessageLogType.ask.ToString().Equals(type) && !string.IsNullOrEmpty(searchSource))
            {
                robotOperationLogInfo.searchSource = searchSource;
            }
            if (!string.IsNullOrEmpty(model.isTurnToKnowledgeCenterSearch))
            {
                robotOperationLogInfo.turnToKnowledgeCenterSearch = model.isTurnToKnowledgeCenterSearch;
            }

            Spinner spinner = new Spinner();
            spinner.Owner = ParentWindow;
            new AsyncRequestExecuter<bool?>()
                .UseSpinner(spinner)
                .ConfigureRequest(TextCustomerSrv.RobotOperationLog(robotOperationLogInfo, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(delegate (bool? res)
                {
                    // A response without a value is only logged; the user sees nothing.
                    if (!res.HasValue)
                    {
                        LogHelper.ExceptionLog("Chat", "save Robot Log fail, response is empty", new StackTrace().ToString());
                        return;
                    }
                })
                .Error(delegate (IRestResponse<bool?> response)
                {
                    // Transport errors are logged with the exception, if any, and the raw response
                    // body; no message box is shown.
                    var errorMessage = new StringBuilder();

                    var ex = response.ErrorException;
                    if (ex != null)
                    {
                        errorMessage.AppendLine(ex.ToString());
                    }
                    errorMessage.Append(response.Content);

                    LogHelper.ExceptionLog("Chat", "save Robot Log error.", errorMessage.ToString());
                })
                .Execute();
        }


        /// <summary>
        /// Handles a click on a question guide item and sends the chosen item as the next question.
        /// </summary>
        private void RqqM_RobotQuestionQuideTextClick(object sender, EventArgs e)
        {
            var currentUser = ChatConst.CurrentUser;
            var currentTextChatRecord = TextChatRecord;
            // The first click in robot mode applies for the robot service once per chat record.
            // The flag is set before the call, so later clicks skip it.
            if (!currentTextChatRecord.HasChatWithRobot && TextServiceCommand == MessageCenter.TextServiceStatus.Robot)
            {
                currentTextChatRecord.HasChatWithRobot = true;
                TextCustomerSrv.ApplyRobotService(currentUser.UserId, currentTextChatRecord.RobotSessionId, currentUser.CustomerBasicInfo.ProductInfo.ProductCode, currentUser.AccessToken, currentTextChatRecord.ServiceRegion, currentTextChatRecord.MachineRegion);
            }
            // The sender must be a RobotQuestionQuideControlText, because its guide item and
            // top-level date range are read directly.
            RobotQuestionQuideControlText robotQuestionQuideText = sender as RobotQuestionQuideControlText;
            SendQuestionQuideMessage(robotQuestionQuideText._robotQuestionQuideInfo, robotQuestionQuideText.topParentStartDate, robotQuestionQuideText.topParentEndDate);
        }



        private void btnSubmitIssue_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            openIssueWin();
        }

        private void btnOpenIssueView_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // These three handlers open the issue viewer with different fixed argument strings;
            // the submit handler opens the issue window instead.
            OpenIssueViewerCore(" -ty P -uc Y ");
        }

        private void btnOpenProcessingIssueView_Click(object sender, RoutedEventArgs e)
        {
            OpenIssueViewerCore(" -ty P -st N ");
        }

        private void btnOpenLeaveMessageIssueView_Click(object sender, RoutedEventArgs e)
        {
            OpenIssueViewerCore(" -ty P -lm Y ");
        }


        /// <summary>
        /// 保存聊天记录
        /// </summary>
        private void SaveMessage(MessageBase mes)
        {
            MessageRecord mr = new MessageRecord();
            // The whole MessageBase is serialized as JSON into Content, and Length is that JSON's
            // character count.
            mr.Content = JsonHelper.SerializeObject(mes);
            mr.Length = mr.Content.Length;
            mr.MessageId = mes.MessageId;
            mr.MessageType = ESMessageType.TextService.ToString();//使用与图文同样的消息类型
            mr.Receiver = mes.ToUserId;
            mr.Sender = mes.FromUserId;
            mr.SessionId = mes.SessionId;
            mr.SessionJid = mes.FromUserJid;//这么做是为了区分真人聊天与机器人聊天
            mr.ChatSource = mes.ChatSource;
            mr.ChatSourceId = mes.ChatSourceId;
            mr.State = MessageCenter.MessageStatus.Arrived;

            Spinner spinner = new Spinner();
            spinner.Owner = ParentWindow;
            new AsyncRequestExecuter<SimpleResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(TextCustomerSrv.SaveChatRecord(mr, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(delegate (SimpleResponse res)
                {
                    // A null response or a code other than "200" is only logged.
                    if (res == null)
                    {
                        LogHelper.ExceptionLog("Chat", "save team chat message fail, response is empty", new StackTrace().ToString());
                        return;
                    }

                    string code = res.Code;
                    if (code != "200")
                    {
                        LogHelper.ExceptionLog("Chat", "save team chat message fail, code is " + code, res.ErrMsg);
                    }
                })
                .Error(delegate (IRestResponse<SimpleResponse> response)
                {
                    var errorMessage = new StringBuilder();

                    var ex = response.ErrorException;
                    if (ex != null)
                    {
                        errorMessage.AppendLine(ex.ToString());
                    }
                    errorMessage.Append(response.Content);

                    LogHelper.ExceptionLog("Chat", "save team chat message error.", errorMessage.ToString());

                    // A transport failure is logged and also reported to the user. The general
                    // error text is used when it can be derived, and SaveMessageConnectError
                    // otherwise.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        string s;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out s, TryFindResource("SaveMessage") as string))
                        {
                            s = TryFindResource("SaveMessageConnectError") as string;
                        }
                        ScpMessageBox.Show(s, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// Like SaveMessage but marks the record Unarrive, sets no ChatSource fields, shows no
        /// spinner, and only logs failures, with the message id in each log line.
        /// </summary>
        private void SaveUnarriveTextServiceMessage(MessageCenter.TextServiceMessage mes)
        {
            var mr = new MessageRecord();
            mr.Content = JsonHelper.SerializeObject(mes);
            mr.Length = mr.Content.Length;
            mr.MessageId = mes.MessageId;
            mr.MessageType = ESMessageType.TextService.ToString();//使用与图文同样的消息类型
            mr.Receiver = mes.ToUserId;
            mr.Sender = mes.FromUserId;
            mr.SessionId = mes.SessionId;
            mr.SessionJid = mes.FromUserJid;//这么做是为了区分真人聊天与机器人聊天
            mr.State = MessageCenter.MessageStatus.Unarrive;

            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(TextCustomerSrv.SaveChatRecord(mr, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(delegate (SimpleResponse res)
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog("Chat", mes.MessageId + " save team unarrive message fail, response is empty", new StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    if (code != "200")
                    {
                        LogHelper.ExceptionLog("Chat", mes.MessageId + " save team unarrive message fail, code is " + code, res.ErrMsg);
                    }
                })
                .Error(delegate (IRestResponse<SimpleResponse> response)
                {
                    var errorMessage = new StringBuilder();
                    var ex = response.ErrorException;
                    if (ex != null)
                    {
                        errorMessage.AppendLine(ex.ToString());
                    }
                    errorMessage.Append(response.Content);
                    LogHelper.ExceptionLog("Chat", mes.MessageId + " save team unarrive message error.", errorMessage.ToString());

                })
                .Execute();
        }


        /// <summary>
        /// Logs that the user picked knowledge entry knowledgeBaseId for a query. The model built
        /// here is never displayed or stored as a chat message; it only feeds the kb log.
        /// </summary>
        private void SaveRobotKb(string knowledgeBaseId, string knowledgeBaseSearchText, string knowledgeSubjectText)
        {
            var currentUser = ChatConst.CurrentUser;
            var currentTextChatRecord = TextChatRecord;
            //生成发送消息对象
            MessageBase mes = new MessageBase(currentTextChatRecord.RobotSessionId);
            mes.Content = RobotAnswerUtils.HandleContent(knowledgeBaseId);
            mes.FromUserJid = currentTextChatRecord.ToUserJid;
            mes.ToUserJid = currentTextChatRecord.FromUserJid;
            mes.ToUserName = currentUser.UserNickName;
            mes.FromUserName = currentTextChatRecord.ReceiverInfo.Name;
            mes.ChatSource = MessageCenter.ChatSourceType.ROBOT_TEXT;
            mes.SourceType = MessageCenter.SourceType.LANTAVO;
            mes.IsNeedReceipt = false;

            DisplayMessageModel messageReal = new DisplayMessageModel(false, 0);
            // The subject is appended after an underscore when present: query "printer" with
            // subject "Driver setup" gives "printer_Driver setup", and with no subject just
            // "printer".
            messageReal.RobotInputQuestion = knowledgeBaseSearchText + (string.IsNullOrEmpty(knowledgeSubjectText) ? "" : "_" + knowledgeSubjectText);  //输入的知识库内容
            messageReal.Content = knowledgeBaseId;
            messageReal.KnowledgeBaseId = knowledgeBaseId;
            messageReal.KnowledgeBaseSearchText = knowledgeBaseSearchText + (string.IsNullOrEmpty(knowledgeSubjectText) ? "" : "_" + knowledgeSubjectText);
            messageReal.DisplayType = DisplayType.Received;
            messageReal.ESMessageType = ESMessageType.TextService;
            messageReal.MessageDisplayType = MessageDisplayType.RobotText;
            messageReal.SendData = mes;
            RobotChatRecordUtil.SaveRobotLogMessage(messageReal, RobotMessageLogType.kb.ToString(), null, "", "", "", ParentWindow);
        }



    }
}
