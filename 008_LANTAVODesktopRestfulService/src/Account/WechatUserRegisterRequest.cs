/*
 * Carries registration data as unchecked string properties. When the object is read into
 * name/value pairs, the property names become the field names and properties left null are
 * omitted.
 */
namespace LANTAVO.Desktop.RestfulService.Account
{
    /// <summary>
    /// Registration of a user signed in through the messaging app; posted as form fields.
    /// </summary>
    public class WechatUserRegisterRequest
    {
        public string OpenId { get; set; }

        /// <summary>
        /// The profile arrives as one string from the caller and is not parsed here.
        /// </summary>
        public string WechatUserInfoData { get; set; }

        public string UserName { get; set; }

        public string NickName { get; set; }

        public string Cellphone { get; set; }

        public string Mail { get; set; }

        public string Password { get; set; }

        public string PasswordNew { get; set; }

        public string ServiceCode { get; set; }

        public string ProductCode { get; set; }

        public string ProductCategory { get; set; }

        public string ServiceRegion { get; set; }

        public string TimeZone { get; set; }

        public string JobCompetencyId { get; set; }

        public string JobCompetencyOfInterestId { get; set; }
    }
}
