/*
 * A stored chat record, including the message's JSON in Content. CreateDate is set from the cloud
 * time service's LocalNow when the record is made. Sender and Receiver use their stored ids when
 * they are set. When they are empty and Content is not, they deserialize Content as a MessageBase,
 * take its sender or receiver user id and keep it.
 */
using System;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.Core;
using Newtonsoft.Json;

namespace LANTAVO.Desktop.MessageCenter
{
    public class MessageRecord
    {
        private string sender;
        private string receiver;

        /// <summary>
        /// Serialisation can later overwrite this default CreateDate.
        /// </summary>
        public MessageRecord()
        {
            this.CreateDate = EsCloudDateTimeService.Instence().LocalNow;
        }

        public Int32 Id { get; set; }
        
        public string SessionId { get; set; }
        
        public string MessageId { get; set; }

        public string MessageType { get; set; }

        public string SessionJid { get; set; }

        /// <summary>
        /// 发送者id
        /// </summary>
        public string Sender 
        {
            get
            {
                // Parses Content only when no sender is stored. The result is kept, so later reads
                // skip the parsing unless it came out empty.
                if (string.IsNullOrEmpty(sender) && !String.IsNullOrEmpty(Content))
                {
                    sender = JsonHelper.DeserializeJsonToObject<MessageBase>(this.Content,false).FromUserId;
                }
                return sender;
            }
            set
            {
                sender = value;
            }
        }

        /// <summary>
        /// 接受者id
        /// </summary>
        public string Receiver 
        {
            get
            {
                if (string.IsNullOrEmpty(receiver) && !String.IsNullOrEmpty(Content))
                {
                    // Follows the same rule as Sender, but takes the receiver user id parsed from
                    // Content's ToUserJid.
                    receiver = JsonHelper.DeserializeJsonToObject<MessageBase>(this.Content, false).ToUserId;
                }
                return receiver;
            }
            set
            {
                receiver = value;
            }
        }
        
        /// <summary>
        /// chatdate
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// contentlength
        /// </summary>
        public Int32 Length { get; set; }

        /// <summary>
        /// content
        /// </summary>
        public string Content { get; set; }

        public string Detail { get; set; }

        /// <summary>
        /// MSGSTATUS donothing/newsession/receive/receipt
        /// </summary>
        public MessageStatus State { get; set; }

        public ChatSourceType ChatSource { get; set; }

        public String ChatSourceId { get; set; }

        /// <summary>
        /// 是否接手
        /// </summary>
        public bool RecentTakeOver { get; set; }

        /// <summary>
        /// 是否标记为已完成
        /// </summary>
        public bool Mark { get; set; }
    }
}
