using System;

namespace LANTAVO.Desktop.RestfulService.Announcement
{
    /// <summary>
    /// 图标详情
    /// </summary>
    public class ImageSettingGetResponse : ResponseBase
    {
        /// <summary>
        /// Starts with a non-null setting so the image URL can be read without a null check.
        /// </summary>
        public ImageSettingGetResponse()
        {
            this.imageSetting = new ImageSetting();
        }

        /// <summary>
        /// The property name is lower-case; a serializer that matches names exactly depends on that
        /// spelling.
        /// </summary>
        public ImageSetting imageSetting { get; set; }
    }

    public class ImageSetting
    {
        /// <summary>
        /// 图标配置表自增序Id
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 服务区域（F或W或C或D） 
        /// </summary>
        public string ServiceRegion { get; set; }
        /// <summary>
        /// 图标显示位置（LogonIcon-登陆图标，BackBottom-后台底部图标） 
        /// </summary>
        public string ImageArea { get; set; }
        /// <summary>
        /// 图标地址 
        /// </summary>
        public string ImgUrl { get; set; }
        /// <summary>
        /// 生效时间 （格式：yyyy/MM/dd HH:mm:ss）
        /// </summary>
        public DateTime EffectiveTime { get; set; }
        /// <summary>
        /// 失效时间 （格式：yyyy/MM/dd HH:mm:ss）
        /// </summary>
        public DateTime LoseEffectTime { get; set; }
    }

}
