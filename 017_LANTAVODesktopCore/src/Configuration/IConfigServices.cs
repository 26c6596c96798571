/*
 * Each interface adds no members and only fixes the config model as the generic argument. This
 * gives every config file its own interface type, which a service implements and a caller depends
 * on. Ten interfaces take the per-user base and ten the shared base, counting the VNC one. The
 * shell's second instance reads ShellConfig before any window opens, to load the language that
 * gives the running window its title.
 */
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    // The config-service interfaces the services in this folder implement. Per-user files take
    // IUserConfigFileService, shared files IConfigFileService; callers use only the base members.
    public interface IShellConfigService : IUserConfigFileService<ShellConfig> { }
    /// <summary>
    /// Per-user settings of the Zentelix shell, kept apart from the main shell's ShellConfig.
    /// </summary>
    public interface IZentelixShellConfigService : IUserConfigFileService<ZentelixShellConfig> { }
    public interface ICcConfigService : IUserConfigFileService<CcInfoConfig> { }
    public interface IContactInfoConfigService : IUserConfigFileService<ContactInfoConfig> { }
    public interface IExperienceConfigService : IUserConfigFileService<ExperienceConfig> { }
    public interface IIMSettingService : IUserConfigFileService<IMSettingConfig> { }
    public interface ILoginAnnService : IUserConfigFileService<LoginAnnConfig> { }
    public interface IDetectInstallConfigService : IUserConfigFileService<DetectInstallConfig> { }
    public interface ISubmitIssueService : IUserConfigFileService<SubmitIssueConfig> { }
    public interface ITIssueConfigService : IUserConfigFileService<TIssueInfoConfig> { }

    /// <summary>
    /// LastLoginConfig and LastZentelixLoginConfig are shared files, not per-user ones, like the
    /// other interfaces in this group.
    /// </summary>
    public interface ILastLoginConfigService : IConfigFileService<LastLoginConfig> { }
    public interface ILastZentelixLoginConfigService : IConfigFileService<LastZentelixLoginConfig> { }
    public interface IInstallConfigService : IConfigFileService<InstallConfig> { }
    public interface IMallVideoPlayConfigService : IConfigFileService<MallVideoPlayConfig> { }
    public interface INotifyConfigService : IConfigFileService<NotifyConfig> { }
    public interface IOpenfireConnectionConfigService : IConfigFileService<OpenfireConnectionConfig> { }
    public interface IServiceRegionConfigService : IConfigFileService<ServiceRegionConfig> { }
    public interface ISubmitConfigService : IConfigFileService<SubmitConfig> { }
    public interface IVideoPlayConfigService : IConfigFileService<VideoPlayConfig> { }
}

namespace LANTAVO.Desktop.Core.Configuration.VNC
{
    /// <summary>
    /// Kept in the VNC namespace, so users of the VNC start config need that namespace and not the
    /// one above.
    /// </summary>
    public interface IVNCStartedConfigService : IConfigFileService<VNCStartedConfig> { }
}
