// Stand-in for the agsXMPP library: an <agent/> (jabber:iq:agents), the argument type of XmppClientConnection.OnAgentItem.
using agsXMPP.Xml.Dom;

namespace agsXMPP.protocol.iq.agent
{
    public class Agent : Element
    {
        public Agent() : base("agent", "jabber:iq:agents")
        {
        }
    }
}
