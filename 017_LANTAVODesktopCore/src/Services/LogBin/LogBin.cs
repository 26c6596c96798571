namespace LANTAVO.Desktop.Core.Services.LogBin
{
    /// <summary>
    /// Filled by LogBinReadService from keyed records: each key byte sets one property. Properties
    /// whose key does not occur stay null, and IsAutologin stays false.
    /// </summary>
    public class LogBin
    {
        #region Signin Infomation
        /// <summary>
        /// local or remote
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// product folder name.
        /// eg: D10IGP
        /// </summary>
        public string ProductFolder { get; set; }
        /// <summary>
        /// product category name.
        /// eg: 企业管理软件
        /// </summary>
        public string ProductCategory { get; set; }
        /// <summary>
        /// product version.
        /// eg: 10_Q3
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// 是否自动登录
        /// </summary>
        public bool IsAutologin { get; set; }
        #endregion

        #region Account Infomation
        /// <summary>
        /// account user.
        /// </summary>
        public string User { get; set; }
        /// <summary>
        /// account user's name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// account user's telephone number.
        /// </summary>
        public string Telephone { get; set; }
        /// <summary>
        /// account user's email.
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// current account-set id.
        /// eg: 118
        /// </summary>
        public string AccountSet { get; set; }
        #endregion

        #region License Infomation
        /// <summary>
        /// current license key seed.
        /// </summary>
        public string LicenseKeySeed { get; set; }
        /// <summary>
        /// license code.
        /// </summary>
        public string LicenseCode { get; set; }
        /// <summary>
        /// license key.
        /// </summary>
        public string LicenseKey { get; set; }
        #endregion
    }
}
