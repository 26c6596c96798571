/*
 * Common envelope for the message payloads in this namespace: type, source type, source id and
 * description, content text and an attach string, each a plain field-backed property. Subclass
 * constructors such as those of RemoteMessageBase and DocMessage preset MessageType and
 * SourceType. The processor converts whole objects to and from JSON through JsonHelper.
 */
using System;

namespace LANTAVO.Desktop.Communication.DataContract
{
    public class MessageBase
    {
        /// <summary>
        /// Until a subclass constructor or a caller sets them, these hold the first enum members,
        /// Chat and LANTAVO (value 0).
        /// </summary>
        private MessageType messageType;
        private SourceType sourceType;
        private String sourceId;
        private String sourceDescription;
        private String content;
        private String attachInfo;

        public MessageType MessageType
        {
            get { return messageType; }
            set { messageType = value; }
        }

        public SourceType SourceType
        {
            get { return sourceType; }
            set { sourceType = value; }
        }

        public String SourceId
        {
            get { return sourceId; }
            set { sourceId = value; }
        }

        public String SourceDescription
        {
            get { return sourceDescription; }
            set { sourceDescription = value; }
        }

        public String Content
        {
            get { return content; }
            set { content = value; }
        }

        public String AttachInfo
        {
            get { return attachInfo; }
            set { attachInfo = value; }
        }

        public void Do(object state)
        {
        }
    }
}
