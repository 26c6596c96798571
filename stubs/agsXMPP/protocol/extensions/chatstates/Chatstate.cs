// Stand-in for the agsXMPP library: the chat states of XEP-0085 (namespace imported by the IM chat control).
namespace agsXMPP.protocol.extensions.chatstates
{
    public enum Chatstate
    {
        active,
        inactive,
        composing,
        gone,
        paused
    }
}
