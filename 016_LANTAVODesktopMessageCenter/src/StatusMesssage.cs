/*
 * A status update about a message. It holds the message id, new status, the user who changed it
 * and when, plus the sender and receiver JIDs. SendTime is taken from the cloud time service's Now
 * rather than LocalNow. ToUserId and FromUserId parse a new agsXMPP Jid on every read, with no
 * cache. StatusMessageEventArgs carries one StatusMessage to event handlers.
 */
using System;
using Newtonsoft.Json;
using LANTAVO.Desktop.RestfulService;
using agsXMPP;
using System.ComponentModel;
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 消息状态
    /// </summary>
    public class StatusMessage
    {
        [JsonIgnore]
        private EsCloudDateTimeService _esClientDateTimeSrv;
        private string toUser;
        private string fromUser;

        [JsonIgnore]
        private EsCloudDateTimeService EsClientDateTimeSrv
        {
            get
            {
                if (_esClientDateTimeSrv == null)
                {
                    _esClientDateTimeSrv = EsCloudDateTimeService.Instence();
                }
                return _esClientDateTimeSrv;
            }
        }

        public StatusMessage()
        {        
            // Set to the cloud time service's Now when the object is created. Deserialisation can
            // then replace it.
            this.SendTime = this.EsClientDateTimeSrv.Now;
        }
        /// <summary>
        /// 消息ID
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// 状态Time
        /// </summary>
        [Description("状态时间，前端目前不显示，因此不须标记TimeZoneTransferConverter")]
        public DateTime SendTime { get; set; }

        /// <summary>
        /// 接收方JID
        /// </summary>
        public string ToUserJid
        {
            get
            {
                return toUser;
            }
            set
            {
                toUser = value;
            }
        }
        /// <summary>
        /// 接收方ID
        /// </summary>
        [JsonIgnore]
        public string ToUserId
        {
            get
            {
                // Builds a new Jid from ToUserJid on each read and returns its user part.
                return new Jid(ToUserJid).User;
            }
        }

        /// <summary>
        /// 发送方JID
        /// </summary>
        public string FromUserJid
        {
            get
            {
                return fromUser;
            }
            set
            {
                fromUser = value;
            }
        }
        /// <summary>
        /// 发送方ID
        /// </summary>
        [JsonIgnore]
        public string FromUserId
        {
            get
            {
                return new Jid(FromUserJid).User;
            }
        }

        /// <summary>
        /// 消息状态
        /// </summary>
        public MessageStatus MessageStatus { get; set; }

        /// <summary>
        /// 改变状态的用户
        /// </summary>
        public string ChangedUser { get; set; }

        /// <summary>
        /// 改变状态的时间
        /// </summary>
        [Description("改变状态的时间，前端目前不显示，因此不须标记TimeZoneTransferConverter")]
        public DateTime ChangedTime { get; set; }
       
    }

    /// <summary>
    /// Wraps a single StatusMessage so it can be passed to standard EventHandler-style events.
    /// </summary>
    public class StatusMessageEventArgs : EventArgs
    {
        public StatusMessageEventArgs(StatusMessage msgData)
        {
            MsgData = msgData;
        }

        public StatusMessage MsgData { get; set; }
    }
}
