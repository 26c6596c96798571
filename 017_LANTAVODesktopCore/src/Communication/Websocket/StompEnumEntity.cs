/*
 * EnumStompCommand names the STOMP frame commands; EnumStatusCode is a separate set of connection
 * and frame states, which StompFrame carries as Code.
 */
namespace LANTAVO.Desktop.Core.Communication.Websocket
{
    public enum EnumStompCommand
    {
        CONNECT,
        CONNECTED,
        SEND,
        SUBSCRIBE,
        UNSUBSCRIBE,
        ACK,
        NACK,
        BEGIN,
        COMMIT,
        ABORT,
        DISCONNECT,
        MESSAGE,
        RECEIPT,
        ERROR
    }

    public enum EnumStatusCode
    {
        OPENSERVER,
        CANNOTOPENSERVER,
        SERVERCLOSED,
        SERVERERROR,
        CONNECTED,
        MESSAGE,
        RECEIPT,
        ERROR
    }
}
