/*
 * Reply to a WeChat login: on top of the Eid and Sid from ESIdResponseBase, it carries an access
 * token, a confirmed flag, a customer code, a user ID and extra data.
 */
namespace LANTAVO.Desktop.RestfulService.Authentication
{
    public class WechatAuthorizeResponse : ESIdResponseBase
    {
        /// <summary>
        /// Access令牌
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// 客户是否已经被证券端用户账号确认
        /// </summary>
        public bool Confirmed { get; set; }
        
        public string CustomerCode { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// 返回附带内容
        /// </summary>
        public OtherResponseData OtherResponseData { get; set; }

    }
}
