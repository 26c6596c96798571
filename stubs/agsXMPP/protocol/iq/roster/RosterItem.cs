// Stand-in for the agsXMPP library: a roster <item/> (jabber:iq:roster), the argument type of XmppClientConnection.OnRosterItem.
using agsXMPP.Xml.Dom;

namespace agsXMPP.protocol.iq.roster
{
    public class RosterItem : Element
    {
        public RosterItem() : base("item", "jabber:iq:roster")
        {
        }
    }
}
