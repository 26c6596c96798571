/*
 * Stores, per user in serviceLanguage.xml, a chosen language for each product within each service
 * region. ServiceLanguageConfig holds one ServiceLanguageInfo per region entry, and each of those
 * lists ProductCode and Language pairs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    public class ServiceLanguageConfig : ConfigFile<ServiceLanguageConfig>
    {
        /// <summary>
        /// Both this constructor and ServiceLanguageInfo's create empty lists, so every nesting
        /// level starts non-null.
        /// </summary>
        public ServiceLanguageConfig()
        {
            ServiceLanguageInfoList = new List<ServiceLanguageInfo>();
        }
        public List<ServiceLanguageInfo> ServiceLanguageInfoList { get; set; }
    }

    public class ServiceLanguageInfo
    {
        public ServiceLanguageInfo()
        {
            SelectedProductLanguageList = new List<SelectedProductLanguageInfo>();
        }
        public string ServiceRegion { get; set; }
        public List<SelectedProductLanguageInfo> SelectedProductLanguageList { get; set; }

    }

    public class SelectedProductLanguageInfo
    {
        public string ProductCode { get; set; }
        public string Language { get; set; }
    }

    public class ServiceLanguageConfigService : UserConfigFileService<ServiceLanguageConfig>, IServiceLanguageConfigService
    {
        /// <summary>
        /// 获取当前登录用户。
        /// </summary>
        public string CurrentUserId
        {
            // Exposes the base's protected UserId, so code outside the class can see whose file
            // this service reads.
            get
            {
                return UserId;
            }
        }

        public override string FileName
        {
            get { return @"serviceLanguage.xml"; }
        }
    }
}
