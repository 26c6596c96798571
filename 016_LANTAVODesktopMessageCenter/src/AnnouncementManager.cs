/*
 * Keeps one process-wide manager, bound to a WPF window, that fetches announcements from the
 * announcement service, filters out repeats and routes each one either to an in-app interrupt
 * window or to a separate notification process. Instance must run first, because it supplies the
 * window, its dispatcher and the session key that every later call uses to look up the current
 * UserSession. A concurrent dictionary keyed by announcement, user and device is shared by three
 * paths: the single-announcement path, the startup list path and the read callback. A repeated key
 * is skipped, and the announcement type is on hand when a read is reported. DisposeControl drops
 * the instance and closes the interrupt window.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Notify;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace LANTAVO.Desktop.MessageCenter
{
    public class AnnouncementManager
    {
        private const string LOG_NAME = "AnnouncementLog";//log name
        private const string SHARED_FOLDER_NAME = "Shared";//shared文件夾名稱
        /// <summary>
        /// Both executable names are joined to SharedFolder to build the launch path, and that
        /// folder is also used as the working directory.
        /// </summary>
        private const string ANNOUNCEMENT_TOPPUSH_EXE = @"LANTAVO.Desktop.Client.AnnTopPush.exe";//announcement top push exe
        private const string ANNOUNCEMENT_EXE = @"LANTAVO.Desktop.Client.Announcement.exe";//announcement exe

        /// <summary>
        /// True while the parent window is minimized or not visible; ShowAnnouncementCore reads it
        /// to turn most announcement types into notifications. Whichever of the two window events
        /// fired last decides the value.
        /// </summary>
        private bool _parentWindowIsHidden = false;

        /// <summary>
        /// cache all announcement
        /// </summary>
        ConcurrentDictionary<string, AnnouncementInfo> _cacheAllAnnouncement = new ConcurrentDictionary<string, AnnouncementInfo>();
        private static readonly object _locker = new object();//只用於靜態方法的lock物件

        /// <summary>
        /// Set by Instance and cleared by DisposeControl; while it is set, further Instance calls
        /// return it and ignore their arguments.
        /// </summary>
        private static AnnouncementManager _instance;
        private IAnnouncementService _announcementSrv;
        private ISubProcessService _subProcessSrv;
        private AnnoInterruptWindow _annoInterruptWin;
        private string _sharedFolder;

        /// <summary>
        /// Stores the window, its dispatcher and the session key, falling back to a fixed default
        /// key when none is given. The interrupt window is built inside dispatcher.Invoke because a
        /// WPF window has to be created on the thread that owns the parent's dispatcher. Invoke
        /// blocks until that is done, so _annoInterruptWin is set before the constructor returns.
        /// </summary>
        private AnnouncementManager(Window parentWindow, string sessionKey = null)
        {
            var dispatcher = parentWindow.Dispatcher;
            this.InnerDispatcher = dispatcher;
            this.ParentWindow = parentWindow;
            CurrentSessionKey = string.IsNullOrWhiteSpace(sessionKey)
                ? "scp_session"
                : sessionKey;
            dispatcher.Invoke(
                () =>
                {
                    _annoInterruptWin = new AnnoInterruptWindow(sessionKey, parentWindow);
                    _annoInterruptWin.ReadedAnnouncement += _annoInterruptWin_ReadedAnnouncement;
                });

            if (parentWindow != null)
            {
                parentWindow.IsVisibleChanged += ParentWindow_IsVisibleChanged;
                parentWindow.StateChanged += ParentWindow_StateChanged;
            }
        }

        /// <summary>
        /// Only Minimized marks the window hidden; Normal and Maximized both count as shown.
        /// Senders that are not a Window are ignored.
        /// </summary>
        void ParentWindow_StateChanged(object sender, EventArgs e)
        {
            var win = sender as Window;
            if (win == null)
            {
                return;
            }

            if (win.WindowState == WindowState.Minimized)
            {
                this._parentWindowIsHidden = true;
                return;
            }

            this._parentWindowIsHidden = false;
        }

        void ParentWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                this._parentWindowIsHidden = false;
                return;
            }

            this._parentWindowIsHidden = true;
        }

        /// <summary>
        /// 窗口异步调用
        /// </summary>
        private Dispatcher InnerDispatcher
        {
            get;
            set;
        }

        private Window ParentWindow
        {
            get;
            set;
        }

        private string CurrentSessionKey
        {
            get;
            set;
        }

        /// <summary>
        /// Double-checked creation: the outer null test avoids taking the lock once an instance
        /// exists, and the inner one stops two threads that both saw null from each building a
        /// manager. Only the first call's window and session key are ever used.
        /// </summary>
        public static AnnouncementManager Instance(Window parentWindow, string sessionKey = null)
        {
            if (_instance == null)
            {
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new AnnouncementManager(parentWindow, sessionKey);
                    }
                }
            }
            return _instance;
        }

        private IAnnouncementService AnnouncementSrv
        {
            get
            {
                // Created on first use and reused for every later request.
                if (_announcementSrv == null)
                {
                    _announcementSrv = new AnnouncementService();
                }
                return _announcementSrv;
            }
        }

        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    // Resolves the shared SubProcessService instance on first use and keeps it.
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }

        private AnnoInterruptWindow AnnoInterruptWin
        {
            get
            {
                return _annoInterruptWin;
            }
        }

        private string SharedFolder
        {
            get
            {
                // Computed once and then cached. For one specific session key it is the
                // application base directory. Otherwise it is the Shared subfolder of that
                // directory if the subfolder exists at first access, or else the base directory
                // itself. A Shared folder created later is not picked up.
                if (string.IsNullOrWhiteSpace(_sharedFolder))
                {
                    if (CurrentSessionKey == "scp_session_zentelix")
                    {
                        _sharedFolder = AppDomain.CurrentDomain.BaseDirectory;
                    }
                    else
                    {
                        string workingDirection = AppDomain.CurrentDomain.BaseDirectory;
                        string sharedFolder = Path.Combine(workingDirection, SHARED_FOLDER_NAME);
                        if (!Directory.Exists(sharedFolder))
                        {
                            _sharedFolder = workingDirection;
                        }
                        else
                        {
                            _sharedFolder = sharedFolder;
                        }
                    }
                }
                return _sharedFolder;
            }
        }

        /// <summary>
        /// Builds the de-duplication key as annId-userId-deviceId, for example "42-u7-d3", then
        /// fetches the announcement asynchronously and hands it to ShowAnnouncementCore.
        /// </summary>
        public void ShowAnnouncement(string annId, string toUserId)
        {
            var userSession = UserSession.GetCurrent(CurrentSessionKey);

            StringBuilder builder = new StringBuilder(annId);
            builder.Append(@"-");
            string uniqueId = userSession.UserId;
            builder.Append(uniqueId);
            builder.Append(@"-");
            builder.Append(userSession.DeviceId);
            string key = builder.ToString();

            // When toUserId equals the current user id the cache is bypassed, so the same
            // announcement is fetched and shown each time it arrives.
            if (toUserId == uniqueId)
            {
                //群公告
            }
            else
            {
                //非群公告
                if (!_cacheAllAnnouncement.TryAdd(key, null))
                {
                    // On the other path TryAdd reserves the key with a null value before the
                    // request goes out. A second call with the same key, even one made while the
                    // first request is still pending, is logged here and dropped.
                    LogHelper.OperationLog("FilteredAnnouncement", "filter displayed announcement key:" + key);
                    return;
                }
            }

            // The request runs asynchronously; the response handler treats a null response, or any
            // Code other than "0", as a failure and only logs it.
            var executer = new AsyncRequestExecuter<AnnouncementResponse>();
            executer.ConfigureRequest(this.AnnouncementSrv.GetCurrentAnnouncement(userSession.AccessToken, annId.ToString(), true))
                .UseResponseHander(
                    (AnnouncementResponse res) =>
                    {
                        if (res == null)
                        {
                            LogHelper.ExceptionLog(LOG_NAME, "get current announcement error", "response is empty.");
                            return;
                        }
                        if (res.Code != "0")
                        {
                            LogHelper.ExceptionLog(LOG_NAME, "get current announcement error", res.ErrMsg);
                            return;
                        }

                        AnnouncementInfo annInfo = res.AnnInfo;
                        // TryUpdate replaces the value only while it is still null, turning the
                        // reserved slot into the fetched info that the read callback needs later.
                        // On the group path no key was added, so nothing is stored.
                        this._cacheAllAnnouncement.TryUpdate(key, annInfo, null);
                        ShowAnnouncementCore(annInfo, userSession);
                    })
                .Error(response =>
                {
                    // Transport failures log the exception text, if there is one, followed by the
                    // raw response content.
                    StringBuilder errorBuilder = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        errorBuilder.Append(exception);
                    }
                    errorBuilder.Append(response.Content);
                    LogHelper.ExceptionLog("Chat", "get current announcement error", errorBuilder.ToString());
                })
                .Execute();
        }

        /// <summary>
        /// Picks how to show one announcement from its AnnMessageType. While the parent window is
        /// minimized or hidden, every type except StartUpNoRead is rewritten to Notify. For
        /// example, a PopupInterruption that arrives while the window is minimized is shown by the
        /// notification process instead of the interrupt window.
        /// </summary>
        private void ShowAnnouncementCore(AnnouncementInfo info, UserSession userSession)
        {
            string annId = info.Id.ToString();
            AnnMessageType type = info.AnnMessageType;

            //檢查視窗是否active
            if (type != AnnMessageType.StartUpNoRead && this._parentWindowIsHidden)
            {
                type = AnnMessageType.Notify;
            }

            switch (type)
            {
                case AnnMessageType.PopupInterruption:
                case AnnMessageType.StartUpNoRead:
                case AnnMessageType.PopupBlockingListReadAgain:
                    // The three interrupt types go to the single shared interrupt window together
                    // with the session, which later comes back in AnnouncementEventArgs when a
                    // read is raised.
                    this.AnnoInterruptWin.AddAndShowAnnouncement(annId, info.Title, info.Content, userSession);
                    break;

                case AnnMessageType.Notify:
                case AnnMessageType.NotifyListReadAgain:
                    // Notification types launch the separate announcement executable instead of
                    // using a window in this process.
                    ShowNotificationWindow(annId, info.Title, info.Theme, info.CoverUrl, info.ServiceRegion);
                    break;

                case AnnMessageType.GoogleAnalytics:
                // GoogleAnalytics and any unlisted type are not displayed; only a filter entry
                // with the id, type and region is written to the operation log.
                default:
                    StringBuilder builder = new StringBuilder(@"Filter announcement id:");
                    builder.Append(annId);
                    builder.Append(@" annMessageType:");
                    builder.Append(type);
                    builder.Append(@" serviceRegion:");
                    builder.Append(info.ServiceRegion == null ? "" : info.ServiceRegion);
                    builder.Append(@" reason is:");
                    builder.Append(@"ShowAnnouncementCore not implemented");
                    LogHelper.OperationLog("FilteredAnnouncement", builder.ToString());
                    break;
            }
        }

        /// <summary>
        /// Launches the announcement executable. For id 42, title Hi and theme Blue the arguments
        /// are: -s NotifiWin42 -id 42 -ti "Hi" -th "Blue". The -cu and -sr pairs are appended only
        /// when the cover URL or region is not blank.
        /// </summary>
        public void ShowNotificationWindow(string id, string title, string theme, string coverUrl, string serviceRegion)
        {
            string errorMsg;
            string workingDirection = SharedFolder;
            string path = Path.Combine(workingDirection, ANNOUNCEMENT_EXE);
            StringBuilder builder = new StringBuilder(@"-s NotifiWin");
            builder.Append(id);
            builder.Append(@" -id ");
            builder.Append(id);
            builder.Append(@" -ti ");
            builder.Append(QuoteArgument(title));
            builder.Append(@" -th ");
            builder.Append(QuoteArgument(theme));
            if (!string.IsNullOrWhiteSpace(coverUrl))
            {
                builder.Append(@" -cu ");
                builder.Append(QuoteArgument(coverUrl));
            }
            if (!string.IsNullOrWhiteSpace(serviceRegion))
            {
                builder.Append(@" -sr ");
                builder.Append(QuoteArgument(serviceRegion));
            }
            string parameter = builder.ToString();

            // On a failed launch the error text is shown through the synchronous Invoke, so the
            // message box is created on the UI thread even when this method is called from another
            // thread.
            if (!SubProcessSrv.OpenWithParams(path, parameter, workingDirection, out errorMsg))
            {
                InnerDispatcher.Invoke(() =>
                {
                    ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                });
            }
        }

        /// <summary>
        /// 將參數包成單一命令列參數
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Null or empty values come back unchanged, so the flag before them is followed by
            // nothing rather than by an empty quoted string.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Wraps the value in double quotes using the usual Windows command-line rules. A run
            // of backslashes is kept as is unless a quote follows it; then the run is doubled and
            // one more backslash escapes the quote. A run at the very end is doubled so it cannot
            // escape the closing quote. Examples: a\"b becomes "a\\\"b", and C:\x\ becomes
            // "C:\x\\".
            StringBuilder quoted = new StringBuilder("\"");
            // Counts backslashes seen but not yet written; they are emitted only once the next
            // character decides how many are needed.
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    quoted.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    quoted.Append('\\', backslashes);
                }
                backslashes = 0;
                quoted.Append(c);
            }
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Starts the startup-list request for every session first. Then, only for a logged-in user
        /// whose top-push check passes, it launches the top-push executable.
        /// </summary>
        public void ShowStartupAnnouncemnt()
        {
            string errorMsg;

            UserSession currentUserSession = UserSession.GetCurrent(CurrentSessionKey);

            this.GetStartupAnnouncement(currentUserSession.DeviceId, currentUserSession.ServiceRegion);

            if (!currentUserSession.IsLogin)
            {
                return;
            }

            if (!this.CheckNeedShowTopPush(currentUserSession.UserId))
            {
                return;
            }

            // The login log comes from application-wide properties. When it is present, its
            // ExitTime is overwritten on that shared object with the current time from
            // EsCloudDateTimeService, and its LoginId is passed on.
            IDictionary state = Application.Current.Properties;
            LoginLog loginLog = null;
            if (state.Contains("loginLog"))
            {
                loginLog = (LoginLog)state["loginLog"];
                loginLog.ExitTime = EsCloudDateTimeService.Instence().Now.ToString();
            }

            string workingDirection = SharedFolder;
            string path = Path.Combine(workingDirection, ANNOUNCEMENT_TOPPUSH_EXE);
            StringBuilder builder = new StringBuilder(@"-loginId ");
            // Appending null adds nothing, so without a login log the arguments are just "-loginId
            // " with no value.
            builder.Append(loginLog == null ? null : loginLog.LoginId);
            string parameter = builder.ToString();

            if (!SubProcessSrv.OpenWithParams(path, parameter, workingDirection, out errorMsg))
            {
                InnerDispatcher.Invoke(() =>
                {
                    ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                });
            }
        }

        /// <summary>
        /// Requests the startup list for this device and region. A null response, a Code other than
        /// "0", or an empty list is logged and ends the request here; otherwise the list goes to
        /// ShowStartupAnnouncementCore.
        /// </summary>
        private void GetStartupAnnouncement(string deviceId, string serviceRegion)
        {
            var executer = new AsyncRequestExecuter<AnnListGetResponse>();
            executer.ConfigureRequest(this.AnnouncementSrv.GetStartupAnnList(deviceId, serviceRegion))
                .UseResponseHander(
                (AnnListGetResponse res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get startup announcement fail!", "response is empty.");
                        return;
                    }
                    if (res.Code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get startup announcement fail!", res.ErrMsg);
                        return;
                    }

                    List<AnnouncementInfo> annInfos = res.AnnInfo;
                    if (annInfos == null || annInfos.Count == 0)
                    {
                        LogHelper.OperationLog(LOG_NAME, "get startup announcement is empty or count is zero.");
                        return;
                    }

                    ShowStartupAnnouncementCore(annInfos);
                })
                .Error(response =>
                {
                    StringBuilder builder = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        builder.Append(exception);
                    }
                    builder.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "get startup announcement error", builder.ToString());
                })
                .Execute();
        }

        /// <summary>
        /// Shows each startup announcement not yet seen for this user and device. Unlike
        /// ShowAnnouncement, TryAdd stores the full info at once, so the read callback can find its
        /// type immediately.
        /// </summary>
        private void ShowStartupAnnouncementCore(List<AnnouncementInfo> annInfos)
        {
            UserSession userSession = UserSession.GetCurrent(CurrentSessionKey);
            StringBuilder builder = new StringBuilder();

            string uniqueId = userSession.UserId;
            string deviceId = userSession.DeviceId;
            foreach (AnnouncementInfo info in annInfos)
            {
                builder.Append(info.Id);
                builder.Append(@"-");
                builder.Append(uniqueId);
                builder.Append(@"-");
                builder.Append(deviceId);
                string key = builder.ToString();
                if (!_cacheAllAnnouncement.TryAdd(key, info))
                {
                    LogHelper.OperationLog("FilteredAnnouncement", "filter displayed announcement key:" + key);

                    // One builder is reused for every key, so it must be emptied on both the skip
                    // path and the show path; otherwise the next key would be appended to the
                    // previous one.
                    builder.Length = 0;
                    continue;
                }

                ShowAnnouncementCore(info, userSession);
                builder.Length = 0;
            }
        }

        /// <summary>
        /// Decides from the last time stored in the per-user login config whether the top push is
        /// due. It is due when no time is stored, the text does not parse in the current culture,
        /// the stored time is before today's midnight, or it is now past noon and the stored time
        /// was before noon. For example, stored today at 09:30: due at 14:00, not due at 11:00.
        /// Stored today at 13:00: not due again until tomorrow.
        /// </summary>
        private bool CheckNeedShowTopPush(string userId)
        {
            IConfigFileService<LoginAnnConfig> loginAnnService = new LoginAnnService(userId);
            LoginAnnConfig config = loginAnnService.Read();
            string lastShowTimeBefore12 = config.LastLoginTime;

            DateTime nowDateTime = DateTime.Now;//目前先不管esc_server和client的時間差

            //無上次展示置頂公告時間
            if (string.IsNullOrWhiteSpace(lastShowTimeBefore12))
            {
                return true;
            }
            DateTime haveShownDateTime;
            if (!DateTime.TryParse(lastShowTimeBefore12, out haveShownDateTime))
            {
                return true;
            }
            if (haveShownDateTime < nowDateTime.Date)
            {
                return true;
            }

            TimeSpan boundaryOfNoon = TimeSpan.FromHours(12.0D);
            if (nowDateTime.TimeOfDay > boundaryOfNoon && haveShownDateTime.TimeOfDay < boundaryOfNoon)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the same annId-userId-deviceId key from the event's session and id. The read is
        /// reported, with the cached announcement type, only when the cache holds that key.
        /// </summary>
        void _annoInterruptWin_ReadedAnnouncement(object sender, AnnouncementEventArgs e)
        {
            UserSession userSession = e.UserSession;
            string annId = e.AnnId;
            StringBuilder builder = new StringBuilder(annId);
            builder.Append(@"-");
            builder.Append(userSession.UserId);
            builder.Append(@"-");
            builder.Append(userSession.DeviceId);
            string key = builder.ToString();

            AnnouncementInfo info;
            if (_cacheAllAnnouncement.TryGetValue(key, out info))
            {
                this.DoSetAnnouncementRead(userSession, annId, info.AnnMessageType);
            }
        }

        /// <summary>
        /// Sends the remind flag for one announcement using the session's token, user and device. A
        /// null response or a transport error is only logged, and any other response is ignored.
        /// </summary>
        private void DoSetAnnouncementRemind(UserSession userSession, string annId, AnnMessageType annMessageType)
        {
            string accessToken = userSession.AccessToken;
            string userId = userSession.UserId;
            string deviceId = userSession.DeviceId;

            var executer = new AsyncRequestExecuter<SimpleResponse>();
            executer.ConfigureRequest(this.AnnouncementSrv.SetAnnouncementRemind(accessToken, annId, annMessageType, userId, deviceId))
                .UseResponseHander(
                (SimpleResponse res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "set announcement remind", "response is empty.");
                        return;
                    }

                    //do nothing
                    return;
                })
                .Error(response =>
                {
                    StringBuilder builder = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        builder.Append(exception);
                    }
                    builder.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "set announcement remind error", builder.ToString());
                })
                .Execute();
        }

        /// <summary>
        /// Reports one announcement as read for the given session and type; success needs no
        /// handling, and failures are only logged.
        /// </summary>
        private void DoSetAnnouncementRead(UserSession userSession, string annId, AnnMessageType annMessageType)
        {
            var executer = new AsyncRequestExecuter<SimpleResponse>();
            executer.ConfigureRequest(this.AnnouncementSrv.SetAnnouncementRead(annId, annMessageType, userSession))
                .UseResponseHander(
                (SimpleResponse res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "set announcement read", "response is empty.");
                        return;
                    }

                    //do nothing
                    return;
                })
                .Error(response =>
                {
                    StringBuilder builder = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        builder.Append(exception);
                    }
                    builder.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "set announcement read error", builder.ToString());
                })
                .Execute();
        }

        /// <summary>
        /// 注销单例
        /// </summary>
        public static void DisposeControl()
        {
            // Copies the instance and clears the static field first, so a later Instance call
            // builds a fresh manager; the interrupt window is then detached from the old instance
            // and closed.
            AnnouncementManager instance = _instance;
            if (instance == null)
            {
                return;
            }
            _instance = null;

            AnnoInterruptWindow annoInterruptWin = instance._annoInterruptWin;
            if (annoInterruptWin != null)
            {
                instance._annoInterruptWin = null;
                annoInterruptWin.Close();
            }
        }
    }
}
