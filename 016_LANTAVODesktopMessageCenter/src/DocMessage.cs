/*
 * Message carrying a document: its DocMessageType, an identifier, the file name and an untyped
 * DataSource. The constructor sets its source type.
 */
using LANTAVO.Desktop.Core.Services.File;
namespace LANTAVO.Desktop.MessageCenter
{
    public class DocMessage : MessageBase
    {
        public DocMessage(string sessionId)
            : base(sessionId)
        {
            this.SourceType = MessageCenter.SourceType.LANTAVO;
        }

        public DocMessageType DocMessageType { get; set; }

        public string Identify { get; set; }

        /// <summary>
        /// 文档名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 纯粹为序列化而用，不要用这个属性来取值
        /// </summary>
        public object DataSource { get; set; }
    }
}
