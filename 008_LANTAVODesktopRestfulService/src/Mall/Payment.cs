namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// 支付方式
    /// </summary>
    public class Payment
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 支付编号
        /// </summary>
        public string PayCode { get; set; }
        /// <summary>
        /// 支付类型
        /// </summary>
        public string PayType { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// 支付账户
        /// </summary>
        public string PayAccount { get; set; }
    }
}
