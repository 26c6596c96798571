namespace LANTAVO.Desktop.MessageCenter.Implement
{
    /// <summary>
    /// 问题推送消息处理类: an issue push (evaluation, agreed date, overtime) is raised as received.
    /// </summary>
    internal class IssuePushMessageHandle : ReceivedMessageHandle<IssuePushMessage>
    {
        public IssuePushMessageHandle() : base(ESMessageType.IssuePush, "IssueEvaluation")
        {
        }

        protected override string Describe(IssuePushMessage message)
        {
            return "IssuePush message crmId:" + message.CrmId;
        }
    }
}
