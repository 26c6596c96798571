/*
 * Refusal payload. Content is the RemoteRequestRefusedMessage resource, or null when that resource
 * is absent.
 */
using System.Windows;

namespace LANTAVO.Desktop.Communication.DataContract.Remote
{
    public class RemoteRequestRefusedMessage : RemoteMessageBase
    {
        public RemoteRequestRefusedMessage()
        {
            Content = Application.Current.TryFindResource("RemoteRequestRefusedMessage") as string;
        }
    }
}
