using LANTAVO.Common;
using System;
using System.Text;

namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// 问题推送消息处理类: an issue push (evaluation, agreed date, overtime) is raised as received.
    /// </summary>
    internal class IssuePushMessageHandle : IMessageHandle
    {
        public event EventHandler<BeforeHandleEventArgs> BeforeHandle;

        public event EventHandler<ConfirmRequestEventArgs> ConfirmRequest;

        public event EventHandler<IqMessageEventArgs> OnIqMessage;

        public event EventHandler<MessageDisplayedEventArgs> OnMessage;

        public event EventHandler<SpecialEventArgs> SpecialHandle;

        public void Handle(string messsageData)
        {
            var msgData = JsonHelper.DeserializeJsonToObject<IssuePushMessage>(messsageData, false);

            BeforeHandleEventArgs eventArgs = new BeforeHandleEventArgs(msgData);
            if (BeforeHandle != null)
            {
                BeforeHandle(this, eventArgs);
            }

            if (eventArgs.IsCancel)
            {
                StringBuilder eventArgsLog = new StringBuilder("Filter IssuePush message crmId:");
                eventArgsLog.Append(msgData.CrmId);
                eventArgsLog.AppendLine(" handle cancel.");
                eventArgsLog.Append(eventArgs.CancelReason);
                LogHelper.OperationLog("IssueEvaluation", eventArgsLog.ToString());
                return;
            }

            if (OnMessage != null)
            {
                OnMessage(this, new MessageDisplayedEventArgs(msgData, DisplayType.Received, ESMessageType.IssuePush));
            }
        }
    }
}
