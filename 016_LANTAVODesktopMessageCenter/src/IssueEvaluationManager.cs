/*
 * Starts the announcement executable as a child process to show an issue evaluation notice for one
 * CRM id. One manager is kept per process. Its constructor subscribes to the parent window's
 * visibility and state events, which keep _parentWindowIsHidden true while the window is hidden or
 * minimized. ShowIssueEvaluation looks up the session under the manager's key and forwards to
 * ShowIssueEvaluationNotificationWindow. That method resolves the program folder once, builds
 * quoted arguments and reports a failed start in a message box on the UI thread. DisposeControl
 * only drops the singleton reference.
 */
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 问题单评价
    /// </summary>
    public class IssueEvaluationManager
    {
        #region 常量定义
        /// <summary>
        /// 日志文件名称
        /// </summary>
        private const string LOG_NAME = "AnnouncementLog";
        /// <summary>
        /// 共享文件夹
        /// </summary>
        private const string SHARED_FOLDER_NAME = "Shared";
        /// <summary>
        /// 公告exe
        /// </summary>
        private const string ANNOUNCEMENT_EXE = "LANTAVO.Desktop.Client.Announcement.exe";
        #endregion
        /// <summary> 
        /// 锁对象 
        /// </summary> 
        static readonly object _locker = new object();
        /// <summary>
        /// 父窗体是否隐藏 如果为true表示隐藏
        /// </summary>
        private Boolean _parentWindowIsHidden = false;
        /// <summary>
        /// 问题评价管理器实例
        /// </summary> 
        private static IssueEvaluationManager _instance;

        /// <summary>
        /// 防止实例化
        /// </summary> 
        private IssueEvaluationManager(Window parentWindow, String sessionKey = null)
        {
            Dispatcher innerDispatcher = parentWindow.Dispatcher;
            this.InnerDispatcher = innerDispatcher;
            this.ParentWindow = parentWindow;
            // A null or blank key falls back to "scp_session"; the key also decides which folder
            // SharedFolder resolves to.
            CurrentSessionKey = string.IsNullOrWhiteSpace(sessionKey) ? "scp_session" : sessionKey;
            //插入订阅
            if (parentWindow != null)
            {
                // Both handlers write the same hidden flag, so its value reflects whichever of the
                // two events fired last.
                parentWindow.IsVisibleChanged += ParentWindow_IsVisibleChanged;
                parentWindow.StateChanged += ParentWindow_StateChanged;
            }
        }

        /// <summary>
        /// 父窗口状态发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParentWindow_StateChanged(object sender, EventArgs e)
        {
            Window parent = sender as Window;
            if (parent == null)
            {
                return;
            }

            // Minimized counts as hidden; Normal and Maximized both clear the flag.
            if (parent.WindowState == WindowState.Minimized)
            {
                this._parentWindowIsHidden = true;
                return;
            }
            this._parentWindowIsHidden = false;
        }

        /// <summary>
        /// 父窗口可见性发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParentWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue carries the window's new IsVisible value as a boxed bool.
            if ((Boolean)e.NewValue)
            {
                this._parentWindowIsHidden = false;
                return;
            }
            this._parentWindowIsHidden = true;
        }

        /// <summary>
        /// UI线程对象
        /// </summary>
        private Dispatcher InnerDispatcher { get; set; }

        /// <summary>
        /// 父级窗体对象
        /// </summary>
        private Window ParentWindow { get; set; }
        /// <summary>
        /// 当前的会话
        /// </summary>
        private String CurrentSessionKey { get; set; }

        /// <summary>
        /// 实例问题评价管理器
        /// </summary>
        /// <returns></returns>
        public static IssueEvaluationManager Instance(Window parentWindow, string sessionKey = null)
        {
            // Only the first call's window and key are used; later calls return the existing
            // manager until DisposeControl clears it.
            if (_instance == null)
            {
                lock (_locker)
                {
                    _instance = new IssueEvaluationManager(parentWindow, sessionKey);
                }
            }
            return _instance;
        }

        /// <summary>
        /// 子进程服务
        /// </summary>
        private ISubProcessService _subProcessSrv = null;
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    // Bound to the shared SubProcessService instance on first access.
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }
        private string _sharedFolder;
        private string SharedFolder
        {
            get
            {
                // Resolved once and cached, because the chosen directory path is never blank.
                if (string.IsNullOrWhiteSpace(_sharedFolder))
                {
                    // The "scp_session_zentelix" session runs programs straight from the app
                    // directory.
                    if (CurrentSessionKey == "scp_session_zentelix")
                    {
                        _sharedFolder = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    else
                    {
                        // Other sessions use the Shared subfolder when it exists on disk, and
                        // otherwise the app directory itself.
                        string _runFolder = AppDomain.CurrentDomain.BaseDirectory;
                        string sharedRun = Path.Combine(_runFolder, SHARED_FOLDER_NAME);
                        if (!Directory.Exists(sharedRun))
                        {
                            _sharedFolder = _runFolder;
                        }
                        else
                        {
                            _sharedFolder = sharedRun;
                        }
                    }
                }
                return _sharedFolder;
            }
        }

        public void ShowIssueEvaluation(string crmId)
        {
            // Looks up the session stored under this manager's key and passes it on with the CRM
            // id.
            var userSession = UserSession.GetCurrent(CurrentSessionKey);
            this.ShowIssueEvaluationNotificationWindow(crmId, userSession);
        }
        public void ShowIssueEvaluationNotificationWindow(String crmId, UserSession userSession)
        {
            String sharedFolder = this.SharedFolder;
            String annoutPath = Path.Combine(sharedFolder, ANNOUNCEMENT_EXE);

            // Example: crmId C100 gives -s IssueEvaluationNotifiWinC100 -id C100; an id containing
            // a space, such as C 1, gets both values quoted.
            StringBuilder sb = new StringBuilder("-s " + QuoteArgument("IssueEvaluationNotifiWin" + crmId));
            sb.Append(" -id ");
            sb.Append(QuoteArgument(crmId));

            String errorMsg;
            // errorMsg is filled by the subprocess service when the start fails. The message box
            // runs through a synchronous Invoke, so it shows on the parent window's thread
            // whichever thread called this.
            if (!SubProcessSrv.OpenWithParams(annoutPath, sb.ToString(), sharedFolder, out errorMsg))
            {
                this.InnerDispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                }));
            }
        }

        /// <summary>
        /// 命令行参数转义
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return value;
            }
            // Backslashes before a quote are doubled and the quote is escaped, matching how
            // Windows splits command-line arguments.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so the closing quote is not escaped.
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        public static void DisposeControl()
        {
            // Only clears the static reference, so the next Instance call builds a new manager.
            IssueEvaluationManager issueEvaluationWindow = _instance;
            if (issueEvaluationWindow == null)
            {
                return;
            }
            _instance = null;
        }
    }
}
