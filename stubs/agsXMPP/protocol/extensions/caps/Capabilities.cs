// Stand-in for the agsXMPP library: the entity capabilities (XEP-0115) the client announces in its presence.
namespace agsXMPP.protocol.extensions.caps
{
    public class Capabilities
    {
        public string Node { get; set; }
    }
}
