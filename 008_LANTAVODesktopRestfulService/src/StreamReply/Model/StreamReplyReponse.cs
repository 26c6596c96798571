using RestSharp;

namespace LANTAVO.Desktop.RestfulService.StreamReply.Model        
{
    /// <summary>
    /// The lowercase property names match the JSON keys directly.
    /// </summary>
    public class StreamReplyReponse 
    {
        /// <summary>
        /// 回答内容
        /// </summary>
        public string answer { get; set; }
        /// <summary>
        /// stream 传输错误
        /// </summary>
        public string streamReplyError { get; set; }
        /// <summary>
        /// stream 传输失败
        /// </summary>
        public string streamReplyFail { get; set; }
        /// <summary>
        /// messageId 
        /// </summary>
        public string MessageId { get; set; }
        /// <summary>
        /// 检索词
        /// </summary>
        public string query_content { get; set; } 
             
    }
}
