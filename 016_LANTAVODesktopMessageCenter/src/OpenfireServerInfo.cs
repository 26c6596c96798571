using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// OpenfireServerInfo
    /// </summary>
    public class OpenfireServerInfo
    {
        /// <summary>
        /// Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 消息服务器Ip
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// 消息域名
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Http端口,用于聊天
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Http端口,用于消息提醒
        /// </summary>
        public int SubPort { get; set; }

        /// <summary>
        /// 管理员账户ID
        /// </summary>
        public string SystemUser { get; set; }

        /// <summary>
        /// 管理员密码
        /// </summary>
        public string SystemPassword { get; set; }
    }

    /// <summary>
    /// 响应OpenfireServerResponse
    /// </summary>
    public class OpenfireServerResponse : ResponseBase
    {
        /// <summary>
        /// Server details returned by the service; a caller may store them in
        /// MessageConst.OpenfireServerInfo.
        /// </summary>
        public OpenfireServerInfo OpenfireServerInfo { get; set; }
    }
}
