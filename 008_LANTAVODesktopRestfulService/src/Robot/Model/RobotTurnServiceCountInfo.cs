namespace LANTAVO.Desktop.RestfulService.Robot.Model
{
    /// <summary>
    /// 机器人转客服请求次数对象
    /// </summary>
    public class RobotTurnServiceCountInfo
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 通用会话sid
        /// </summary>
        public long sid { get; set; }

        /// <summary>
        /// 服务区域
        /// </summary>
        public string serviceRegion { get; set; }

        /// <summary>
        /// 服务区域显示名称
        /// </summary>
        public string regionDisplayName { get; set; }

        /// <summary>
        /// 产品代码
        /// </summary>
        public string productCode { get; set; }

        /// <summary>
        /// 产品类别
        /// </summary>
        public string productCategory { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int count { get; set; }
    }
}
