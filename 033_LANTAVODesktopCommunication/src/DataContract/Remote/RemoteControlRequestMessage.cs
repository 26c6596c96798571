/*
 * Control-request payload. The two-argument constructor writes a prompt into Content that names
 * the requesting user's nickname and machine name.
 */
using System;

namespace LANTAVO.Desktop.Communication.DataContract.Remote
{
    public class RemoteControlRequestMessage : RemoteMessageBase
    {
        public RemoteControlRequestMessage(string machineName, string userNickName)
        {
            this.Content = String.Format("{0} 机器名：{1} 请求控制您的主机！", userNickName,machineName);
        }

        public RemoteControlRequestMessage()
        {

        }
    }
}
