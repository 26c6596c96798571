using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.IndepthAi.Model
{
    /// <summary>
    /// 深入知识库专用类
    /// </summary>
    public class IndepthAiInfo
    {
        /// <summary>
        /// Ai的回复
        /// </summary>
        public string answer { set; get; }

        /// <summary>
        /// 回复时的错误信息
        /// </summary>
        public string error { set; get; }

        /// <summary>
        /// 相关知识列表
        /// </summary>
        public List<aiKbInfo> aiKbList { set; get; }

        /// <summary>
        /// 消息ID（评价反馈使用）
        /// </summary>
        public string MessageId { set; get; }

        /// <summary>
        /// 提问内容
        /// </summary>
        public string query_content { set; get; }
    }

    /// <summary>
    /// A knowledge entry related to an AI answer, identified by a long id.
    /// </summary>
    public class aiKbInfo
    {
        /// <summary>
        /// id
        /// </summary>
        public long id { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 分类信息
        /// </summary>
        public string category { get; set; }
    }
}
