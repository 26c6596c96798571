/*
 * Recognizes an AP server machine from the Conductor client install. It reads the client folder
 * from the registry, finds ConductorC.INI there, and accepts the machine only when the ini's
 * Server Information ComputerName names this machine. The program version is also read from the
 * ini but is optional. TryDetectRoleCore receives a registry view from its caller, and each failed
 * step logs why and returns false with a null result.
 */
namespace LANTAVO.Desktop.Integration
{
    using Microsoft.Win32;
    using LANTAVO.Common;
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// 有一定的通用性的AP识别类，各个程序尽量使用统一的识别方式进行识别
    /// </summary>
    internal sealed class GeneralAPDetector : DetectorBase
    {
        #region private readonly

        private const string LOG_NAME = "GeneralAPDetector";

        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE in the registry view passed to TryDetectRoleCore, so the
        /// 32-bit and 64-bit registries can be searched separately.
        /// </summary>
        private const string COUNDUCTOR_REGISTRY_PATH = @"SOFTWARE\RENBELIX\Conductor";
        private const string CLIENT_PATH = "ClientPath";
        private const string COUNDUCTOR_C_INI = "ConductorC.INI";

        private const string SERVER_INFOMATION = "Server Information";
        private const string COMPUTER_NAME = "ComputerName";

        /// <summary>本机主机名称
        /// </summary>
        private const string LOCALHOST = "localhost";

        /// <summary>本机IP
        /// </summary>
        private const string LOCALHOST_IP = "127.0.0.1";
        #endregion

        protected override string LogFileName
        {
            get
            {
                return LOG_NAME;
            }
        }

        /// <summary>DetectRoleCore
        /// </summary>
        /// <param name="registryView"></param>
        /// <param name="machineRoleInfo"></param>
        /// <returns></returns>
        protected override bool TryDetectRoleCore(RegistryView registryView, out MachineRoleInfoBase machineRoleInfo)
        {
            machineRoleInfo = null;
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
            {
                using (RegistryKey conductorKey = localKey.OpenSubKey(COUNDUCTOR_REGISTRY_PATH))
                {
                    if (conductorKey == null) // 这可能不是AP电脑
                    {
                        LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " registry key \"" + COUNDUCTOR_REGISTRY_PATH + "\" not exist");
                        return false;
                    }
                    // GetValue returns null when the value is missing, which is treated as no AP
                    // install.
                    object clientPathValue = conductorKey.GetValue(CLIENT_PATH);
                    if (clientPathValue == null) // 这可能不是AP电脑
                    {
                        LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " not get registry value \"" + CLIENT_PATH + "\"");
                        return false;
                    }
                    // Used as the folder that holds ConductorC.INI, and reported as the role's
                    // program path.
                    string clientPath = clientPathValue.ToString();
                    string programVersion = string.Empty;
                    string fileName;
                    if (!TryGetIniFile(clientPath, COUNDUCTOR_C_INI, out fileName))
                    {
                        LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " not found ini file \"" + Path.Combine(clientPath, COUNDUCTOR_C_INI) + "\"");
                        return false;
                    }

                    string computerName = string.Empty;
                    // A ComputerName that does not name this machine means no AP role is reported,
                    // even though the client is installed.
                    if (!TryGetComputerNameByIni(fileName, out computerName))
                    {
                        LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " ini file " + Path.Combine(clientPath, COUNDUCTOR_C_INI) + " not found [Server Information] ComputerName");
                        return false;                         
                    }
                    if (!ComputerNameIsLocal(computerName))
                    {
                        LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " ini file " + Path.Combine(clientPath, COUNDUCTOR_C_INI) + " get ComputerName not local ip");
                        return false;                         
                    }
                    // 版本
                    if (!TryGetProductVersionByIni(fileName, out programVersion))
                    {
                        // A missing version is only logged; the role is still reported.
                        LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " not get program version");
                    }
                    LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " got machine role info. program path:" + clientPath + " program version:" + programVersion);
                    // Uses the base MachineRoleInfoBase, since an AP role carries no extra
                    // details.
                    machineRoleInfo = new MachineRoleInfoBase(MachineRoleType.APServer, clientPath, programVersion);
                    return true;
                }
            }
            
        }

        /// <summary>尝试获取ComputerName
        /// </summary>
        /// <param name="iniFileName"></param>
        /// <param name="computerName"></param>
        /// <returns></returns>
        private bool TryGetComputerNameByIni(string iniFileName, out string computerName)
        {
            return TryGetIniValue(iniFileName, SERVER_INFOMATION, COMPUTER_NAME, out computerName);
        }

        /// <summary>
        /// Decides whether a ComputerName from the ini refers to this machine, by name or by
        /// address.
        /// </summary>
        private bool ComputerNameIsLocal(string computerName)
        {
            // A blank entry counts as not local, so detection fails.
            if (string.IsNullOrWhiteSpace(computerName))
            {
                return false;
            }
            // For example, "LocalHost" matches regardless of case.
            if (LOCALHOST.Equals(computerName, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            IPAddress ipAddress;
            // A host name counts as local only when it equals this machine's own name; only IP
            // text is compared further.
            if (!IPAddress.TryParse(computerName, out ipAddress))
            {
                return Environment.MachineName.Equals(computerName, StringComparison.InvariantCultureIgnoreCase)
                    || Dns.GetHostName().Equals(computerName, StringComparison.InvariantCultureIgnoreCase);
            }
            if (IPAddress.IsLoopback(ipAddress))
            {
                return true;
            }
            // Resolves this machine's own host name to get its current addresses; the lookup is
            // repeated on every call.
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            if (hostEntry == null)
            {
                return false;
            }
            foreach (IPAddress address in hostEntry.AddressList)
            {
                // Only IPv4 addresses are compared, so a non-loopback IPv6 entry such as fe80::1
                // returns false.
                if (address != null && address.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (address.ToString().Equals(computerName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }

                }
            }
            return false;
        }
    }
}
