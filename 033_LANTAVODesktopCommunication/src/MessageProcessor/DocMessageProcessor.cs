/*
 * Drives the document-transfer handshake carried on doc frames. Handle reads the doc_command
 * header, parses it into DocMessageType and branches on it. A Request asks the user through
 * ConfirmRequest and answers with a RequestReply. A RequestReply starts an upload or shows a
 * refusal in an open chat. A Receive starts a download or reports a cancelled send, and a
 * ReceiveReply is shown through Send. The rsessionId of the last handled frame is kept in a field
 * and copied into each reply's headers, so a reply must be built within the Handle call for the
 * frame it answers.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Communication.DataContract;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Communication.Websocket;
using LANTAVO.Desktop.Core.Events;
using System;

namespace LANTAVO.Desktop.Communication.MessageProcessor
{
    public class DocMessageProcessor : IMessageProcesser, IComfirm
    {
        #region Construct
        private ICommunicationCenter _communicationCenter;
        private ApplicationContext _context;
        private IRemoteService _remoteService;

        public DocMessageProcessor(IRemoteService remoteService,ICommunicationCenter communicationCenter, ApplicationContext context)
        {
            _communicationCenter = communicationCenter;
            _context = context;
            _remoteService = remoteService;
        }
        #endregion
        /// <summary>
        /// Overwritten by every frame that has a doc_command header, before its type is parsed.
        /// CreateHeaders reads it, so replies echo the session id of the frame being handled.
        /// </summary>
        public string _rsessionId;

        #region IComfirm Members

        /// <summary>
        /// Gets or sets the ComfirmRequest
        /// </summary>
        /// <value>The ComfirmRequest.</value>
        public EventHandler<ConfirmRequestEventArgs> ConfirmRequest
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the AnnouncementMessage
        /// </summary>
        /// <value>The AnnouncementMessage.</value>
        public EventHandler<AnnouncementMessageEventArgs> AnnouncementMessage
        {
            get;
            set;
        }

        /// <summary>
        /// 收到请求处理
        /// </summary>
        public EventHandler<ChatMessageEventArgs> ChatMessage
        {
            get;
            set;
        }

        #endregion


        /// <summary>
        /// 消息分类处理
        /// </summary>
        /// <param name="frame"></param>
        public void Handle(StompFrame frame)
        {

            // Frames without the doc_command header are not document frames and are dropped.
            if (frame.Headers == null || !frame.Headers.ContainsKey("doc_command"))
            {
                return;
            }

            string messageType = frame.Headers["doc_command"];
            _rsessionId = frame.Headers["rsessionId"];

            if (messageType == null)
            {
                return;
            }

            // Parsing ignores case, so "request" and "Request" both select Request; a name that
            // matches no member makes Enum.Parse throw out of Handle.
            DocMessageType docMessageType = (DocMessageType)Enum.Parse(typeof(DocMessageType), messageType, true);//枚举有该字符串
            switch (docMessageType)
            {
                case DocMessageType.Request:
                    DocMessage message = JsonHelper.DeserializeJsonToObject<DocMessage>(frame.Content, false);
                    ConfirmRequestEventArgs e = new ConfirmRequestEventArgs();
                    // The prompt is the sender's text followed by the AgreeOrNot resource.
                    // ConfirmRequest is raised synchronously, so its handler must set Confirmed
                    // and CurrentUserId before it returns.
                    e.Message = message.Content + System.Windows.Application.Current.TryFindResource("AgreeOrNot");
                    this.ConfirmRequest(this, e);
                    // Saved before SourceId is overwritten with the current user's id: the reply
                    // goes back to the original sender while naming this user as its source.
                    string sourceId = message.SourceId;
                    if (e.Confirmed)
                    {
                        message.IsAccept = true;
                        message.Content = System.Windows.Application.Current.TryFindResource("DocRequestAcceptedMessage") as string + message.FileName;
                        message.SourceId = e.CurrentUserId;
                        message.DocMessageType = DocMessageType.RequestReply;
                        // SendToUser appends the sender id to the destination, so sender "42"
                        // gives "/websocket/sendDoc/42". The headers mark the reply as a Document
                        // RequestReply in the request's session.
                        _communicationCenter.SendToUser("/websocket/sendDoc/", LANTAVO.Common.JsonHelper.SerializeObject(message), CreateHeaders(DocMessageType.RequestReply), sourceId);
                        LogHelper.OperationLog("Document", System.Windows.Application.Current.TryFindResource("DocRequestAcceptedMSG") as string);
                    }
                    else
                    {
                        // A refusal sends the same reply shape with IsAccept false and the refusal
                        // text, so the requester can tell the outcomes apart by IsAccept alone.
                        message.IsAccept = false;
                        message.Content = System.Windows.Application.Current.TryFindResource("DocRequestRefusedMessage") as string + message.FileName ;
                        message.SourceId = e.CurrentUserId;
                        message.DocMessageType = DocMessageType.RequestReply;
                        _communicationCenter.SendToUser("/websocket/sendDoc/", LANTAVO.Common.JsonHelper.SerializeObject(message), CreateHeaders(DocMessageType.RequestReply), sourceId);
                        LogHelper.OperationLog("Document", System.Windows.Application.Current.TryFindResource("DocRequestRefusedMSG") as string);
                    }
                    break;

                case DocMessageType.RequestReply:
                    DocMessage messageReply = JsonHelper.DeserializeJsonToObject<DocMessage>(frame.Content, false);
                    // An accepted reply starts an upload only when the replier is in ChatList,
                    // using a StartUpload extra whose data is the message's Identify value.
                    // Otherwise the reply is only logged.
                    if (messageReply.IsAccept)
                    {
                        LogHelper.OperationLog("Document", "All Chat：" + LANTAVO.Common.JsonHelper.SerializeObject( _remoteService.ChatList));
                        if (_remoteService.ChatList.Contains(messageReply.SourceId))
                        {//对方接受请求，并有界面
                            _remoteService.TextMsgSended(this, new SendTextArgs { Msg = messageReply.Content, Extra = new Extra { Type = "StartUpload", Data = messageReply.Identify }, IsDocMessage = true, SendTime = DateTime.Now, SendUser = messageReply.SourceId });
                            LogHelper.OperationLog("Document", "Chat：" + messageReply.SourceId);
                            LogHelper.OperationLog("Document", "RequestAccepted,chat window opens,start sending file");
                        }
                        else {
                            //接受消息，但聊天界面未打开,不发送
                            LogHelper.OperationLog("Document", "No Chat：" + messageReply.SourceId);
                            LogHelper.OperationLog("Document", "RequestAccepted,chat window is not open,do not send file");
                        }

                    }
                    else
                    {
                        // A refusal is shown, with no extra, only when the replier is in ChatList;
                        // otherwise it is only logged.
                        if (_remoteService.ChatList.Contains(messageReply.SourceId))
                        {//对方拒绝请求，并有界面,显示消息
                            _remoteService.TextMsgSended(this, new SendTextArgs { Msg = messageReply.Content, Extra = null, IsDocMessage = true, SendTime = DateTime.Now, SendUser = messageReply.SourceId });
                            LogHelper.OperationLog("Document", "RequestRefused，chat window opens，show message");
                        }
                        else {
                            //拒绝消息，但聊天界面未打开,不显示
                            LogHelper.OperationLog("Document", "RequestRefused，chat window is not open，do not show message");
                        }

                    }
                    break;

                case DocMessageType.Receive:
                    DocMessage messageReceive = JsonHelper.DeserializeJsonToObject<DocMessage>(frame.Content, false);
                    // The body's own content is replaced by the DocSendFormat resource filled with
                    // the file name, and the same text is logged below.
                    messageReceive.Content = string.Format(System.Windows.Application.Current.TryFindResource("DocSendFormat") as string, messageReceive.FileName);
                    // Built before the branch so that both the listed and the unlisted sender case
                    // use it; its StartDownload extra carries the DataSource value.
                    SendTextArgs sendTextArgs = new SendTextArgs { Msg = messageReceive.Content, Extra = new Extra { Type = "StartDownload", Data = messageReceive.DataSource }, IsDocMessage = true, SendTime = DateTime.Now, SendUser = messageReceive.SourceId };
                    if (messageReceive.IsAccept)
                    {
                        if (_remoteService.ChatList.Contains(messageReceive.SourceId))
                        {
                            _remoteService.TextMsgSended(this, sendTextArgs);  //接收文件消息
                        }
                        else
                        {
                            // For an unlisted sender, the remote service is asked to show a chat
                            // with the file message. The sender is then added to ChatList, so its
                            // later messages are delivered directly instead of being queued.
                            _remoteService.ShowChatWindowWithFile(messageReceive.SourceId,messageReceive.SourceDescription, sendTextArgs);
                            if (!_remoteService.ChatList.Contains(messageReceive.SourceId))
                            {
                                _remoteService.ChatList.Add(messageReceive.SourceId);
                            }
                        }
                        LogHelper.OperationLog("Document", messageReceive.Content);
                    }
                    else
                    {
                        //取消发送
                        messageReceive.Content = string.Format(System.Windows.Application.Current.TryFindResource("DocCancelSendingFormat") as string, messageReceive.FileName); ;
                        // IsAccept false on a Receive means the send was cancelled: the text is
                        // replaced with the DocCancelSendingFormat message and goes through Send
                        // with no extra.
                        this.Send(messageReceive, null);
                        LogHelper.OperationLog("Document", messageReceive.Content);
                    }
                    break;

                case DocMessageType.ReceiveReply:
                    DocMessage messageReceiveReply = JsonHelper.DeserializeJsonToObject<DocMessage>(frame.Content, false);
                    // The reply body is passed through unchanged, so its own content is what the
                    // user sees.
                    this.Send(messageReceiveReply, null);
                    LogHelper.OperationLog("Document", "Successfully receiving file");
                    break;
            }

        }


        /// <summary>
        /// Mirrors the chat processor's flow for document messages, with an empty title. A sender
        /// in ChatList gets the text directly through TextMsgSended. A new sender raises
        /// ChatMessage, and a known one has the text appended to every chatNotify key containing
        /// its id.
        /// </summary>
        private void Send(DocMessage msg, Extra extra)
        {
            ChatMessageEventArgs e = new ChatMessageEventArgs();
            e.UserId = msg.SourceId;
            e.Title = "";
            e.Message = msg.Content;
            if (_remoteService.ChatList.Contains(msg.SourceId))
            {
                _remoteService.TextMsgSended(this, new SendTextArgs { Msg = e.Message, Extra = extra, IsDocMessage = true, SendTime = DateTime.Now, SendUser = msg.SourceId });
            }
            else
            {
                if (!_remoteService.chatNotify.ContainsKey(msg.SourceId))
                {
                    this.ChatMessage(this, e);
                    _remoteService.ChatNotifyList.Add(e.Message);
                    _remoteService.chatNotify.Add(msg.SourceId, new System.Collections.Generic.List<string> { e.Message });
                }
                else
                {
                    foreach (var keyValue in _remoteService.chatNotify)
                    {
                        if (keyValue.Key.Contains(msg.SourceId))
                        {
                            keyValue.Value.Add(e.Message);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Builds reply headers: messageType "Document", the command's name as doc_command
        /// (RequestReply gives "RequestReply"), and the session id last stored by Handle.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> CreateHeaders(DocMessageType command)
        {
            System.Collections.Generic.Dictionary<string, string> headers = new System.Collections.Generic.Dictionary<string, string>
			{
				{
					"messageType",
					"Document"
				},
				{
					"doc_command",
					command.ToString()
				},  {
                    "rsessionId",
                    _rsessionId
                }
			};
            return headers;
        }
    }
}
