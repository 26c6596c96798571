/*
 * Configures the process-wide default proxy used by WebRequest from values stored under the
 * default HKLM registry path of RegistryReadWriteHelper. SetGlobalProxy reads six named values,
 * decrypts the stored password and passes everything to SetGlobalProxyCore, which chooses the
 * system proxy, a manual proxy or none. Any exception is logged with the settings gathered so far,
 * with the password masked, and leaves the default proxy cleared.
 */
using SCP.Encryption;
using System;
using System.Net;
using System.Text;

namespace LANTAVO.Common
{
    public static class ProxySetHelper
    {
        #region const variables.
        /// <summary>
        /// Registry value names that SetGlobalProxy reads under the default path of
        /// RegistryReadWriteHelper.
        /// </summary>
        public const string PROXYTYPE = "ProxyType";
        public const string PROXYIP = "ProxyIp";
        public const string PROXYPORT = "ProxyPort";
        public const string PROXYUSERNAME = "ProxyUsername";
        public const string PROXYPWD = "ProxyPwd";
        public const string PROXYDOMAIN = "ProxyDomain";
        #endregion

        /// <summary>
        /// A missing value keeps its default: type None, empty strings and port 0. An empty
        /// registry therefore ends with no proxy.
        /// </summary>
        public static void SetGlobalProxy()
        {
            object objectValue;
            ProxyType proxyType = ProxyType.None;
            string ip = string.Empty;
            int port = 0;
            string username = string.Empty;
            string pwd = string.Empty;
            string domain = string.Empty;

            try
            {
                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue(PROXYTYPE, out objectValue))
                {
                    // TryParse accepts a name or a number, so "ByManual" and "2" both give
                    // ByManual. On failure it sets proxyType to None.
                    Enum.TryParse(objectValue.ToString(), out proxyType);
                }
                object result = null;
                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue(PROXYIP, out result))
                {
                    ip = result.ToString();
                }
                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue(PROXYPORT, out result))
                {
                    // A non-numeric port leaves port at 0, because TryParse writes 0 when it
                    // fails.
                    int.TryParse(result.ToString(), out port);
                }
                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue(PROXYUSERNAME, out result))
                {
                    username = result.ToString();
                }
                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue(PROXYPWD, out result))
                {
                    // The stored password is encrypted. If decryption throws, control goes to the
                    // catch below, which clears the proxy.
                    pwd = DESEncrypt.Decrypt(result.ToString());
                }
                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue(PROXYDOMAIN, out result))
                {
                    domain = result.ToString();
                }
                SetGlobalProxyCore(proxyType, ip, port, username, pwd, domain);
            }
            catch (Exception ex)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine("Proxy setting fail!");
                builder.Append("Type:");
                builder.AppendLine(proxyType.ToString());
                if (!string.IsNullOrWhiteSpace(ip))
                {
                    builder.Append("Ip:");
                    builder.AppendLine(ip);
                }
                builder.Append("Port:");
                builder.AppendLine(port.ToString());
                if (!string.IsNullOrWhiteSpace(username))
                {
                    builder.Append("Username:");
                    builder.AppendLine(username);
                }
                // Only the presence of a password is logged, never its text.
                if (!string.IsNullOrWhiteSpace(pwd))
                {
                    builder.Append("Password:");
                    builder.AppendLine("******");
                }
                if (!string.IsNullOrWhiteSpace(domain))
                {
                    builder.Append("Domain:");
                    builder.AppendLine(domain);
                }
                LogHelper.ExceptionLog("ProxySetHelperError", builder.ToString(), ex);
                // Whatever step failed, the process ends with no default proxy.
                WebRequest.DefaultWebProxy = null;
            }
        }

        /// <summary>
        /// ByBrowser uses the system proxy and attaches the logged-on user's credentials.
        /// </summary>
        private static void SetGlobalProxyCore(ProxyType proxyType, string ip, int port, string username, string pwd, string domain)
        {
            // A stored number outside the enum, such as 3, still parses successfully, falls into
            // default and clears the proxy.
            switch (proxyType)
            {
                case ProxyType.ByBrowser:
                    WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                    WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    break;
                case ProxyType.ByManual:
                    // Credentials are always attached to a manual proxy, even when username,
                    // password and domain are empty.
                    WebRequest.DefaultWebProxy = new WebProxy(ip, port) { Credentials = new NetworkCredential(username, pwd, domain) };
                    break;
                case ProxyType.None:
                default: WebRequest.DefaultWebProxy = null; break;
            }
        }

        /// <summary>
        /// These numbers can be what is stored under ProxyType, so changing them changes how
        /// existing registry values are read.
        /// </summary>
        public enum ProxyType
        {
            None = 0,
            ByBrowser = 1,
            ByManual = 2
        }
    }
}
