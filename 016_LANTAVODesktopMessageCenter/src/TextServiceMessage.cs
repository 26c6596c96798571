namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 文字咨询消息
    /// </summary>
    public class TextServiceMessage : MessageBase
    {
        /// <summary>
        /// Text service messages build on MessageBase, so every new instance gets its own message
        /// id and send time.
        /// </summary>
        public TextServiceMessage(string sessionId)
            : base(sessionId)
        {

        }
        /// <summary>
        /// 操作指令
        /// </summary>
        public TextServiceStatus TextServiceCommand { get; set; }

        /// <summary>
        /// 坐席ID
        /// </summary>
        public string StaffUserId { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public string CustomerUserId { get; set; }

        /// <summary>
        /// 申请ID
        /// </summary>
        public string ApplyId { get; set; }

        /// <summary>
        /// 排队序号
        /// </summary>
        public int WaitSeq { get; set; }
        
        /// <summary>
        /// 操作码：硬件ID或硬件名称等唯一标示
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        ///  被控制机器名
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// 是否转会话
        /// </summary>
        public bool IsTransferChat { get; set; }

        /// <summary>
        /// 申请时间
        /// </summary>
        public string ApplyDate { get; set; }
    }
}
