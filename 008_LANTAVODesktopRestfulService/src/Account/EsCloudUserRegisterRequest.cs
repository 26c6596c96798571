namespace LANTAVO.Desktop.RestfulService.Account
{
    /// <summary>
    /// Registration payload for an ES cloud user. The passwords are kept as plain strings.
    /// </summary>
    public class EsCloudUserRegisterRequest
    {
        /// <summary>
        /// 登录ID
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 注册时使用的手机号
        /// </summary>
        public string Telephone { get; set; }

        /// <summary>
        /// 产品代码
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// 产品版本号
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// 产品类别
        /// </summary>
        public string ProductCategory { get; set; }

        /// <summary>
        /// 服务企业代码
        /// </summary>
        public string ServiceCode { get; set; }

        /// <summary>
        /// 账户昵称
        /// </summary>
        public string NickName { get; set; }

        /// <summary>
        /// 移动电话
        /// </summary>
        public string Cellphone { get; set; }

        /// <summary>
        /// 电子邮箱
        /// </summary>
        public string Mail { get; set; }

        /// <summary>
        /// 登录密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 注册新密码
        /// </summary>
        public string PasswordNew { get; set; }

        /// <summary>
        /// 语言(zh-CN 简体中文, zh-TW 繁体中文, en-US 英文, th-TH 泰文, vi-VN 越文)
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// 服务区域
        /// </summary>
        public string ServiceRegion { get; set; }

        /// <summary>
        /// 时区
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
        /// 职能id
        /// </summary>
        public string JobCompetencyId { get; set; }

        /// <summary>
        /// 职能感兴趣id
        /// </summary>
        public string JobCompetencyOfInterestId { get; set; }
    }
}
