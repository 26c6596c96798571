/*
 * Reads the stored proxy choice from the registry and turns it into a ProxyInfo. The stored
 * ProxyType decides the route: missing, unreadable or None means no proxy. ByBrowser asks the
 * system default proxy what it would use for a fixed test URL, and ByManual reads host, port,
 * user, encrypted password and domain values. Only the ByBrowser and ByManual routes can return
 * true.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.IO.IsolatedStorage;
using System.Net;
using System.Security.Cryptography;
using System.Xml.Serialization;
using SCP.Encryption;
using LANTAVO.Common.Model;

namespace LANTAVO.Common
{
    public static class ProxyHelper
    {
        public const string TRYCONNECTURL = @"http://www.microsoft.com";

        public static bool TryGetProxySetting(out ProxyInfo proxyInfo)
        {
            proxyInfo = null;
            object tempValue;
            ProxySetHelper.ProxyType proxyType = ProxySetHelper.ProxyType.None;

            // Fails when the value is missing, is not text Enum.TryParse accepts as a ProxyType
            // name or number, or is None.
            if (!RegistryReadWriteHelper.TryReadHKLMCurrentValue("ProxyType", out tempValue, "") || !Enum.TryParse<ProxySetHelper.ProxyType>(tempValue.ToString(), out proxyType) || proxyType == ProxySetHelper.ProxyType.None)
            {
                return false;
            }

            if (proxyType == ProxySetHelper.ProxyType.ByBrowser)
            {
                Uri testUri = new Uri(TRYCONNECTURL);
                IWebProxy proxy = WebRequest.DefaultWebProxy;
                Uri proxyUri = proxy.GetProxy(testUri);

                // GetProxy returns the target URI itself when requests would go direct, so equal
                // URIs mean no browser proxy is configured.
                if (testUri.AbsoluteUri == proxyUri.AbsoluteUri)
                {
                    return false;
                }

                var cre = proxy.Credentials;
                string username, password, domain;
                if (cre == null)
                {
                    username = string.Empty;
                    password = string.Empty;
                    domain = string.Empty;
                }
                else
                {
                    // Credentials are looked up for the test URI under the NTLM scheme.
                    var networkCredential = cre.GetCredential(testUri,"NTLM");
                    username = networkCredential.UserName;
                    password = networkCredential.Password;
                    domain = networkCredential.Domain;
                }
                // The type is stored as its integer value in decimal digits. DnsSafeHost gives the
                // proxy host without brackets or port.
                proxyInfo = new ProxyInfo(((int)proxyType).ToString("D"), proxyUri.DnsSafeHost, proxyUri.Port, username, password, domain);
                return true;
            }
            else if (proxyType == ProxySetHelper.ProxyType.ByManual)
            {
                object tmp = null;
                string ip = string.Empty;
                int port = 0;
                string username = string.Empty;
                string password = string.Empty;
                string domain = string.Empty;
                if(RegistryReadWriteHelper.TryReadHKLMCurrentValue("ProxyIp", out tmp , ""))
                {
                    ip = tmp.ToString();
                };

                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("ProxyPort", out tmp, ""))
                {
                    // An unparsable port leaves port at 0, because TryParse writes 0 on failure.
                    int.TryParse( tmp.ToString(), out port);
                }

                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("ProxyUsername", out tmp, ""))
                {
                    username = tmp.ToString();
                }

                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("ProxyPwd", out tmp, ""))
                {
                    // The stored password is decrypted with DESEncrypt before use.
                    password = DESEncrypt.Decrypt(tmp.ToString());
                }

                if (RegistryReadWriteHelper.TryReadHKLMCurrentValue("ProxyDomain", out tmp, ""))
                {
                    domain = tmp.ToString();
                }
                // Returns false when the IP is empty, and true even when the port is 0.
                if (string.IsNullOrEmpty(ip))
                {
                    return false;
                }
                proxyInfo = new ProxyInfo(((int)proxyType).ToString("D"), ip, port, username, password, domain);
                return true;
            }

            // Any other ProxyType value falls through to false.
            return false;
        }

    }
}
