namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// Holds the submitter's contact details as plain strings. Each starts as null, and nothing is
    /// checked here.
    /// </summary>
    public class IssueCommonInfo
    {
        /// <summary>
        /// 交修人姓名
        /// </summary>
        public string Submitter { get; set; }

        /// <summary>
        /// 交修人电子邮件
        /// </summary>
        public string SubmitterMail { get; set; }

        /// <summary>
        /// 交修人座机
        /// </summary>
        public string SubmitterTelephone { get; set; }

        /// <summary>
        /// 交修人QQ
        /// </summary>
        public string SubmitterQQ { get; set; }

        /// <summary>
        /// 交修人手机
        /// </summary>
        public string SubmitterCellphoneTw { get; set; }
    }
}
