/*
 * Prepares process-wide networking at startup. Initialise starts logging first, then chooses the
 * allowed TLS protocols from the runtime release value in the registry. Last, it attaches a
 * certificate validation callback that logs each check and accepts a server certificate only when
 * no SSL policy errors are reported.
 */
using System.IO.IsolatedStorage;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using log4net;

namespace LANTAVO.Desktop.Core
{
    public class BootStrapper
    {
        public static void Initialise()
        {
            // Runs first so that logging is configured before the validation callback writes to
            // the Shell logger.
            LANTAVO.Desktop.Core.Log.LogBootStrapper.Init();

            Get45or451FromRegistry();

            //web服务器安全证书校验
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
            {
                var logHelper = LogManager.GetLogger("Shell");
                logHelper.Info("parse start！"); 
                try
                {
                    logHelper.Info(sslPolicyErrors.ToString());
                }
                catch (Exception) { }

                return sslPolicyErrors == SslPolicyErrors.None;
            };
        }

        public static void Get45or451FromRegistry()
        {
            const string subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(subkey))
            {
                // A missing Release value converts to 0, which selects plain Tls.
                int releaseKey = Convert.ToInt32(key.GetValue("Release"));
                // Checked from the highest threshold down. 393295 or more selects Tls12 alone,
                // 378389 up to 393294 selects Tls11 with Tls12, and anything lower selects Tls;
                // for example, 390000 gives Tls11|Tls12.
                if (CheckFor46DotVersion(releaseKey))
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
                else if (CheckFor45DotVersion(releaseKey))
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                else
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                }
            }
        }

        private static bool CheckFor45DotVersion(int releaseKey)
        {
            if (releaseKey >= 378389)
            {
                return true;
            }

            return false;
        }

        private static bool CheckFor46DotVersion(int releaseKey)
        {
            if (releaseKey >= 393295)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This public overload reads the registry on every call and caches nothing.
        /// </summary>
        public static bool CheckFor46DotVersion()
        {
            const string subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(subkey))
            {
                int releaseKey = Convert.ToInt32(key.GetValue("Release"));
                if (releaseKey >= 393295)
                {
                    return true;
                }
                return false;
            }
        }

    }
}
