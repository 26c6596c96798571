namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// 订单详细信息
    /// </summary>
    public class OrderDetail
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal UnitPrice { get; set; }
        /// <summary>
        /// 數量
        /// </summary>
        public int Quantity { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal TotalPrice { get { return (decimal)Quantity * UnitPrice; } }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string GoodsCode { get; set; }
        /// <summary>
        /// 商品描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Newtonsoft binds JSON fields to these properties by name, so renaming any member changes
        /// which field fills it. TotalPrice above is Quantity times UnitPrice (3 × 12.50 = 37.50)
        /// and does not take AdjustmentTotal into account.
        /// </summary>
        public string org_RTK { get; set; }
        /// <summary>
        /// 商品图片url
        /// </summary>
        public string ImageAddress { get; set; }
        /// <summary>
        /// 总调整金额
        /// </summary>
        public decimal AdjustmentTotal { get; set; }

        /// <summary>
        /// 产品Id
        /// </summary>
        public int GoodsId { get; set; }
    }
}
