/*
 * Turns incoming JSON remote-assistance messages into UI events and drives the remote tool for
 * both sides of a session: the side being controlled and the side doing the controlling. Handle
 * parses a message, lets BeforeHandle veto it, then acts on its RemoteCommand: it asks the UI
 * through ConfirmRequest, starts the tool, or raises OnIqMessage to show a message or send a
 * reply. The message that started a session is cached per IRemoteService. The tool's Ready,
 * Connected and Disconnected callbacks read that cache later, to write server logs and send
 * follow-up replies. SaftyRemoveCache ends this shared state by removing the entry and detaching
 * the callbacks.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Remote;
using LANTAVO.Desktop.RestfulService.Remote;
using LANTAVO.Desktop.RestfulService.Remote.Implement;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// 对远程消息的处理
    /// </summary>
    internal class RemoteMessageHandle : IMessageHandle
    {
        const int GETIDCOUNTLIMIT = 5;
        /// <summary>
        /// Number of start attempts on the controlling side outside the CN area; with 5, four
        /// failures are retried and the fifth is shown to the user.
        /// </summary>
        const int CONNECTCOUNTLIMIT = 5;

        /// <summary>
        /// 类初始化。
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="token"></param>
        public RemoteMessageHandle(string userId, string token)
        {
            // Both values are kept for the lifetime of the handler; the tool callbacks do nothing
            // when the user id is null, and the token is passed to every remote log call.
            _myUserId = userId;
            _token = token;
        }

        /// <summary>
        /// 标记当前用户消息id
        /// </summary>
        private string _myUserId;

        /// <summary>
        /// 远程日志记录服务。
        /// </summary>
        private IRemoteLogService _remoteLogSrv = new RemoteLogService();

        /// <summary>
        /// 系统用户token
        /// </summary>
        private string _token;

        /// <summary>
        /// 消息缓存，键为远程服务，值为远程消息
        /// </summary>
        private ConcurrentDictionary<IRemoteService, RemoteMessage> _cacheRemoteMsg;

        /// <summary>
        /// 远程消息缓存
        /// </summary>
        private ConcurrentDictionary<IRemoteService, RemoteMessage> CacheRemoteMsg
        {
            // Creates the cache on first access, so callers never see null even before any message
            // is handled.
            get
            {
                // Reads and writes go through the ConcurrentDictionary because Handle, the
                // background worker's completion callback and the remote tool callbacks can all
                // touch the cache.
                _cacheRemoteMsg = _cacheRemoteMsg ?? new ConcurrentDictionary<IRemoteService, RemoteMessage>();
                return _cacheRemoteMsg;
            }
        }

        /// <summary>
        /// 在获取远程消息前触发
        /// </summary>
        public event EventHandler<BeforeHandleEventArgs> BeforeHandle;

        /// <summary>
        /// Raised to get a decision and UI context for a request; the subscriber fills in
        /// Confirmed, Dispatcher and ParentWindow, which this class reads straight after the call
        /// returns.
        /// </summary>
        public event EventHandler<ConfirmRequestEventArgs> ConfirmRequest;

        /// <summary>
        /// Carries both kinds of outgoing message: Display for local chat history, Send for replies
        /// to the peer; see RiseDisplayMessage and RiseSendMessage.
        /// </summary>
        public event EventHandler<IqMessageEventArgs> OnIqMessage;

        /// <summary>
        /// Declared here but never raised by this class.
        /// </summary>
        public event EventHandler<MessageDisplayedEventArgs> OnMessage;

        /// <summary>
        /// Raised only through CreateAndRiseSpecialHandle, with a type string and the cached
        /// RemoteMessage under the key "remoteMessage".
        /// </summary>
        public event EventHandler<SpecialEventArgs> SpecialHandle;

        /// <summary>
        /// Entry point for one serialized RemoteMessage. The sender's user id selects the
        /// IRemoteService, so each peer has its own tool instance and cache entry.
        /// </summary>
        public void Handle(string messageData)
        {
            // Read once here and passed on to the start methods, so one message uses one area
            // setting from start to finish.
            bool isCNArea = UserSession.Current.IsCNArea;
            RemoteMessage msgData = JsonHelper.DeserializeJsonToObject<RemoteMessage>(messageData, false);
            string userId = msgData.FromUserId;

            // Subscribers can cancel handling and say whether a refusal should still be sent back
            // to the peer.
            BeforeHandleEventArgs args = new BeforeHandleEventArgs(msgData);
            BeforeHandle?.Invoke(this, args);
            if (args.IsCancel)
            {
                var stb = new StringBuilder("Filter remote message id:");
                stb.Append(msgData.MessageId);
                stb.Append(" userId:");
                stb.Append(userId);
                stb.AppendLine(" handle cancel.");
                stb.Append(args.CancelReason);
                LogHelper.OperationLog("FilteredMessage", stb.ToString());

                // A refusal is never answered with another refusal, so two clients that both
                // filter each other cannot bounce RequestRefused messages back and forth.
                if (msgData.RemoteCommand == RemoteCommand.RequestRefused
                    || !args.NeedSendBackMessage)
                    return;

                string content;
                string displayMessageCode;

                // Requests from the MIS_REMOTE source get a "log in first" text; every other
                // source gets the plain refusal text.
                if (msgData.ChatSource == ChatSourceType.MIS_REMOTE)
                {
                    displayMessageCode = "PleaseLoginLantavoFirst";
                    content = GetMultiLanguage(displayMessageCode);
                }
                else
                {
                    displayMessageCode = "RefuseRemote2";
                    content = GetMultiLanguage(displayMessageCode);
                }
                // The DisplayMessageCode is sent along with the localized text, so the receiver
                // can show the text in its own language (see GetCurrentLanguageContent).
                RiseSendMessage(CreateSendRemoteMessage(content, msgData, RemoteCommand.RequestRefused, displayMessageCode));
                return;
            }

            // The service is looked up before the switch and used by every branch, including the
            // ones that only display.
            var remoteService = RemoteServiceManager.GetInstance().GetRemoteService(userId);
            switch (msgData.RemoteCommand)
            {
                // 邀请
                case RemoteCommand.ControlRequest:
                    // A non-null Worker means a start for this peer is already running in the
                    // background worker, so a repeated invitation is only logged.
                    if (remoteService.Worker != null)
                    {
                        LogHelper.OperationLog("FilteredMessage", userId + " remote service starting.");
                        return;
                    }

                    // The invitation is cached before the tool starts, because ControlledReady and
                    // ControlledConnected find it by service and do nothing if it is missing.
                    CacheRemoteMsg.AddOrUpdate(remoteService, msgData, (k, v) => msgData);

                    RiseDisplayMessage(msgData);

                    // 发送事件，在UI进行处理
                    ConfirmRequestEventArgs controlRequestArgs = new ConfirmRequestEventArgs();
                    // Example: sender "Alice" with a DisplayMessageCode that resolves gives
                    // "Alice" + localized request text + the "AgreeOrNot" question.
                    controlRequestArgs.Message = GetCurrentLanguageContent(msgData, true) + GetMultiLanguage("AgreeOrNot");
                    controlRequestArgs.Title = GetMultiLanguage("RemoteRequest");
                    controlRequestArgs.ToUserId = msgData.FromUserId;
                    controlRequestArgs.IsNobody = false;
                    // The EXCLUSIVE_TEXT chat source marks the request as coming from the owner.
                    controlRequestArgs.IsOwner = msgData.ChatSource == ChatSourceType.EXCLUSIVE_TEXT;

                    // Runs synchronously; Confirmed and the dispatcher are read right after it
                    // returns, so the subscriber must decide before returning.
                    ConfirmRequest(this, controlRequestArgs);
                    // On accept, the acceptance reply is not sent here; ControlledReady sends it
                    // once the local tool reports Ready and has a LocalId.
                    if (controlRequestArgs.Confirmed)
                        StartControlledRemoteCore(
                            controlRequestArgs.Dispatcher,
                            controlRequestArgs.ParentWindow,
                            msgData,
                            remoteService,
                            isCNArea);
                    else
                    {
                        // On decline, the peer gets "RefuseRemote1" while the local history shows
                        // the separate "RefuseRemote" text.
                        string displayMessageCode = "RefuseRemote1";
                        RiseSendMessage(CreateSendRemoteMessage(GetMultiLanguage(displayMessageCode), msgData, RemoteCommand.RequestRefused, displayMessageCode));
                        RiseDisplayMessage(CreateDisplayRemoteMessage(GetMultiLanguage("RefuseRemote"), msgData, RemoteCommand.RequestRefused));
                    }
                    break;

                // 有远程操障
                case RemoteCommand.NoBody:
                    // Same duplicate-start guard as for ControlRequest.
                    if (remoteService.Worker != null)
                    {
                        LogHelper.OperationLog("FilteredMessage", userId + " remote service starting.");
                        return;
                    }

                    CacheRemoteMsg.AddOrUpdate(remoteService, msgData, (k, v) => msgData);

                    RiseDisplayMessage(msgData);

                    // This request carries a RemoteCode for the UI to check. A declined or failed
                    // check is answered with the RemoteCodeError texts, not the ordinary refusal.
                    ConfirmRequestEventArgs noBodyRequestArgs = new ConfirmRequestEventArgs();
                    noBodyRequestArgs.Message = GetCurrentLanguageContent(msgData, true);
                    noBodyRequestArgs.IsNobody = true;
                    noBodyRequestArgs.RemoteCode = msgData.RemoteCode;
                    noBodyRequestArgs.ToUserId = msgData.FromUserId;
                    // IsOwner is always true on this path, unlike ControlRequest, where it depends
                    // on the chat source.
                    noBodyRequestArgs.IsOwner = true;

                    ConfirmRequest(this, noBodyRequestArgs);
                    if (noBodyRequestArgs.Confirmed)
                        StartControlledRemoteCore(noBodyRequestArgs.Dispatcher, noBodyRequestArgs.ParentWindow, msgData, remoteService, isCNArea);
                    else
                    {
                        string displayMessageCode = "RemoteCodeError";
                        var sendRemoteMes = CreateSendRemoteMessage(GetMultiLanguage(displayMessageCode), msgData, RemoteCommand.RequestRefused, displayMessageCode);
                        RiseSendMessage(sendRemoteMes);
                        RiseDisplayMessage(CreateDisplayRemoteMessage(GetMultiLanguage("RemoteCodeError2"), msgData, RemoteCommand.RequestRefused));
                    }
                    break;

                // 拒绝
                case RemoteCommand.RequestRefused:
                    RiseDisplayMessage(msgData);

                    // The cache is cleared only while no session is connected, so a late refusal
                    // cannot tear down a live session's state.
                    if (!remoteService.IsConnected)
                    {
                        RemoteMessage m;
                        SaftyRemoveCache(remoteService, out m);

                        // Only CN-area MIS_REMOTE messages raise SpecialHandle; for any other
                        // message this call does nothing.
                        ProcessMisRemoteRequest(msgData, "MISRemoteRefused");
                    }
                    break;

                // 接受
                case RemoteCommand.RequestAccepted:
                    // The cached acceptance is what MasterReady and MasterConnected look up later.
                    CacheRemoteMsg.AddOrUpdate(remoteService, msgData, (k, v) => msgData);
                    LoggerUtils.Info(GetMultiLanguage("RequestAcceptedMSG"), "");
                    // With IsShow false, ConfirmRequest is used only to obtain a Dispatcher, not
                    // to ask the user.
                    ConfirmRequestEventArgs acceptedArgs = new ConfirmRequestEventArgs();
                    acceptedArgs.IsShow = false;
                    ConfirmRequest(this, acceptedArgs);

                    // Blocks the handling thread for two seconds before the controlling tool is
                    // started.
                    Thread.Sleep(2000);
                    // msgData here is the peer's acceptance, built by CreateSendRemoteMessage on
                    // their side, so RemoteId and Password are the peer's LocalId and
                    // LocalPassword.
                    StartMasterRemoteCore(acceptedArgs.Dispatcher, msgData, remoteService, isCNArea);
                    break;

                // 断开
                case RemoteCommand.RequestDisconnect:
                    // Stop is called only on a connected service; the disconnect text is displayed
                    // either way.
                    if (remoteService.IsConnected) remoteService.Stop();
                    RiseDisplayMessage(msgData);
                    break;

                // 需要远程支援
                case RemoteCommand.NeedSupport:
                    // NeedSupport and TakeoverRequest are accepted and ignored: no cache entry,
                    // nothing shown.
                    break;

                // 转交远程操控权限
                case RemoteCommand.TakeoverRequest:
                    break;

                default:
                    // Any other command is cached and shown as is, replacing any earlier message
                    // for the same peer.
                    CacheRemoteMsg.AddOrUpdate(remoteService, msgData, (k, v) => msgData);
                    RiseDisplayMessage(msgData);
                    break;
            }
        }

        /// <summary>
        /// Gate for SpecialHandle: it is raised only in the CN area, for a non-null message from
        /// the MIS_REMOTE source; otherwise nothing happens.
        /// </summary>
        private void ProcessMisRemoteRequest(RemoteMessage mes, string type)
        {
            if (!UserSession.Current.IsCNArea) return;
            if (mes == null) return;
            if (mes.ChatSource != ChatSourceType.MIS_REMOTE) return;

            CreateAndRiseSpecialHandle(type, mes);
        }

        /// <summary>
        /// The dictionary is given capacity 1 because it holds exactly one entry.
        /// </summary>
        private void CreateAndRiseSpecialHandle(string type, RemoteMessage mes)
        {
            var param = new System.Collections.Generic.Dictionary<string, object>(1);
            param.Add("remoteMessage", mes);

            SpecialHandle?.Invoke(this, new SpecialEventArgs(type, param));
        }

        /// <summary>
        /// Starts the tool on the controlled side. Outside the CN area the start runs in a
        /// BackgroundWorker with a progress window, and the peer is told if it fails or is
        /// cancelled.
        /// </summary>
        private void StartControlledRemoteCore(Dispatcher dispatcher, Window parentWindow, RemoteMessage msgData,
            IRemoteService remoteService, bool isCNArea)
        {
            // Removing each handler before adding it keeps exactly one subscription, even when a
            // peer sends several requests for the same service.
            remoteService.Ready -= ControlledReady;
            remoteService.Ready += ControlledReady;

            remoteService.Connected -= ControlledConnected;
            remoteService.Connected += ControlledConnected;

            remoteService.Disconnected -= ControlledDisconnected;
            remoteService.Disconnected += ControlledDisconnected;

            // The dispatcher comes from the ConfirmRequest subscriber; Invoke blocks until this
            // block has set up the worker, but the start itself runs on the worker thread.
            dispatcher.Invoke(new Action(() =>
            {
                // 中国区专用测试
                if (isCNArea)
                {
                    // In the CN area the tool starts once, directly on the dispatcher thread, with
                    // no retry or progress window; start errors propagate to the caller of Handle.
                    remoteService.Start();
                    return;
                }

                // Cancellation must be supported because the progress window is given the worker,
                // and cancelling surfaces as OperationCanceledException from Start.
                var worker = new BackgroundWorker() { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
                worker.DoWork += (s, e) =>
                {
                    // 启动重试次数
                    int startCount = 5;

                    dispatcher.Invoke(new Action(() =>   // 为让Worker随ProgressWindow销毁而设为null
                    {
                        remoteService.Worker = worker;
                        var progressWin = new ExecuteProgressWindow(worker, parentWindow, GetMultiLanguage("RemoteToolStart"), true, true);
                        progressWin.Show();
                    }));

                    // Five attempts in all: failures at counts 5, 4, 3 and 2 retry, and a failure
                    // at 1 is rethrown, which makes e.Error non-null in RunWorkerCompleted.
                    while (startCount > 0)
                    {
                        try
                        {
                            // A successful Start falls through to the break; Ready, Connected and
                            // Disconnected then come from the service through the handlers
                            // attached above.
                            remoteService.Start();
                        }
                        catch (OperationCanceledException)
                        { e.Cancel = true; }
                        catch
                        {
                            // Retries follow at once with no delay between attempts.
                            if (startCount > 1)
                            {
                                startCount--;
                                continue;
                            }
                            else throw;
                        }

                        // Also reached after OperationCanceledException, so a cancel stops
                        // retrying and RunWorkerCompleted sees Cancelled.
                        break;
                    }
                };

                // 进度条远程工具.Start后的状态返回
                worker.RunWorkerCompleted += (s, e) =>
                {
                    try
                    {
                        // Cancelled is checked first; when neither Cancelled nor Error is set, the
                        // start worked and nothing else is done here.
                        if (e.Cancelled)
                        {
                            // 回复“拒绝远程邀请-取消”
                            RiseSendMessage(CreateSendRemoteMessage(GetMultiLanguage("SendRefuseRemoteByCancel"), msgData, RemoteCommand.RequestRefused));
                            RiseDisplayMessage(CreateDisplayRemoteMessage(GetMultiLanguage("RefuseRemoteByCancel"), msgData, RemoteCommand.RequestRefused));

                            SaftyRemoveCache(remoteService, out msgData);

                            return;
                        }

                        // A start error makes the peer get a refusal, removes the cache entry, and
                        // then shows the exception message to the local user.
                        Exception ex = e.Error;
                        if (ex != null)
                        {
                            // 回复“拒绝远程邀请-中断”
                            RiseSendMessage(CreateSendRemoteMessage(GetMultiLanguage("SendRefuseRemoteByFail"), msgData, RemoteCommand.RequestRefused));
                            RiseDisplayMessage(CreateDisplayRemoteMessage(GetMultiLanguage("RefuseRemoteByFail"), msgData, RemoteCommand.RequestRefused));

                            SaftyRemoveCache(remoteService, out msgData);

                            ScpMessageBox.Show(ex.Message, MessageBoxImage.Asterisk);
                        }
                    }
                    finally
                    {
                        // Clearing Worker in finally lets Handle accept new requests for this peer
                        // after any outcome.
                        remoteService.Worker = null;
                        worker.Dispose();   // 正确造作BackgroundWorker生命周期，防止和"托管外的代码"继续产生交互导致无法结束的问题
                    }
                };

                worker.RunWorkerAsync(remoteService);
            }));
        }

        /// <summary>
        /// Starts the tool on the controlling side with the peer's id and password from the
        /// acceptance, then shows the acceptance in chat history.
        /// </summary>
        private void StartMasterRemoteCore(Dispatcher dispatcher, RemoteMessage msgData, IRemoteService remoteService, bool isCNArea)
        {
            // 订阅控制方远程工具已启动事件
            remoteService.Ready -= MasterReady;
            remoteService.Ready += MasterReady;

            // 订阅控制方远程工具已连接事件
            remoteService.Connected -= MasterConnected;
            remoteService.Connected += MasterConnected;

            // 订阅控制方远程工具已关闭事件
            remoteService.Disconnected -= MasterDisconnected;
            remoteService.Disconnected += MasterDisconnected;

            // Unlike the controlled side, both paths here run on the dispatcher thread, including
            // the retry loop.
            dispatcher.Invoke(new Action(() =>
            {
                // 中国区专用测试
                if (isCNArea)
                {
                    try
                    {
                        // In the CN area there is a single attempt, and any exception propagates
                        // out of Invoke to Handle.
                        remoteService.Start(msgData.RemoteId, msgData.Password);
                    }
                    catch
                    {
                        throw;
                    }
                }
                else
                {
                    // 重连次数
                    int connectCount = CONNECTCOUNTLIMIT;

                    // Five attempts in all, with no delay; see CONNECTCOUNTLIMIT.
                    while (connectCount > 0)
                    {
                        try
                        {
                            var pwd = msgData.RemoteId;
                            remoteService.Start(pwd, msgData.Password);
                        }
                        catch (Exception e)
                        {
                            // A failure is only shown after the last attempt; earlier failures are
                            // discarded.
                            if (connectCount > 1)
                            {
                                connectCount--;
                                continue;
                            }
                            else
                            {
                                // Returning here skips the final RiseDisplayMessage, so a failed
                                // connect leaves no acceptance entry in history.
                                ScpMessageBox.Show(e.Message, MessageBoxImage.Asterisk);
                                return;
                            }
                        }
                        break;
                    }
                }

                // 更新界面显示
                RiseDisplayMessage(msgData);
            }));
        }

        /// <summary>
        /// Builds a reply to the peer: From and To jids and names are swapped relative to msgData,
        /// while session ids, chat source and machine name are copied.
        /// </summary>
        private RemoteMessage CreateSendRemoteMessage(string content, RemoteMessage msgData, RemoteCommand type, string displayMessageCode = "")
        {
            var sendRemoteMes = new RemoteMessage(msgData.SessionId)
            {
                Content = content,
                DisplayMessageCode = displayMessageCode,
                FromUserJid = msgData.ToUserJid,
                ToUserJid = msgData.FromUserJid,
                RsessionId = msgData.RsessionId,
                RemoteCommand = type
            };
            // The local tool for the original sender supplies RemoteId; this is how the peer
            // learns which id to connect to.
            var service = RemoteServiceManager.GetInstance().GetRemoteService(msgData.FromUserId);
            sendRemoteMes.RemoteId = service.LocalId;
            // The local password is included only in acceptance replies; refusals and disconnects
            // carry the id without it.
            if (type == RemoteCommand.RequestAccepted)
                sendRemoteMes.Password = service.LocalPassword;
            sendRemoteMes.NeedPassword = true;
            sendRemoteMes.MachineName = msgData.MachineName;
            sendRemoteMes.ToUserName = msgData.FromUserName;
            sendRemoteMes.FromUserName = msgData.ToUserName;
            sendRemoteMes.MessageStatus = MessageStatus.Readed;
            sendRemoteMes.ChatSource = msgData.ChatSource;
            sendRemoteMes.ChatSourceId = msgData.ChatSourceId;

            return sendRemoteMes;
        }

        /// <summary>
        /// Builds a local history entry: direction and names are kept as in msgData, and the local
        /// id and password are always attached.
        /// </summary>
        private RemoteMessage CreateDisplayRemoteMessage(string content, RemoteMessage msgData, RemoteCommand type)
        {
            var showRemoteMes = new RemoteMessage(msgData.SessionId)
            {
                Content = content,
                FromUserJid = msgData.FromUserJid,
                ToUserJid = msgData.ToUserJid,
                RsessionId = msgData.RsessionId,
                RemoteCommand = type
            };
            // Looked up by the original sender's user id, the same key Handle uses, so it is the
            // same service instance.
            var service = RemoteServiceManager.GetInstance().GetRemoteService(msgData.FromUserId);
            showRemoteMes.RemoteId = service.LocalId;
            showRemoteMes.Password = service.LocalPassword;
            showRemoteMes.NeedPassword = true;
            showRemoteMes.MachineName = msgData.MachineName;
            showRemoteMes.ToUserName = msgData.ToUserName;
            showRemoteMes.FromUserName = msgData.FromUserName;
            showRemoteMes.MessageStatus = MessageStatus.Readed;
            showRemoteMes.ChatSource = msgData.ChatSource;
            showRemoteMes.ChatSourceId = msgData.ChatSourceId;

            return showRemoteMes;
        }

        /// <summary>
        /// Display and Send differ only in IqMessageStyle; both go through OnIqMessage and do
        /// nothing when it has no subscribers.
        /// </summary>
        private void RiseDisplayMessage(RemoteMessage remoteMessage)
        {
            OnIqMessage?.Invoke(this, new IqMessageEventArgs(remoteMessage, ESMessageType.Remote, IqMessageStyle.Display));
        }

        private void RiseSendMessage(RemoteMessage remoteMessage)
        {
            OnIqMessage?.Invoke(this, new IqMessageEventArgs(remoteMessage, ESMessageType.Remote, IqMessageStyle.Send));
        }

        /// <summary>
        /// Runs when the controlled side's tool is ready. It logs the session on the server and
        /// then sends the acceptance that carries LocalId and LocalPassword.
        /// </summary>
        private void ControlledReady(object sender, EventArgs e)
        {
            // Every tool callback returns early when there is no current user id; the subscription
            // then stays in place.
            if (_myUserId == null) return;

            if (!(sender is IRemoteService remoteService))
            {
                LogHelper.ExceptionLog("RemoteMessageHandler", "sender not derived to IRemoteService", new StackTrace().ToString());
                return;
            }

            RemoteMessage remoteMes;
            // Without a cached message there is no session to report, for example after
            // SaftyRemoveCache has run.
            if (!CacheRemoteMsg.TryGetValue(remoteService, out remoteMes))
            {
                return;
            }

            try
            {
                // A logging failure is written to the local log and does not stop the acceptance
                // from being sent.
                _remoteLogSrv.SaveControlledRemoteLog(_token, remoteMes.RsessionId, _myUserId, remoteService.LocalId);
            }
            catch (Exception ex)
            {
                LoggerUtils.Error(GetMultiLanguage("SaveControlledRemoteLog"), ex.Message, ex);
            }
            // This reply is what the peer receives as RequestAccepted, and its Handle then starts
            // the controlling tool with these credentials.
            RiseSendMessage(CreateSendRemoteMessage(GetMultiLanguage("OtherAgreeRemote"), remoteMes, RemoteCommand.RequestAccepted));
            RiseDisplayMessage(CreateDisplayRemoteMessage(GetMultiLanguage("AgreeRemote"), remoteMes, RemoteCommand.RequestAccepted));
            // Each handler detaches itself after it has run once, so the same service is not acted
            // on twice for one session.
            remoteService.Ready -= ControlledReady;
        }

        /// <summary>
        /// Controlling-side counterpart of ControlledReady: it only writes the server log and sends
        /// no message.
        /// </summary>
        private void MasterReady(object sender, EventArgs e)
        {
            if (_myUserId == null) return;

            if (!(sender is IRemoteService remoteService))
            {
                LogHelper.ExceptionLog("RemoteMessageHandler", "sender not derived to IRemoteService", new StackTrace().ToString());
                return;
            }

            RemoteMessage remoteMes;
            if (!CacheRemoteMsg.TryGetValue(remoteService, out remoteMes))
            {
                return;
            }

            try
            {
                _remoteLogSrv.SaveMasterRemoteLog(_token, remoteMes.RsessionId, _myUserId, remoteService.LocalId);
            }
            catch (Exception ex)
            {
                LoggerUtils.Error(GetMultiLanguage("SaveMasterRemoteLog"), ex.Message, ex);
            }

            // Detached only after a cached message was found; an early return leaves the handler
            // subscribed for the next Ready.
            remoteService.Ready -= MasterReady;
        }

        /// <summary>
        /// Its only effect is the CN-area MIS_REMOTE special event; MasterConnected does the same
        /// for the controlling side.
        /// </summary>
        private void ControlledConnected(object sender, EventArgs e)
        {
            if (_myUserId == null) return;

            if (!(sender is IRemoteService remoteService))
            {
                LogHelper.ExceptionLog("RemoteMessageHandler", "sender not derived to IRemoteService", new StackTrace().ToString());
                return;
            }

            RemoteMessage remoteMes;
            if (!CacheRemoteMsg.TryGetValue(remoteService, out remoteMes))
            {
                return;
            }

            // The type string tells SpecialHandle subscribers which side connected.
            ProcessMisRemoteRequest(remoteMes, "MISRemoteControlledConnected");
            // Detached only after a cached message was found, matching the Ready handlers.
            remoteService.Connected -= ControlledConnected;
        }

        private void MasterConnected(object sender, EventArgs e)
        {
            if (_myUserId == null) return;

            if (!(sender is IRemoteService remoteService))
            {
                LogHelper.ExceptionLog("RemoteMessageHandler", "sender not derived to IRemoteService", new StackTrace().ToString());
                return;
            }

            RemoteMessage remoteMes;
            if (!CacheRemoteMsg.TryGetValue(remoteService, out remoteMes))
            {
                return;
            }

            ProcessMisRemoteRequest(remoteMes, "MISRemoteMasterConnected");
            remoteService.Connected -= MasterConnected;
        }

        /// <summary>
        /// Ends a controlled session. Removing the cache entry first means a second Disconnected
        /// for the same session finds nothing and returns at once.
        /// </summary>
        private void ControlledDisconnected(object sender, EventArgs e)
        {
            if (_myUserId == null) return;

            if (!(sender is IRemoteService remoteService))
            {
                LogHelper.ExceptionLog("RemoteMessageHandler", "sender not derived to IRemoteService", new StackTrace().ToString());
                return;
            }

            RemoteMessage remoteMes;
            // SaftyRemoveCache also detaches all handlers if the service is no longer connected.
            if (!SaftyRemoveCache(remoteService, out remoteMes)) return;

            ProcessMisRemoteRequest(remoteMes, "MISRemoteControlledDisconnected");
            // Outside the CN area the peer is also told the connection ended; in the CN area only
            // the local history gets the entry.
            if (!UserSession.Current.IsCNArea)
            {
                RiseSendMessage(CreateSendRemoteMessage(GetMultiLanguage("EndConnection"), remoteMes, RemoteCommand.RequestDisconnect));
            }
            RiseDisplayMessage(CreateDisplayRemoteMessage(GetMultiLanguage("Disconnected"), remoteMes, RemoteCommand.RequestDisconnect));

            try
            {
                // Example: a peer-to-peer session sends "0", and a session that is not
                // peer-to-peer sends "1".
                var p2p = remoteService.IsP2P ? "0" : "1";
                _remoteLogSrv.SaveRemoteLeaveLog(_token, remoteMes.RsessionId, p2p);
            }
            catch (Exception ex)
            {
                LoggerUtils.Error(GetMultiLanguage("SaveControlledRemoteLeaveLog"), ex.Message, ex);
            }

            // Detached explicitly, because SaftyRemoveCache leaves the handlers in place while
            // IsConnected is still true.
            remoteService.Disconnected -= ControlledDisconnected;
        }

        /// <summary>
        /// Same sequence as ControlledDisconnected for the controlling side; the two differ only in
        /// the special-event type and the log resource key.
        /// </summary>
        private void MasterDisconnected(object sender, EventArgs e)
        {
            if (_myUserId == null) return;

            if (!(sender is IRemoteService remoteService))
            {
                LogHelper.ExceptionLog("RemoteMessageHandler", "sender not derived to IRemoteService", new StackTrace().ToString());
                return;
            }

            RemoteMessage remoteMes;
            if (!SaftyRemoveCache(remoteService, out remoteMes)) return;

            ProcessMisRemoteRequest(remoteMes, "MISRemoteMasterDisconnected");
            if (!UserSession.Current.IsCNArea)
            {
                RiseSendMessage(CreateSendRemoteMessage(GetMultiLanguage("EndConnection"), remoteMes, RemoteCommand.RequestDisconnect));
            }
            RiseDisplayMessage(CreateDisplayRemoteMessage(GetMultiLanguage("Disconnected"), remoteMes, RemoteCommand.RequestDisconnect));

            try
            {
                var p2p = remoteService.IsP2P ? "0" : "1";
                _remoteLogSrv.SaveRemoteLeaveLog(_token, remoteMes.RsessionId, p2p);
            }
            catch (Exception ex)
            {
                LoggerUtils.Error(GetMultiLanguage("SaveMasterRemoteLeaveLog"), ex.Message, ex);
            }

            remoteService.Disconnected -= MasterDisconnected;
        }

        /// <summary>
        /// Picks the text to show for a message: the localized text for its DisplayMessageCode, or
        /// the raw Content when that code is blank or does not resolve.
        /// </summary>
        private string GetCurrentLanguageContent(RemoteMessage remoteMessage, bool prefixFromUserName = false)
        {
            if (remoteMessage == null)
                return string.Empty;

            // resourceKey is reused to hold the localized text once the lookup below succeeds.
            var resourceKey = remoteMessage.DisplayMessageCode;
            // Example: code "RefuseRemote2" with a string resource gives that resource text; an
            // unknown code gives null from GetMultiLanguage, so Content is returned instead.
            if (string.IsNullOrWhiteSpace(resourceKey)
                || string.IsNullOrWhiteSpace(resourceKey = GetMultiLanguage(resourceKey)))
                return remoteMessage.Content;

            // The name is put directly in front of the text with no separator.
            return prefixFromUserName ? remoteMessage.FromUserName + resourceKey : resourceKey;
        }

        /// <summary>
        /// Looks up a string resource in the application's resources.
        /// </summary>
        private string GetMultiLanguage(string key)
        {
            var app = Application.Current;
            // Without a running WPF Application, every lookup gives an empty string.
            if (app == null) return string.Empty;

            // Gives null when the key is missing or the resource is not a string, so callers may
            // receive null.
            return app.TryFindResource(key) as string;
        }

        /// <summary>
        /// Returns false and changes nothing when no message is cached for the service; otherwise
        /// it hands back the removed message.
        /// </summary>
        private bool SaftyRemoveCache(IRemoteService remoteService, out RemoteMessage msgData)
        {
            if (!CacheRemoteMsg.TryRemove(remoteService, out msgData)) return false;

            // The six handlers are detached only when the tool is not connected, so the
            // Disconnected handlers of a live session can still fire; they then detach themselves.
            if (!remoteService.IsConnected)
            {
                remoteService.Ready -= MasterReady;
                remoteService.Ready -= ControlledReady;

                remoteService.Connected -= MasterConnected;
                remoteService.Connected -= ControlledConnected;

                remoteService.Disconnected -= MasterDisconnected;
                remoteService.Disconnected -= ControlledDisconnected;
            }

            // True means this caller removed the entry, and the Disconnected handlers rely on this
            // so that only one of them sends the end-of-session replies.
            return true;
        }
    }
}
