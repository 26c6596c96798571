/*
 * Receives DMP plan pushes, fetches each plan from the plan service and queues it in a popup
 * window, then acts on the user's click in that popup. ShowDmpPlan drops pushes meant for another
 * user, requests the plan and hands the typed result to DmpPlanCore, which adds it to the lazily
 * built DmpPlanWindow. The window's DmpPlanSpecifyApp event comes back to the click handler. For
 * the chat client, that handler checks that no chat process is running and that today is a working
 * day, then launches the client with quoted arguments. Instance must be called with a window
 * first; DisposeControl drops the singleton and closes the popup.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.DmpPlan;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// Dmp计划管理
    /// </summary>
    public class DmplanManager
    {
        /// <summary>
        /// 聊天窗体
        /// </summary>
        private const string CLIENT_IM_EXE_NAME = "LANTAVO.Desktop.Client.IM.exe";
        /// <summary>
        /// 用于日志
        /// </summary>
        private const string LOG_NAME = "DmpPlanLog";
        /// <summary>
        /// Dispatcher of the parent window; the popup is created through it, so the popup belongs
        /// to that window's UI thread.
        /// </summary>
        private Dispatcher dispatcher;
        static readonly object _locker = new object();
        /// <summary>
        /// Lives for the whole process; DisposeControl resets it to null, so the next Instance call
        /// builds a new manager.
        /// </summary>
        private static DmplanManager _instance;
        private DmplanManager(Window parentWindow, string sessionKey = null)
        {
            this.dispatcher = parentWindow.Dispatcher;
            this.InnerDispatcher = this.dispatcher;
            this.ParentWindow = parentWindow;
            // A null or blank key falls back to "scp_session", the key ShowDmpPlan uses to look up
            // the user session.
            this.CurrentSessionKey = string.IsNullOrWhiteSpace(sessionKey) ? "scp_session" : sessionKey;
        }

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
        /// 实例Dmp计划管理器
        /// </summary>
        /// <returns></returns>
        public static DmplanManager Instance(Window parentWindow, string sessionKey = null)
        {
            // Only the first call's window and session key take effect; later calls return the
            // existing manager and ignore their arguments until DisposeControl clears it.
            if (_instance == null)
            {
                lock (_locker)
                {
                    _instance = new DmplanManager(parentWindow, sessionKey);
                }
            }
            return _instance;
        }
        private DmpPlanWindow _dmpPlanWin;
        private DmpPlanWindow DmpPlanWin
        {
            get
            {
                // Built on first use through a synchronous Invoke, so the field is set before the
                // getter returns. The click handler is attached only when the window is created,
                // so it is subscribed once per window.
                if (this._dmpPlanWin == null)
                {
                    this.dispatcher.Invoke(new Action(() =>
                    {
                        this._dmpPlanWin = new DmpPlanWindow();
                        this._dmpPlanWin.DmpPlanSpecifyApp += new EventHandler<DmpPlanArgs>(_dmpPlanWin_DmpPlanSpecifyApp);
                    }));
                }
                return this._dmpPlanWin;
            }
        }

        private ISubProcessService _subprocessSrv = null;
        private ISubProcessService SubprocessSrv
        {
            get
            {
                if (this._subprocessSrv == null)
                { 
                    // Bound to the shared SubProcessService instance on first access and reused
                    // afterwards.
                    this._subprocessSrv = SubProcessService.Instance;
                }
                return this._subprocessSrv;
            }
        }

        /// <summary>
        /// dmp 消息点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _dmpPlanWin_DmpPlanSpecifyApp(object sender, DmpPlanArgs e)
        {

                #region webUrl
                //截取出webUrl到JavaScript执行的webUrlStr
                string webUrlStr = e.DmpPlanTriggerInfo.webUrl;

                //把webUrl转成Dictionary
                Dictionary<string, object> webUrlStrDic = JsonHelper.DeserializeJsonToObject<Dictionary<string, object>>(webUrlStr);

                // Its UserId tags every operation log entry written by this handler.
                UserSession webUrlUserSession = UserSession.Current;

                object subProgramObj;
                // The webUrl JSON must carry a subProgram key naming the executable to open; a
                // missing or null value is logged and the click is ignored.
                if (!webUrlStrDic.TryGetValue("subProgram", out subProgramObj))
                {
                    RecordLogWriteHelper.AddOperationLogV2(webUrlStr, OperateType.DOWNLOAD_MESSAGE_FROM_SERVER.ToString(), "No subProgram in webUrl", LOG_NAME, webUrlUserSession.UserId, true, true);
                    return;
                }
                if (subProgramObj == null)
                {
                    RecordLogWriteHelper.AddOperationLogV2(webUrlStr, OperateType.DOWNLOAD_MESSAGE_FROM_SERVER.ToString(), "The subProgram is null", LOG_NAME, webUrlUserSession.UserId, true, true);
                    return;
                }
                // Matched by exact, case-sensitive string equality against the known executable
                // names.
                string subProgramObjStr = subProgramObj.ToString();
                //打开聊天窗体
                if (subProgramObjStr == CLIENT_IM_EXE_NAME)
                {
                    // Only one chat client may run; if one is already open, the user is told so
                    // and nothing is launched.
                    if (isOpenChatWindow())
                    {
                        RecordLogWriteHelper.AddOperationLogV2(webUrlStr, OperateType.DOWNLOAD_MESSAGE_FROM_SERVER.ToString(), "ChatWindow is open", LOG_NAME, webUrlUserSession.UserId, true, true);
                        ScpMessageBox.Show(GetMultiLanguage("IsChatServiceNow_DmpPlan"), MessageBoxImage.Information);
                        return;
                    }

                    //判断当前工作时间
                    List<DmpPlanTriggerPopupBtnParam> webParampStrDic = JsonHelper.DeserializeJsonToObject<List<DmpPlanTriggerPopupBtnParam>>(e.DmpPlanTriggerInfo.webParam);
                    // webParam is a JSON array of key/value button parameters, and its productcode
                    // entry (key matched ignoring case) selects whose working calendar is checked.
                    // If the array or that entry is absent, nothing is launched and nothing is
                    // logged.
                    if (null != webParampStrDic)
                    {
                        DmpPlanTriggerPopupBtnParam currParam = webParampStrDic.Find(x => x.key.Equals("productcode", StringComparison.InvariantCultureIgnoreCase));
                        if (null != currParam)
                        {
                            // For example, if WorkingTimeUtils reports null or false for the
                            // product code, the handler stops here with a non-working-time notice;
                            // only true reaches the launch.
                            if (!this.isWorkingDay(currParam.value))
                            {
                                RecordLogWriteHelper.AddOperationLogV2(webUrlStr, OperateType.DOWNLOAD_MESSAGE_FROM_SERVER.ToString(), "It is not working day", LOG_NAME, webUrlUserSession.UserId, true, true);
                                ScpMessageBox.Show(GetMultiLanguage("NonWorkingTime_DmpPlan"), MessageBoxImage.Information);
                                return;
                            }
                            //打开聊天窗体
                            StartChatWindowWithDmpPlan("DmpPlan", e.DmpPlanId.ToString(), currParam.value, webUrlStr);
                        }
                    }
                }
                else if (subProgramObjStr == "LANTAVO.Desktop.Client.Issue.exe")
                {
                    RecordLogWriteHelper.AddOperationLogV2(webUrlStr, OperateType.DOWNLOAD_MESSAGE_FROM_SERVER.ToString(), "CreateIssue", LOG_NAME, webUrlUserSession.UserId, true, true);
                }
                else if (subProgramObjStr == "ServiceCloudButler.exe")
                {
                    RecordLogWriteHelper.AddOperationLogV2(webUrlStr, OperateType.DOWNLOAD_MESSAGE_FROM_SERVER.ToString(), "ServiceCloudButler", LOG_NAME, webUrlUserSession.UserId, true, true);
                }
                #endregion
        }

        /// <summary>
        /// 判断聊天窗体是否是开着的状态
        /// </summary>
        /// <returns></returns>
        private Boolean isOpenChatWindow()
                        {
            string imProcessKey = "LANTAVO.Desktop.Client.IM";
            // Starts as true, so an exception from the subprocess service leaves the window
            // counted as open and skips the process scan below.
            Boolean isOpen = true;
            try
            {
                // First asks the subprocess service whether it tracks a child under the IM key; no
                // children at all, or none under that key, means not open.
                if (SubprocessSrv.HaveSubProcess)
                {
                    Process tempProcess = null;
                    if (!SubprocessSrv.TryGetSubProcessByKey(imProcessKey, out tempProcess))
                    {
                        isOpen = false;
                    }
                }
                else
                {
                    isOpen = false;
                }
            }
            catch (Exception)
            {
            }
            //如果是false说明子进程已经关闭了，这时需要重新判断一次聊天窗体是否系统还是认定为打开状态
            if (!isOpen)
            {
                try
                {
                    // Fallback scan of every running process by name, ignoring case. ProcessName
                    // carries no ".exe", which is why the key omits it. A chat client started
                    // outside the subprocess service therefore still counts as open.
                    var myProcessArray = Process.GetProcesses().ToList().Find(x => imProcessKey.ToLower().Equals(x.ProcessName.ToString().ToLower(), StringComparison.InvariantCultureIgnoreCase));
                    if (myProcessArray != null)
                    {
                        isOpen = true;
                    }
                }
                catch (Exception)
                {
                    // If the process list cannot be read, the window is treated as open, which
                    // makes the caller skip the launch.
                    isOpen = true;
                }
            }
            return isOpen;
        }
        /// <summary>
        /// 判断当前是否工作时间
        /// </summary>
        /// <returns></returns>
        private Boolean isWorkingDay(String productCode)
            {
            var userSession = UserSession.Current;
            // IsWorkingDay returns a nullable bool; null and false both count as non-working, so
            // only an explicit true returns true. Example: null gives false, false gives false,
            // true gives true.
            var chatIsWorkingToday = WorkingTimeUtils.IsWorkingDay(productCode, userSession.AccessToken, userSession.ServiceRegion);
            if (chatIsWorkingToday != null) // 工作时间放行
            {
                if (chatIsWorkingToday == false)  // 非工作时间活动各种配置未生效
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Dmp计划服务
        /// </summary>
        private IDmpPlanService _dmpPlanSrv = null;
        /// <summary>
        /// Dmp计划服务
        /// </summary>
        private IDmpPlanService DmpPlanSrv
        {
            get
            {
                if (_dmpPlanSrv == null)
                {
                    // Created on first use and reused for every later request.
                    _dmpPlanSrv = new DmpPlanService();
                }
                return _dmpPlanSrv;
            }
        }

        /// <summary>
        /// 显示dmp计划
        /// </summary>
        /// <param name="planId">计划ID</param>
        public void ShowDmpPlan(Int64 planId, String toUserId)
        {
            var userSession = UserSession.GetCurrent(this.CurrentSessionKey);
            // Builds planId-userId-deviceId, for example 42-u1-d9, which is written only to the
            // filter log below.
            StringBuilder planKeyStr = new StringBuilder(planId.ToString());
            planKeyStr.Append("-");
            var currUserId = userSession.UserId;
            planKeyStr.Append(currUserId);//欲接收推播消息的User_ID
            planKeyStr.Append("-");
            planKeyStr.Append(userSession.DeviceId);
            string _planKey = planKeyStr.ToString();//推播推送的机制下，必须要区分userid来确定是不是本客户端接受此消息
            // A toUserId of "ALL", in any case, lets every user through. Any other value must
            // equal the current UserId exactly, case-sensitive, or the push is logged and dropped.
            if (!"ALL".Equals(toUserId, StringComparison.CurrentCultureIgnoreCase))
            {
                if (toUserId != currUserId)
                {
                    LogHelper.OperationLog("FilteredDmpPlan", "filter displayed DmpPlan key:" + _planKey + "   " + toUserId);
                    return;
                }
            }
            // The response and error callbacks are registered first, and Execute then starts the
            // request.
            new AsyncRequestExecuter<ResponseBaseV2>()
                .ConfigureRequest(this.DmpPlanSrv.GetDmpPlanInfo(planId, userSession.Eid, userSession.Sid, UserSession.Current.Token))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get dmpPlan error", "response is empty.");
                        return; ;
                    }
                    // Only Code "0" counts as success; any other code logs ErrMsg and nothing is
                    // shown.
                    if (res.Code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get dmpPlan error", res.ErrMsg);
                        return;
                    }

                    var obj = res.Data;
                    if (obj == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get dmpPlan data info is null", res.ErrMsg);
                        return;
                    }
                    // Data arrives untyped, so it is round-tripped through JSON into a DmpPlan.
                    // Dates are written as yyyy-MM-dd HH:mm:ss, the same pattern DmpPlanCore
                    // parses executionDateTime with.
                    var dmp = JsonHelper.SerializeObject(obj, true, false, "yyyy-MM-dd HH:mm:ss");
                    var dmpPlan = JsonHelper.DeserializeJsonToObject<DmpPlan>(dmp);
                    this.DmpPlanCore(dmpPlan, userSession);
                })
                .Error(response =>
                        {
                    // On a transport failure, the exception text (if any) and then the raw body
                    // are joined into one log entry.
                    StringBuilder error = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        error.Append(response.ErrorException);
                    }

                    error.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "get dmpPlan error", error.ToString());
                })
                .Execute();
        }

        /// <summary>
        /// DMP 核心处理方法
        /// </summary>
        /// <param name="dmpPlanInfo"></param>
        /// <param name="userSession"></param>
        private void DmpPlanCore(DmpPlan dmpPlanInfo, UserSession userSession)
        {
            // A plan without a trigger popup is ignored: no window is created and no reach record
            // is written.
            if (dmpPlanInfo != null && (dmpPlanInfo.dmpPlanTriggerPopup != null))
            {
                //获取系统时间
                DateTime nowTime = EsCloudDateTimeService.Instence().Now;

                #region 定时设定
                if (dmpPlanInfo.dmpPlanTimingSetting != null)
                {
                    //重复设定
                    if (TimingType.REPEAT.ToString().Equals(dmpPlanInfo.dmpPlanTimingSetting.timingType, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (dmpPlanInfo.endDate.CompareTo(nowTime.ToString("yyyy-MM-dd")) >= 0 && dmpPlanInfo.startDate.CompareTo(nowTime.ToString("yyyy-MM-dd")) <= 0)
                        {
                        }
                    }
                    else if (TimingType.SINGLE.ToString().Equals(dmpPlanInfo.dmpPlanTimingSetting.timingType, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // For SINGLE timing, executionDateTime must match yyyy-MM-dd HH:mm:ss
                        // exactly, or ParseExact throws a FormatException.
                        if (DateTime.ParseExact(dmpPlanInfo.dmpPlanTimingSetting.executionDateTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd").Equals(nowTime.ToString("yyyy-MM-dd")))
                        {
                        }
                    }
                } 
                #endregion

                // Queues the plan in the popup, which the getter builds on first use, then records
                // a PLAN_POPUP_REACH entry under the popup's planId.
                this.DmpPlanWin.AddDmpPlanInfo(dmpPlanInfo);
                //记录计划触发到达日志
                RecordLogWriteHelper.AddDmpPlanOperationRecordLog(dmpPlanInfo.dmpPlanTriggerPopup.planId, "PLAN_POPUP_REACH", 0);
            }
        }

        /// <summary>
        /// Clears the static instance before closing its popup, and nulls the popup field so the
        /// closed window is not reused; it returns at once when no manager exists.
        /// </summary>
        public static void DisposeControl()
        {
            DmplanManager dmpPlan = _instance;
            if (dmpPlan == null)
            {
                return;
            }
            _instance = null;
            DmpPlanWindow dmpPlanWin = dmpPlan._dmpPlanWin;
            if (dmpPlanWin != null)
            {
                dmpPlan._dmpPlanWin = null;
                dmpPlanWin.CloseWindow();
            }
        }

        /// <summary>
        /// 获取多语言相关
        /// </summary>
        private String GetMultiLanguage(String key)
        {
            // Outside a WPF application this returns an empty string; a missing or non-string
            // resource yields null through the as-cast.
            Application application = Application.Current;

            if (application == null)
            {
                return String.Empty;
            }

            return application.TryFindResource(key) as String;
        }

        /// <summary>
        /// Dmp计划触发弹窗以后操作  如果传入了closedHanlder表示聊天窗体自动关闭了
        /// </summary>
        /// <param name="imSource"></param>
        /// <param name="dmpPlanId"></param>
        /// <param name="dmpPlanProductCode"></param>
        /// <param name="dmpPlanwebUrlStr"></param>
        /// <param name="closedHanlder"></param>
        public void StartChatWindowWithDmpPlan(string imSource, string dmpPlanId, string dmpPlanProductCode, string dmpPlanwebUrlStr, EventHandler closedHanlder = null)
        {
            // Both the chat executable and the working directory are taken from the "shared"
            // folder under the app base directory.
            string sharedFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shared");
            string imPath = Path.Combine(sharedFolder, CLIENT_IM_EXE_NAME);
            // Example: imSource DmpPlan, id 42 and product code A B give -imSource DmpPlan
            // -dmpPlanId 42 -dmpPlanProductCode "A B" -sessionKey scp_session. A null imSource
            // drops its flag and leaves a leading space.
            StringBuilder argString = new StringBuilder();
            if (imSource != null)
            {
                argString.Append("-imSource ");
                argString.Append(QuoteArgument(imSource.ToString()));
            }
            argString.Append(" -dmpPlanId ");
            argString.Append(QuoteArgument(dmpPlanId.ToString()));
            argString.Append(" -dmpPlanProductCode ");
            argString.Append(QuoteArgument(dmpPlanProductCode.ToString()));
            argString.Append(" -sessionKey ");
            // The child always receives scp_session, whatever key this manager was built with.
            argString.Append("scp_session");
            string errorMsg = null;
            // closedHanlder goes to the subprocess service along with the launch; errorMsg is
            // filled when the start fails.
            bool isStart = this.SubprocessSrv.OpenWithParams(imPath, argString.ToString(), sharedFolder, out errorMsg, closedHanlder);
            if (!isStart)
            {
                // Only launches sourced from a DMP plan write the failure to the operation log;
                // every failure shows errorMsg to the user.
                if ("DmpPlan".Equals(imSource))
                {
                    UserSession webUrlUserSession = UserSession.Current;
                    RecordLogWriteHelper.AddOperationLogV2(dmpPlanwebUrlStr, OperateType.DOWNLOAD_MESSAGE_FROM_SERVER.ToString(), "It is open ChatWindow fail.", LOG_NAME, webUrlUserSession.UserId, true, true);
                }
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 命令行参数转义
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Null or empty values, and values without a space, tab or quote, are returned
            // unchanged and unquoted.
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return value;
            }
            // Follows the Windows argument-parsing convention: backslashes before a quote are
            // doubled and the quote is escaped, so a\"b becomes a\\\"b.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so the closing quote added next is not escaped; for
            // example, x y\ becomes "x y\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

    }
}
