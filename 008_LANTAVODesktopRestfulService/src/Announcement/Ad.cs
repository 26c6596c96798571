using System;

namespace LANTAVO.Desktop.RestfulService.Announcement
{
    /// <summary>
    /// 广告信息
    /// </summary>
    public class Ad
    {
        /// <summary>
        /// 广告Id
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 广告标题
        /// </summary>
        public string AdTitle { get; set; }
        /// <summary>
        /// 广告投放位置
        /// </summary>
        public string AdLaunchArea { get; set; }
        /// <summary>
        /// 广告描述
        /// </summary>
        public string AdDesc { get; set; }
        /// <summary>
        /// 广告链接
        /// </summary>
        public string AdUrl { get; set; }
        /// <summary>
        /// 广告图片地址
        /// </summary>
        public string AdImgUrl { get; set; }
        /// <summary>
        /// 广告状态
        /// </summary>
        public string AdStatus { get; set; }
        /// <summary>
        /// 有效时长
        /// </summary>
        public int EffectiveDuration { get; set; }
        /// <summary>
        /// 生效时间
        /// </summary>
        public DateTime EffectiveTime { get; set; }
        /// <summary>
        /// 失效时间
        /// </summary>
        public DateTime LostEffectiveTime { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 产品编码
        /// </summary>
        public string ProductCode { get; set; }
        /// <summary>
        /// 部门编码
        /// </summary>
        public string DepartmentCode { get; set; }
        /// <summary>
        /// 服务区域
        /// </summary>
        public string ServiceRegion { get; set; }
        /// <summary>
        /// 区域显示名称
        /// </summary>
        public string RegionDisplayName { get; set; }
    }
}
