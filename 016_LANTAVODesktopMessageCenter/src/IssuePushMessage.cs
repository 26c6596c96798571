/*
 * Carries one issue push to the message center: the reminder type, the issue's CRM id, its service
 * and related order codes, and an openid key. It also holds a list of overtime entries and lists
 * of CRM ids for today and tomorrow.
 */
using LANTAVO.Desktop.RestfulService.Issue.Model;
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.MessageCenter
{
    public class IssuePushMessage : MessageBase
    {
        public IssuePushMessage(string sessionId)
            : base(sessionId)
        { 
            // Every instance is marked as a system message, whatever the session.
            this.SourceType=SourceType.System;
        }

        /// <summary>
        /// 消息提醒类型
        /// </summary>
        public String issuePushType
        {
            get;
            set;
        }

        /// <summary>
        /// 问题单ID
        /// </summary>
        public String CrmId
        {
            get;
            set;
        }

        /// <summary>
        /// 服务订单号
        /// </summary>
        public String ServiceCode
        {
            get;
            set;
        }

        /// <summary>
        /// 客户关联的服务单号
        /// </summary>
        public String Rendnum
        {
            get;
            set;
        }
		/// <summary>
        /// 微信客户关联的openid
        /// </summary>
        public String Mainkey
        {
            get;
            set;
        }

        /// <summary>
        /// 超时数据集合
        /// </summary>
        public List<IssueOverTime> IssueOverTimeList
        {
            get;
            set;
        }

        /// <summary>
        /// CRM ids are split into two lists, one for today and one for tomorrow.
        /// </summary>
        public List<String> today_crmIds { get; set; }

        public List<String> tomorrow_crmIds { get; set; }
    }
}
