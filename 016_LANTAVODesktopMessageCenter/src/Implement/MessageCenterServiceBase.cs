/*
 * Keeps one XMPP chat connection for a user session, routes the chat messages it receives to
 * cached per-type handlers, and re-raises their results as public events. The constructor wires
 * the connection manager's callbacks, loads the saved server settings, and starts an asynchronous
 * request for fresh server info. Connect then uses that info and starts an 11-second check timer.
 * A close or a failed check leads to DoReconnection, which rearms a one-shot retry timer whose
 * interval grows with the attempt count. Until the first login, every third retry switches between
 * the main port and the sub port. A login resets the count, clears the conflict flag and saves the
 * port that worked. The retry fields are read and written from System.Timers callbacks, which run
 * on thread-pool threads, and from the connection manager's callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANTAVO.Desktop.Core.Session;
using agsXMPP;
using System.Timers;
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;
using LANTAVO.Common;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Remote;
using SCP.Encryption;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.OpenfireRestApi;
using System.Windows;
using System.Threading.Tasks;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.MessageCenter.Implement.MessageHandle;
using LANTAVO.Common.Model;
using System.Diagnostics;
using System.Windows.Controls;
using RestSharp;

namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// One instance owns a single XmppConnectionManage for its lifetime; each public connect, send
    /// and disconnect call goes through it.
    /// </summary>
    public class MessageCenterServiceBase : IMessageCenterService
    {
        /// <summary>
        /// Session key passed to UserSession.GetCurrent by the constructor.
        /// </summary>
        private string _sessionKey;

        /// <summary>
        /// Server address used by Connect. It is first filled from the saved config, then replaced
        /// by each successful server-info response; Connect fetches again only while this is null
        /// or has an empty Host.
        /// </summary>
        private OpenfireServerInfo _serverInfo;

        /// <summary>
        /// Session from the last Connect call; null until then. Retries, Remote and Audio handler
        /// creation, and log lines all read it.
        /// </summary>
        private UserSession _userInfo;

        /// <summary>
        /// Resource and priority from the last Connect call, replayed by every retry.
        /// </summary>
        private string _resourceKey;

        private int _priority;

        /// <summary>
        /// When this is null, the login, logout and connection-error reports to the server are
        /// skipped.
        /// </summary>
        private ChatLogInfo _logInfo;

        /// <summary>
        /// Set once the server-info error box has been shown, so this instance shows it at most
        /// once.
        /// </summary>
        private bool _isShowNotGetOpenfireServer;

        /// <summary>
        /// One-shot retry timer; null when no retry cycle is active or after it is disposed.
        /// </summary>
        private Timer _reconnectionIntervalTimer;

        /// <summary>
        /// One-shot 11-second timer started by each Connect and dropped on login, close or
        /// DisConnect.
        /// </summary>
        private Timer _connectionCheckTimer;

        /// <summary>
        /// Retry attempts counted since the last login or Restart. It picks the retry interval and
        /// the 30-attempt limit.
        /// </summary>
        private int _times;

        /// <summary>
        /// Set when the stream reports a conflict; while set, DoReconnection stops retrying.
        /// </summary>
        private bool _conflict;

        /// <summary>
        /// Port choice passed to Connect. It is loaded from the saved config (null counts as
        /// false), flipped during retries before the first login, and saved on login.
        /// </summary>
        private bool _isUsingSubPort;

        /// <summary>
        /// Set by the first login and not cleared in this class. After that, port flipping and the
        /// limit handling in the retry callback no longer apply.
        /// </summary>
        private bool _hasSuccessConnect;

        /// <summary>
        /// 消息处理类缓存
        /// </summary>
        Dictionary<ESMessageType, IMessageHandle> _cacheHandleCol = new Dictionary<ESMessageType, IMessageHandle>();

        /// <summary>
        /// xmpp连接管理
        /// </summary>
        private XmppConnectionManage _xmppConnectionManage;
        /// <summary>
        /// Created lazily; GetOpenfireServiceInfo sets it back to null after a good response, so
        /// the next access builds a new MessageRecordService.
        /// </summary>
        private IMessageRecordService _messageRecordSrv;

        /// <summary>
        /// 消息记录服务
        /// </summary>
        private IMessageRecordService MessageRecordSrv
        {
            get
            {
                if (_messageRecordSrv == null)
                {
                    _messageRecordSrv = new MessageRecordService();
                }
                return _messageRecordSrv;
            }
        }

        private ITextCustomerService _textCustomerSrv;

        /// <summary>
        /// Lazily created service used by the login, logout and connection-error reports.
        /// </summary>
        private ITextCustomerService TextCustomerSrv
        {
            get
            {
                if (_textCustomerSrv == null)
                {
                    _textCustomerSrv = new TextCustomerService();
                }
                return _textCustomerSrv;
            }
        }

        private IOpenfireConnectionConfigService _openfireConnectionConfigSrv;
        /// <summary>
        /// Cached config read on first access and cleared after every Write, so the next access
        /// reads storage again.
        /// </summary>
        private OpenfireConnectionConfig _openfireConnectionConfig;

        /// <summary>
        /// openfire连接配置服务
        /// </summary>
        private IOpenfireConnectionConfigService OpenfireConnectionConfigSrv
        {
            get
            {
                if (_openfireConnectionConfigSrv == null)
                {
                    _openfireConnectionConfigSrv = new OpenfireConnectionConfigService();
                }
                return _openfireConnectionConfigSrv;
            }
        }

        /// <summary>
        /// openfire连接配置
        /// </summary>
        private OpenfireConnectionConfig OpenfireConnectionConfig
        {
            get
            {
                if (_openfireConnectionConfig == null)
                {
                    _openfireConnectionConfig = OpenfireConnectionConfigSrv.Read();
                }
                return _openfireConnectionConfig;
            }
        }

        public event EventHandler<ConfirmRequestEventArgs> RemoteConfirmRequest;
        public event EventHandler<BeforeHandleEventArgs> BeforeHandle;
        public event EventHandler<MessageDisplayedEventArgs> MessageDisplayed;
        public event EventHandler<MessageDisplayedEventArgs> TextServiceMessageDisplayed;
        public event EventHandler<MessageDisplayedEventArgs> ReceiptMessageDisplayed;
        public event EventHandler<StatusMessageEventArgs> StatusMessageReceived;
        public event EventHandler<MessageDisplayedEventArgs> AnnouncementMessageDisplayed;
        public event EventHandler<MessageDisplayedEventArgs> IssuePushMessageDisplayed;
        public event EventHandler<MessageDisplayedEventArgs> DmpPlanMessageDisplayed;
        public event EventHandler<ConfirmRequestEventArgs> AudioConfirmRequest;
        public event EventHandler<SpecialEventArgs> SpecialHandle;
        public event EventHandler StatusOnLine;
        public event EventHandler StatusOffLine;
        public event EventHandler StatusAutoReconnect;
        public event EventHandler ConnectionLimit;

        /// <summary>
        /// 是否在线
        /// </summary>
        public bool IsOnline
        {
            // Forwards the manager's state; the retry and check callbacks and SendMessage use it
            // to decide whether to act.
            get { return _xmppConnectionManage.IsConnection; }
        }

        /// <summary>
        /// 连接时间
        /// </summary>
        public DateTime ConnectionTime
        {
            // Set to the local time on every login.
            get;
            set;
        }

        /// <summary>
        /// 重连标志
        /// </summary>
        public bool IsReConnect { get; set; }

        /// <summary>
        /// IsReConnect starts true, so a close that happens before any DisConnect call already
        /// leads to retries.
        /// </summary>
        public MessageCenterServiceBase(string sessionKey = "lantavo_session")
        {
            IsReConnect = true;
            _sessionKey = sessionKey;

            _xmppConnectionManage = new XmppConnectionManage();
            _xmppConnectionManage.OnIq += xmppConnectionManage_OnIq;
            _xmppConnectionManage.OnMessage += xmppConnectionManage_OnMessage;
            _xmppConnectionManage.OnPresence += xmppConnectionManage_OnPresence;
            _xmppConnectionManage.OnClose += _xmppConnectionManage_OnClose;
            _xmppConnectionManage.OnLogin += _xmppConnectionManage_OnLogin;
            _xmppConnectionManage.OnSocketDataReceived += _xmppConnectionManage_OnSocketDataReceived;
            _xmppConnectionManage.OnSocketError += _xmppConnectionManage_OnSocketError;

            // Loaded before the fetch so that _serverInfo holds the saved host and ports even if
            // the request fails or has not finished.
            LoadOpenfireConnectionConfig();
            UserSession session = UserSession.GetCurrent(sessionKey);
            // isSync is false, so the constructor does not wait for the response; the saved values
            // serve until it arrives.
            GetOpenfireServiceInfo(session.AccessToken, session.ServiceRegion, false);
        }

        private void _xmppConnectionManage_OnSocketDataReceived(object sender, byte[] data, int count)
        {
            // A <conflict> element in the raw stream (the server's stream error) marks this login
            // as replaced by another session. DoReconnection then stops retrying, so two clients do
            // not keep kicking each other off. Only a later login clears the flag.
            if (Encoding.Default.GetString(data, 0, count).Contains("<conflict"))
            {
                _conflict = true;
                var user = _userInfo;
                var sb = new StringBuilder();
                if (user != null)
                {
                    sb.Append(user.UserId);
                    sb.Append(",");
                    sb.Append(user.UserName);
                }
                // Records the user id and name, or an empty text when no session has connected
                // yet.
                LogHelper.ExceptionLog("Chat", "confilict", sb.ToString());
            }
        }

        /// <summary>
        /// Order matters. The check timer goes first so it cannot start a retry after the login.
        /// The count is reset and the retry timer disposed, so the next cycle starts again at one
        /// second. Only then is the login reported and the working port saved.
        /// </summary>
        void _xmppConnectionManage_OnLogin(object sender, ConnectSessionArgs e)
        {
            _hasSuccessConnect = true;
            DisposeConnectionCheckTimer();
            if (this.StatusOnLine != null)
            {
                StatusOnLine(this, new EventArgs());
            }
            ConnectionTime = DateTime.Now;
            _times = 0;
            DisposeReconnectIntervalTimer();
            _conflict = false;
            SaveLoginLog();
            // Passes the region and the port flag only; null server info leaves the stored host
            // and ports as they are.
            SaveOpenfireConnectionConfig(_userInfo?.ServiceRegion, _isUsingSubPort);
        }

        void xmppConnectionManage_OnPresence(object sender, Presence pres)
        {

        }

        void xmppConnectionManage_OnMessage(object sender, Message msg)
        {
            // Normal-type messages are ignored, and only chat-type messages go further; other
            // types pass through both checks and do nothing.
            if (msg.Type == MessageType.normal)
            {
                return;
            }
            if (msg.Type == MessageType.chat)
            {
                if (msg.Body == null)
                {
                    return;
                }
                // A "request" child element selects the path. Example: request "Status" raises
                // StatusMessageReceived with the body parsed as StatusMessage. Any other value, or
                // no element at all, routes by Subject, e.g. Subject "Chat" to ChatMessageHandle.
                string strObject = msg.GetTag("request");
                if (strObject != null)
                {
                    RequestType subtype;
                    if (Enum.TryParse(strObject, out subtype) && subtype == RequestType.Status)
                    {
                        // A status body is parsed only when someone subscribes; otherwise it is
                        // dropped without being handled.
                        if (StatusMessageReceived != null)
                        {
                            StatusMessage data = JsonHelper.DeserializeJsonToObject<StatusMessage>(msg.Body, false);
                            StatusMessageReceived(this, new StatusMessageEventArgs(data));
                        }
                    }
                    else
                    {
                        ESMessageType esMessageType;
                        // Subject must name an ESMessageType. Unknown subjects, and numbers that
                        // name no member, are dropped silently.
                        if (!Enum.TryParse(msg.Subject, out esMessageType) || !Enum.IsDefined(typeof(ESMessageType), esMessageType))
                        {
                            return;
                        }
                        // GetMessageHandle throws NotImplementedException for a defined type that
                        // has no case, and the exception leaves this callback.
                        IMessageHandle handle = GetMessageHandle(esMessageType);
                        handle.Handle(msg.Body);
                    }
                }
                else
                {
                    ESMessageType esMessageType;
                    if (!Enum.TryParse(msg.Subject, out esMessageType) || !Enum.IsDefined(typeof(ESMessageType), esMessageType))
                    {
                        return;
                    }
                    IMessageHandle handle = GetMessageHandle(esMessageType);
                    handle.Handle(msg.Body);
                }
            }
        }

        void xmppConnectionManage_OnIq(object sender, IQ iq)
        {

        }


        void _xmppConnectionManage_OnSocketError(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Every close starts reconnection. DoReconnection itself skips this after a conflict or an
        /// explicit DisConnect, and no retry is started once more than 30 attempts are counted.
        /// </summary>
        void _xmppConnectionManage_OnClose(object sender, ConnectSessionArgs e)
        {
            // The check timer is dropped first so it does not also call DoReconnection for the
            // same closed connection; StatusOffLine is raised before the retry is scheduled.
            DisposeConnectionCheckTimer();
            SaveLogoutLog();
            if (StatusOffLine != null)
            {
                StatusOffLine(this, new EventArgs());
            }
            DoReconnection();
        }

        /// <summary>
        /// Runs synchronously and returns the manager's connect result. The port flag is read once
        /// at the start, so a flip made by DoReconnection during the call takes effect on the next
        /// attempt.
        /// </summary>
        public bool Connect(UserSession session, string resourceKey, int priority, ChatLogInfo logInfo = null)
        {
            bool isUsingSubPort = _isUsingSubPort;
            var old = _userInfo;
            // Switching users only happens while a different user is connected. DisConnect clears
            // IsReConnect and both timers, so the next line turns reconnection back on.
            if (old != null && _xmppConnectionManage.IsConnection && old.UserId != session.UserId)
            {
                LogHelper.OperationLog("Chat", "Do logout old user:" + old.UserId);
                DisConnect();
            }
            IsReConnect = true;
            if (_serverInfo == null || string.IsNullOrEmpty(_serverInfo.Host))
            {
                // Called with the default isSync of true, so it waits for the response. If the
                // request fails, _serverInfo keeps whatever it held, which may be null.
                GetOpenfireServiceInfo(session.AccessToken, session.ServiceRegion);
            }
            LANTAVO.Common.Model.ProxyInfo proxyInfo;
            // The result of TryGetProxySetting is not checked; proxyInfo is passed as the call
            // left it.
            ProxyHelper.TryGetProxySetting(out proxyInfo);
            bool isSuccess = _xmppConnectionManage.Connect(_serverInfo, session, resourceKey, priority, isUsingSubPort, proxyInfo);
            // The session and options are stored after the manager's call, and every retry replays
            // them.
            _userInfo = session;
            _resourceKey = resourceKey;
            _priority = priority;
            _logInfo = logInfo;
            // If after 11 seconds there is neither a login nor a close, the check timer runs
            // DoReconnection.
            StartConnectionCheckTimer();
            return isSuccess;
        }

        /// <summary>
        /// Runs Connect on a thread-pool task; the caller sees neither its result nor its
        /// exceptions.
        /// </summary>
        public void AsyncConnect(UserSession session, string resourceKey, int priority, ChatLogInfo logInfo = null)
        {
            Task.Factory.StartNew(() =>
            {
                Connect(session, resourceKey, priority, logInfo);
            });
        }

        /// <summary>
        /// Asks the REST service for the chat server address. Only code "200" updates the field and
        /// MessageConst; null responses, other codes and transport errors only log and keep the old
        /// info.
        /// </summary>
        private void GetOpenfireServiceInfo(string token, string serviceRegion, bool isSync = true)
        {
            AsyncRequestExecuter<OpenfireServerResponse> executer = new AsyncRequestExecuter<OpenfireServerResponse>()
                .ConfigureRequest(MessageRecordSrv.GetOpenfireServer(token))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog("Chat", "get openfire info fail, response is empty.", new StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    if (code != "200")
                    {
                        LogHelper.ExceptionLog("Chat", "get openfire info fail, code is " + code, res.ErrMsg);
                        return;
                    }
                    OpenfireServerInfo serverInfo = res.OpenfireServerInfo;
                    _serverInfo = serverInfo;
                    MessageConst.OpenfireServerInfo = serverInfo;
                    if (serverInfo.SystemPassword != null && !"".Equals(serverInfo.SystemPassword))
                    {
                        // All the references set here point to one response object, so the
                        // decrypted text replaces the encrypted value for every reader of it.
                        MessageConst.OpenfireServerInfo.SystemPassword = _serverInfo.SystemPassword = serverInfo.SystemPassword = AESHelper.Decryption_AES(serverInfo.SystemPassword);
                    }
                    _messageRecordSrv = null;
                    // Saves the region and any new host, domain or port; the port choice is left
                    // as stored because isUseSubport is null.
                    SaveOpenfireConnectionConfig(serviceRegion, null, serverInfo);
                })
                .Error(response =>
                {
                    string errorMsg;
                    StringBuilder sb = new StringBuilder();
                    Exception ex = response.ErrorException;
                    if (ex != null)
                    {
                        sb.AppendLine(ex.ToString());
                    }
                    sb.Append(response.Content);
                    Application app = Application.Current;
                    if (app != null)
                    {
                        // The message comes from the general error analysis, titled with the
                        // "GetOpenfireInfo" resource, or else from the
                        // "GetOpenfireInfoConnectError" resource.
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, app.TryFindResource("GetOpenfireInfo") as string))
                        {
                            errorMsg = app.TryFindResource("GetOpenfireInfoConnectError") as string;
                        }
                        // The box appears only when the requested region differs from the saved
                        // one and no box was shown before; otherwise the failure only reaches the
                        // log.
                        if (OpenfireConnectionConfig.ServiceRegion != serviceRegion && !_isShowNotGetOpenfireServer)
                        {
                            _isShowNotGetOpenfireServer = true;
                            // Dispatcher.Invoke shows the box on the UI thread and blocks the
                            // calling thread until it closes.
                            app.Dispatcher.Invoke(new Action(() =>
                            {
                                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                            }));
                        }
                    }
                    else
                    {
                        errorMsg = "get openfireInfo error";
                    }
                    LogHelper.ExceptionLog("Chat", errorMsg, response.Content);
                });
            // The synchronous path blocks until the response or error handler has run; the other
            // path returns at once.
            if (isSync)
            {
                executer.ExecuteSynch(true);
                return;
            }
            executer.Execute();
        }

        /// <summary>
        /// 判断远程窗口是否存在
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsExistRemoteWindow(string id = null)
        {
            // The CN area always gives false. A null or blank id asks whether any remote session
            // is cached; otherwise it checks that one id.
            UserSession userSession = UserSession.Current;
            if (userSession.IsCNArea)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(id))
            {
                return RemoteServiceManager.GetInstance().CacheRemote.Count > 0;
            }
            else
            {
                return RemoteServiceManager.GetInstance().CacheRemote.ContainsKey(id);
            }
        }

        public void CheckAndCreateUser(UserEntity entity)
        {
            string username = entity.Username;
            // Registers the account only when the manager reports no user with that name.
            if (!_xmppConnectionManage.CheckUserIsExist(username))
            {
                _xmppConnectionManage.RegisterUser(username, entity);
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="msg">消息内容</param>
        /// <param name="type">消息类型</param>
        /// <returns>发送结果</returns>
        public bool SendMessage(MessageBase msg, ESMessageType type, RequestType requestType, bool needReconnection = true, bool isBroadcast = false)
        {
            if (_xmppConnectionManage.IsConnection)
            {
                try
                {
                    // Plain messages (RequestType.None) are flagged to need a receipt; receipts
                    // and status requests are sent as given.
                    if (requestType == RequestType.None)
                    {
                        msg.IsNeedReceipt = true;
                    }
                    if (isBroadcast == false)
                    {
                        _xmppConnectionManage.Send(msg, type, requestType);
                    }
                    else
                    {
                        // A broadcast sends with an empty resource; afterwards the resource is set
                        // to "ChatWindow", not to the value it had before.
                        _xmppConnectionManage.ChangeResource("");
                        _xmppConnectionManage.Send(msg, type, requestType);
                        _xmppConnectionManage.ChangeResource("ChatWindow");
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Any send exception is logged and the method returns false.
                    LogHelper.ExceptionLog("Chat", "send message error", ex.StackTrace);
                }
            }
            else
            {
                // While offline, the message is marked Unarrive and written to the operation log.
                // With needReconnection the user is asked to reconnect, but the message is not
                // resent and the result stays false.
                msg.MessageStatus = MessageStatus.Unarrive;
                SaveNotSendMessageLog(msg);
                if (!needReconnection)
                {
                    return false;
                }
                if (ScpMessageBox.Show(Application.Current.TryFindResource("OfflineMSG") as string, Application.Current.TryFindResource("Warning") as string, ScpMessageButtonType.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Calls the manager directly: the main port and no proxy are used, no check
                    // timer starts, and the stored session fields are not updated.
                    _xmppConnectionManage.Connect(this._serverInfo, this._userInfo, this._resourceKey, this._priority, false, null);
                }
            }
            return false;
        }

        /// <summary>
        /// Works like SendMessage for a status receipt, but while offline it reconnects without
        /// asking and returns false.
        /// </summary>
        public bool SendStatusReceipt(StatusMessage messageData)
        {
            if (_xmppConnectionManage.IsConnection)
            {
                try
                {
                    _xmppConnectionManage.SendStatusReceipt(messageData, RequestType.Status);
                    return true;
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog("Chat", "send status message error", ex.StackTrace);
                }
            }
            else
            {
                _xmppConnectionManage.Connect(this._serverInfo, this._userInfo, this._resourceKey, this._priority, false, null);
            }
            return false;
        }

        /// <summary>
        /// A fire-and-forget report of the connect event, with true marking a login; the empty
        /// response handler ignores the result, and only errors are logged.
        /// </summary>
        private void SaveLoginLog()
        {
            string resource = _resourceKey;
            var logInfo = _logInfo;
            if (logInfo==null)
            {
                return;
            }
            new AsyncRequestExecuter<SimpleResponse>()
               .ConfigureRequest(TextCustomerSrv.SaveConnectLog(logInfo.UserId, resource, logInfo.VirtualId, logInfo.ImRecordId, logInfo.IsCustomer, true))
               .UseResponseHander(res =>
               {

               })
               .Error(response =>
               {
                   LogHelper.ExceptionLog("Chat", "SaveLoginLog fail!", response.ErrorException);
               })
               .Execute();
        }

        /// <summary>
        /// The same report as the login one, with false marking a logout; it runs on every close.
        /// </summary>
        private void SaveLogoutLog()
        {
            string resource = _resourceKey;
            var logInfo = _logInfo;
            if (logInfo == null)
            {
                return;
            }
            new AsyncRequestExecuter<SimpleResponse>()
               .ConfigureRequest(TextCustomerSrv.SaveConnectLog(logInfo.UserId, resource, logInfo.VirtualId, logInfo.ImRecordId, logInfo.IsCustomer, false))
               .UseResponseHander(res =>
               {

               })
               .Error(response =>
               {
                   LogHelper.ExceptionLog("Chat", "SaveLoginLog fail!", response.ErrorException);
               })
               .Execute();
        }

        private void SaveConnectionError(string reason)
        {
            string resource = _resourceKey;
            var logInfo = _logInfo;
            if (logInfo == null)
            {
                return;
            }
            // The reason is Base64-encoded from UTF-8 bytes before it is placed in the request.
            reason = Base64Helper.EncodeBase64(Encoding.UTF8, reason);
            new AsyncRequestExecuter<string>()
               .ConfigureRequest(TextCustomerSrv.SaveConnectionError(new ConnectionErrorInfo(logInfo,reason,resource)))
               .UseResponseHander(res =>
               {
               })
               .Error(response =>
               {
                   LogHelper.ExceptionLog("Chat", "SaveConnectionError error!", response.ErrorException);
               })
               .Execute();
        }

        /// <summary>
        /// Writes the user name and the JSON of a message that could not be sent; if serialization
        /// throws, the exception is logged in its place.
        /// </summary>
        private void SaveNotSendMessageLog(MessageBase msg)
        {
            StringBuilder sb = new StringBuilder();
            var user = _userInfo;
            if (user != null)
            {
                sb.Append("Username : ");
                sb.Append(user.UserName);
            }
            try
            {
                sb.AppendLine(" Message send fail :");
                sb.Append(JsonHelper.SerializeObject(msg, true, false, "yyyy-MM-dd HH:mm:ss"));
                LogHelper.OperationLog("Chat", sb.ToString());
            }
            catch (Exception ex)
            {
                sb.AppendLine(" Log fail :");
                LogHelper.ExceptionLog("Chat", sb.ToString(), ex);
            }
        }

        /// <summary>
        /// Merges only the provided values into the cached config: null texts, non-positive ports
        /// and a null port flag never overwrite. Example: a response with Port 0 leaves a stored
        /// port as it is, while a different positive Port writes the config.
        /// </summary>
        private void SaveOpenfireConnectionConfig(string serviceRegion, bool? isUseSubport = null, OpenfireServerInfo info = null)
        {
            OpenfireConnectionConfig config = OpenfireConnectionConfig;

            bool isChange = false;
            if (serviceRegion != null && serviceRegion != config.ServiceRegion)
            {
                config.ServiceRegion = serviceRegion;
                isChange = true;
            }
            if (info != null)
            {
                string host = info.Host;
                if (host != null && host != config.Host)
                {
                    config.Host = host;
                    isChange = true;
                }
                string domain = info.Domain;
                if (domain != null && domain != config.Domain)
                {
                    config.Domain = domain;
                    isChange = true;
                }
                int port = info.Port;
                if (port > 0 && port != config.Port)
                {
                    config.Port = port;
                    isChange = true;
                }
                int subPort = info.SubPort;
                if (subPort > 0 && subPort != config.SubPort)
                {
                    config.SubPort = subPort;
                    isChange = true;
                }
            }
            // The HasValue test keeps a null argument from clearing a stored flag; the lifted
            // comparison then finds any real difference.
            if (isUseSubport.HasValue && isUseSubport != config.IsUseSubport)
            {
                config.IsUseSubport = isUseSubport.Value;
                isChange = true;
            }
            if (isChange)
            {
                this.OpenfireConnectionConfigSrv.Write(config);
                // Clearing the cache makes the next read load what was just written.
                _openfireConnectionConfig = null;
            }
        }

        /// <summary>
        /// Builds server info from the stored values and uses it only when at least one is present.
        /// Example: if only Port is stored, the info has Port but no Host, so Connect still fetches
        /// before connecting.
        /// </summary>
        private void LoadOpenfireConnectionConfig()
        {
            OpenfireConnectionConfig config = OpenfireConnectionConfig;

            bool isChange;
            OpenfireServerInfo info;
            string host, domain;//使用局部变量，免得重复取值
            int port, subPort;
            if (config.IsUseSubport.HasValue && config.IsUseSubport.Value == true)
            {
                _isUsingSubPort = true;
            }
            else
            {
                _isUsingSubPort = false;
            }
            isChange = false;
            info = new OpenfireServerInfo();
            host = config.Host;
            if (host != null)
            {
                info.Host = host;
                isChange = true;
            }
            domain = config.Domain;
            if (domain != null)
            {
                info.Domain = domain;
                isChange = true;
            }
            port = config.Port;
            if (port > 0)
            {
                info.Port = port;
                isChange = true;
            }
            subPort = config.SubPort;
            if (subPort > 0)
            {
                info.SubPort = subPort;
                isChange = true;
            }
            if (isChange)
            {
                MessageConst.OpenfireServerInfo = info;
                _serverInfo = info;
            }
        }

        /// <summary>
        /// Resetting the count lets a cycle stopped by the 30-attempt limit start again; the timer,
        /// new or existing, runs with a one-second interval because the count is zero.
        /// </summary>
        public void Restart()
        {
            _times = 0;
            StartReconnectionIntervalTimer();
        }

        /// <summary>
        /// With one call per failed attempt, the flip happens when _times is 2, 5, 8 and so on. The
        /// first connect and retries 1 and 2 use one port, retries 3 to 5 the other, and retry 6
        /// switches back.
        /// </summary>
        private void DoReconnection()
        {
            var user = _userInfo;
            if (!_conflict && IsReConnect)
            {
                StringBuilder sb = new StringBuilder("Do reconnection: ");
                if (user != null)
                {
                    sb.Append(user.UserId);
                    sb.Append(",");
                    sb.Append(user.UserName);
                }
                LogHelper.OperationLog("Chat", sb.ToString());
                if (!_hasSuccessConnect && (_times + 1) % 3 == 0)
                {
                    _isUsingSubPort = !_isUsingSubPort;
                }
                StartReconnectionIntervalTimer();
            }
            else
            {
                // After a conflict or DisConnect, any pending retry timer is dropped.
                DisposeReconnectIntervalTimer();
            }
        }

        private void StartReconnectionIntervalTimer()
        {
            Timer timer = _reconnectionIntervalTimer;

            if (timer == null)
            {
                // The first call creates the timer and starts it at 1 s, unless more than 30
                // attempts are counted: after the limit a later close event or check starts no
                // retry until Restart resets the count. AutoReset is false, so each retry must be
                // rearmed through DoReconnection or the connection check.
                if (_times > 30)
                {
                    return;
                }
                timer = new Timer(1000) { AutoReset = false };
                timer.Elapsed += AutoReconnectionTimer_Elapsed;
                _reconnectionIntervalTimer = timer;
                timer.Start();
            }
            else
            {
                // The interval follows attempts made: 0 to 10 give one second, 11 to 20 five
                // seconds, 21 to 30 ten seconds. Example: _times of 15 waits five seconds.
                if (_times <= 10)
                {
                    timer.Interval = 1000;
                }
                else if (_times <= 20)
                {
                    timer.Interval = 5000;
                }
                else if (_times <= 30)
                {
                    timer.Interval = 10000;
                }
                else if (_times > 30)
                {
                    return;
                }
                timer.Start();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The count rises before the synchronous Connect, so
        /// attempts that throw or fail are counted too.
        /// </summary>
        void AutoReconnectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!IsReConnect)
            {
                return;
            }
            var user = _userInfo;
            StringBuilder sb = new StringBuilder("Reconnection: ");
            if (user != null)
            {
                sb.Append(user.UserId);
                sb.Append(",");
                sb.Append(user.UserName);
            }
            // A connection that came up some other way ends this cycle without rearming the timer.
            if (IsOnline)
            {
                sb.Append(" already online stop reconnection!");
                LogHelper.OperationLog("Chat", sb.ToString());
                return;
            }
            try
            {
                _times++;
                LogHelper.OperationLog("Chat", sb.ToString());
                Connect(this._userInfo, this._resourceKey, this._priority, this._logInfo);
            }
            catch (Exception ex)
            {
                sb.Append(" fail!");
                LogHelper.ExceptionLog("Chat", sb.ToString(), ex);
            }
            finally
            {
                // From the fourth attempt on, StatusAutoReconnect is raised after every attempt.
                if (_times > 3)
                {
                    if (StatusAutoReconnect != null)
                    {
                        StatusAutoReconnect(this, new EventArgs());
                    }
                }
                // Past 30 attempts the overrun is logged each time. If there has never been a
                // login, the error is reported, both timers are dropped and ConnectionLimit is
                // raised. After an earlier login only the log entry is made, and
                // StartReconnectionIntervalTimer still refuses to rearm.
                if (_times > 30)
                {
                    sb.Append(" More than 31 times!");
                    LogHelper.ExceptionLog("Chat", sb.ToString(), string.Empty);
                    if (!_hasSuccessConnect)
                    {
                        SaveConnectionError("Reconnection more then 31 times!");
                        DisposeConnectionCheckTimer();
                        DisposeReconnectIntervalTimer();
                        ConnectionLimit?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The timer is one-shot; an existing one is rearmed with the full 11 seconds on each
        /// Connect.
        /// </summary>
        private void StartConnectionCheckTimer()
        {
            Timer timer = _connectionCheckTimer;

            if (timer == null)
            {
                timer = new Timer(11000) { AutoReset = false };
                timer.Elapsed += ConnectionCheckTimer_Elapsed;
                _connectionCheckTimer = timer;
                timer.Start();
            }
            else
            {
                timer.Interval = 11000;
                timer.Start();
            }
        }


        /// <summary>
        /// Takes the same retry path as a close when the connection is neither disabled by
        /// DisConnect nor online.
        /// </summary>
        void ConnectionCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!IsReConnect)
            {
                return;
            }
            if (IsOnline)
            {
                return;
            }
            LogHelper.OperationLog("Chat", "connection check do reconnection.");
            DoReconnection();
        }

        /// <summary>
        /// 处理消息，拆包、保存记录
        /// </summary>
        /// <param name="eSMessageType"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public void HandleMessageRecord(string content, ESMessageType eSMessageType)
        {
            // Public entry to the same handler route that incoming messages use; a type with no
            // case throws.
            IMessageHandle msgHandle = GetMessageHandle(eSMessageType);
            msgHandle.Handle(content);
        }

        /// <summary>
        /// Creates one handler per type for the life of this instance and subscribes to its five
        /// events only when it is created. Remote and Audio need a connected session: they read
        /// UserId and AccessToken from _userInfo when they are created and keep those values.
        /// </summary>
        public IMessageHandle GetMessageHandle(ESMessageType eSMessageType)
        {
            IMessageHandle msgHandle = null;

            if (_cacheHandleCol.ContainsKey(eSMessageType))
            {
                return _cacheHandleCol[eSMessageType];
            }

            switch (eSMessageType)
            {
                case ESMessageType.Announcement:
                    {
                        msgHandle = new AnnouncementMessageHandle();
                        break;
                    }
                case ESMessageType.Chat:
                    {
                        msgHandle = new ChatMessageHandle();
                        break;
                    }
                case ESMessageType.Remote:
                    {
                        msgHandle = new RemoteMessageHandle(_userInfo.UserId, _userInfo.AccessToken);
                        break;
                    }
                case ESMessageType.Image:
                    {
                        msgHandle = new ImageMessageHandle();
                        break;
                    }
                case ESMessageType.Document:
                    {
                        msgHandle = new DocMessageHandle();
                        break;
                    }
                case ESMessageType.TextService:
                    {
                        msgHandle = new TextServiceMessageHandle();
                        break;
                    }
                case ESMessageType.Audio:
                    {
                        msgHandle = new MessageHandle.AudioMessageHandle(_userInfo.UserId, _userInfo.AccessToken);
                        break;
                    }
                case ESMessageType.IssuePush:
                // Both types use the same handler class, but each is cached as its own instance.
                case ESMessageType.agreed_date:
                    {
                        msgHandle = new IssuePushMessageHandle();
                        break;
                    }
                case ESMessageType.DmpPlan:
                    {
                        msgHandle = new DmpPlanMessageHandle();
                        break;
                    }
                default:
                    // Values without a case throw here. The message callback drops values that
                    // name no member before it calls this.
                    throw new NotImplementedException("please add message handle:" + eSMessageType.ToString());
            }
            if (msgHandle != null)
            {
                _cacheHandleCol.Add(eSMessageType, msgHandle);
                msgHandle.OnIqMessage += Handle_OnIqMessage;
                msgHandle.OnMessage += Handle_OnMessage;
                msgHandle.ConfirmRequest += Handle_ConfirmRequest;
                msgHandle.BeforeHandle += Handle_BeforeHandle;
                msgHandle.SpecialHandle += Handle_SpecialHandle;
            }
            return msgHandle;
        }

        /// <summary>
        /// Routing uses the type carried in the event args: TextService, Announcement, IssuePush
        /// and DmpPlan each have their own event, and every other type goes to MessageDisplayed.
        /// </summary>
        private void Handle_OnMessage(object sender, MessageDisplayedEventArgs e)
        {
            ESMessageType type = e.ESMessageType;
            switch (type)
            {
                case ESMessageType.TextService:
                    {
                        if (TextServiceMessageDisplayed != null)
                        {
                            TextServiceMessageDisplayed(this, e);
                        }
                        break;
                    }
                case ESMessageType.Announcement:
                    {
                        if (AnnouncementMessageDisplayed != null)
                        {
                            AnnouncementMessageDisplayed(this, e);
                        }
                    }
                    break;
                case ESMessageType.IssuePush:
                    {
                        if (IssuePushMessageDisplayed != null)
                        {
                            IssuePushMessageDisplayed(this, e);
                        }
                    }
                    break;
                case ESMessageType.DmpPlan:
                    {
                        if (DmpPlanMessageDisplayed != null)
                        {
                            DmpPlanMessageDisplayed(this, e);
                        }
                        break;
                    }
                default:
                    {
                        if (MessageDisplayed != null)
                        {
                            MessageDisplayed(this, e);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Send sends the reply to the peer, Display only shows it locally, and All does both.
        /// </summary>
        private void Handle_OnIqMessage(object sender, IqMessageEventArgs e)
        {
            if (e.IqMessageStyle == IqMessageStyle.Send)
            {
                // Replies use needReconnection true, so while offline the user is asked whether to
                // reconnect.
                SendMessage(e.Data, e.ESMessageType, RequestType.Receipt, true, false);
            }
            else if (e.IqMessageStyle == IqMessageStyle.Display)
            {
                if (ReceiptMessageDisplayed != null)
                {
                    ReceiptMessageDisplayed(this, new MessageDisplayedEventArgs()
                    {
                        DisplayType = DisplayType.Sended,
                        ESMessageType = e.ESMessageType,
                        Message = e.Data,
                        IsReceipt = true,
                    });
                }
            }
            else if (e.IqMessageStyle == IqMessageStyle.All)
            {
                SendMessage(e.Data, e.ESMessageType, RequestType.Receipt, true, false);
                if (ReceiptMessageDisplayed != null)
                {
                    ReceiptMessageDisplayed(this, new MessageDisplayedEventArgs()
                    {
                        DisplayType = DisplayType.Sended,
                        ESMessageType = e.ESMessageType,
                        Message = e.Data,
                        IsReceipt = true,
                    });
                }
            }
        }

        /// <summary>
        /// The IsAudio flag alone chooses between the audio and the remote confirmation event.
        /// </summary>
        private void Handle_ConfirmRequest(object sender, ConfirmRequestEventArgs e)
        {
            if (e.IsAudio)
            {
                if (AudioConfirmRequest != null)
                {
                    AudioConfirmRequest(this, e);
                }
            }
            else
            {
                if (RemoteConfirmRequest != null)
                {
                    RemoteConfirmRequest(this, e);
                }
            }
        }

        /// <summary>
        /// Re-raises the handler's event with this service as the sender.
        /// </summary>
        private void Handle_BeforeHandle(object sender, BeforeHandleEventArgs e)
        {
            if (BeforeHandle != null)
            {
                BeforeHandle(this, e);
            }
        }

        private void Handle_SpecialHandle(object sender, SpecialEventArgs e)
        {
            if (SpecialHandle != null)
            {
                SpecialHandle(this, e);
            }
        }

        /// <summary>
        /// The field is cleared before disposal, so the next StartReconnectionIntervalTimer builds
        /// a fresh timer with a 1-second first interval, unless more than 30 attempts are counted.
        /// </summary>
        private void DisposeReconnectIntervalTimer()
        {
            Timer timer = _reconnectionIntervalTimer;
            if (timer != null)
            {
                _reconnectionIntervalTimer = null;
                timer.Elapsed -= AutoReconnectionTimer_Elapsed;
                timer.Stop();
                timer.Dispose();
            }
        }

        /// <summary>
        /// Clearing the field first means the next StartConnectionCheckTimer builds a new timer.
        /// </summary>
        private void DisposeConnectionCheckTimer()
        {
            Timer timer = _connectionCheckTimer;
            if (timer == null)
            {
                return;
            }
            _connectionCheckTimer = null;
            timer.Elapsed -= ConnectionCheckTimer_Elapsed;
            timer.Stop();
            timer.Dispose();
        }

        /// <summary>
        /// IsReConnect is cleared before the manager disconnects, so the close that follows finds
        /// DoReconnection disabled; the next Connect turns it back on.
        /// </summary>
        public void DisConnect()
        {
            IsReConnect = false;
            DisposeConnectionCheckTimer();
            DisposeReconnectIntervalTimer();
            _xmppConnectionManage.DisConnect();
        }

        /// <summary>
        /// The CN area does nothing. A null or blank id stops every cached remote service;
        /// otherwise only the service with that id is stopped.
        /// </summary>
        public void RemoteDisConnect(string id = null)
        {
            UserSession userSession = UserSession.Current;
            if (userSession.IsCNArea)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(id))
            {
                foreach (var remote in RemoteServiceManager.GetInstance().CacheRemote.Values)
                {
                    remote.Stop();
                }
            }
            else
            {
                IRemoteService remote;
                if (RemoteServiceManager.GetInstance().CacheRemote.TryGetValue(id, out remote))
                {
                    remote.Stop();
                }
            }
        }
    }
}
