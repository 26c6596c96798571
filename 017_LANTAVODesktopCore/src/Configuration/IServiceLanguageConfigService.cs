/*
 * Per-user ServiceLanguageConfig file service that also exposes the current user's id.
 */
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    public interface IServiceLanguageConfigService : IUserConfigFileService<ServiceLanguageConfig>
    {
        string CurrentUserId { get; }
    }
}
