/*
 * Holds lists of crm ids for today and tomorrow and wraps them in EventArgs, so an event can pass
 * them to its handlers.
 */
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Issue.Model
{
    public class IssueLeaveMessage
    {
        /// <summary>
        /// 今日
        /// </summary>
        public List<string> today_crmIds { set; get; }

        /// <summary>
        /// 明日
        /// </summary>
        public List<string> tomorrow_crmIds { set; get; }
    }

    public class IssueLeaveMessageArgs : EventArgs
    {
        /// <summary>
        /// The given object is stored as is; null is accepted.
        /// </summary>
        public IssueLeaveMessageArgs(IssueLeaveMessage issueLeaveMessage)
        {
            this.issueLeaveMessage = issueLeaveMessage;
        }
        public IssueLeaveMessage issueLeaveMessage { set; get; }
    }

}
