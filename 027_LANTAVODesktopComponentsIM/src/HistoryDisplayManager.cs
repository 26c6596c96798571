/*
 * Converts one stored record into a DisplayMessageModel in three steps: pick the message type,
 * deserialize the content into the matching message class, then set the display side and style. A
 * record whose content cannot be read still produces a model, built from its raw content.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.MessageCenter;
using System;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Turns a stored message record (its content is the message as sent, in JSON) into the model
    /// the message controls show.
    /// </summary>
    public static class HistoryDisplayManager
    {
        /// <summary>
        /// userId's messages are shown as sent by the viewer when userIsViewer, else as received.
        /// </summary>
        public static DisplayMessageModel Display(MessageRecord record, string userId, bool userIsViewer)
        {
            ESMessageType type;
            // A type that does not parse, including an empty or null one, is handled as Chat.
            if (!Enum.TryParse(record.MessageType, out type))
            {
                type = ESMessageType.Chat;
            }
            MessageBase message = null;
            try
            {
                switch (type)
                {
                    case ESMessageType.Image:
                        message = JsonHelper.DeserializeJsonToObject<ImageMessage>(record.Content);
                        break;
                    case ESMessageType.TextService:
                        message = JsonHelper.DeserializeJsonToObject<TextServiceMessage>(record.Content);
                        break;
                    default:
                        message = JsonHelper.DeserializeJsonToObject<MessageBase>(record.Content);
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failed read is logged and falls through to the plain-text fallback below.
                LogHelper.ExceptionLog("Chat", "read message record error, id:" + record.MessageId, ex);
            }
            if (message == null)
            {
                // Content that is no message JSON is shown as its text.
                message = new MessageBase(record.SessionId) { Content = record.Content };
                message.MessageId = record.MessageId;
                message.SendTime = record.CreateDate;
            }
            // The record's state overrides any status stored inside the content.
            message.MessageStatus = record.State;

            bool fromUser = record.Sender == userId;
            // With userIsViewer true, the user's own messages are Sended and all others Received;
            // with it false the two sides swap.
            var model = new DisplayMessageModel(false, 0)
            {
                SendData = message,
                Content = message.Content,
                ESMessageType = type,
                Mark = record.Mark,
                DisplayType = fromUser == userIsViewer ? DisplayType.Sended : DisplayType.Received
            };
            switch (type)
            {
                case ESMessageType.Image:
                    model.MessageDisplayType = MessageDisplayType.Image;
                    break;
                case ESMessageType.Chat:
                    // A Chat record from the robot source uses the robot style; other Chat records
                    // are shown as plain text.
                    model.MessageDisplayType = record.ChatSource == ChatSourceType.ROBOT_TEXT ? MessageDisplayType.RobotText : MessageDisplayType.PlainText;
                    break;
                default:
                    // Every other type, TextService included, is shown as a system message.
                    model.MessageDisplayType = MessageDisplayType.System;
                    break;
            }
            return model;
        }
    }
}
