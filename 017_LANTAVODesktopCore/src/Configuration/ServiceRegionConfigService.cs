/*
 * Keeps the selected service region as one string in serviceRegion.xml, read and written through
 * the non-user config base.
 */
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;


namespace LANTAVO.Desktop.Core.Configuration
{
    public class ServiceRegionConfigService : BaseConfigFileService<ServiceRegionConfig>, IServiceRegionConfigService
    {
        public override string FileName
        {
            get { return @"serviceRegion.xml"; }
        }
        /// <summary>
        /// Empty constructor; all behavior comes from the base and FileName.
        /// </summary>
        public ServiceRegionConfigService()
        {

        }
    }

    /// <summary>
    /// 服务区域信息类
    /// </summary>
    public class ServiceRegionConfig : ConfigFile<ServiceRegionConfig>
    {
        public string ServiceRegion { get; set; }
    }
}
