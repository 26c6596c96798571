/*
 * Records a last playback position per course in MallVideoPlayInfo.xml under an ExcuteRecords
 * root. The service only names the file, and MallVideoPlayConfig.CreateDefault supplies the
 * initial VideoPlayInfos list.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// 智能服务商城的配置
    /// </summary>
    public class MallVideoPlayConfigService : BaseConfigFileService<MallVideoPlayConfig>, IMallVideoPlayConfigService
    {
        public override string FileName
        {
            get { return @"MallVideoPlayInfo.xml"; }
        }
    }

    [XmlRoot("ExcuteRecords")]
    public class MallVideoPlayConfig : ConfigFile<MallVideoPlayConfig>
    {
        [XmlArray("VideoPlayInfos")]
        [XmlArrayItem("VideoPlayInfo")]
        public Collection<MallVideoPlayInfo> VideoPlayInfos { get; set; }

        /// <summary>
        /// The default list is not empty: a fresh config already holds one entry with CourseId 0
        /// and LastPosition 0, so lookups by real course id have to tolerate that entry.
        /// </summary>
        public override MallVideoPlayConfig CreateDefault()
        {
            var info = new MallVideoPlayInfo()
            {
                CourseId = 0,
                LastPosition = 0,
            };

            return new MallVideoPlayConfig()
            {
                VideoPlayInfos = new Collection<MallVideoPlayInfo>() { info },
            };
        }
    }

    /// <summary>
    /// 智能服务视频播放列表类
    /// </summary>
    public class MallVideoPlayInfo
    {
        /// <summary>
        /// 课件ID
        /// </summary>
        public long CourseId { get; set; }

        /// <summary>
        /// 上一次播放位置
        /// </summary>
        public long LastPosition { get; set; }

    }
}
