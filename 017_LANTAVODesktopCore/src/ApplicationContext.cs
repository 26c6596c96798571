/*
 * Keeps process-wide session and machine state in one lazily created instance reached through
 * Current. The first read of Current asks the native terminal-services helpers for the startup
 * mode, client names and session id. Login and customer data are assigned by callers and wiped by
 * ClearSession, and IsLogin depends on UserId alone. Region, OS and runtime checks run on their
 * first read and are cached in nullable fields. Setting ServiceRegion clears the region caches and
 * setting TimeZone clears the cached offset string, so later reads follow the new values. Property
 * setters raise no events; listeners are notified only through the Raise methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANTAVO.Desktop.Domain.Model;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Core.Enums;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;

namespace LANTAVO.Desktop.Core
{
    /// <summary>
    /// Store data in one Thread(the thread that start up Application)
    /// - Signle Instance
    /// - Thread Safety
    /// - Singleton
    /// </summary>
    public class ApplicationContext
    {
        #region Single Instance

        /// <summary>
        /// Lock object guarding the one-time construction in Current; it is static, so every caller
        /// contends on the same monitor.
        /// </summary>
        private static readonly object lockHelper = new object();
        /// <summary>
        /// Declared volatile so a thread that reads it outside the lock sees the published instance
        /// rather than a stale null.
        /// </summary>
        private static volatile ApplicationContext _instance = null;

        /// <summary>
        /// current program cantant instance
        /// Automatist read value SCP from MemoryMappedFile
        /// </summary>
        public static ApplicationContext Current
        {
            get
            {
                // The first null test lets reads skip the lock once the instance exists, so only
                // the very first calls pay for synchronization.
                if (_instance == null)
                    lock (lockHelper)
                    {
                        // The second test inside the lock stops a thread that was waiting on the
                        // lock from building another instance after the winning thread has already
                        // assigned one.
                        if (_instance == null)
                        {
                            var isRunningLocally = LANTAVO.Common.NativeMethods.WTSApi32.GetIsRunningLocally();
                            // A true result from the native helper maps to Local and false maps to
                            // Remote; the value is fixed for the life of the process because
                            // StartupMode has a private setter.
                            EnumStartupMode startupMode = (isRunningLocally ? EnumStartupMode.Local : EnumStartupMode.Remote);
                            var machineName = LANTAVO.Common.NativeMethods.WTSApi32.GetClientNameBySessionId(LANTAVO.Common.NativeMethods.WTSApi32.WTS_CURRENT_SESSION);
                            var userName = LANTAVO.Common.NativeMethods.WTSApi32.GetClientNameBySessionId(LANTAVO.Common.NativeMethods.WTSApi32.WTS_CURRENT_SESSION);
                            var sessionId = LANTAVO.Common.NativeMethods.WTSApi32.GetSessionId();
                            var userId = string.Empty;

                            // UserId starts as an empty string, so IsLogin reads false until login
                            // code assigns a non-blank id.
                            _instance = new ApplicationContext(startupMode, machineName, userName, sessionId.ToString(), userId);
                        }
                    }
                return _instance;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Get Local or remote mode
        /// </summary>
        public EnumStartupMode StartupMode { get; private set; }

        /// <summary>
        /// Get Client machine name
        /// </summary>
        public string MachineName
        {
            get;
            set;
        }

        /// <summary>
        /// Get User identity name
        /// </summary>
        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Get Windows Session Id
        /// </summary>
        public string SessionId { get; private set; }

        /// <summary>
        /// UniqueId  = MachineName $ UserName
        /// </summary>
        public string UniqueId
        {
            get { return UserName.Replace('\\', '$'); }
        }

        /// <summary>
        /// current login user profile, readonly,set in UserService.Authorize
        /// </summary>
        public UserBasicInfo UserBasicInfo { get; set; }

        /// <summary>
        /// Current SCP version modules,readonly, set in UserService.Authorize
        /// </summary>
        public List<String> Modules { get; set; }

        /// <summary>
        /// current access token, readonly, set in UserService.Authorize
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// current customer code, readonly, set in UserService.Authorize
        /// </summary>
        public string CustomerCode { get; set; }

        /// <summary>
        /// Backing field for a property whose getter never returns null.
        /// </summary>
        private CustomerBasicInfo _customerBasicInfo;
        /// <summary>
        /// current customer profile, readonly, set in UserService.Authorize
        /// </summary>
        public CustomerBasicInfo CustomerBasicInfo
        {
            get
            {
                // Lazily creates an empty profile, so callers such as CheckCustomerState can read
                // members like IsOutOfDate before any real profile is assigned.
                if (this._customerBasicInfo == null)
                {
                    this._customerBasicInfo = new CustomerBasicInfo();
                }
                return this._customerBasicInfo;
            }
            set
            {
                // Assigning null, as ClearSession does, stores a fresh empty profile instead, so
                // the non-null rule of the getter still holds after logout.
                if (value == null)
                {
                    this._customerBasicInfo = new CustomerBasicInfo();
                }
                else
                {
                    this._customerBasicInfo = value;
                }
            }
        }

        /// <summary>
        /// Share memory file between plugins in one proccess, readonly, set in SCP.Desktop.ModuleContainer.ShellWindow constructor
        /// </summary>
        public MemoryMappedFile MemoryMappedFile { get; set; }

        /// <summary>
        /// Captured once when the instance is built, from the culture of whichever thread first
        /// reads Current. Later culture changes on any thread do not update it.
        /// </summary>
        private string _language = Thread.CurrentThread.CurrentCulture.Name;

        /// <summary>
        ///current language, zh-CN,zh-TW
        /// </summary>
        public string Language
        {
            get
            {
                return this._language;
            }
            set
            {
                // Only stores the value. Code that needs listeners told about the change must call
                // RaiseLanguageChanged afterwards.
                this._language = value;
            }
        }



        /// <summary>
        /// Auth server area
        /// </summary>
        public string ConnectArea { get; set; }

        /// <summary>
        /// Service Region
        /// </summary>
        private string _serviceRegion;
        public string ServiceRegion
        {
            get { return this._serviceRegion; }
            set
            {
                // Resets all five cached region flags, so the next read of each one re-evaluates
                // against the new region. Without this, a flag read before the region arrived
                // would keep its old answer for the rest of the process.
                this._isTWArea = null;
                this._isVNArea = null;
                this._isMYArea = null;
                this._isTHArea = null;
                this._isCNArea = null;
                this._serviceRegion = value;
            }
        }

        /// <summary>
        ///     Determine whether the current session is TW Session
        /// </summary>
        private bool? _isTWArea;
        public bool IsTWArea
        {
            get
            {
                if (this._isTWArea == null)
                {
                    var connArea = this.ConnectArea;
                    // Cached until ServiceRegion is set again. The comparison ignores case, so a
                    // region of tw gives true.
                    this._isTWArea = this.CheckCurrentRegion("TW");
                }
                return this._isTWArea.Value;
            }
        }

        /// <summary>
        ///     Determine whether the current session is VN Session
        /// </summary>
        private bool? _isVNArea;
        public bool IsVNArea
        {
            get
            {
                if (this._isVNArea == null)
                {
                    // Strict match: a null, empty or whitespace region gives false, so VN is never
                    // assumed before the region is known.
                    this._isVNArea = this.CheckCurrentRegion("VN");
                }
                return this._isVNArea.Value;
            }
        }

        /// <summary>
        ///     Determine whether the current session is MY Session
        /// </summary>
        private bool? _isMYArea;
        public bool IsMYArea
        {
            get
            {
                if (this._isMYArea == null)
                {
                    this._isMYArea = this.CheckCurrentRegion("MY");
                }
                return this._isMYArea.Value;
            }
        }

        /// <summary>
        ///     Determine whether the current session is TH Session
        /// </summary>
        private bool? _isTHArea;
        public bool IsTHArea
        {
            get
            {
                if (this._isTHArea == null)
                {
                    this._isTHArea = this.CheckCurrentRegion("TH");
                }
                return this._isTHArea.Value;
            }
        }

        /// <summary>
        /// Determine whether the current session is CN Session
        /// </summary>
        private bool? _isCNArea;
        public bool IsCNArea
        {
            get
            {
                if (this._isCNArea == null)
                {
                    // Passing true for isDefault makes CN the fallback. A blank region counts as
                    // CN, so before the region is known IsCNArea is true and the other four flags
                    // are false. An unrecognised code such as US makes all five flags false.
                    this._isCNArea = this.CheckCurrentRegion("CN", true);
                    
                }
                return this._isCNArea.Value;
            }
        }

        /// <summary>
        /// Local machine region
        /// </summary>
        public string MachineRegion
        {
            get
            {
                // Comes from the local regional settings, not from ServiceRegion, and is not
                // cached here. SCBUpdateURL falls back to it when the service region is blank.
                return System.Globalization.RegionInfo.CurrentRegion.Name;
            }
        }

        /// <summary>
        /// Local machine's timezone
        /// </summary>
        private TimeZoneInfo _timeZone;
        public TimeZoneInfo TimeZone
        {
            get
            {
                if (_timeZone == null)
                {
                    var timeZoneString = TimeZoneInfo.Local;//此处不再从本地获取时区，改为使用本地时间
                    LogHelper.OperationLog("ApplicationContext", "ApplicationContext time zone is empty, use local time zone. " + timeZoneString.DisplayName);
                    // Clearing the cached string makes TimeZoneString rebuild its text from the
                    // zone chosen here rather than keep a value computed earlier.
                    this._timeZoneString = null;
                    _timeZone = timeZoneString;
                }

                return _timeZone;
            }
            set
            {
                // Invalidates TimeZoneString, so its next read formats the offset of the newly
                // assigned zone.
                this._timeZoneString = null;
                _timeZone = value;
            }
        }

        /// <summary>
        /// Current User’s time zone 
        /// </summary>
        private string _timeZoneString;
        public string TimeZoneString
        {
            get
            {
                if (string.IsNullOrEmpty(this._timeZoneString))
                {
                    // Uses BaseUtcOffset, which ignores daylight saving. With the invariant c
                    // format, an offset of +8 h gives 08:00:00 and an offset of -5 h gives
                    // -05:00:00.
                    this._timeZoneString = this.TimeZone.BaseUtcOffset.ToString("c", CultureInfo.InvariantCulture);
                }

                return this._timeZoneString;
            }
        }

        /// <summary>
        /// server time zone
        /// </summary>
        public TimeSpan ServerTimeZone
        {

            get
            {
                // Fixed at UTC+8 whatever the machine zone or ServiceRegion.
                return TimeSpan.FromHours(8);
            }
        }

        /// <summary>
        /// determine local machine is win xp
        /// </summary>
        private bool? _isXP;
        public bool IsXP
        {
            get
            {
                if (null == this._isXP)
                {
                    var version = Environment.OSVersion.Version;
                    // Any major version of 6 or above counts as not XP. For example, version 5.1
                    // gives true and 6.1 gives false; the result is cached after the first read.
                    if (version.Major >= 6)
                    {
                        this._isXP = false;
                    }
                    else
                    {
                        this._isXP = true;
                    }
                }
                return this._isXP.Value;
            }
        }

        /// <summary>
        /// determine local machine os is win 8 or later
        /// </summary>
        private bool? _isWin8Later;
        public bool IsWin8Later
        {
            get
            {
                if (null == this._isWin8Later)
                {
                    var version = Environment.OSVersion.Version;
                    // Version 6.2 and above, or any major version above 6, counts as Windows 8 or
                    // later. Version 6.1 gives false.
                    if (version.Major == 6 && version.Minor >= 2)
                    {
                        this._isWin8Later = true;
                    }
                    else if (version.Major > 6)
                    {
                        this._isWin8Later = true;
                    }
                    else
                    {
                        this._isWin8Later = false;
                    }
                }
                return this._isWin8Later.Value;
            }
        }

        /// <summary>
        /// determine local machine os is win 7 SP1 or later
        /// </summary>
        private bool? _isWin7Sp1Later;
        public bool IsWin7Sp1Later
        {
            get
            {
                if (null == this._isWin7Sp1Later)
                {
                    var version = Environment.OSVersion.Version;
                    // Build thresholds are checked per minor version: 6.0 passes from build 6002
                    // and 6.1 from build 7601. So 6.1.7600 gives false and 6.1.7601 gives true;
                    // every 6.2+ or 7+ version passes without a build check.
                    if (version.Major == 6 && version.Minor == 0 && version.Build >= 6002)
                    {
                        //win vista sp2 has same version code
                        this._isWin7Sp1Later = true;
                    }
                    else if (version.Major == 6 && version.Minor == 1 && version.Build >= 7601)
                    {
                        //win7 sp1
                        this._isWin7Sp1Later = true;
                    }
                    else if (version.Major == 6 && version.Minor >= 2)
                    {
                        this._isWin7Sp1Later = true;
                    }
                    else if (version.Major > 6)
                    {
                        this._isWin7Sp1Later = true;
                    }
                    else
                    {
                        this._isWin7Sp1Later = false;
                    }
                }
                return this._isWin7Sp1Later.Value;
            }
        }

        /// <summary>
        /// Determine whether the current session is DotNet versions 4.6 or later
        /// </summary>
        private bool? _isDotNet46Later;
        public bool IsDotNet46Later
        {
            get
            {
                if (this._isDotNet46Later == null)
                {
                    const string subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
                    try
                    {
                        // Reads from the 32-bit registry view. If the subkey is absent, OpenSubKey
                        // returns null and the GetValue call throws, which the catch turns into
                        // false. A missing Release value converts to 0, which also yields false.
                        using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(subkey))
                        {
                            int releaseKey = Convert.ToInt32(key.GetValue("Release"));
                            _isDotNet46Later = CheckFor46DotVersion(releaseKey);
                        }
                    }
                    catch (Exception)
                    {
                        _isDotNet46Later = false;
                    }
                }
                return this._isDotNet46Later.Value;
            }
        }

        /// <summary>
        /// Pure threshold test: a release value of 393295 or more passes. Anything lower, including
        /// the 0 produced by a missing value, fails.
        /// </summary>
        private static bool CheckFor46DotVersion(int releaseKey)
        {
            if (releaseKey >= 393295)
            {
                return true;
            } 
           
            return false;
        }

        /// <summary>
        /// current session dotnet version
        /// </summary>
        private string _dotNetVersion;
        public string DotNetVersion
        {
            get
            {
                // An empty cached value is treated like an unset one. After a failed lookup stores
                // an empty string, the registry is queried again on every read.
                if (this._dotNetVersion == null || "" == this._dotNetVersion)
                {
                    const string subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
                    try
                    {
                        using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(subkey))
                        {
                            // Prefers the Release value and falls back to the Version string only
                            // when Release is absent. The result is therefore either a bare
                            // release number or a dotted version, never both.
                            var str = key.GetValue("Release") == null ? Convert.ToString(key.GetValue("Version")) : Convert.ToString(key.GetValue("Release"));
                            this._dotNetVersion = str.ToString();
                        }
                    }
                    catch (Exception)
                    {
                        this._dotNetVersion = "";
                    }
                }
                return this._dotNetVersion;
            }
        }

        public string UserId { get; set; }

        public bool IsLogin
        {
            get
            {
                // Login state depends only on UserId: null, empty or whitespace means logged out.
                // This is why ClearSession ends a login simply by nulling that id.
                return !string.IsNullOrWhiteSpace(this.UserId);
            }
        }

        #region Login/Logout events +++++++++ Signalr

        /// 	<summary>
        /// 	Occurs when user login success.
        /// 	</summary>
        public event EventHandler LoggedIn;
        /// 
        /// 	<summary>
        /// 	Occurs when user logout.
        /// 	</summary>
        public event EventHandler LoggedOut;
        /// 
        /// 	<summary>
        /// 	Raise LoggedIn event.
        /// 	</summary>
        public void RaiseLoggedIn()
        {
            // The null check avoids invoking a delegate when nothing is subscribed. Attached
            // handlers run synchronously on the calling thread, in subscription order.
            if (this.LoggedIn != null)
            {
                this.LoggedIn(this, EventArgs.Empty);
            }
        }
        /// 
        /// 	<summary>
        /// 	Raise LoggedOut event.
        /// 	</summary>
        public void RaiseLoggedOut()
        {
            // Follows the same pattern as RaiseLoggedIn. Raising it clears nothing; session data
            // is reset only by ClearSession.
            if (this.LoggedOut != null)
            {
                this.LoggedOut(this, EventArgs.Empty);
            }
        }

        private string _deviceId;
        /// <summary>
        /// 登录的设备Id
        /// </summary>
        public string DeviceId
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this._deviceId))
                {
                    // Built from the Windows machine name and account name of this process, e.g.
                    // PC01 and user1 give PC01$user1. It is computed once and then reused, and
                    // unlike UniqueId it ignores the session-level UserName.
                    this._deviceId = Environment.MachineName + "$" + Environment.UserName;
                }
                return this._deviceId;
            }
        }

        #endregion

        /// <summary>
        /// 上次登录用户
        /// </summary>
        public string LastLoginUserId { get; set; }

        /// <summary>
        /// 登录企业EId
        /// </summary>
        public Int64 Eid { get; set; }

        /// <summary>
        ///  登录桌面KEY Sid
        /// </summary>
        public Int64 Sid { get; set; }

        /// <summary>
        ///  登录桌面KEY  Token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 登录用戶SID
        /// </summary>
        public Int64 UserSid { get; set; }
        #endregion

        #region Construtor

        /// <summary>
        /// Private, so instances come only from Current. StartupMode and SessionId have private
        /// setters, so they keep the values given here.
        /// </summary>
        private ApplicationContext(EnumStartupMode startupMode, string machineName, string userName, string sessionId, string userId)
        {
            this.StartupMode = startupMode;
            this.MachineName = machineName;
            this.UserName = userName;
            this.SessionId = sessionId;
            this.UserId = userId;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Check current region
        /// </summary>
        /// <param name="regionCode">region code</param>
        /// <param name="isDefault">is default</param>
        /// <returns>true--current region is regionCode,otherwise is false</returns>
        private bool CheckCurrentRegion(string regionCode, bool isDefault = false)
        {
            var region = this.ServiceRegion;

            // isDefault decides how a blank region is treated: true counts null, empty or
            // whitespace as a match, false counts it as a mismatch. Non-blank values are compared
            // ignoring case, so Cn matches CN.
            if (isDefault)
                return string.IsNullOrWhiteSpace(region) || region.Equals(regionCode, StringComparison.InvariantCultureIgnoreCase);
            return !string.IsNullOrWhiteSpace(region) && region.Equals(regionCode, StringComparison.InvariantCultureIgnoreCase);

        }

        /// <summary>
        /// Clear all Session
        /// </summary>
        public void ClearSession()
        {
            // Resets only the login, customer and token fields. ServiceRegion, ConnectArea,
            // Language, LastLoginUserId, Modules, MemoryMappedFile and all cached environment
            // flags keep their values.
            this.UserId = null;
            this.UserBasicInfo = null;
            this.CustomerCode = null;
            // Goes through the setter, which replaces null with a new empty profile.
            this.CustomerBasicInfo = null;
            this.AccessToken = null;

            this.Eid = 0;
            this.Sid = 0;
            this.Token = null;
            this.UserSid = 0;
        }

        /// <summary>
        /// 检查用户的状态(次作用目前为检查客户续费提示)
        /// </summary>
        /// <param name="checkDate">是否需要检查服务到期日期</param>
        /// <returns>如果没有登录则返回登录提示语，检查客户的服务到期日期时则返回获取续费的提示语语</returns>
        public string CheckCustomerState(bool checkDate = false)
        {
            try
            {
                // The login check runs before the profile and expiry checks, so a logged-out user
                // gets the login prompt rather than a renewal message.
                if (!this.IsLogin)
                {
                    // TryFindResource returns null for a missing key, so this method can return
                    // null as well as text.
                    return Application.Current.TryFindResource("LoginFirst") as string;
                }

                if (null == CustomerBasicInfo)
                {
                    return Application.Current.TryFindResource("CallCC") as string;
                }

                // The renewal text is returned only when the caller passes checkDate as true and
                // the profile is flagged out of date. Otherwise the empty string signals that
                // there is nothing to show.
                if (CustomerBasicInfo.IsOutOfDate && checkDate)
                {
                    return Application.Current.TryFindResource("RenewMsg") as string;
                }
                
                return string.Empty;

            }
            catch (Exception ex)
            {
                // Appends the exception message to the localized prefix. If that resource is
                // missing, the null prefix concatenates as empty and only the message remains.
                return Application.Current.TryFindResource("GetCustomerBasicInfoERROR") as string + ex.Message;
            }
        }
        #endregion

        #region Localization Language Change

        /// 	<summary>
        ///   Occurs when language changed.
        /// 	</summary>
        public EventHandler LanguageChanged;

        /// 	<summary>
        ///   Raise LanguageChanged event.
        /// 	</summary>
        public void RaiseLanguageChanged()
        {
            // The null check covers the case of no subscribers. Because Language raises nothing
            // itself, this call is the only notification that code shown here produces after a
            // language switch.
            if (this.LanguageChanged != null)
            {
                this.LanguageChanged(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
