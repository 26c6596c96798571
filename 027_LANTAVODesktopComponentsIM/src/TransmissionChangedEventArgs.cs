/*
 * Event data carrying a DocMessage, with RequestType starting as Message and left settable
 * afterwards.
 */
using System;

namespace LANTAVO.Desktop.Components.IM
{
	public class TransmissionChangedEventArgs : EventArgs
	{
		public TransmissionChangedEventArgs(MessageCenter.DocMessage data)
		{
			this.DocMessage = data;
			this.RequestType = MessageCenter.RequestType.Message;
		}

		public MessageCenter.DocMessage DocMessage { get; set; }

		public MessageCenter.RequestType RequestType { get; set; }
	}
}
