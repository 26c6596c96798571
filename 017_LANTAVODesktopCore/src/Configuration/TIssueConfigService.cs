/*
 * Keeps a per-user list of TIssueInfo entries in tIssueInfo.xml, each naming a product code, site
 * and enterprise number. TIssueConfigService supplies the file name and user id to the user config
 * base.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    public class TIssueConfigService : UserConfigFileService<TIssueInfoConfig>, ITIssueConfigService
    {
        private string _userId;
        public TIssueConfigService(string userId)
        {
            _userId = userId;
        }

        protected override string UserId => _userId;

        public override string FileName
        {
            get { return @"tIssueInfo.xml"; }
        }

        protected override string OldFileName
        {
            get
            {
                // A blank id gives tIssueInfo.xml; id u1 gives tIssueInfo.u1.xml.
                if (string.IsNullOrWhiteSpace(_userId))
                    return "tIssueInfo.xml";
                else
                    return "tIssueInfo." + _userId + ".xml";
            }
        }
    }

    [XmlRoot("TIssueInfoConfig")]
    public class TIssueInfoConfig : ConfigFile<TIssueInfoConfig>
    {
        [XmlArray("TIssueInfos")]
        [XmlArrayItem("TIssueInfo")]
        public Collection<TIssueInfo> TIssueInfos { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public TIssueInfoConfig()
        {
            // Starts empty rather than null, so code using this constructor can add to TIssueInfos
            // directly.
            TIssueInfos = new Collection<TIssueInfo>();
        }
    }

    public class TIssueInfo
    {
        public TIssueInfo()
        {
            // All three strings start empty, not null.
            ProductCode = "";
            Site = "";
            EnterpriseNo = "";
        }

        /// <summary>
        /// 产品CODE
        /// </summary>
        public string ProductCode { get; set; }

        public string Site { get; set; }

        public string EnterpriseNo { get; set; }
    }
}
