/*
 * Keeps a per-user last login time for the announcement feature in loginAnn.xml. LoginAnnService
 * passes the file name and user id to the user config base, and LoginAnnConfig is the one-element
 * document.
 */
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// 公告
    /// </summary>
    public class LoginAnnService : UserConfigFileService<LoginAnnConfig>, ILoginAnnService
    {
        private string _userId;

        public LoginAnnService(string userId)
        {
            _userId = userId;
        }

        protected override string UserId => _userId;

        public override string FileName
        {
            get { return @"loginAnn.xml"; }
        }

        protected override string OldFileName
        {
            get
            {
                // A blank id gives loginAnn.xml; id u1 gives loginAnn.u1.xml.
                if (string.IsNullOrWhiteSpace(_userId))
                    return "loginAnn.xml";
                else
                    return "loginAnn." + _userId + ".xml";
            }
        }
    }

    [XmlRoot("LoginAnnConfig")]
    public class LoginAnnConfig : ConfigFile<LoginAnnConfig>
    {
        /// <summary>
        /// 上次登录时间
        /// </summary>
        [XmlElement("LastLoginTime")]
        public string LastLoginTime { get; set; }
    }
}
