using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Evaluation
{
    /// <summary>
    /// One vote record for a case handler, with like and comment details and totals. clickLikeTime
    /// and commentTime are non-nullable DateTime, so they read DateTime.MinValue when they are not
    /// set.
    /// </summary>
    public class VoteRecordInfo
    {
        /// <summary>
        /// id
        /// </summary>
        public long id { set; get; }

        /// <summary>
        /// votebasic表id
        /// </summary>
        public long vbId { set; get; }

        /// <summary>
        /// 产品
        /// </summary>
        public string productCode { set; get; }

        /// <summary>
        /// 产品名称
        /// </summary>
        public string productName { set; get; }

        /// <summary>
        /// 记录表
        /// </summary>
        public string recordDateTime { set; get; }

        /// <summary>
        /// 服务合同号
        /// </summary>
        public string serviceCode { set; get; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string customerName { set; get; }

        /// <summary>
        /// 合同等级
        /// </summary>
        public string contractLevel { set; get; }

        /// <summary>
        /// 客户工号
        /// </summary>
        public string userId { set; get; }

        /// <summary>
        /// 客户姓名
        /// </summary>
        public string userName { set; get; }

        /// <summary>
        /// 客户邮箱
        /// </summary>
        public string userEmail { set; get; }

        /// <summary>
        /// 案件处理人工号
        /// </summary>
        public string staffWorkNo { set; get; }

        /// <summary>
        /// 案件处理人姓名
        /// </summary>
        public string staffName { set; get; }

        /// <summary>
        /// 案件处理人状态
        /// </summary>
        public string staffStatus { set; get; }

        /// <summary>
        /// 案件处理人部门
        /// </summary>
        public string departmentName { set; get; }

        /// <summary>
        /// 案件处理人部门编码
        /// </summary>
        public string departmentCode { set; get; }

        /// <summary>
        /// 是否点赞
        /// </summary>
        public bool clickLike { set; get; }

        /// <summary>
        /// 点赞时间
        /// </summary>
        public DateTime clickLikeTime { set; get; }

        /// <summary>
        /// 案件总结评语
        /// </summary>
        public string comment { set; get; }

        /// <summary>
        /// 评语时间
        /// </summary>
        public DateTime commentTime { set; get; }

        /// <summary>
        /// 总点赞数
        /// </summary>
        public int totalLikeCount { set; get; }

        /// <summary>
        /// 总评论数
        /// </summary>
        public int totalCommentCount { set; get; }
    }

    /// <summary>
    /// One vote campaign, with its date range and the records inside it. effectiveDate and
    /// expirationDate are strings, and no ordering between them is checked here.
    /// </summary>
    public class VoteInfo
    {
        /// <summary>
        /// id
        /// </summary>
        public long id { set; get; }

        /// <summary>
        /// 服务营运区
        /// </summary>
        public string serviceRegion { set; get; }

        /// <summary>
        /// 产品名称
        /// </summary>
        public string productCode { set; get; }

        /// <summary>
        /// 封面图片地址URL
        /// </summary>
        public string coverImgUrl { set; get; }

        /// <summary>
        /// 主题标题
        /// </summary>
        public string coverTitle { set; get; }

        /// <summary>
        /// 效果标题提示
        /// </summary>
        public string coverTitleHint { set; get; }

        /// <summary>
        /// 有效起始日期
        /// </summary>
        public string effectiveDate { set; get; }

        /// <summary>
        /// 有效终止日期
        /// </summary>
        public string expirationDate { set; get; }

        /// <summary>
        /// 简介
        /// </summary>
        public string illustrate { set; get; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public bool deleteVote { set; get; }

        /// <summary>
        /// 评价类型
        /// </summary>
        public string voteType { set; get; }

        /// <summary>
        /// 案件信息集合
        /// </summary>
        public List<VoteRecordInfo> voteRecordInfo { set; get; }
    }
}
