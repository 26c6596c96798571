namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// Case details attached to an issue. The coefficient and urgency fields are nullable, so a
    /// missing value stays null rather than becoming zero.
    /// </summary>
    public class IssueCasedetail
    {
        /// <summary>
        /// 问题单OID
        /// </summary>
        public string IssueId { set; get; }

        /// <summary>
        /// 问题单类别
        /// </summary>
        public string IssueClassification { set; get; }

        /// <summary>
        /// ERP系统代号
        /// </summary>
        public string ErpSystemCode { set; get; }
        /// <summary>
        /// 程式代号
        /// </summary>
        public string ProgramCode { set; get; }

        /// <summary>
        /// 缺失系数
        /// </summary>
        public int? coefficientId { set; get; }

        /// <summary>
        /// 紧急等级
        /// </summary>
        public int? issueLevel { set; get; }

        /// <summary>
        /// CASE关联文档附件地址
        /// </summary>
        public string chatfileHelp { get; set; }

    }
}
