/*
 * Callback signature for passing a received StompFrame to a listener.
 */
namespace LANTAVO.Desktop.Core.Communication.Websocket
{
    public delegate void Receive(StompFrame frame);
}
