/*
 * Event data raised before a message is handled. Handlers can cancel it with a reason, and
 * NeedSendBackMessage starts true until a handler clears it.
 */
using System;

namespace LANTAVO.Desktop.MessageCenter
{
	/// <summary>
	/// MessageManager.BeforeHandleEventArgs
	/// </summary>
	public class BeforeHandleEventArgs : EventArgs
	{
		public BeforeHandleEventArgs(MessageBase message)
		{
			this.Message = message;
            this.NeedSendBackMessage = true;
		}

		public MessageBase Message { get; private set; }

		public bool IsCancel { get; set; }

		public string CancelReason { get; set; }

        /// <summary>
        /// 为了降低耦合，已考虑需要发送BackMessage的消息接收状态的处理情况
        /// </summary>
        public bool NeedSendBackMessage { get; set; }
	}
}
