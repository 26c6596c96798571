/*
 * Acceptance payload that tells the requester which remote id and password to connect with. The
 * processor sends it from its Ready and Disconnected handlers and, on receipt, starts a connection
 * with those values.
 */
using System;
using System.Resources;
using System.Windows;

namespace LANTAVO.Desktop.Communication.DataContract.Remote
{
    public class RemoteRequestAcceptedMessage : RemoteMessageBase
    {
        private String remoteId;
        private Boolean needPassword;
        private String password;

        public RemoteRequestAcceptedMessage()
        {
            // Requires a running WPF Application. Content is null when the resource is missing or
            // is not a string.
            Content = Application.Current.TryFindResource("RemoteRequestAcceptedMessage") as string;
        }

        public String RemoteId
        {
            get { return remoteId; }
            set { remoteId = value; }
        }

        public Boolean NeedPassword
        {
            get { return needPassword; }
            set { needPassword = value; }
        }

        public String Password
        {
            get { return password; }
            set { password = value; }
        }
    }
}
