/*
 * Json.NET reads support-case data into these types, one class per payload. The lowercase property
 * names must match the JSON keys exactly. Issue holds one case with its dated progress entries.
 * IssueCount holds per-state totals of a user's cases.
 */
using Newtonsoft.Json;
using LANTAVO.Desktop.Core;
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.Client.IssueView.Model
{
    public class Issue
    {
        public string issueId { set; get; }
        public string crmId { set; get; }
        public string serviceStaff { set; get; }
        public string description { set; get; }
        /// <summary>
        /// Every DateTime in these classes is read and written through TimeZoneTransferConverter
        /// instead of Json.NET's default date handling. A date whose key is absent stays
        /// DateTime.MinValue.
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime createDateTime { set; get; }
        public string status { set; get; }
        public string issuerEmail { set; get; }
        public string productVersion { set; get; }
        /// <summary>
        /// If the key is missing the flag stays false.
        /// </summary>
        public bool isNeedApprove { set; get; }
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime approvetime { set; get; }
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime accepttime { set; get; }
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime closstime { set; get; }
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime returntime { set; get; }
        /// <summary>
        /// Stays null when the JSON has no progress array, so callers must check before iterating.
        /// </summary>
        public List<IssueProgress> issueProgresses { set; get; }
    }

    public class IssueProgress
    {
        public string description { set; get; }
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public DateTime progressDateTime { set; get; }
    }

    public class IssueCount
    {
        /// <summary>
        /// Zero is already the int default, so a new instance and one whose JSON omits a key both
        /// report zero for that count.
        /// </summary>
        public IssueCount()
        {
            IssuesCount = 0;
            ClosedIssuesCount = 0;
            ProcessingIssuesCount = 0;
            ReturnedIssuesCount = 0;
            WaitingIssuesCount = 0;
            ApprovingIssuesCount = 0;
        }

        public int IssuesCount { set; get; }
        public int ClosedIssuesCount { set; get; }
        public int ProcessingIssuesCount { set; get; }
        public int ReturnedIssuesCount { set; get; }
        public int WaitingIssuesCount { set; get; }
        /// <summary>
        /// This property is public like the other counts, so Json.NET fills it and callers can read it.
        /// </summary>
        public int ApprovingIssuesCount { set; get; }
    }
}
