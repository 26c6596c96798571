namespace LANTAVO.Desktop.RestfulService.Authentication
{
    /// <summary>
    /// 客户端与服务器交互的基类
    /// </summary>
    public class ESIdResponseBase : ResponseBase
    {
        /// <summary>
        /// EService用户编号
        /// </summary>
        public long Eid { get; set; }

        /// <summary>
        /// 证券端用户编号
        /// </summary>
        public long Sid { get; set; }
    }
}
