/*
 * Event data that carries the receiver's user info, set once through the constructor.
 */
using LANTAVO.Desktop.RestfulService.Account;
using System;

namespace LANTAVO.Desktop.Components.IM
{
    internal class ReceiverInfoChangedEventArgs : EventArgs
    {
        public ReceiverInfoChangedEventArgs(UserInfo userInfo)
        {
            UserInfo = userInfo;
        }

        public UserInfo UserInfo { get; private set; }
    }
}
