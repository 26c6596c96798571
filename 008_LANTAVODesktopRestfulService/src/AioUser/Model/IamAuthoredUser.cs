using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.AioUser.Model
{
    /// <summary>
    /// 鉴权用户的信息
    /// </summary>
    public class IamAuthoredUser : AuthoredUserBase
    {
        /// <summary>
        /// Lists start empty rather than null, and TokenType and Shared have defaults for when the
        /// reply omits them.
        /// </summary>
        public IamAuthoredUser()
        {
            Mapping = new List<UserMappingQueryResultVO>();
            Metadata = new List<UserMetadataVO>();
            TokenType = "zentelix";
            Shared = true;
        }

        /// <summary>
        /// These members are private, so they cannot be read from outside this class and stay at
        /// their defaults unless the serializer writes private members.
        /// </summary>
        private string Telephone { get; set; }

        private string Email { get; set; }

        private string Address { get; set; }

        private string Hash { get; set; }

        private System.DateTime CreateBy { get; set; }

        /// <summary>
        ///注册来源如："Google", "Twitter", "Facebook", "Github", "Save", "QQ", "WeChat"
        /// </summary>
        private string Comefrom { get; set; }

        /// <summary>
        /// 用户身份验证是否完成
        /// </summary>
        private bool IsConfirm { get; set; }

        /// <summary>
        /// 用户为企业用户,true为企业,false为个人
        /// </summary>
        private bool IsEnterprise { get; set; }

        /// <summary>
        /// 租户为企业租户,true为企业,false为个人
        /// </summary>
        private bool IsEnterpriseTenant { get; set; }

        /// <summary>
        /// 用户是否已激活,true为已激活,false为已到期需等待激活
        /// </summary>
        private bool IsActivated { get; set; }

        /// <summary>
        /// 用户是否为组织的管理员,true为管理员,false非管理员
        /// 企業用戶-true代表為 管理員
        /// 非企業用戶-true代表為 Owner
        /// false的兩種情況,無論企業或個人都非管理角色
        /// </summary>
        private bool IsOwner { get; set; }

        /// <summary>
        /// token 类型
        /// </summary>
        private string TokenType { get; set; }

        /// <summary>
        /// 服务级别的Token为true, user级别Token为false
        /// </summary>
        private bool Shared { get; set; }

        private string AppId { get; set; }

        private long TokenExpiresIn { get; set; }

        private List<UserMappingQueryResultVO> Mapping { get; set; }

        private List<UserMetadataVO> Metadata { get; set; }
    }

    /// <summary>
    /// One mapping of the user to a tenant and provider account.
    /// </summary>
    public class UserMappingQueryResultVO
    {
        // 租户Sid
        public long TenantSid { get; set; }

        // 租户统一辨识码
        public string TenantId { get; set; }

        // 用户Sid
        public long UserSid { get; set; }

        // 用户统一辨识码
        public string UserId { get; set; }

        // 供应商id
        public string ProviderId { get; set; }

        // 验证标识符(用户/租户id)
        public string VerifyUserId { get; set; }

        // 帐号名
        public string Account { get; set; }
    }

    /// <summary>
    /// All members are private; see the note on IamAuthoredUser's private fields.
    /// </summary>
    public class UserMetadataVO
    {
        private long Sid { get; set; }

        private long TenantSid { get; set; }

        private string TenantId { get; set; }

        private string TenantName { get; set; }

        private string CatalogId { get; set; }

        private string Key { get; set; }

        private string Name { get; set; }

        private string Value { get; set; }

        private string UpdateProvider { get; set; }

        private string CreateBy { get; set; }

        private string Hash { get; set; }

        private long UserSid { get; set; }
    }
}
