/*
 * Implements the message-handle contract as a no-op: it declares the handler events but never
 * raises them.
 */
namespace LANTAVO.Desktop.MessageCenter.Implement
{
    using System;

    internal class ReceiptMessageHandle : IMessageHandle
    {
        public event EventHandler<BeforeHandleEventArgs> BeforeHandle;
        public event EventHandler<ConfirmRequestEventArgs> ConfirmRequest;
        public event EventHandler<IqMessageEventArgs> OnIqMessage;
        public event EventHandler<MessageDisplayedEventArgs> OnMessage ;
        public event EventHandler<SpecialEventArgs> SpecialHandle;
        /// <summary>
        /// Returns at once without reading messageData, so no subscriber of the events above is
        /// notified.
        /// </summary>
        public void Handle(string messageData)
        {
        }
    }
}
