/*
 * Base for registry-based role detectors. TryDetectRole calls the subclass's TryDetectRoleCore
 * with the 64-bit registry view first, and with the 32-bit view only when that fails. Subclasses
 * chain the protected helpers: read an install folder from a value under the Conductor key, find
 * an ini file in that folder, then read values such as the product version from it. Every helper
 * returns false and sets its out value to null when a key, value, file or entry is missing or
 * blank.
 */
using System;
using LANTAVO.Common;
using System.IO;
using Microsoft.Win32;

namespace LANTAVO.Desktop.Integration
{
    /// <summary>
    /// Looks for product install data under HKLM\SOFTWARE\RENBELIX\Conductor. Subclasses supply the
    /// detection for one registry view.
    /// </summary>
    internal abstract class DetectorBase : ISupportDetectRole
    {
        protected const string RENBELIX_REGISTRY_PATH = @"SOFTWARE\RENBELIX";
        protected const string CONDUCTOR = "Conductor";
        protected const string PRODUCT_VERSION = "ProductVersion";
        protected const string VERSION = "Version";

        /// <summary>
        /// Put in front of each log line, so entries from different detectors in the shared log can
        /// be told apart.
        /// </summary>
        protected abstract string LogFileName { get; }

        protected abstract bool TryDetectRoleCore(RegistryView registryView, out MachineRoleInfoBase machineRoleInfo);


        public virtual bool TryDetectRole(out MachineRoleInfoBase machineRoleInfo)
        {
            LogHelper.OperationLog(ConstUtils.DETECT_ESCLIENT_INSTALL_LOG_NAME, LogFileName + " detect role by x64 registry...");

            if (TryDetectRoleCore(RegistryView.Registry64, out machineRoleInfo))
            {
                return true;
            }

            LogHelper.OperationLog(ConstUtils.DETECT_ESCLIENT_INSTALL_LOG_NAME, LogFileName + " detect role by x86 registry...");

            // On failure, machineRoleInfo holds whatever the 32-bit attempt set, because each call
            // assigns the out value again.
            if (TryDetectRoleCore(RegistryView.Registry32, out machineRoleInfo))
            {
                return true;
            }

            return false;
        }

        protected bool TryGetProgramPath(RegistryView registryView, string keyName, out string programPath)
        {
            using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
            {
                // The key is opened read-only, and a missing key ends the lookup with a null path
                // instead of an exception.
                using (var renbelixRegistryKey = localMachineKey.OpenSubKey(RENBELIX_REGISTRY_PATH, false))
                {
                    if (renbelixRegistryKey == null)
                    {
                        programPath = null;
                        return false;
                    }

                    return TryGetProgramPathCore(renbelixRegistryKey, keyName, out programPath);
                }
            }
        }

        protected bool TryGetProgramPathCore(RegistryKey renbelixRegistryKey, string keyName, out string programPath)
        {
            using (var conductorRegistryKey = renbelixRegistryKey.OpenSubKey(CONDUCTOR, false))
            {
                if (conductorRegistryKey == null)
                {
                    programPath = null;
                    return false;
                }

                var keyValue = conductorRegistryKey.GetValue(keyName);

                // programPath is assigned inside the test, so a value such as "  " is read,
                // rejected and then reset to null; a registry value that is not a string is turned
                // into text by ToString.
                if (keyValue == null || string.IsNullOrWhiteSpace(programPath = keyValue.ToString()))
                {
                    programPath = null;
                    return false;
                }

                return true;
            }
        }

        protected bool TryGetIniFile(string programPath, string fileName, out string iniFileName)
        {
            // The combined path is kept only when the file exists; for example, folder C:\App and
            // file x.ini give C:\App\x.ini.
            iniFileName = Path.Combine(programPath, fileName);

            if (!File.Exists(iniFileName))
            {
                iniFileName = null;
                return false;
            }

            return true;
        }

        protected bool TryGetIniValue(string fileName, string section, string key, out string value)
        {
            value = IniFileHelper.ReadIni(fileName, section, key);

            if (string.IsNullOrWhiteSpace(value))
            {
                value = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads key Version in section ProductVersion, so a blank or missing version also returns
        /// false.
        /// </summary>
        protected bool TryGetProductVersionByIni(string fileName, out string version)
        {
            return TryGetIniValue(fileName, PRODUCT_VERSION, VERSION, out version);
        }
    }
}
