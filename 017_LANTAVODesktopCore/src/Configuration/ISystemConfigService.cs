/*
 * Internal config file service for SystemConfig that adds a combined check-and-read entry point.
 */
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    interface ISystemConfigService : IConfigFileService<SystemConfig>
    {
        /// <summary>
        /// 尝试读取配置，如果配置文件不存在或配置文件里的用户不是单点里当前登录用户，都会创建新的配置并返回
        /// </summary>
        /// <returns></returns>
        SystemConfig CheckAndReadConfig();
    }
}
