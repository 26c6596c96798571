namespace LANTAVO.Desktop.RestfulService.Robot.Model
{
    /// <summary>
    /// 悬浮球对话框展示信息
    /// </summary>
    public class ChatHeaderContentInfo
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 通用流水
        /// </summary>
        public long sid { get; set; }

        /// <summary>
        /// 服务区域
        /// </summary>
        public string serviceRegion { get; set; }

        /// <summary>
        /// 服务区域显示
        /// </summary>
        public string serviceRegionName { get; set; }

        /// <summary>
        /// 产品代码
        /// </summary>
        public string productCode { get; set; }

        /// <summary>
        /// 产品类别代码
        /// </summary>
        public string productCategory { get; set; }

        /// <summary>
        /// 中文简体头部信息
        /// </summary>
        public string headerContentCN { get; set; }

        /// <summary>
        /// 中文繁体头部信息
        /// </summary>
        public string headerContentTW { get; set; }

        /// <summary>
        /// 英文头部信息
        /// </summary>
        public string headerContentUS { get; set; }

        /// <summary>
        /// 越南文头部信息
        /// </summary>
        public string headerContentVN { get; set; }

        /// <summary>
        /// 泰文头部信息
        /// </summary>
        public string headerContentTH { get; set; }
        /// <summary>
        /// Unlike the fields above, these three carry no language suffix, and nothing here fills
        /// them from the suffixed fields.
        /// </summary>
        public string headerContent { get;set; }
        /// <summary>
        /// Lowercase names still bind, because Newtonsoft matches JSON fields to properties by name
        /// without regard to case.
        /// </summary>
        public string lang { get; set; }
        public string langStr { get; set; }
    }
}
