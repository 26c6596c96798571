namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// One sort column. Ascending when IsAsc is true, descending when false.
    /// </summary>
    public class OrderByItem
    {
        /// <summary>
        /// 排序列名
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// 排序方式 true为正 false 为倒
        /// </summary>
        public bool IsAsc { get; set; }
    }

    /// <summary>
    /// One search condition. SearchType holds the match operator, such as "=" or "like%", applied
    /// to the named column.
    /// </summary>
    public class SearchByItem
    {
        /// <summary>
        /// 查询列名 如：“ProductCode”
        /// </summary>
        public string ColumnsName { get; set; }

        /// <summary>
        /// 查询方式 如：like% 或 =
        /// </summary>
        public string SearchType { get; set; }

        /// <summary>
        /// 查询条件
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Filter criteria for incoming records: archive state, a start and end time window, and
    /// identifiers of related requests and issues.
    /// </summary>
    public class RecordIncomingTimeRange
    {
        public bool Isfiling { get; set; } //归档or不归档
        public string Filing { get; set; } // Y or N
        /// <summary>
        /// Holds "N" or an empty string, while Filing holds "Y" or "N".
        /// </summary>
        public string UnFiling { get; set; }// N or ''
        public string StartTime { get; set; }//开始时间
        public string EndTime { get; set; }//终止时间
        public string TimeRange { get; set; }
        public string IncomingId { get; set; }//进件单主键or请求主键ID

        /// <summary>
        /// Wctc扩展-此属性用于查询申请单对应issue的附件md5 (ID英文源码中用的都是大写,保持一致)
        /// </summary>
        public string ApplyId { get; set; }//申请单ID
        public string IssueId { get; set; } //问题单OID
        public string IssueCrmId { get; set; }//问题单CRMID
        public string IssueStatus { get; set; }

        public string RelatedIssue { get; set; }
        public string RelatedIssueCrmId { get; set; }
        public string ShowIssueCrmId { get; set; }
    }
}
