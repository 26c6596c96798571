using LANTAVO.Desktop.RestfulService.Authentication.Model;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    /// <summary>
    /// EService登陆返回
    /// </summary>
    public class EServiceLoginResponse
    {
        
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
        
        /// <summary>
        /// Email
        /// </summary>
        public string email { get; set; }
        
        /// <summary>
        /// 语言
        /// </summary>
        public string language { get; set; }

        /// <summary>
        /// 客户编号
        /// </summary>
        public string customer_id { get; set; }
        
        /// <summary>
        /// 手机
        /// </summary>
        public string phone { get; set; }
        
        /// <summary>
        /// 认证密码
        /// </summary>
        public string password { get; set; }
        
        /// <summary>
        /// 盐值
        /// </summary>
        public string salt { get; set; }

    }
}
