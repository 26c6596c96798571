/*
 * Handles the robot side of the text-service chat control. It sends the plan message, passes what
 * the user typed to one of three robot back ends, and turns their replies into chat messages. The
 * CN chatbot path runs on a background task and returns to the dispatcher. The knowledge-center
 * and chat-file paths go through AsyncRequestExecuter and build their robot messages on the UI
 * thread. Replies are kept in _kcReponse and _cfReponse, so a later number picks an entry of the
 * last reply instead of starting a new query, and Q or q calls turnChatService.
 * RobotServiceStarted marks the record on the first reply, and TurnToKnowledgeCenter passes a
 * chat-file miss from a whitelisted customer on to the knowledge-center robot.
 */
using Aliyun.Acs.Chatbot.Model.V20171011;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Profile;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBase;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class TextServiceChatControl : UserControl
    {
        /// <summary>
        /// 推送DMP方案消息
        /// </summary>
        private void SendDmpPlanTextMessage()
        {
            long dmpPlanId = -1;
            // dmpPlanMessage starts as the fallback resource text and is shared by every closure
            // below. Each failure path resets it to that fallback, and only a plan with a
            // non-blank popup title replaces it.
            var dmpPlanMessage = this.TryFindResource("DmpPlanTextMessage01") as string;

            // A DmpPlanId that is null, empty or not a long, such as "abc", skips the request, and
            // the fallback text is sent at once in the else branch.
            if (long.TryParse(this._textChatRecord.DmpPlanId, out dmpPlanId))
            {
                // The plan is fetched with the current session's Eid, Sid and Token. The result is
                // sent from the finally handler, not from the response handler, so success and
                // failure go through the same blank check.
                new AsyncRequestExecuter<ResponseBaseV2>()
                    .ConfigureRequest(this.DmpPlanSrv.GetDmpPlanInfo(dmpPlanId, UserSession.Current.Eid, UserSession.Current.Sid, UserSession.Current.Token))
                    .UseResponseHander(res =>
                    {
                        if (res == null)
                        {
                            LogHelper.ExceptionLog("Chat", "get dmpPlan error", "response is empty.");
                            dmpPlanMessage = this.TryFindResource("DmpPlanTextMessage01") as string;
                            return;
                        }

                        if (res.Code != "0")
                        {
                            LogHelper.ExceptionLog("Chat", "get dmpPlan error", res.ErrMsg);
                            dmpPlanMessage = this.TryFindResource("DmpPlanTextMessage01") as string;
                            return;
                        }

                        object obj = res.Data;
                        if (obj == null)
                        {
                            LogHelper.ExceptionLog("Chat", "get dmpPlan data info is null", res.ErrMsg);
                            dmpPlanMessage = this.TryFindResource("DmpPlanTextMessage01") as string;
                            return;
                        }

                        // Data is an untyped object. Serializing it to JSON and deserializing into
                        // DmpPlan converts it to the typed model.
                        RestfulService.DmpPlan.DmpPlan dmpPlanInfo = JsonHelper.DeserializeJsonToObject<RestfulService.DmpPlan.DmpPlan>(JsonHelper.SerializeObject(obj), false);
                        if (dmpPlanInfo == null || dmpPlanInfo.dmpPlanTriggerPopup == null)
                        {
                            LogHelper.ExceptionLog("Chat", "get dmpPlanInfo or dmpPlanTriggerPopup data is null", res.ErrMsg);
                            dmpPlanMessage = this.TryFindResource("DmpPlanTextMessage01") as string;
                            return;
                        }

                        if (string.IsNullOrWhiteSpace(dmpPlanInfo.dmpPlanTriggerPopup.title))
                        {
                            LogHelper.ExceptionLog("Chat", "get dmpPlanTriggerPopup title is null or empty", res.ErrMsg);
                            dmpPlanMessage = this.TryFindResource("DmpPlanTextMessage01") as string;
                            return;
                        }

                        // On success the text is the DmpPlanTextMessage resource followed directly
                        // by the popup title, with nothing added between them.
                        dmpPlanMessage = this.TryFindResource("DmpPlanTextMessage") as string + dmpPlanInfo.dmpPlanTriggerPopup.title;
                    })
                    .Error(response =>
                    {
                        // The exception, when there is one, and the raw response content are
                        // joined into one log entry.
                        StringBuilder exceptionMessage = new StringBuilder();
                        Exception exception = response.ErrorException;
                        if (exception != null)
                        {
                            exceptionMessage.Append(exception);
                        }

                        exceptionMessage.Append(response.Content);
                        LogHelper.ExceptionLog("Chat", "get dmpPlan error", exceptionMessage.ToString());
                        dmpPlanMessage = this.TryFindResource("DmpPlanTextMessage01") as string;
                    })
                    .SetFinallyHandler(() =>
                    {
                        // The second check rejects whitespace-only text. For example, "  " passes
                        // IsNullOrEmpty but trims to empty, so nothing is sent. A missing resource
                        // (null) is not sent either.
                        if (!string.IsNullOrEmpty(dmpPlanMessage)
                        && !string.IsNullOrEmpty(dmpPlanMessage.Trim()))
                        {
                            SendMessage(dmpPlanMessage);
                        }
                    })
                    .Execute();
            }
            else
            {
                // This is the same blank check as the finally handler. It runs directly here
                // because no request is made.
                dmpPlanMessage = this.TryFindResource("DmpPlanTextMessage01") as string;
                if (!string.IsNullOrEmpty(dmpPlanMessage)
                && !string.IsNullOrEmpty(dmpPlanMessage.Trim()))
                {
                    SendMessage(dmpPlanMessage);
                }
            }
        }

        /// <summary>
        /// Shows the loading message on the calling thread. Everything after that runs on a
        /// background task, which returns to the dispatcher to replace the loading message with the
        /// reply.
        /// </summary>
        private void GetCNRobotMessage(string content)
        {
            DisplayRobotLoadingMessage();
            Task.Factory.StartNew(() =>
            {
                // GetKnowledgeBase runs first on the same task, so the chat request waits for it.
                // An exception from it faults the task and ends in the continuation below.
                GetKnowledgeBase(content);
                // A new client is built for every question, from the REGION_CN_SH region and the
                // AK/AKS pair.
                IAcsClient acsClient = new DefaultAcsClient(DefaultProfile.GetProfile(REGION_CN_SH, AK, AKS));
                ChatRequest chatRequest = new ChatRequest
                {
                    Utterance = content
                };

                var productBasicInfo = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo;
                string productCode = productBasicInfo.ProductCode;
                // The instance is CHATBOT_E10 by default. It is CHATBOT_YIZHU only when the
                // customer's product code is exactly "41".
                chatRequest.InstanceId = CHATBOT_E10;
                if ("41".Equals(productCode))
                {
                    chatRequest.InstanceId = CHATBOT_YIZHU;
                }

                // failed marks the cases that end in TransferMethodMessage. A null response leaves
                // failed false and reply empty, so an empty robot message is shown.
                bool failed = false;
                var reply = string.Empty;
                try
                {
                    ChatResponse response = acsClient.GetAcsResponse(chatRequest);
                    if (response != null)
                    {
                        // Only the first message of the response is read. An empty Messages array
                        // throws here with an exception type that is not caught below, so the task
                        // faults and the continuation shows the transfer message.
                        switch (response.Messages[0].Type)
                        {
                            case "Text":
                                // An AnswerSource of "NO_ANSWER" means the text is not used, and
                                // the NotClearAnswer resource is shown instead.
                                if (!"NO_ANSWER".Equals(response.Messages[0].Text.AnswerSource))
                                {
                                    reply = response.Messages[0].Text.Content;
                                }
                                else
                                {
                                    reply = this.TryFindResource("NotClearAnswer") as string;
                                }
                                break;

                            case "Knowledge":
                                // A knowledge hit without a title counts as unclear. Otherwise its
                                // content is shown after ClearHtml removes markup and all
                                // whitespace.
                                if (response.Messages[0].Knowledge.Title == null)
                                {
                                    reply = this.TryFindResource("NotClearAnswer") as string;
                                    break;
                                }

                                reply = ClearHtml(response.Messages[0].Knowledge.Content);
                                break;

                            case "Recommend":
                                // The prefix depends on the same "41" product check as the
                                // instance. Each recommendation adds a numbered line: titles A and
                                // B give the prefix followed by lines numbered 1 and 2, each
                                // ending in a newline.
                                reply = "小E猜您是不是想问...[line=10px]";
                                if ("41".Equals(productCode))
                                {
                                    reply = "小助猜您是不是想问...[line=10px]";
                                }

                                var i = 1;
                                foreach (var item in response.Messages[0].Recommends)
                                {
                                    reply += "推荐 " + i + "：" + item.Title + "\n";
                                    i++;
                                }
                                break;

                            default:
                                // Any message type other than Text, Knowledge or Recommend is
                                // treated as a failure.
                                failed = true;
                                break;
                        }
                    }
                }
                catch (ServerException ex)
                {
                    LogHelper.ExceptionLog("Chat", "get robot answer error", string.Format("ServerException:{0}", ex));
                    failed = true;
                }
                catch (ClientException ex)
                {
                    LogHelper.ExceptionLog("Chat", "get robot answer error", string.Format("ClientException:{0}", ex));
                    failed = true;
                }
                // Server and client SDK errors, like unknown message types, are replaced by the
                // transfer-method text rather than shown.
                if (failed)
                {
                    reply = TransferMethodMessage();
                }

                // UI elements may only be touched on the dispatcher thread. Invoke blocks the
                // worker until the UI thread has removed the loading message and added the reply.
                this.Dispatcher.Invoke(() =>
                {
                    RemoveRobotLoadingMessage();
                    CreateRobotMessage(reply, "", "", "", "");
                });
            }).ContinueWith(task =>
            {
                // Runs only when the task faults (OnlyOnFaulted). It logs the AggregateException
                // and shows the transfer text, so the loading message is replaced even when the
                // task fails.
                LogHelper.ExceptionLog("Chat", "get robot answer error", task.Exception);
                this.Dispatcher.Invoke(() =>
                {
                    RemoveRobotLoadingMessage();
                    CreateRobotMessage(TransferMethodMessage(), "", "", "", "");
                });
            },
            TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// 去除回答里面的html标记
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string ClearHtml(string content)
        {
            // Character references such as "&#160;" are removed before tags are handled. Every
            // pattern passes through ReplaceHtml, which matches case-insensitively.
            content = ReplaceHtml("&#[^>;]*;", "", content);
            // Each tag pattern matches an opening or closing tag by name prefix. It drops the tag
            // with its attributes but keeps the text between tags. Because the names are prefixes,
            // a pattern also matches longer tag names with the same start; for example, </?b[^>]*>
            // also removes <br> and <body>.
            content = ReplaceHtml("</?marquee[^>]*>", "", content);
            content = ReplaceHtml("</?object[^>]*>", "", content);
            content = ReplaceHtml("</?param[^>]*>", "", content);
            content = ReplaceHtml("</?embed[^>]*>", "", content);
            content = ReplaceHtml("</?table[^>]*>", "", content);
            content = ReplaceHtml(" ", "", content);
            content = ReplaceHtml("</?tr[^>]*>", "", content);
            content = ReplaceHtml("</?th[^>]*>", "", content);
            content = ReplaceHtml("</?p[^>]*>", "", content);
            content = ReplaceHtml("</?a[^>]*>", "", content);
            content = ReplaceHtml("</?img[^>]*>", "", content);
            content = ReplaceHtml("</?tbody[^>]*>", "", content);
            content = ReplaceHtml("</?li[^>]*>", "", content);
            content = ReplaceHtml("</?span[^>]*>", "", content);
            content = ReplaceHtml("</?div[^>]*>", "", content);
            content = ReplaceHtml("</?th[^>]*>", "", content);
            content = ReplaceHtml("</?td[^>]*>", "", content);
            content = ReplaceHtml("</?script[^>]*>", "", content);
            // Script scheme prefixes are removed wherever they occur. For example,
            // "javascript:alert(1)" becomes "alert(1)".
            content = ReplaceHtml("(javascript|jscript|vbscript|vbs):", "", content);
            // These sequences are matched anywhere in the text, not only inside tags. For example,
            // "onclick=" becomes "=".
            content = ReplaceHtml("on(mouse|exit|error|click|key)", "", content);
            content = ReplaceHtml("<\\?xml[^>]*>", "", content);
            // Removes tags with a letters-only prefix before a colon, such as <o:p> or </w:Sdt>.
            // The match ignores case.
            content = ReplaceHtml("<\\/?[a-z]+:[^>]*>", "", content);
            content = ReplaceHtml("</?font[^>]*>", "", content);
            content = ReplaceHtml("</?b[^>]*>", "", content);
            content = ReplaceHtml("</?u[^>]*>", "", content);
            content = ReplaceHtml("</?i[^>]*>", "", content);
            content = ReplaceHtml("</?strong[^>]*>", "", content);
            content = ReplaceHtml("</?strong[^>]*>", "", content);
            content = ReplaceHtml(" ", "", content);
            // Every run of whitespace, newlines included, is removed outright rather than
            // collapsed to one space. For example, "<p>Hello <b>World</b></p>" ends as
            // "HelloWorld".
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\s+");
            content = regex.Replace(content, "");
            content.Trim();
            return content;
        }

        /// <summary>
        /// Applies one case-insensitive regex replacement. Null or empty content becomes "" first,
        /// so Regex.Replace never receives null; this is why ClearHtml(null) returns "". A new
        /// Regex is built on every call. strRep is a .NET replacement string, so $ sequences in it
        /// would act as substitutions.
        /// </summary>
        private static string ReplaceHtml(string patrn, string strRep, string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                content = "";
            }

            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@patrn, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return regex.Replace(content, strRep);
        }

        private void SendImageMessage(List<Image> imgList)
        {
            // While the chat is in robot status, images are refused as a whole: one system message
            // is shown and nothing in the list is sent. An empty list passes this check and then
            // does nothing.
            if (imgList.Count > 0 && this.TextServiceCommand == MessageCenter.TextServiceStatus.Robot)
            {
                DisplaySystemMessage(this.TryFindResource("RobotCantReceiveImage") as string);
                return;
            }

            // BeginInvoke queues the work on the dispatcher and returns at once, so the caller
            // does not wait for the messages to be displayed.
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                foreach (Image image in imgList)
                {
                    // Tag carries the local file path. An image without a Tag is skipped silently.
                    if (image.Tag != null)
                    {
                        string path = image.Tag.ToString();
                        var txr = TextChatRecord;

                        // Apply id, sender and receiver come from the current chat record. The
                        // current user's nickname is used as the sender name.
                        var sendData = new MessageCenter.ImageMessage(TextChatRecord.ApplyId)
                        {
                            FromUserJid = txr.FromUserJid,
                            ToUserJid = txr.ToUserJid,
                            ToUserName = txr.ReceiverInfo.Name,
                            FromUserName = CurrentUserNickname,
                            ChatSource = MessageCenter.ChatSourceType.GROUP_TEXT,
                            SourceType = MessageCenter.SourceType.LANTAVO,
                            LocalFilePath = path,
                        };

                        // Built as a sent image message and handed to DisplayMessage.
                        var message = new DisplayMessageModel(false)
                        {
                            DisplayType = MessageCenter.DisplayType.Sended,
                            ESMessageType = MessageCenter.ESMessageType.Image,
                            MessageDisplayType = MessageDisplayType.Image,
                            SendData = sendData,
                        };
                        this.DisplayMessage(message);
                    }
                }
            });
        }

        /// <summary>
        /// 反馈知识中心
        /// </summary>
        /// <param name="query_content"></param>
        /// <param name="feedback_data"></param>
        private void FeedbackKnowledgeCenter(string query_content, List<string> feedback_data)
        {
            // Builds the feedback from the original query, the current user's product code and
            // user id, and the feedback_data list of the knowledge-center reply. It is called only
            // when a user outside the CN area picks 0. _knowledgeBaseSrv is replaced with a new
            // service on each call.
            UserSession currentUser = ChatConst.CurrentUser;
            string productCode = currentUser.CustomerBasicInfo.ProductInfo.ProductCode;
            this._knowledgeBaseSrv = new KnowledgeBaseService();
            FeedbackRequest requestModel = new FeedbackRequest();
            requestModel.query_content = query_content;
            requestModel.product_no = productCode;
            requestModel.userId = currentUser.UserId;
            requestModel.feedback_data = feedback_data;
            this._knowledgeBaseSrv.FeedbackKnowledgeCenter(requestModel);
        }

        /// <summary>
        /// 获取机器人数据
        /// </summary>
        /// <param name="content"></param>
        /// <param name="isTurnToSearch"></param>
        private void GetRobotMessage_KnowledgeCenter(string content, bool isTurnToSearch = false)
        {
            // The evaluation flag is reset on every input, whether it selects an earlier
            // recommendation or starts a new query.
            this.hasRobotEvaluation = false;
            UserSession currentUser = ChatConst.CurrentUser;
            // A stored reply from the previous query lets a number select one of its
            // recommendations instead of being sent as a new question.
            if ((this._kcReponse != null))
            {
                int inputIndex;
                // The accepted range is 0 to Count-1, and a choice n uses recommend[n-1], so the
                // last entry is reached only through 0. With four recommendations, 1, 2 and 3 pick
                // entries 0, 1 and 2, and 0 picks the last one. 4 or -1 fall through to the Q
                // check and then to a new query.
                if (int.TryParse(content, out inputIndex) && inputIndex >= 0 && inputIndex <= _kcReponse.recommend.Count - 1)
                {
                    if (inputIndex == 0)
                    {
                        // 0 is the no-answer choice. The reply's MessageId is added to
                        // robotNoAnserList only once, even if the user picks 0 again.
                        if (robotNoAnserList.FindIndex(x => x == _kcReponse.MessageId) < 0)
                        {
                            robotNoAnserList.Add(_kcReponse.MessageId);
                        }
                        //推荐问题里面的否
                        CreateRobotMessage(_kcReponse.recommend.Last().answer, "", this._kcReponse.query_content, this._kcReponse.recommend.Last().title, "kc");

                        // Feedback is posted only outside the CN area. The CN variant of this
                        // method does not post it.
                        if (!currentUser.IsCNArea)
                        {
                            FeedbackKnowledgeCenter(_kcReponse.query_content, _kcReponse.feedback_data);
                        }

                        return;
                    }
                    else
                    {
                        // Entries with knowledge_type "0" carry their answer in response_content
                        // and are shown directly. Any other type loads the full knowledge item
                        // through ShowResultCore.
                        if (this._kcReponse.recommend[inputIndex - 1].knowledge_type == "0")
                        {
                            CreateRobotMessage(this._kcReponse.recommend[inputIndex - 1].response_content, "", this._kcReponse.query_content, this._kcReponse.recommend[inputIndex - 1].original_knowledge_subject, "kc");
                            return;
                        }
                        else
                        {
                            //获取知识点详细
                            ShowResultCore(this._kcReponse.query_content, this._kcReponse.recommend[inputIndex - 1].knowledge_no.ToString());
                            // The chosen knowledge item is saved only for CN or TW users, and only
                            // when the new robot service is on.
                            if (currentUser.IsCNArea || currentUser.IsTWArea)
                            {
                                if (ChatConst.isNewRobotService)
                                {
                                    SaveRobotKb(this._kcReponse.recommend[inputIndex - 1].knowledge_no.ToString(), this._kcReponse.query_content, this._kcReponse.recommend[inputIndex - 1].original_knowledge_subject);
                                }
                            }

                            return;
                        }
                    }
                }
                else
                {
                    // Q or q hands the chat over through turnChatService, but only when the new
                    // robot service is on and _turnChatserviceByQ is set. Any other text,
                    // including an out-of-range number, becomes a new query.
                    if (ChatConst.isNewRobotService && this._turnChatserviceByQ != null)
                    {
                        if ("Q".Equals(content) || "q".Equals(content))
                        {
                            turnChatService(this._turnChatserviceByQ);
                            return;
                        }
                    }
                }
            }

            // The input is kept in _descriptionInput and the old reply is dropped before the
            // request. Numbers typed while the request is pending are therefore treated as new
            // questions.
            _descriptionInput = content;
            this._kcReponse = null;

            this._knowledgeBaseSrv = new KnowledgeBaseService();
            // isTurnToSearch is true when TurnToKnowledgeCenter forwards a chat-file miss. That
            // method has already removed the loading message, so no new one is added.
            if (!isTurnToSearch)
            {
                DisplayRobotLoadingMessage();
            }

            var productCode = currentUser.CustomerBasicInfo.ProductInfo.ProductCode;
            // Sends the request with the current session's language and service region and with
            // type "robot". The spinner is owned by the parent window.
            new AsyncRequestExecuter<RestfulService.ResBase>()
                .UseSpinner(new Spinner() { Owner = this.ParentWindow })
                .ConfigureRequest(this._knowledgeBaseSrv.GetKnowledgeCenterRobotChat(content, productCode, UserSession.Current.Language, UserSession.Current.ServiceRegion, "robot"))
                .UseResponseHander(res =>
                {
                    // The first reply of the chat starts the robot service (once).
                    RobotServiceStarted(currentUser);
                    KnowledgeCenterRobotReponse kcRobotRes = null;
                    // Only code "0" produces a reply. Data is round-tripped through JSON into the
                    // typed model and stored in _kcReponse for the next numeric input.
                    if (res != null && res.Code == "0")
                    {
                        this._kcReponse = kcRobotRes = JsonHelper.DeserializeJsonToObject<KnowledgeCenterRobotReponse>(JsonHelper.SerializeObject(res.Data, true), false);
                    }
                    else
                    {
                        LogHelper.ExceptionLog("Chat", "get robot fail, code is " + (res == null ? "" : res.Code), res == null ? "response is empty." : res.ErrMsg);
                    }
                    // Success and failure both end on the UI thread. A null reply is passed on
                    // unchanged.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.RemoveRobotLoadingMessage();
                        this.CreateKnowledgeCenterRobotMessage(kcRobotRes, content, isTurnToSearch);
                    }));
                })
                .Error(response =>
                {
                    // Transport errors also remove the loading message and pass null, so the
                    // loading message does not stay on screen.
                    LogHelper.ExceptionLog("Chat", "get robot fail", response.ErrorException);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.RemoveRobotLoadingMessage();
                        this.CreateKnowledgeCenterRobotMessage(null, content, isTurnToSearch);
                    }));
                })
                .Execute(false);
        }

        /// <summary>
        /// Follows the same selection rules and request flow as GetRobotMessage_KnowledgeCenter,
        /// with three differences. Choosing 0 posts no feedback, the request goes to
        /// GetCNKnowledgeCenterRobotChat without a type, and it runs with ExecuteSynch instead of
        /// Execute.
        /// </summary>
        private void GetCNRobotMessage_KnowledgeCenter(string content, bool isTurnToSearch = false)
        {
            hasRobotEvaluation = false;
            if ((this._kcReponse != null))
            {
                int inputIndex;
                if (int.TryParse(content, out inputIndex) && inputIndex >= 0 && inputIndex <= _kcReponse.recommend.Count - 1)
                {
                    if (inputIndex == 0)
                    {
                        if (robotNoAnserList.FindIndex(x => x == _kcReponse.MessageId) < 0)
                        {
                            robotNoAnserList.Add(_kcReponse.MessageId);
                        }
                        //推荐问题里面的否
                        CreateRobotMessage(_kcReponse.recommend.Last().answer, "", this._kcReponse.query_content, this._kcReponse.recommend.Last().title, "kc");

                        return;
                    }
                    else
                    {
                        if (this._kcReponse.recommend[inputIndex - 1].knowledge_type == "0")
                        {
                            CreateRobotMessage(this._kcReponse.recommend[inputIndex - 1].response_content, "", this._kcReponse.query_content, this._kcReponse.recommend[inputIndex - 1].original_knowledge_subject, "kc");
                            return;
                        }
                        else
                        {
                            //获取知识点详细
                            ShowResultCore(this._kcReponse.query_content, this._kcReponse.recommend[inputIndex - 1].knowledge_no.ToString());

                            // Reads ChatConst.CurrentUser directly, because the local currentUser
                            // is only taken after the reuse branch.
                            if (ChatConst.CurrentUser.IsCNArea || ChatConst.CurrentUser.IsTWArea)
                            {
                                if (ChatConst.isNewRobotService)
                                {
                                    SaveRobotKb(this._kcReponse.recommend[inputIndex - 1].knowledge_no.ToString(), this._kcReponse.query_content, this._kcReponse.recommend[inputIndex - 1].original_knowledge_subject);
                                }
                            }

                            return;
                        }
                    }
                }
                else
                {
                    if (ChatConst.isNewRobotService && this._turnChatserviceByQ != null)
                    {
                        if ("Q".Equals(content) || "q".Equals(content))
                        {
                            turnChatService(this._turnChatserviceByQ);
                            return;
                        }
                    }
                }
            }
            _descriptionInput = content;
            this._kcReponse = null;

            this._knowledgeBaseSrv = new KnowledgeBaseService();
            UserSession currentUser = ChatConst.CurrentUser;

            string productCode = currentUser.CustomerBasicInfo.ProductInfo.ProductCode;
            if (!isTurnToSearch)
            {
                DisplayRobotLoadingMessage();
            }
            new AsyncRequestExecuter<RestfulService.ResBase>()
                .UseSpinner(new Spinner() { Owner = this.ParentWindow })
                .ConfigureRequest(this._knowledgeBaseSrv.GetCNKnowledgeCenterRobotChat(content, productCode, UserSession.Current.Language, UserSession.Current.ServiceRegion))
                .UseResponseHander(res =>
                {
                    // The first reply of the chat starts the robot service (once).
                    RobotServiceStarted(currentUser);
                    KnowledgeCenterRobotReponse kcRobotRes = null;
                    if (res != null && res.Code == "0")
                    {
                        this._kcReponse = kcRobotRes = JsonHelper.DeserializeJsonToObject<KnowledgeCenterRobotReponse>(JsonHelper.SerializeObject(res.Data, true), false);
                    }
                    else
                    {
                        LogHelper.ExceptionLog("Chat", "get robot fail, code is " + (res == null ? "" : res.Code), res == null ? "response is empty." : res.ErrMsg);
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.RemoveRobotLoadingMessage();
                        this.CreateKnowledgeCenterRobotMessage(kcRobotRes, content, isTurnToSearch);
                    }));
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog("Chat", "get robot fail", response.ErrorException);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.RemoveRobotLoadingMessage();
                        this.CreateKnowledgeCenterRobotMessage(null, content, isTurnToSearch);
                    }));
                })
                .ExecuteSynch(false);
        }

        /// <summary>
        /// A stored reply lets a number pick one of its knowledge items. Otherwise the input is
        /// sent as a new search, and a miss can be forwarded to the knowledge-center robot.
        /// </summary>
        private void GetRobotMessage_ChatFile(string content, bool isTurnToSearch = false)
        {
            hasRobotEvaluation = false;
            UserSession currentUser = ChatConst.CurrentUser;
            if ((this._cfReponse != null))
            {
                int inputIndex;
                // Unlike the knowledge-center methods, the range here is 0 to Count inclusive. A
                // reply without a knowledgeList accepts no number at all.
                if (int.TryParse(content, out inputIndex) && inputIndex >= 0 && this._cfReponse.knowledgeList != null && inputIndex <= _cfReponse.knowledgeList.Count)
                {
                    if (inputIndex == 0)
                    {
                        if (robotNoAnserList.FindIndex(x => x == _cfReponse.MessageId) < 0)
                        {
                            robotNoAnserList.Add(_cfReponse.MessageId);
                        }

                        //推荐问题里面的否
                        CreateRobotMessage(this.TryFindResource("Feedback") as string, "", this._cfReponse.query_content, this.TryFindResource("NoAnswer") as string, "chatFile");

                        return;
                    }
                    else
                    {
                        
                        // Numbers count only items with a non-empty original_knowledge_subject.
                        // For [A titled, untitled, B titled], input 1 picks A and 2 picks B. Input
                        // 3 passes the range check but matches nothing.
                        int iindex = 0;
                        string knowledge_no = "";
                        string original_knowledge_subject = "";
                        _cfReponse.knowledgeList.ForEach(x =>
                        {
                            if (x.original_knowledge_subject != null && !string.IsNullOrEmpty(x.original_knowledge_subject))
                            {
                                iindex++;
                                if (inputIndex == iindex)
                                {
                                    knowledge_no = x.knowledge_no;
                                    original_knowledge_subject = x.original_knowledge_subject;
                                }
                            }
                        });

                        // When no item matched, or the matched item has an empty knowledge_no,
                        // control leaves this branch and the number is sent as a new search.
                        if (!string.IsNullOrEmpty(knowledge_no))
                        {
                            //获取知识点详细
                            ShowResultCore(this._cfReponse.query_content, knowledge_no.ToString());

                            if (currentUser.IsCNArea || currentUser.IsTWArea)
                            {
                                if (ChatConst.isNewRobotService)
                                {
                                    SaveRobotKb(knowledge_no.ToString(), this._cfReponse.query_content, original_knowledge_subject);
                                }
                            }

                            return;
                        }
                    }
                }
                else
                {
                    if (ChatConst.isNewRobotService && this._turnChatserviceByQ != null)
                    {
                        if ("Q".Equals(content) || "q".Equals(content))
                        {
                            turnChatService(this._turnChatserviceByQ);
                            return;
                        }
                    }
                }
            }
            // The old reply is dropped before the request, as in the knowledge-center path. No
            // spinner is shown on this path.
            _descriptionInput = content;
            this._cfReponse = null;

            this._knowledgeBaseSrv = new KnowledgeBaseService();

            if (!isTurnToSearch)
            {
                DisplayRobotLoadingMessage();
            }

            var productCode = currentUser.CustomerBasicInfo.ProductInfo.ProductCode;
            // The region argument is "CN" when the service region is CN. It is "TW" for every
            // other region, including null.
            new AsyncRequestExecuter<RestfulService.ResBase>()
                .ConfigureRequest(this._knowledgeBaseSrv.ChatfileSearch(currentUser.Sid.ToString(), content, productCode, UserSession.Current.Language, UserSession.Current.ServiceRegion, "CN".Equals(UserSession.Current.ServiceRegion) ? "CN" : "TW", "smartService", true, true))
                .UseResponseHander(res =>
                {
                    RobotServiceStarted(currentUser);
                    ChatFileReponse cfRobotRes = null;
                    if (res != null && res.Code == "0")
                    {
                        // _cfReponse is stored whenever the code is "0", even when the answer is
                        // empty and the chat is then forwarded.
                        this._cfReponse = cfRobotRes = JsonHelper.DeserializeJsonToObject<ChatFileReponse>(JsonHelper.SerializeObject(res.Data, true), false);
                    }
                    else
                    {
                        LogHelper.ExceptionLog("Chat", "get chatfile robot fail, code is " + (res == null ? "" : res.Code), res == null ? "response is empty." : res.ErrMsg);
                    }
                    // No answer, or (when invalid knowledge is checked) no titled knowledge: a
                    // whitelisted customer is handed to the knowledge-center robot; the others see
                    // the chat-file reply as it is.
                    bool noAnswer = cfRobotRes == null || string.IsNullOrEmpty(cfRobotRes.answer);
                    // Example: an answer "X", checkInvalidKnowledgeNo on, and a list the helper
                    // finds untitled make noKnowledge true. A whitelisted customer is forwarded;
                    // any other customer sees the reply with its answer blanked.
                    bool noKnowledge = !noAnswer && this.checkInvalidKnowledgeNo && !Utils.ChatFileRobotUtils.knowledgeListHasTitle(cfRobotRes.knowledgeList);
                    if ((noAnswer || noKnowledge) && ChatConst.IsRobotWhitelist)
                    {
                        TurnToKnowledgeCenter(content);
                        return;
                    }
                    if (cfRobotRes != null)
                    {
                        // query_content is set from the input so that a later numeric choice can
                        // pass the question to ShowResultCore and SaveRobotKb.
                        cfRobotRes.query_content = content;
                        if (noKnowledge)
                        {
                            cfRobotRes.answer = "";
                        }
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.RemoveRobotLoadingMessage();
                        this.CreateChatFileRobotMessage(cfRobotRes, content, isTurnToSearch);
                    }));
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog("Chat", "get chatfile robot fail", response.ErrorException);
                    // Transport errors are forwarded the same way for whitelisted customers. Other
                    // customers get a null reply.
                    if (ChatConst.IsRobotWhitelist)
                    {
                        TurnToKnowledgeCenter(content);
                        return;
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.RemoveRobotLoadingMessage();
                        this.CreateChatFileRobotMessage(null, content, isTurnToSearch);
                    }));
                })
                .Execute(false);
        }

        /// <summary>
        /// The first robot reply of the chat starts the robot service on the service side.
        /// </summary>
        private void RobotServiceStarted(UserSession currentUser)
        {
            // ApplyRobotService is called only when the record has no robot chat yet and the chat
            // is in robot status. HasChatWithRobot is set in every case, so if the first reply
            // arrives in another status, the service is not applied on later replies either.
            var record = this.TextChatRecord;
            if (!record.HasChatWithRobot && this.TextServiceCommand == MessageCenter.TextServiceStatus.Robot)
            {
                TextCustomerSrv.ApplyRobotService(currentUser.UserId, record.RobotSessionId, currentUser.CustomerBasicInfo.ProductInfo.ProductCode, currentUser.AccessToken, record.ServiceRegion, record.MachineRegion);
            }
            record.HasChatWithRobot = true;
        }

        /// <summary>
        /// The chat-file robot had no answer: the knowledge-center robot (CN or not) answers.
        /// </summary>
        private void TurnToKnowledgeCenter(string content)
        {
            // Runs on the UI thread and blocks the calling thread until it finishes. The loading
            // message is removed here, and true is passed so the knowledge-center method does not
            // show another one. CN-area users go to the CN variant.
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

        /// <summary>
        /// 获取知识库机器人反馈
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private KnowledgeCenterRobotReponse GetKnowledgeCenterReply(string content, string productCode, string type)
        {

            // kaResponse is captured by the handlers, and the method returns whatever it holds
            // after ExecuteSynch. A non-"0" code or the error handler leaves it null. The reply is
            // not stored in _kcReponse, and the spinner has no owner window.
            KnowledgeCenterRobotReponse kaResponse = null;
            this._knowledgeBaseSrv = new KnowledgeBaseService();
            new AsyncRequestExecuter<RestfulService.ResBase>()
                .UseSpinner(new Spinner())
                .ConfigureRequest(this._knowledgeBaseSrv.GetKnowledgeCenterRobotChat(content, productCode, UserSession.Current.Language, UserSession.Current.ServiceRegion, type))
                .UseResponseHander(res =>
                {
                    if (res.Code != "0")
                    {
                        LogHelper.ExceptionLog("Chat", "get robot fail, code is " + res.Code, res.ErrMsg);
                        return;
                    }
                    kaResponse = JsonHelper.DeserializeJsonToObject<KnowledgeCenterRobotReponse>(JsonHelper.SerializeObject(res.Data));
                })
                .Error(response =>
                {
                    StringBuilder exceptionMessage = new StringBuilder();
                    exceptionMessage.Append("get robot fail");
                    LogHelper.ExceptionLog("Chat", exceptionMessage.ToString(), response.ErrorException);
                })
                .ExecuteSynch(false);

            return kaResponse;
        }


        /// <summary>
        /// 获取知识库机器人反馈
        /// </summary>
        /// <param name="content"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        private ChatFileReponse GetChatFileReply(string content, string productCode)
        {
            UserSession currentUser = ChatConst.CurrentUser;
            // Like GetKnowledgeCenterReply, returns null on a non-"0" code or on an error. The
            // reply is not stored in _cfReponse.
            ChatFileReponse kaResponse = null;
            this._knowledgeBaseSrv = new KnowledgeBaseService();
            new AsyncRequestExecuter<RestfulService.ResBase>()
                .UseSpinner(new Spinner())
                .ConfigureRequest(this._knowledgeBaseSrv.ChatfileSearch(currentUser.Sid.ToString(), content, productCode, UserSession.Current.Language, UserSession.Current.ServiceRegion, "CN".Equals(UserSession.Current.ServiceRegion) ? "CN" : "TW", "smartService", true, true))
                .UseResponseHander(res =>
                {
                    // Repeats the RobotServiceStarted logic inline. It runs before the code check,
                    // so a reply with a failing code still marks HasChatWithRobot.
                    var rtxwithmachine = this.TextChatRecord;
                    var csId = rtxwithmachine.RobotSessionId;
                    if (!this.TextChatRecord.HasChatWithRobot && this.TextServiceCommand == MessageCenter.TextServiceStatus.Robot)
                    {
                        TextCustomerSrv.ApplyRobotService(currentUser.UserId, csId, currentUser.CustomerBasicInfo.ProductInfo.ProductCode, currentUser.AccessToken, rtxwithmachine.ServiceRegion, rtxwithmachine.MachineRegion);
                    }
                    rtxwithmachine.HasChatWithRobot = true;

                    if (res.Code != "0")
                    {
                        LogHelper.ExceptionLog("Chat", "get robot fail, code is " + res.Code, res.ErrMsg);
                        return;
                    }
                    kaResponse = JsonHelper.DeserializeJsonToObject<ChatFileReponse>(JsonHelper.SerializeObject(res.Data));
                })
                .Error(response =>
                {
                    StringBuilder exceptionMessage = new StringBuilder();
                    exceptionMessage.Append("get chatfile robot fail");
                    LogHelper.ExceptionLog("Chat", exceptionMessage.ToString(), response.ErrorException);
                })
                .ExecuteSynch(false);

            return kaResponse;
        }
    }
}
