using System;

namespace LANTAVO.Desktop.Remote
{
    /// <summary>
    /// Thrown by VNCRemoteControl.Start when the remote service gives no VNC id; the caller may try
    /// again.
    /// </summary>
    public class VNCGetIdFaildException : Exception
    {
        public VNCGetIdFaildException(string message)
            : base(message)
        {
        }
    }
}
