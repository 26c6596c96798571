/*
 * Wraps one agsXMPP client connection for the chat feature. The constructor sets the connection
 * options and subscribes to the library's events. Presence, message and iq events, received socket
 * data, socket errors, login and close are re-raised on this class's own events. Connect first
 * makes sure the user is registered on the chat server: it reads a persisted flag from one of two
 * shell configs, chosen by the session key. If the flag is not set, it checks for or creates the
 * user through the REST API and saves the flag. It then sets host, port, JID parts and an optional
 * proxy, and opens the connection. On login, each stream id is recorded with its user id. On
 * close, that map is used to ignore streams that belong to an earlier user. The Send methods build
 * chat-type messages with custom child tags.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Common.Model;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.MessageCenter
{
    public class XmppConnectionManage
    {
        /// <summary>
        /// The single connection configured in the constructor, reused by every Connect, DisConnect
        /// and Send call.
        /// </summary>
        private agsXMPP.XmppClientConnection _xmppClientConnection;

        /// <summary>
        /// The session from the latest Connect call. XmppCon_OnClose compares its UserId with the
        /// user recorded for the closing stream.
        /// </summary>
        private UserSession _userInfo;

        /// <summary>
        /// User id of the last Open that did not throw. Together with IsConnection it lets Connect
        /// skip a repeat login; DisConnect resets it to empty.
        /// </summary>
        private string _currentLoginUser;

        /// <summary>
        /// Holds the config object last read, so Connect can set IsRegisterOf on that same object
        /// and write it back.
        /// </summary>
        private ShellConfig config;

        private ZentelixShellConfig zentelixConfig;

        /// <summary>
        /// Maps a stream id to the user id it logged in with. Entries are added on login and
        /// removed on close; TryAdd keeps the first entry if a stream id comes up twice.
        /// </summary>
        private ConcurrentDictionary<string, string> _cacheStreamIdMap = new ConcurrentDictionary<string, string>();

        private IShellConfigService shellconfigService = new ShellConfigService();

        private IZentelixShellConfigService zentelixShellconfigService = new ZentelixShellConfigService();

        public XmppConnectionManage()
        {
            _xmppClientConnection = new agsXMPP.XmppClientConnection();
            _xmppClientConnection.KeepAlive = true;
            _xmppClientConnection.KeepAliveInterval = 10;
            _xmppClientConnection.UseSSL = false;
            // With automatic resolution off, the library does not look up the server address
            // itself, which is why Connect sets ConnectServer from serverInfo.Host.
            _xmppClientConnection.AutoResolveConnectServer = false;
            _xmppClientConnection.UseCompression = false;
            _xmppClientConnection.EnableCapabilities = true;
            _xmppClientConnection.ClientVersion = "1.0";
            _xmppClientConnection.Capabilities.Node = "http://www.ag-software.de/miniclient/caps";
            _xmppClientConnection.SocketConnectionType = agsXMPP.Net.SocketConnectionType.Direct;

            _xmppClientConnection.OnReadXml += XmppCon_OnReadXml;
            _xmppClientConnection.OnWriteXml += XmppCon_OnWriteXml;

            _xmppClientConnection.OnRosterStart += XmppCon_OnRosterStart;
            _xmppClientConnection.OnRosterEnd += XmppCon_OnRosterEnd;
            _xmppClientConnection.OnRosterItem += XmppCon_OnRosterItem;

            _xmppClientConnection.OnAgentStart += XmppCon_OnAgentStart;
            _xmppClientConnection.OnAgentEnd += XmppCon_OnAgentEnd;
            _xmppClientConnection.OnAgentItem += XmppCon_OnAgentItem;

            _xmppClientConnection.OnLogin += XmppCon_OnLogin;
            _xmppClientConnection.OnClose += XmppCon_OnClose;
            _xmppClientConnection.OnError += XmppCon_OnError;

            _xmppClientConnection.OnPresence += XmppCon_OnPresence;
            _xmppClientConnection.OnMessage += XmppCon_OnMessage;
            _xmppClientConnection.OnIq += XmppCon_OnIq;
            _xmppClientConnection.OnAuthError += new agsXMPP.XmppElementHandler(XmppCon_OnAuthError);
            _xmppClientConnection.OnSocketError += XmppCon_OnSocketError;
            _xmppClientConnection.OnStreamError += XmppCon_OnStreamError;
            _xmppClientConnection.OnReadSocketData += Socket_OnReceive;
            _xmppClientConnection.OnWriteSocketData += Socket_OnSend;
            _xmppClientConnection.ClientSocket.OnValidateCertificate += Socket_OnValidateCertificate;

            _xmppClientConnection.OnXmppConnectionStateChanged += XmppCon_OnXmppConnectionStateChanged;
            _xmppClientConnection.OnSaslStart += XmppCon_OnSaslStart;
        }

        private void XmppCon_OnStreamError(object sender, agsXMPP.Xml.Dom.Element e)
        {
            agsXMPP.LogHelperXMPP.ExceptionLog(TextChatLogHead.Chat, "xmppConnect stream error", e != null ? e.ToString() : string.Empty);
        }

        public event EventHandler OnSocketError;

        /// <summary>
        /// Re-raises with the exception as the sender and empty EventArgs, so subscribers must cast
        /// the sender to read the error.
        /// </summary>
        private void XmppCon_OnSocketError(object sender, Exception ex)
        {
            agsXMPP.LogHelperXMPP.ExceptionLog(TextChatLogHead.Chat, "Openfire socket connect fail!", ex);
            if (OnSocketError != null)
            {
                OnSocketError(ex, new System.EventArgs());
            }
        }

        private void XmppCon_OnSaslStart(object sender, agsXMPP.Sasl.SaslEventArgs args)
        {
        }

        private void XmppCon_OnReadXml(object sender, string xml)
        {
        }

        private void XmppCon_OnWriteXml(object sender, string xml)
        {
        }

        private void XmppCon_OnRosterStart(object sender)
        {
        }

        private void XmppCon_OnRosterEnd(object sender)
        {
        }

        private void XmppCon_OnRosterItem(object sender, agsXMPP.protocol.iq.roster.RosterItem item)
        {
        }

        private void XmppCon_OnAgentStart(object sender)
        {
        }

        private void XmppCon_OnAgentEnd(object sender)
        {
        }

        private void XmppCon_OnAgentItem(object sender, agsXMPP.protocol.iq.agent.Agent agent)
        {
        }

        /// <summary>
        /// The config is chosen with the same session-key test that Connect uses. The flag is
        /// written only when it was set, which avoids a needless write. Once it is cleared, the
        /// next Connect goes back to checking or registering the user through the API.
        /// </summary>
        private void XmppCon_OnAuthError(object sender, agsXMPP.Xml.Dom.Element e)
        {
            //验证失败是因为已注册状态失效,重置固化注册状态
            if (UserSession.SessionKey.Equals(StringConstants.LANTAVO_SESSION_ZENTELIX, StringComparison.InvariantCulture))
            {
                zentelixConfig = zentelixShellconfigService.Read();
                if (zentelixConfig.IsRegisterOf)
                {
                    zentelixConfig.IsRegisterOf = false;
                    zentelixShellconfigService.Write(zentelixConfig);
                }
            }
            else
            {
                config = shellconfigService.Read();
                if (config.IsRegisterOf)
                {
                    config.IsRegisterOf = false;
                    shellconfigService.Write(config);
                }
            }
            LogHelper.ExceptionLog(TextChatLogHead.Chat, " xmppConnect auth error", string.Empty);
        }

        private void XmppCon_OnError(object sender, Exception ex)
        {
            agsXMPP.LogHelperXMPP.ExceptionLog(TextChatLogHead.Chat, "xmppConnect error", ex);
        }

        private bool Socket_OnValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when the platform reported no policy errors. A name
            // mismatch or an untrusted chain makes the connection reject it.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        public event agsXMPP.Net.BaseSocket.OnSocketDataHandler OnSocketDataReceived;

        private void Socket_OnReceive(object sender, byte[] data, int count)
        {
            if (OnSocketDataReceived != null)
            {
                OnSocketDataReceived(this, data, count);
            }
        }

        private void Socket_OnSend(object sender, byte[] data, int count)
        {
        }

        private void XmppCon_OnXmppConnectionStateChanged(object sender, agsXMPP.XmppConnectionState state)
        {
        }

        public event agsXMPP.protocol.client.PresenceHandler OnPresence;

        private void XmppCon_OnPresence(object sender, agsXMPP.protocol.client.Presence pres)
        {
            if (OnPresence != null)
                OnPresence(sender, pres);
        }

        public event agsXMPP.protocol.client.IqHandler OnIq;

        private void XmppCon_OnIq(object sender, agsXMPP.protocol.client.IQ iq)
        {
            // A ping iq is answered by sending a single space on the stream, and the same iq is
            // still passed on to OnIq subscribers afterwards.
            if (iq.HasTag("ping"))
            {
                _xmppClientConnection.Send(" ");
                agsXMPP.LogHelperXMPP.OperationLog(TextChatLogHead.Chat, "Got and send ping.");
            }
            if (OnIq != null)
                OnIq(sender, iq);
        }

        public event agsXMPP.protocol.client.MessageHandler OnMessage;

        private void XmppCon_OnMessage(object sender, agsXMPP.protocol.client.Message msg)
        {
            if (OnMessage != null)
                OnMessage(sender, msg);
        }

        /// <summary>
        /// Set true on login and false on close and in DisConnect. Connect reads it to decide
        /// whether the user is already online.
        /// </summary>
        public bool IsConnection { get; set; }

        public event EventHandler<agsXMPP.ConnectSessionArgs> OnClose;

        public event EventHandler<agsXMPP.ConnectSessionArgs> OnLogin;

        private void XmppCon_OnLogin(object sender, agsXMPP.ConnectSessionArgs e)
        {
            // Records which user opened this stream, so XmppCon_OnClose can tell a stale stream
            // from the current one.
            _cacheStreamIdMap.TryAdd(e.StreamId, e.UserId);

            // Set before OnLogin is raised, so its handlers already see IsConnection as true.
            IsConnection = true;
            agsXMPP.XmppClientConnection client = sender as agsXMPP.XmppClientConnection;
            StringBuilder strb = new StringBuilder();
            if (client != null)
            {
                strb.Append("Openfire ");
                strb.Append(client.Username);
                strb.Append(" ResourceKey ");
                strb.Append(client.Resource);
                strb.Append(" on line.");
            }
            else
            {
                strb.Append("Openfire on line.");
            }
            agsXMPP.LogHelperXMPP.OperationLog(TextChatLogHead.Chat, strb.ToString());
            if (OnLogin != null)
            {
                // Raised with this manager as the sender, whereas the presence, message and iq
                // events forward the library's sender.
                OnLogin(this, e);
            }
        }

        private void XmppCon_OnClose(object sender, agsXMPP.ConnectSessionArgs e)
        {
            // Cleared first, so IsConnection becomes false even when the close is then treated as
            // stale and not reported.
            IsConnection = false;
            agsXMPP.XmppClientConnection client = sender as agsXMPP.XmppClientConnection;
            StringBuilder strb = new StringBuilder();

            var userSession = _userInfo;
            var streamId = e.StreamId;
            string oldUserId;
            // Example: stream S logged in as user "A", then a later Connect set _userInfo to "B".
            // When S closes, the map yields "A", which differs from "B", so the close is only
            // logged and OnClose is not raised. If the stream id is not in the map, or no session
            // is stored, the close is reported normally.
            if (userSession != null && _cacheStreamIdMap.TryRemove(streamId, out oldUserId))
            {
                var userId = userSession.UserId;
                if (userId != oldUserId)
                {
                    strb.Append("Openfire ");
                    strb.Append(userId);
                    strb.Append(" off line ");
                    strb.AppendLine(" not doing!");

                    strb.Append("Stream id:");
                    strb.Append(streamId);
                    strb.Append(" old userId:");
                    strb.Append(oldUserId);
                    strb.Append(" current userId:");
                    strb.Append(userId);

                    agsXMPP.LogHelperXMPP.OperationLog(TextChatLogHead.Chat, strb.ToString());
                    return;
                }
            }

            if (client != null)
            {
                strb.Append("Openfire ");
                strb.Append(client.Username);
                strb.Append(" ResourceKey ");
                strb.Append(client.Resource);
                strb.Append(" off line.");
            }
            else
            {
                strb.Append("Openfire off line.");
            }
            agsXMPP.LogHelperXMPP.OperationLog(TextChatLogHead.Chat, strb.ToString());

            if (OnClose != null)
            {
                OnClose(this, e);
            }
        }

        /// <summary>
        /// Returns false for a null serverInfo, when registration can't be confirmed, or when this
        /// user is already online. Returns true once Open returns, while the login itself arrives
        /// later through OnLogin. Exceptions from Open are logged and rethrown. A null session only
        /// skips the log entry below; the later read of session.UserId needs it to be non-null.
        /// </summary>
        public bool Connect(OpenfireServerInfo serverInfo, UserSession session, string resourceKey, int priority,bool isUsingSubPort = false, ProxyInfo proxyInfo=null)
        {
            if (serverInfo == null)
            {
                return false;
            }

            if (session != null)
            {
                var strb=new StringBuilder();
                strb.Append("Method:Connect,UserSession:");
                strb.Append(session.UserId);
                strb.Append(",");
                strb.Append(session.UserName);
                strb.Append(",");
                strb.Append(resourceKey);
                LogHelper.OperationLog(TextChatLogHead.Chat, strb.ToString());
            }
            // Stored before registration so that the close handler compares against this session
            // even if Connect returns early.
            _userInfo = session;

            bool isRegister = false;
            #region 获取聊天注册状态
            // The config read here is kept in its field so that the registration branch below can
            // write it back with the flag set.
            if (UserSession.SessionKey.Equals(StringConstants.LANTAVO_SESSION_ZENTELIX, StringComparison.InvariantCulture))
            {
                zentelixConfig = zentelixShellconfigService.Read();
                isRegister = zentelixConfig.IsRegisterOf;
            }
            else
            {
                config = shellconfigService.Read();
                isRegister = config.IsRegisterOf;
            }
            #endregion
            string userId = session.UserId;

            // Only when the persisted flag is false: an existing user counts as registered;
            // otherwise the user is created from the session's id, name and mail. Either success
            // saves the flag, so later Connects skip both API calls. A blank user id counts as
            // existing, because CheckUserIsExist returns true for it.
            if (!isRegister)
            {
                isRegister = CheckUserIsExist(userId);
                if (!isRegister)
                {
                    UserEntity userInfo = new UserEntity { Username = userId, Name = session.UserName, Email = session.UserMail, Password = userId };

                    isRegister = RegisterUser(userId, userInfo);
                }
                if (isRegister)
                {
                    if (UserSession.SessionKey.Equals(StringConstants.LANTAVO_SESSION_ZENTELIX,
                        StringComparison.InvariantCulture))
                    {
                        zentelixConfig.IsRegisterOf = true;
                        zentelixShellconfigService.Write(zentelixConfig);
                    }
                    else
                    {
                        config.IsRegisterOf = true;
                        shellconfigService.Write(config);
                    }
                }
            }

            // Still unregistered, so the method returns before any connection property is changed.
            if (!isRegister)
            {
                return false;
            }

            // The JID is built as user@domain/resource, and its Server, User and Resource parts
            // are copied onto the connection below.
            agsXMPP.Jid myjid = new agsXMPP.Jid(userId, serverInfo.Domain, resourceKey);

            _xmppClientConnection.ConnectServer = serverInfo.Host;
            // Example: with isUsingSubPort true the connection uses serverInfo.SubPort and logs
            // it; otherwise it uses serverInfo.Port.
            if(isUsingSubPort)
            {
                var textPort = serverInfo.SubPort;
                _xmppClientConnection.Port = textPort;
                LogHelper.OperationLog("XmppConnectionManage", "Connect use subport :" + textPort);
            }
            else
            {
                _xmppClientConnection.Port = serverInfo.Port;
            }
            _xmppClientConnection.Server = myjid.Server;
            _xmppClientConnection.Username = myjid.User;
            _xmppClientConnection.Password = userId;
            _xmppClientConnection.Resource = myjid.Resource;
            _xmppClientConnection.Priority = priority;
            if (proxyInfo != null)
            {
                _xmppClientConnection.ProxyInfo = new agsXMPP.ProxyInfo(proxyInfo.Uri.DnsSafeHost,
                                                                proxyInfo.Uri.Port,
                                                                proxyInfo.UserName,
                                                                proxyInfo.Password,
                                                                proxyInfo.Domain);
            }

            // This check runs after host, port, credentials and proxy have been updated. A skipped
            // repeat login returns false, the same value as a failure, and is told apart only by
            // the log entry.
            if (IsConnection && userId.Equals(_currentLoginUser))
            {
                agsXMPP.LogHelperXMPP.OperationLog(TextChatLogHead.Chat, "Already online is not doing login.");
                return false;
            }
            try
            {
                _xmppClientConnection.Open();
                // Set only after Open returns without throwing, so a failed attempt leaves the
                // previous user id in place.
                _currentLoginUser = userId;
                return true;
            }
            catch (Exception ex)
            {
                agsXMPP.LogHelperXMPP.ExceptionLog(TextChatLogHead.Chat,
                    Application.Current.TryFindResource(StringConstants.ConnectFailed) as string, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Closes the connection and resets both login markers, so a following Connect for the same
        /// user will open again.
        /// </summary>
        public void DisConnect()
        {
            _xmppClientConnection.Close();
            IsConnection = false;
            _currentLoginUser = string.Empty;
        }

        private IOpenfireApiService _openfireApiSrv;

        /// <summary>
        /// Created on first use and shared by CheckUserIsExist and RegisterUser.
        /// </summary>
        private IOpenfireApiService OpenfireApiSrv
        {
            get
            {
                if (_openfireApiSrv == null)
                {
                    _openfireApiSrv = new OpenfireApiService();
                }
                return _openfireApiSrv;
            }
        }

        /// <summary>
        /// Starts as true, and a blank id returns true without any request. A null response or a
        /// code other than "200" gives false. Otherwise the result is true only when the returned
        /// Username matches userId exactly, compared ordinally and case-sensitively. Every error
        /// path ends with false.
        /// </summary>
        public bool CheckUserIsExist(string userId)
        {
            bool result = true;

            if (string.IsNullOrWhiteSpace(userId))
            {
                return result;
            }

            new WPF.Utility.AsyncRequestExecuter<UserEntity>()
                .ConfigureRequest(OpenfireApiSrv.CheckUserIsExist(userId))
                .UseResponseHander((res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(TextChatLogHead.Chat, userId + " check user is exist fail, response is empty.", new System.Diagnostics.StackTrace().ToString());
                        result = false;
                        return;
                    }
                    var code = res.Code;
                    if ("200" != code)
                    {
                        LogHelper.ExceptionLog(TextChatLogHead.Chat, userId + " check user is exist fail, code is " + code, res.ErrMsg);
                        result = false;
                        return;
                    }

                    result = userId == res.Username;
                })
                .Error((response) =>
                {
                    if(response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    {
                        result = false;
                    }
                    var strb = new System.Text.StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        strb.AppendLine(exception.ToString());
                    }
                    strb.Append(response.Content);

                    string exMsg;
                    // Uses the analysed message from the error helper when it can produce one,
                    // otherwise a generic "check user is exist error." text.
                    if (!RestfulService.ResponseErrorHelper.TryAnalysisGeneralError(response, out exMsg, userId + " check user is exist "))
                    {
                        exMsg = userId + " check user is exist error.";
                    }
                    LogHelper.ExceptionLog(TextChatLogHead.Chat, exMsg, strb.ToString());
                    result = false;
                })
                .ExecuteSynch(true)
                ;
            return result;
        }

        /// <summary>
        /// Success means an empty or whitespace response body; any other body is logged and gives
        /// false.
        /// </summary>
        public bool RegisterUser(string userId, UserEntity userInfo)
        {
            bool result = true;

            new WPF.Utility.AsyncRequestExecuter<string>()
                .ConfigureRequest(OpenfireApiSrv.RegeisterChatUser(userId, userInfo))
                .UseResponseHander((res) =>
                {
                    if (!string.IsNullOrWhiteSpace(res))
                    {
                        LogHelper.ExceptionLog(TextChatLogHead.Chat, userId + " register user fail, response is not empty.", res);
                        result = false;
                        return;
                    }
                })
                .Error((response) =>
                {
                    if (response == null)
                    {
                        LogHelper.ExceptionLog(TextChatLogHead.Chat, userId + " register user error, response is empty.", new System.Diagnostics.StackTrace().ToString());
                        result = false;
                        return;
                    }
                    // A 201 Created response reaching the error callback counts as success and
                    // leaves result true.
                    if (response.StatusCode == System.Net.HttpStatusCode.Created)
                    {
                        return;
                    }
                    var strb = new System.Text.StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        strb.AppendLine(exception.ToString());
                    }
                    strb.Append(response.Content);

                    string exMsg;
                    // The analysed error message falls back to a generic "register user error."
                    // text when the helper can't produce one.
                    if (!RestfulService.ResponseErrorHelper.TryAnalysisGeneralError(response, out exMsg, userId + " register user exist "))
                    {
                        exMsg = userId + " register user error.";
                    }
                    LogHelper.ExceptionLog(TextChatLogHead.Chat, exMsg, strb.ToString());
                    result = false;
                })
                .ExecuteSynch(true)
                ;
            return result;
        }

        public void ChangeResource(string resourceKey)
        {
            // Only updates the resource property of the connection; no stanza is sent here.
            _xmppClientConnection.Resource = resourceKey;
        }

        /// <summary>
        /// Sends the text as the body unchanged. The subject and request child tags carry the enum
        /// names, and the caller supplies the id and the recipient.
        /// </summary>
        public void Send(string message, ESMessageType type, string toUserJid, string messageId, RequestType requestType)
        {
            try
            {
                agsXMPP.protocol.client.Message msg = new agsXMPP.protocol.client.Message();
                msg.AddTag("subject", type.ToString());
                msg.AddTag("request", requestType.ToString());
                msg.Id = messageId;
                msg.Type = agsXMPP.protocol.client.MessageType.chat;
                msg.To = toUserJid;
                msg.Body = message;
                _xmppClientConnection.Send(msg);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds a sessionId tag and takes the id and recipient from the message itself. The whole
        /// message is serialized as JSON, with dates formatted to milliseconds.
        /// </summary>
        public void Send(MessageBase message, ESMessageType type, RequestType requestType)
        {
            try
            {
                agsXMPP.protocol.client.Message msg = new agsXMPP.protocol.client.Message();
                msg.AddTag("subject", type.ToString());
                msg.AddTag("request", requestType.ToString());
                msg.AddTag("sessionId", message.SessionId);
                msg.Id = message.MessageId;
                msg.Type = agsXMPP.protocol.client.MessageType.chat;
                msg.To = message.ToUserJid;
                msg.Body = LANTAVO.Common.JsonHelper.SerializeObject(message, true, false, "yyyy-MM-dd HH:mm:ss.fff");
                _xmppClientConnection.Send(msg);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Has no subject tag and gets a fresh GUID as its id. The changedTime tag uses invariant
        /// culture with slashes and milliseconds, while the JSON body's date format stops at
        /// seconds.
        /// </summary>
        public void SendStatusReceipt(StatusMessage messageData, RequestType requestType)
        {
            try
            {
                agsXMPP.protocol.client.Message msg = new agsXMPP.protocol.client.Message();
                msg.AddTag("request", requestType.ToString());
                msg.AddTag("messageId", messageData.MessageId);
                msg.AddTag("messageStatus", messageData.MessageStatus.ToString());
                msg.AddTag("changedUser", messageData.ChangedUser);
                msg.AddTag("changedTime", messageData.ChangedTime.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                msg.Type = agsXMPP.protocol.client.MessageType.chat;
                msg.Id = Guid.NewGuid().ToString();
                msg.To = messageData.ToUserJid;
                msg.Body = LANTAVO.Common.JsonHelper.SerializeObject(messageData, true, false, "yyyy-MM-dd HH:mm:ss");
                _xmppClientConnection.Send(msg);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

}
