/*
 * Stores the last signed-in user id in lastLogin.xml; ShellConfigService reads it to pick a user
 * folder and updates it when saving.
 */
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    public class LastLoginConfigService : BaseConfigFileService<LastLoginConfig>, ILastLoginConfigService
    {
        public override string FileName
        {
            get { return @"lastLogin.xml"; }
        }
    }

    public class LastLoginConfig : ConfigFile<LastLoginConfig>
    {
        public string LastLoginUserId { get; set; }
    }
}
