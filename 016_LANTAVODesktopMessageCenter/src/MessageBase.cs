/*
 * The base chat message, serialised with Newtonsoft.Json. A new message gets a fresh GUID as its
 * MessageId and a SendTime from the cloud time service's LocalNow. Sender and receiver JIDs are
 * kept as strings and parsed on demand into agsXMPP Jid objects. Each parsed Jid is cached until
 * its string changes, and its user and resource parts are exposed through properties left out of
 * JSON. MessageStatus raises MessageStatusChanged only when the value really changes. MessageConst
 * holds shared constants and a lazily created OpenfireServerInfo.
 */
using System;
using Newtonsoft.Json;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.Core;
using agsXMPP;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 消息
    /// </summary>
    public class MessageBase
    {
        /// <summary>
        /// Fetched from EsCloudDateTimeService.Instence() the first time EsClientDateTimeSrv is
        /// read.
        /// </summary>
        [JsonIgnore]
        private EsCloudDateTimeService _esClientDateTimeSrv;
        private string _toUserJid;
        private string _fromUserJid;
        /// <summary>
        /// Parsed form of ToUserJid. It is cleared when ToUserJid changes and rebuilt on the next
        /// read.
        /// </summary>
        private Jid _currentToUserJid;
        /// <summary>
        /// Parsed form of FromUserJid, kept under the same rule as the receiver cache.
        /// </summary>
        private Jid _currentFromUserJid;
        private MessageStatus messageStatus;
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
        /// <summary>
        /// Reachable only through the sessionId constructor, so every message gets an id and send
        /// time before its SessionId is set.
        /// </summary>
        private MessageBase()
        {
            this.MessageId = Guid.NewGuid().ToString();                 
            // Uses LocalNow, whereas StatusMessage stamps its SendTime with Now.
            this.SendTime = this.EsClientDateTimeSrv.LocalNow;
        }
        public MessageBase(string sessionId)
            : this()
        {
            this.SessionId = sessionId;
        }
        /// <summary>
        /// 消息组ID
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// 聊天记录ID
        /// </summary>
        public string ImRecordId { get; set; }

        /// <summary>
        /// 发送时间       
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime SendTime { get; set; }

        /// <summary>
        /// 接收方JID
        /// </summary>
        public string ToUserJid
        {
            get
            {
                return _toUserJid;
            }
            set
            {
                string oldVal = this._toUserJid;
                this._toUserJid = value;
                // The cache is dropped only when the new string differs. Setting the same JID
                // again keeps the parsed Jid.
                if (oldVal != value && this._currentToUserJid != null)
                {
                    this._currentToUserJid = null;
                }
            }
        }

        [JsonIgnore]
        private Jid CurrentToUserJid
        {
            get
            {
                Jid currentToUserJid = this._currentToUserJid;
                if (currentToUserJid == null)
                {
                    // Parses the current string. For example, "user@host/desktop" gives User
                    // "user" and Resource "desktop".
                    this._currentToUserJid = currentToUserJid = new Jid(this.ToUserJid);                              
                }
                return currentToUserJid;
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
                // Reads through CurrentToUserJid, so the JID string is parsed at most once until
                // it changes.
                return CurrentToUserJid.User;
            }
        }

        /// <summary>
        /// 接收方Resource Key
        /// </summary>
        [JsonIgnore]
        public string ToUserResourceKey
        {
            get
            {
                return CurrentToUserJid.Resource;
            }
        }

        /// <summary>
        /// 接收方
        /// </summary>
        public string ToUserName { get; set; }

        /// <summary>
        /// 发送方JID
        /// </summary>
        public string FromUserJid
        {
            get
            {
                return _fromUserJid;
            }
            set
            {
                string oldVal = _fromUserJid;
                _fromUserJid = value;
                // Follows the same rule as ToUserJid: only a changed value drops the parsed sender
                // Jid.
                if (oldVal != value && this._currentFromUserJid != null)
                {
                    this._currentFromUserJid = null;
                }
            }
        }

        /// <summary>
        /// 发送方
        /// </summary>
        public string FromUserName { get; set; }

        [JsonIgnore]
        private Jid CurrentFromUserJid
        {
            get
            {
                Jid currentFromUserJid = this._currentFromUserJid;
                if (currentFromUserJid == null)
                {
                    this._currentFromUserJid = currentFromUserJid = new Jid(this.FromUserJid);
                }
                return currentFromUserJid;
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
                return CurrentFromUserJid.User;
            }
        }

        /// <summary>
        /// 发送方Resource key
        /// </summary>
        [JsonIgnore]
        public string FromUserResourceKey
        {
            get
            {
                return CurrentFromUserJid.Resource;
            }
        }

        /// <summary>
        /// 消息ID
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// 消息发出方来源        
        /// </summary>
        public SourceType SourceType { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public virtual string Content { get; set; }
        
        /// <summary>
        /// 文件传输附带消息
        /// </summary>
        public string AttachInfo { get; set; }

        /// <summary>
        /// 需要消息回执
        /// </summary>
        public bool IsNeedReceipt { get; set; }

        /// <summary>
        /// 是企业主动发起对话
        /// </summary>
        public bool IsChatStartFromStaff { get; set; }

        /// <summary>
        /// 坐席是否是用户专属
        /// </summary>
        public bool IsChatingExclusiveStaff { get; set; }

        /// <summary>
        /// Issue Id
        /// </summary>
        public string IssueId { get; set; }
        
        /// <summary>
        /// 受理时间
        /// </summary>
        public string ChatStartFromStaffTimeStamp { get; set; }
        
        /// <summary>
        /// 消息状态
        /// </summary>
        [JsonIgnore]
        public MessageStatus MessageStatus {
            get
            {
                return this.messageStatus;
            }
            set
            {
                // Assigning the current value again returns early and raises no event.
                if (value == this.messageStatus)
                {
                    return;
                }
                this.messageStatus = value;                
                // Handlers receive this message as the sender, with EventArgs.Empty.
                if (MessageStatusChanged != null)
                {
                    MessageStatusChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 信息状态改变
        /// </summary>
        public event EventHandler MessageStatusChanged;

        /// <summary>
        /// 产品Code
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// 产品类别
        /// </summary>
        public string ProductCategory { get; set; }

        /// <summary>
        /// 咨询来源，IM工具、公众号等；
        /// </summary>
        public ChatSourceType ChatSource { get; set; }

        /// <summary>
        /// 可用于区分咨询来源；
        /// </summary>
        public String ChatSourceId { get; set; }
        
        /// <summary>
        /// 是否标记为已解决，在一次对话中，若坐席将该字段设置为true，客户端应显示”已完成“的状态
        /// </summary>
        public bool Mark { get; set; }

        /// <summary>
        /// 咨询时选择的服务地区
        /// </summary>
        public string ServiceRegion { get; set; }

        /// <summary>
        /// 用户当前所在国家
        /// </summary>
        public string MachineRegion { get; set; }

        /// <summary>
        /// 显示消息内容百分号加密编码
        /// </summary>
        public string DisplayMessageCode { get; set; }
    }

    /// <summary>
    /// 消息常数
    /// </summary>
    public class MessageConst
    {
        /// <summary>
        /// Relative path segments and a header name used for messaging requests.
        /// </summary>
        public const string OPENFIRE_PLUGIN_RESTAPI = @"/plugins/restapi/v1/";
        public const string OPENFIRE_PLUGIN_PRESENCE = "/plugins/presence/";
        public const string MESSAGE_TYPE_HEADER = "escloud-message-type";

        public const string LOG_NAME = "Chat";

        /// <summary>
        /// Created empty on the first get when nothing has been set. Assigning null makes the next
        /// get create a new empty instance.
        /// </summary>
        private static OpenfireServerInfo _openfireServerInfo;
        public static OpenfireServerInfo OpenfireServerInfo
        {
            get
            {
                if (_openfireServerInfo == null)
                {
                    _openfireServerInfo = new OpenfireServerInfo();
                }
                return _openfireServerInfo;
            }
            set
            {
                _openfireServerInfo = value;
            }
        }
    }
}
