namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// 启动日志
    /// </summary>
    public class StartLog
    {
        /// <summary>
        /// StartId is what LoginLog.StartId refers to.
        /// </summary>
        public string StartId { get; set; }

        public string DeviceId { get; set; }

        public string StartTime { get; set; }

        /// <summary>
        /// 日志更新时间
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// 主机IP
        /// </summary>
        public string IP { get; set; }

        public string Application { get; set; }

        /// <summary>
        /// 主机应用版本
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// 主机操作系统
        /// </summary>
        public string System { get; set; }

        /// <summary>
        /// 主机IP：1 内网 2 外网
        /// </summary>
        public string NetworkingType { get; set; }

        /// <summary>
        /// 主机IP对应服务器
        /// </summary>
        public string ServiceRegion { get; set; }

        /// <summary>
        /// Kept apart from ServiceRegion.
        /// </summary>
        public string ConnectArea { get; set; }

        /// <summary>
        /// 获取操作系统名称
        /// </summary>

        public string OSName { get; set; }

        /// <summary>
        /// 获取操作系统版本信息
        /// </summary>
        public string NetVersion { get; set; }
    }
}
