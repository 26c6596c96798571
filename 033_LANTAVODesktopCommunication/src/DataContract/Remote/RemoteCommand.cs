/*
 * Values of the "command" header on remote frames. RemoteMessageProcesser parses that header into
 * these members without regard to case.
 */
using System.Xml.Serialization;

namespace LANTAVO.Desktop.Communication.DataContract.Remote
{
    public enum RemoteCommand
    {
        [XmlEnum("NeedSupport")]
        NeedSupport,
        [XmlEnum("ControlRequest")]
        ControlRequest,
        [XmlEnum("TakeoverRequest")]
        TakeoverRequest,
        [XmlEnum("RequestRefused")]
        RequestRefused,
        [XmlEnum("RequestAccepted")]
        RequestAccepted
    }
}
