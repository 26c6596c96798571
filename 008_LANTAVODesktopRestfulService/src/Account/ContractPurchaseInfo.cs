namespace LANTAVO.Desktop.RestfulService.Account
{
    /// <summary>
    /// Purchase and expiry state of one contract product.
    /// </summary>
    public class ContractPurchaseInfo
    {
        /// <summary>
        /// 产品代码
        /// </summary>
        private string productCode;

        /// <summary>
        /// 购买产品代码，CloudERP|CloudAPS 等
        /// </summary>
        public virtual string ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }

        /// <summary>
        /// 过期时间
        /// </summary>
        private string contractExprityDate;

        /// <summary>
        /// 合同过期时间，系统时间，北京时间
        /// </summary>
        public virtual string ContractExprityDate
        {
            get { return contractExprityDate; }
            set { contractExprityDate = value; }
        }

        /// <summary>
        /// 是否过期
        /// </summary>
        private bool isOutOfDate;

        /// <summary>
        /// 是否过期
        /// </summary>
        public virtual bool IsOutOfDate
        {
            get { return isOutOfDate; }
            set { isOutOfDate = value; }
        }

        /// <summary>
        /// 是否购买
        /// </summary>
        private bool isPurchased;

        /// <summary>
        /// 是否购买
        /// </summary>
        public virtual bool IsPurchased
        {
            get { return isPurchased; }
            set { isPurchased = value; }
        }
    }
}
