/*
 * Stores the time of the last issue submission as a plain string under the SubmitIssueConfig root.
 * No CreateDefault override is given here.
 */
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    [XmlRoot(ElementName = "SubmitIssueConfig")]
    public class SubmitIssueConfig : ConfigFile<SubmitIssueConfig>
    {
        [XmlElement(ElementName = "LastSubmitTime")]
        public string LastSubmitTime { get; set; } // 上次提交问题时间

    }
}
