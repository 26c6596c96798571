/*
 * Names the four kinds of audio message: a request, its refusal, its acceptance and a disconnect.
 */
namespace LANTAVO.Desktop.MessageCenter.Entity.Message
{
    public enum AudioMessageType
    {
        Request,
        RequestRefused,
        RequestAccepted,
        RequestDisconnect
    }
}
