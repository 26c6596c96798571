/*
 * Holds one token reply as public read-write properties with no logic, so any caller may fill or
 * change every value. The flags at the end default to false when nothing sets them.
 */
namespace LANTAVO.Desktop.Module.Profile.Model
{
    /// <summary>
    /// 物件模型
    ///  for 代理登入IAM取得token物件使用
    /// </summary>
    public class IAMTokenResponse
    {
        public string sid { get; set; }

        public string userId { get; set; }

        public string userName { get; set; }

        /// <summary>
        /// Unlike sid, which is text, the tenant's sid is held as a decimal.
        /// </summary>
        public decimal tenantSid { get; set; }

        public string tenantId { get; set; }

        public string tenantName { get; set; }

        public string token { get; set; }

        public string telephone { get; set; }

        public string email { get; set; }

        public string hash { get; set; }

        public string comefrom { get; set; }

        public string tokenType { get; set; }

        public bool shared { get; set; }

        /// <summary>
        /// Kept as text rather than a number, so a caller that needs the expiry as a duration must
        /// parse it.
        /// </summary>
        public string tokenExpiresIn { get; set; }

        /// <summary>
        /// Typed as object, so any shape can be stored here and in metadata; readers must cast
        /// before use.
        /// </summary>
        public object mapping { get; set; }

        public object metadata { get; set; }

        /// <summary>
        /// 是否驗證
        /// </summary>
        public bool isConfirm { get; set; }
        /// <summary>
        /// 是否為個人租戶
        /// </summary>
        public bool isEnterprise { get; set; }
        /// <summary>
        /// 是否為組織租戶
        /// </summary>
        public bool isEnterpriseTenant { get; set; }
        /// <summary>
        /// 是否啟用
        /// </summary>
        public bool isActivated { get; set; }
        /// <summary>
        /// 是否為租戶管理者
        /// </summary>
        public bool isOwner { get; set; }
    }
}
