/*
 * Takeover-request payload. The two-argument constructor writes a prompt with the nickname and
 * machine name into Content.
 */
using System;

namespace LANTAVO.Desktop.Communication.DataContract.Remote
{
    public class RemoteTakeoverMessage : RemoteMessageBase
    {
        public RemoteTakeoverMessage()
        {
        }

        public RemoteTakeoverMessage(string machineName ,string userNickName)
        {
            this.Content = String.Format("{0} 机器名：{1} 请求接管当前远程连线！", userNickName, machineName);
        }
    }
}
