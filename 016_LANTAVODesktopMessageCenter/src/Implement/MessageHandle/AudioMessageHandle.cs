/*
 * Handles one incoming voice-chat message given as JSON. It deserializes the JSON to an
 * AudioMessage, lets BeforeHandle subscribers cancel it, and then reacts according to
 * AudioMessageType. Results are published through OnIqMessage: Send style carries a reply for the
 * other party, and Display style carries a line for the local chat view. ConfirmRequest is raised
 * when the user must accept a request or a voice session must be opened. Reply and display texts
 * are looked up by key in the WPF application resources.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.MessageCenter.Entity.Message;
using LANTAVO.Desktop.RestfulService.Audio;
using LANTAVO.Desktop.RestfulService.Audio.Implement;
using System;
using System.Windows;

namespace LANTAVO.Desktop.MessageCenter.Implement.MessageHandle
{
    /// <summary>
    /// 聊天消息业务处理类
    /// </summary>
    internal class AudioMessageHandle : IMessageHandle
    {
        #region 业务处理事件

        /// <summary>
        /// 对请求的回应事件
        /// </summary>
        public event EventHandler<ConfirmRequestEventArgs> ConfirmRequest;

        #endregion

        /// <summary>
        /// 处理消息广播消息需要处理的事件
        /// </summary>
        public event EventHandler<IqMessageEventArgs> OnIqMessage;

        #region 消息通知事件

        /// <summary>
        /// 消息通知事件
        /// </summary>
        public event EventHandler<MessageDisplayedEventArgs> OnMessage;

        #endregion
        public event EventHandler<BeforeHandleEventArgs> BeforeHandle;//客服聊天消息接收前处理事件处理程序
        /// <summary>
        /// 特殊类型处理处理事件
        /// </summary>
        public event EventHandler<SpecialEventArgs> SpecialHandle;
        /// <summary>
        /// Log service called by SaveAudioStartLog and SaveAudioStopLog, always with _token as the
        /// credential.
        /// </summary>
        private IAudioLogService _audioLogSrv = new AudioLogServce();
        private string _userId;
        private string _token;
        /// <summary>
        /// Keeps the user id and the token for later log-service calls.
        /// </summary>
        public AudioMessageHandle(string userId, string token)
        {
            _userId = userId;
            _token = token;
        }

        /// <summary>
        /// 消息处理
        /// </summary>
        /// <param name="messageData"></param>
        public void Handle(string messageData)
        {
            AudioMessage msgData = JsonHelper.DeserializeJsonToObject<AudioMessage>(messageData);
            // Subscribers get the parsed message in these shared args and can set IsCancel and
            // CancelReason on them before the switch below runs.
            BeforeHandleEventArgs eventArgs = new BeforeHandleEventArgs(msgData);//处理后事件参数
            string msgFrom = msgData.FromUserId;
            //触发消息处理前事件
            if (BeforeHandle != null)
            {
                BeforeHandle(this, eventArgs);
            }

            //优先级 最小通知型 > 如下处理 > 最大：过滤型
            if (eventArgs.IsCancel == true)
            {
                //固华通知型和过滤型
                System.Text.StringBuilder eventArgsLog = new System.Text.StringBuilder("Filter Audio message id:");
                // The filter log lists the message id and the sender, then the cancel reason on
                // its own line.
                eventArgsLog.Append(msgData.MessageId);
                eventArgsLog.Append(" userId:");
                eventArgsLog.Append(msgFrom);
                eventArgsLog.AppendLine(" handle cancel.");
                eventArgsLog.Append(eventArgs.CancelReason);
                LogHelper.OperationLog("FilteredMessage", eventArgsLog.ToString());
                // A cancelled message is still answered: the sender gets a RequestRefused reply
                // with the RefuseAudio2 text, and nothing is shown locally.
                RiseSendMessage(CreateSendAudioMessage(GetMultiLanguage("RefuseAudio2"), msgData, AudioMessageType.RequestRefused));
                return;
            }

            // Each AudioMessageType gets its own reaction; any value not listed is simply shown as
            // received.
            switch (msgData.AudioMessageType)
            {
                case AudioMessageType.Request://有人向我请求语音

                    // The incoming request is displayed before the prompt so that it appears in
                    // the chat first.
                    RiseDisplayMessage(msgData);
                    ConfirmRequestEventArgs eventRequest = new ConfirmRequestEventArgs();
                    // Prompt text is the sender's content followed by the AgreeOrNot resource
                    // string; a missing resource adds nothing, because concatenating null yields
                    // the content alone.
                    eventRequest.Message = msgData.Content + GetMultiLanguage("AgreeOrNot");
                    eventRequest.Title = GetMultiLanguage("RequestAudioTitle");
                    eventRequest.ToUserId = msgData.FromUserId;
                    // IsOwner is true only for requests that arrive through the one-to-one
                    // EXCLUSIVE_TEXT source.
                    eventRequest.IsOwner = msgData.ChatSource == ChatSourceType.EXCLUSIVE_TEXT;
                    eventRequest.IsAudio = true;
                    eventRequest.AudioId = msgData.AudioId;
                    eventRequest.RoomId = msgData.RoomId;
                    // Invoked without a null check, so a ConfirmRequest subscriber must be
                    // attached. It runs synchronously, and Confirmed must be set before it returns
                    // because the reply is chosen immediately afterwards.
                    ConfirmRequest(this, eventRequest);
                    if (eventRequest.Confirmed)
                    {
                        // Accepting sends OtherAgreeAudio back to the sender and shows AgreeAudio
                        // locally; both messages keep the request's room id.
                        RiseSendMessage(CreateSendAudioMessage(GetMultiLanguage("OtherAgreeAudio"), msgData, AudioMessageType.RequestAccepted));
                        RiseDisplayMessage(CreateDisplayAudioMessage(GetMultiLanguage("AgreeAudio"), msgData, AudioMessageType.RequestAccepted));
                    }
                    else
                    {
                        // Refusing sends RefuseAudio1 back and shows RefuseAudio locally, both
                        // with type RequestRefused.
                        RiseSendMessage(CreateSendAudioMessage(GetMultiLanguage("RefuseAudio1"), msgData, AudioMessageType.RequestRefused));
                        RiseDisplayMessage(CreateDisplayAudioMessage(GetMultiLanguage("RefuseAudio"), msgData, AudioMessageType.RequestRefused));
                    }
                    break;
                // The other side refused, so the incoming message is only displayed.
                case AudioMessageType.RequestRefused://坐席拒绝我的请求
                    RiseDisplayMessage(msgData);
                    break;
                case AudioMessageType.RequestAccepted://请求已被接受 打开语音聊天
                    ConfirmRequestEventArgs eventRequestAccepted = new ConfirmRequestEventArgs();
                    // IsShow is false and IsAudio is true, which lets subscribers tell this
                    // request to open the session apart from the Request prompt.
                    eventRequestAccepted.IsShow = false;
                    eventRequestAccepted.IsAudio = true;//区分，不是视频
                    eventRequestAccepted.AudioId = msgData.AudioId;
                    eventRequestAccepted.RoomId = msgData.RoomId;
                    ConfirmRequest(this, eventRequestAccepted);
                    // Blocks the handling thread for 2000 ms after the subscriber returns. Only
                    // then is the accepted message displayed, through the args' Dispatcher, so the
                    // display event runs on that dispatcher's thread.
                    System.Threading.Thread.Sleep(2000);
                    eventRequestAccepted.Dispatcher.Invoke(new Action(() => RiseDisplayMessage(msgData)));

                    break;
                case AudioMessageType.RequestDisconnect:
                    // A disconnect shows the AudioDisconnected text in place of the sender's
                    // content.
                    RiseDisplayMessage(CreateDisplayAudioMessage(GetMultiLanguage("AudioDisconnected"), msgData, AudioMessageType.RequestDisconnect));
                    break;
                default:
                    RiseDisplayMessage(msgData);
                    break;
            }
        }

        /// <summary>
        /// Exceptions from the log service are caught and logged under the SaveAudioStartLog text,
        /// so they do not propagate.
        /// </summary>
        private void SaveAudioStartLog(AudioMessage msg)
        {
            try
            {
                _audioLogSrv.SaveAudioStartLog(_token, msg.AudioId, msg.RoomId, msg.FromUserId, msg.ToUserId);
            }
            catch (Exception ex)
            {
                LoggerUtils.Error(GetMultiLanguage("SaveAudioStartLog"), ex.Message, ex);
            }
        }

        /// <summary>
        /// Stop log needs only the audio id, and failures are caught and logged the same way.
        /// </summary>
        private void SaveAudioStopLog(AudioMessage msg)
        {
            try
            {
                _audioLogSrv.SaveAudioStopLog(_token, msg.AudioId);
            }
            catch (Exception ex)
            {
                LoggerUtils.Error(GetMultiLanguage("SaveAudioStopLog"), ex.Message, ex);
            }
        }


        /// <summary>
        /// Builds a reply by swapping the JIDs and names so it goes back to the sender. It keeps
        /// the session, room and chat source and marks the reply Readed.
        /// </summary>
        private AudioMessage CreateSendAudioMessage(string content, AudioMessage msgData, AudioMessageType type)
        {
            return new AudioMessage(msgData.SessionId)
            {
                Content = content,
                FromUserJid = msgData.ToUserJid,
                ToUserJid = msgData.FromUserJid,
                RoomId = msgData.RoomId,
                AudioMessageType = type,
                ToUserName = msgData.FromUserName,
                FromUserName = msgData.ToUserName,
                MessageStatus = MessageStatus.Readed,
                ChatSource = msgData.ChatSource
            };
        }
        /// <summary>
        /// Same fields as CreateSendAudioMessage, but keeps the original direction so the message
        /// can be shown locally as received.
        /// </summary>
        private AudioMessage CreateDisplayAudioMessage(string content, AudioMessage msgData, AudioMessageType type)
        {
            return new AudioMessage(msgData.SessionId)
            {
                Content = content,
                FromUserJid = msgData.FromUserJid,
                ToUserJid = msgData.ToUserJid,
                RoomId = msgData.RoomId,
                AudioMessageType = type,
                ToUserName = msgData.ToUserName,
                FromUserName = msgData.FromUserName,
                MessageStatus = MessageStatus.Readed,
                ChatSource = msgData.ChatSource
            };
        }

        /// <summary>
        /// /显示消息广播
        /// </summary>
        /// <param name="audioMessage"></param>
        private void RiseDisplayMessage(AudioMessage audioMessage)
        {
            //显示消息广播
            if (OnIqMessage != null)
            {
                // Display style asks the subscriber to show the message; if nobody subscribed,
                // nothing happens.
                OnIqMessage(this, new IqMessageEventArgs(audioMessage, ESMessageType.Audio, IqMessageStyle.Display));
            }
        }

        /// <summary>
        /// /发送消息广播
        /// </summary>
        /// <param name="audioMessage"></param>
        private void RiseSendMessage(AudioMessage audioMessage)
        {
            //发送消息广播
            if (OnIqMessage != null)
            {
                // Send style asks the subscriber to transmit the message to the other party.
                OnIqMessage(this, new IqMessageEventArgs(audioMessage, ESMessageType.Audio, IqMessageStyle.Send));
            }
        }

        /// <summary>
        /// 获取多语言配置
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetMultiLanguage(string key)
        {
            // Without a running WPF Application the result is the empty string; a key that is
            // missing or whose value is not a string gives null.
            Application app = System.Windows.Application.Current;
            if (app == null)
                return string.Empty;
            return app.TryFindResource(key) as string;
        }
    }
}
