/*
 * Product kinds whose XmlEnum names match the member identifiers.
 */
using System.Xml.Serialization;

namespace LANTAVO.Desktop.Communication.DataContract.Information
{
    public enum ProductType
    {
        [XmlEnum("YIFEI")]
        YIFEI,
        [XmlEnum("E10")]
        E10,
        [XmlEnum("COMMON")]
        COMMON
    }
}
