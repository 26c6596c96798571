/*
 * Support-request payload. The asker sends its remote id and, with NeedPassword, a password. When
 * the receiving user confirms, the receiving processor passes these to the remote service's Start.
 */
using System;

namespace LANTAVO.Desktop.Communication.DataContract.Remote
{
    public class RemoteNeedSupportMessage : RemoteMessageBase
    {
        private string remoteId;
        private Boolean needPassword;
        private string password;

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
        public RemoteNeedSupportMessage()
        {
        }

        /// <summary>
        /// Formats Content with the nickname first and the machine name second. The parameterless
        /// constructor leaves Content unset.
        /// </summary>
        public RemoteNeedSupportMessage(string machineName, string userNickName)
        {
            this.Content = String.Format("{0} 机器名：{1} 请求您的远程协助！", userNickName,machineName);
        }
    }
}
