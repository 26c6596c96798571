namespace LANTAVO.Desktop.RestfulService.StreamReply.Model
{
    /// <summary>
    /// Serialized as the request body for IndepthAiSearch; property names are the JSON keys, so
    /// renaming one changes the wire format.
    /// </summary>
    public class IndepthAiRequest
    {
        /// <summary>
        /// 搜索内容
        /// </summary>
        public string searchContent { get; set; }
        /// <summary>
        /// 语言
        /// </summary>
        public string lang { get; set; }
        /// <summary>
        /// 产品代号
        /// </summary>
        public string productCode { get; set; }
        /// <summary>
        /// 租户所属区域
        /// </summary>
        public string serviceRegion { get; set; }
        public string aiSource { get; set; }
        /// <summary>
        /// 来源系统
        /// </summary>
        public string source { get; set; }
       
    }
}
