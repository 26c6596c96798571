using System;

namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 远程协助消息
    /// </summary>
    public class RemoteMessage : MessageBase
    {
        /// <summary>
        /// Remote assistance messages share the session id, message id and send time rules of
        /// MessageBase.
        /// </summary>
        public RemoteMessage(string sessionId)
            : base(sessionId)
        {

        }
        /// <summary>
        /// 远程协助sessionId
        /// </summary>
        public String RsessionId { get; set; }
        
        /// <summary>
        /// 远程协助操作指令
        /// </summary>
        public RemoteCommand RemoteCommand { get; set; }

        /// <summary>
        /// 远程协助请求Id
        /// </summary>
        public String RemoteId { get; set; }

        /// <summary>
        /// 需要密码
        /// </summary>
        public bool NeedPassword { get; set; }

        /// <summary>
        /// 入会密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        ///被控制机器名
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        ///远程协助功能码
        /// </summary>
        public string RemoteCode { get; set; }
       
    }
}
