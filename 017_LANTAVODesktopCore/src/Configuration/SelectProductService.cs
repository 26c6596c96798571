/*
 * Keeps per-user install-detection state in detectInstallConfig.xml. DetectInstallConfig holds a
 * DetectInstallItems list of DetectInstallItem entries, each keyed by a ProgramType string, and
 * DetectInstallConfigService names the file for the user config base. Unlike most services here,
 * it takes no user id in its constructor and does not override UserId, so the user id comes from
 * the base.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// 根据区域自动检测更新提醒相关配置类
    /// </summary>
    [XmlRoot("DetectInstallConfig")]
    public class DetectInstallConfig : ConfigFile<DetectInstallConfig>
    {
        [XmlArray("DetectInstallItems")]
        [XmlArrayItem("DetectInstallItem")]
        public List<DetectInstallItem> DetectInstallItems { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public DetectInstallConfig()
        {
            // A config built by this constructor starts with zero items instead of a null list, so
            // callers can add or search without a null check.
            DetectInstallItems = new List<DetectInstallItem>();
        }
    }

    public class DetectInstallItem
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public DetectInstallItem()
        {
            // New items start with TalkNextTime true and every other bool false; ProgramType and
            // InstallDetectStatus start null.
            TalkNextTime = true;
        }
        /// <summary>
        /// 1.赋值为SCP判断SCP是否需要安装
        /// 2.赋值为ERP判断ERP是否需要安装
        /// </summary>
        public string ProgramType { get; set; }
        /// <summary>
        /// 标记了点击的时间。目前需求时1.1小时以后检测是否需要安装。
        /// 如果是0，则检测。如果不是0，则看是否是第二天，且超过了打开时间的1.1个小时，则检测。
        /// </summary>
        [XmlElement("LastDetectTime")]
        public DateTime LastDetectTime { get; set; }
        /// <summary>
        /// 记录第一次的提升时间。
        /// </summary>
        [XmlElement("PromoteTimestamp")]
        public DateTime PromoteTimestamp { get; set; }
        /// <summary>
        /// 是否需要检测是否需要安装
        /// 默认为空。
        /// </summary>
        [XmlElement("InstallDetectStatus")]
        public string InstallDetectStatus { get; set; }
        /// <summary>
        /// 客户是否让下一次不在提示
        /// </summary>
        [XmlElement("TalkNextTime")]
        public bool TalkNextTime { get; set; }
        /// <summary>
        /// 表示是否已经检测过是否安装过。
        /// 用户点击了否，表示不配置，以后每次不再询问。放在这里。
        /// </summary>
        [XmlElement("IsConfigured")]
        public bool IsConfigured { get; set; }
    }

    /// <summary>
    /// 检查本地是否有需要安装的升级包ConfigService
    /// </summary>
    public class DetectInstallConfigService : UserConfigFileService<DetectInstallConfig>, IDetectInstallConfigService
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public DetectInstallConfigService()
        {

        }
        private string _userId;

        public override string FileName
        {
            get { return @"detectInstallConfig.xml"; }
        }
    }

}
