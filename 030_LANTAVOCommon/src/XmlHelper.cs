using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace LANTAVO.Common
{
    /// <summary>
    /// ReSharper / Options / Code Inspection / Inspection Severity 處
    ///    Substitute empty default value with null  認為這違反標準是錯的 故調整為 none
    ///    Common practice is to use null as the default value for reference types.
    ///    表示這佔用系統差不到什麼 不用認為是問題 跟java常見用法不同 整個系統不改
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// Returns null for a null value; otherwise XML with no declaration, indented, and no
        /// xsi/xsd namespace attributes on the root.
        /// </summary>
        public static string Serialize<T>(T value)
        {
            if (value == null)
            {
                return null;
            }
            var srl = new XmlSerializer(typeof(T));
            // Adding the empty prefix mapped to the empty namespace stops XmlSerializer from
            // writing its default xmlns:xsi and xmlns:xsd attributes.
            var emptyNamepsaces = new XmlSerializerNamespaces();
             emptyNamepsaces.Add("", "");
            // ReSharper disable once IdentifierTypo
            var  setting = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                Encoding = Encoding.UTF8,
                Indent = true,
            };
            using (var ms = new StringWriter())
            {
                using (var writer = XmlWriter.Create(ms, setting))
                {
                    srl.Serialize(writer, value, emptyNamepsaces);
                }
                // The XmlWriter must be disposed first so its buffered output is flushed into the
                // StringWriter before it is read.
                return ms.ToString();
            }
        }

        /// <summary>
        /// A null or empty string gives default(T), which is null for reference types; malformed
        /// XML throws from Deserialize.
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return default(T);
            }
            var srl = new XmlSerializer(typeof(T));
            using (var strReader = new StringReader(xml))
            {
                using (var reader = XmlReader.Create(strReader))
                {
                    return (T)srl.Deserialize(reader);
                }
            }
        }
    }
}
