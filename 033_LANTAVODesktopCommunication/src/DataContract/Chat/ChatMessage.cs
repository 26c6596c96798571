/*
 * Chat payload: adds the message text and the sender's display name to the MessageBase envelope.
 * Both are virtual properties backed by plain fields.
 */
using LANTAVO.Desktop.Communication.DataContract;

namespace LANTAVO.Desktop.Communication.DataContract.Chat
{
    public class ChatMessage : MessageBase
    {
        private string message;
        private string sourceName;

        public virtual string Message
        {
            get { return message; }
            set { message = value; }
        }

        public virtual string SourceName
        {
            get { return sourceName; }
            set { sourceName = value; }
        }
    }
}
