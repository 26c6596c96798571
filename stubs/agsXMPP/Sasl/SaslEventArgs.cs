// Stand-in for the agsXMPP library: raised before SASL authentication starts, naming the mechanism used.
using System;

namespace agsXMPP.Sasl
{
    public delegate void SaslEventHandler(object sender, SaslEventArgs args);

    public class SaslEventArgs : EventArgs
    {
        public string Mechanism { get; internal set; }
    }
}
