/*
 * Builds the outgoing remote-control request message for a chat record. It returns false with an
 * error text instead of throwing when the record is null or the peer is offline. Otherwise it
 * fills the sender, receiver, localized display text and command, assigns a fresh session id, and
 * returns true.
 */
using System;
using LANTAVO.Desktop.MessageCenter;
using Application = System.Windows.Application;


namespace LANTAVO.Desktop.Components.IM
{
    public static class RemoteMessageHelper
    {
        /// <summary>
        /// 建立請求遠控訊息
        /// </summary>
        public static bool TryCreateRequestRemoteMessage(
            UserChatRecord userChatRecord,
            string fromUserDisplayName,
            ChatSourceType chatSourceType,
            out RemoteMessage remoteMessage,
            out string errorMsg, bool isNobody = false, bool needChatSourceId = false)
        {
            // The null case returns a fixed English string, while the offline case uses a
            // localized resource.
            if (userChatRecord == null)
            {
                remoteMessage = null;
                errorMsg = "userChatRecord is empty";
                return false;
            }

            // A false ToUserStatus is treated as the peer being offline.
            if (!userChatRecord.ToUserStatus)
            {
                remoteMessage = null;
                errorMsg = Application.Current.TryFindResource("OtherOffline") as string;
                return false;
            }

            var msg = new RemoteMessage(userChatRecord.ApplyId);
            msg.FromUserJid = userChatRecord.FromUserJid;
            msg.ToUserJid = userChatRecord.ToUserJid;
            const string displayMessageCode = "RequestControl";
            msg.DisplayMessageCode = displayMessageCode;
            // Content is the sender's display name followed directly by the RequestControl
            // resource text, with no separator added.
            msg.Content = fromUserDisplayName + Application.Current.TryFindResource(displayMessageCode);
            msg.SourceType = SourceType.LANTAVO;
            msg.ToUserName = userChatRecord.ReceiverInfo.Name;
            msg.FromUserName = fromUserDisplayName;
            // In this mode a NoBody request is sent, carrying the code entered in the
            // RemoteCode window.
            if (isNobody)
            {
                msg.RemoteCommand = RemoteCommand.NoBody;
                msg.RemoteCode = userChatRecord.RemoteCode;
            }
            else
            {
                msg.RemoteCommand = RemoteCommand.ControlRequest;
            }

            // Format "N" gives 32 hex digits without hyphens; a new id is created for every
            // message.
            string rSessionId = Guid.NewGuid().ToString("N");
            msg.RsessionId = rSessionId;

            // 填入來源類型與來源 ID
            msg.ChatSource = chatSourceType;
            // When requested, the session id is also used as the chat source id, so the two fields
            // match.
            if (needChatSourceId)
            {
                msg.ChatSourceId = rSessionId;
            }

            remoteMessage = msg;
            errorMsg = null;
            return true;
        }
    }
}
