/*
 * Holds the user's session state, which is shared as a binary-serialized blob in a memory-mapped
 * file named by SessionKey. Current and GetCurrent read that file and deserialize a fresh copy,
 * falling back to an empty session on any failure. The service region is read lazily from one of
 * two shell config services, chosen by SessionKey. The per-area flags and the offset string are
 * cached until the value they derive from is set again.
 */
using System;
using System.Globalization;
using System.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Communication.SharedMemory;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Domain.Model;

namespace LANTAVO.Desktop.Core.Session
{
    /// <summary>
    /// Serializable so the whole session can be deserialized from the shared mapped file. Fields
    /// marked NonSerialized are left out of that byte form.
    /// </summary>
    [Serializable]
    public class UserSession
    {
        private const string LOG_NAME = "UserSession";

        /// <summary>
        /// Config services are not part of the serialized state. After deserialization these fields
        /// are null, and ShellSrv and ZentelixShellSrv create them on first use.
        /// </summary>
        [NonSerialized]
        private IShellConfigService _shellSrv;

        [NonSerialized]
        private IZentelixShellConfigService _zentelixShellSrv;

        /// <summary>
        /// A static lock that makes reads of the mapped file run one at a time within this process.
        /// It does not coordinate with other processes.
        /// </summary>
        private static readonly object lockHelper = new object();
        /// <summary>
        /// Names the mapped file that Current reads. The default value also makes
        /// TryGetAreaByShellConfig use ShellConfigService, while any other value selects the
        /// Zentelix service.
        /// </summary>
        private static string _sessionKey = "scp_session";

        /// <summary>
        /// Starts as the creating thread's culture name, so an en-US thread gives "en-US". Binary
        /// deserialization runs no field initializers, so a deserialized session keeps its stored
        /// value.
        /// </summary>
        private string _language = Thread.CurrentThread.CurrentCulture.Name;

        private string _serviceRegion;

        /// <summary>
        /// Null means not yet computed. The ServiceRegion setter resets all five area caches to
        /// null.
        /// </summary>
        private bool? _isTWArea;

        private bool? _isVNArea;

        private bool? _isMYArea;

        private bool? _isTHArea;

        private bool? _isCNArea;

        private TimeZoneInfo _timeZone;

        private string _timeZoneString;

        private string _deviceId;

        private CustomerBasicInfo _customerBasicInfo;

        /// <summary>
        /// Reads the shared session fresh on every access. Each call returns a separate instance,
        /// and changes to one instance do not show in another.
        /// </summary>
        public static UserSession Current
        {
            get
            {
                lock (lockHelper)
                {
                    try
                    {
                        var buf = new byte[] {};
                        using (var client = new MappedFileClient(SessionKey))
                        {
                            // The mapped file holds an integer byte count followed by that many
                            // bytes of serialized session.
                            var count = client.ReadInt32();
                            buf = client.ReadBytes(count);
                        }
                        // An empty buffer gives a default session with a null UserId, so IsLogin
                        // is false.
                        if (buf.Length != 0)
                        {
                            return SerializeHelper.BinaryDeserializeObject<UserSession>(buf); 
                        }
                        return new UserSession();
                    }
                    catch
                    {
                        // Any failure, such as a missing mapped file or bytes that cannot be
                        // deserialized, is swallowed and yields a default, logged-out session.
                        return new UserSession();
                    }
                }
            }
        }

        /// <summary>
        /// Static and process-wide: setting it changes which mapped file Current reads and which
        /// config service supplies the region for every instance.
        /// </summary>
        public static string SessionKey
        {
            set { _sessionKey = value; }
            get { return _sessionKey; }
        }

        private IShellConfigService ShellSrv
        {
            get
            {
                if (_shellSrv == null)
                {
                    _shellSrv = new ShellConfigService();
                }

                return _shellSrv;
            }
        }

        private IZentelixShellConfigService ZentelixShellSrv
        {
            get
            {
                if (_zentelixShellSrv == null)
                {
                    _zentelixShellSrv = new ZentelixShellConfigService();
                }

                return _zentelixShellSrv;
            }
        }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        /// <value>The user id.</value>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        /// <value>
        /// The access token.
        /// </value>
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the nick name of the user.
        /// </summary>
        /// <value>The nick name of the user.</value>
        public string UserNickName { get; set; }

