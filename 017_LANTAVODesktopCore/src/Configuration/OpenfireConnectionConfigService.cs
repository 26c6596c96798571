/*
 * Holds IM server connection settings in openfire.connection.config.xml through the non-user
 * config base. The properties carry no XmlElement attributes, so each is stored under its own
 * property name. Port and SubPort are ints and default to 0.
 */
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    public class OpenfireConnectionConfigService : BaseConfigFileService<OpenfireConnectionConfig>, IOpenfireConnectionConfigService
    {
        public override string FileName
        {
            get { return @"openfire.connection.config.xml"; }
        }
    }

    public class OpenfireConnectionConfig : ConfigFile<OpenfireConnectionConfig>
    {
        /// <summary>
        /// HTTP绑定路径HOST
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// 连接的DOMAIN
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// IM通讯端口
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// subport
        /// </summary>
        public int SubPort { get; set; }

        /// <summary>
        /// 是否使用subport连接
        /// </summary>
        public bool? IsUseSubport { get; set; }

        /// <summary>
        /// 服务区
        /// </summary>
        public string ServiceRegion { get; set; }
    }
}
