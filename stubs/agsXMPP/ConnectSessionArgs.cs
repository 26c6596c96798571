// Stand-in for the agsXMPP library: names the stream and the user of a connection that logged in or closed.
using System;

namespace agsXMPP
{
    public class ConnectSessionArgs : EventArgs
    {
        public ConnectSessionArgs(string streamId, string userId)
        {
            StreamId = streamId;
            UserId = userId;
        }

        public string StreamId { get; private set; }

        public string UserId { get; private set; }
    }
}
