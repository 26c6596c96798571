/*
 * Base identity fields shared by the IAM user models: account, tenant and token.
 */
namespace LANTAVO.Desktop.RestfulService.AioUser.Model
{
    /// <summary>
    /// 基础用户信息
    /// </summary>
    public class AuthoredUserBase
    {
        // sid或accountSid
        public long Sid { get; set; }

        // 帐号id
        public string UserId { get; set; }

        // 帐号姓名
        public string UserName { get; set; }

        // 租户Sid
        public long TenantSid { get; set; }

        // 租户统一辨识码
        public string TenantId { get; set; }

        // 租户名称
        public string TenantName { get; set; }

        /// <summary>
        /// Copied into ApplicationContext.Current.Token by AioUserLoginHelper after a successful
        /// IAM login.
        /// </summary>
        public string Token { get; set; }
    }
}
