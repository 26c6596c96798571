/*
 * Holds the identifiers shared by chat log entries. It also defines a connection-error entry that
 * copies those identifiers from an existing entry and adds a reason and a resource key.
 */
using System;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 聊天日志信息的基类
    /// </summary>
    public class ChatLogInfo
    {
        string _applyId;//聊天消息ApplyID

        public ChatLogInfo()
        {

        }

        public string ApplyId//聊天消息ApplyID
        {
            get
            {
                // Generates an id on the first read when none is set, using the 32-digit GUID
                // format without hyphens. It then stays fixed, but assigning a blank value makes
                // the next read generate a new one.
                if (string.IsNullOrWhiteSpace(_applyId))
                {
                    _applyId = Guid.NewGuid().ToString("N");
                }
                return _applyId;
            }
            set
            {
                _applyId = value;
            }
        }

        public string ImRecordId { get; set; }// U1聊天号，消息是由谁产生的，工作台0;

        public string UserId { get; set; }//iop

        public string VirtualId { get; set; }

        public bool IsCustomer { get; set; }//假如是收方，是客人还是客服，客人1,客服0

        public string MachineName { get; set; }
    }

    public class ConnectionErrorInfo : ChatLogInfo
    {
        public ConnectionErrorInfo(ChatLogInfo baseInfo, string reason = null, string resourceKey = null)
        {
            if (baseInfo != null)
            {
                // Reading baseInfo.ApplyId gives the base entry an id if it had none, so both
                // entries end up sharing it. With a null baseInfo, only the reason and resource
                // key are set, and this entry gets its own id on its first read.
                this.ApplyId = baseInfo.ApplyId;
                this.ImRecordId = baseInfo.ImRecordId;
                this.IsCustomer = baseInfo.IsCustomer;
                this.MachineName = baseInfo.MachineName;
                this.UserId = baseInfo.UserId;
                this.VirtualId = baseInfo.VirtualId;
            }
            this.Reason = reason;
            this.ResourceKey = resourceKey;
        }

        /// <summary>
        /// 原因
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// 资源名
        /// </summary>
        public string ResourceKey { get; set; }
    }
}
