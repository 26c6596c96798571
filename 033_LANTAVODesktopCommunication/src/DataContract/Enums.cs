/*
 * Envelope enums used by MessageBase. Each member's XmlEnum name equals its identifier, so XML
 * serialization writes and reads the plain member name.
 */
using System.Xml.Serialization;

namespace LANTAVO.Desktop.Communication.DataContract
{
    public enum MessageType
    {
        [XmlEnum("Chat")]
        Chat,
        [XmlEnum("Information")]
        Information,
        [XmlEnum("Remote")]
        Remote,
        [XmlEnum("Announcement")]
        Announcement,
        [XmlEnum("Document")]
        Document
    }

    public enum SourceType
    {
        [XmlEnum("LANTAVO")]
        LANTAVO,
        [XmlEnum("System")]
        System,
        [XmlEnum("User")]
        User
    }
}
