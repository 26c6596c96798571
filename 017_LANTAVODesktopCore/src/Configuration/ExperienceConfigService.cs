/*
 * Stores per-user experience settings in experience.xml as a CustomerInfos list of CustomerInfo
 * entries, each pairing a service and product code with five flags. ExperienceConfigService
 * supplies the file name and user id to the user config base, and ExperienceConfig.CreateDefault
 * builds the fallback content.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// 判断是否需要体验推。
    /// </summary>
    [XmlRoot("ExperienceConfig")]
    public class ExperienceConfig : ConfigFile<ExperienceConfig>
    {
        /// <summary>
        /// 客户信息列表
        /// </summary>
        [XmlArray("CustomerInfos")]
        [XmlArrayItem("CustomerInfo")]
        public Collection<CustomerInfo> CustomerInfos { get; set; }

        /// <summary>
        /// The default is not an empty list: it holds exactly one CustomerInfo with empty codes and
        /// every flag false.
        /// </summary>
        public override ExperienceConfig CreateDefault()
        {
            var customerInfo = new CustomerInfo()
            {
                ServiceCode = "",
                ProductCode = "",

                Is30 = false,
                Is10 = false,
                Is3 = false,
                Is2 = false,
                Is1 = false,
            };

            var config = new ExperienceConfig()
            {
                CustomerInfos = new Collection<CustomerInfo>() { customerInfo },
            };
            return config;
        }
    }
    /// <summary>
    /// 客户信息。用来控制配置的读取
    /// </summary>
    public class CustomerInfo
    {
        public string ServiceCode { get; set; }
        public string ProductCode { get; set; }

        public bool Is30 { get; set; }
        public bool Is10 { get; set; }
        public bool Is3 { get; set; }
        public bool Is2 { get; set; }
        public bool Is1 { get; set; }
    }

    public class ExperienceConfigService : UserConfigFileService<ExperienceConfig>, IExperienceConfigService
    {
        /// <summary>
        /// Set once in the constructor and read by both UserId and OldFileName.
        /// </summary>
        private string _userId;

        public ExperienceConfigService(string userId)
        {
            _userId = userId;
        }

        protected override string UserId => _userId;

        public override string FileName
        {
            get { return @"experience.xml"; }
        }

        protected override string OldFileName
        {
            get
            {
                // A blank id gives experience.xml; id u1 gives experience.u1.xml.
                if (string.IsNullOrWhiteSpace(_userId))
                    return "experience.xml";
                else
                    return "experience." + _userId + ".xml";
            }
        }
    }
}