        /// <summary>
        /// Gets or sets the user cell phone.
        /// </summary>
        /// <value>The user cell phone.</value>
        public string UserCellPhone { get; set; }

        /// <summary>
        /// 縣市城市電話
        /// </summary>
        public string UserCellPhoneTw { get; set; }


        /// <summary>
        /// Gets or sets the user mail
        /// </summary>
        /// <value>The user mail.</value>
        public string UserMail { get; set; }

        /// <summary>
        /// Gets or sets the service code.
        /// </summary>
        /// <value>The service code.</value>
        public string ServiceCode { get; set; }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>The language.</value>
        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }

        /// <summary>
        /// Gets or sets the connect area.
        /// </summary>
        /// <value>The connect area.</value>
        public string ConnectArea { get; set; }

        /// <summary>
        /// Gets or sets the service region.
        /// </summary>
        /// <value>The service region.</value>
        public string ServiceRegion
        {
            get
            {
                // GetServiceRegion never returns null, so this lookup and its log line run at most
                // once, until the setter assigns null again.
                if (_serviceRegion == null)
                {
                    _serviceRegion = GetServiceRegion();
                    LogHelper.OperationLog(LOG_NAME, "serviceRegion is null, fix to " + _serviceRegion);
                }
                return _serviceRegion;
            }
            set
            {
                // Reset these value after service region changed.
                _isTWArea = null;
                _isVNArea = null;
                _isMYArea = null;
                _isTHArea = null;
                _isCNArea = null;

                _serviceRegion = value;
            }
        }

        /// <summary>
        /// Each area flag is computed once from ServiceRegion and then cached. A region of "tw"
        /// makes IsTWArea true because the comparison ignores case.
        /// </summary>
        public bool IsTWArea
        {
            get
            {
                if (!_isTWArea.HasValue)
                {
                    _isTWArea = CheckCurrentRegion("TW");
                }

                return _isTWArea.Value;
            }
        }

        public bool IsVNArea
        {
            get
            {
                if (!_isVNArea.HasValue)
                {
                    _isVNArea = CheckCurrentRegion("VN");
                }

                return _isVNArea.Value;
            }
        }

        public bool IsMYArea
        {
            get
            {
                if (!_isMYArea.HasValue)
                {
                    _isMYArea = CheckCurrentRegion("MY");
                }

                return _isMYArea.Value;
            }
        }

        public bool IsTHArea
        {
            get
            {
                if (!_isTHArea.HasValue)
                {
                    _isTHArea = CheckCurrentRegion("TH");
                }

                return _isTHArea.Value;
            }
        }

        /// <summary>
        /// CN is the default area: an empty or whitespace region makes IsCNArea true while the
        /// other four flags are false.
        /// </summary>
        public bool IsCNArea
        {
            get
            {
                if (!_isCNArea.HasValue)
                {
                    _isCNArea = CheckCurrentRegion("CN", isDefault: true);
                }

                return _isCNArea.Value;
            }
        }

        public string MachineRegion
        {
            get
            {
                return RegionInfo.CurrentRegion.Name;
            }
        }

        public TimeZoneInfo TimeZone
        {
            get
            {
                // Falls back to the machine's local zone when none was set. It also clears the
                // cached string so TimeZoneString is rebuilt from this zone.
                if (_timeZone == null)
                {
                    var localTimeZone = TimeZoneInfo.Local;
                    LogHelper.OperationLog(LOG_NAME, "UserSession time zone is empty, use local time zone. " + localTimeZone.DisplayName);
                    _timeZoneString = null;

                    _timeZone = localTimeZone;
                }

                return _timeZone;
            }
            set
            {
                // Clearing the cached string makes TimeZoneString recompute from the new zone on
                // the next read.
                _timeZoneString = null;

                _timeZone = value;
            }
        }

