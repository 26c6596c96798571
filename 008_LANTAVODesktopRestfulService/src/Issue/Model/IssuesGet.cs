using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Issue.Model
{
    /// <summary>
    /// 获得问题列表的接口请求类
    /// </summary>
    public class IssuesGetRequest
    {
        /// <summary>
        /// 客户工号
        /// </summary>
        public string Authuserid { get; set; }

        /// <summary>
        /// 客户部门
        /// </summary>
        public string Authuserdept { get; set; }

        /// <summary>
        /// 产品
        /// </summary>
        public string Product { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 问题类型
        /// </summary>
        public string IssueType { get; set; }

        /// <summary>
        /// 页码
        /// </summary>
        public int Page { get; set; }

        /// <summary>
        /// 每页件数
        /// </summary>
        public int Size { set; get; }

        /// <summary>
        /// token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 检索条件
        /// </summary>
        public SearchByItem[] SearchByItems { get; set; }

        /// <summary>
        /// 排序条件[0].key，表示按照什么字段进行排序（特别注意目前仅支持issue表中的字段，并没有任何合法性校验）
        /// </summary> 
        public OrderByItem[] OrderByItems { get; set; }

        /// <summary>
        /// 服务营运区域
        /// </summary>
        public string ServiceRegion { get; set; }
        
        /// <summary>
        /// WA轮询
        /// </summary>
        public string WaitingEvaluatedIssue_TW { set; get; }

        /// <summary>
        /// 高级搜索 问题状态
        /// </summary>
        public string condition_TW { set; get; }

        /// <summary>
        /// 高级搜索 抄送他人
        /// </summary>
        public string condition_check_TW { set; get; }

        /// <summary>
        /// 问题等级
        /// </summary>
        public string agent { set; get; }

        /// <summary>
        /// 查询收藏标识 案件列表和案件统计
        /// </summary>
        public bool userCollect { set; get; }
    }

    /// <summary>
    /// 获得问题列表的接口响应类
    /// </summary>
    public class IssuesGetResponse : ResponseBase
    {
        /// <summary>
        /// 问题列表字段
        /// </summary>
        private List<Issue> issues;

        /// <summary>
        /// 问题列表
        /// </summary>
        public List<Issue> Issues
        {
            get { return issues; }
            set { this.issues = value; }
        }
    }
}
