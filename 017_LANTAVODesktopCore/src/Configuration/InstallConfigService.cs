/*
 * Reads and writes InstallConfig.xml through BaseConfigFileService rather than the user-keyed
 * base. InstallConfig holds three string elements, SCPPath, ERPPath and InstallArea, and sets no
 * defaults of its own.
 */
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// 安装配置。存储了SCP和ERP产品的地址
    /// </summary>
    public class InstallConfigService : BaseConfigFileService<InstallConfig>, IInstallConfigService
    {
        public override string FileName
        {
            get { return @"InstallConfig.xml"; }
        }
    }

    [XmlRoot("InstallConfig")]
    public class InstallConfig : ConfigFile<InstallConfig>
    {
        [XmlElement("SCPPath")]
        public string SCPPath { get; set; }

        [XmlElement("ERPPath")]
        public string ERPPath { get; set; }

        [XmlElement("InstallArea")]
        public string InstallArea { get; set; }
    }
}
