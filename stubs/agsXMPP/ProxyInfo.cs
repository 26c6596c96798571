// Stand-in for the agsXMPP library: the HTTP proxy the client socket tunnels through (CONNECT), with optional credentials.
namespace agsXMPP
{
    public class ProxyInfo
    {
        public ProxyInfo(string host, int port, string userName, string password, string domain)
        {
            Host = host;
            Port = port;
            UserName = userName;
            Password = password;
            Domain = domain;
        }

        public string Host { get; private set; }

        public int Port { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        public string Domain { get; private set; }
    }
}
