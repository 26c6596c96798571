/*
 * Fetches robot replies for the text chat and shows them in the control, using three back ends: a
 * knowledge-centre service with a separate CN-area call, a ChatFile service, and a streamed
 * IndepthAI search. Each request ends by removing the robot loading message on the UI thread
 * through Dispatcher.Invoke. It then either builds a reply message or passes the question to
 * another robot. ChatFile falls back to the knowledge centre for whitelisted users when its answer
 * is empty, lacks knowledge or fails, and IndepthAI falls back to ChatFile or the knowledge centre
 * when its worker throws. Parsed replies are also kept in _kcReponse and _cfReponse, and the
 * IndepthAI stream shares askSessionId and forceStopFlag with the rest of the control.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

using System.Windows.Threading;

using RestSharp;

using LANTAVO.Common;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core.WorkBench;
using LANTAVO.Desktop.Components.Core.WorkBench.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Document.Business;
using LANTAVO.Desktop.Document.Service;
using LANTAVO.Desktop.Integration.Utility;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.ChatFile;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using LANTAVO.Desktop.RestfulService.Customer;
using LANTAVO.Desktop.RestfulService.Customer.Chat.Activate;
using LANTAVO.Desktop.RestfulService.Customer.Chat.Call;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.MessageCenter;
using LANTAVO.Desktop.RestfulService.ProDocuments;
using LANTAVO.Desktop.RestfulService.Product.Model;
using LANTAVO.Desktop.Utility.Config;
using static LANTAVO.Desktop.RestfulService.ProDocuments.DownloadDocument;
using System.Text.RegularExpressions;
using SCP.Encryption.SM4;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// TextServiceChatControl.xaml 的交互逻辑
    /// </summary>
    public partial class TextServiceChatControl : UserControl
    {
        /// <summary>
        /// 使用知识库机器人，获取回复
        /// </summary>
        /// <param name="content"></param>
        /// <param name="isTurnToSearch"></param>
        private void GetRobotMessage_KnowledgeCenter(String content, bool isTurnToSearch = false)
        {
            try
            {
                // The session comes from Client.Instance when it exists, otherwise from the
                // environment's CurrentUser entry. Its product code, language, user id and token
                // feed the request and the robot-service registration below.
                UserSession currentUser = Client.Instance == null ? Environment.Instance.GetCurrent("CurrentUser") as UserSession : Client.Instance.User;
                // Stays null unless a code "0" reply is parsed, so both failure paths below hand
                // null to CreateKnowledgeCenterRobotMessage.
                KnowledgeCenterRobotReponse kcRobotRes = null;
                // The request uses the record's RobotSessionId and ServiceRegion with source
                // "robot". The first callback receives a result with Code, Data and ErrMsg. The
                // second receives a response whose ErrorException is logged.
                this.KnowledgeRobotServices.GetTextRobotReplyForClient(this.TextChatRecord.RobotSessionId, currentUser.CustomerBasicInfo.ProductInfo.ProductCode, currentUser.Language, this.TextChatRecord.ServiceRegion, content, "robot", res =>
                {
                    var c = this.TextChatRecord;
                    var sessionId = c.RobotSessionId;

                    // Runs only on the first reply for this record, and only while no text service
                    // command is set. HasChatWithRobot is set right after, so later replies skip
                    // the registration.
                    if (!this.TextChatRecord.HasChatWithRobot && this.TextServiceCommand == TextServiceStatus.None) this.TextCustomerSrv.ApplyRobotService(currentUser.UserId, sessionId, currentUser.CustomerBasicInfo.ProductInfo.ProductCode, currentUser.AccessToken, this.TextChatRecord.ServiceRegion, this.TextChatRecord.MachineRegion);
                    // Set even when Code is not "0", so a failed reply still counts as having
                    // chatted with the robot. The second callback never sets it.
                    c.HasChatWithRobot = true;

                    if (res.Code == "0")
                    {
                        // Data is serialized back to JSON and then deserialized into the typed
                        // reply, which turns the loosely typed payload into
                        // KnowledgeCenterRobotReponse. The same object is stored in _kcReponse.
                        this._kcReponse = kcRobotRes = JsonHelper.DeserializeJsonToObject<KnowledgeCenterRobotReponse>(JsonHelper.SerializeObject(res.Data, true), false);

                        // Both UI steps are marshaled to the UI thread, and in this order, so the
                        // loading placeholder is gone before the reply message is added.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.RemoveRobotLoadingMessage();
                            this.CreateKnowledgeCenterRobotMessage(kcRobotRes, content, isTurnToSearch);
                        }));
                    }
                    else
                    {
                        // A non-zero code is logged with ErrMsg and still produces a reply
                        // message, built from the null result.
                        LogHelper.ExceptionLog("Chat", $"get robot fail, code is {res.Code}", res.ErrMsg);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.RemoveRobotLoadingMessage();
                            this.CreateKnowledgeCenterRobotMessage(kcRobotRes, content, isTurnToSearch);
                        }));
                    }
                }, response =>
                {
                    // Only fixed text and the exception are logged. The loading message is still
                    // removed, and a reply message is built from null.
                    StringBuilder sb = new StringBuilder();
                    sb.Append("get robot fail");
                    LogHelper.ExceptionLog("Chat", sb.ToString(), response.ErrorException);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.RemoveRobotLoadingMessage();
                        this.CreateKnowledgeCenterRobotMessage(kcRobotRes, content, isTurnToSearch);
                    }));
                });
            }
            catch (Exception e)
            {
                // Catches exceptions raised while building or sending the request, such as a
                // session without product info. Only the message is logged, and the loading
                // message is left in place.
                LogHelper.ExceptionLog("Chat", "get robot fail", e.Message);
            }
        }

        /// <summary>
        /// 使用知识库机器人(cn区)，获取回复
        /// </summary>
        /// <param name="content"></param>
        /// <param name="isTurnToSearch"></param>
        private void GetCNRobotMessage_KnowledgeCenter(String content, bool isTurnToSearch = false)
        {
            try
            {
                UserSession currentUser = Client.Instance == null ? Environment.Instance.GetCurrent("CurrentUser") as UserSession : Client.Instance.User;
                KnowledgeCenterRobotReponse kcRobotRes = null;
                // Same flow as GetRobotMessage_KnowledgeCenter, except that the request goes
                // through GetCNTextRobotReplyForClient. Session marking, parsing and rendering are
                // identical.
                this.KnowledgeRobotServices.GetCNTextRobotReplyForClient(this.TextChatRecord.RobotSessionId, currentUser.CustomerBasicInfo.ProductInfo.ProductCode, currentUser.Language, this.TextChatRecord.ServiceRegion, content, "robot", res =>
                {
                    var c = this.TextChatRecord;
                    var sessionId = c.RobotSessionId;

                    // As in the non-CN method, robot service is applied for only on the record's
                    // first reply, and only while no text service command is set.
                    if (!this.TextChatRecord.HasChatWithRobot && this.TextServiceCommand == TextServiceStatus.None) this.TextCustomerSrv.ApplyRobotService(currentUser.UserId, sessionId, currentUser.CustomerBasicInfo.ProductInfo.ProductCode, currentUser.AccessToken, this.TextChatRecord.ServiceRegion, this.TextChatRecord.MachineRegion);
                    c.HasChatWithRobot = true;

                    if (res.Code == "0")
                    {
                        // Converted through a JSON round trip into the typed reply and also kept
                        // in _kcReponse. On a non-zero code or a failed request, kcRobotRes stays
                        // null.
                        this._kcReponse = kcRobotRes = JsonHelper.DeserializeJsonToObject<KnowledgeCenterRobotReponse>(JsonHelper.SerializeObject(res.Data, true), false);

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.RemoveRobotLoadingMessage();
                            this.CreateKnowledgeCenterRobotMessage(kcRobotRes, content, isTurnToSearch);
                        }));
                    }
                    else
                    {
                        LogHelper.ExceptionLog("Chat", $"get robot fail, code is {res.Code}", res.ErrMsg);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.RemoveRobotLoadingMessage();
                            this.CreateKnowledgeCenterRobotMessage(kcRobotRes, content, isTurnToSearch);
                        }));
                    }
                }, response =>
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("get robot fail");
                    LogHelper.ExceptionLog("Chat", sb.ToString(), response.ErrorException);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.RemoveRobotLoadingMessage();
                        this.CreateKnowledgeCenterRobotMessage(kcRobotRes, content, isTurnToSearch);
                    }));
                });
            }
            catch (Exception e)
            {
                // Covers only exceptions thrown while starting the CN request, and it leaves the
                // loading message showing.
                LogHelper.ExceptionLog("Chat", "get robot fail", e.Message);
            }
        }

        /// <summary>
        /// 使用ChatFile机器人， 获取回复
        /// </summary>
        /// <param name="content"></param>
        /// <param name="isTurnToSearch"></param>
        private void GetRobotMessage_ChatFile(String content, bool isTurnToSearch = false)
        {
            try
            {
                UserSession currentUser = Client.Instance == null ? Environment.Instance.GetCurrent("CurrentUser") as UserSession : Client.Instance.User;
                // Shared by every branch below. It stays null unless a code "0" reply was parsed,
                // so the non-whitelist failure branches render from null.
                ChatFileReponse cfRobotRes = null;
                // Unlike the knowledge-centre calls, this request also carries the user's access
                // token.
                this.KnowledgeRobotServices.GetChatFileRobotReply(this.TextChatRecord.RobotSessionId, currentUser.CustomerBasicInfo.ProductInfo.ProductCode, currentUser.Language, this.TextChatRecord.ServiceRegion, currentUser.AccessToken, content, "robot", res =>
                {
                    var c = this.TextChatRecord;
                    var sessionId = c.RobotSessionId;

                    // Same one-time robot-service registration as the knowledge-centre methods,
                    // guarded by HasChatWithRobot and an unset text service command.
                    if (!this.TextChatRecord.HasChatWithRobot && this.TextServiceCommand == TextServiceStatus.None) this.TextCustomerSrv.ApplyRobotService(currentUser.UserId, sessionId, currentUser.CustomerBasicInfo.ProductInfo.ProductCode, currentUser.AccessToken, this.TextChatRecord.ServiceRegion, this.TextChatRecord.MachineRegion);
                    c.HasChatWithRobot = true;

                    if (res.Code == "0")
                    {
                        // Parsed the same way as the knowledge-centre reply. _cfReponse and
                        // cfRobotRes then point at the same object, so a field set through either
                        // name changes both.
                        this._cfReponse = cfRobotRes = JsonHelper.DeserializeJsonToObject<ChatFileReponse>(JsonHelper.SerializeObject(res.Data, true), false);
                        // An empty answer sends whitelisted users on to the knowledge centre.
                        // Other users get the ChatFile message with its empty answer.
                        if (string.IsNullOrEmpty(this._cfReponse.answer))
                        {
                            LogHelper.OperationLog("Chat", $"get chatfile robot answer is invaild.");
                            if (ChatConst.IsRobotWhitelist)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.RemoveRobotLoadingMessage();
                                    // The knowledge-centre call is picked from IsCNArea, and
                                    // isTurnToSearch is passed as true whatever this call
                                    // received. The new request is started from inside the
                                    // UI-thread delegate.
                                    if (!ChatConst.CurrentUser.IsCNArea)
                                    {
                                        this.GetRobotMessage_KnowledgeCenter(content, true);
                                    }
                                    else
                                    {
                                        this.GetCNRobotMessage_KnowledgeCenter(content, true);
                                    }
                                }));
                            }
                            else
                            {

                                // In each branch that renders a parsed reply, query_content is set
                                // to the user's question before rendering.
                                this._cfReponse.query_content = cfRobotRes.query_content = content;
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.RemoveRobotLoadingMessage();
                                    this.CreateChatFileRobotMessage(cfRobotRes, content, isTurnToSearch);
                                }));
                            }

                        }
                        else if (this.checkInvalidKnowledgeNo)
                        {
                            // Reached only when the answer is non-empty and
                            // checkInvalidKnowledgeNo is set. It looks for at least one knowledge
                            // item with a non-empty original subject.
                            bool hasChatfileKnowledge = false;
                            // The return inside the lambda only ends that item's call, so every
                            // item is visited. Once the flag is true it stays true, so the result
                            // is the same.
                            this._cfReponse.knowledgeList.ForEach(x =>
                            {
                                if (x.original_knowledge_subject != null && !string.IsNullOrEmpty(x.original_knowledge_subject))
                                {
                                    hasChatfileKnowledge = true;
                                    return;
                                }
                            });
                            // With at least one subject present, the answer is shown unchanged.
                            if (hasChatfileKnowledge)
                            {
                                this._cfReponse.query_content = cfRobotRes.query_content = content;
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.RemoveRobotLoadingMessage();
                                    this.CreateChatFileRobotMessage(cfRobotRes, content, isTurnToSearch);
                                }));
                            }
                            else
                            {
                                LogHelper.OperationLog("Chat", $"get chatfile knowledge is invaild.");
                                // No item has a subject, so this is treated like an empty answer.
                                // Whitelisted users fall back to the knowledge centre with
                                // isTurnToSearch set to true.
                                if (ChatConst.IsRobotWhitelist)
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        this.RemoveRobotLoadingMessage();
                                        if (!ChatConst.CurrentUser.IsCNArea)
                                        {
                                            this.GetRobotMessage_KnowledgeCenter(content, true);
                                        }
                                        else
                                        {
                                            this.GetCNRobotMessage_KnowledgeCenter(content, true);
                                        }
                                    }));
                                }
                                else
                                {
                                    // Non-whitelisted users get the ChatFile message with answer
                                    // cleared to an empty string.
                                    this._cfReponse.query_content = cfRobotRes.query_content = content;
                                    this._cfReponse.answer = cfRobotRes.answer = "";
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        this.RemoveRobotLoadingMessage();
                                        this.CreateChatFileRobotMessage(cfRobotRes, content, isTurnToSearch);
                                    }));
                                }
                            }
                        }
                        else
                        {
                            // With the knowledge check off, any non-empty answer is rendered
                            // directly.
                            this._cfReponse.query_content = cfRobotRes.query_content = content;
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.RemoveRobotLoadingMessage();
                                this.CreateChatFileRobotMessage(cfRobotRes, content, isTurnToSearch);
                            }));
                        }


                    }
                    else
                    {
                        // Non-zero codes take the same split as an empty answer. Whitelisted users
                        // fall back to the knowledge centre, and others get a ChatFile message
                        // built from the null result.
                        LogHelper.ExceptionLog("Chat", $"get robot fail, code is {res.Code}", res.ErrMsg);
                        if (ChatConst.IsRobotWhitelist)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.RemoveRobotLoadingMessage();
                                if (!ChatConst.CurrentUser.IsCNArea)
                                {
                                    this.GetRobotMessage_KnowledgeCenter(content, true);
                                }
                                else
                                {
                                    this.GetCNRobotMessage_KnowledgeCenter(content, true);
                                }
                            }));
                        }
                        else
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.RemoveRobotLoadingMessage();
                                this.CreateChatFileRobotMessage(cfRobotRes, content, isTurnToSearch);
                            }));
                        }

                    }
                }, response =>
                {
                    // A failed request is logged with its exception and then takes the same
                    // whitelist split as a non-zero code.
                    StringBuilder sb = new StringBuilder();
                    sb.Append("get chatfile robot fail");
                    LogHelper.ExceptionLog("Chat", sb.ToString(), response.ErrorException);
                    if (ChatConst.IsRobotWhitelist)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.RemoveRobotLoadingMessage();
                            if (!ChatConst.CurrentUser.IsCNArea)
                            {
                                this.GetRobotMessage_KnowledgeCenter(content, true);
                            }
                            else
                            {
                                this.GetCNRobotMessage_KnowledgeCenter(content, true);
                            }
                        }));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.RemoveRobotLoadingMessage();
                            this.CreateChatFileRobotMessage(cfRobotRes, content, isTurnToSearch);
                        }));
                    }

                });
            }
            catch (Exception e)
            {
                // Only the exception message is logged. Nothing here removes the loading message.
                LogHelper.ExceptionLog("Chat", "get robot fail", e.Message);
            }
        }


        /// <summary>
        /// 使用IndepthAI robot机器人，获取回复
        /// </summary>
        /// <param name="content"></param>
        private void GetRobotMessage_Indepth(String content)
        {
            // Read on the calling thread and captured by the worker, so the whole stream uses this
            // session object. The region comes from the session, not from the chat record.
            UserSession currentUser = Client.Instance == null ? Environment.Instance.GetCurrent("CurrentUser") as UserSession : Client.Instance.User;

            // The streaming call runs on a thread-pool thread. Every UI change goes through
            // Dispatcher.Invoke, which waits for the UI thread, so chunks are handled one at a
            // time in arrival order, and the stream state below is read and written inside those
            // delegates.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Id of the robot message created for this reply. It is null until the first
                // visible text, and it decides between creating and updating a message, and
                // whether the catch shows an error.
                string messageId = null;
                try
                {
                    String productCode = currentUser.CustomerBasicInfo.ProductInfo.ProductCode;
                    string serviceRegion = currentUser.ServiceRegion;

                    // The request body names "indepthAI" as the AI source and "robot" as the
                    // source, along with the question, language, product code and region.
                    string pms = JsonHelper.SerializeObject(new LANTAVO.Desktop.RestfulService.StreamReply.Model.IndepthAiRequest
                    {
                        searchContent = content,
                        lang = currentUser.Language,
                        productCode = productCode,
                        serviceRegion = serviceRegion,
                        aiSource = "indepthAI",
                        source = "robot",                       
                    }, true);

                    // State for one reply. resultContent holds all answer text so far,
                    // noAnswerContent holds answer text held back before the no-answer check,
                    // thinkContent holds the buffered opening or reasoning text, and aiKbStr
                    // collects chunks kept out of display.
                    string resultContent = "";
                    string noAnswerContent = "";
                    string thinkContent = "";
                    string aiKbStr = "";
                    // Answer text is held until its trimmed length reaches five characters, the
                    // length of the no-answer marker tested below. After that check it is set to
                    // -1.
                    int baseLength = 5;
                    bool noAnswerFound = false;
                    // The opening text is buffered until it has eight trimmed characters, enough
                    // to test for a leading seven-character <think> tag; -1 means that test is
                    // done. isThinkOpen is true while inside a think block.
                    int thinklength = 8;
                    bool isThinkOpen = false;

                    // askSessionId is sent with the request. The first callback receives each
                    // streamed chunk as a JSON string.
                    StreamReplySrv.IndepthAiSearch(ChatConst.CurrentUser.AccessToken, askSessionId, pms, (dataStr) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                LANTAVO.Desktop.RestfulService.StreamReply.Model.StreamDataVO data = JsonHelper.DeserializeJsonToObject<LANTAVO.Desktop.RestfulService.StreamReply.Model.StreamDataVO>(dataStr);
                                // A non-empty SessionId from the server replaces askSessionId when
                                // it differs, so the next request sends it. An equal id is left
                                // unchanged.
                                if (data != null && !string.IsNullOrEmpty(data.SessionId))
                                {
                                    if (!string.IsNullOrEmpty(this.askSessionId) && string.Equals(this.askSessionId, data.SessionId))
                                    {
                                        //当前并发
                                    }
                                    else
                                    {
                                        this.askSessionId = data.SessionId;
                                    }
                                }
                                // Once the no-answer marker has been seen, every later chunk is
                                // ignored.
                                if (!noAnswerFound)
                                {
                                    if (data != null && data.Action == "answer")
                                    {
                                        string ret = "";
                                        if (data.Message != null)
                                        {

                                            // All three <br> spellings become newlines before any
                                            // length or tag test.
                                            ret = data.Message.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                            // Outside the CN region, chunks whose MessageSource is
                                            // text_reply go into aiKbStr and skip the think and
                                            // answer handling below.
                                            if (!"CN".Equals(serviceRegion) && data != null && data.MessageSource != null
                                                && "text_reply".Equals(data.MessageSource))
                                            {
                                                aiKbStr += ret;
                                            }
                                            else
                                            {
                                                // Think detection. Chunks "<th" then "ink>Let" give
                                                // trimmed lengths 3, which is buffered, and then 10,
                                                // which starts with <think>, so think mode opens
                                                // with thinkContent "Let". Plain chunks "Hel" and
                                                // "lo world" reach 11 without the tag and are
                                                // released as answer text "Hello world".
                                                if (!isThinkOpen && thinklength != -1)
                                                {

                                                    if ((thinkContent + ret).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n").Trim().Length >= thinklength)
                                                    {
                                                        //判断思考内容
                                                        if ((thinkContent + ret).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n").Trim().StartsWith("<think>"))
                                                        {
                                                            // The tag is stripped from the buffer. Setting
                                                            // thinklength to -1 and isThinkOpen to true sends
                                                            // later chunks to the inside-think branch.
                                                            thinkContent += ret.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n"); ;
                                                            thinkContent = thinkContent.Replace("<think>", "");
                                                            thinklength = -1;
                                                            isThinkOpen = true;
                                                            if (messageId == null)
                                                            {
                                                                this.RemoveRobotLoadingMessage();
                                                                // Newline runs are squeezed: a single newline is
                                                                // dropped, and a run of two or more becomes one. For
                                                                // example, "a\nb\n\nc" becomes "ab\nc".
                                                                thinkContent = Regex.Replace(thinkContent, @"\n+", m => { return m.Value.Length == 1 ? "" : "\n"; });
                                                                this.CreateIndepthAiRobotMessage(thinkContent, content, false, out messageId, true);
                                                            }
                                                            else
                                                            {
                                                                // Finds the message created earlier for this reply
                                                                // by its MessageId. If it is no longer in
                                                                // _robotControls, the update is skipped.
                                                                var robot = this._robotControls.FirstOrDefault(c => c.MessageEntity.SendData.MessageId == messageId);
                                                                if (robot != null)
                                                                {
                                                                    thinkContent = Regex.Replace(thinkContent, @"\n+", m => { return m.Value.Length == 1 ? "" : "\n"; });
                                                                    robot.SetIndepthAiRobotThinkContent(thinkContent, false);
                                                                    this.scrollViewer.ScrollToEnd();
                                                                }

                                                            }
                                                            // Returns so the opening chunk is not also handled
                                                            // as answer text.
                                                            return;
                                                        }
                                                        else
                                                        {
                                                            // No tag was found: detection ends, and the buffered
                                                            // text is put in front of the current chunk so none
                                                            // of it is lost.
                                                            thinklength = -1;
                                                            ret = (thinkContent + ret).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n"); ;
                                                        }


                                                    }
                                                    else
                                                    {
                                                        //继续缓冲
                                                        thinkContent += ret.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n"); ;
                                                        // Still under eight characters, so the chunk is kept
                                                        // in thinkContent and nothing is shown yet.
                                                        return;
                                                    }
                                                }
                                                else if (isThinkOpen)
                                                {
                                                    //思考内容
                                                    if ((thinkContent + ret).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n").Trim().Contains("</think>"))
                                                    {
                                                        // The closing tag may come with answer text after
                                                        // it, so the whole chunk is appended before
                                                        // splitting.
                                                        thinkContent += ret.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                        // The accumulated think text is split at the closing
                                                        // tag. thinks[0] is the reasoning, and thinks[1],
                                                        // when present, is answer text that arrived in the
                                                        // same chunk. Empty pieces are kept, so an empty
                                                        // think block leaves the answer text in thinks[1].
                                                        var thinks = thinkContent.Split(new string[] { "</think>" }, StringSplitOptions.None);
                                                        thinkContent = thinks[0];
                                                        // Only the current chunk, with its closing tag
                                                        // removed, is shown as the last piece of think text.
                                                        if (messageId == null)
                                                        {
                                                            this.RemoveRobotLoadingMessage();
                                                            ret = Regex.Replace(ret, @"\n+", m => { return m.Value.Length == 1 ? "" : "\n"; });
                                                            this.CreateIndepthAiRobotMessage(ret.Replace("</think>", ""), content, false, out messageId, true);
                                                        }
                                                        else
                                                        {
                                                            var robot = this._robotControls.FirstOrDefault(c => c.MessageEntity.SendData.MessageId == messageId);
                                                            if (robot != null)
                                                            {
                                                                ret = Regex.Replace(ret, @"\n+", m => { return m.Value.Length == 1 ? "" : "\n"; });
                                                                // true is passed only here, when the closing tag has
                                                                // arrived. Updates made while the block is open pass
                                                                // false.
                                                                robot.SetIndepthAiRobotThinkContent(ret.Replace("</think>", ""), true);
                                                                this.scrollViewer.ScrollToEnd();
                                                            }

                                                        }
                                                        // Text after the closing tag becomes ret. With the
                                                        // block closed, it goes on to the answer handling
                                                        // below.
                                                        ret = thinks.Length > 1 ? thinks[1] : "";
                                                        isThinkOpen = false;
                                                    }
                                                    else
                                                    {
                                                        // Inside an open block, each chunk is appended to
                                                        // thinkContent, and only the chunk itself is sent to
                                                        // an existing message.
                                                        thinkContent += ret.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n"); ;
                                                        if (messageId == null)
                                                        {
                                                            this.RemoveRobotLoadingMessage();
                                                            ret = Regex.Replace(ret, @"\n+", m => { return m.Value.Length == 1 ? "" : "\n"; });
                                                            this.CreateIndepthAiRobotMessage(ret, content, false, out messageId, true);
                                                        }
                                                        else
                                                        {
                                                            var robot = this._robotControls.FirstOrDefault(c => c.MessageEntity.SendData.MessageId == messageId);
                                                            if (robot != null)
                                                            {
                                                                ret = Regex.Replace(ret, @"\n+", m => { return m.Value.Length == 1 ? "" : "\n"; });
                                                                robot.SetIndepthAiRobotThinkContent(ret, false);
                                                                this.scrollViewer.ScrollToEnd();
                                                            }

                                                        }

                                                        // Think chunks never reach the answer text.
                                                        return;
                                                    }
                                                }

                                                // resultContent accumulates the full answer and is
                                                // what the message entity finally stores.
                                                resultContent += ret;
                                                resultContent = resultContent.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                // While the check is pending, chunks are held in
                                                // noAnswerContent. For example, "Hi" (2 characters)
                                                // is held; " there" raises the total to 8, the check
                                                // runs, and ret becomes "Hi there", so the held text
                                                // appears with it.
                                                if (baseLength != -1)
                                                {
                                                    if (baseLength == -1 || resultContent.Trim().Length < baseLength)
                                                    {
                                                        noAnswerContent += ret;
                                                        noAnswerContent = noAnswerContent.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        baseLength = -1;
                                                        // A reply starting with the fixed no-answer marker
                                                        // is dropped entirely. noAnswerFound then blocks the
                                                        // rest of the stream.
                                                        if (resultContent.Trim().StartsWith("找不到答案"))
                                                        {
                                                            resultContent = "";
                                                            noAnswerFound = true;
                                                            return;
                                                        }
                                                        ret = noAnswerContent + ret;
                                                        ret = ret.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                                                    }

                                                }
                                                // The first visible answer creates the message from
                                                // the full text. Later chunks update that same
                                                // message.
                                                if (!string.IsNullOrEmpty(resultContent))
                                                {
                                                    if (messageId == null)
                                                    {
                                                        this.RemoveRobotLoadingMessage();
                                                        this.CreateIndepthAiRobotMessage(resultContent, content, false, out messageId);
                                                    }
                                                    else
                                                    {
                                                        var robot = this._robotControls.FirstOrDefault(c => c.MessageEntity.SendData.MessageId == messageId);
                                                        if (robot != null)
                                                        {
                                                            // The entity and its SendData both get the full
                                                            // text. SetIndepthAiRobotContent receives only ret,
                                                            // which is the new chunk or the released held-back
                                                            // text.
                                                            robot.MessageEntity.SendData.Content = resultContent;
                                                            robot.MessageEntity.Content = resultContent;
                                                            robot.SetIndepthAiRobotContent(ret);

                                                            this.scrollViewer.ScrollToEnd();

                                                        }

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }



                            }

                            catch (Exception ex)
                            {
                                // Errors while handling one chunk are logged here and are not
                                // passed back to the stream callback.
                                LogHelper.ExceptionLog("Chat", "get IndepthAi robot answer fail ", ex.Message);
                            }
                        }));
                    }, (res) =>
                    {
                    }, () =>
                    {
                        // Returns the current forceStopFlag each time the stream service calls it.
                        return this.forceStopFlag;
                    });

                    // A reply that ended while still held back for the think check is shown as answer text.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // For example, a whole reply of "OK" never reaches eight characters, so
                        // nothing was shown. Here it is appended to resultContent and shown,
                        // unless it starts with the no-answer marker.
                        if (!noAnswerFound && !isThinkOpen && thinklength != -1 && messageId == null && !string.IsNullOrEmpty(thinkContent.Trim()))
                        {
                            thinklength = -1;
                            resultContent = (resultContent + thinkContent).Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");
                            if (!resultContent.Trim().StartsWith("找不到答案"))
                            {
                                this.RemoveRobotLoadingMessage();
                                this.CreateIndepthAiRobotMessage(resultContent, content, false, out messageId);
                            }
                        }
                    }));
            }
            catch (Exception e)
            {
                // Clearing askSessionId makes the next IndepthAI request start without the failed
                // session.
                this.askSessionId = null;
                LogHelper.ExceptionLog("Chat", "get IndepthAi robot error", e.Message);
                // If part of the reply was already shown, an error message is added after it.
                if (messageId != null)
                {

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.RemoveRobotLoadingMessage();
                        this.CreateRobotMessageError();
                    }));

                }
                // The question is then passed on: to ChatFile when that robot is enabled,
                // otherwise to the knowledge centre for whitelisted users, and otherwise an error
                // message is shown. Each fallback passes isTurnToSearch as true.
                if (ChatConst.isChatFileRobot)
                {

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.GetRobotMessage_ChatFile(content, true);
                    }));
                }
                else if (ChatConst.IsRobotWhitelist)
                {
                    // The knowledge-centre call is chosen from IsCNArea and started on the UI
                    // thread.
                    this.Dispatcher.Invoke(new Action(() =>
                    {

                        if (!ChatConst.CurrentUser.IsCNArea)
                        {
                            this.GetRobotMessage_KnowledgeCenter(content, true);
                        }
                        else
                        {
                            this.GetCNRobotMessage_KnowledgeCenter(content, true);
                        }

                    }));
                }
                else
                {
                    // With no fallback robot, the loading message is replaced by an error message.
                    this.Dispatcher.Invoke(new Action(() =>
                    {

                        this.RemoveRobotLoadingMessage();
                        this.CreateRobotMessageError();
                    }));
                }
            }
            });
        }
    }
}
