// Stand-in for the agsXMPP library: the <presence/> stanza.
using agsXMPP.Xml.Dom;

namespace agsXMPP.protocol.client
{
    public delegate void PresenceHandler(object sender, Presence pres);

    public class Presence : Element
    {
        public Presence() : base("presence", "jabber:client")
        {
        }
    }
}
