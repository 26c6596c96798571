/*
 * Holds contact settings that are serialized to XML: a list of contact entries and a chat
 * transmission value. CreateDefault returns one contact with every text field empty and
 * ChatTransmission set to "0".
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// The root element is written as ExcuteRecords, the same root name that VideoPlayConfig uses.
    /// </summary>
    [XmlRoot(ElementName = "ExcuteRecords")]
    public class ContactInfoConfig : ConfigFile<ContactInfoConfig>
    {
        [XmlArray("ContactInfos")]
        [XmlArrayItem("ContactInfo")]
        public Collection<ContactInfo> ContactInfos { get; set; } // 联系人信息

        [XmlElement(ElementName="ChatTransmission")]
        public string ChatTransmission { get; set; } // 聊天传输方式

        public override ContactInfoConfig CreateDefault()
        {
            var contactInfo = new ContactInfo()
            {
                ContactName = "",
                Email = "",
                Telphone = "",
                Cellphone = "",
                QQ = ""
            };
            return new ContactInfoConfig()
            {
                ContactInfos = new Collection<ContactInfo>() { contactInfo },
                ChatTransmission = "0"
            };
        }
    }

    /// <summary>
    /// The same type appears twice: it is a list item here, and SubmitConfig holds a single one as
    /// its ContactInfo element.
    /// </summary>
    public class ContactInfo
    {
        public string ContactName { get; set; }

        public string Email { get; set; }

        public string Telphone { get; set; }

        public string Cellphone { get; set; }

        public string QQ { get; set; }

        /// <summary>
        /// CreateDefault does not set this flag, so a default contact has it as false.
        /// </summary>
        public bool IsLastUsed { get; set; }
    }
}
