/*
 * Base for remote payloads. It presets the envelope as a Remote message from the LANTAVO source.
 */
namespace LANTAVO.Desktop.Communication.DataContract.Remote
{
    public class RemoteMessageBase : MessageBase
    {
        public RemoteMessageBase()
        {
            this.SourceType = DataContract.SourceType.LANTAVO;
            this.MessageType = DataContract.MessageType.Remote;
        }
    }
}
