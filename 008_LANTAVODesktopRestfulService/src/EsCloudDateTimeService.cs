/*
 * Keeps an estimate of the remote calendar service's current time and its market break times,
 * shared through one lazily created instance. The constructor sets up a one-shot timer and starts
 * a request through UpdateCore. A successful response stores the server time, advanced by the
 * measured request time up to 10 seconds, together with the local tick count at that moment, and
 * marks the data as updated. OffsetNow then adds the ticks elapsed since that capture to the
 * stored server time. Reads made before any success fall back to local time and start another
 * request. After each request finishes, the timer is started again, so the next refresh comes 24
 * hours later.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Linq; using System.Text;
using System.Threading.Tasks;
using System.Timers;

namespace LANTAVO.Desktop.RestfulService
{
    /// <summary>
    /// 处理ES Cloud时间服务
    /// </summary>
    public class EsCloudDateTimeService: IDisposable
    {
        #region Constructors

        //Bool类型，表示第一次重新获取远程服务器时间时为了让UI等待，防止Minerva菜单获取NULL
        private EsCloudDateTimeService(bool isFirstTimeWait)
        {
            // Because AutoReset is false, the timer fires once per Start; the finally handler in
            // UpdateCore restarts it, so each refresh is scheduled 24 hours after the previous
            // request ends.
            _timer = new Timer(RUNTICKTIME)
            {// 运行更新日历服务时，默认24小时更新一次
                AutoReset = false //只执行更新第一次
            };
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            // isFirstTimeWait becomes isSync, so the first request can go through the synchronous
            // path before the constructor returns.
            UpdateCore(isFirstTimeWait);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// 当前时间
        /// </summary>
        public DateTime Now
        {
            get
            {
                // DateTime drops the offset, so the value reads in the server's offset, not in the
                // local machine's or the screen's.
                return OffsetNow.DateTime;
            }
        }

        /// <summary>
        /// 当前时间
        /// </summary>
        public DateTimeOffset OffsetNow
        {
            get
            {
                DateTimeOffset now = _lastServerTime;
                // Until a response has been handled, no server time is used: local time is
                // returned and another request is started, so every such read sends a request.
                if (!_isUpdated)
                {// 如果没有更新成功，用本地时间
                    now = DateTimeOffset.Now;
                    UpdateCore();
                    return now;
                }

                // Adds the milliseconds elapsed since the server time was captured; a stored
                // 10:00:10 read 5000 ticks later gives 10:00:15.
                var boutTickCount = Environment.TickCount - _lastLocalTickCount;
                return now.Add(TimeSpan.FromMilliseconds(boutTickCount));
            }
        }

        /// <summary>
        /// 当前屏幕时区时间
        /// </summary>
        public DateTime LocalNow
        {
            get
            {
                var offsetNow = OffsetNow;
                // Converts to the screen time zone's offset at that instant. Now keeps the server's offset.
                offsetNow = offsetNow.ToOffset(UserSession.Current.TimeZone.GetUtcOffset(offsetNow));
                return offsetNow.DateTime;
            }
        }

        /// <summary>
        /// 当前日期
        /// </summary>
        public DateTime Today
        {
            get
            {
                // This is the date of the server-offset clock value, not of the screen time zone
                // (see LocalNow).
                return Now.Date;
            }
        }

        /// <summary>
        /// 系统全局休市时间
        /// </summary>
        public DateTimeOffset[] BreakTimeLines
        {
            get
            {
                // Before any response arrives, the array is null; it is replaced by an empty array
                // and logged, so callers never receive null from this getter.
                if (_breakTimeLines == null)
                {
                    _breakTimeLines = new DateTimeOffset[] { };
                    LogHelper.OperationLog("EsCloudDateTimeSerivce", "break time lines is empty");
                }

                // Uses the same retry rule as OffsetNow: while nothing has been received, each
                // read starts a request but returns the values currently held.
                if (!_isUpdated)
                {
                    UpdateCore();
                }
                return _breakTimeLines;
            }
        }

        #endregion

        #region Events Handler

        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateCore();
        }

        #endregion

        #region Private Field

        const int RUNTICKTIME = 86400000; //24Hour
        Timer _timer; //计时器，每24小时执行一次
        DateTimeOffset _lastServerTime;
        int _lastLocalTickCount;
        bool _isUpdated;
        readonly object _innerLocker = new object();
        DateTimeOffset[] _breakTimeLines;

        #endregion

        #region public opertion

        static EsCloudDateTimeService _instence;

        /// <summary>
        /// 获取EsCloudDateRTimeService实例
        /// </summary>
        /// <returns></returns>
        public static EsCloudDateTimeService Instence()
        {
            return Instence(false);
        }

        /// <summary>
        /// 获取EsCloudDateRTimeService实例
        /// </summary>
        /// <param name="isFirstTimeWait"></param>
        /// <returns></returns>
        public static EsCloudDateTimeService Instence(bool isFirstTimeWait)
        {
            // The instance is created on the first call; isFirstTimeWait only counts for that
            // call, and later callers get the existing instance whatever they pass.
            if (_instence == null)
            {
                _instence = new EsCloudDateTimeService(isFirstTimeWait);
            }
            return _instence;
        }

       /// <summary>
       /// 销毁EsCloudDateTimeService实例
       /// </summary>
        public static void DoDispose()
        {
            if (_instence == null)
            {
                return;
            }
            // Only the instance is disposed; _instence itself is left unchanged by this method.
            _instence.Dispose();
        }

        #endregion

        /// <summary>
        /// 立即更新一次服务器时间
        /// </summary>
        /// <example>
        /// Warnning: not use this method.
        /// </example>
        public void UpdateTimeImmediately()
        {
            UpdateCore();
        }
        //Bool类型，表示第一次重新获取远程服务器时间时为了让UI等待，防止Minerva菜单获取NULL
        void UpdateCore(bool isSync = false)
        {
            // Taken before the request so the elapsed time can be added to the server's reply.
            var beforeExecuteTime = DateTime.Now;
            var executer = new AsyncRequestExecuter<CurrentDateTimeResponse>()
                .ConfigureRequest(GetEsCloudCurrentDateTime(UserSession.Current.ServiceRegion))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog("EsCloudDateTimeService", "get EsCloud current date time error", "response is empty.");
                        return;
                    }

                    var responseTime = DateTime.Now - beforeExecuteTime;//服务器响应时间
                    var maxResponseTime = TimeSpan.FromSeconds(10);//最大响应时间：10s
                    // Example: a 12-second round trip counts as 10 seconds, so a server time of
                    // 10:00:00 is stored as 10:00:10; a 2-second trip gives 10:00:02.
                    responseTime = (responseTime > maxResponseTime) ? maxResponseTime : responseTime;//如果大于最大响应时间，则取最大响应时间

                    // The tick count and the server time are captured as a pair; OffsetNow
                    // measures elapsed time from this tick.
                    _lastLocalTickCount = Environment.TickCount;
                    _lastServerTime = res.CurrentDateTime.Add(responseTime);//修正过的当前服务器时间
                    _breakTimeLines = res.BreakTimeLines.ToArray();//设置休市时间
                    LogHelper.OperationLog("EsCloudDateTimeSerivce", "get EsCloud current date time response:" + JsonHelper.SerializeObject(res, true, false, "yyyy-MM-dd HH:mm:ss"));
                    // The flag is set only after the time and break lines are stored; from then on
                    // OffsetNow and BreakTimeLines stop falling back and stop retrying.
                    _isUpdated = true;
                })
                .Error(response =>
                {
                    var exception = response.ErrorException;
                    // If nothing has ever succeeded, local time is stored as the server time but
                    // _isUpdated stays false, so reads keep retrying. After a success, the earlier
                    // values are kept and only the error is logged.
                    if (!_isUpdated)
                    {
                        LogHelper.ExceptionLog("EsCloudDateTimeService", "never get EsCloud current date time error:" + response.Content,exception);
                        // 如果一次请求都没有成功过，这时候假设服务器时间为当前系统时间 
                        _lastServerTime = DateTimeOffset.Now;
                        _lastLocalTickCount = Environment.TickCount;                        
                    }
                    else
                    {
                        LogHelper.ExceptionLog("EsCloudDateTimeService", "get EsCloud current date time error:" + response.Content, exception);
                    }
                })
                .SetFinallyHandler(()=>{
                    // _timer is read into a local because Dispose sets the field to null; once
                    // disposed, the service does not restart the timer.
                    var timer = _timer;
                    if (timer != null)
                    {
                        timer.Start();
                    }
                });

            if (isSync)
            {
                executer.ExecuteSynch(true);
                return;
            }
            executer.Execute();
        }

        #region Calendar Service

        /// <summary>
        /// 获取ES Cloud当前时间及休市时间
        /// </summary>
        /// <param name="serviceRegion">服务区域</param>
        /// <returns></returns>
        public Task<IRestResponse<CurrentDateTimeResponse>> GetEsCloudCurrentDateTime(string serviceRegion)
        {
            // Builds the URL from the configured calendar API base plus
            // /getEsCloudCurrentDateTime, with the region appended as given as the serviceRegion
            // query value.
            StringBuilder strB = new StringBuilder();
            strB.Append(ApplicationParameter.CalendarServiceApi);
            strB.Append("/getEsCloudCurrentDateTime?serviceRegion=");
            strB.Append(serviceRegion);
            RestAsyncExecuter<CurrentDateTimeResponse> api = new RestAsyncExecuter<CurrentDateTimeResponse>(strB.ToString());
            return api.ExecuteGetTask();
        }
        #endregion

        #region Dispose
        bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // _disposed turns repeated calls into no-ops.
            if (!_disposed)
            {
                if (disposing)
                {
                    #region 释放顺序：释放托管资源
                    #region 释放对象
                    var timer = _timer;
                    if (timer != null)
                    {
                        // The field is cleared before the timer is stopped, so a finally handler
                        // that runs later finds null and does not start it again.
                        _timer = null;
                        timer.Stop();
                        timer.Dispose();
                    }
                    #endregion
                    #endregion
                }


                _disposed = true;
            }
        }

        ~EsCloudDateTimeService()
        {
            // From the finalizer, only the flag is set; the timer is stopped and released only
            // through Dispose().
            Dispose(false);
        }

        #endregion
    }
}
