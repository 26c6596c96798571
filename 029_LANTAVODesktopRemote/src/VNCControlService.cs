/*
 * Runs a VNC server and viewer as child processes on behalf of a remote-control object. It finds
 * the VNC program folder, rewrites the server's ini file, and either generates passwords or reads
 * the running server's passwords. It starts the server either through a Windows service or as a
 * per-session process, launches the viewer, and tears both down when their processes exit. Paths
 * and OS values are computed once and cached in fields, and reading either password property
 * triggers server initialization on first use. Each started or exited process is added to or
 * removed from VNCStartedConfigManager by session and process id, and Exited handlers feed
 * disconnect events back to the VNCRemoteControl.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Common.Helpers;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Configuration.VNC;
using LANTAVO.Desktop.Core.Services.File;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using Application = System.Windows.Forms.Application;

namespace LANTAVO.Desktop.Remote
{
    /// <summary>
    /// A UserControl subclass that adds no child controls; its methods manage VNC processes, the
    /// service and the ini file rather than drawing anything.
    /// </summary>
    internal class VNCControlService : System.Windows.Forms.UserControl
    {
        #region 常量字段属性

        /// <summary>
        /// Source tag passed to the LogHelper calls in this class and reused as the control's Name.
        /// </summary>
        private const string LOG_NAME = "VNCControlService";

        /// <summary>
        /// VNCini文件名
        /// </summary>
        private const string VNCINIFILENAME = "ultravnc.ini";

        /// <summary>
        /// 设置vnc server 密码exe名称
        /// </summary>
        private const string VNCSETPASSWD = "setpasswd.exe";

        /// <summary>
        /// WinVNC托盘图标窗口ClassName
        /// </summary>
        private const string WINVNC_MENU_CLASS_NAME = @"WinVNC Tray Icon";

        /// <summary>
        /// vnc服务端访问文件名
        /// </summary>
        internal const string VNCSERVER_ACCESS = "server_access.txt";

        /// <summary>
        /// vnc客户端exe名称
        /// </summary>
        internal const string VNCVIEWER = @"vncviewer.exe";
        /// <summary>
        /// vnc服务端exe名称
        /// </summary>
        internal const string WINVNC = "winvnc_scp.exe";

        /// <summary>
        /// uvnc原始服务名：uvnc_service
        /// </summary>
        internal const string WINVNC_SERVICENAME_ORI = "uvnc_service";
        /// <summary>
        /// uvnc服务名：zentelix_scp_uvnc_service
        /// </summary>
        internal const string WINVNC_SERVICENAME = "zentelix_scp_uvnc_service";

        /// <summary>
        /// 等待winvnc启动最大重试次数 30秒
        /// </summary>
        private const int WAIT_WINVNC_START_TIMES = 30;

        /// <summary>
        /// Value WTSGetActiveConsoleSessionId returns when no session is attached to the physical
        /// console; StartWinVNCCore also uses it off Windows NT, and either case keeps the server
        /// off the service path.
        /// </summary>
        private const uint EMPTY_SESSION_ID = 0xffffffff;

        #region 窗口/控件操作相关

        /// <summary>
        /// 发出该消息给控件或窗口，使其重绘自身
        /// </summary>
        public const int WM_PAINT = 0x0F;

        #endregion

        #endregion

        #region Win32API
        /// <summary>
        /// Returns the session attached to the physical console; StartWinVNCCore compares it with
        /// this process's session to decide whether the service path may be used.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "WTSGetActiveConsoleSessionId")]
        private static extern UInt32 WTSGetActiveConsoleSessionId();

        /// <summary>
        /// 获取模块文件名
        /// </summary>
        [DllImport("Psapi.dll", EntryPoint = "GetModuleFileNameEx")]
        private static extern uint GetModuleFileNameEx(IntPtr handle, IntPtr hModule, [Out] StringBuilder lpszFileName, uint nSize);

        /// <summary>
        /// 查找窗体
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(String lpClassName, string lpWindowName);

        /// <summary>
        /// 获取WindowHandle
        /// </summary>
        /// <param name="hwndParent"></param>
        /// <param name="hwndChildAfter"></param>
        /// <param name="lpszClass"></param>
        /// <param name="lpszWindow"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// 获取client区域
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="lpRect"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Filled by GetClientRect in client coordinates, so left and top are zero and right and
        /// bottom are the width and height that RefreshTrayArea sweeps.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// 用于发送消息
        /// </summary>
        [DllImport("USER32.DLL")]
        public static extern int SendMessage(IntPtr hwnd, int msg, int character, IntPtr lpsText);

        /// <summary>
        /// 用于发送消息
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        #endregion

        #region 字段成员/属性

        /// <summary>
        /// vnc远程控制对象
        /// </summary>
        private VNCRemoteControl _vncRemoteControl;

        /// <summary>
        /// Set when the current server came through the Windows service; CheckVNCIsRunByWinService
        /// trusts it without querying the service, and WinVNC_Exited resets it.
        /// </summary>
        private bool _winVNCIsRunByWindowService;
        /// <summary>
        /// Set when the service path was taken but no session server process appeared and multi
        /// mode was used instead; while set, StopWinVNCCore and WinVNC_Exited still stop the
        /// service, and a successful stop clears it.
        /// </summary>
        private bool _winVNCHasFailStartedByWinService;
        /// <summary>
        /// Backing field for the VNCInIFileAssistant property, created on first access.
        /// </summary>
        private VNCInIFileAssistant _vncInIFileAssistant;
        /// <summary>
        /// Plain full-access password; null or empty means it has not been produced yet, and the
        /// property getter will run InitializeServer.
        /// </summary>
        private string _vncConnectionPassword;
        /// <summary>
        /// Plain view-only password, produced in the same step as the full-access one.
        /// </summary>
        private string _vncViewOnlyConnectionPassword;

        #endregion

        #region private - ctor

        /// <summary>
        /// Private, so both ways of constructing the control end up in the overload that also
        /// writes the ini settings.
        /// </summary>
        private VNCControlService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化ControlService实例
        /// </summary>
        /// <param name="rc">vnc远程控制对象</param>
        public VNCControlService(VNCRemoteControl rc)
            : this()
        {
            // Stored first; the start, connect and Exited handlers read pids, flags and events
            // from this object.
            _vncRemoteControl = rc;
            // Writes the server settings at once, so constructing this object resolves the VNC
            // folder, may kill processes matched by clearOldVNCService, and throws
            // FileNotFoundException when the ini file is missing.
            SetVNCIni();
        }

        #endregion

        #region tools

        /// <summary>
        /// Lazily opens the ini file in the resolved VNC folder. A missing file is logged and
        /// thrown as FileNotFoundException on every access until it exists, because the field stays
        /// null.
        /// </summary>
        private VNCInIFileAssistant VNCInIFileAssistant
        {
            get
            {
                if (_vncInIFileAssistant == null)
                {
                    string iniFilePath = Path.Combine(this.VNCApplicationFullPath, VNCINIFILENAME);
                    if (!File.Exists(iniFilePath))
                    {
                        FileNotFoundException fnf = new FileNotFoundException(GetMultiLanguage("VNCMissingFile1"));
                        LogHelper.ExceptionLog(LOG_NAME, GetMultiLanguage("VNCMissingFile2") + iniFilePath, fnf);
                        throw fnf;
                    }

                    // Clears read-only and other attributes so later writes to the file are not
                    // refused.
                    File.SetAttributes(iniFilePath, FileAttributes.Normal);
                    string errMsg;
                    // Widens access to the file for users; the result and error message are
                    // discarded.
                    DirFileAccessHelper.TryChangeFileAccessToUsers(iniFilePath, out errMsg);
                    _vncInIFileAssistant = new VNCInIFileAssistant(iniFilePath);
                }

                return _vncInIFileAssistant;
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// vnc服务访问密码
        /// 初始化vncserver然后获得密码
        /// </summary>
        public string VNCConnectionPassword
        {
            // An empty password runs InitializeServer, which reads the running server's passwords
            // or generates and stores new ones; that step can throw when the ini file or password
            // tool is missing or the stored values did not change.
            get
            {
                if (string.IsNullOrEmpty(_vncConnectionPassword))
                {
                    InitializeServer();
                }
                return _vncConnectionPassword;
            }
            internal set
            {
                _vncConnectionPassword = value;
            }
        }

        /// <summary>
        /// vnc服务访问只读密码
        /// 初始化vncserver然后获得密码
        /// </summary>
        public string VNCViewOnlyConnectionPassword
        {
            // Same lazy rule as VNCConnectionPassword; one InitializeServer call fills both
            // fields.
            get
            {
                if (string.IsNullOrEmpty(_vncViewOnlyConnectionPassword))
                {
                    InitializeServer();
                }
                return _vncViewOnlyConnectionPassword;
            }
            internal set
            {
                _vncViewOnlyConnectionPassword = value;
            }
        }

        /// <summary>
        /// Cached result of VNCApplicationFullPath; empty means not resolved yet.
        /// </summary>
        private string _vncApplicationFullPath;

        /// <summary>
        /// Resolves the folder with the VNC executables once. It starts from VNC\x64 or VNC\x86
        /// under the startup folder. On systems reporting major version 10 or higher, or build
        /// 22000 or higher, a 64-bit system prefers VNC\x64_1420 under the startup folder, then
        /// under its parent, before reverting to VNC\x64. If the chosen folder is still missing,
        /// the parent's VNC\x64 or VNC\x86 is used. checkIsProcessPath may then replace the result
        /// with the folder of an already running server.
        /// </summary>
        internal string VNCApplicationFullPath
        {
            get
            {
                if (string.IsNullOrEmpty(_vncApplicationFullPath))
                {
                    var startupPath = Application.StartupPath;
                    var startupDir = new DirectoryInfo(startupPath);
                    // The sub-path follows the bitness of the operating system, not of this
                    // process.
                    var x86x64Abb = Path.Combine("VNC", Environment.Is64BitOperatingSystem ? "x64" : "x86");
                    // On 32-bit systems both names resolve to VNC\x86, so the newer-OS branch
                    // changes nothing there.
                    var x86x64AbbRuntime = Path.Combine("VNC", Environment.Is64BitOperatingSystem ? "x64_1420" : "x86");
                    var fullPath = Path.Combine(startupPath, x86x64Abb);

                    LogHelper.OperationLog(LOG_NAME, "MajorVersionNumber" + MajorVersionNumber + Environment.NewLine + "BuildNumber" + BuildNumber + Environment.NewLine);

                    // Example: major version 10 with build 19045 takes this branch because of the
                    // major version; a system without CurrentMajorVersionNumber reads 0 there and
                    // needs build 22000 or higher.
                    if (MajorVersionNumber >= 10 || BuildNumber >= 22000)
                    {
                        fullPath = Path.Combine(startupPath, x86x64AbbRuntime);
                        if (!Directory.Exists(fullPath))
                        {
                            fullPath = Path.Combine(startupDir.Parent.FullName, x86x64AbbRuntime);
                            if (!Directory.Exists(fullPath))
                            {
                                fullPath = Path.Combine(startupPath, x86x64Abb);
                            }
                        }
                    }

                    if (!Directory.Exists(fullPath))
                    {
                        // Falls back to the same sub-path under the startup folder's parent.
                        var parent = startupDir.Parent;
                        if (!Directory.Exists(fullPath))
                        {
                            fullPath = Path.Combine(parent.FullName, x86x64Abb);
                        }
                    }
                    // The log line below prints the candidate before checkIsProcessPath, which may
                    // differ from the cached value.
                    _vncApplicationFullPath = checkIsProcessPath(fullPath);
                    LogHelper.OperationLog(LOG_NAME, "vncApplicationFullPath:" + fullPath);
                }
                return _vncApplicationFullPath;
            }
        }

        /// <summary>
        /// Returns the directory of a running server when one runs from somewhere other than path,
        /// otherwise path. It first kills servers whose module path contains OldRuntime. It then
        /// compares each remaining process's full module path with path plus the server file name.
        /// The first process whose path differs and whose directory exists decides the result, so
        /// an already running server's folder wins over the computed one. Any exception is logged
        /// and path is returned.
        /// </summary>
        private string checkIsProcessPath(string path)
        {
            clearOldVNCService();
            try
            {
                var processVncs = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(WINVNC));
                if (processVncs == null || processVncs.Length == 0)
                {
                    return path;
                }
                // Reused for every process; GetModuleFileNameEx overwrites it, and the fallback
                // resets its length before appending.
                StringBuilder stringBuilder = new StringBuilder(NativeMethods.MAX_PATH);
                string pathFileName;
                var winVncPath = Path.Combine(path, WINVNC);
                foreach (var processVnc in processVncs)
                {
                    // A zero return means the native call failed, so the managed MainModule path
                    // is used; that can throw too, which ends the loop through the catch.
                    if (0 == GetModuleFileNameEx(processVnc.Handle, IntPtr.Zero, stringBuilder, NativeMethods.MAX_PATH))
                    {
                        string mainModulePath = processVnc.MainModule.FileName;
                        stringBuilder.Length = 0;
                        stringBuilder.Append(mainModulePath);
                    }
                    pathFileName = stringBuilder.ToString();
                    // Exact string comparison, so a path that differs only in letter case counts
                    // as another folder.
                    if (pathFileName == winVncPath || pathFileName.Contains("OldRuntime"))
                    {
                        continue;
                    }
                    // DirectoryInfo on the executable path makes Parent the folder that contains
                    // it.
                    var processPath = new DirectoryInfo(pathFileName);
                    if (Directory.Exists(processPath.Parent.FullName))
                    {
                        return processPath.Parent.FullName;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "checkIsProcessPath  exception", ex);
            }
            return path;
        }

        /// <summary>
        /// Kills every running server process whose module path contains OldRuntime. A failed kill
        /// is logged and the loop goes on, while any other exception ends the scan.
        /// </summary>
        private void clearOldVNCService()
        {
            try
            {
                var processVncs = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(WINVNC));
                if (processVncs == null || processVncs.Length == 0)
                {
                    return;
                }
                StringBuilder stringBuilder = new StringBuilder(NativeMethods.MAX_PATH);
                foreach (var processVnc in processVncs)
                {
                    if (0 == GetModuleFileNameEx(processVnc.Handle, IntPtr.Zero, stringBuilder, NativeMethods.MAX_PATH))
                    {
                        string mainModulePath = processVnc.MainModule.FileName;
                        stringBuilder.Length = 0;
                        stringBuilder.Append(mainModulePath);
                    }
                    if (stringBuilder.ToString().Contains("OldRuntime"))
                    {
                        try
                        {
                            processVnc.Kill();
                        }
                        catch (Exception kex)
                        {
                            LogHelper.ExceptionLog(LOG_NAME, "clearOldVNCService killprocess  exception", kex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "clearOldVNCService  exception", ex);
            }
        }

        /// <summary>
        /// Null until first read, then cached for the object's lifetime.
        /// </summary>
        private int? _majorVersionNumber;
        private int? _buildNumber;

        /// <summary>
        /// Reads CurrentMajorVersionNumber from the registry. A missing value reads as the default
        /// 0, and a non-numeric value also becomes 0. An exception leaves the cache empty.
        /// </summary>
        internal int MajorVersionNumber
        {
            get
            {
                if (!this._majorVersionNumber.HasValue)
                {
                    try
                    {
                        int number;
                        // Registry.GetValue returns the default only when the value is missing
                        // under an existing key; a missing key returns null, which makes ToString
                        // throw into the catch.
                        var registryValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", 0).ToString();
                        if (int.TryParse(registryValue, out number))
                        {
                            _majorVersionNumber = number;
                        }
                        else
                        {
                            _majorVersionNumber = 0;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return _majorVersionNumber.Value;
            }
        }

        /// <summary>
        /// Reads CurrentBuildNumber, stored as a string, with the same parse-or-zero rule and
        /// caching as MajorVersionNumber.
        /// </summary>
        internal int BuildNumber
        {
            get
            {
                if (!this._buildNumber.HasValue)
                {
                    try
                    {
                        int number;
                        var registryValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", 0).ToString();
                        if (int.TryParse(registryValue, out number))
                        {
                            _buildNumber = number;

                        }
                        else
                        {
                            _buildNumber = 0;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return _buildNumber.Value;
            }
        }

        /// <summary>
        /// WinVNC执行文件全路径
        /// </summary>
        internal string WinVNCApplicationFullPath
        {
            // Server executable path, built from the VNC folder on first use; since the folder is
            // cached too, both stay fixed for the object's lifetime.
            get
            {
                if (string.IsNullOrWhiteSpace(_winVNCApplicationFullPath))
                {
                    _winVNCApplicationFullPath = Path.Combine(VNCApplicationFullPath, WINVNC);
                }

                return _winVNCApplicationFullPath;
            }
        }

        private string _winVNCApplicationFullPath;

        /// <summary>
        /// Service command line made of the quoted server path followed by -service, for example
        /// "...\winvnc_scp.exe" -service; the quotes keep a folder with spaces as one argument. It
        /// is passed to ServiceInstaller.ChangeStartMode.
        /// </summary>
        private string WinVNCServiceBinPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_winVNCServiceBinPath))
                {
                    var builder = new StringBuilder(@"""");
                    builder.Append(WinVNCApplicationFullPath);
                    builder.Append(@""" -service");
                    _winVNCServiceBinPath = builder.ToString();
                }
                return _winVNCServiceBinPath;
            }
        }

        private string _winVNCServiceBinPath;

        /// <summary>
        /// VNC客户端执行文件全路径
        /// </summary>
        internal string VNCViewerApplicationFullPath
        {
            // Viewer executable path in the same cached VNC folder.
            get
            {
                if (string.IsNullOrWhiteSpace(_vncViewerApplicationFullPath))
                {
                    _vncViewerApplicationFullPath = Path.Combine(this.VNCApplicationFullPath, VNCVIEWER);
                }

                return _vncViewerApplicationFullPath;
            }
        }

        private string _vncViewerApplicationFullPath;

        /// <summary>
        /// Other services whose running state blocks the service path in StartWinVNCCore; the list
        /// is created empty on first read, and nothing in this class adds to it.
        /// </summary>
        internal List<string> OtherWinVNCServiceNames
        {
            get
            {
                if (_otherWinVNCServiceNames == null)
                {
                    _otherWinVNCServiceNames = new List<string>();
                }
                return _otherWinVNCServiceNames;
            }
        }

        private List<string> _otherWinVNCServiceNames;

        private IShellConfigService _shellConfigSrv;

        /// <summary>
        /// Configuration reader created on first use; StartWinVNCCore and SetPwd call Read on it
        /// each time they run.
        /// </summary>
        private IShellConfigService ShellConfigSrv
        {
            get
            {
                if (_shellConfigSrv == null)
                {
                    _shellConfigSrv = new ShellConfigService();
                }
                return _shellConfigSrv;
            }
        }

        private Process _process;

        /// <summary>
        /// Handle to this process, cached and used only for its session id.
        /// </summary>
        private Process CurrentProcess
        {
            get
            {
                return _process ?? (_process = Process.GetCurrentProcess());
            }
        }

        private int? _currentSessionId;

        /// <summary>
        /// This process's session, cached on first read; server processes in other sessions are
        /// never treated as ours.
        /// </summary>
        private int CurrentSessionId
        {
            get
            {
                return (_currentSessionId ?? (_currentSessionId = CurrentProcess.SessionId)).Value;
            }
        }
        #endregion

        #region vnc程序相关

        /// <summary>
        /// With no server running, freshly generated passwords must be stored for the server to
        /// use; with one running, its passwords are read back and nothing is written.
        /// </summary>
        private void InitializeServer()
        {
            if (!CreatePassword()) SetPwd();
        }


        /// <summary>
        /// Minimum age a newly found server process must reach before it is returned;
        /// CheckAndWaitCurrentWinVNC sleeps for the remainder.
        /// </summary>
        private readonly TimeSpan _firstStartWaitTime = TimeSpan.FromSeconds(5d);

        /// <summary>
        /// 是否存在，存在为True，否则False
        /// </summary>
        /// <returns></returns>
        private bool CreatePassword()
        {
            // With no server process, generates a 4-digit full-access and a 6-digit view-only
            // password and returns false; otherwise decrypts both from the ultravnc section of the
            // ini and returns true. A server process in any session counts as running.
            var vncServers = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(WINVNC));
            if (vncServers == null || vncServers.Length == 0)
            {
                this._vncConnectionPassword = CreatePasswordCore(4);
                this._vncViewOnlyConnectionPassword = CreatePasswordCore(6);
                return false;
            }
            var assistant = this.VNCInIFileAssistant;
            // passwd holds the full-access value and passwd2 the view-only value; both are stored
            // encrypted and turned back into plain text by the static DecryptPassword.
            _vncConnectionPassword = VNCInIFileAssistant.DecryptPassword(assistant.Read("passwd", "ultravnc"));
            _vncViewOnlyConnectionPassword = VNCInIFileAssistant.DecryptPassword(assistant.Read("passwd2", "ultravnc"));
            return true;
        }

        /// <summary>
        /// Builds a string of decimal digits from a cryptographic generator. The first digit comes
        /// from NextRandom(1, 9) and the rest from NextRandom(0, 9). Because NextRandom's upper
        /// bound is exclusive, the first digit is 1 to 8 and later digits 0 to 8, so the value
        /// never starts with 0. Example: length 4 might give 5083. A length of zero or less throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static string CreatePasswordCore(int length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            var sb = new StringBuilder(length);
            using (var random = new RNGCryptoServiceProvider())
            {
                for (int index = 0; index < length; index++)
                {
                    if (index == 0)
                    {
                        sb.Append(NextRandom(random, 1, 9));
                    }
                    else
                    {
                        sb.Append(NextRandom(random, 0, 9));
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns minValue plus a uniform value below maxValue - minValue, using rejection
        /// sampling to avoid modulo bias. For range 9, uint.MaxValue % 9 is 3, so limit is
        /// 4294967292. Draws at or above it are discarded, and the 4294967292 accepted values split
        /// evenly into 9 buckets. For range 8 the limit is 4294967288.
        /// </summary>
        private static int NextRandom(RandomNumberGenerator random, int minValue, int maxValue)
        {
            // Assumes maxValue is greater than minValue; equal bounds give range 0, and the modulo
            // on the next line then throws DivideByZeroException.
            uint range = (uint)(maxValue - minValue);
            uint limit = uint.MaxValue - uint.MaxValue % range;
            var buffer = new byte[4];
            uint value;
            do
            {
                random.GetBytes(buffer);
                // Four random bytes form one 32-bit candidate.
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);
            return (int)(minValue + value % range);
        }

        /// <summary>
        /// Writes the freshly generated passwords and checks that the ini changed. Either the
        /// system or the shell configuration flag selects direct encrypted ini writes; otherwise
        /// the setpasswd tool is used. Afterwards both stored values must be non-blank and differ
        /// from their previous values. Otherwise an InvalidOperationException is logged and thrown,
        /// so the password getters fail instead of returning a value the server does not hold.
        /// </summary>
        private void SetPwd()
        {
            var vncApplicationFullPath = this.VNCApplicationFullPath;
            var assistant = this.VNCInIFileAssistant;

            // Encrypted values before the change, compared below to detect a write that did not
            // take effect.
            string oldPassword = assistant.Read("passwd", "ultravnc");
            string oldViewOnlyPassword = assistant.Read("passwd2", "ultravnc");
            var config = ShellConfigSrv.Read();
            if (SystemConfigManager.Instance.SystemConfig.VNCSetPwdByIniMode || config.VNCSetPwdByIniMode)
            {
                SetPwdByIni(assistant);
            }
            else
            {
                SetPwdByExe();
            }

            string newPassword = assistant.Read("passwd", "ultravnc");
            string newViewOnlyPassword = assistant.Read("passwd2", "ultravnc");

            // A stored value equal to the old one also counts as failure, whichever password
            // caused it.
            if (string.IsNullOrWhiteSpace(newPassword) || string.IsNullOrWhiteSpace(newViewOnlyPassword) || newPassword.Equals(oldPassword) || newViewOnlyPassword.Equals(oldViewOnlyPassword))
            {
                InvalidOperationException ioe = new InvalidOperationException(GetMultiLanguage("VNCSetPwdFailed1"));
                LogHelper.ExceptionLog(LOG_NAME, GetMultiLanguage("VNCSetPwdFailed2") + assistant.IniFilePath + GetMultiLanguage("VNCSetPwdFailed3"), ioe);
                throw ioe;
            }
        }

        /// <summary>
        /// Runs setpasswd hidden with both plain passwords as arguments and waits at most 10
        /// seconds. Its exit code is not read; the re-read in SetPwd is the success test. A missing
        /// tool throws FileNotFoundException.
        /// </summary>
        private void SetPwdByExe()
        {
            string setPasswdPath = Path.Combine(VNCApplicationFullPath, VNCSETPASSWD);
            if (!File.Exists(setPasswdPath))
            {
                FileNotFoundException fnf = new FileNotFoundException(GetMultiLanguage("VNCMissingFile1"));
                LogHelper.ExceptionLog(LOG_NAME, GetMultiLanguage("VNCMissingFile3") + setPasswdPath, fnf);
                throw fnf;
            }

            Process setPasswd = new Process();
            var info = setPasswd.StartInfo;
            info.FileName = setPasswdPath;
            // Digit-only passwords from CreatePasswordCore contain no spaces, so the single space
            // separates them into two arguments.
            info.Arguments = _vncConnectionPassword + " " + _vncViewOnlyConnectionPassword;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            setPasswd.Start();
            setPasswd.WaitForExit(10000);
            setPasswd.Close();
        }

        /// <summary>
        /// Encrypts each password with the static EncryptPassword and writes passwd and passwd2 in
        /// the ultravnc section. Errors are only logged here; SetPwd notices them when the stored
        /// values are unchanged.
        /// </summary>
        private void SetPwdByIni(VNCInIFileAssistant assistant)
        {
            string encPwd = string.Empty;
            string encViewOnlyPwd = string.Empty;
            try
            {
                encPwd = VNCInIFileAssistant.EncryptPassword(_vncConnectionPassword);
                encViewOnlyPwd = VNCInIFileAssistant.EncryptPassword(_vncViewOnlyConnectionPassword);
                assistant.Write("passwd", encPwd, "ultravnc");
                assistant.Write("passwd2", encViewOnlyPwd, "ultravnc");
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "SetPwdByInI error.", ex);
            }
        }

        /// <summary>
        /// Overwrites the server's admin and poll settings on every construction. Among others, it
        /// turns file transfer on, turns registry settings off, and requires authentication with
        /// the SecureVNCPlugin.dsm plugin. It also sets port 5900, no idle timeout and a 40 percent
        /// CPU cap for polling. The last three keys set the same values SetVNCIniOtherInfo writes
        /// when the accept window is on.
        /// </summary>
        private void SetVNCIni()
        {
            var vncApplicationFullPath = this.VNCApplicationFullPath;
            var assistant = this.VNCInIFileAssistant;
            // Bound delegate, so each line below reads as key, value, section.
            Action<string, string, string> write = assistant.Write;
            // Stores the resolved VNC folder in the ini as path.
            write("path", vncApplicationFullPath, "admin");
            write("FileTransferEnabled", "1", "admin");
            write("UseRegistry", "0", "admin");
            write("MSLogonRequired", "0", "admin");
            write("DisableTrayIcon", "0", "admin");
            write("UseDSMPlugin", "1", "admin");
            write("AuthRequired", "1", "admin");
            write("AllowInjection", "1", "admin");
            write("DSMPlugin", "SecureVNCPlugin.dsm", "admin");
            write("DSMPluginConfig", "SecureVNCPlugin.dsm", "admin");
            write("FTUserImpersonation", "0", "admin");
            write("DefaultScale", "1", "admin");
            write("SocketConnect", "1", "admin");
            write("PortNumber", "5900", "admin");
            write("IdleTimeout", "0", "admin");
            write("RemoveWallpaper", "0", "admin");
            write("RemoveAero", "1", "admin");
            write("QueryAccept", "0", "admin");
            write("InputsEnabled", "1", "admin");
            write("LocalInputsDisabled", "0", "admin");
            write("ConnectPriority", "1", "admin");

            write("TurboMode", "1", "poll");
            write("PollUnderCursor", "0", "poll");
            write("PollForeground", "0", "poll");
            write("PollFullScreen", "1", "poll");
            write("OnlyPollConsole", "0", "poll");
            write("OnlyPollOnEvent", "0", "poll");
            write("MaxCpu", "40", "poll");
            write("EnableDriver", "1", "poll");
            write("EnableHook", "1", "poll");

            write("QuerySetting", "4", "admin");
            write("QueryTimeout", "1800", "admin");
            write("accept_reject_mesg", "Yes => [Accept], No => [Reject]", "admin");
        }

        /// <summary>
        /// Adjusts the accept prompt and file transfer for a session. QuerySetting becomes 4 when
        /// the accept window should show and an empty string otherwise. QueryTimeout stays 1800,
        /// and FileTransferEnabled becomes 1 or 0.
        /// </summary>
        public void SetVNCIniOtherInfo(bool isShowAcceptWindow, bool isTransferFile)
        {
            var assistant = this.VNCInIFileAssistant;
            assistant.Write("QuerySetting", isShowAcceptWindow ? "4" : "", "admin");
            assistant.Write("QueryTimeout", "1800", "admin");
            assistant.Write("accept_reject_mesg", "Yes => [Accept], No => [Reject]", "admin");
            assistant.Write("FileTransferEnabled", isTransferFile ? "1" : "0", "admin");
        }
        #endregion

        #region vnc控制

        /// <summary>
        /// vnc作为服务端，连接客户端
        /// </summary>
        /// <param name="id">客户端用户名</param>
        /// <param name="pwd">客户端密码</param>
        /// <param name="ip">vncserver地址</param>
        /// <param name="port">客户端端口</param>
        /// <param name="callback">回调</param>
        /// <returns>监视窗口进程</returns>
        public int RegisteredServerWait(string id, string pwd, string ip, int port, Action callback)
        {
            // Collects every empty or invalid argument first, so one ArgumentException lists all
            // problems, each text looked up as a localized resource.
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrWhiteSpace(id))
            {
                sb.AppendLine(GetMultiLanguage("VNCConnectionIdIsEmpty"));
            }
            if (string.IsNullOrWhiteSpace(pwd))
            {
                sb.AppendLine(GetMultiLanguage("VNCConnectionPwdIsEmpty2"));
            }
            if (string.IsNullOrWhiteSpace(ip))
            {
                sb.AppendLine(GetMultiLanguage("VNCConnectionIpIsEmpty"));
            }
            if (port <= 0)
            {
                sb.AppendLine(GetMultiLanguage("VNCConnectionPortIncorrect"));
            }
            if (sb.Length > 0)
            {
                throw new ArgumentException(sb.ToString());
            }
            // id and ip go onto the server's command line, where whitespace or a double quote
            // would split or break the argument; pwd is not checked here.
            EnsureSingleArgument(id, "id");
            EnsureSingleArgument(ip, "ip");
            return RegisteredServerWaitCore(id, pwd, ip, port, callback);
        }

        /// <summary>
        /// Throws ArgumentException when the value holds any whitespace character or a double
        /// quote; an empty string passes, but the callers reject blank values first.
        /// </summary>
        private static void EnsureSingleArgument(string value, string paramName)
        {
            if (value.Any(c => char.IsWhiteSpace(c) || c == '"'))
            {
                throw new ArgumentException("The value must not contain whitespace or quotation marks.", paramName);
            }
        }

        /// <summary>
        /// Starts or finds this session's server, then launches a second server instance whose
        /// arguments tell the running server to connect. Example in new mode: id 1234, ip host,
        /// port 5500 gives -id:1234 -connect host::5500; old mode starts with -autoreconnect ID:
        /// instead. It waits up to 4 seconds for that helper to exit and one more second with
        /// progress, and returns the server's pid, not the helper's.
        /// </summary>
        private int RegisteredServerWaitCore(string id, string pwd, string ip, int port, Action callback)
        {
            var processId = StartWinVNCCore(callback);

            StringBuilder regParmBuilder = new StringBuilder(50);
            if (_vncRemoteControl.IsOldMode)
            {
                regParmBuilder.Append(@"-autoreconnect ID:");
            }
            else
            {
                regParmBuilder.Append(@"-id:");
            }
            regParmBuilder.Append(id);
            regParmBuilder.Append(@" -connect ");
            regParmBuilder.Append(ip);
            regParmBuilder.Append(@"::");
            regParmBuilder.Append(port);
            ProcessStartInfo info = new ProcessStartInfo(WinVNCApplicationFullPath)
            {
                Arguments = regParmBuilder.ToString(),
                UseShellExecute = false
            };
            Process regProcess = Process.Start(info);
            regProcess.WaitForExit(4000);
            WaitForSomeTime(1000, callback);
            return processId;
        }

        /// <summary>
        /// Chooses between the Windows service and a multi-mode server in this session and returns
        /// that session's server pid. The service path runs only while startMulti stays true. Any
        /// listed other service running, either configuration's VNCStartByMultiMode, or a session
        /// other than the active console session clears it. On the service path an existing service
        /// is started, or the service is installed and then started. A session child must appear
        /// within 30 one-second probes; otherwise the fail flag is set and multi mode is used.
        /// </summary>
        private int StartWinVNCCore(Action callback)
        {
            bool startMulti = true;

            int pid;
            bool isStarted;
            bool isFirstStart;
            foreach (var otherServiceName in OtherWinVNCServiceNames)
            {
                // A service that is missing or reports no pid is skipped; the first running one
                // ends the search.
                if (false == TryGetServiceInfoByServiceName(otherServiceName, out pid, out isStarted, out isFirstStart))
                {
                    continue;
                }
                if (isStarted)
                {
                    startMulti = false;
                    break;
                }
            }

            var config = ShellConfigSrv.Read();
            if (SystemConfigManager.Instance.SystemConfig.VNCStartByMultiMode || config.VNCStartByMultiMode)
            {
                startMulti = false;
            }

            var currentSessionId = this.CurrentSessionId;
            // Where kernel32 is absent (Mono on Linux) there is no console session either.
            uint activeSessionId = Environment.OSVersion.Platform == PlatformID.Win32NT ? WTSGetActiveConsoleSessionId() : EMPTY_SESSION_ID;
            // Example: a process in session 2 while the console is attached to session 1 goes
            // straight to multi mode.
            if (activeSessionId == EMPTY_SESSION_ID || currentSessionId != activeSessionId)
            {
                startMulti = false;
            }

            if (startMulti)
            {
                // && binds tighter than ||, so installation runs only when the first lookup fails,
                // and the lookup repeats after a successful install; both lookups start the
                // service and switch it to manual start.
                if (TryGetServiceInfoByServiceName(WINVNC_SERVICENAME, out pid, out isStarted, out isFirstStart, true, true, callback) ||
                   StartWinVNCByInstall() && TryGetServiceInfoByServiceName(WINVNC_SERVICENAME, out pid, out isStarted, out isFirstStart, true, true, callback))
                {
                    _winVNCIsRunByWindowService = true;
                    // Skips the service's own pid and waits for a server child in this session;
                    // path and config records are not checked here.
                    var result = GetCurrentWinVNCApp(pid, Core.Configuration.VNC.VNCStartedMode.Service, WAIT_WINVNC_START_TIMES, true, false, false, callback);
                    if (result > 0)
                    {
                        // Records the child under Service mode, then holds until it is at least
                        // five seconds old.
                        VNCStartedConfigManager.TryAddStartedInfo(VNCStartedMode.Service, currentSessionId, result, WinVNCApplicationFullPath);
                        CheckAndWaitCurrentWinVNC(result, isFirstStart, callback);
                        return result;
                    }
                    else
                    {
                        _winVNCHasFailStartedByWinService = true;
                    }
                }
            }

            // Reached when the service path was skipped or produced no session child.
            LogHelper.OperationLog(LOG_NAME, "start winvnc by multi mode...");
            _winVNCIsRunByWindowService = false;
            return StartWinVNCByMulti(callback);
        }

        /// <summary>
        /// Looks up a service and reports its process id, returning true only for a pid above zero.
        /// With changeStartModeToManual the service is switched to manual start with
        /// WinVNCServiceBinPath, and a failure aborts. With startFoundService a service that is not
        /// running or starting is started and given up to 10 seconds. isFirstStart marks that this
        /// call started it, and such a start is recorded. Start errors are logged, and a service
        /// still not running afterwards returns false.
        /// </summary>
        private bool TryGetServiceInfoByServiceName(string serviceName, out int servicePid, out bool isStarted, out bool isFirstStart, bool startFoundService = false, bool changeStartModeToManual = false, Action callback = null)
        {
            servicePid = -1;
            isFirstStart = false;

            ServiceController sc;

            if (!TryGetServiceInfoByServiceName(serviceName, out sc))
            {
                isStarted = false;
                return false;
            }

            string changeMessage;
            if (changeStartModeToManual && !ServiceInstaller.ChangeStartMode(serviceName, ServiceStartMode.Manual, WinVNCServiceBinPath, out changeMessage))
            {

                LogHelper.ExceptionLog(LOG_NAME, "Can't change service start mode to Manual.", changeMessage);
                isStarted = false;
                return false;
            }

            if (startFoundService)
            {
                try
                {
                    sc.Refresh();
                    var status = sc.Status;
                    if (status != ServiceControllerStatus.Running && status != ServiceControllerStatus.StartPending)
                    {
                        isFirstStart = true;
                        sc.Start();
                    }

                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10d));
                }
                catch (InvalidOperationException ivex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "start vnc service invalid error.", ivex);
                }
                catch (System.ServiceProcess.TimeoutException tex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "start vnc service timeout error.", tex);
                }
                finally
                {
                    // Progress is reported even when the start failed, and the status is refreshed
                    // so the check below sees the final state.
                    ProgressCallback(callback);
                    sc.Refresh();
                }

                if (sc.Status != ServiceControllerStatus.Running)
                {
                    isStarted = false;
                    return false;
                }
            }

            // Without startFoundService the current status is used as it is.
            isStarted = sc.Status == ServiceControllerStatus.Running;

            // WMI reports process id 0 for a stopped service, which makes this method return
            // false.
            servicePid = GetServicePid(serviceName, isStarted);

            ProgressCallback(callback);

            if (isFirstStart && isStarted)
            {
                VNCStartedConfigManager.TryAddStartedInfo(VNCStartedMode.Service, CurrentSessionId, servicePid, WinVNCApplicationFullPath);
            }

            return servicePid > 0;
        }

        /// <summary>
        /// Queries the WMI Win32_Service class for the service's process id. Backslashes and single
        /// quotes are escaped because the name sits inside a quoted WQL string, and if several rows
        /// came back the last one wins. When the query throws while the service is running, the
        /// earliest started server process is used instead; otherwise -1 is returned.
        /// </summary>
        private int GetServicePid(string serviceName, bool isStarted)
        {
            int pid = -1;
            try
            {
                string safeServiceName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                string queryString = "SELECT PROCESSID FROM WIN32_SERVICE WHERE NAME = '" + safeServiceName + "'";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(queryString);
                ManagementObjectCollection collection = searcher.Get();
                foreach (ManagementObject obj in collection)
                {
                    pid = Convert.ToInt32(obj["PROCESSID"]);
                }
            }
            catch (Exception ex)
            {
                if (isStarted)
                {
                    pid = GetServicePidByOtherWay();
                    LogHelper.ExceptionLog(LOG_NAME, "get winVNC service processId error, other way get service pid is:" + pid, ex);
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, "get winVNC service processId error.", ex);
                }
            }
            return pid;
        }

        /// <summary>
        /// Matches ServiceName exactly and case-sensitively among all installed services; false
        /// when none matches.
        /// </summary>
        private bool TryGetServiceInfoByServiceName(string serviceName, out ServiceController serviceController)
        {
            serviceController = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
            if (serviceController == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Holds the caller until the server process is at least _firstStartWaitTime old. Example:
        /// started 2 seconds ago, it waits 3 seconds with a progress callback each second. If
        /// StartTime cannot be read, the full five seconds are waited only when this call started
        /// the service. A process that is already gone returns at once.
        /// </summary>
        private void CheckAndWaitCurrentWinVNC(int pid, bool isFirstStarted, Action callback)
        {
            Process process;

            if (!TryGetProcessById(pid, out process))
            {
                return;
            }

            try
            {
                var now = DateTime.Now;
                var start = process.StartTime;
                var dtTicks = now.Ticks - start.Ticks;
                // A start time later than now gives a negative difference and skips the wait.
                if (dtTicks > 0)
                {
                    var span = TimeSpan.FromTicks(dtTicks);
                    if (span < _firstStartWaitTime)
                    {
                        WaitForSomeTime(_firstStartWaitTime - span, callback);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "CheckAndWaitCurrentWinVNC error." + pid, ex);
                if (isFirstStarted)
                {
                    WaitForSomeTime(_firstStartWaitTime, callback);
                }
            }
        }

        /// <summary>
        /// Truncates to whole milliseconds and delegates to the sliced wait.
        /// </summary>
        private void WaitForSomeTime(TimeSpan timeout, Action callback)
        {
            WaitForSomeTime((int)timeout.TotalMilliseconds, callback);
        }
        /// <summary>
        /// Sleeps in slices of at most one second and calls the progress callback after each slice.
        /// Example: 2500 ms sleeps 1000, 1000 and 500 with three callbacks. Zero or negative input
        /// returns at once.
        /// </summary>
        private void WaitForSomeTime(int millisecondsTimeout, Action callback)
        {
            int singleTimeout = 1000;
            while (millisecondsTimeout > 0)
            {
                if (singleTimeout > millisecondsTimeout)
                {
                    singleTimeout = millisecondsTimeout;
                }
                Thread.Sleep(singleTimeout);
                ProgressCallback(callback);
                millisecondsTimeout -= singleTimeout;
                if (millisecondsTimeout <= 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Fallback pid for the service: among running server processes that have not exited, the
        /// one with the earliest start time. Processes whose details cannot be read are logged and
        /// skipped; -1 when none qualify.
        /// </summary>
        private int GetServicePidByOtherWay()
        {
            int servicePid = -1;
            var processVncs = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(WINVNC));
            if (processVncs == null || processVncs.Length == 0)
            {
                return servicePid;
            }
            var earliestStartTime = DateTime.MaxValue;
            foreach (var vnc in processVncs)
            {
                int vncId = vnc.Id;
                try
                {
                    if (vnc.HasExited)
                    {
                        continue;
                    }
                    var startTime = vnc.StartTime;
                    if (startTime < earliestStartTime)
                    {
                        earliestStartTime = startTime;
                        servicePid = vncId;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "get service pid some error continue." + vncId, ex);
                }
            }
            return servicePid;
        }

        /// <summary>
        /// Invokes the callback when one was given; the waits use it as a heartbeat.
        /// </summary>
        private void ProgressCallback(Action callback)
        {
            if (callback == null)
            {
                return;
            }
            callback();
        }

        /// <summary>
        /// use for win7 winvnc start
        /// </summary>
        /// <returns></returns>
        private int StartWinVNCByMulti(Action callback)
        {
            // Reuses any live server process already in this session, whatever its path, and
            // registers its Exited handler; only when none exists is a new one started.
            int vncPid = GetCurrentWinVNCAppCore(-1, VNCStartedMode.Multi, true, false, false);
            if (vncPid > 0)
            {
                VNCStartedConfigManager.TryAddStartedInfo(VNCStartedMode.Multi, CurrentSessionId, vncPid, WinVNCApplicationFullPath);
                return vncPid;
            }

            var fileName = WinVNCApplicationFullPath;
            Process winvncProcess = Process.Start(new ProcessStartInfo(fileName, "-multi -run"));
            // EnableRaisingEvents is needed for Exited to fire; WinVNC_Exited then clears state
            // when this server ends.
            winvncProcess.EnableRaisingEvents = true;
            winvncProcess.Exited += WinVNC_Exited;
            // Waits up to 10 seconds for the new process to reach an idle message loop; the result
            // is ignored and the pid is returned either way.
            winvncProcess.WaitForInputIdle(10000);
            ProgressCallback(callback);
            vncPid = winvncProcess.Id;
            // Recorded under the new process's session, which is this process's session because
            // this process started it.
            VNCStartedConfigManager.TryAddStartedInfo(VNCStartedMode.Multi, winvncProcess.SessionId, vncPid, fileName);
            return vncPid;
        }

        /// <summary>
        /// Opening the service control manager with full access acts as the permission check. The
        /// server is then run with -install and the service name, and it must finish within 30
        /// seconds.
        /// </summary>
        private bool StartWinVNCByInstall()
        {
            if (ServiceInstaller.OpenSCManager(ScmAccessRights.AllAccess, false) == IntPtr.Zero)
            {
                LogHelper.OperationLog(LOG_NAME, "install winvnc service fail, not access to write or execute windows service.");
                return false;
            }

            Process installSvcPs = Process.Start(new ProcessStartInfo(WinVNCApplicationFullPath, "-install " + WINVNC_SERVICENAME));
            if (!installSvcPs.WaitForExit(30000))
            {
                LogHelper.OperationLog(LOG_NAME, "wait winvnc service install time out.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Polls GetCurrentWinVNCAppCore until it finds a process or waitCount probes have failed,
        /// sleeping one second with progress between probes. Example: waitCount 2 makes at most two
        /// probes and waits two seconds before returning -1.
        /// </summary>
        private int GetCurrentWinVNCApp(int servicePid, VNCStartedMode mode, int waitCount = 30, bool registerEvent = true, bool checkPath = false, bool checkConfig = false, Action callback = null)
        {
            int vncPid = -1;
            while (vncPid <= 0)
            {
                vncPid = GetCurrentWinVNCAppCore(servicePid, mode, registerEvent, checkPath, checkConfig);
                if (vncPid > -1)
                {
                    break;
                }
                WaitForSomeTime(1000, callback);
                waitCount--;
                if (waitCount == 0)
                {
                    break;
                }
            }
            return vncPid;
        }

        /// <summary>
        /// Returns the id of the first server process that is not servicePid and passes
        /// IsAliveOwnerProcess for this session, or -1. With registerEvent the Exited handler is
        /// removed before being added, so repeated scans never subscribe it twice. A process whose
        /// event cannot be set is skipped.
        /// </summary>
        internal int GetCurrentWinVNCAppCore(int servicePid, VNCStartedMode mode, bool registerEvent = true, bool checkPath = false, bool checkConfig = false)
        {
            var currentSessionId = this.CurrentSessionId;
            var vncProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(WINVNC));
            string fileFullPath = WinVNCApplicationFullPath;

            foreach (var process in vncProcesses)
            {
                int processId = process.Id;
                if (servicePid == processId)
                {
                    continue;
                }
                if (!IsAliveOwnerProcess(process, fileFullPath, mode, checkPath, checkConfig, currentSessionId, servicePid))
                {
                    continue;
                }
                if (registerEvent)
                {
                    try
                    {
                        process.EnableRaisingEvents = true;
                        process.Exited -= WinVNC_Exited;
                        process.Exited += WinVNC_Exited;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "set process exited event error continue." + processId, ex);
                        continue;
                    }
                }
                return process.Id;
            }
            return -1;
        }
        /// <summary>
        /// Stops a service-run server only. It returns false unless the server is known or found to
        /// run through the service, or a service start earlier fell back to multi mode. The service
        /// must also be running and have a recorded session child. The service is then stopped and
        /// the child killed, and the result reflects only the service stop.
        /// </summary>
        internal bool StopWinVNCCore(bool checkPath)
        {
            int servicePid = -1;
            bool isStarted;
            int vncPid = -1;

            if (!CheckVNCIsRunByWinService(checkPath) && !_winVNCHasFailStartedByWinService)
            {
                return false;
            }

            bool isFirstStart;

            if (!TryGetServiceInfoByServiceName(WINVNC_SERVICENAME, out servicePid, out isStarted, out isFirstStart) || !isStarted)
            {
                return false;
            }

            // Two probes with checkConfig, so the child must have a Service record under its own
            // pid or under the service pid.
            vncPid = GetCurrentWinVNCApp(servicePid, VNCStartedMode.Service, 2, true, checkPath, true);

            if (vncPid <= 0)
            {
                return false;
            }
            var result = StopWinVNCByStopService();
            Process vncProcess;
            if (vncPid > 0 && TryGetProcessById(vncPid, out vncProcess))
            {
                vncProcess.Kill();
            }
            return result;
        }

        /// <summary>
        /// True at once when the flag says the service was used; otherwise asks the service. With
        /// checkPath, a Service record for the service pid in this session is also required, which
        /// only the start paths in this class create.
        /// </summary>
        private bool CheckVNCIsRunByWinService(bool checkPath)
        {
            bool result = _winVNCIsRunByWindowService;
            if (result)
            {
                return result;
            }

            int servicePid;
            bool isStarted;
            bool isFirstStart;

            if (!TryGetServiceInfoByServiceName(WINVNC_SERVICENAME, out servicePid, out isStarted, out isFirstStart))
            {
                return false;
            }
            if (checkPath)
            {
                return VNCStartedConfigManager.ContainsVNCStartedInfo(CurrentSessionId, servicePid, VNCStartedMode.Service) && isStarted;
            }

            return isStarted;
        }

        /// <summary>
        /// Decides whether a server process belongs to this session and, when asked, to this
        /// program. It must not have exited and must share the given session, where int.MinValue
        /// means this process's session. It may also have to run from processFullPath, and may have
        /// to hold a started record in the given mode under its own pid or servicePid. Reading
        /// details of another user's or an elevated process can throw; that is logged and treated
        /// as not ours.
        /// </summary>
        internal bool IsAliveOwnerProcess(Process process, string processFullPath, VNCStartedMode mode,
            bool checkPath, bool checkConfig, int currentSessionId = int.MinValue, int servicePid = -1)
        {
            if (currentSessionId == int.MinValue)
            {
                currentSessionId = CurrentSessionId;
            }
            StringBuilder stringBuilder = new StringBuilder(NativeMethods.MAX_PATH);
            try
            {
                if (process.HasExited)
                {
                    return false;
                }
                if (process.SessionId != currentSessionId)
                {
                    return false;
                }
                if (checkPath)
                {
                    if (0 == GetModuleFileNameEx(process.Handle, IntPtr.Zero, stringBuilder, NativeMethods.MAX_PATH))
                    {
                        LogHelper.OperationLog(LOG_NAME, process.Id + " can't get module file name." + process.ProcessName);
                        string mainModulePath = process.MainModule.FileName;
                        stringBuilder.Length = 0;
                        stringBuilder.Append(mainModulePath);
                    }
                    // Exact, case-sensitive path comparison.
                    if (stringBuilder.ToString() != processFullPath)
                    {
                        return false;
                    }
                }
                if (checkConfig)
                {
                    if (!VNCStartedConfigManager.ContainsVNCStartedInfo(currentSessionId, process.Id, mode))
                    {
                        if (servicePid <= 0 || !VNCStartedConfigManager.ContainsVNCStartedInfo(currentSessionId, servicePid, mode))
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, process.Id + " get process info error." + process.ProcessName, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetProcessById throws when no process has the id; that is logged and reported as false
        /// with a null process.
        /// </summary>
        internal bool TryGetProcessById(int processId, out Process process)
        {
            try
            {
                process = Process.GetProcessById(processId);
                return process != null;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get vnc process by id error." + processId, ex);
            }
            process = null;
            return false;
        }

        /// <summary>
        /// Stops the server service and waits up to 10 seconds, treating Stopped or StopPending as
        /// success. The service process's session is read before stopping, because an exited
        /// process can no longer be looked up, so its record can be removed afterwards. A
        /// successful stop clears the fail flag; timeouts and invalid operations are logged and
        /// return false.
        /// </summary>
        private bool StopWinVNCByStopService()
        {
            if (ServiceInstaller.OpenSCManager(ScmAccessRights.AllAccess, false) == IntPtr.Zero)
            {
                LogHelper.ExceptionLog(LOG_NAME, "stop winvnc service fail, not access to write or execute windows service.", new StackTrace().ToString());
                return false;
            }

            ServiceController sc;
            if (!TryGetServiceInfoByServiceName(WINVNC_SERVICENAME, out sc))
            {
                return false;
            }

            ServiceControllerStatus status = sc.Status;
            if (status == ServiceControllerStatus.Stopped || status == ServiceControllerStatus.StopPending)
            {
                return true;
            }

            int servicePid = GetServicePid(WINVNC_SERVICENAME, status == ServiceControllerStatus.Running);
            Process vncServiceProcess;
            int sessionId = int.MinValue;
            if (TryGetProcessById(servicePid, out vncServiceProcess))
            {
                sessionId = vncServiceProcess.SessionId;
            }

            try
            {
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10d));
                sc.Refresh();
            }
            catch (System.ServiceProcess.TimeoutException tex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "stop winvnc service timeout error.", tex);
                return false;
            }
            catch (InvalidOperationException ivex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "stop winvnc service invalid error.", ivex);
                return false;
            }

            bool result = sc.Status == ServiceControllerStatus.Stopped;
            if (result)
            {
                _winVNCHasFailStartedByWinService = false;
            }

            if (sessionId != int.MinValue && servicePid > 0)
            {
                VNCStartedConfigManager.TryRemoteStartedInfo(sessionId, servicePid);
            }

            return result;
        }

        /// <summary>
        /// After the same permission check as installation, runs the server with -uninstall and the
        /// service name and waits up to 30 seconds; true only means the uninstaller exited in time.
        /// </summary>
        private bool StopWinVNCByUninstall()
        {
            if (ServiceInstaller.OpenSCManager(ScmAccessRights.AllAccess, false) == IntPtr.Zero)
            {
                LogHelper.OperationLog(LOG_NAME, "uninstall winvnc service fail, not access to write or execute windows service.");
                return false;
            }

            Process uninstallSvcPs = Process.Start(new ProcessStartInfo(WinVNCApplicationFullPath, "-uninstall " + WINVNC_SERVICENAME));
            if (!uninstallSvcPs.WaitForExit(30000))
            {
                LogHelper.OperationLog(LOG_NAME, "wait winvnc service uninstall time out.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// vnc作为客户端，连接服务器
        /// </summary>
        /// <param name="id">客户端用户名</param>
        /// <param name="pwd">客户端密码</param>
        /// <param name="ip">vncserver地址</param>
        /// <param name="port">客户端端口</param>
        /// <returns>响应窗口进程</returns>
        public int Connect(string id, string pwd, string ip, int port)
        {
            // Validates like RegisteredServerWait but throws a plain Exception listing all
            // problems; the password is also checked for whitespace and quotes because it goes
            // onto the viewer's command line.
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrWhiteSpace(id))
            {
                sb.AppendLine(GetMultiLanguage("VNCConnectionIdIsEmpty"));
            }
            if (string.IsNullOrWhiteSpace(pwd))
            {
                sb.AppendLine(GetMultiLanguage("VNCConnectionPwdIsEmpty2"));
            }
            if (string.IsNullOrWhiteSpace(ip))
            {
                sb.AppendLine(GetMultiLanguage("VNCConnectionIpIsEmpty"));
            }
            if (port <= 0)
            {
                sb.AppendLine(GetMultiLanguage("VNCConnectionPortIncorrect"));
            }
            if (sb.Length > 0)
            {
                throw new Exception(sb.ToString());
            }
            EnsureSingleArgument(id, "id");
            EnsureSingleArgument(ip, "ip");
            EnsureSingleArgument(pwd, "pwd");

            // Example: ip host, port 5901 and id 1234 add -proxy host::5901 id:1234, and the same
            // plugin file as in the server ini is named with -dsmplugin.
            StringBuilder strBuilder = new StringBuilder(50);
            string viewerFullPath = VNCViewerApplicationFullPath;
            /*
                The '-reconnectcounter 1 -autoreconnect 3' prevents the viewer from re-asking for the password up to 4 times if 
                the service is not listening for some reason. It is wasteful of time.
             */
            strBuilder.Append(@" -noremotecursor -enablecache -disablesponsor -noauto -askexit -autoscaling -compresslevel 5 -quality 5 -encoding ultra -256colors -proxy ");
            strBuilder.Append(ip);
            strBuilder.Append("::");
            strBuilder.Append(port);
            strBuilder.Append(" id:");
            strBuilder.Append(id);
            strBuilder.Append(@" -dsmplugin SecureVNCPlugin.dsm -reconnectcounter 1 -autoreconnect 3 -password ");
            strBuilder.Append(pwd);

            ProcessStartInfo psi = new ProcessStartInfo(viewerFullPath);
            psi.Arguments = strBuilder.ToString();
            // The viewer is not awaited; VNCViewer_Exited handles its end.
            Process vncViewerProcess = Process.Start(psi);
            vncViewerProcess.EnableRaisingEvents = true;
            vncViewerProcess.Exited += VNCViewer_Exited;
            vncViewerProcess.WaitForInputIdle(10000);
            var remoteControl = _vncRemoteControl;
            // Connected state is set and Ready raised once the viewer is idle or 10 seconds have
            // passed, not when the remote side answers.
            remoteControl.IsConnected = true;
            if (remoteControl.Ready != null)
            {
                remoteControl.Ready(remoteControl, EventArgs.Empty);
            }
            var vncPid = vncViewerProcess.Id;
            // Recorded under Viewer mode so the exit handler can remove it by session and pid.
            VNCStartedConfigManager.TryAddStartedInfo(VNCStartedMode.Viewer, vncViewerProcess.SessionId, vncPid, viewerFullPath);
            return vncPid;
        }

        /// <summary>
        /// Runs when a viewer process exits, on a thread-pool thread because no synchronizing
        /// object is set. It unsubscribes and removes the started record. If the pid is still in
        /// the remote control's viewer map, it disconnects that entry and raises Disconnected, and
        /// an empty map then clears HasViewer. The record is removed even when the map is null.
        /// </summary>
        private void VNCViewer_Exited(object sender, EventArgs e)
        {
            Process viewerProcess = sender as Process;
            if (viewerProcess == null)
            {
                return;
            }

            viewerProcess.Exited -= VNCViewer_Exited;

            var viewerPidDic = _vncRemoteControl.ViewerPidDic;
            int viewerProcessId = viewerProcess.Id;
            VNCStartedConfigManager.TryRemoteStartedInfo(viewerProcess.SessionId, viewerProcessId);
            VNCInfo viewProcessInfo = null;
            if (viewerPidDic == null)
            {
                return;
            }
            if (viewerPidDic.TryRemove(viewerProcessId, out viewProcessInfo))
            {
                VNCRemoteControl.Disconnect(viewProcessInfo, null, true, true);
                RiseDisconnected();
            }

            if (viewerPidDic.Count == 0)
            {
                _vncRemoteControl.HasViewer = false;
            }
        }

        /// <summary>
        /// 远程业务方窗体关闭（被控方）
        /// </summary>
        private void WinVNC_Exited(object sender, EventArgs e)
        {
            // Handles a server exit. The record is removed first, and a negative WinVNCPid means
            // teardown already ran or no server is tracked. Otherwise WinVNCPid becomes -1 before
            // anything else, so a second exit event returns early. The cached passwords are
            // cleared so the next property read produces new ones, the id list is emptied, and
            // Disconnected and WinVNCClosed are raised before HasServer is cleared.
            Process viewerProcess = sender as Process;
            if (viewerProcess == null)
            {
                return;
            }
            try
            {
                viewerProcess.Exited -= WinVNC_Exited;
                VNCStartedConfigManager.TryRemoteStartedInfo(viewerProcess.SessionId, viewerProcess.Id);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "WinVNC_Exited get process properties error", ex);
            }

            if (_vncRemoteControl.WinVNCPid < 0)
            {
                return;
            }
            _vncRemoteControl.WinVNCPid = -1;
            // Stops the service and kills its session child when the server ran that way.
            StopWinVNCCore(false);

            _winVNCIsRunByWindowService = false;
            // After a fallback to multi mode the service may still be running, so it is stopped
            // directly.
            if (_winVNCHasFailStartedByWinService)
            {
                StopWinVNCByStopService();
            }
            _vncConnectionPassword = null;
            _vncViewOnlyConnectionPassword = null;
            var remoteControl = _vncRemoteControl;
            remoteControl.VNCIds.Clear();
            RiseDisconnected();
            remoteControl.RaiseWinVNCClosed();
            _vncRemoteControl.HasServer = false;

        }

        /// <summary>
        /// Logs the current connection flag and raises Disconnected on the remote control when it
        /// has subscribers.
        /// </summary>
        private void RiseDisconnected()
        {
            LogHelper.OperationLog(LOG_NAME, GetMultiLanguage("VNCStop") + _vncRemoteControl.IsConnected.ToString());
            var remoteControl = _vncRemoteControl;
            if (remoteControl.Disconnected != null)
            {
                remoteControl.Disconnected(remoteControl, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Looks up a localized string in the WPF application's resources. It returns empty when
        /// there is no current Application or the key is blank, and null when the key is missing or
        /// not a string.
        /// </summary>
        private static string GetMultiLanguage(string key)
        {
            var app = System.Windows.Application.Current; if (app == null || string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }
            return app.TryFindResource(key) as string;
        }
        #endregion

        #region 其他信息

        /// <summary>
        /// 获得VNCViewer的版本
        /// </summary>
        /// <returns></returns>
        public string GetVNCViewerVersion()
        {
            // Returns the viewer executable's file version, or an empty string when the file is
            // missing or reading fails.
            try
            {
                string viewerPath = VNCViewerApplicationFullPath;
                if (!File.Exists(viewerPath))
                {
                    return "";
                }
                var viewerVersionInfo = FileVersionInfo.GetVersionInfo(viewerPath);
                return viewerVersionInfo.FileVersion;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get VNC viewer version error", ex);
                return "";
            }
        }

        /// <summary>
        /// 获得VNCServer的版本
        /// </summary>
        /// <returns></returns>
        public string GetWinVNCAppVersion()
        {
            // Returns the server executable's file version, or an empty string when the file is
            // missing or reading fails.
            try
            {
                string winVNCPath = WinVNCApplicationFullPath;
                if (!File.Exists(winVNCPath))
                {
                    return "";
                }
                var VNCVersionInfo = FileVersionInfo.GetVersionInfo(winVNCPath);
                return VNCVersionInfo.FileVersion;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get VNC app version error", ex);
                return "";
            }
        }

        /// <summary>
        /// 查找指定的窗体
        /// </summary>
        /// <param name="hWnd">初始窗体</param>
        /// <param name="name">要查找的类名</param>
        private static void FindNestedWindow(ref IntPtr hWnd, string name)
        {
            // A zero handle searches top-level windows by class name; a non-zero one searches its
            // first child of that class. The handle is updated in place so calls can walk down a
            // hierarchy, and a miss throws ApplicationException.
            if (hWnd == IntPtr.Zero)
            {
                hWnd = FindWindow(name, null);
            }
            else
            {
                hWnd = FindWindowEx(hWnd, IntPtr.Zero, name, null);
            }

            // If handle is zero, then the window cannot be located.
            if (hWnd == IntPtr.Zero)
            {
                throw new System.ApplicationException("Failed to locate window " + name);
            }
        }

        /// <summary>
        /// 刷新托盘区域图标
        /// </summary>
        public void RefreshTrayArea()
        {
            // Walks the taskbar tree Shell_TrayWnd, TrayNotifyWnd, SysPager, ToolbarWindow32. Only
            // when that toolbar is not found is the toolbar inside the notification overflow
            // window swept; otherwise no message is sent.
            var hWnd = IntPtr.Zero;
            var hShellWnd = FindWindow("Shell_TrayWnd", null);
            var hToolBar = FindWindowEx(hShellWnd, IntPtr.Zero, "TrayNotifyWnd", null);

            var hSysPager = FindWindowEx(hToolBar, IntPtr.Zero, "SysPager", null);

            var hButton = FindWindowEx(hSysPager, IntPtr.Zero, "ToolbarWindow32", null);
            if (FindWindowEx(hSysPager, IntPtr.Zero, "ToolbarWindow32", null) == IntPtr.Zero)
            {
                hWnd = FindWindowEx(FindWindow("NotifyIconOverflowWindow", null), IntPtr.Zero, "ToolbarWindow32", null);
                RefreshTrayArea(hWnd);
            }
        }

        /// <summary>
        /// Sends a mouse move (0x200, WM_MOUSEMOVE) to every fifth pixel of the client area. lParam
        /// carries y in the high word and x in the low word, so x 10, y 20 gives 20 &lt;&lt; 16 |
        /// 10 = 1310730. A 100 by 40 area takes 20 × 8 = 160 messages.
        /// </summary>
        private static void RefreshTrayArea(IntPtr windowHandle)
        {
            RECT trayRect;
            GetClientRect(windowHandle, out trayRect);
            for (int x = 0; x < trayRect.right; x += 5)
            {
                for (int y = 0; y < trayRect.bottom; y += 5)
                {
                    //发出鼠标移动消息，使失效的托盘图标被移除。
                    SendMessage(windowHandle, 0x200u, 0, y << 16 | x);
                }
            }
        }
        #endregion

        #region 控件设计器代码

        /// <summary>
        /// Designer container, disposed with the control when set.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Releases the designer container before the base control's own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: font-based autoscaling and the control's Name.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // VNCControlService
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = LOG_NAME;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
