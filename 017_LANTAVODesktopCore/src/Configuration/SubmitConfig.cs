/*
 * Defines the XML-serialized customer submission settings under the root element CustomerInfo.
 * They hold the service code, customer name, product code, category and version, a server URL, one
 * nested contact and a license code. CreateDefault sets every text value to empty except the
 * server URL, and it supplies a contact whose text fields are all empty.
 */
using System.Xml.Serialization;
using LANTAVO.Desktop.Core.Services.File;

namespace LANTAVO.Desktop.Core.Configuration
{
    /// <summary>
    /// The root element name differs from the class name, so a saved file uses CustomerInfo.
    /// </summary>
    [XmlRoot(ElementName = "CustomerInfo")]
    public class SubmitConfig : ConfigFile<SubmitConfig>
    {
        [XmlElement(ElementName = "ServiceCode")]
        public string ServiceCode { get; set; }

        [XmlElement(ElementName = "CustomerName")]
        public string CustomerName { get; set; }

        [XmlElement(ElementName = "ProductCode")]
        public string ProductCode { get; set; } // 所属产品

        [XmlElement(ElementName = "ProductCategory")]
        public string ProductCategory { get; set; } // 所属产品品类

        [XmlElement(ElementName = "ProductVersion")]
        public string ProductVersion { get; set; } // 所属产品版本

        [XmlElement(ElementName = "ServerURL")]
        public string ServerURL { get; set; } // 服务器url

        /// <summary>
        /// Serialized as a single ContactInfo element whose children are that type's public
        /// properties, IsLastUsed included.
        /// </summary>
        [XmlElement(ElementName = "ContactInfo")]
        public ContactInfo ContactInfo { get; set; } // 客户联系人信息

        [XmlElement(ElementName = "LicenseCode")]
        public string LicenseCode { get; set; } // 序列号

        /// <summary>
        /// ServerURL is the only default that is not an empty string. The nested ContactInfo is
        /// created here, so a default config never has it null.
        /// </summary>
        public override SubmitConfig CreateDefault()
        {
            return new SubmitConfig
            {
                ServiceCode = "",
                CustomerName = "",
                ProductCode = "",
                ProductCategory = "",
                ProductVersion = "",
                ServerURL = "https://cloud-service.example/api",
                LicenseCode = "",
                ContactInfo = new ContactInfo()
                {
                    ContactName = "",
                    Email = "",
                    Telphone = "",
                    Cellphone = "",
                    QQ = ""
                }
            };
        }
    }
}
