// Stand-in for the agsXMPP library: the client's TCP socket (direct, or tunnelled through an HTTP proxy with CONNECT).
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace agsXMPP.Net
{
    public enum SocketConnectionType
    {
        Direct
    }

    public class BaseSocket
    {
        public delegate void OnSocketDataHandler(object sender, byte[] data, int count);

        /// <summary>Checks the server certificate of a TLS socket; this client speaks plain TCP only (UseSSL false).</summary>
        public event RemoteCertificateValidationCallback OnValidateCertificate;

        internal TcpClient Connect(string host, int port, ProxyInfo proxy)
        {
            var client = new TcpClient();
            try
            {
                if (proxy == null)
                {
                    client.Connect(host, port);
                    client.NoDelay = true;
                    return client;
                }
                client.Connect(proxy.Host, proxy.Port);
                client.NoDelay = true;
                var request = new StringBuilder();
                request.Append("CONNECT ").Append(host).Append(':').Append(port).Append(" HTTP/1.1\r\n");
                request.Append("Host: ").Append(host).Append(':').Append(port).Append("\r\n");
                if (!string.IsNullOrEmpty(proxy.UserName))
                {
                    string user = string.IsNullOrEmpty(proxy.Domain) ? proxy.UserName : proxy.Domain + "\\" + proxy.UserName;
                    request.Append("Proxy-Authorization: Basic ")
                        .Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + proxy.Password))).Append("\r\n");
                }
                request.Append("\r\n");
                NetworkStream stream = client.GetStream();
                byte[] bytes = Encoding.ASCII.GetBytes(request.ToString());
                stream.Write(bytes, 0, bytes.Length);
                // The answer is read byte by byte up to the blank line, so no XMPP byte is taken from the stream.
                var answer = new StringBuilder();
                while (!answer.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
                {
                    int b = stream.ReadByte();
                    if (b < 0) throw new IOException("The proxy closed the connection.");
                    answer.Append((char)b);
                }
                string status = answer.ToString().Split('\r')[0];
                string[] parts = status.Split(' ');
                if (parts.Length < 2 || parts[1] != "200")
                {
                    throw new IOException("The proxy refused CONNECT " + host + ":" + port + ": " + status);
                }
                return client;
            }
            catch
            {
                client.Close();
                throw;
            }
        }
    }
}
