/*
 * Turns remote-assistance STOMP frames into actions on the remote service. The command header
 * selects a branch, and request branches ask the local user through ConfirmRequest. Replies go out
 * as JSON through the communication center, addressed to _messageSourceId and stamped with the
 * frame's rsessionId. Ready handlers are attached before Start is called. Each private event
 * handler detaches itself after one run, so one request yields one reply and one log call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANTAVO.Desktop.Communication.DataContract;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Communication.DataContract.Remote;
using LANTAVO.Common;
using System.Windows;
using LANTAVO.Desktop.Core.Communication.Websocket;
using LANTAVO.Desktop.Core.Events;
using LANTAVO.Desktop.RestfulService.Remote;
using LANTAVO.Desktop.RestfulService.Remote.Implement;
using LANTAVO.Desktop.Domain;

namespace LANTAVO.Desktop.Communication.MessageProcessor
{
    public class RemoteMessageProcesser : IMessageProcesser
    {
        private IRemoteService _remoteService;
        private ICommunicationCenter _communicationCenter;
        private ApplicationContext _context;
        /// <summary>
        /// Holds the peer id from the last ControlRequest, RequestAccepted or TakeoverRequest
        /// frame. The handlers read it later to address replies and to fill RemoteList. NeedSupport
        /// frames leave it unchanged.
        /// </summary>
        private string _messageSourceId;
        /// <summary>
        /// Set from every frame that has a command header, so CreateHeaders and the log calls echo
        /// the most recent session id.
        /// </summary>
        public string _rsessionId;

        /// <summary>
        /// Set just before each leave-log call: "0" when the connection is peer-to-peer, "1"
        /// otherwise.
        /// </summary>
        public string _isP2P;

        #region IMessageProcesser成员

        /// <summary>
        /// 确认消息请求
        /// </summary>
        public EventHandler<ConfirmRequestEventArgs> ConfirmRequest { get; set; }

        public EventHandler<AnnouncementMessageEventArgs> AnnouncementMessage
        {
            get;
            set;
        }

        public EventHandler<ChatMessageEventArgs> ChatMessage { get; set; }

        #endregion

        public RemoteMessageProcesser(IRemoteService remoteService, ICommunicationCenter communicationCenter, ApplicationContext context)
        {
            _remoteService = remoteService;
            _communicationCenter = communicationCenter;
            _context = context;
        }

        #region IMessageProcesser Members

        /// <summary>
        /// ConfirmRequest must be assigned, because the request branches invoke it without a null
        /// check. The handler must also settle Confirmed before it returns, since the branch reads
        /// Confirmed immediately afterwards.
        /// </summary>
        public void Handle(StompFrame frame)
        {
            if (frame.Headers == null ||
               !frame.Headers.ContainsKey("command"))
            {
                return;
            }

            String cmd = frame.Headers["command"];
            // This header is read without a key check, so a frame that has a command but no
            // rsessionId throws KeyNotFoundException here.
            _rsessionId = frame.Headers["rsessionId"];
            if (cmd == null) return;


            // Parsing ignores case: "controlrequest" selects ControlRequest. An unknown name makes
            // Enum.Parse throw, and the exception leaves Handle.
            switch ((RemoteCommand)Enum.Parse(typeof(RemoteCommand), cmd, true))
            {
                case RemoteCommand.ControlRequest:
                    var requestMessage = JsonHelper.DeserializeJsonToObject<RemoteControlRequestMessage>(frame.Content);
                    // If the AgreeOrNot resource is missing, TryFindResource returns null and the
                    // prompt is the content alone.
                    ConfirmRequestEventArgs args = new ConfirmRequestEventArgs { Message = requestMessage.Content+Application.Current.TryFindResource("AgreeOrNot") };
                    ConfirmRequest(this, args);
                    _messageSourceId = requestMessage.SourceId;
                    if (args.Confirmed)
                    {
                        // Both handlers are attached before Start so they receive the Ready event.
                        // Ready sends LocalId and LocalPassword to the requester, and
                        // ControlledReady logs the session start.
                        _remoteService.Ready += Ready;
                        _remoteService.Ready += ControlledReady;
                        _remoteService.Start();            
                        _remoteService.Disconnected += ControlledDisconnected;
                        // The chat window opens only when the requester's id is not already in
                        // ChatList.
                        if (!_remoteService.ChatList.Contains(requestMessage.SourceId))
                        {
                            _remoteService.ShowChatWindow(requestMessage.SourceId, requestMessage.SourceDescription);
                        }
                    }
                    else
                    {
                        // Declined: a RequestRefused message goes back to the requester with this
                        // frame's rsessionId.
                        _communicationCenter.SendToUser(JsonHelper.SerializeObject(new RemoteRequestRefusedMessage()), CreateHeaders(RemoteCommand.RequestRefused), requestMessage.SourceId);
                    }
                    break;
                // On consent, this machine connects using the id and password from the message. No
                // Ready or Disconnected handler is attached in this branch.
                case RemoteCommand.NeedSupport:
                    var supportMessage = JsonHelper.DeserializeJsonToObject<RemoteNeedSupportMessage>(frame.Content);
                    ConfirmRequestEventArgs needSupportArgs = new ConfirmRequestEventArgs { Message = supportMessage.Content + Application.Current.TryFindResource("AgreeOrNot") };
                    ConfirmRequest(this, needSupportArgs);
                    if (needSupportArgs.Confirmed)
                    {
                        _remoteService.Start(supportMessage.RemoteId, supportMessage.Password);
                    }
                    else
                    {
                        _communicationCenter.SendToUser(JsonHelper.SerializeObject(new RemoteRequestRefusedMessage()), CreateHeaders(RemoteCommand.RequestRefused), supportMessage.SourceId);
                    }
                    break;
                case RemoteCommand.RequestAccepted:
                    LoggerUtils.Info(Application.Current.TryFindResource("RequestAcceptedMSG") as string, "");
                    var acceptedMessage = JsonHelper.DeserializeJsonToObject<RemoteRequestAcceptedMessage>(frame.Content);
                    _messageSourceId = acceptedMessage.SourceId;
                    // Blocks the thread handling this frame for 2000 ms before the handlers are
                    // attached and Start is called.
                    System.Threading.Thread.Sleep(2000);
                    _remoteService.Ready += MasterReady;
                    _remoteService.Disconnected += MasterDisconnected;
                    _remoteService.Start(acceptedMessage.RemoteId, acceptedMessage.Password);
                    break;
                // On consent, the current connection is dropped. The Disconnected handler then
                // sends that connection's RemoteId and RemotePassword to the new requester.
                case RemoteCommand.TakeoverRequest:
                    var authorityMessage = JsonHelper.DeserializeJsonToObject<RemoteTakeoverMessage>(frame.Content);
                    ConfirmRequestEventArgs authArgs = new ConfirmRequestEventArgs { Message = authorityMessage.Content + Application.Current.TryFindResource("AgreeOrNot") };
                    ConfirmRequest(this, authArgs);
                    _messageSourceId = authorityMessage.SourceId;
                    if (authArgs.Confirmed)
                    {
                        _remoteService.Disconnected += Disconnected;
                        _remoteService.Disconnect();                
                    }
                    else
                    {
                        _communicationCenter.SendToUser(JsonHelper.SerializeObject(new RemoteRequestRefusedMessage()), CreateHeaders(RemoteCommand.RequestRefused), authorityMessage.SourceId);
                    }
                    break;
                // A refusal only updates _rsessionId; nothing else happens.
                case RemoteCommand.RequestRefused:

                    break;
            }
        }

        /// <summary>
        /// 被控端断开
        /// </summary>
        private void ControlledDisconnected(object sender, EventArgs e)
        {

            LoggerUtils.Info("ControlledDisconnected begin", "");

            try
            {
                
                _isP2P=_remoteService.IsP2P? "0":"1";
                // Wait(5000) blocks this handler for at most five seconds. A timeout just
                // continues, while a faulted task throws an AggregateException, which the catch
                // logs.
                var t = _remoteLogSrv.SaveRemoteLeaveLog(_context.AccessToken, _rsessionId, _isP2P);
                LoggerUtils.Info("ControlledDisconnected end", "");
                t.Wait(5000);
            }
            catch (Exception ex)
            {
                LoggerUtils.Error(Application.Current.TryFindResource("SaveControlledRemoteLeaveLog") as string, ex.Message, ex);
            }
            // Removal comes after the catch, so the handler runs once even when logging fails.
            this._remoteService.Disconnected -= ControlledDisconnected;
        }

        /// <summary>
        /// 被控端准备好
        /// </summary>
        private void ControlledReady(object sender, EventArgs e)
        {
            // Adds the controller's id, stored by the ControlRequest branch.
            this._remoteService.RemoteList.Add(_messageSourceId);

            try
            {
                var t = _remoteLogSrv.SaveControlledRemoteLog(_context.AccessToken, _rsessionId, _context.UserId, _remoteService.LocalId);
                t.Wait(5000);
            }
            catch (Exception ex)
            {
                LoggerUtils.Error(Application.Current.TryFindResource("SaveControlledRemoteLog") as string, ex.Message, ex);
            }
            this._remoteService.Ready -= ControlledReady;
        }

        /// <summary>
        /// 主控端准备好
        /// </summary>
        private void MasterReady(object sender, EventArgs e)
        {
            this._remoteService.RemoteList.Add(_messageSourceId);

            LoggerUtils.Info("MasterReady begin", "");

            try
            {
                var t = _remoteLogSrv.SaveMasterRemoteLog(_context.AccessToken, _rsessionId,_context.UserId, _remoteService.LocalId);
                LoggerUtils.Info("MasterReady end", "");
                t.Wait(5000);
            }
            catch (Exception ex)
            {
                LoggerUtils.Error(Application.Current.TryFindResource("SaveMasterRemoteLog") as string, ex.Message, ex);
            }
            this._remoteService.Ready -= MasterReady;
        }

        /// <summary>
        /// 主控端断开
        /// </summary>
        private void MasterDisconnected(object sender, EventArgs e)
        {

            LoggerUtils.Info("MasterDisconnected begin", "");

            try
            {
                // Example: IsP2P true stores "0", false stores "1".
                _isP2P = _remoteService.IsP2P ? "0" : "1";

                //远程结束
                var t=_remoteLogSrv.SaveRemoteLeaveLog(_context.AccessToken, _rsessionId, _isP2P);

                LoggerUtils.Info("MasterDisconnected end", "");
                t.Wait(5000);
            }
            catch (Exception ex)
            {
                LoggerUtils.Error(Application.Current.TryFindResource("SaveMasterRemoteLeaveLog") as string, ex.Message, ex);
            }
            this._remoteService.Disconnected -= MasterDisconnected;
        }

        /// <summary>
        /// 断开
        /// </summary>
        private void Disconnected(object sender, EventArgs e)
        {
            // Sends RequestAccepted with the service's RemoteId and RemotePassword and with our
            // user id as SourceId. The taker's RequestAccepted branch then connects with those
            // values.
            this._communicationCenter.SendToUser(JsonHelper.SerializeObject(new RemoteRequestAcceptedMessage { NeedPassword = true, RemoteId = this._remoteService.RemoteId, Password = this._remoteService.RemotePassword, SourceId = this._context.UserId }), CreateHeaders(RemoteCommand.RequestAccepted), _messageSourceId);
            this._remoteService.Disconnected -= Disconnected;
        }

        /// <summary>
        /// 准备好
        /// </summary>
        private void Ready(object sender, EventArgs e)
        {
            // Once the service is ready, sends LocalId and LocalPassword so the requester's
            // RequestAccepted branch can start a connection to this machine. The requester stores
            // SourceId as its own _messageSourceId.
            this._communicationCenter.SendToUser(JsonHelper.SerializeObject(new RemoteRequestAcceptedMessage { NeedPassword = true, RemoteId = this._remoteService.LocalId, Password = this._remoteService.LocalPassword, SourceId = this._context.UserId }), CreateHeaders(RemoteCommand.RequestAccepted), _messageSourceId);
            this._remoteService.Ready -= Ready;

        }

        private Dictionary<string, string> CreateHeaders(RemoteCommand command)
        {
            // Example: RequestRefused yields messageType "Remote", command "RequestRefused" and
            // the current frame's rsessionId.
            return new Dictionary<string, string>() { { "messageType", "Remote" }, { "command", command.ToString() },{"rsessionId",this._rsessionId}};
        }

        #endregion


        /// <summary>
        /// Created with each processor instance; every log call above goes through it.
        /// </summary>
        private IRemoteLogService _remoteLogSrv = new RemoteLogService();
    }
}
