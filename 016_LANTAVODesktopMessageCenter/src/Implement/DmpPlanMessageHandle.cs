/*
 * Deserializes an incoming JSON payload into a DmpPlanMessage and puts it through two steps.
 * BeforeHandle subscribers may veto it through the shared event args. A vetoed message is written
 * to the operation log with its plan id and the cancel reason, and is not displayed. Otherwise
 * OnMessage is raised with the message marked as received and typed DmpPlan.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Notify;
using System.Text;

namespace LANTAVO.Desktop.MessageCenter.Implement
{
    internal class DmpPlanMessageHandle :IMessageHandle
    {
        public event System.EventHandler<BeforeHandleEventArgs> BeforeHandle;

        public event System.EventHandler<ConfirmRequestEventArgs> ConfirmRequest;

        public event System.EventHandler<IqMessageEventArgs> OnIqMessage;

        public event System.EventHandler<MessageDisplayedEventArgs> OnMessage;

        public event System.EventHandler<SpecialEventArgs> SpecialHandle;

        public void Handle(string messageData)
        {
            var dmpPlanMsgService = LANTAVO.Common.JsonHelper.DeserializeJsonToObject<DmpPlanMessage>(messageData, false);

            // One args instance goes to every BeforeHandle subscriber, so any handler that sets
            // IsCancel stops display, even if a later handler does nothing.
            BeforeHandleEventArgs e = new BeforeHandleEventArgs(dmpPlanMsgService);

            if (BeforeHandle != null)
            {
                BeforeHandle(this, e);
            }

            if (e.IsCancel)
            {
                // The log entry reads "Dmp Plan planId:<id> handle cancel." followed by the cancel
                // reason on the next line.
                StringBuilder sb = new StringBuilder("Dmp Plan planId:");
                sb.Append(dmpPlanMsgService.planId);
                sb.AppendLine(" handle cancel.");
                sb.Append(e.CancelReason);
                LogHelper.OperationLog(TextChatLogHead.FilteredAnnouncement, sb.ToString());
                return;
            }

            if (OnMessage != null)
            {
                OnMessage(this, new MessageDisplayedEventArgs(dmpPlanMsgService, DisplayType.Received, ESMessageType.DmpPlan));
            }
        }
    }
}
