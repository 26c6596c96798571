/*
 * Routes incoming chat frames to the remote service. The JSON body gives the sender id, name and
 * text. If the sender's id is in ChatList, the text goes straight to TextMsgSended. Otherwise the
 * first message from a sender raises ChatMessage and is recorded in ChatNotifyList and chatNotify.
 * Later messages are only queued under that sender, so no new notification is raised while its
 * chatNotify entry exists.
 */
using System.Collections.Generic;
using LANTAVO.Common;
using LANTAVO.Desktop.Communication.DataContract.Chat;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Communication.Websocket;
using LANTAVO.Desktop.Core.Events;
using System;

namespace LANTAVO.Desktop.Communication.MessageProcessor
{
    public class ChatMessageProcessor : IMessageProcesser,IComfirm
    {
        #region Construct
        private ICommunicationCenter _communicationCenter;
        private ApplicationContext _context;
        private IRemoteService _remoteService;

        public ChatMessageProcessor(IRemoteService remoteService, ICommunicationCenter communicationCenter, ApplicationContext context)
        {
            _remoteService = remoteService;
            _communicationCenter = communicationCenter;
            _context = context;
        }
        #endregion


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

        public EventHandler<ChatMessageEventArgs> ChatMessage
        {
            get;
            set;
        }

   

        #endregion

        #region Public & Protected methods
        #endregion



        #region Private methods

        public void Handle(StompFrame frame)
        {
            // Only a null header map is rejected; no header values are read, and all data comes
            // from the body.
            if (frame.Headers == null)
            {
                return;
            }
            LANTAVO.Desktop.Communication.DataContract.Chat.ChatMessage item = JsonHelper.DeserializeJsonToObject<LANTAVO.Desktop.Communication.DataContract.Chat.ChatMessage>(frame.Content, false);
            ChatMessageEventArgs e = new ChatMessageEventArgs();
            e.UserId = item.SourceId;
            e.Title = item.SourceName;
            e.Message = item.Content;
            // Membership in ChatList decides delivery: a listed sender's text goes to
            // TextMsgSended stamped with the local receive time, and no notification is raised.
            if (_remoteService.ChatList.Contains(item.SourceId))
            {
                _remoteService.TextMsgSended(this, new SendTextArgs { Msg = e.Message, SendTime = DateTime.Now, SendUser = item.SourceId });
            }
            else
            {
                if (!_remoteService.chatNotify.ContainsKey(item.SourceId))
                {
                    this.ChatMessage(this, e);
                    _remoteService.ChatNotifyList.Add(e.Message);
                    // Every new sender is mapped to its own list of pending messages.
                    _remoteService.chatNotify.Add(item.SourceId, new List<string> { e.Message });
                }
                else
                {
                    // Appends to every key that contains the sender id as a substring, which
                    // includes the sender's own entry found above.
                    foreach (KeyValuePair<string, List<string>> keyValue in _remoteService.chatNotify)
                    {
                        if (keyValue.Key.Contains(item.SourceId))
                        {
                            keyValue.Value.Add(e.Message);
                        }
                    }
                }
            }
        }

        #endregion

    }
}
