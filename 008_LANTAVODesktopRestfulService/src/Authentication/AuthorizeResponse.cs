using LANTAVO.Desktop.RestfulService.Authentication.Model;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    /// <summary>
    /// 认证返回
    /// </summary>
    public class AuthorizeResponse : ESIdResponseBase
    {
        
        /// <summary>
        /// Access令牌
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// 客户编号
        /// </summary>
        public string CustomerCode { get; set; }

        /// <summary>
        /// 用户编号
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 授权密钥是否有多台重复使用
        /// </summary>
        public bool LicenseDuplicated { get; set; }

        /// <summary>
        /// 服务代码(EService存在多AP时使用)
        /// </summary>
        public string ServiceCode { get; set; }

        /// <summary>
        /// The only member named in lower case; a serializer matching names case-sensitively binds
        /// it by exactly this spelling, so renaming it changes what it binds to.
        /// </summary>
        public string userName { get; set; }
    }
}
