namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// 伺服支持商品目录
    /// </summary>
    public class ServiceGoods
    {
        /// <summary> 
        /// 伺服支持包ID 
        /// </summary> 
        public int ServiceId { get; set; }
        /// <summary> 
        /// 伺服支持包名称 
        /// </summary> 
        public string ServiceName { get; set; }
        /// <summary>
        /// 商品
        /// </summary>
        public Goods Goods { get; set; }
    }
}
