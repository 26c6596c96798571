/*
 * Recognizes a database server machine. It requires the RENBELIX_REGISTRY_PATH key to contain, at
 * any depth, a RegInfo subkey with a non-blank RegIP value. It then looks for the server program
 * path in both registry views and, when ConductorS.INI is found there, reads the database server
 * name and program version from it. The server name falls back to the RegIP value, so once RegIP
 * is found a DB role is reported.
 */
namespace LANTAVO.Desktop.Integration
{
    using Microsoft.Win32;
    using LANTAVO.Common;

    /// <summary>
    /// 有一定的通用性的DB识别类，各个程序尽量使用统一的识别方式进行识别
    /// </summary>
    internal sealed class GeneralDBDetector : DetectorBase
    {
        #region private readonly

        private const string LOG_NAME = "GeneralDBDetector";

        /// <summary>
        /// RegInfo is matched as a subkey name at any depth under the product key, and RegIP as a
        /// value inside it.
        /// </summary>
        private const string REG_INFO = "RegInfo";
        private const string REG_IP = "RegIP";
        
        #region 数据库服务器
        
        private const string SERVER_PATH = "ServerPath";
        private const string CONDUCTOR_S_INI = "ConductorS.INI";

        private const string DBE_SETTING = "DBE Setting";
        private const string MAIN_SERVER_NAME = "MainServerName";

        #endregion
        #endregion

        protected override string LogFileName
        {
            get
            {
                return LOG_NAME;
            }
        }

        protected override bool TryDetectRoleCore(RegistryView registryView, out MachineRoleInfoBase machineRoleInfo)
        {
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
            {
                // Read from the view given by registryView, unlike the program path lookup below.
                using (RegistryKey renbelixKey = localKey.OpenSubKey(RENBELIX_REGISTRY_PATH))
                {
                    if (renbelixKey == null) // 这可能不是DB电脑
                    {
                        LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " registry key \"" + RENBELIX_REGISTRY_PATH + "\" not exist");
                        machineRoleInfo = null;
                        return false;
                    }
                    object regIPValue;
                    if (!TryGetRegistryKeyValue(renbelixKey, REG_INFO, REG_IP, out regIPValue))
                    {
                        LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " not found registry key \"??\\" + REG_INFO + "\\" + REG_IP + "\"");
                        machineRoleInfo = null;
                        return false;
                    }
                    string dbServerName = string.Empty;
                    string programVersion = string.Empty;
                    bool isSuccessTryGetDBServerNameByIni = false;
                    string programPath = string.Empty;
                    // Tries the 64-bit view first and the 32-bit view second, independent of
                    // registryView; the first view that reports success supplies programPath.
                    if (TryGetProgramPath(RegistryView.Registry64, SERVER_PATH, out programPath) || TryGetProgramPath(RegistryView.Registry32, SERVER_PATH, out programPath))
                    {
                        LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " found registry key, program path " + programPath);
                        string fileName;
                        if (TryGetIniFile(programPath, CONDUCTOR_S_INI, out fileName))
                        {
                            // Only reached when the ini file is found; otherwise the name and
                            // version keep their empty defaults.
                            isSuccessTryGetDBServerNameByIni = TryGetDBServerNameByIni(fileName, out dbServerName);
                            if (!TryGetProductVersionByIni(fileName, out programVersion))
                            {
                                LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " not get program version");
                            }
                        }
                    }
                    if (!isSuccessTryGetDBServerNameByIni)
                    {
                        dbServerName = regIPValue.ToString();
                        LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " can't get db server name by ini." + dbServerName);
                    }

                    LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " got machine role info. program path:" + programPath + " program version:" + programVersion + " db server name:" + dbServerName);
                    // The role is reported whether or not the path, ini and version lookups
                    // succeeded.
                    machineRoleInfo = new DBMachineInfo(MachineRoleType.DBServer, programPath, programVersion, dbServerName);
                    return true;
                }
            }
        }

        /// <summary>尝试获取Key及其SubKey
        /// </summary>
        /// <param name="registryKey"></param>
        /// <param name="findSubKeyName"></param>
        /// <param name="findKeyName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool TryGetRegistryKeyValue(RegistryKey registryKey, string findSubKeyName, string findKeyName, out object value)
        {
            // Searches depth-first through the subkeys of registryKey, in the order GetSubKeyNames
            // returns them. It stops at the first subkey named findSubKeyName whose findKeyName
            // value is non-blank.
            if (registryKey == null)
            {
                value = null;
                return false;
            }
            // A key with no subkeys ends this branch of the recursion.
            if (registryKey.SubKeyCount <= 0)
            {
                value = null;
                return false;
            }
            var subKeyNames = registryKey.GetSubKeyNames();
            foreach (var item in subKeyNames)
            {
                using (RegistryKey subKey = registryKey.OpenSubKey(item))
                {
                    // Registry names are not case-sensitive, and some registries hand them back
                    // in another case, so the name is matched ignoring case.
                    if (string.Equals(item, findSubKeyName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // A matching subkey whose value is missing or blank does not end the
                        // search; its own subkeys are searched next.
                        if ((value = subKey.GetValue(findKeyName)) != null && !string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            return true;
                        }
                    }
                    // 进入被测目录树的下一层
                    if (TryGetRegistryKeyValue(subKey, findSubKeyName, findKeyName, out value))
                    {
                        return true;
                    }
                }
            }
            // Reached when no subkey at this level or below holds a usable value.
            value = null;
            return false;
        }


        /// <summary>从ini文件获取数据库服务器名称
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="dbServerName"></param>
        /// <returns></returns>
        private bool TryGetDBServerNameByIni(string fileName, out string dbServerName)
        {
            // Reads MainServerName from the DBE Setting section of ConductorS.INI.
            dbServerName = LANTAVO.Common.IniFileHelper.ReadIni(fileName, DBE_SETTING, MAIN_SERVER_NAME);
            if (string.IsNullOrWhiteSpace(dbServerName))
            {
                // Blank results are set to null, so callers see false with no name.
                dbServerName = null;
                return false;
            }
            return true;
        }

        

    }

}
