/*
 * Performs the install step of an update: it backs up the old program folder to a timestamped zip,
 * deletes it, moves the new folder into its place, then relaunches the updater from there and
 * kills the current process. The work runs on a thread-pool task, reporting progress at 30, 50, 80
 * and 100 percent through ProcessChanged. Because a successful run ends by killing the process,
 * the continuation runs only on a fault; it logs each inner exception, raises ExceptionHappened
 * and shuts the application down on the UI thread. Arguments come from the dictionary passed to
 * the constructor.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Zentelix.Mars.AutoUpdate;

namespace LANTAVO.Desktop.Update.V2
{
    /// <summary>
    /// 执行安装任务
    /// </summary>
    internal class InstallWorker
    {
        private string _backupFolderPath;
        private string _oldFolderPath;
        private string _newFolderPath;
        /// <summary>
        /// Set when a SIM key is present; it is passed on to the relaunched updater.
        /// </summary>
        private bool _simUpdate;

        /// <summary>
        /// Optional "start" value appended after the ignore-self argument when relaunching.
        /// </summary>
        private string _startModule = "";

        private static readonly object writeLock = new object();

        private bool _betaUpdate;

        /// <summary>
        /// SDK Beta版本更新文件夹
        /// </summary>
        private string _betaUpdatePath = "";

        /// <summary>
        /// 当安装进度发生变化时
        /// </summary>
        public EventHandler<WorkProcessEventArgs> ProcessChanged;

        /// <summary>
        /// 当安装过程中出现异常时
        /// </summary>
        public EventHandler<WorkExceptionEventArgs> ExceptionHappened;

        /// <summary>
        /// The keys "old", "new" and "backup" are required and raise ArgumentNullException with a
        /// localized message; "start", "SIM" and "updatepath" are optional.
        /// </summary>
        public InstallWorker(Dictionary<string, string> additionalArgs)
        {
            if (additionalArgs == null)
                throw new ArgumentNullException("Install: " + Application.Current.TryFindResource("InstallWorkerMSG"));
            var argPairs = additionalArgs;
            if (argPairs == null || argPairs.Count == 0)
                throw new ArgumentNullException("Install: " + Application.Current.TryFindResource("InstallWorkerMSG"));

            if (!argPairs.ContainsKey("old")) throw new ArgumentNullException("Install: " + Application.Current.TryFindResource("InstallWorkerMSG_old"));
            _oldFolderPath = argPairs["old"];

            if (!argPairs.ContainsKey("new")) throw new ArgumentNullException("Install: " + Application.Current.TryFindResource("InstallWorkerMSG_old"));
            _newFolderPath = argPairs["new"];

            if (!argPairs.ContainsKey("backup")) throw new ArgumentNullException("Install: " + Application.Current.TryFindResource("InstallWorkerMSG_backup"));
            _backupFolderPath = argPairs["backup"];
            if (argPairs.ContainsKey("start"))
            {
                _startModule = argPairs["start"];
            }

            _simUpdate = (additionalArgs != null && additionalArgs.ContainsKey("SIM"));

            // Beta mode depends only on the key being present; the path itself may still be empty,
            // which Run checks.
            _betaUpdate = additionalArgs != null && additionalArgs.ContainsKey("updatepath");

            if (_betaUpdate)
            {
                _betaUpdatePath = additionalArgs["updatepath"];
            }
        }

        public void Run()
        {
            // Everything below runs off the UI thread, so the handlers receive their callbacks on
            // a pool thread.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ProcessChanged(this, new WorkProcessEventArgs()
                    {
                        Description = Application.Current.TryFindResource("BackupMSG") as string,
                        Stage = Application.Current.TryFindResource("Backup") as string,
                        Percent = 30,
                        Finish = false,
                    });
                    // The version has to be read before the old folder is deleted, since it comes
                    // from that folder's manifest; the name looks like
                    // "<LastVersion>-yyyyMMddHHmmss.zip".
                    string backupFile = string.Concat(GetCurrentUpdateProgramVersion(), "-", DateTime.Now.ToString("yyyyMMddHHmmss"), ".zip");
                    if (!Directory.Exists(_backupFolderPath)) Directory.CreateDirectory(_backupFolderPath);
                    // Zips the old folder recursively with an empty file filter into the backup
                    // folder.
                    new FastZip().CreateZip(Path.Combine(_backupFolderPath, backupFile), _oldFolderPath, true, "");

                    ProcessChanged(this, new WorkProcessEventArgs()
                    {
                        Description = Application.Current.TryFindResource("DeleteMSG") as string,
                        Stage = Application.Current.TryFindResource("Delete") as string,
                        Percent = 50,
                        Finish = false,
                    });
                    System.Threading.Thread.Sleep(3000);
                    // The old folder must be gone before the move below, because Directory.Move
                    // fails when the destination already exists.
                    if (Directory.Exists(_oldFolderPath)) Directory.Delete(_oldFolderPath, true);
                    IOUtils.DeleteOldBackupFile(_backupFolderPath, 2);
                    ProcessChanged(this, new WorkProcessEventArgs()
                    {
                        Description = Application.Current.TryFindResource("InstallMSG") as string,
                        Stage = Application.Current.TryFindResource("Install") as string,
                        Percent = 80,
                        Finish = false,
                    });
                    // If the new folder does not exist, nothing is moved and no error is raised
                    // here.
                    if (Directory.Exists(_newFolderPath)) Directory.Move(_newFolderPath, _oldFolderPath);
                    ProcessChanged(this, new WorkProcessEventArgs()
                    {
                        Description = Application.Current.TryFindResource("FinishMSG") as string,
                        Stage = Application.Current.TryFindResource("Finish") as string,
                        Percent = 100,
                        Finish = true,
                    });
                    // The updater is relaunched from the freshly installed folder with the
                    // ignore-self flag and the saved start module.
                    ProcessStartInfo startInfo = new ProcessStartInfo()
                    {
                        FileName = Path.Combine(_oldFolderPath, "LANTAVO.Desktop.Update.exe"),
                        Arguments = string.Concat("--", ArgumentConst.IGNORESELF_ARG, " true ",_startModule),
                        WorkingDirectory = _oldFolderPath,
                    };
                    if (_simUpdate)
                    {
                        startInfo.Arguments = startInfo.Arguments + " --SIM true";
                    }

                    if (_betaUpdate && !String.IsNullOrEmpty(_betaUpdatePath))
                    {
                        string updatePath = _betaUpdatePath.EndsWith("\\") ? _betaUpdatePath + "\\" : _betaUpdatePath;
                        startInfo.Arguments = startInfo.Arguments + " --updatepath \"" + updatePath + "\"";
                    }
                    System.Diagnostics.Process.Start(startInfo);
                    // Killing the process means the task never completes normally, so only the
                    // faulted continuation below can run.
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                catch (Exception)
                {
                    throw;
                }
            }).ContinueWith((task) =>
            {
                // Task.Exception is an AggregateException, and each inner exception is logged and
                // reported separately.
                foreach (var ex in task.Exception.InnerExceptions)
                {
                    // The "ErrorFormat" resource receives, in order, the exception type, a
                    // newline, the source, a newline, and the message followed by the stack trace.
                    var logContent = string.Format(Application.Current.TryFindResource("ErrorFormat") as string, ex.GetType(), Environment.NewLine, ex.Source, Environment.NewLine, ex.Message + ex.StackTrace);
                    LogManager.GetLogger("Update").Error(logContent);
                    var args = new WorkExceptionEventArgs() { Message = ex.Message };
                    ExceptionHappened(this, args);
                }

                // Shutdown must run on the UI thread; this continuation runs on a pool thread.
                Application.Current.Dispatcher.Invoke(new Action(() => Application.Current.Shutdown()));
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private string GetCurrentUpdateProgramVersion()
        {
            // Deserializes VersionManifest.xml from the old folder and returns its LastVersion.
            return AutoUpdateUtils.Deserialize<VersionManifest>(System.IO.File.ReadAllText(Path.Combine(_oldFolderPath, "VersionManifest.xml"))).LastVersion;
        }
    }

    /// <summary>
    /// Event data carrying a single version string.
    /// </summary>
    internal class LocalVersionRetrieveEventArgs : EventArgs
    {
        public string Version { get; set; }
    }
}
