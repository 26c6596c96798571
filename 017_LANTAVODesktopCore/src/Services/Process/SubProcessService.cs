/*
 * Launches external programs and tracks the ones still running so the shell can list, look up and
 * close them. One lazily created instance holds two concurrent maps: app key (the file name
 * without extension) to Process, and process id back to app key. Each Open variant checks that the
 * file exists, starts the process, hooks P_Exited with EnableRaisingEvents, and usually registers
 * the process only if it has not already exited; P_Exited then removes both entries when the
 * process ends. Close and CloseAll end tracked processes by key, while HaveSubProcess and
 * TryGetSubProcessTitle read the current map.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Common.NativeMethods;
using System.Collections.Generic;
using System.Linq;

namespace LANTAVO.Desktop.Core.Services.Process
{
    public class SubProcessService : ISubProcessService
    {
        /// <summary>
        /// Returns false with an empty list when nothing is tracked. Otherwise it reads each
        /// tracked process's MainWindowTitle, and a title that cannot be read becomes an empty
        /// string, so each enumerated process contributes exactly one entry.
        /// </summary>
        public bool TryGetSubProcessTitle(out IList<string> titles)
        {
            var concurrentDic = DicSubProcess;
            int count;
            bool hasElement = (count = concurrentDic.Count) > 0;
            titles = new List<string>(count);
            if(hasElement)
            {
                foreach(var proc in concurrentDic.Values)
                {
                    string title = string.Empty;
                    try
                    {
                        title = proc.MainWindowTitle;
                    }
                    catch(Exception ex)
                    {
                        title = string.Empty;
                        LogHelper.ExceptionLog("SubProcessService", "Can't got MainWindowTitle.", ex);
                    }
                    titles.Add(title);
                }
            }
            return hasElement;
        }

        /// <summary>
        /// Private so that callers go through Instance.
        /// </summary>
        private SubProcessService() { }

        #region 

        private static readonly object lockHelper = new object();
        private static volatile SubProcessService _instance = null;

        /// <summary>
        /// Double-checked locking: the volatile field lets the unlocked first check see an instance
        /// another thread published, and the second check inside the lock stops two threads that
        /// both saw null from creating two instances.
        /// </summary>
        public static SubProcessService Instance
        {
            get
            {
                if(_instance == null)
                {
                    lock(lockHelper)
                    {
                        if(_instance == null)
                        {
                            _instance = new SubProcessService();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// -1 marks the current process id as not yet looked up; CurrentPid fills it in on first
        /// use.
        /// </summary>
        private int _currentPid = -1;
        /// <summary>
        /// Maps app key to Process; a second launch of the same program keeps the first entry
        /// because TryAdd does not overwrite.
        /// </summary>
        private ConcurrentDictionary<string, System.Diagnostics.Process> _dicSubProcess;
        /// <summary>
        /// Reverse map from process id to app key, used by P_Exited, which only receives the
        /// Process, to find the key to remove.
        /// </summary>
        private ConcurrentDictionary<int, string> _dicSubProcessId;
        private ConcurrentDictionary<string, System.Diagnostics.Process> DicSubProcess
        {
            get
            {
                if(_dicSubProcess == null)
                {
                    _dicSubProcess = new ConcurrentDictionary<string, System.Diagnostics.Process>();
                }
                return _dicSubProcess;
            }
        }

        private ConcurrentDictionary<int, string> DicSubProcessId
        {
            get
            {
                if(_dicSubProcessId == null)
                {
                    _dicSubProcessId = new ConcurrentDictionary<int, string>();
                }
                return _dicSubProcessId;
            }
        }

        public bool HaveSubProcess
        {
            get
            {
                return DicSubProcess.Count > 0;
            }
        }

        private int CurrentPid
        {
            get
            {
                if(this._currentPid == -1)
                {
                    this._currentPid = System.Diagnostics.Process.GetCurrentProcess().Id;
                }
                return this._currentPid;
            }
        }

        /// <summary>
        /// Returns true once the process is started, even if it has already exited and so was never
        /// tracked; it returns false with errorMsg only when the file check fails.
        /// </summary>
        public bool Open(string filePath, out string errorMsg)
        {
            if(!this.FileIsExist(filePath, out errorMsg))
            {
                return false;
            }
            var p = System.Diagnostics.Process.Start(filePath);
            p.Exited += P_Exited;
            // Exited is raised only after EnableRaisingEvents is set to true; the handler is
            // attached first so it is already in place when raising begins.
            p.EnableRaisingEvents = true;
            if(!p.HasExited)
            {
                var fileKey = System.IO.Path.GetFileNameWithoutExtension(filePath);
                DicSubProcess.TryAdd(fileKey, p);
                DicSubProcessId.TryAdd(p.Id, fileKey);
            }
            return true;
        }

        public bool Open(string filePath, string workingFolder, out string errorMsg)
        {
            if(!this.FileIsExist(filePath, out errorMsg))
            {
                return false;
            }
            var p = System.Diagnostics.Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                WorkingDirectory = workingFolder
            });
            p.Exited += P_Exited;
            p.EnableRaisingEvents = true;
            // Checks HasExited up to five times, calling Refresh between checks, and stops at the
            // first check that finds the process running.
            for(var i = 0; i < 5; i++)
            {
                if(!p.HasExited)
                {
                    break;
                }
                p.Refresh();
            }
            if(!p.HasExited)
            {
                var fileKey = System.IO.Path.GetFileNameWithoutExtension(filePath);
                DicSubProcess.TryAdd(fileKey, p);
                DicSubProcessId.TryAdd(p.Id, fileKey);
            }
            return true;
        }

        public bool OpenWithParams(string filePath, string paramsStr, out string errorMsg)
        {
            if(!this.FileIsExist(filePath, out errorMsg))
            {
                return false;
            }
            // Appends " -Pid <current id>" unless the arguments already contain " Pid "; for
            // example "-a x" becomes "-a x -Pid 1234" when the shell's id is 1234.
            if(paramsStr.IndexOf(" Pid ") == -1)
            {
                paramsStr = paramsStr + " -Pid " + this.CurrentPid.ToString(CultureInfo.InvariantCulture);
            }
            var p = System.Diagnostics.Process.Start(filePath, paramsStr);
            p.Exited += P_Exited;
            p.EnableRaisingEvents = true;
            if(!p.HasExited)
            {
                var fileKey = System.IO.Path.GetFileNameWithoutExtension(filePath);
                DicSubProcess.TryAdd(fileKey, p);
                DicSubProcessId.TryAdd(p.Id, fileKey);
            }
            return true;
        }

        /// <summary>
        /// Like OpenWithParams, plus a working folder and an optional extra Exited handler that
        /// tells the caller when the program closes.
        /// </summary>
        public bool OpenWithParams(string filePath, string paramsStr, string workingFolder, out string errorMessage, EventHandler closedEventHandler = null)
        {
            if(!this.FileIsExist(filePath, out errorMessage))
            {
                return false;
            }
            if(paramsStr.IndexOf(" Pid ") == -1)
            {
                paramsStr = paramsStr + " -Pid " + this.CurrentPid.ToString(CultureInfo.InvariantCulture);
            }
            var p = System.Diagnostics.Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                WorkingDirectory = workingFolder,
                Arguments = paramsStr,
            });
            p.Exited += P_Exited;
            if(closedEventHandler != null)
            {
                p.Exited += closedEventHandler;
            }
            p.EnableRaisingEvents = true;
            // For the -fn value checked here, tracking depends on the arguments rather than on
            // HasExited: a run with -bg true is never tracked, and any other run of it always is.
            if(paramsStr.Contains("-fn ServiceCloudButler"))
            {
                if(!paramsStr.Contains("-bg true"))
                {
                    var fileKey = System.IO.Path.GetFileNameWithoutExtension(filePath);
                    DicSubProcess.TryAdd(fileKey, p);
                    DicSubProcessId.TryAdd(p.Id, fileKey);
                }
            }
            else if(!p.HasExited)
            {
                var fileKey = System.IO.Path.GetFileNameWithoutExtension(filePath);
                DicSubProcess.TryAdd(fileKey, p);
                DicSubProcessId.TryAdd(p.Id, fileKey);
            }


            return true;
        }

        /// <summary>
        /// Same as the previous overload, but the arguments are passed unchanged, with no -Pid
        /// appended.
        /// </summary>
        public bool OpenWithParamsNoPid(string filePath, string paramsStr, string workingFolder, out string errorMessage, EventHandler closedEventHandler = null)
        {
            if(!this.FileIsExist(filePath, out errorMessage))
            {
                return false;
            }
            var p = System.Diagnostics.Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                WorkingDirectory = workingFolder,
                Arguments = paramsStr,
            });
            p.Exited += P_Exited;
            if(closedEventHandler != null)
            {
                p.Exited += closedEventHandler;
            }
            p.EnableRaisingEvents = true;
            if(!p.HasExited)
            {
                var fileKey = System.IO.Path.GetFileNameWithoutExtension(filePath);
                DicSubProcess.TryAdd(fileKey, p);
                DicSubProcessId.TryAdd(p.Id, fileKey);
            }

            return true;
        }

        /// <summary>
        /// A blank path is logged and returns false with errorMessage left null. A missing file
        /// returns false with a message built from three WPF resources around the path, logged and
        /// returned; with no WPF Application it returns false without a message.
        /// </summary>
        private bool FileIsExist(string filePath, out string errorMessage)
        {
            errorMessage = null;
            if(string.IsNullOrWhiteSpace(filePath))
            {
                LogHelper.ExceptionLog("SubProcessService", "File path is empty.", new System.Diagnostics.StackTrace().ToString());
                return false;
            }
            if(System.IO.File.Exists(filePath))
            {
                return true;
            }
            var app = System.Windows.Application.Current;
            if(app == null)
            {
                return false;
            }
            var logMessage = new StringBuilder(app.TryFindResource("ProgramNotExist1") as string);
            logMessage.Append(filePath);
            logMessage.AppendLine(app.TryFindResource("ProgramNotExist2") as string);
            logMessage.Append(app.TryFindResource("ProgramNotExist3") as string);
            var message = logMessage.ToString();
            LogHelper.ExceptionLog("SubProcessService", message, new System.Diagnostics.StackTrace().ToString());
            errorMessage = message.ToString();
            return false;
        }

        /// <summary>
        /// Finds the app key through the process id, so entries are removed only for a process that
        /// was registered; untracked launches leave both maps untouched.
        /// </summary>
        private void P_Exited(object sender, EventArgs e)
        {
            var proc = sender as System.Diagnostics.Process;
            if(proc == null)
            {
                return;
            }
            string appKey;
            if(DicSubProcessId.TryRemove(proc.Id, out appKey))
            {
                DicSubProcess.TryRemove(appKey, out proc);
            }
        }

        /// <summary>
        /// Ends a tracked process by app key; an unknown key does nothing. The one key tested below
        /// gets a window message carrying an empty copy-data structure and is left running if it
        /// has no main window handle yet, while every other key is killed. In both cases the
        /// key-to-Process entry is removed here, and any exception is logged with a WPF resource
        /// text.
        /// </summary>
        public void Close(string appName)
        {
            try
            {

                System.Diagnostics.Process proc;
                if(DicSubProcess.TryGetValue(appName, out proc))
                {
                    if(appName == "LANTAVO.Desktop.Client.IM")
                    {
                        IntPtr hWnd = proc.MainWindowHandle;
                        if(hWnd != IntPtr.Zero)
                        {
                            var copyDatas = new User32.CopyDataStruc { lpData = string.Empty, dwData = IntPtr.Zero };
                            User32.SendMessage(hWnd, 1134, 0, ref copyDatas);
                        }
                    }
                    else
                    {
                        proc.Kill();
                    }
                    DicSubProcess.TryRemove(appName, out proc);
                }
            }
            catch(Exception ex)
            {
                LoggerUtils.Error("Shell", Application.Current.TryFindResource("CloseError") as string, ex);
            }
        }
        /// <summary>
        /// First kills every running process with the name given here, tracked or not, then closes
        /// each tracked key in reverse order and clears the map. The keys are copied to a list
        /// first because Close removes entries while the loop runs.
        /// </summary>
        public void CloseAll()
        {
            var allSubProc = System.Diagnostics.Process.GetProcessesByName("ServiceCloudButler");

            foreach(var proc in allSubProc)
            {
                proc.Kill();
            }

            var concurrentDicProc = DicSubProcess;
            var procKeys = concurrentDicProc.Keys.ToList();
            var processCount = procKeys.Count;
            if(processCount == 0)
            {
                return;
            }

            for(var i = processCount - 1; i >= 0; i--)
            {
                this.Close(procKeys[i]);
            }
            concurrentDicProc.Clear();
        }
        /// <summary>
        /// Looks up a tracked process by app key, which is the launched file name without its
        /// extension.
        /// </summary>
        public bool TryGetSubProcessByKey(string key, out System.Diagnostics.Process process)
        {
            return DicSubProcess.TryGetValue(key, out process);
        }
    }
}
