/*
 * Keeps per-user IM preferences in imSetting.xml. IMSettingService gives the user config base its
 * file name and user id, and IMSettingConfig is the serialized shape under an ImSettingConfig
 * root.
 */
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    public class IMSettingService : UserConfigFileService<IMSettingConfig>, IIMSettingService
    {
        private string _userId;

        public IMSettingService(string userId)
        {
            _userId = userId;
        }

        protected override string UserId => _userId;

        public override string FileName
        {
            get { return @"imSetting.xml"; }
        }

        protected override string OldFileName
        {
            get
            {
                // A blank id gives imSetting.xml; id u1 gives imSetting.u1.xml.
                if (string.IsNullOrWhiteSpace(_userId))
                    return "imSetting.xml";
                else
                    return "imSetting." + _userId + ".xml";
            }
        }
    }

    [XmlRoot("ImSettingConfig")]
    public class IMSettingConfig : ConfigFile<IMSettingConfig>
    {
        [XmlElement("IsCtrlEnter")]
        public bool IsCtrlEnter { get; set; }

        /// <summary>
        /// 截图功能-截图时隐藏顶层窗口。允许用户设置。
        /// </summary>
        [XmlElement("PrintScreenHiddenOwnerWindow")]
        public bool? PrintScreenHiddenOwnerWindow { get; set; }
    }
}
