using LANTAVO.Desktop.Communication.DataContract;

namespace LANTAVO.Desktop.Communication.DataContract
{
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
        ReceiveReply=3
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
