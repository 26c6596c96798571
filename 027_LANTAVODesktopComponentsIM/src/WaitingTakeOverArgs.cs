/*
 * Event data that carries the chat record involved in a waiting takeover.
 */
using System;

namespace LANTAVO.Desktop.Components.IM
{
    public class WaitingTakeOverArgs : EventArgs
    {
        public WaitingTakeOverArgs(UserChatRecord chatRecord)
        {
            ChatRecord = chatRecord;
        }

        public UserChatRecord ChatRecord
        {
            get;
            set;
        }
    }
}