        public string TimeZoneString
        {
            get
            {
                if (string.IsNullOrEmpty(_timeZoneString))
                {
                    // Uses the base UTC offset, which ignores daylight saving, in invariant "c"
                    // format. An offset of +8 hours gives "08:00:00", and -5 hours gives
                    // "-05:00:00".
                    _timeZoneString = TimeZone.BaseUtcOffset.ToString("c", CultureInfo.InvariantCulture);
                }

                return _timeZoneString;
            }
        }

        /// <summary>
        /// A fixed offset of +8 hours, independent of the session's own TimeZone.
        /// </summary>
        public TimeSpan ServerTimeZone { get { return TimeSpan.FromHours(8); } }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is Windows XP.
        /// </summary>
        /// <value><c>true</c> if this instance is Windows XP; otherwise, <c>false</c>.</value>
        public bool IsXP { get; set; }

        public bool IsWin8Later { get; set; }

        public bool IsDotNet46Later { get; set; }

        /// <summary>
        /// Logged in means only that UserId is not blank; AccessToken and Token are not checked.
        /// </summary>
        public bool IsLogin
        {
            get
            {
                return !string.IsNullOrWhiteSpace(UserId);
            }
        }

        public string DeviceId
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_deviceId))
                {
                    // Built from the machine and account names, such as "HOST$user". Once set it
                    // is kept, and because it is serialized it travels with the session.
                    _deviceId = Environment.MachineName + "$" + Environment.UserName;
                }
                return _deviceId;
            }
        }

        public CustomerBasicInfo CustomerBasicInfo
        {
            get
            {
                if (_customerBasicInfo == null)
                {
                    _customerBasicInfo = new CustomerBasicInfo();
                }
                return _customerBasicInfo;
            }
            set
            {
                // The setter replaces null with an empty object, so the getter never returns null.
                if (value == null) value = new CustomerBasicInfo();
                _customerBasicInfo = value;
            }
        }

        public bool IsOutOfDate { get; set; }

        public string LastLoginUserId { get; set; }

        public long Eid { get; set; }

        public long Sid { get; set; }

        public string Token { get; set; }

        public long UserSid { get; set; }

        public UserSession()
        {
        }

        /// <summary>
        /// Performs the same read as Current but from an explicitly named mapped file. SessionKey
        /// is not changed, so region lookup on the returned session still follows the static
        /// SessionKey.
        /// </summary>
        public static UserSession GetCurrent(string sessionKey)
        {
            lock (lockHelper)
            {
                try
                {
                    var buf = new byte[] { };
                    using (var client = new MappedFileClient(sessionKey))
                    {
                        var count = client.ReadInt32();
                        buf = client.ReadBytes(count);
                    }
                    if (buf.Length != 0)
                    {
                        return SerializeHelper.BinaryDeserializeObject<UserSession>(buf);
                    }
                    return new UserSession();
                }
                catch
                {
                    return new UserSession();
                }
            }
        }

        private string GetServiceRegion()
        {
            string serviceRegion;
            if (TryGetAreaByShellConfig(out serviceRegion))
            {
                return serviceRegion;
            }

            // An empty string, not null, marks that no region was configured, and IsCNArea treats
            // that as CN.
            return string.Empty;
        }

        private bool TryGetAreaByShellConfig(out string serviceRegion)
        {
            // Compares against the default key literal, so only that key reads ShellConfigService;
            // any other key reads ZentelixShellConfigService.
            if ("scp_session".Equals(SessionKey))
            {
                var config = ShellSrv.Read();
                serviceRegion = config.ServiceRegion;
            }
            else
            {
                var config = ZentelixShellSrv.Read();
                serviceRegion = config.ServiceRegion;
            }

            // A blank configured region counts as not found, even though the out value was
            // assigned.
            return !string.IsNullOrWhiteSpace(serviceRegion);
        }

        private bool CheckCurrentRegion(string regionCode, bool isDefault = false)
        {
            var region = ServiceRegion;

            if (isDefault)
            {
                // With isDefault, a blank region counts as a match. Without it, a blank region
                // never matches.
                return string.IsNullOrWhiteSpace(region) || region.Equals(regionCode, StringComparison.InvariantCultureIgnoreCase);
            }
            return !string.IsNullOrWhiteSpace(region) && region.Equals(regionCode, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
