namespace LANTAVO.Desktop.RestfulService.Authentication.Model
{
    /// <summary>
    /// ESCloud客户令牌获取返回
    /// </summary>
    public class EsCloudCustomerTokenGetResponse : ResponseBase
    {
        /// <summary>
        /// 客户代号
        /// </summary>
        public string customerCode { get; set; }
        /// <summary>
        /// 令牌
        /// </summary>
        public string accessToken { get; set; }
    }
}
