namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// 产品相关信息下拉
    /// </summary>
    public class IssueApp
    {
        /// <summary>
        /// Item的Code
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Item的显示值
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 是否授权开通
        /// </summary>
        public string AuthOpen { get; set; }

        /// <summary>
        /// 授权是否过期
        /// </summary>
        public string Expired { get; set; }

        /// <summary>
        /// 授权信息主键ID
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        /// 产品ID
        /// </summary>
        public string CategoryId { get; set; }

        /// <summary>
        /// Erp版本Code
        /// </summary>
        public string ErpSystemCode { get; set; }

        /// <summary>
        /// Erp版本显示值
        /// </summary>
        public string ErpSystemName { get; set; }
    }
}
