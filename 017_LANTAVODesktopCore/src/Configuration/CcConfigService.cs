/*
 * Keeps a per-user CC e-mail address in ccInfo.xml. CcConfigService gives the user config base its
 * file name and the user id passed to its constructor, and CcInfoConfig is the XML shape: a
 * CcConfig root holding one CCUserEmail element.
 */
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    public class CcConfigService : UserConfigFileService<CcInfoConfig>, ICcConfigService
    {
        private string _userId;
        public CcConfigService(string userId)
        {
            _userId = userId;
        }
        protected override string UserId => _userId;

        public override string FileName
        {
            get { return @"ccInfo.xml"; }
        }

        protected override string OldFileName
        {
            get
            {
                // A null or whitespace id gives the bare name; id u1 gives ccInfo.u1.xml.
                if (string.IsNullOrWhiteSpace(_userId))
                    return "ccInfo.xml";
                else
                    return "ccInfo." + _userId + ".xml";
            }
        }
    }

    [XmlRoot("CcConfig")]
    public class CcInfoConfig : ConfigFile<CcInfoConfig>
    {
        [XmlElement("CCUserEmail")]
        public string CCUserEmail { get; set; }
    }
}
