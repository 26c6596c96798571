using Zentelix.Mars.AutoUpdate;
using System.IO;
using System;

namespace LANTAVO.Common
{
    /// <summary>
    /// Try get current scp verion.
    /// If have't any version.
    /// </summary>
    public class VersionHelper
    {
        private const string ZENTELIXSCP = "zentelixscp";
        private const string DEFAULTVERSION = "V1.0";

        /// <summary>
        /// Try find version file , from current directory,use working folder  manage data instance file.
        /// try get file name "VersionManifest.xml"
        /// </summary>
        public static string GetVersion(string versionDirectory = null, string versionFileName = null)
        {
            if (string.IsNullOrWhiteSpace(versionDirectory))
            {
                // The default depends on the process's current directory, which can differ from
                // the executable's folder.
                versionDirectory = Environment.CurrentDirectory;
            }
            if (string.IsNullOrWhiteSpace(versionFileName))
            {
                versionFileName = "VersionManifest.xml";
            }


            string filePath;
            string version;
            if (!TryFindVersionFile(new DirectoryInfo(versionDirectory), versionFileName, out filePath))
            {
                version = DEFAULTVERSION;
            }
            else
            {
                // A read failure here is not caught and reaches the caller.
                string versionManifestXml = File.ReadAllText(filePath);
                if (string.IsNullOrWhiteSpace(versionManifestXml))
                {
                    version = DEFAULTVERSION;
                }
                else
                {
                    try
                    {
                        var versionManifest = AutoUpdateUtils.Deserialize<VersionManifest>(versionManifestXml);
                        version = versionManifest.LastVersion;
                    }
                    catch (Exception ex)
                    {
                        version = DEFAULTVERSION;
                        LogHelper.ExceptionLog("VersionHelper", "versionManifest deserialize fail!", ex);
                    }
                }
            }

            return version;
        }



        #region private functions.
        /// <summary>
        /// Searches upward one directory at a time, stopping below the drive root.
        /// </summary>
        private static bool TryFindVersionFile(DirectoryInfo directoryInfo, string fileName, out string filePath)
        {
            filePath = null;
            if (directoryInfo == null || string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }
            DirectoryInfo parentDirectoryInfo;
            //find file.
            FileInfo[] fis = directoryInfo.GetFiles(fileName, SearchOption.TopDirectoryOnly);
            //top directory just have one.
            foreach (FileInfo fi in fis)
            {
                // Only the first match is used.
                filePath = fi.FullName;
                return true;
            }

            // The search stops at a folder named "zentelixscp", and drive-root children are the
            // last level searched.
            if ((parentDirectoryInfo = directoryInfo.Parent) == null ||
                parentDirectoryInfo == directoryInfo.Root || //when parent is disk c.
                directoryInfo.Name.Equals(ZENTELIXSCP, StringComparison.InvariantCultureIgnoreCase))//join ZentelixScp don't have any version file.
            {
                return false;
            }
            //find file.
            return TryFindVersionFile(parentDirectoryInfo, fileName, out filePath);
        }
        #endregion
    }
}
