/*
 * Reads, writes and deletes registry values and lists subkeys, by default under the application's
 * fixed key in SOFTWARE, with Wow6432Node added on 64-bit Windows. Each public method replaces an
 * empty path with that default and delegates to a private core method. The core method checks with
 * CheckRegistry that the key exists, then opens the key and does the work. Errors are logged
 * through LoggerUtils rather than thrown: readers report false and writers simply return.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace LANTAVO.Common
{
    public static class RegistryReadWriteHelper
    {
        private static RegistryKey RegistryBasePath
        {
            get
            {
                return Registry.LocalMachine;
            }
        }

        /// <summary>
        /// The path is rebuilt on each call, and the choice follows the operating system's bitness,
        /// not the process's bitness.
        /// </summary>
        private static string RegistryDefaultPath
        {
            get
            {
                string basePath = string.Empty;

                if (Environment.Is64BitOperatingSystem)
                {
                    basePath = @"SOFTWARE\Wow6432Node\RENBELIX\SCP\";
                }
                else
                {
                    basePath = @"SOFTWARE\RENBELIX\SCP\";
                }

                return basePath;
            }
        }

        /// <summary>
        /// Opens the subkey read-only only to test that it exists, and disposes it at once. Any
        /// exception, such as denied access, counts as the key being missing.
        /// </summary>
        public static bool CheckRegistry(RegistryKey basePath, string path)
        {
            try
            {
                using (RegistryKey registryKey = basePath.OpenSubKey(path))
                {
                    if (registryKey != null)
                        return true;

                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false both when the key or value is missing and when reading failed, so callers
        /// cannot tell these cases apart. A null key reads the key's unnamed default value, which
        /// UrlOpenBrowserHelper uses for shell\open\command.
        /// </summary>
        public static bool TryReadHKLMCurrentValue(string key,out object value,string path="")
        {
            if (string.IsNullOrEmpty(path))
            {
                path = RegistryDefaultPath;
            }
           

            if ((value = ReadCurrentValueCore(Registry.LocalMachine, path, key)) == null)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Returns the raw registry object, whose type depends on the value kind, or null when the
        /// key or value is absent or the read threw.
        /// </summary>
        private static object ReadCurrentValueCore(RegistryKey basePath, string path, string key)
        {
            object result = null;
            if (basePath == null)
            {
                return result;
            }
            if (!CheckRegistry(basePath, path))
            {
                return result;
            }

            try
            {
                using (RegistryKey rootBasePath = basePath)
                {
                    using (RegistryKey registryKey = rootBasePath.OpenSubKey(path, false))
                    {
                        if (registryKey == null)
                            return null;

                        // The null default makes a missing value come back as null, which the Try
                        // callers turn into false.
                        result = registryKey.GetValue(key, null);
                    }
                }
            }
            catch (Exception ex)
            {
                StringBuilder message = new StringBuilder();
                message.Append("Read registry base path: ");
                message.Append(basePath.Name);
                message.Append("path:");
                message.Append(path);
                message.Append("Key:");
                message.Append(key);
                message.Append("An exception occurs!");
                LoggerUtils.Error("RegistryReadWriteHelper", message.ToString(), ex);
            }
            return result;
        }

        /// <summary>
        /// An existing key with no subkeys yields an empty array and true. Only a missing key or an
        /// error yields false.
        /// </summary>
        public static bool TryReadHKLMSubKeyNames(out string[] names, string path = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                path = RegistryDefaultPath;
            }

            if ((names = ReadSubKeyNamesCore(Registry.LocalMachine,path)) == null)
            {
                return false;
            }
            return true;
        }

        private static string[] ReadSubKeyNamesCore(RegistryKey basePath, string path)
        {
            string[] names = null;
            if (basePath == null)
            {
                return names;
            }
            if (!CheckRegistry(basePath, path))
            {
                return names;
            }
            try
            {
                using (RegistryKey rootBasePath = basePath)
                {
                    using (RegistryKey registryKey = rootBasePath.OpenSubKey(path, false))
                    {
                        if (registryKey == null)
                            return null;

                        names = registryKey.GetSubKeyNames();
                    }
                }
            }
            catch (Exception ex)
            {
                StringBuilder message = new StringBuilder();
                message.Append("Read registry base path: ");
                message.Append(basePath.Name);
                message.Append("path:");
                message.Append(path);
                message.Append("An exception occurs!");
                LoggerUtils.Error("RegistryReadWriteHelper", message.ToString(), ex);
            }
            return names;
        }

        /// <summary>
        /// Performs the same lookup as the HKLM reader but under HKEY_CURRENT_USER. An empty path
        /// still falls back to the same default path.
        /// </summary>
        public static bool TryReadHKCUCurrentValue(string key, out object value, string path = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                path = RegistryDefaultPath;
            }

            if ((value = ReadCurrentValueCore(Registry.CurrentUser, path, key)) == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lists subkeys under HKEY_CURRENT_USER, with the same false-on-missing-or-error rule as
        /// the HKLM version.
        /// </summary>
        public static bool TryReadHKCUSubKeyNames(out string[] names, string path = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                path = RegistryDefaultPath;
            }

            if ((names = ReadSubKeyNamesCore(Registry.CurrentUser, path)) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores value as a string, creating the key path first when it does not exist.
        /// </summary>
        public static void WriteHKLMCurrentValue(string key, string value, string path = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                path = RegistryDefaultPath;
            }

            WriteCurrentValueCore(Registry.LocalMachine, path, key, value);
        }

        private static void WriteCurrentValueCore(RegistryKey basePath, string path, string key, string value)
        {
            if (basePath == null)
            {
                return;
            }
            try
            {
                if (!CheckRegistry(basePath, path))
                {
                    // CreateSubKey creates every missing level of path. The key is then opened
                    // again, writable, just below.
                    basePath.CreateSubKey(path);
                }
                using (RegistryKey rootBasePath = basePath)
                {
                    using (RegistryKey registryKey = rootBasePath.OpenSubKey(path, true))
                    {
                        // Passing a string to SetValue stores a REG_SZ value, replacing any
                        // existing value with that name.
                        registryKey.SetValue(key, value);
                    }
                }
            }
            catch (Exception ex)
            {
                StringBuilder message = new StringBuilder();
                message.Append("Write registry base path: ");
                message.Append(basePath.Name);
                message.Append("path:");
                message.Append(path);
                message.Append("Key:");
                message.Append(key);
                message.Append("Value:");
                message.Append(value);
                message.Append("An exception occurs!");
                LoggerUtils.Error("RegistryReadWriteHelper", message.ToString(), ex);
            }
           
        }

        /// <summary>
        /// Does nothing when the key is missing, because the core method returns after
        /// CheckRegistry fails.
        /// </summary>
        public static void DeleteHKLMCurrentValue(string key, string path = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                path = RegistryDefaultPath;
            }

            DeleteCurrentValueCore(Registry.LocalMachine, path, key);
        }

        private static void DeleteCurrentValueCore(RegistryKey basePath, string path, string key)
        {
            if (basePath == null)
            {
                return;
            }

            if (!CheckRegistry(basePath, path))
            {
                return;
            }

            try
            {
                using (RegistryKey rootBasePath = basePath)
                {
                    using (RegistryKey registryKey = rootBasePath.OpenSubKey(path, true))
                    {
                        // Because throwOnMissingValue is false, deleting an absent value does
                        // nothing instead of throwing.
                        registryKey.DeleteValue(key, false);
                    }
                }
            }
            catch (Exception ex)
            {
                StringBuilder message = new StringBuilder();
                message.Append("Delete registry base path: ");
                message.Append(basePath.Name);
                message.Append("path:");
                message.Append(path);
                message.Append("Key:");
                message.Append(key);
                message.Append("An exception occurs!");
                LoggerUtils.Error("RegistryReadWriteHelper", message.ToString(), ex);
            }
        }
    }
}
