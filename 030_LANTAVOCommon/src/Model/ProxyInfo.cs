/*
 * Holds proxy server settings, building an absolute URI from host and port and keeping the
 * credentials fixed after construction.
 */
using System;

namespace LANTAVO.Common.Model
{
    /// <summary>
    /// 代理服务器 (網路用)
    /// </summary>
    public class ProxyInfo
    {
        public ProxyInfo(string proxyType, string host, int port, string userName, string password, string domain = null)
        {
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            this.ProxyType = proxyType;
            // Only a null or empty host is rejected above; the scheme is http whatever proxyType
            // holds, and a host the Uri constructor cannot parse makes it throw.
            this.Uri = new Uri(string.Format("http://{0}:{1}", host, port), UriKind.Absolute);
            this.UserName = userName;
            this.Password = password;
            this.Domain = domain;
        }

        public string ProxyType { get; private set; }
        public Uri Uri { get; set; }
        public string Password { get; private set; }
        public string UserName { get; private set; }
        public string Domain { get; private set; }
    }
}
