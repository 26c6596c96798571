/*
 * Builds usage-tracking records from the current application context and user session and sends
 * each one through a record service that is created on first use. The records cover start,
 * register, login, logout, shutdown, operation, knowledge-base, issue, AI-search and big-data
 * entries. The WPF Application.Properties dictionary carries state between calls. AddStartLog
 * stores the start record under "startLog", and the login methods store the current login record
 * under "loginLog". Later calls read these entries to copy IDs, stamp exit or end times, or remove
 * the login entry on logout. Most senders hand the service task to WriteLogCore, which writes a
 * false result or a failed response to the local log under the given log name.
 */
using System.Diagnostics;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Record.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace LANTAVO.Desktop.RestfulService.Record
{
    public static class RecordLogWriteHelper
    {
        /// <summary>
        /// Default local log name, which most methods also restore when the caller passes null or
        /// whitespace.
        /// </summary>
        private const string LOG_NAME = "RecordWriteHelper";
        static RecordLogWriteHelper()
        {
            // Fetches the shared time service once. All the millisecond timestamps in this class
            // read Now from it rather than from the local clock.
            _esCloudDateTimeSrv = EsCloudDateTimeService.Instence(true);
        }
        private static EsCloudDateTimeService _esCloudDateTimeSrv;
        private static IRecordService _recordSrv;
        /// <summary>
        /// Created on first access and reused for every later send.
        /// </summary>
        private static IRecordService RecordSrv
        {
            get
            {
                if (_recordSrv == null)
                {
                    _recordSrv = new RecordService();
                }
                return _recordSrv;
            }
        }

        /// <summary> 新增软件启动日志。 </summary>
        public static void AddStartLog(string logName = LOG_NAME)
        {
            // When there is no current WPF Application, the method returns at once and nothing is
            // recorded.
            var application = System.Windows.Application.Current;
            if (application == null)
            {
                return;
            }
            var os = new OperatingSystemInfo().CurrentOperatingSystemInfo;

            var prop = application.Properties;

            // Uses a 24-hour clock with three fractional digits, for example 09:05:03.042 in the
            // time part. The invariant culture keeps separators independent of the user's locale.
            var now = _esCloudDateTimeSrv.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            // Application, StartId and AppVersion set here are copied into every later login
            // record by CreateLoginLog.
            var startLog = new StartLog()
            {
                Application = "SCP",
                StartTime = now,
                IP = IPAddressHelper.GetLocalIp() + "/" + IPAddressHelper.GetExtenalIpAddress(),
                StartId = System.Guid.NewGuid().ToString("N"),
                DeviceId = System.Environment.MachineName + "$" + ApplicationContext.Current.UserName,
                System = os.Version,
                NetworkingType = "",
                AppVersion = VersionHelper.GetVersion(),
                ServiceRegion = ApplicationContext.Current.ServiceRegion,
                ConnectArea = ApplicationContext.Current.ConnectArea,
                OSName = os.ProductName,
                NetVersion = ApplicationContext.Current.DotNetVersion
            };

            // Properties.Add throws on an existing key. A second AddStartLog call in the same
            // process therefore stops here, before anything is sent. The record is stored before
            // sending so that AddShutDownLog can later find it and add EndTime.
            prop.Add("startLog", startLog);

            // Uses the logName argument as given, without the whitespace fallback the other
            // methods apply.
            WriteLogCore(RecordSrv.RecordStartLog(startLog), logName, "Write start log", true);
        }

        /// <summary>
        /// 新增注册日志。
        /// </summary>
        /// <param name="userType"></param>
        /// <param name="userId"></param>
        /// <param name="logName"></param>
        public static void AddRegisterLog(EnumUserType userType, string userId, string logName = LOG_NAME)
        {
            var application = System.Windows.Application.Current;
            if (application == null)
            {
                return;
            }
            var prop = application.Properties;
            if (string.IsNullOrWhiteSpace(logName))
            {
                logName = LOG_NAME;
            }
            var now = _esCloudDateTimeSrv.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (prop.Contains("startLog"))
            {
                var startLog = (StartLog)prop["startLog"];
            }
            // RegisterResult is always the text "true", and RegisterSource is the enum member name
            // of userType.
            var registerLog = new RegisterLog()
            {
                UserId = userId,
                RegisterId = Guid.NewGuid().ToString("N"),
                RegisterTime = now,
                RegisterCustomer = ApplicationContext.Current.CustomerCode,
                RegisterResult = "true",
                RegisterSource = userType.ToString(),
                ServiceRegion = ApplicationContext.Current.ServiceRegion,
                ConnectArea = ApplicationContext.Current.ConnectArea,
                Ip = IPAddressHelper.GetLocalIp() + "/" + IPAddressHelper.GetExtenalIpAddress(),
                DeviceName = System.Environment.MachineName + "$" + ApplicationContext.Current.UserName
            };
            var informationBuilder = new StringBuilder("Write register log userId:");
            informationBuilder.Append(userId);
            informationBuilder.Append(" type:");
            informationBuilder.Append(userType.ToString());

            // Always sent asynchronously, since no isAsync parameter is offered.
            WriteLogCore(RecordSrv.RecordRegisterLog(registerLog), logName, informationBuilder.ToString(), true);
        }

        /// <summary>
        /// 新增相关登录日志。
        /// </summary>
        /// <param name="userType">同时用于指定登录日志中的登录类型。</param>
        /// <param name="userId"></param>
        /// <param name="logName"></param>
        public static void AddLoginLog(EnumUserType userType, string userId, string logName = LOG_NAME)
        {
            var application = System.Windows.Application.Current;
            if (application == null)
            {
                return;
            }
            // Stays null when AddStartLog has not run, in which case CreateLoginLog falls back to
            // defaults.
            StartLog startLog = null;

            var prop = application.Properties;
            if (string.IsNullOrWhiteSpace(logName))
            {
                logName = LOG_NAME;
            }
            var now = _esCloudDateTimeSrv.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (prop.Contains("startLog"))
            {
                startLog = (StartLog)prop["startLog"];
            }
            // The enum member name of userType becomes the LoginType.
            var loginLog = CreateLoginLog(userId, now, userType.ToString(), startLog);
            // Removing before adding replaces any earlier login. Operation logs written afterwards
            // then carry the new LoginId.
            if (prop.Contains("loginLog"))
            {
                prop.Remove("loginLog");
            }
            prop.Add("loginLog", loginLog);

            var informationBuilder = new StringBuilder("Write login log userId:");
            informationBuilder.Append(userId);
            informationBuilder.Append(" type:");
            informationBuilder.Append(userType.ToString());

            WriteLogCore(RecordSrv.RecordLoginLog(loginLog), logName, informationBuilder.ToString(), true);
        }

        /// <summary>
        /// Links the login to the start record through StartId and copies its Application and
        /// AppVersion. Without a start record, StartId is null, Application is "SCP" and AppVersion
        /// comes from VersionHelper. LoginId is a fresh 32-digit GUID that AddOperationLogV2 and
        /// AddLogoutLog later reuse.
        /// </summary>
        private static LoginLog CreateLoginLog(string userId, string nowString, string loginType, StartLog startLog)
        {
            LoginLog loginLog = new LoginLog
            {
                UserId = userId,
                LoginCustomer = ApplicationContext.Current.CustomerCode,
                LoginId = System.Guid.NewGuid().ToString("N"),
                LoginTime = nowString,
                LoginType = loginType,
                StartId = startLog?.StartId,
                Application = startLog == null ? "SCP" : startLog.Application,
                AppVersion = startLog == null ? VersionHelper.GetVersion() : startLog.AppVersion,
                ServiceRegion = ApplicationContext.Current.ServiceRegion,
                ConnectArea = ApplicationContext.Current.ConnectArea
            };
            return loginLog;
        }

        /// <summary>
        /// Overload where the product code, not a user type, becomes the LoginType. It stores and
        /// replaces "loginLog" in the same way.
        /// </summary>
        public static void AddLoginLog(string productCode, string userId, string logName = LOG_NAME)
        {
            var application = System.Windows.Application.Current;
            if (application == null)
            {
                return;
            }
            StartLog startLog = null;
            var prop = application.Properties;
            if (string.IsNullOrWhiteSpace(logName))
            {
                logName = LOG_NAME;
            }
            var now = _esCloudDateTimeSrv.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (prop.Contains("startLog"))
            {
                startLog = (StartLog)prop["startLog"];
            }
            LoginLog loginLog = CreateLoginLog(userId, now, productCode, startLog);
            if (prop.Contains("loginLog"))
            {
                prop.Remove("loginLog");
            }
            prop.Add("loginLog", loginLog);
            var informationBuilder = new StringBuilder("Write login log userId:");
            informationBuilder.Append(userId);
            informationBuilder.Append(" productCode:");
            informationBuilder.Append(productCode);

            WriteLogCore(RecordSrv.RecordLoginLog(loginLog), logName, informationBuilder.ToString(), true);
        }

        /// <summary>
        /// 新增产品操作日志，附带合约状态 ContractState。
        /// </summary>
        /// <param name="content"></param>
        /// <param name="type"></param>
        /// <param name="logName"></param>
        /// <param name="userId"></param>
        /// <param name="needLoginId">相关登录日志应该在同一个登录时段相同的登录ID。</param>
        public static void AddOperationLog(string content, string type, string logName = LOG_NAME, string userId = null, bool needLoginId = true)
        {
            // Reads the session without a null check on UserSession.Current itself.
            UserSession userSession = UserSession.Current;
            Dictionary<string, object> resultValue = new Dictionary<string, object>();
            // Result is JSON of a one-entry dictionary, {"ContractState": value}, only when the
            // customer info exists and has a non-empty state. Otherwise result is null.
            if (userSession.CustomerBasicInfo != null && !string.IsNullOrEmpty(userSession.CustomerBasicInfo.ContractState))
            {
                resultValue.Add("ContractState", UserSession.Current.CustomerBasicInfo.ContractState);
            }
            string result = resultValue.Count > 0 ? JsonHelper.SerializeObject(resultValue) : null;

            // Forwards with isAsync fixed to true.
            AddOperationLogV2(content, type, result, logName, userId, needLoginId, true);
        }

        /// <summary>
        ///  新增产品操作日志V2。 result JSON格式:{ key1:value1,key2:value2 } 
        /// </summary>
        /// <param name="content"></param>
        /// <param name="type"></param>
        /// <param name="result"></param>
        /// <param name="logName"></param>
        /// <param name="userId"></param>
        /// <param name="needLoginId"></param>
        /// <param name="isAsync"></param>
        public static void AddOperationLogV2(string content, string type, string result, string logName = LOG_NAME, string userId = null, bool needLoginId = true, bool isAsync = true)
        {
            var application = System.Windows.Application.Current;
            if (application == null)
            {
                return;
            }
            LoginLog loginLog = null;

            var prop = application.Properties;
            if (string.IsNullOrWhiteSpace(logName))
            {
                logName = LOG_NAME;
            }
            var now = _esCloudDateTimeSrv.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            // When a login is stored, the operation takes its LoginId. This also sets ExitTime on
            // the shared login object to now, so ExitTime tracks the latest operation until logout
            // overwrites it. With needLoginId false, LoginId stays null.
            if (needLoginId)
            {
                if (prop.Contains("loginLog"))
                {
                    loginLog = (LoginLog)prop["loginLog"];
                    loginLog.ExitTime = now;
                }
            }
            // The user ID comes from the argument first, then ApplicationContext, then
            // UserSession. The first one that is not blank wins.
            if (string.IsNullOrWhiteSpace(userId))
            {
                userId = ApplicationContext.Current.UserId;
                if (string.IsNullOrWhiteSpace(userId))
                {
                    userId = UserSession.Current.UserId;
                }
            }
            UserSession currentUserSession = UserSession.Current;
            string serviceRegion = currentUserSession.ServiceRegion;
            string connectArea = currentUserSession.ConnectArea;
            long sid = currentUserSession.Sid;
            long eid = currentUserSession.Eid;
            // DataSource is "CN" for the CN area and "TW" for every other area.
            string dataSource = currentUserSession.IsCNArea ? "CN" : "TW";
            var operateLog = new OperateLog()
            {
                UserId = userId,
                OperateContent = content,
                OperateId = System.Guid.NewGuid().ToString("N"),
                OperateTime = now,
                OperateType = type,
                OperateResult = result,
                LoginId = loginLog == null ? null : loginLog.LoginId,
                ServiceRegion = serviceRegion,
                ConnectArea = connectArea,
                Sid = sid,
                Eid = eid,
                DataSource = dataSource
            };
            var informationBuilder = new StringBuilder("Write operation log content:");
            informationBuilder.Append(content);
            informationBuilder.Append(" userId:");
            informationBuilder.Append(userId);
            informationBuilder.Append(" type:");
            informationBuilder.Append(type);
            // The log message repeats content, userId and type so a failed send can be matched to
            // its call.
            WriteLogCore(RecordSrv.RecordOperateLog(operateLog), logName, informationBuilder.ToString(), isAsync);
        }

        /// <summary>
        /// 新增登出日志。
        /// </summary>
        /// <param name="logName"></param>
        /// <param name="isAsync"></param>
        public static void AddLogoutLog(string logName = LOG_NAME, bool isAsync = true)
        {
            var application = System.Windows.Application.Current;
            if (application == null)
            {
                return;
            }
            var prop = application.Properties;
            // Without a stored login nothing is sent. Because the entry is removed below, a second
            // logout in a row is a no-op.
            if (!prop.Contains("loginLog"))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(logName))
            {
                logName = LOG_NAME;
            }
            var now = _esCloudDateTimeSrv.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            var loginLog = (LoginLog)prop["loginLog"];
            loginLog.ExitTime = now;
            // Region and area are refreshed from the application context before sending.
            loginLog.ServiceRegion = ApplicationContext.Current.ServiceRegion;
            loginLog.ConnectArea = ApplicationContext.Current.ConnectArea;

            // Removed before the send, so later operation logs get a null LoginId until the next
            // login.
            prop.Remove("loginLog");

            // Logout is sent through RecordLoginLog as the same login record, now carrying
            // ExitTime.
            WriteLogCore(RecordSrv.RecordLoginLog(loginLog), logName, "Write logout log", isAsync);
        }

        /// <summary> 
        /// 新增软件关闭日志。
        /// </summary>
        /// <param name="logName"></param>
        public static void AddShutDownLog(string logName = LOG_NAME)
        {
            var application = System.Windows.Application.Current;
            if (application == null)
            {
                return;
            }
            var prop = application.Properties;
            if (string.IsNullOrWhiteSpace(logName))
            {
                logName = LOG_NAME;
            }
            var now = _esCloudDateTimeSrv.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            // Shutdown is recorded only when a start record exists. The entry is not removed, so
            // each further call resends it with a new EndTime.
            if (!prop.Contains("startLog"))
            {
                return;
            }

            var startLog = (StartLog)prop["startLog"];

            startLog.EndTime = now;
            startLog.ServiceRegion = ApplicationContext.Current.ServiceRegion;
            startLog.ConnectArea = ApplicationContext.Current.ConnectArea;

            // Resends the start record through RecordStartLog, this time with EndTime filled.
            WriteLogCore(RecordSrv.RecordStartLog(startLog), logName, "Write shutdown log", true);
        }

        /// <summary>
        /// 新增Issue评估操作日志。
        /// </summary>
        /// <param name="crmId"></param>
        /// <param name="type"></param>
        /// <param name="userId"></param>
        /// <param name="isAsync"></param>
        public static void AddIssueEvaluationOperationLog(string crmId, string type, string userId = null, bool isAsync = true) 
        {
            var application = System.Windows.Application.Current;
            if (application == null)
            {
                return;
            }
            // Fixed log name, since this method takes no logName parameter.
            var logName = "issueEvaluationOperate";
            var now = _esCloudDateTimeSrv.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            // Same user ID fallback chain as AddOperationLogV2.
            if (string.IsNullOrWhiteSpace(userId))
            {
                userId = ApplicationContext.Current.UserId;
                if (string.IsNullOrWhiteSpace(userId))
                {
                    userId = UserSession.Current.UserId;
                }
            }

            var operateLog = new IssueEvaluationOperateLog() {
                userId = userId,
                crmId = crmId,
                operateType = type,
                operateTime = now
            };

            var informationBuilder = new StringBuilder("Write Issue Evaluation Operate content:");
            informationBuilder.Append(crmId);
            informationBuilder.Append(" userId:");
            informationBuilder.Append(userId);
            informationBuilder.Append(" type:");
            informationBuilder.Append(type);
            WriteLogCore(RecordSrv.RecordIssueEvaluationOperateLog(operateLog), logName, informationBuilder.ToString(), isAsync);
        }

        /// <summary>
        /// Wraps the service task in an executer. The response handler logs "fail" with the current
        /// stack trace when the service answers false. The error handler logs "error" with the
        /// exception text, if any, followed by the response body. With isAsync false, ExecuteSynch
        /// is used instead of Execute.
        /// </summary>
        private static void WriteLogCore(Task<IRestResponse<bool>> task, string logName, string logContent, bool isAsync = true)
        {
            var operation = new AsyncRequestExecuter<bool>().ConfigureRequest(task)
                .UseResponseHander(res =>
                {
                    if (!res)
                    {
                        // The stack trace is taken inside the handler, so it shows where the
                        // callback ran rather than the original caller.
                        LogHelper.ExceptionLog(logName, String.Concat(logContent, " fail, result is false."), new StackTrace().ToString());
                    }
                })
                .Error(response =>
                {
                    var errorBuilder = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        errorBuilder.AppendLine(response.ErrorException.ToString());
                    }
                    errorBuilder.Append(response.Content);
                    LogHelper.ExceptionLog(logName, String.Concat(logContent, " error."), errorBuilder.ToString());
                });
            if (isAsync)
            {
                operation.Execute();
            }
            else
            {
                operation.ExecuteSynch(true);
            }
        }

        /// <summary>
        /// 知識庫操作日誌
        /// </summary>
        /// <param name="productCode">OA->U+</param>
        /// <param name="source">来源,如: 知识库,工具箱,首页搜索</param>
        /// <param name="classification">分类(operate, clickPage, search)</param>
        /// <param name="description">搜索关键词／描述</param>
        /// <param name="comment_content">留言内容</param>
        /// <param name="helpful">评论(noHelp, hasHelp ) </param>
        /// <param name="kbId">知识库ID</param>
        /// <param name="logName">默認記錄 RecordWriteHelper</param>
        /// <param name="userId">用戶工號</param>
        /// <param name="isAsync">是否異步</param>
        public static void AddKbOperationLog(string productCode, string source, string classification,
            string description, string comment_content, string helpful, string kbId,
            string logName = LOG_NAME, string userId = null, bool isAsync = true)
        {
            var application = System.Windows.Application.Current;
            if (application == null)
            {
                return;
            }

            // Restores the default log name when the caller passes null or whitespace.
            if (string.IsNullOrWhiteSpace(logName))
            {
                logName = LOG_NAME;
            }

            //userId
            if (string.IsNullOrWhiteSpace(userId))
            {
                userId = ApplicationContext.Current.UserId;
                if (string.IsNullOrWhiteSpace(userId))
                {
                    userId = UserSession.Current.UserId;
                }
            }

            // Area, language and sid come from the session. The knowledge-base record carries no
            // timestamp of its own.
            UserSession currentUserSession = UserSession.Current;
            string area = currentUserSession.ConnectArea;
            string language = currentUserSession.Language;
            long sid = currentUserSession.Sid;

            var operateLog = new KbOperateLog()
            {
                productCode = productCode,
                source = source,
                classification = classification,
                description = description,
                comment_content = comment_content,
                userId = userId,
                helpful = helpful, //noHelp, hasHelp
                kbId = kbId,
                area = area,
                language = language,
                sid = sid
            };
            var informationBuilder = new StringBuilder("Write operation log description:");
            informationBuilder.Append(description);
            informationBuilder.Append(" kbId:");
            informationBuilder.Append(kbId);
            informationBuilder.Append(" userId:");
            informationBuilder.Append(userId);
            informationBuilder.Append(" classification:");
            informationBuilder.Append(classification);
            // The log message identifies the entry by description, kbId, userId and
            // classification.
            WriteLogCore(RecordSrv.RecordkbOperationLog(operateLog), logName, informationBuilder.ToString(), isAsync);
        }

        /// <summary>
        /// 新增操作记录日志
        /// </summary>
        /// <param name="title">操作标题</param>
        /// <param name="content">操作内容</param>
        /// <param name="role">角色信息</param>
        /// <param name="operateFrom">操作来源</param>
        /// <param name="userId">用户工号</param>
        /// <param name="isAsync">是否异步</param>
        /// <param name="isSaveBigData">是否保存大数据</param>
        public static void AddOperationRecordLog(string title, string content, string role, string operateFrom, string userId = null, bool isAsync = true, bool isSaveBigData = true)
        {
            var application = System.Windows.Application.Current;
            if (application == null)
            {
                return;
            }
            // Fixed log name, separate from the LOG_NAME default.
            var logName = "OperateRecord";
            var now = _esCloudDateTimeSrv.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            if (string.IsNullOrWhiteSpace(userId))
            {
                userId = ApplicationContext.Current.UserId;
                if (string.IsNullOrWhiteSpace(userId))
                {
                    userId = UserSession.Current.UserId;
                }
            }
            UserSession currentUserSession = UserSession.Current;

            // serviceCode, serviceRegion, sid and eid come from the session, not from the
            // arguments.
            var operateLog = new OperateRecordLog()
            {
                userId = userId,
                serviceCode = currentUserSession.ServiceCode,
                role = role,
                title = title,
                content = content,
                operateTime = now,
                operateFrom = operateFrom,
                serviceRegion = currentUserSession.ServiceRegion,
                sid = currentUserSession.Sid,
                eid = currentUserSession.Eid
            };
            var informationBuilder = new StringBuilder("Write Operate record content:");
            informationBuilder.Append(title);
            informationBuilder.Append(" userId:");
            informationBuilder.Append(userId);
            informationBuilder.Append(" content:");
            informationBuilder.Append(content);
            // The main record is sent first. The big-data copy below is built afterwards and does
            // not wait for or depend on that result.
            WriteLogCore(RecordSrv.OperateRecordLog(operateLog), logName, informationBuilder.ToString(), isAsync);
            
            // The payload is nested by repeated serialization. The operate record's JSON goes into
            // dw_bl_custom_field. The one-item content list is serialized into dataContent, and
            // that body is serialized into the body string of a one-item log list.
            if (isSaveBigData)
            {
                //--------- 大数据 log Start
                OperateRecordBigDataDataContent bigDataLog = new OperateRecordBigDataDataContent();
                bigDataLog.dw_bl_custom_field = JsonHelper.SerializeObject(operateLog);
                bigDataLog.dw_bl_begin = now;
                bigDataLog.dw_bl_eid = currentUserSession.Eid;
                bigDataLog.dw_bl_user_sid = currentUserSession.UserSid;
                // The external address is looked up only for the CN area. Elsewhere
                // dw_bl_ip_address is left unset.
                if (UserSession.Current.IsCNArea)
                {
                    bigDataLog.dw_bl_ip_address = IPAddressHelper.GetExtenalIpAddress_CN();
                }
                var bigDataLogList = new List<OperateRecordBigDataDataContent>();
                bigDataLogList.Add(bigDataLog);

                OperateRecordBigDataBody OperateRecordBigDataBody = new OperateRecordBigDataBody();
                OperateRecordBigDataBody.dataContent = JsonHelper.SerializeObject(bigDataLogList);
                // Unlike the other timestamps, collectedTime uses the local clock, has no
                // fractional seconds and is formatted without a fixed culture.
                OperateRecordBigDataBody.collectedTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                OperateRecordBigDataBody.deviceId = "SCP";
                OperateRecordBigDataBody.eid = currentUserSession.Eid;

                OperateRecordBigDataLog bigDataLogOperateRecord = new OperateRecordBigDataLog();
                // Removes line breaks left in the nested JSON. The pattern matches escaped
                // sequences made of one or more backslashes with r, then one or more backslashes
                // with n, and it also matches a literal CR LF pair. It is case-insensitive, so an
                // uppercase escaped R N is removed too.
                bigDataLogOperateRecord.body = Regex.Replace(JsonHelper.SerializeObject(OperateRecordBigDataBody), @"\\+r\\+n|\r\n", "", RegexOptions.IgnoreCase);
                var bigDataOperateRecordLogList = new List<OperateRecordBigDataLog>();
                bigDataOperateRecordLogList.Add(bigDataLogOperateRecord);

                // The full big-data payload is written to the local operation log before sending.
                LogHelper.OperationLog(LOG_NAME, "operateRecordBigDataLogList: " + JsonHelper.SerializeObject(bigDataOperateRecordLogList));

                // Sent asynchronously with no response or error handler, so a failed big-data send
                // leaves no local log entry.
                new AsyncRequestExecuter<bool>().ConfigureRequest(RecordSrv.OperateRecord_BigDataLog(bigDataOperateRecordLogList))
                .Execute();
                //--------- 大数据 log End
            }
        }

        /// <summary>
        /// Sends only a big-data record, built entirely from the session. It has no
        /// Application.Current check and no user ID fallback.
        /// </summary>
        public static void AddDmpPlanOperationRecordLog(long planId, string operateType, long btnId = 0)
        {
            UserSession currentUserSession = UserSession.Current;

            var bigDataLog = new OperateRecordDmpPlanDataContent();
            // startTime has second precision and comes from the shared time service.
            bigDataLog.startTime = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss"); // yyyy-MM-dd HH:mm:ss
            bigDataLog.userSid = currentUserSession.UserSid;
            bigDataLog.userName = currentUserSession.UserNickName;
            bigDataLog.operateId = planId;
            bigDataLog.operateType = operateType;
            bigDataLog.sid = currentUserSession.Sid;
            // operateContent is filled only for PLAN_BUTTON_CLICK, compared case-insensitively.
            // btnId becomes its decimal text, so the default 0 gives "0".
            if ("PLAN_BUTTON_CLICK".Equals(operateType, StringComparison.CurrentCultureIgnoreCase))
            {
                bigDataLog.operateContent = btnId + "";
            }
            var bigDataLogList = new List<OperateRecordDmpPlanDataContent>();
            bigDataLogList.Add(bigDataLog);

            OperateRecordDmpPlanBody OperateRecordDmpPlanBody = new OperateRecordDmpPlanBody();
            OperateRecordDmpPlanBody.dataContent = JsonHelper.SerializeObject(bigDataLogList);
            // The literal T separates date and time, and zzz appends the UTC offset, for example
            // "+08:00".
            OperateRecordDmpPlanBody.collectedTime = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-ddTHH:mm:ss zzz", CultureInfo.InvariantCulture);
            OperateRecordDmpPlanBody.deviceId = currentUserSession.DeviceId;
            OperateRecordDmpPlanBody.eid = currentUserSession.Eid;

            OperateRecordDmpPlanLog bigDataLogOperateRecord = new OperateRecordDmpPlanLog();
            // Same line-break removal as in AddOperationRecordLog.
            bigDataLogOperateRecord.body = Regex.Replace(JsonHelper.SerializeObject(OperateRecordDmpPlanBody), @"\\+r\\+n|\r\n", "", RegexOptions.IgnoreCase);
            var bigDataOperateRecordLogList = new List<OperateRecordDmpPlanLog>();
            bigDataOperateRecordLogList.Add(bigDataLogOperateRecord);

            LogHelper.OperationLog(LOG_NAME, "operateRecordBigDataLogList: " + JsonHelper.SerializeObject(bigDataOperateRecordLogList));

            // Sent asynchronously with no response or error handler.
            new AsyncRequestExecuter<bool>().ConfigureRequest(RecordSrv.DmpPlanOperateRecord_BigDataLog(bigDataOperateRecordLogList))
            .Execute();
        }

        /// <summary>
        /// 新增Issue提交相关的操作日志
        /// </summary>
        /// <param name="serviceCode">服务代码 （不能为空）</param>
        /// <param name="productCode">三阶：U+，OA等; 二阶：CPIS，FNIAE等（不能为空）</param>
        /// <param name="userId">用户工号 （不能为空）</param>
        /// <param name="type">操作类型 （不能为空）</param>
        /// <param name="searchText">搜索关键词或语音识别翻译的文本（当类型为输入搜索，语音搜索，拖拽带文件搜索时不能为空）</param>
        /// <param name="searchResult">建议结果</param>
        /// <param name="chatFileEffectiveResult">聊天的文件有效性结果（当类型为拖拽带文件搜索时不能为空）</param>
        /// <param name="submitIssue">是否成功提交创建Issue</param>
        /// <param name="issueId">submitIssue为true 时不为空</param>
        /// <param name="clickKBs">查询或选择的知识库ID</param>
        /// <param name="clickBestResult">点击的知识库是否为最佳知识库</param>
        /// <param name="invalidChatFileKnowledgeNo">无效聊天文件(同批次&&临期半年内)返回的知识库单号是否命中</param>
        /// <param name="chatfileKnowledgeNoList"> 聊天的文件知识库单号集合字符串，用逗号隔开</param>
        /// <param name="issueClassification">issue分类</param>
        /// <param name="logName">埋点日志文件名</param>
        /// <param name="isAsync">是否异步</param>
        /// <param name="isHelpful">建议是否解决(0/1/2)：0-已解决,1-部分解决,2-未解决</param>
        /// <param name="residenceTime">点击建议知识库停留时间</param>
        public static void AddIssueSubmitOperationLog(string serviceCode, string productCode, string userId,
            string type, string searchText, string searchResult, bool? chatFileEffectiveResult,
            bool? submitIssue, string issueId, string clickKBs, bool? clickBestResult, bool? invalidChatFileKnowledgeNo,
            string chatfileKnowledgeNoList, string issueClassification, string logName = LOG_NAME, bool isAsync = true,string isHelpful = "",string residenceTime="")
        {
            // Has no Application.Current check. The record takes only sid from the session, and
            // userId comes from the argument with no fallback.
            if (string.IsNullOrWhiteSpace(logName))
            {
                logName = LOG_NAME;
            }

            UserSession currentUserSession = UserSession.Current;
            long sid = currentUserSession.Sid;

            // The nullable flags are passed through unchanged, so null stays distinguishable from
            // false in the record.
            var operateLog = new IssueSubmitOperateLog()
            {
                sid = sid,
                serviceCode = serviceCode,
                productCode = productCode,
                userId = userId,
                type = type,
                searchText = searchText,
                searchResult = searchResult,
                chatFileEffectiveResult = chatFileEffectiveResult,
                submitIssue = submitIssue,
                issueId = issueId,
                clickKBs = clickKBs,
                clickBestResult = clickBestResult,
                invalidChatFileKnowledgeNo=invalidChatFileKnowledgeNo,
                isHelpful = isHelpful,
                optResidenceTime = residenceTime,
                chatfileKnowledgeNoList = chatfileKnowledgeNoList,
                issueClassification = issueClassification
            };

            StringBuilder informationBuilder = new StringBuilder("Write issue submit operation log. serviceCode:");
            informationBuilder.Append(serviceCode);
            informationBuilder.Append(" productCode:");
            informationBuilder.Append(productCode);
            informationBuilder.Append(" userId:");
            informationBuilder.Append(userId);
            informationBuilder.Append(" type:");
            // Null or empty values are written as empty text. The message lists only some of the
            // record's fields.
            informationBuilder.Append(string.IsNullOrEmpty(type) ? "" : type);
            informationBuilder.Append(" searchText:");
            informationBuilder.Append(string.IsNullOrEmpty(searchText) ? "" : searchText);
            informationBuilder.Append(" searchResult:");
            informationBuilder.Append(string.IsNullOrEmpty(searchResult) ? "" : searchResult);
            informationBuilder.Append(" chatFileEffectiveResult:");
            informationBuilder.Append(!chatFileEffectiveResult.HasValue ? "" : chatFileEffectiveResult.ToString());
            informationBuilder.Append(" submitIssue:");
            informationBuilder.Append(!submitIssue.HasValue ? "" : submitIssue.ToString());
            informationBuilder.Append(" issueId:");
            informationBuilder.Append(string.IsNullOrEmpty(issueId) ? "" : issueId);
            informationBuilder.Append(" clickKBs:");
            informationBuilder.Append(string.IsNullOrEmpty(clickKBs) ? "" : clickKBs);
            informationBuilder.Append(" clickBestResult:");
            informationBuilder.Append(!clickBestResult.HasValue ? "" : clickBestResult.ToString());
            WriteLogCore(RecordSrv.RecordIssueSubmitOperationLog(operateLog), logName, informationBuilder.ToString(), isAsync);
        }

        /// <summary>
        /// 新增Ai搜索相关的操作日志
        /// </summary>
        /// <param name="productCode">三阶：U+，OA等; 二阶：CPIS，FNIAE等（不能为空）</param>
        /// <param name="userId">用户工号 （不能为空）</param>
        /// <param name="applyId">使用智能客服申请行为ID-用户体验中心（不能为空）</param>
        /// <param name="messageId">agent使用过程ID</param>
        /// <param name="serviceRegion">服务区域：CN-中国,OTH-海外</param>
        /// <param name="source">来源：OA、U+、DESK、SCP-放大镜搜索、SCP-搜索详情的相关搜索、E助手等</param>
        /// <param name="searchSource">搜索来源：AZURE-微软agent搜索;AI_MIND-中台ai心智搜索</param>
        /// <param name="searchText">搜索关键词（当类型为输入搜索，语音搜索，拖拽带文件搜索时不能为空）</param>
        /// <param name="searchResult">搜索结果</param>
        /// <param name="editSearchResult">修正后的搜索结果（当是AZURE-微软agent搜索时不能为空）</param>
        /// <param name="searchTime">搜索时间yyyy-MM-dd HH:mm:ss</param>
        /// <param name="recommend">此问答是否推荐解决该问题</param>
        /// <param name="logName">埋点日志文件名</param>
        /// <param name="isAsync">是否异步</param>
        public static void AddAiSearchOperateLog(string productCode,string userId, string applyId, string messageId, string serviceRegion,
          string source, string searchSource, string searchText, string searchResult, string editSearchResult,
          string searchTime,bool? recommend, string logName = LOG_NAME, bool isAsync = true)
        {
            // Restores the default log name when the caller passes null or whitespace.
            if (string.IsNullOrWhiteSpace(logName))
            {
                logName = LOG_NAME;
            }

            UserSession currentUserSession = UserSession.Current;

            // Every field comes from the arguments. serviceRegion here is the caller's value, not
            // the session's.
            var operateLog = new AiSearchOperateLog()
            {
                applyId = applyId,
                messageId = messageId,
                serviceRegion = serviceRegion,
                productCode = productCode,
                source = source,
                searchSource = searchSource,
                searchText = searchText,
                searchResult = searchResult,
                editSearchResult = editSearchResult,
                searchTime = searchTime,
                userId = userId,
                recommend = recommend
            };

            StringBuilder informationBuilder = new StringBuilder("Write AiSearch operation log. applyId:");
            informationBuilder.Append(applyId);
            informationBuilder.Append(" messageId:");
            informationBuilder.Append(messageId);
            informationBuilder.Append(" serviceRegion:");
            informationBuilder.Append(serviceRegion);
            informationBuilder.Append(" productCode:");
            informationBuilder.Append(productCode);
            informationBuilder.Append(" source:");
            informationBuilder.Append(source);
            informationBuilder.Append(" searchSource:");
            informationBuilder.Append(searchSource);
            informationBuilder.Append(" searchText:");
            informationBuilder.Append(string.IsNullOrEmpty(searchText) ? "" : searchText);
            informationBuilder.Append(" searchResult:");
            informationBuilder.Append(string.IsNullOrEmpty(searchResult) ? "" : searchResult);
            informationBuilder.Append(" editSearchResult:");
            informationBuilder.Append(string.IsNullOrEmpty(editSearchResult) ? "" : editSearchResult);
            informationBuilder.Append(" searchTime:");
            informationBuilder.Append(searchTime);
            informationBuilder.Append(" userId:");
            informationBuilder.Append(userId);
            informationBuilder.Append(" recommend:");
            // A null recommend is written as empty text. Otherwise it appears as True or False.
            informationBuilder.Append(!recommend.HasValue?"":recommend.ToString());
            WriteLogCore(RecordSrv.RecordAiSearchOperationLog(operateLog), logName, informationBuilder.ToString(), isAsync);
        }
    }
}
