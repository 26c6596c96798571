// Stand-in for the agsXMPP library: the <message/> stanza.
using System;
using agsXMPP.Xml.Dom;

namespace agsXMPP.protocol.client
{
    /// <summary>
    /// Message stanza in the jabber:client namespace; in this stub Subject can only be read,
    /// whereas agsXMPP's Message also sets it.
    /// </summary>
    public enum MessageType
    {
        normal,
        error,
        chat,
        groupchat,
        headline
    }

    public delegate void MessageHandler(object sender, Message msg);

    public class Message : Element
    {
        public Message() : base("message", "jabber:client")
        {
        }

        public string Id
        {
            get { return GetAttribute("id"); }
            set { SetAttribute("id", value); }
        }

        /// <summary>A missing or unknown type reads as normal (RFC 6121 5.2.2).</summary>
        public MessageType Type
        {
            get
            {
                MessageType type;
                return Enum.TryParse(GetAttribute("type"), out type) ? type : MessageType.normal;
            }
            set { SetAttribute("type", value.ToString()); }
        }

        public Jid To
        {
            get { string to = GetAttribute("to"); return to == null ? null : new Jid(to); }
            set { SetAttribute("to", value == null ? null : value.ToString()); }
        }

        public string Body
        {
            get { return GetTag("body"); }
            set { SetTag("body", value); }
        }

        public string Subject
        {
            get { return GetTag("subject"); }
        }
    }
}
