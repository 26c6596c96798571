/*
 * Loads global switches from SCP.system.xml once and shares them through the SystemConfigManager
 * singleton. The first read of SystemConfig goes through CheckAndReadConfig, which reads the local
 * file and writes it straight back. Later reads return the cached object, and WriteConfig saves
 * that same object. Edits made to Instance.SystemConfig therefore reach disk only when WriteConfig
 * is called.
 */
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// 整体系统配置类，后续可放入新配置项
    /// </summary>
    [XmlRoot("Config")]
    public class SystemConfig : ConfigFile<SystemConfig>
    {
        /// <summary>
        /// Assigned by the constructor; 10000 ms is 10 seconds.
        /// </summary>
        private const int DEFAULT_WAIT_MILLISECOND = 10000;
        public SystemConfig()
        {
            ApiWaitMillisecond = DEFAULT_WAIT_MILLISECOND;
        }
        /// <summary>
        /// 多异步启动VNC模式，默认单例启动
        /// </summary>
        public bool VNCStartByMultiMode { get; set; }
        /// <summary>
        /// VNC密码设置采用Ini方式开关
        /// </summary>
        public bool VNCSetPwdByIniMode { get; set; }
        /// <summary>
        /// 未主动升级禁用转场广告开关
        /// </summary>
        public bool CloseAdTransition { get; set; }
        /// <summary>
        /// 下载已读转未读口令模式
        /// </summary>
        public bool DownloadReadNoToValue { get; set; }

        /// <summary>
        /// 使用旧程序方式启动模式，默认ClickOnce启动
        /// </summary>
        public bool UseOldAppMode { get; set; }
        /// <summary>
        /// 异步加载图片模式,默认同时加载图片信息
        /// </summary>
        public bool AsyncLoadImageMode { get; set; }
        /// <summary>
        /// 服务商接口等待耗时(超过该时间则会重新下载最新服务)
        /// </summary>
        public int ApiWaitMillisecond { get; set; }

        /// <summary>
        /// 是否不用admin账号 true:不使用 false:使用
        /// </summary>
        public bool NotUseAdminAccount { get; set; }

        /// <summary>
        /// 是否开启了打印调试日志, false:未开启 true:开启
        /// </summary>
        public bool NeedDebugLog { get; set; }
    }

    public class SystemConfigManager
    {
        private static SystemConfigManager _instance;

        private SystemConfigManager() { }
        private static readonly object _locker = new object();

        ISystemConfigService _systemConfigSrv;

        /// <summary>
        /// 获取SystemConfigManager单一实例
        /// </summary>
        public static SystemConfigManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from creating two
                // instances.
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        if (_instance == null)
                            _instance = new SystemConfigManager();
                    }
                }
                return _instance;
            }
        }

        private ISystemConfigService SystemConfigSrv
        {
            get {
                if (_systemConfigSrv == null)
                {
                    _systemConfigSrv= new SystemConfigService();
                }
                return _systemConfigSrv;
            }
        }

        SystemConfig _systemConfig;
        /// <summary>
        /// 获取SystemConfig的单一实例
        /// </summary>
        public SystemConfig SystemConfig
        {
            get
            {
                // Loaded once per process; after that the file is not reread, so outside edits to
                // SCP.system.xml are not seen by this object.
                if (_systemConfig == null)
                {
                    _systemConfig = SystemConfigSrv.CheckAndReadConfig();
                }
                return _systemConfig;
            }
        }

        public void WriteConfig()
        {
            // Saves the cached instance, loading it first if nothing has read it yet.
            SystemConfigSrv.WriteLocal(this.SystemConfig);
        }
    }

    internal sealed class SystemConfigService : BaseConfigFileService<SystemConfig>, ISystemConfigService
    {
        public override string FileName
        {
            get { return @"SCP.system.xml"; }
        }

        public SystemConfig CheckAndReadConfig()
        {
            // Writes the read result back at once, so the saved file matches what ReadLocal
            // returned, including any properties the file lacked.
            var result = this.ReadLocal();
            this.WriteLocal(result);
            return result;
        }

        /// <summary>
        /// A named wrapper around WriteLocal.
        /// </summary>
        public void WriteConfig(SystemConfig config)
        {
            this.WriteLocal(config);
        }
    }
}
