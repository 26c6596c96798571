using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Issue.Model
{
    /// <summary>
    /// 获取案件对接记录接口返回结果
    /// </summary>
    public class ProcessRecordForCustomerBaseResponse
    {
        /// <summary>
        /// 响应状态
        /// </summary>
        public int status { set; get; }
        /// <summary>
        /// 响应内容
        /// </summary>
        public string statusDescription { set; get; }
        /// <summary>
        /// 返回信息内容
        /// </summary>
        public List<ProcessRecordForCustomer> response { set; get; }
    }

    /// <summary>
    /// Response that wraps one IssueSummary. The name's spelling is part of the type name.
    /// </summary>
    public class IssueSummarytGetResponse : ResponseBase
    {
        private IssueSummary _issueSummary;

        public IssueSummary issueSummary
        {
            get { return this._issueSummary; }
            set { this._issueSummary = value; }
        }
    }

    /// <summary>
    /// One record of handling on a case, as shown to customers, ordered by sequenceNum.
    /// </summary>
    public class ProcessRecordForCustomer
    {
        /// <summary>
        /// 作业顺序
        /// </summary>
        public int sequenceNum { set; get; }
        /// <summary>
        /// 时间
        /// </summary>
        public string time { set; get; }
        /// <summary>
        /// 处理人userId
        /// </summary>
        public string processorUserId { set; get; }
        /// <summary>
        /// 处理人姓名
        /// </summary>
        public string processorName { set; get; }
        /// <summary>
        /// 类型
        /// </summary>
        public string type { set; get; }
        /// <summary>
        /// 操作描述
        /// </summary>
        public string processDesc { set; get; }
        /// <summary>
        /// 处理内容
        /// </summary>
        public string message { set; get; }
    }
}
