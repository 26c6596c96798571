/*
 * Reads and writes configuration objects as XML files. TrySaveConfigFile creates the target
 * folder, serializes with SerializationUtils.XmlSerialize and overwrites the file.
 * TryReadConfigFile deserializes an existing file and, when asked, creates a new default instance
 * and saves it through TrySaveConfigFile. Errors from serializing, reading, writing or creating
 * folders are caught, logged and reported as a false result rather than thrown.
 */
using Zentelix.EsClient.Appilication;
using System;
using System.IO;

namespace LANTAVO.Desktop.Integration
{
    /// <summary>支持配置文件(xml)读写工具类
    /// </summary>
    public static class ConfigFileHelper
    {
        /// <summary>
        /// Default log name for the save and read methods, and the fixed log name for folder
        /// creation errors.
        /// </summary>
        private const string LOG_NAME = "ConfigFileHelper";
        /// <summary>保存配置文件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="saveFileFullName">保存路径</param>
        /// <param name="config">配置文件</param>
        /// <param name="logName">日志名称</param>
        /// <returns></returns>
        public static bool TrySaveConfigFile<T>(string saveFileFullName, T config,string logName = LOG_NAME)
        {
            // A null, empty or blank path returns false without logging.
            if (string.IsNullOrWhiteSpace(saveFileFullName))
            {
                return false;
            }
            var fileInfo = new FileInfo(saveFileFullName);
            // Runs before the try block. If the folder cannot be created, the failure is only
            // logged, and the write below then fails and returns false.
            CheckAndCreateDirectory(fileInfo.Directory);
            try
            {
                // WriteAllText replaces any existing file, so a successful save discards the
                // previous content.
                File.WriteAllText(saveFileFullName, SerializationUtils.XmlSerialize(config));
                return true;
            }
            catch (Exception ex)
            {
                LANTAVO.Common.LogHelper.ExceptionLog(logName, "save config file error." + saveFileFullName, ex);
                return false;
            }
        }
        /// <summary>检查并创建文件夹
        /// </summary>
        /// <param name="directoryInfo"></param>
        public static void CheckAndCreateDirectory(DirectoryInfo directoryInfo)
        {
            // A null directory is ignored without logging.
            if (directoryInfo == null)
            {
                return;
            }
            if (directoryInfo.Exists)
            {
                return;
            }
            try
            {
                // Errors are logged and swallowed, so callers cannot tell from this method whether
                // the folder now exists.
                directoryInfo.Create();
            }
            catch(Exception ex)
            {
                LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "create dir error." + directoryInfo.FullName, ex);
            }
        }

        /// <summary>检查并创建文件夹
        /// </summary>
        /// <param name="dirPath"></param>
        public static void CheckAndCreateDirectory(string dirPath)
        {
            if (string.IsNullOrWhiteSpace(dirPath))
            {
                return;
            }
            if (Directory.Exists(dirPath))
            {
                return;
            }
            try
            {
                // Same checks as the DirectoryInfo overload, but on a path string. CreateDirectory
                // also creates any missing parent folders.
                Directory.CreateDirectory(dirPath);
            }
            catch (Exception ex)
            {
                LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "create dir error." + dirPath, ex);
            }
        }


        /// <summary>尝试读取config文件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="readFileFullName">config文件名称</param>
        /// <param name="config">返回对应类型的config实例</param>
        /// <param name="notExistCreate">当不存在时是否自动创建</param>
        /// <param name="logName"></param>
        /// <returns></returns>
        public static bool TryReadConfigFile<T>(string readFileFullName, out T config, bool notExistCreate = false, string logName = LOG_NAME) where T : new()
        {
            if (string.IsNullOrWhiteSpace(readFileFullName))
            {
                config = default(T);
                return false;
            }
            // A file that exists but fails to deserialize is not replaced, even when
            // notExistCreate is true. The method logs the error and returns false with config set
            // to default.
            if (File.Exists(readFileFullName))
            {
                try
                {
                    config = SerializationUtils.XmlDeserializeFromFile<T>(readFileFullName);
                    return true;
                }
                catch (Exception ex)
                {
                    LANTAVO.Common.LogHelper.ExceptionLog(logName, "read config error." + readFileFullName, ex);
                    config = default(T);
                    return false;
                }
            }
            else
            {
                if (notExistCreate)
                {
                    // Needs T's parameterless constructor. The result is whatever the save
                    // reports, so on a failed save the caller receives this new instance together
                    // with false.
                    config = new T() { };
                    return TrySaveConfigFile<T>(readFileFullName, config, logName);
                }
                else
                {
                    config = default(T);
                    return false;
                }
            }

        }

    }
}
