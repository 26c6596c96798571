/*
 * Binds SubmitConfig to the shared config-file service, which stores it under the file name
 * "config.xml".
 */
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    public class SubmitConfigService : BaseConfigFileService<SubmitConfig>, ISubmitConfigService
    {
        #region 属性
        /// <summary>
        /// 获取配置文件名称
        /// </summary>
        public override string FileName { get { return "config.xml"; } }
        #endregion
    }
}
