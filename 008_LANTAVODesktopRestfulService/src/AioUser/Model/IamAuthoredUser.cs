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
        /// These members are public, so the serializer can fill them and callers can read them.
        /// </summary>
        public string Telephone { get; set; }

        public string Email { get; set; }

        public string Address { get; set; }

        public string Hash { get; set; }

        public System.DateTime CreateBy { get; set; }

        /// <summary>
        ///注册来源如："Google", "Twitter", "Facebook", "Github", "Save", "QQ", "WeChat"
        /// </summary>
        public string Comefrom { get; set; }

        /// <summary>
        /// 用户身份验证是否完成
        /// </summary>
        public bool IsConfirm { get; set; }

        /// <summary>
        /// 用户为企业用户,true为企业,false为个人
        /// </summary>
        public bool IsEnterprise { get; set; }

        /// <summary>
        /// 租户为企业租户,true为企业,false为个人
        /// </summary>
        public bool IsEnterpriseTenant { get; set; }

        /// <summary>
        /// 用户是否已激活,true为已激活,false为已到期需等待激活
        /// </summary>
        public bool IsActivated { get; set; }

        /// <summary>
        /// 用户是否为组织的管理员,true为管理员,false非管理员
        /// 企業用戶-true代表為 管理員
        /// 非企業用戶-true代表為 Owner
        /// false的兩種情況,無論企業或個人都非管理角色
        /// </summary>
        public bool IsOwner { get; set; }

        /// <summary>
        /// token 类型
        /// </summary>
        public string TokenType { get; set; }

        /// <summary>
        /// 服务级别的Token为true, user级别Token为false
        /// </summary>
        public bool Shared { get; set; }

        public string AppId { get; set; }

        public long TokenExpiresIn { get; set; }

        public List<UserMappingQueryResultVO> Mapping { get; set; }

        public List<UserMetadataVO> Metadata { get; set; }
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
