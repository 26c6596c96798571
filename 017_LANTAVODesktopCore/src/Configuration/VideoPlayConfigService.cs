/*
 * Binds VideoPlayConfig to the shared config-file service, which stores it in the file
 * "VideoPlayInfo.xml".
 */
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    public class VideoPlayConfigService : BaseConfigFileService<VideoPlayConfig>, IVideoPlayConfigService
    {
        #region 属性
        /// <summary>
        /// 获取配置文件名称
        /// </summary>
        public override string FileName { get { return "VideoPlayInfo.xml"; } }
        #endregion
    }
}
