/*
 * Payload for document transfers. DocMessageType marks which step of the request and receive
 * exchange a message belongs to. DocMessage presets its envelope as a Document message from the
 * LANTAVO source.
 */
using LANTAVO.Desktop.Communication.DataContract;

namespace LANTAVO.Desktop.Communication.DataContract
{
    /// <summary>
    /// The last two members are aliases of Receive (2) and ReceiveReply (3). They compare equal to
    /// those values, so ToString on 2 or 3 may return either name.
    /// </summary>
    public enum DocMessageType
    {
        /// <summary>
        /// 发送文件请求
        /// </summary>
        Request=0,
        /// <summary>
        /// 发送文件请求回复
        /// </summary>
        RequestReply=1,
        /// <summary>
        /// 接收文件请求
        /// </summary>
        Receive=2,
        /// <summary>
        /// 接收文件请求回复
        /// </summary>
        ReceiveReply=3,
        /// <summary>
        /// 文件传送：上传完成或取消后通知对方接收（即 Receive）
        /// </summary>
        文件传送=Receive,
        /// <summary>
        /// 元数据上传成功：下载完成或取消后回复发送方（即 ReceiveReply）
        /// </summary>
        元数据上传成功=ReceiveReply
    }
    public class DocMessage : MessageBase
    {
        public DocMessage()
        {
            this.SourceType = DataContract.SourceType.LANTAVO;
            this.MessageType = DataContract.MessageType.Document;
        }

        public DocMessageType DocMessageType
        {
            get;
            set;
        }

        public bool IsAccept { get; set; }

        public string FileName { get; set; }

        public object DataSource { get; set; }

        public string Identify { get; set; }
    }
}
