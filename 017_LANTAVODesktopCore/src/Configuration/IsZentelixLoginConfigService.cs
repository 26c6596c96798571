using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// 上次快贸台用户登录的保存。存储了userId路径
    /// </summary>
    public class LastZentelixLoginConfigService : BaseConfigFileService<LastZentelixLoginConfig>, ILastZentelixLoginConfigService
    {
        /// <summary>
        /// A shared, not per-user, file; ZentelixShellConfigService reads it to find the last user's
        /// folder.
        /// </summary>
        public override string FileName
        {
            get { return @"lastZentelixLogin.xml"; }
        }
    }

    public class LastZentelixLoginConfig : ConfigFile<LastZentelixLoginConfig>
    {
        /// <summary>
        /// Written only when a different user id is saved, and compared case-insensitively.
        /// </summary>
        public string LastZentelixLoginUserId { get; set; }
    }
}
