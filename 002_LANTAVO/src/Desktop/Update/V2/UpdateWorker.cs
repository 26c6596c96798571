/*
 * Runs a desktop update in two stages on a background task, and each normal path ends by
 * relaunching the shell executable and killing this process. The constructor reads command-line
 * switches, the shell config's language and app settings to choose a feed base URL; it probes the
 * newer URL with a HEAD request and falls back to the standard one. Run can first update the
 * updater itself by handing off to a copied installer. It then updates the product Runtime folder
 * and, outside SIM mode, each dependency module listed by the feed, backing up and swapping
 * folders under the parent of the working folder. Progress, errors, running-program confirmations
 * and the fetched version are reported only through the four public event fields, which callers
 * must all assign before Run because they are invoked without null checks.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Update.V2.Properties;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace LANTAVO.Desktop.Update.V2
{
    /// <summary>
    /// 处理Update升级的业务
    /// </summary>
    class UpdateWorker
    {
        /// <summary>
        /// Source name passed to LogHelper for every exception logged by this class, including
        /// those from TryFindExistProcess.
        /// </summary>
        private const string LOG_NAME = "UpdateWorker";

        /// <summary>
        /// Shared by InnerWrite and IssueFilePathExist. IssueFilePathExist is called while
        /// InnerWrite already holds it, and a monitor can be re-entered by the same thread, so the
        /// nested lock does not deadlock.
        /// </summary>
        private static readonly object writeLock = new object();
        #region properties
        /// <summary>
        /// Raised for every progress step, mostly from the background task or from downloader
        /// callbacks, so handlers run off the thread that called Run.
        /// </summary>
        public EventHandler<WorkProcessEventArgs> ProcessChanged;

        /// <summary>
        /// Raised for failures the run reports, including faults caught by the continuation.
        /// Raising it does not stop the flow; the code that raises it decides whether to relaunch
        /// the shell or keep going.
        /// </summary>
        public EventHandler<WorkExceptionEventArgs> ExceptionHappened;

        /// <summary>
        /// The handler must set Confirmed. False makes the task return without relaunching the
        /// shell. True makes the caller scan the running processes again, so the prompt repeats
        /// until every listed program is closed.
        /// </summary>
        public EventHandler<WorkConfirmEventArgs> WorkConfirming;

        /// <summary>
        /// Receives the first out value of the product feed's CheckForUpdate. It is raised once per
        /// run, before any dependency module is handled.
        /// </summary>
        public EventHandler<LocalVersionRetrieveEventArgs> LocalVersionRetrieved;

        /// <summary>
        /// True when additionalArgs contains ArgumentConst.IGNORESELF_ARG; it skips the whole
        /// self-update stage of Run.
        /// </summary>
        private bool _ignoreSelf = false;

        /// <summary>
        /// Passed to the downloader's Start. It is replaced with a fresh instance before the
        /// product stage, so the self-update download and the product download never share one
        /// context.
        /// </summary>
        private Zentelix.Mars.AutoUpdate.AsyncTaskContext _context;
        /// <summary>
        /// Directory of the running executable. Every Runtime, Downloads, Backups and Installers
        /// path is built as a sibling under its parent through "..".
        /// </summary>
        private string _workingFolder;
        /// <summary>
        /// Set by a "SIM" key. It switches the shell executable name, the product feed segment, the
        /// settings key and the config source, and it skips dependency modules and the connectivity
        /// fallback.
        /// </summary>
        private bool _simUpdate = false;
        //测试最新包使用
        private bool _betaUpdate = false;
        private string _mainExeName;
        private string _productName;
        private string _remoteUrl;
        private string _language;
        /// <summary>
        /// Value of the "updatepath" argument. When non-empty, remoteNewUrl appends it to the feed
        /// URL and the installer hand-off forwards it as --updatepath.
        /// </summary>
        private string _betaUpdatePath;

        /// <summary>
        /// Raw "start" argument, empty when absent. The installer receives it unchanged, while
        /// every shell launch appends its Base64-decoded form.
        /// </summary>
        private string _startModule = "";//壳进入的模块

        /// <summary>
        /// 壳程序Exe名称
        /// </summary>
        private string MainExeName
        {
            // Derived only from _simUpdate; this is the file started in ../Runtime whenever the
            // shell is relaunched.
            get
            {
                if (_simUpdate == false)
                {
                    return "LANTAVO.Desktop.Shell.exe";
                }
                else
                {
                    return "SCP.Desktop.Shell.Zentelix.exe";
                }
            }
            set
            {
                _mainExeName = value;
            }
        }
        /// <summary>
        /// 产品名称
        /// </summary>
        private string ProductName
        {
            // Segment appended to RemoteUrl for the product feed. Outside SIM mode it is "scp",
            // the same as the literal used later to reach Dependency.xml.
            get
            {
                if (_simUpdate == false)
                {
                    return "scp";
                }
                else
                {
                    return "sim";
                }
            }
            set
            {
                _productName = value;
            }
        }

        private string RemoteUrl
        {
            get { return _remoteUrl; }
            set { _remoteUrl = value; }
        }

        private string Language
        {
            get { return _language; }
            set { _language = value; }
        }

        private string BetaUpdatePath
        {
            get { return _betaUpdatePath; }
            set { _betaUpdatePath = value; }
        }

        #endregion

        /// <summary>
        /// additionalArgs may be null, which turns every switch off and leaves _startModule empty.
        /// The beta fields must be set before remoteNewUrl is called, because that method reads
        /// them.
        /// </summary>
        public UpdateWorker(Dictionary<string, string> additionalArgs)
        {
            _ignoreSelf = additionalArgs == null ? false : additionalArgs.ContainsKey(ArgumentConst.IGNORESELF_ARG);
            if (additionalArgs != null && additionalArgs.ContainsKey("start"))
            {
                _startModule = additionalArgs["start"];
            }
            _context = new Zentelix.Mars.AutoUpdate.AsyncTaskContext();
            // The main module path of the current process, not AppDomain.BaseDirectory, anchors
            // the relative folder layout used by Run.
            _workingFolder = new FileInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName).DirectoryName;
            _simUpdate = additionalArgs == null ? false : additionalArgs.ContainsKey("SIM");
            //获取 设置语言
            if (_simUpdate == false)
            {
                // The language chosen here later decides whether progress text and program titles
                // are converted to Traditional Chinese, which happens only for "zh-TW".
                ShellConfig shellConfig = InitShellConfig();
                _language = shellConfig.Language;
            }
            else
            {
                ZentelixShellConfig zentelixShellConfig = InitZentelixShellConfig();
                _language = zentelixShellConfig.Language;
            }
            // Beta mode only needs the key to be present, but remoteNewUrl and the installer
            // hand-off also require a non-empty path before they change anything.
            _betaUpdate = additionalArgs == null ? false : additionalArgs.ContainsKey("updatepath");
            if (_betaUpdate == true)
            {
                _betaUpdatePath = additionalArgs["updatepath"];
            }

            //更新请求地址获取
            String standardRemoteUrl = _simUpdate == true ? ConfigurationManager.AppSettings["remoteUrl.SIM"] : ConfigurationManager.AppSettings["remoteUrl"];
            // In SIM mode both candidates read "remoteUrl.SIM". Otherwise "remoteNewUrl" is tried
            // first and "remoteUrl" is the fallback.
            String currentremoteUrl = _simUpdate == true ? ConfigurationManager.AppSettings["remoteUrl.SIM"] : ConfigurationManager.AppSettings["remoteNewUrl"];

            //若是测试包时，则进行以下处理
            _remoteUrl = remoteNewUrl(currentremoteUrl);


            // Probes the self-update manifest under the preferred URL. Any status other than 200,
            // or a WebException within 10 seconds, makes the standard URL (with the same beta
            // suffix) the feed for the whole run.
            if (_simUpdate == false)
            {
                //连通检查,若连接不通则走原路径
                if (CheckHttpsConnect(_remoteUrl + "update/VersionManifest.xml")==false)
                {
                    _remoteUrl = remoteNewUrl(standardRemoteUrl);
                }
            }
        }

        /// <summary>
        /// 检查xp系统，xp关闭快速更新
        /// </summary>
        /// <returns></returns>
        public bool CheckIsXP()
        {
            // Major version 6 and above means Windows Vista or later. Anything lower, such as XP's
            // 5.x, returns true.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                return false;
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// 若是测试包时，则进行以下处理
        /// </summary>
        /// <param name="standardUrl"></param>
        /// <returns></returns>
        private String remoteNewUrl(String standardUrl)
        {
            String url = standardUrl;
            if (_betaUpdate == true && !String.IsNullOrEmpty(_betaUpdatePath))
            {
                url = string.Equals(standardUrl.Substring(standardUrl.Length - 1, 1), "/") == true ? standardUrl.Substring(0, standardUrl.Length - 1) + _betaUpdatePath + "/" : standardUrl + _betaUpdatePath + "/";
            }
            else
            {
                url = standardUrl;
            }

            return url;

        }

        /// <summary>
        /// 连通检查
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool CheckHttpsConnect(String url)
        {
            try
            {
                // HEAD fetches headers only. Timeout bounds getting the response and
                // ReadWriteTimeout bounds stream reads, each 10 seconds.
                HttpWebRequest myRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                myRequest.Method = "HEAD";
                myRequest.Timeout = 10 * 1000;
                //https要重新定义ReadWriteTimeout
                myRequest.ReadWriteTimeout = 10 * 1000;
                using (HttpWebResponse res = (HttpWebResponse)myRequest.GetResponse())
                {
                    // Only status 200 counts as reachable; the response is disposed before the
                    // result is returned.
                    return res.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException ex)
            {
                // An HTTP error status arrives as a WebException that carries a Response, so its
                // status code is logged. Timeouts and name-resolution failures carry none, so the
                // message and stack trace are logged instead. Both cases fall through to false;
                // exceptions of other types propagate to the caller.
                if (ex.Response != null)
                {
                    HttpWebResponse errorResponse = (HttpWebResponse)ex.Response;
                    ExceptionLog("0. CheckHttpsConnect error:" + url + "\n HTTPS tatusCode：  " + errorResponse.StatusCode, ex);
                }
                else
                {
                    ExceptionLog("0. CheckHttpsConnect error:" + url + "\n" + ex.Message + "\n " + ex.StackTrace, ex);
                }
            }
            return false;

        }

        /// <summary>
        /// 启动一个线程来执行具体工作
        /// </summary>
        public void Run()
        {
            // Runs synchronously on the caller's thread before the task starts, which is why
            // ProcessChanged must already be assigned.
            this.ProcessChanged(this, new WorkProcessEventArgs
            {
                Description = Application.Current.TryFindResource("Startuping") as string,
                Stage = Application.Current.TryFindResource("Startup") as string,
                Percent = 1,
                Finish = false
            });

            // Everything below runs on a thread-pool task. Successful paths end by starting a
            // process and killing this one. An unhandled exception goes to the OnlyOnFaulted
            // continuation, which still relaunches the shell.
            Task.Factory.StartNew(() =>
            {
                // Self-update stage: compares the updater's own files with the "update" feed and,
                // when newer files exist, hands off to a separate installer process.
                if (_ignoreSelf == false)
                {
                    // Shell程序自我更新，主要是注意在文件没有拷贝完毕之前，不允许更新
                    ProcessChanged(this, new WorkProcessEventArgs
                    {
                        Description = Application.Current.TryFindResource("Checking") as string,
                        Stage = Application.Current.TryFindResource("Check") as string,
                        Percent = 3,
                        Finish = false
                    });
                    // Compares files under AppDomain.BaseDirectory with RemoteUrl + "update" and
                    // downloads into ../Downloads/Update, which is created just below if missing.
                    CustomDownloader downloader = new CustomDownloader(
                        RemoteUrl + "update",
                        AppDomain.CurrentDomain.BaseDirectory,
                        Path.Combine(_workingFolder, "..", "Downloads", "Update"));
                    var downloadFolder = Path.Combine(_workingFolder, "..", "Downloads", "Update");
                    if (!Directory.Exists(downloadFolder))
                        Directory.CreateDirectory(downloadFolder);

                    string lastVersion = null, remoteFolder = null;
                    bool hasNewVersion = false;
                    try
                    {
                        // A failure here never reaches the fault continuation. The catch
                        // relaunches the shell with --ignoreUpdate and kills this process, so the
                        // product stage is not attempted.
                        hasNewVersion = downloader.CheckForUpdate(out lastVersion, out remoteFolder);
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("1.1 CheckForUpdate error:" + ex.Message + "\n " + ex.StackTrace, ex);
                        ExceptionHappened(this, new WorkExceptionEventArgs
                        {
                            Message = Application.Current.TryFindResource("InternetMsg") as string,
                        });



                        ProcessStartInfo startInfo = new ProcessStartInfo()
                        {
                            FileName = Path.Combine(_workingFolder, "../Runtime", MainExeName),
                            WorkingDirectory = Path.Combine(_workingFolder, "../Runtime"),
                            Arguments = "--ignoreUpdate true "
                        };
                        // The test runs on the raw argument. Values starting with
                        // "CustomerService" or "Issue" are not forwarded; anything else is decoded
                        // by TextUtils.Base64Decode and appended after "--ignoreUpdate true ". The
                        // same rule repeats at every shell launch below.
                        if (_startModule != null && !_startModule.Trim().StartsWith("CustomerService") && !_startModule.Trim().StartsWith("Issue"))
                        {
                            startInfo.Arguments += LANTAVO.Desktop.Update.V2.Utils.TextUtils.Base64Decode(_startModule);
                        }
                        System.Diagnostics.Process.Start(startInfo);
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                    // The hand-off happens inside this progress handler, not after Start. A
                    // progress event reporting 100 copies the download, launches the installer and
                    // kills this process.
                    if (hasNewVersion)
                    {
                        downloader.ProgramDownloadProgressChanged += (sender, e) =>
                        {
                            string msg = e.Message;
                            // Progress text is converted to Traditional Chinese only when Language
                            // is exactly "zh-TW".
                            if (Language == "zh-TW")
                            {
                                msg = ChineseStringHelper.ChineseStringUtility.ToTraditional(e.Message);
                            }
                            ProcessChanged(this, new WorkProcessEventArgs
                            {
                                Description = e.Percent == 100 ? Application.Current.TryFindResource("UpdateMsg") as string : msg,
                                Stage = Application.Current.TryFindResource("Update") as string,
                                Percent = e.Percent,
                                Finish = e.Percent == 100
                            });
                            // A percent of exactly 100 is the only download-complete signal this
                            // handler acts on.
                            if (e.Percent == 100)
                            {
                                // Writes the old, new and backup folders to standard output in the
                                // same quoted form used for the installer arguments.
                                System.Console.WriteLine(string.Format("old=\"{0}\" new=\"{1}\" backup=\"{2}\"", _workingFolder, Path.Combine(_workingFolder, "..", "Downloads", "Update"), Path.Combine(_workingFolder, "..", "Backups", "Update")));

                                //复制文件到临时
                                ShadowCopy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Downloads", "Update"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Installers", "Update"));
                                // The installer receives the old, new and backup folders plus the
                                // undecoded _startModule. It runs from the shadow copy in
                                // Installers/Update, outside _workingFolder, which is passed as
                                // the folder to replace.
                                var arguments = string.Format("--install true --old=\"{0}\" --new=\"{1}\" --backup=\"{2}\" " + _startModule
                                    , _workingFolder
                                    , Path.Combine(_workingFolder, "..", "Downloads", "Update")
                                    , Path.Combine(_workingFolder, "..", "Backups", "Update"));
                                var startInfo = new ProcessStartInfo()
                                {
                                    FileName = Path.Combine(new String[] { _workingFolder, "..", "Installers", "Update", "LANTAVO.Desktop.Update.exe" }),
                                    WorkingDirectory = Path.Combine(_workingFolder, "..", "Installers", "Update"),
                                    Arguments = arguments
                                };
                                // These flags are appended after the formatted string, so --SIM
                                // and --updatepath follow _startModule on the command line.
                                if (_simUpdate == true)
                                {
                                    startInfo.Arguments += " --SIM true";
                                }

                                if (_betaUpdate == true && !String.IsNullOrEmpty(BetaUpdatePath))
                                {
                                    startInfo.Arguments = startInfo.Arguments + " --updatepath " + BetaUpdatePath;
                                }

                                System.Diagnostics.Process.Start(startInfo);
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                            }
                        };
                        // Execution continues only when no 100% event killed the process. The
                        // download is then reported as failed, and the run goes on to the product
                        // stage with the current updater.
                        downloader.Start(_context);
                        ExceptionHappened(this, new WorkExceptionEventArgs
                        {
                            Message = Application.Current.TryFindResource("DownloadMsg") as string
                        });
                    }
                }
                // 更新SCP本体
                _context = new Zentelix.Mars.AutoUpdate.AsyncTaskContext();
                // Product stage: compares ../Runtime with RemoteUrl + ProductName and downloads
                // into ../Downloads/Runtime. CheckForUpdate is not wrapped here, so its exceptions
                // go to the fault continuation.
                CustomDownloader scpDownloader = new CustomDownloader(RemoteUrl + ProductName,
                Path.Combine(_workingFolder, "..", "Runtime"),
                Path.Combine(_workingFolder, "..", "Downloads", "Runtime"));
                string scpLastVersion = null, scpRemoteFolder = null;
                bool scpHasNewVersion = scpDownloader.CheckForUpdate(out scpLastVersion, out scpRemoteFolder);
                LocalVersionRetrieved(this, new LocalVersionRetrieveEventArgs
                {
                    Version = scpLastVersion
                });
                // Dependency modules are handled only outside SIM mode, and before the product
                // Runtime itself is swapped.
                if (_simUpdate == false)
                {
                    // Dependency.xml is fetched from the remote folder reported by the product
                    // check. A failed fetch throws and ends in the fault continuation.
                    Dependency dependency = GetDependencyFile(scpDownloader, RemoteUrl + "scp/" + scpRemoteFolder);
                    if (dependency != null)
                    {
                        foreach (var item in dependency.DependencyModules)
                        {
                            //更新当前子模块
                            string localFolder = null;
                            // With _workingFolder C:\P\Update, an item named "Reports" maps to
                            // C:\P\Reports and C:\P\Downloads\Reports. A name such as "..\X", or
                            // an absolute path, resolves outside those roots, and the module is
                            // skipped.
                            localFolder = Path.GetFullPath(Path.Combine(_workingFolder, "..", item.Name));
                            if (!IsInsideFolder(Path.Combine(_workingFolder, ".."), localFolder)
                                || !IsInsideFolder(Path.Combine(_workingFolder, "..", "Downloads"), Path.Combine(_workingFolder, "..", "Downloads", item.Name)))
                            {
                                continue;
                            }

                            // Each module gets its own context and downloader. Its installed
                            // folder is compared with RemoteUrl + item.Name, and the files
                            // download into the module's own Downloads subfolder.
                            Zentelix.Mars.AutoUpdate.AsyncTaskContext context = new Zentelix.Mars.AutoUpdate.AsyncTaskContext();
                            CustomDownloader downloader = new CustomDownloader(RemoteUrl + item.Name,
                                Path.Combine(new String[] { localFolder }),
                                Path.Combine(_workingFolder, "..", "Downloads", item.Name));

                            // A new module gets an empty local folder so the comparison has a
                            // target. For an existing module, any earlier download folder is
                            // removed so the new download starts empty.
                            if (!Directory.Exists(localFolder))
                            {
                                Directory.CreateDirectory(localFolder);
                            }
                            else {
                                //新建文件，并且清空目录
                                if (Directory.Exists(Path.Combine(_workingFolder, "..", "Downloads", item.Name)))
                                {
                                    IOUtils.DeleteDir(Path.Combine(_workingFolder, "..", "Downloads", item.Name), true);
                                }
                            }
                            Directory.CreateDirectory(Path.Combine(_workingFolder, "..", "Downloads", item.Name));
                            var downloadFolder = Path.Combine(_workingFolder, "..", "Downloads", item.Name);
                            // Reuses the product's out variables. After the loop, scpLastVersion
                            // holds the last module value written here, and the backup file name
                            // further down uses it.
                            scpLastVersion = null; scpRemoteFolder = null;
                            if (downloader.CheckForUpdate(out scpLastVersion, out scpRemoteFolder))
                            {
                                // Only a module that is newer and reported as fully downloaded is
                                // swapped in. Otherwise its download folder is left where it is.
                                if (downloader.Start(context).HasLastVersionAndDownloaded)
                                {
                                    //检测是否正在运行---  检测对应存在映射关系的进程是否在运行
                                    ProcessList proList = GetProcessListForShutdown(localFolder);
                                    if (proList != null)
                                    {
                                        Process runningProcess = null;
                                        // Each pass rescans the list. Confirming without closing
                                        // the program only raises the prompt again. Declining
                                        // returns from the task body, which leaves this process
                                        // running and does not relaunch the shell.
                                        while (TryFindExistProcess(proList, out runningProcess, localFolder))
                                        {
                                            WorkConfirmEventArgs confirmArgs = new WorkConfirmEventArgs
                                            {
                                                Message = (Application.Current.TryFindResource("WorkConfirmEventArgs1") as string) + runningProcess.Name + Application.Current.TryFindResource("WorkConfirmEventArgs2")
                                            };
                                            WorkConfirming(this, confirmArgs);
                                            if (!confirmArgs.Confirmed)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                    try
                                    {
                                        // MainMenuEx.exe lives three levels above the working
                                        // folder in C_Dsbin, outside the module folder. Before a
                                        // new copy is written, the current one is saved as
                                        // MainMenuEx.exe.old, replacing any earlier .old.
                                        string currentMainMenuExePath = Path.Combine(new String[] { _workingFolder, "..", "..", "..", "C_Dsbin", "MainMenuEx.exe" });
                                        string oldMainMenuExePath = Path.Combine(new String[] { _workingFolder, "..", "..", "..", "C_Dsbin", "MainMenuEx.exe.old" });
                                        string newMainMenuExePath = Path.Combine(downloadFolder, "MainMenuEx.exe");
                                        if (File.Exists(newMainMenuExePath) == true)
                                        {
                                            if (File.Exists(currentMainMenuExePath) == true) {
                                                File.Copy(currentMainMenuExePath, oldMainMenuExePath, true);
                                            }
                                            File.Copy(newMainMenuExePath, currentMainMenuExePath, true);
                                        }
                                        // The module folder is deleted before the move because
                                        // Directory.Move requires a destination that does not
                                        // exist. Both folders share the same parent tree, so the
                                        // move stays on one volume.
                                        Directory.Delete(localFolder, true);
                                        Directory.Move(downloadFolder, localFolder);
                                    }
                                    catch (Exception ex)
                                    {
                                        // The rethrow reaches the fault continuation, which
                                        // relaunches the shell. Modules swapped before this one
                                        // stay swapped.
                                        ExceptionLog("Module update error:" + item.Name + "\n" + ex.Message + "\n " + ex.StackTrace, ex);
                                        throw;
                                    }

                                }
                            }
                        }
                    }
                }
                //清空安装包
                try
                {
                    // Removes the self-update shadow copy left by an earlier hand-off. Failures
                    // here, such as locked files, are ignored so the product stage still runs.
                    if (Directory.Exists(Path.Combine(_workingFolder, "..", "Installers", "Update")))
                    {
                        Directory.Delete(Path.Combine(_workingFolder, "..", "Installers", "Update"), true);
                    }
                }
                catch (Exception) { }




                // Set only by the product check; module updates never change it.
                if (scpHasNewVersion)
                {
                    ProcessChanged(this, new WorkProcessEventArgs
                    {
                        Description = Application.Current.TryFindResource("CheckMsg") as string,
                        Stage = Application.Current.TryFindResource("Check") as string,
                        Percent = 30,
                    });
                    //检测是否正在运行---  检测对应存在映射关系的进程是否在运行
                    string LocalFolder = Path.GetFullPath(Path.Combine(_workingFolder, "../Runtime"));
                    // Running programs listed in ../Runtime/ProcessList.xml must close before
                    // Runtime is replaced. The prompt names each one by its title (converted for
                    // "zh-TW") followed by its process name in parentheses.
                    ProcessList proList = GetProcessListForShutdown(LocalFolder);
                    if (proList != null)
                    {
                        Process runningProcess = null;
                        while (TryFindExistProcess(proList, out runningProcess, LocalFolder))
                        {
                            StringBuilder message = new StringBuilder(Application.Current.TryFindResource("WorkConfirmEventArgs1") as string);
                            string title = runningProcess.Title;
                            if (Language == "zh-TW")
                            {
                                title = ChineseStringHelper.ChineseStringUtility.ToTraditional(title);
                            }
                            message.Append(title);
                            message.Append("(");
                            message.Append(runningProcess.Name);
                            message.Append(")");
                            message.Append(Application.Current.TryFindResource("WorkConfirmEventArgs2") as string);
                            WorkConfirmEventArgs confirmArgs = new WorkConfirmEventArgs
                            {
                                Message = message.ToString()
                            };
                            WorkConfirming(this, confirmArgs);
                            if (!confirmArgs.Confirmed)
                            {
                                return;
                            }
                        }
                    }
                    try
                    {
                        // Maps download progress into the range 20–50 with Percent = 20 +
                        // e.Percent × 0.3, so 50 reports 35 and 100 reports 50. This handler never
                        // sets Finish and never ends the process.
                        scpDownloader.ProgramDownloadProgressChanged += (sender, e) =>
                        {
                            string msg = e.Message;
                            if (Language == "zh-TW") {
                                msg = ChineseStringHelper.ChineseStringUtility.ToTraditional(e.Message);
                            }
                            ProcessChanged(this, new WorkProcessEventArgs
                            {
                                Description = e.Percent == 100 ? Application.Current.TryFindResource("UpdateMsg") as string : msg,
                                Stage = Application.Current.TryFindResource("Update") as string,
                                Percent = 20 + (int)(e.Percent * 0.01 * 30)
                            });
                        };
                        // Only when Start reports the latest version fully downloaded does the
                        // swap below run. Otherwise DownloadMsg is raised and the existing Runtime
                        // is relaunched unchanged.
                        if (scpDownloader.Start(_context).HasLastVersionAndDownloaded)
                        {
                            ProcessChanged(this, new WorkProcessEventArgs
                            {
                                Description = Application.Current.TryFindResource("BackupMsg") as string,
                                Stage = Application.Current.TryFindResource("Update") as string,
                                Percent = 60,
                                Finish = false
                            });

                            // The backup is named "<version>-yyyyMMddHHmmss.zip", where <version>
                            // is whatever scpLastVersion holds after the module loop.
                            string fileName = scpLastVersion + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
                            string backupsFoloder = Path.Combine(_workingFolder, "../Backups/Runtime");
                            if (!Directory.Exists(backupsFoloder))
                            {
                                Directory.CreateDirectory(backupsFoloder);
                            }
                            string runtimeFolder = Path.Combine(_workingFolder, "../Runtime");
                            if (!Directory.Exists(runtimeFolder))
                            {
                                Directory.CreateDirectory(runtimeFolder);
                            }
                            // Zips ../Runtime recursively into Backups/Runtime before anything is
                            // deleted, so a copy of the old files exists if a later step fails.
                            FastZip zip = new FastZip();
                            zip.CreateZip(Path.Combine(backupsFoloder, fileName), runtimeFolder, true, "");

                            ProcessChanged(this, new WorkProcessEventArgs
                            {
                                Description = Application.Current.TryFindResource("DeleteMsg") as string,
                                Stage = Application.Current.TryFindResource("Update") as string,
                                Percent = 70,
                                Finish = false
                            });

                            if (Directory.Exists(runtimeFolder))
                            {
                                // The target for the old Runtime is a folder under the temp
                                // directory's SCP subfolder, with milliseconds in its name so two
                                // runs in the same second get different targets.
                                // IOUtils.DeleteOldBackupFile is then called on the backup folder
                                // with a count of 2.
                                IOUtils.DeleteOrMoveDir(runtimeFolder, Path.Combine(Path.GetTempPath(), "SCP", "OldRuntime" + DateTime.Now.ToString("yyyyMMddHHmmssfff")), true);
                                IOUtils.DeleteOldBackupFile(backupsFoloder, 2);
                            }


                            ProcessChanged(this, new WorkProcessEventArgs
                            {
                                Description = Application.Current.TryFindResource("InstallMsg") as string,
                                Stage = Application.Current.TryFindResource("Update") as string,
                                Percent = 75,
                                Finish = false
                            });
                            // Directory.Move fails if the target exists, so any earlier
                            // Installers/Runtime is deleted and its parent is created before the
                            // download folder is moved there.
                            if (Directory.Exists(Path.Combine(_workingFolder, "..", "Installers", "Runtime")))
                            {
                                Directory.Delete(Path.Combine(_workingFolder, "..", "Installers", "Runtime"), true);
                            }
                            if (!Directory.Exists(Path.Combine(_workingFolder, "..", "Installers")))
                            {
                                Directory.CreateDirectory(Path.Combine(_workingFolder, "..", "Installers"));
                            }
                            Directory.Move(Path.Combine(_workingFolder, "..", "Downloads", "Runtime"), Path.Combine(_workingFolder, "..", "Installers", "Runtime"));

                            // A fixed one-second pause; nothing here waits on a condition.
                            Thread.Sleep(1000);
                            ProcessChanged(this, new WorkProcessEventArgs
                            {
                                Description = Application.Current.TryFindResource("InstallMsg1") as string,
                                Stage = Application.Current.TryFindResource("Update") as string,
                                Percent = 80,
                                Finish = false
                            });
                            // Second hop: IOUtils.MoveDir moves the staged files from
                            // Installers/Runtime into the Runtime path cleared above.
                            if (Directory.Exists(Path.Combine(_workingFolder, "../Installers/Runtime")))
                            {
                                IOUtils.MoveDir(Path.Combine(_workingFolder, "../Installers/Runtime"), Path.Combine(_workingFolder, "../Runtime"));
                            }
                            Thread.Sleep(1000);
                            Thread.Sleep(1000);


                            ProcessChanged(this, new WorkProcessEventArgs
                            {
                                Description = Application.Current.TryFindResource("FinishMsg") as string,
                                Stage = Application.Current.TryFindResource("Finish") as string,
                                Percent = 100,
                                Finish = true
                            });
                        }
                        else
                        {
                            WorkExceptionEventArgs ex = new WorkExceptionEventArgs
                            {
                                Message = Application.Current.TryFindResource("DownloadMsg") as string
                            };
                            ExceptionHappened(this, ex);
                        }
                        // Reached after a successful swap and after a failed download alike, so
                        // the shell in ../Runtime is relaunched in both cases.
                        ProcessStartInfo startInfo = new ProcessStartInfo()
                        {
                            FileName = Path.Combine(_workingFolder, "../Runtime", MainExeName),
                            WorkingDirectory = Path.Combine(_workingFolder, "../Runtime"),
                            Arguments = "--ignoreUpdate true ",

                        };
                        if (_startModule != null && !_startModule.Trim().StartsWith("CustomerService") && !_startModule.Trim().StartsWith("Issue"))
                        {
                            startInfo.Arguments += LANTAVO.Desktop.Update.V2.Utils.TextUtils.Base64Decode(_startModule);
                        }
                        System.Diagnostics.Process.Start(startInfo);
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the download, backup or swap is logged and reported,
                        // and then this process is killed without relaunching the shell.
                        ExceptionLog(Application.Current.TryFindResource("ERROR") as string + ex.Message + "\n " + ex.StackTrace, ex);
                        ExceptionHappened(this, new WorkExceptionEventArgs
                        {
                            Message = Application.Current.TryFindResource("ERROR") as string + ex.Message + "\n " + ex.StackTrace,
                        });
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }
                }

                // Reached only when the product has no new version, because every path through the
                // branch above kills the process or returns.
                ProcessChanged(this, new WorkProcessEventArgs
                {
                    Description = "",
                    Stage = Application.Current.TryFindResource("Starting") as string,
                    Percent = 100,
                    Finish = true
                });
                // Gives listeners a moment to show the final state before this process is killed.
                System.Threading.Thread.Sleep(800);
                ProcessStartInfo shellStartInfo = new ProcessStartInfo()
                {
                    FileName = Path.Combine(_workingFolder, "../Runtime", MainExeName),
                    WorkingDirectory = Path.Combine(_workingFolder, "../Runtime"),
                    Arguments = "--ignoreUpdate true "

                };
                if (_startModule != null && !_startModule.Trim().StartsWith("CustomerService") && !_startModule.Trim().StartsWith("Issue"))
                {
                    shellStartInfo.Arguments += LANTAVO.Desktop.Update.V2.Utils.TextUtils.Base64Decode(_startModule);
                }
                System.Diagnostics.Process.Start(shellStartInfo);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }).ContinueWith(task =>
            {
                // task.Exception is an AggregateException. Each inner exception is logged to the
                // "Update" logger through the ErrorFormat resource, whose five arguments are type,
                // newline, source, newline, and message plus stack trace.
                foreach (Exception ex in task.Exception.InnerExceptions)
                {
                    string message = string.Format(Application.Current.TryFindResource("ErrorFormat") as string,
                        ex.GetType(), Environment.NewLine, ex.Source, Environment.NewLine, ex.Message + ex.StackTrace);
                    var logger = log4net.LogManager.GetLogger("Update");
                    logger.Error(message);

                    var args = new WorkExceptionEventArgs
                    {
                        Message = ex.Message
                    };
                    ExceptionHappened(this, args);
                }

                // Even after a fault the shell is relaunched with --ignoreUpdate, so start-up does
                // not depend on the update succeeding.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = Path.Combine(_workingFolder, "../Runtime", MainExeName),
                    WorkingDirectory = Path.Combine(_workingFolder, "../Runtime"),
                    Arguments = "--ignoreUpdate true "
                };
                if (_startModule != null && !_startModule.Trim().StartsWith("CustomerService") && !_startModule.Trim().StartsWith("Issue"))
                {
                    startInfo.Arguments += LANTAVO.Desktop.Update.V2.Utils.TextUtils.Base64Decode(_startModule);
                }
                System.Diagnostics.Process.Start(startInfo);
                System.Diagnostics.Process.GetCurrentProcess().Kill();

            }, TaskContinuationOptions.OnlyOnFaulted);

        }

        /// <summary>
        /// Forwards to LogHelper under LOG_NAME; it is static, so it can be called from any method
        /// here.
        /// </summary>
        private static void ExceptionLog(string content, Exception ex)
        {
            LogHelper.ExceptionLog(LOG_NAME, content, ex);
        }

        /// <summary>
        /// 写入内容
        /// </summary>
        /// <param name="fileName">文件全路径</param>
        /// <param name="content">内容</param>
        private static void InnerWrite(string fileName, string content)
        {
            // Each entry is a timestamp in "yyyy-MM-dd HH:mm:ss ffff" form, a colon, a newline and
            // the content. Every exception, from directory creation or from the append, is
            // swallowed.
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("{0:yyyy-MM-dd HH:mm:ss ffff}:\n{1}", DateTime.Now, content));
                lock (writeLock)
                {
                    IssueFilePathExist(fileName);
                    System.IO.File.AppendAllText(fileName, sb.ToString());
                }
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Creates the log file's directory with a double check. The second Exists test inside the
        /// lock covers another thread creating it between the first test and the lock.
        /// </summary>
        private static void IssueFilePathExist(string filePath)
        {
            System.IO.FileInfo myFileInfo = new System.IO.FileInfo(filePath);
            if (!System.IO.Directory.Exists(myFileInfo.DirectoryName))
            {
                lock (writeLock)
                {
                    if (!System.IO.Directory.Exists(myFileInfo.DirectoryName))
                    {
                        System.IO.Directory.CreateDirectory(myFileInfo.DirectoryName);
                    }
                }
            }
        }

        /// <summary>
        /// 更新进度发生更改事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Downloader_ProgramDownloadProgressChanged(object sender, Zentelix.Mars.AutoUpdate.ProgramDownloadEventArgs e)
        {
            // Reports a fixed 30% in the "Download" stage, using the downloader's message as the
            // description.
            ProcessChanged(this, new WorkProcessEventArgs
            {
                Description = e.Message,
                Stage = Application.Current.TryFindResource("Download") as string,
                Percent = 30,
                Finish = false
            });
        }

        /// <summary>
        /// 获取依赖文件
        /// </summary>
        /// <param name="downloader"></param>
        /// <param name="remoteFolder"></param>
        /// <returns></returns>
        private Dependency GetDependencyFile(CustomDownloader downloader, string remoteFolder)
        {
            // Ensures exactly one "/" before the file name, so ".../scp/v2" and ".../scp/v2/" both
            // give ".../scp/v2/Dependency.xml".
            string fileRemotePath = "";
            if (remoteFolder.EndsWith("/"))
            {
                fileRemotePath = string.Format("{0}{1}", remoteFolder, "Dependency.xml");
            }
            else
            {
                fileRemotePath = string.Format("{0}/{1}", remoteFolder, "Dependency.xml");
            }

            //允许报错
            string localDependancyFile = Path.GetTempFileName();
            // GetTempFileName creates an empty file; deleting it leaves a unique path for the
            // downloader to write to. If no file is written there, ReadAllText throws
            // FileNotFoundException, which the caller does not catch.
            File.Delete(localDependancyFile);
            downloader.GetFileDownloader(fileRemotePath, null, localDependancyFile).Start();
            string dependencyContent = File.ReadAllText(localDependancyFile);
            File.Delete(localDependancyFile);
            return Zentelix.Mars.AutoUpdate.AutoUpdateUtils.Deserialize<Dependency>(dependencyContent);
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Normalises the base to end in exactly one separator, so base "C:\App" accepts
            // "C:\App\x" but not "C:\AppData\x". The comparison ignores case.
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replaces installFoler entirely with a copy of downloadFolder. A failure is reported
        /// through ExceptionHappened and then rethrown to whoever raised the progress event.
        /// </summary>
        private void ShadowCopy(string downloadFolder, string installFoler)
        {
            try
            {
                if (Directory.Exists(installFoler))
                {
                    Directory.Delete(installFoler, true);
                }
                IOUtils.CopyDir(downloadFolder, installFoler);
            }
            catch (Exception ex)
            {
                WorkExceptionEventArgs args = new WorkExceptionEventArgs
                {
                    Message = ex.Message + ex.StackTrace
                };
                ExceptionHappened(this, args);
                throw ex;
            }
        }

        /// <summary>
        /// Returns null when the folder has no ProcessList.xml, and callers then skip the
        /// running-program check entirely.
        /// </summary>
        private ProcessList GetProcessListForShutdown(string folder)
        {
            string fileName = Path.Combine(folder, "ProcessList.xml");
            if (!File.Exists(fileName))
            {
                return null;
            }
            return Zentelix.Mars.AutoUpdate.AutoUpdateUtils.Deserialize<ProcessList>(File.ReadAllText(fileName));
        }

        /// <summary>
        /// 指定是否正在执行
        /// </summary>
        /// <param name="proList"></param>
        /// <returns></returns>
        private bool TryFindExistProcess(ProcessList proList, out Process existProcess, string basicFolderName = null)
        {
            // Returns on the first match. For each listed name, a running process counts if its
            // executable path starts with basicFolderName, or any such process counts when that
            // name is blank. existProcess receives the list entry, not the
            // System.Diagnostics.Process. A process whose MainModule cannot be read, for example
            // one of another bitness, is treated as running. The prefix test is case-sensitive.
            bool result = false;
            existProcess = null;
            foreach (var item in proList.Processes)
            {
                System.Diagnostics.Process[] process = System.Diagnostics.Process.GetProcessesByName(item.Name);
                if (process != null && process.Length > 0)
                {
                    foreach (var p in process)
                    {
                        try
                        {
                            var mainModule = p.MainModule;
                            if (mainModule != null)
                            {
                                string filePath = mainModule.FileName;
                                if (string.IsNullOrWhiteSpace(filePath))
                                {
                                    continue;
                                }
                                if (string.IsNullOrWhiteSpace(basicFolderName) || filePath.StartsWith(basicFolderName))
                                {
                                    existProcess = item;
                                    return true;
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            LogHelper.ExceptionLog(LOG_NAME, "TryFindExistProcess exception", ex);
                            existProcess = item;
                            return true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the named value under HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Run as a
        /// string, or "" when the key or value is missing or the read throws.
        /// </summary>
        private string GetRegeditItemValue(string RegistFileName)
        {
            //注册相应的启动项  
            RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey rk;
            string RegistValue = "";
            try
            {
                // 打开Run子健
                rk = localMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
                // 判断是不是空值  
                if (rk != null)
                {
                    if (rk.GetValue(RegistFileName) != null)
                    {
                        RegistValue = rk.GetValue(RegistFileName).ToString();
                    }
                }
                localMachine.Close();
                return RegistValue;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Reads the shell config and fills in blank fields. ProductFolder comes from the install
        /// config's ERPPath, ConnectArea from its InstallArea, and Language from the current
        /// thread's culture name, such as "zh-TW".
        /// </summary>
        private ShellConfig InitShellConfig()
        {
            IConfigFileService<ShellConfig> shellConfigService = new ShellConfigService();
            ShellConfig shellConfig = shellConfigService.Read();
            IConfigFileService<InstallConfig> installConfigService = new InstallConfigService();
            InstallConfig installConfig = installConfigService.ReadLocal();
            if (String.IsNullOrWhiteSpace(shellConfig.ProductFolder))
            {
                shellConfig.ProductFolder = installConfig.ERPPath;
            }
            if (String.IsNullOrWhiteSpace(shellConfig.ConnectArea))
            {
                shellConfig.ConnectArea = installConfig.InstallArea;
            }
            if (String.IsNullOrWhiteSpace(shellConfig.Language))
            {
                shellConfig.Language = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }
            return shellConfig;
        }

        /// <summary>
        /// Applies the same three fallbacks as InitShellConfig, but to the SIM shell config.
        /// </summary>
        private ZentelixShellConfig InitZentelixShellConfig()
        {
            IConfigFileService<ZentelixShellConfig> sc = new ZentelixShellConfigService();
            ZentelixShellConfig dShellConfig = sc.Read();
            IConfigFileService<InstallConfig> installConfigService = new InstallConfigService();
            InstallConfig installConfig = installConfigService.ReadLocal();
            if (String.IsNullOrWhiteSpace(dShellConfig.ProductFolder))
            {
                dShellConfig.ProductFolder = installConfig.ERPPath;
            }
            if (String.IsNullOrWhiteSpace(dShellConfig.ConnectArea))
            {
                dShellConfig.ConnectArea = installConfig.InstallArea;
            }
            if (String.IsNullOrWhiteSpace(dShellConfig.Language))
            {
                dShellConfig.Language = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }
            return dShellConfig;
        }



        /// <summary>
        /// 获取产品上次更新信息
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private string GetProductInfo(string fileName, string nodeName)
        {
            // Returns the inner text of the first element named nodeName anywhere in the document,
            // or "" when the file does not exist. When no element matches, SelectSingleNode
            // returns null and the call throws.
            if (File.Exists(fileName))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                return doc.SelectSingleNode("//" + nodeName).InnerText;
            }
            return string.Empty;
        }
    }
}
