using Newtonsoft.Json;

namespace LANTAVO.Desktop.RestfulService.Issue
{
    using LANTAVO.Desktop.Core;
    using System.Collections.Generic;

    #region 问题单数据实体

    /// <summary>
    /// 问题单数据实体
    /// </summary>
    public class IssueInfo
    {
        #region 属性区
        /// <summary>
        /// 问题单的OID或CRMID
        /// </summary>
        public string IssueId { set; get; }

        /// <summary>
        /// 问题单的CRMID
        /// </summary>
        public string CrmId { set; get; }

        /// <summary>
        /// 产品代号
        /// </summary>
        public string ProductCode { set; get; }

        /// <summary>
        /// 产品版本，允许为空或不再范围文件中
        /// </summary>
        public string ProductVersion { set; get; }

        /// <summary>
        /// 联系人姓名
        /// </summary>
        public string Contactname { set; get; }

        /// <summary>
        /// 客户联系人电话
        /// </summary>
        public string Telephone { set; get; }

        /// <summary>
        /// 客户联系人手机
        /// </summary>
        public string Cellphone { set; get; }

        /// <summary>
        /// 客户联系人邮箱
        /// </summary>
        public string Mail { set; get; }

        /// <summary>
        /// 客户联系人QQ
        /// </summary>
        public string Qq { set; get; }

        /// <summary>
        /// 服务工程师
        /// </summary>
        public string serviceStaff { set; get; }

        /// <summary>
        /// 研发工程师
        /// </summary>
        public string supportStaff { set; get; }

        /// <summary>
        /// 服务工程师部门
        /// </summary>
        public string serviceDepartment { set; get; }

        /// <summary>
        /// 研发工程师部门
        /// </summary>
        public string supportDepartment { set; get; }

        /// <summary>
        /// 问题单产品类型
        /// </summary>
        public string productCategory { set; get; }

        /// <summary>
        /// 问题单提交或创建时间
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter))]
        public string Creatdatetime { set; get; }

        /// <summary>
        /// 问题单描述
        /// </summary>
        public string Issuedescription { set; get; }

        /// <summary>
        /// 问题单状态，客户端创建部分只需要传递问题单状态代号即可
        /// </summary>
        public IssueStatus State { set; get; }

        /// <summary>
        /// 问题单序号
        /// </summary>
        public long Ordernumber { set; get; }

        /// <summary>
        /// 是否存在Case
        /// </summary>
        public bool HasDeailInfo { set; get; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { set; get; }

        /// <summary>
        /// Case的主要内容
        /// </summary>
        public IssueCasedetail IssueCasedetail { set; get; }

        /// <summary>
        /// 进度实体集合（已处理和未处理）
        /// </summary>
        public List<IssueProgress> IssueProgresses { set; get; }

        /// <summary>
        /// 问题单的附件集合
        /// </summary>
        public List<IssueAttachmentFile> IssueAttachmentFiles { set; get; }

        /// <summary>
        /// 创建者的用户名
        /// </summary>
        public string UserId { set; get; }

        /// <summary>
        /// 服务编号
        /// </summary>
        public string CustomerServiceCode { set; get; }

        /// <summary>
        /// 机台代号
        /// </summary>
        public string MachineRegion { set; get; }

        /// <summary>
        /// 机台分段
        /// </summary>
        public string ServiceRegion { set; get; }

        /// <summary>
        /// 环境
        /// </summary>
        public string environment { set; get; }

        /// <summary>
        /// 地点
        /// </summary>
        public string site { set; get; }

        /// <summary>
        /// 一般问题回复时使用：是否已阅读回复内容
        /// </summary>
        public bool isRead { set; get; }

        /// <summary>
        /// 问题补充内容
        /// </summary>
        public List<IssueAdditionalExplanation> IssueAdditionalExplanation { set; get; }

        /// <summary>
        /// 服务单号
        /// </summary>
        public string ServiceId { get; set; }

        /// <summary>
        /// 解决方案名称
        /// </summary>
        public string submitName { get; set; }

        /// <summary>
        /// 解决方案详细说明
        /// </summary>
        public string submitNote { get; set; }

        /// <summary>
        /// 解决方案提交人姓名
        /// </summary>
        public string submitUserName { set; get; }

        /// <summary>
        /// 问题单联系人备注
        /// </summary>
        public string contactNote { set; get; }

        /// <summary>
        /// 问题单联系人信息在客服单关联联系人表的OID
        /// </summary>
        public int UserContactId { get; set; }

        /// <summary>
        /// 同步标识：Y为同步成功，N为同步失败，空为没有同步
        /// </summary>
        public string syncStatus { get; set; }

        /// <summary>
        /// 客户级别
        /// </summary>
        public string Custlevel { get; set; }

        /// <summary>
        /// 合同过期日期
        /// </summary>
        [JsonConverter(typeof(TimeZoneTransferConverter), "yyyyMMdd")]
        public string ContractExprityDate { get; set; }

        /// <summary>
        /// 存放小结信息
        /// </summary>
        public IssueSummary IssueSummary { get; set; }

        /// <summary>
        /// 存放知识库分享信息
        /// </summary>
        public IssueKbshare issueKbshare { get; set; }

        #endregion

    }

    #endregion
}
