using System;
using System.Configuration;
using System.IO;
using LANTAVO.Common;
using LANTAVO.Desktop.Shell.FileUpdate;

namespace LANTAVO.Desktop.Components.Core.UpdateVersionCheck
{
    /// <summary>
    /// The shell's periodic update check: the runtime's VersionManifest.xml (beside the shell)
    /// against {remoteUrl}scp/VersionManifest.xml on the update server, as the updater lays out the
    /// runtime; the updater itself does the update.
    /// </summary>
    public class UpdateVersionCheckCore
    {
        private const string UPDATE_EXE = "LANTAVO.Desktop.Update.exe";

        /// <summary>True when the server holds a newer runtime than the one running; false also when the server cannot be asked.</summary>
        public bool RunUpdateCheck()
        {
            try
            {
                string localVersion, remoteVersion;
                var downloader = new UpdateFileDownloader(ConfigurationManager.AppSettings["remoteUrl"] + "scp", AppDomain.CurrentDomain.BaseDirectory,
                    Path.Combine(Path.GetTempPath(), "SCP", "UpdateCheck"));
                return downloader.CheckForUpdate(out localVersion, out remoteVersion);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Shell", "update check", ex);
                return false;
            }
        }

        public bool CheckUpdateExe()
        {
            return File.Exists(GetUpdateExePath());
        }

        public string GetUpdateExePath()
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Update", UPDATE_EXE));
        }
    }
}
