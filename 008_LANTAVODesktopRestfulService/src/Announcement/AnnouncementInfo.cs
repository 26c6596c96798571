using Newtonsoft.Json;
using LANTAVO.Desktop.Core;
using System;

namespace LANTAVO.Desktop.RestfulService.Announcement
{
    /// <summary>
    /// Announcement item; the two time fields are converted by TimeZoneTransferConverter when
    /// deserialized.
    /// </summary>
    public class AnnouncementInfo
    {
        /// <summary>
        /// 公告Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 发布者Id
        /// </summary>
        public string SenderId { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public string SenderTime { get; set; }

        /// <summary>
        /// 公告内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 产品编码
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// 公告标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 公告编码
        /// </summary>
        public string AnnouncementCode { get; set; }

        /// <summary>
        /// 修改状态0正常，1删除
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// 公告失效时间（格式：yyyy/MM/dd HH:mm:ss）
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime LoseEffectTime { get; set; }

        /// <summary>
        /// 消息类型
        /// </summary>
        public AnnMessageType AnnMessageType { get; set; }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string CoverUrl { get; set; }

        /// <summary>
        /// 主题（针对企微）
        /// </summary>
        public string Theme { get; set; }

        /// <summary>
        ///  服务区域（F或W或C或D）
        /// </summary>
        public string ServiceRegion { get; set; }

        /// <summary>
        /// 广告Url
        /// </summary>
        public string AdUrl { get; set; }
    }
}
