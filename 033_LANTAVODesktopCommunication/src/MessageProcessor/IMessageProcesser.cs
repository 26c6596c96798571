/*
 * A processor handles one incoming STOMP frame at a time and also inherits the IComfirm members.
 */
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Communication.Websocket;

namespace LANTAVO.Desktop.Communication.MessageProcessor
{
    public interface IMessageProcesser:IComfirm
    {
        void Handle(StompFrame frame);
    }
}
