/*
 * Pairs a crm id with an overtime string and wraps a list of these in EventArgs for event
 * handlers.
 */
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Issue.Model
{
    public class IssueOverTime
    {
        /// <summary>
        /// 服务需求编号
        /// </summary>
        public string crmId { set; get; }
        /// <summary>
        /// 逾时时间
        /// </summary>
        public string overTime { set; get; }

    }

    public class IssueOverTimeArgs : EventArgs
    {
        /// <summary>
        /// The list reference is stored as passed, not copied.
        /// </summary>
        public IssueOverTimeArgs(List<IssueOverTime> issueOverTime)
        {
            this.issueOverTime = issueOverTime;
        }
        public List<IssueOverTime> issueOverTime { set; get; }
    }
}
