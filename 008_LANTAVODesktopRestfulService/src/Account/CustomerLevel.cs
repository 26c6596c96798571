namespace LANTAVO.Desktop.RestfulService.Account
{
    /// <summary>
    /// Code and display value of a customer level.
    /// </summary>
    public class CustomerLevel
    {
        /// <summary>
        /// 客户等级Code
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 客户等级显示值
        /// </summary>
        public string Value { get; set; }
    }
}
