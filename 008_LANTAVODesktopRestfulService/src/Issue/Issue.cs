using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANTAVO.Desktop.RestfulService.Issue
{
    /// <summary>
    /// Customer and product data for one service contract. Product and ProductCategory are separate
    /// properties, even though both carry the same doc comment.
    /// </summary>
    public class CustomerInfo
    {
        /// <summary>
        /// 服务合同号
        /// </summary>
        public string ServiceCode { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 产品类别
        /// </summary>
        public string Product { get; set;}

        /// <summary>
        /// 产品类别
        /// </summary>
        public string ProductCategory { get; set; }
        /// <summary>
        /// 产品版本
        /// </summary>
        public string ProductVersion { get; set; }
    }

    /// <summary>
    /// Case as sent when a customer submits it, with PascalCase property names. The Issue class
    /// below carries the camelCase shape used by the rest of the issue API.
    /// </summary>
    public class CustomerIssue
    {
        public CustomerIssue()
        {
            // Attachments starts as an empty collection, so callers can add to it without a null
            // check. JSON that sets the property explicitly to null still replaces it.
            Attachments = new System.Collections.ObjectModel.Collection<CustomerIssueAttachment>();
        }
        /// <summary>
        /// 主键ID
        /// </summary>

        public string ID { get; set; }

        /// <summary>
        /// CRMID
        /// </summary>

        public string CRMID { get; set; }

        /// <summary>
        /// 服务合同号
        /// </summary>

        public string ServiceCode { get; set; }

        /// <summary>
        /// 产品ID
        /// </summary>

        public string ProductCode { get; set; }

        /// <summary>
        /// 产别
        /// </summary>

        public string ProductCategory { get; set; }

        /// <summary>
        /// 版本
        /// </summary>

        public string ProducrVersion { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        [JsonConverter(typeof(Core.TimeZoneTransferConverter))]
        public string CreatDateTime { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>

        public string ContactName { get; set; }

        /// <summary>
        /// 电话
        /// </summary>

        public string Telephone { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>

        public string Mail { get; set; }

        /// <summary>
        /// QQ
        /// </summary>

        public string QQ { get; set; }
        /// <summary>
        /// 问题
        /// </summary>

        public string IssueDescription { get; set; }

        /// <summary>
        /// 状态
        /// </summary>

        public string Status { get; set; }

        /// <summary>
        /// 预约
        /// </summary>

        public string Appointment { get; set; }

        /// <summary>
        /// 提交者ID
        /// </summary>

        public string UserID { get; set; }

        /// <summary>
        /// 来源
        /// </summary>

        public string Source { get; set; }

        /// <summary>
        /// 附件
        /// </summary>

        public System.Collections.ObjectModel.Collection<CustomerIssueAttachment> Attachments { get; set; }
    }

    /// <summary>
    /// One attachment of a CustomerIssue. SequeceNum is a string here, while
    /// IssueAttachment.sequeceNum is an int.
    /// </summary>
    public class CustomerIssueAttachment
    {
        public string ID { get; set; }
        public string SequeceNum { get; set; }
        /// <summary>
        /// The bytes are read and written through Core.ByteArrayConverter, not Json.NET's default
        /// byte-array handling.
        /// </summary>
        [JsonConverter(typeof(Core.ByteArrayConverter))]
        public byte[] Attachment { get; set; }
        public string FileType { get; set; }
    }
    /// <summary>
    /// Full case record. It implements INotifyPropertyChanged so that a bound WPF view refreshes
    /// when the status changes. Only issueStatus raises the event; changes to any other property do
    /// not reach the view.
    /// </summary>
    public class Issue : INotifyPropertyChanged
    {

        private string _issueStatus;

        /// <summary>
        /// Every nested object and list is created up front, so a new case can be filled in or
        /// bound without null checks. Deserialized JSON that carries explicit nulls can still
        /// overwrite them.
        /// </summary>
        public Issue()
        {
            userContact = new UserContact();
            issueAttachments = new List<IssueAttachment>();
            issueAdditionalExplanation = new List<IssueAdditionalExplanation>();
            issueProgresses = new List<IssueProgress>();
            issueCasedetail = new IssueCasedetailSpec();
            issueSummary = new IssueSummary();
            issueKbshare = new IssueKbshare();

        }
        /// <summary>
        /// 抄送对象
        /// </summary>
        public string ccUser { set; get; }

        /// <summary>
        /// 问题标识
        /// </summary>
        public int issueId { set; get; }
        /// <summary>
        /// 服务需求编号
        /// </summary>
        public string crmId { set; get; }
        /// <summary>
        /// 服务合同
        /// </summary>
        public string serviceCode { set; get; }
        /// <summary>
        /// 产品编码
        /// </summary>
        public string productCode { set; get; }
        /// <summary>
        /// 产品类别
        /// </summary>
        public string productCategory { set; get; }
        /// <summary>
        /// 产品版本
        /// </summary>
        public string productVersion { set; get; }
        /// <summary>
        /// 客户工号
        /// </summary>
        public string userId { set; get; }

        /// <summary>
        /// 联系人ID
        /// </summary>
        public string userContactId { set; get; }
        /// <summary>
        /// 问题描述
        /// </summary>
        public string issueDescription { set; get; }
        /// <summary>
        /// 问题堆栈组态
        /// </summary>
        public string issueStack { set; get; }
        /// <summary>
        /// 提交渠道
        /// </summary>
        public string submitWay { set; get; }
        /// <summary>
        /// 处理状态
        /// </summary>
        public string issueStatus { set
            {
                // The field is stored before the event is raised, so a handler that reads
                // issueStatus sees the new value.
                _issueStatus = value;
                // The event is raised even when the new value equals the old one.
                if (PropertyChanged != null)
                {
                    // The name passed here has to match the property name exactly, or WPF bindings
                    // on issueStatus will not update.
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs("issueStatus"));
                }
            }
            get { return _issueStatus; } }

        #region INotifyPropertyChanged成员

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// 提交时间
        /// </summary>
        [JsonConverter(typeof(Core.TimeZoneTransferConverter))]
        public string submitTime { set; get; }
        /// <summary>
        /// 服务需求提交人
        /// </summary>
        public string serviceId { set; get; }
        /// <summary>
        /// 服务人员
        /// </summary>
        public string serviceStaff { set; get; }
        /// <summary>
        /// 支持工程师
        /// </summary>
        public string supportStaff { set; get; }
        /// <summary>
        /// 服务部门
        /// </summary>
        public string serviceDepartment { set; get; }
        /// <summary>
        /// 支持部门
        /// </summary>
        public string supportDepartment { set; get; }
        /// <summary>
        /// 归属部门
        /// </summary>
        public string department { set; get; }
        /// <summary>
        /// 补丁标识
        /// </summary>
        public int requestPatchId { set; get; }
        /// <summary>
        /// 系列
        /// </summary>
        public string programCode { set; get; }
        /// <summary>
        /// 大版本
        /// </summary>
        public string programVersion { set; get; }

        /// <summary>
        /// Case type. It carries no doc comment, and the code here does not constrain its values.
        /// </summary>
        public string issueType { set; get; }
        /// <summary>
        /// 同步状态
        /// </summary>
        public string syncStatus { set; get; }
        /// <summary>
        /// 比较早的下载补丁时间
        /// </summary>
        [JsonConverter(typeof(Core.TimeZoneTransferConverter))]
        public string planDownloadTime { set; get; }
        /// <summary>
        /// 比较早的更新补丁时间
        /// </summary>
        [JsonConverter(typeof(Core.TimeZoneTransferConverter))]
        public string planUpdateTime { set; get; }

        /// <summary>
        /// The next six members are nested objects and lists, initialised in the constructor.
        /// </summary>
        public UserContact userContact { set; get; }

        public IssueCasedetailSpec issueCasedetail { set; get; }

        public IssueSummary issueSummary { set; get; }

        public List<IssueAttachment> issueAttachments { set; get; }

        public List<IssueProgress> issueProgresses { set; get; }

        public List<IssueAdditionalExplanation> issueAdditionalExplanation { set; get; }

        /// <summary>
        /// 问题分类
        /// </summary>
        public string issueCategory { set; get; }

        /// <summary>
        /// 提交模式
        /// </summary>
        public string issueSubmitMode { set; get; }

        /// <summary>
        /// 案件券号
        /// </summary>
        public string couponNo { set; get; }

        /// <summary>
        /// 券规则名称
        /// </summary>
        public string couponRuleName { set; get; }

        /// <summary>
        /// 服务营运区
        /// </summary>
        public string serviceRegion { set; get; }

        /// <summary>
        /// 机器营运区
        /// </summary>
        public string machineRegion { set; get; }

        /// <summary>
        /// 结案通知
        /// </summary>
        public string issueCloseInform { get; set; }
        /// <summary>
        /// 是否申请关闭
        /// </summary>
        public bool requestCloseIssue { get; set; }

        /// <summary>
        /// 环境
        /// </summary>
        public string environment { get; set; }

        /// <summary>
        /// 案件分布站点
        /// </summary>
        public string site { get; set; }

        /// <summary>
        /// 问题分类编号
        /// </summary>
        public string issueClassificationNo { get; set; }

        /// <summary>
        /// 警告标识
        /// </summary>
        public string warningId { get; set; }

        /// <summary>
        /// 是否试用单
        /// </summary>
        public bool isTrial { get; set; }

        /// <summary>
        /// 上机困难
        /// </summary>
        public bool emergency { set; get; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string ent { get; set; }

        /// <summary>
        /// 提交者姓名
        /// </summary>
        public string submitName { get; set; }

        /// <summary>
        /// 提交者备注
        /// </summary>
        public string submitNote { get; set; }

        /// <summary>
        /// 提交人用户名（提交人ERP账号）
        /// </summary>
        public string submitUserName { get; set; }

        /// <summary>
        /// 等待评价
        /// </summary>
        public bool waitingEvaluatedIssue { get; set; }

        /// <summary>
        /// kb知识本使用状态
        /// </summary>
        public IssueKbshare issueKbshare {get; set; }

        /// <summary>
        /// 上机困难 传送方式
        /// </summary>
        public string deliveryMode { get; set; }

        /// <summary>
        /// 服务合同未关或有未完成服务单标识
        /// </summary>
        public bool serviceContact { set; get; }

        /// <summary>
        /// 服务合同未关或有未完成服务单标识(红标)
        /// </summary>
        public bool serviceContactRed { set; get; }

        /// <summary>
        /// 项目升版通知标识
        /// </summary>
        public bool projectUpdate { set; get; }

        /// <summary>
        /// 项目升版通知标识(红标)
        /// </summary>
        public bool projectUpdateRed { set; get; }
        /// <summary>
        /// 序号异常通知标识
        /// </summary>
        public bool serialNumberUpdate { set; get; }

        /// <summary>
        /// 序号异常通知标识(红标)
        /// </summary>
        public bool serialNumberUpdateRed { set; get; }
        /// <summary>
        /// 关注标识
        /// </summary>
        public bool userCollect { set; get; }

    }
    /// <summary>
    /// Case details that the support side classifies. coefficientId and issueLevel are nullable, so
    /// "not set" stays distinct from 0.
    /// </summary>
    public class IssueCasedetailSpec
    {
        /// <summary>
        /// 案件ID
        /// </summary>
        public string issueId { set; get; }
        /// <summary>
        /// 问题分类
        /// </summary>
        public string issueClassification { set; get; }
        /// <summary>
        /// 整合子系统代号
        /// </summary>
        public string erpSystemCode { set; get; }
        /// <summary>
        /// 报错程式
        /// </summary>
        public string programCode { set; get; }
        /// <summary>
        /// 案件同步状态
        /// </summary>
        public string syncStatus { set; get; }
        /// <summary>
        /// 补充说明
        /// </summary>
        public string additionalExplanation { set; get; }
        /// <summary>
        /// 系数标识
        /// </summary>
        public int? coefficientId { set; get; }
        /// <summary>
        /// 案件等级
        /// </summary>
        public int? issueLevel { set; get; }
        /// <summary>
        /// 聊天记录异常
        /// </summary>
        public string chatfileHelp { set; get; }

    }
    /// <summary>
    /// One entry in a case's progress history. sequeceNum gives its position; the spelling matches
    /// the serialized name.
    /// </summary>
    public class IssueProgress
    {
        /// <summary>
        /// 编号
        /// </summary>
        public long id { set; get; }
        /// <summary>
        /// 顺位
        /// </summary>
        public int sequeceNum { set; get; }
        /// <summary>
        /// 类型
        /// </summary>
        public string processType { set; get; }
        /// <summary>
        /// 时间
        /// </summary>
        [JsonConverter(typeof(Core.TimeZoneTransferConverter))]
        public string processTime { set; get; }
        /// <summary>
        /// 处理人
        /// </summary>
        public string processor { set; get; }
        /// <summary>
        /// 描述
        /// </summary>
        public string description { set; get; }
        /// <summary>
        /// 當前狀態
        /// </summary>
        public string currentStatus { set; get; }
        /// <summary>
        /// 回复类型
        /// </summary>
        public string replyType { set; get; }
        /// <summary>
        /// 问题标识
        /// </summary>
        public string issueId { set; get; }

        /// <summary>
        /// 服务需求编号
        /// </summary>
        public string crmId { set; get; }

        /// <summary>
        /// 小时数
        /// </summary>
        public double processHours {set;get; }

        /// <summary>
        /// 同步状态
        /// </summary>
        public string syncStatus { set; get; }

        /// <summary>
        /// 工号
        /// </summary>
        public string workno { set; get; }
    }


    /// <summary>
    /// Attachment on a full Issue, carrying a file name as well. Its bytes go through the same
    /// ByteArrayConverter as CustomerIssueAttachment.
    /// </summary>
    public class IssueAttachment
    {
        /// <summary>
        /// 顺位
        /// </summary>
        public int sequeceNum { set; get; }
        /// <summary>
        /// 附件
        /// </summary>
        [JsonConverter(typeof(Core.ByteArrayConverter))]
        public byte[] attachment { set; get; }
        /// <summary>
        /// 附件类型
        /// </summary>
        public string fileType { set; get; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string fileName { set; get; }
    }

    /// <summary>
    /// Supplementary note on a case. issueId is a long here, while Issue.issueId is an int.
    /// </summary>
    public class IssueAdditionalExplanation
    {
        /// <summary>
        /// 唯一标识
        /// </summary>
        public long id { set; get; }
        /// <summary>
        /// 补充说明
        /// </summary>
        public string description { set; get; }
        /// <summary>
        /// 案件标识
        /// </summary>
        public long issueId { set; get; }
        /// <summary>
        /// 提交时间
        /// </summary>
        [JsonConverter(typeof(Core.TimeZoneTransferConverter))]
        public string submitTime { set; get; }
        /// <summary>
        /// 服务需求编号
        /// </summary>
        public string crmId { set; get; }

        /// <summary>
        /// Whether the note has been read. It has no doc comment.
        /// </summary>
        public bool isRead { set; get; }
    }


    /// <summary>
    /// Contact for a case. isDefault marks the user's default contact.
    /// </summary>
    public class UserContact
    {
        /// <summary>
        /// id
        /// </summary>
        public int id { set; get; }
        /// <summary>
        /// 工号
        /// </summary>
        public string userId { set; get; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string name { set; get; }
        /// <summary>
        /// email
        /// </summary>
        public string email { set; get; }
        /// <summary>
        /// 電話01
        /// </summary>
        public string phone01 { set; get; }
        /// <summary>
        /// 電話02
        /// </summary>
        public string phone02 { set; get; }
        /// <summary>
        /// 電話03
        /// </summary>
        public string phone03 { set; get; }
        /// <summary>
        /// 聯絡人QQ
        /// </summary>
        public string qq { set; get; }
        /// <summary>
        /// 是否为默认联系人
        /// </summary>
        public bool isDefault { set; get; }
    }

    /// <summary>
    /// 问题数量信息类
    /// </summary>
    public class IssueCount
    {
        /// <summary>
        /// 构造器
        /// </summary>
        public IssueCount()
        {
            // These assignments only repeat the int default of 0. With them, the counts read 0,
            // not missing, before a server response fills them in.
            this.issuesCount = 0;
            this.closedIssuesCount = 0;
            this.processingIssuesCount = 0;
            this.returnedIssuesCount = 0;
            this.waitingIssuesCount = 0;
            this.approvingIssuesCount = 0;
            this.evaluatedIssuesCount = 0;
            this.invalidIssuesCount = 0;
            this.waitingEvaluatedIssuesCount = 0;
            this.servicecontactcount = 0;
            this.projectupdatecount = 0;
            this.serialnumberupdatecount = 0;
            this.userCollectCount = 0;
        }
        private int issuesCount;
        private int closedIssuesCount;
        private int processingIssuesCount;
        private int returnedIssuesCount;
        private int waitingIssuesCount;
        private int approvingIssuesCount;
        private int evaluatedIssuesCount;
        private int invalidIssuesCount;
        /// <summary>
        /// 等待轮聊中
        /// </summary>
        private int waitingEvaluatedIssuesCount;
        /// <summary>
        /// The lower-case field names differ only in spelling from the public properties. Json.NET
        /// serializes the properties.
        /// </summary>
        private int servicecontactcount;
        private int projectupdatecount;
        private int serialnumberupdatecount;
        private int userCollectCount;

        /// <summary>
        /// 未关闭案件数量
        /// </summary>
        public int IssuesCount
        {
            get { return issuesCount; }
            set { this.issuesCount = value; }
        }

        /// <summary>
        /// 已关闭案件数量
        /// </summary>
        public int ClosedIssuesCount
        {
            get { return closedIssuesCount; }
            set { this.closedIssuesCount = value; }
        }

        /// <summary>
        /// 等待关闭中案件数
        /// </summary>
        public int ProcessingIssuesCount
        {
            get { return processingIssuesCount; }
            set { this.processingIssuesCount = value; }
        }

        /// <summary>
        /// 受理中案件数量
        /// </summary>
        public int ReturnedIssuesCount
        {
            get { return returnedIssuesCount; }
            set { this.returnedIssuesCount = value; }
        }

        /// <summary>
        /// 待批准案件数量
        /// </summary>
        public int WaitingIssuesCount
        {
            get { return waitingIssuesCount; }
            set { this.waitingIssuesCount = value; }
        }

        /// <summary>
        /// 审批中案件数量
        /// </summary>
        public int ApprovingIssuesCount
        {
            get { return approvingIssuesCount; }
            set { this.approvingIssuesCount = value; }
        }

        /// <summary>
        /// 待评价案件数量
        /// </summary>
        public int EvaluatedIssuesCount
        {
            get { return evaluatedIssuesCount; }
            set { this.evaluatedIssuesCount = value; }
        }

        /// <summary>
        /// 技术疑义案件数量
        /// </summary>
        public int InvalidIssuesCount
        {
            get { return invalidIssuesCount; }
            set { this.invalidIssuesCount = value; }
        }

        /// <summary>
        /// 等待轮询案件数量属性
        /// </summary>
        public int WaitingEvaluatedIssuesCount
        {
            get { return waitingEvaluatedIssuesCount; }
            set { this.waitingEvaluatedIssuesCount = value; }
        }

        /// <summary>
        /// 产品升级案件数量属性
        /// </summary>
        public int ServicecontactCount
        {
            get { return servicecontactcount; }
            set { this.servicecontactcount = value; }
        }

        /// <summary>
        /// 项目升级案件数量属性
        /// </summary>
        public int ProjectupdateCount
        {
            get { return projectupdatecount; }
            set { this.projectupdatecount = value; }
        }

        /// <summary>
        /// 序号异常数量属性
        /// </summary>
        public int SerialnumberupdateCount
        {
            get { return serialnumberupdatecount; }
            set { this.serialnumberupdatecount = value; }
        }

        /// <summary>
        /// 收藏
        /// </summary>
        public int UserCollectCount
        {
            get { return userCollectCount; }
            set { this.userCollectCount = value; }
        }
    }

    /// <summary>
    /// 问题数量信息类
    /// </summary>
    public class ServiceProductCount
    {
        /// <summary>
        /// 构造器
        /// </summary>
        public ServiceProductCount()
        {
            // The strings start as "" rather than null, so bindings and string operations on an
            // unfilled record do not get null.
            this.productCode = "";
            this.productCategory = "";
            this.serviceRegion = "";
            this.talkDate = "";
            this.tbCallCount = 0;
            this.tbAnswerCount = 0;
            this.tbAnswerRate = 0;
            this.tbMaxWaitMinute = 0;
            this.txCallCount = 0;

            this.txAnswerCount = 0;
            this.txAnswerRate = 0;
            this.txMaxWaitMinute = 0;
            this.issueNoProcess = 0;
        }
        private string productCode;
        private string productCategory;
        private string serviceRegion;
        private string talkDate;
        private int tbCallCount;
        private int tbAnswerCount;
        /// <summary>
        /// The answer rates are doubles, but the shown code does not fix a scale such as 0–1 or
        /// 0–100.
        /// </summary>
        private double tbAnswerRate;
        private int tbMaxWaitMinute;
        private int txCallCount;
        private int txAnswerCount;
        private double txAnswerRate;
        private int txMaxWaitMinute;
        private int issueNoProcess;

        /// <summary>
        /// ProductCode
        /// </summary>
        public string ProductCode
        {
            get { return productCode; }
            set { this.productCode = value; }
        }

        /// <summary>
        /// ProductCategory
        /// </summary>
        public string ProductCategory
        {
            get { return productCategory; }
            set { this.productCategory = value; }
        }

        /// <summary>
        /// ServiceRegion
        /// </summary>
        public string ServiceRegion
        {
            get { return serviceRegion; }
            set { this.serviceRegion = value; }
        }

        /// <summary>
        /// TalkDate
        /// </summary>
        public string TalkDate
        {
            get { return talkDate; }
            set { this.talkDate = value; }
        }

        /// <summary>
        /// TbCallCount
        /// </summary>
        public int TbCallCount
        {
            get { return tbCallCount; }
            set { this.tbCallCount = value; }
        }

        /// <summary>
        /// TbAnswerCount
        /// </summary>
        public int TbAnswerCount
        {
            get { return tbAnswerCount; }
            set { this.tbAnswerCount = value; }
        }

        /// <summary>
        /// TbAnswerRate
        /// </summary>
        public double TbAnswerRate
        {
            get { return tbAnswerRate; }
            set { this.tbAnswerRate = value; }
        }

        /// <summary>
        /// TbMaxWaitMinute
        /// </summary>
        public int TbMaxWaitMinute
        {
            get { return tbMaxWaitMinute; }
            set { this.tbMaxWaitMinute = value; }
        }

        /// <summary>
        /// TxCallCount
        /// </summary>
        public int TxCallCount
        {
            get { return txCallCount; }
            set { this.txCallCount = value; }
        }

        /// <summary>
        /// TxAnswerCount
        /// </summary>
        public int TxAnswerCount
        {
            get { return txAnswerCount; }
            set { this.txAnswerCount = value; }
        }

        /// <summary>
        /// TxAnswerRate
        /// </summary>
        public double TxAnswerRate
        {
            get { return txAnswerRate; }
            set { this.txAnswerRate = value; }
        }

        /// <summary>
        /// TxMaxWaitMinute
        /// </summary>
        public int TxMaxWaitMinute
        {
            get { return txMaxWaitMinute; }
            set { this.txMaxWaitMinute = value; }
        }

        /// <summary>
        /// IssueNoProcess
        /// </summary>
        public int IssueNoProcess
        {
            get { return issueNoProcess; }
            set { this.issueNoProcess = value; }
        }
    }


    /// <summary>
    /// 问题切片信息类
    /// </summary>
    public class IssueSummary
    {
        /// <summary>
        /// 案件标识
        /// </summary>
        public long issueId { set; get; }

        /// <summary>
        /// 受理时间
        /// </summary>
        [JsonConverter(typeof(Core.TimeZoneTransferConverter))]
        public string acceptTime { set; get; }

        /// <summary>
        /// 受理工时
        /// </summary>
        public double acceptHours { set; get; }

        /// <summary>
        /// 初解决时间
        /// </summary>
        public string resolvedTime { set; get; }

        /// <summary>
        /// 初解决工时
        /// </summary>
        public double resolvedHours { set; get; }

        /// <summary>
        /// 关闭时间
        /// </summary>
        public string closedTime { set; get; }

        /// <summary>
        /// 关闭工时
        /// </summary>
        public double closedHours { set; get; }
    }

    /// <summary>
    /// Knowledge-base sharing state attached to a case. Several string fields hold lists of ids
    /// joined with '#', for example "12#34#56". Split and join them with the same separator.
    /// </summary>
    public class IssueKbshare
    {
        /// <summary>
        /// 案件id
        /// </summary>
        public string issueId { set; get; }

        /// <summary>
        /// crmId
        /// </summary>
        public string crmId { set; get; }

        /// <summary>
        /// 使用KB的用户的产品编码
        /// </summary>
        public string productCode { set; get; }

        /// <summary>
        /// 搜索的文本(解决客户问了什么问题)
        /// </summary>
        public string searchText { set; get; }

        /// <summary>
        /// 选中要分享的KB的id(多个用#分割)
        /// </summary>
        public string kbid { set; get; }

        /// <summary>
        /// 【共享到案件】客户可见的内容(解决了什么问题)
        /// </summary>
        public string shareContent { set; get; }

        /// <summary>
        /// KB链接地址
        /// </summary>
        public string shareUrl { set; get; }

        /// <summary>
        /// 已完成的聊天文件(id多个用#分割)
        /// </summary>
        public string finishSearchChatFile { set; get; }

        /// <summary>
        /// 聊天文件记录
        /// </summary>
        public string chatFileContent { set; get; }

        /// <summary>
        /// 搜索的聊天文件关键字(解决处理的哪个问题)
        /// </summary>
        public string chatFileSearchText { set; get; }

        /// <summary>
        /// 错误报告(聊天记录异常)
        /// </summary>
        public string chatFileErrorInfo { set; get; }

        /// <summary>
        /// 聊天文件回答无效 误报(id用#隔开 只展示答案无效)
        /// </summary>
        public bool invalidChatFileAnswer { set; get; }
        
        /// <summary>
        /// 选择的聊天文件知识号(聊天文件 改为 知识号 兼容处理  id用#隔开)
        /// </summary>
        public string chatfileKnowledgeList { set; get; }

        /// <summary>
        /// 聊天文件 知识号 是否无法提交无法反馈
        /// </summary>
        public bool? invalidChatFileKnowledgeNo { set; get; }

        /// <summary>
        /// 聊天记录 知识号 异常提交
        /// </summary>
        public string chatfileHelp { set; get; }
        
        /// <summary>
        /// 答案来源 AI深入知识库
        /// </summary>
        public string aiSource { set; get; }
    }

    /// <summary>
    /// 问题 AI评价记录
    /// </summary>
    public class IssueEvaluate
    {
        /// <summary>
        /// 案件id
        /// </summary>
        public string issueId { set; get; }

        /// <summary>
        /// 评价为正确含义
        /// </summary>
        public bool correct { set; get; }

        /// <summary>
        /// 无效评价类型id
        /// </summary>
        public string aiEvaluateTypeId { set; get; }

        /// <summary>
        /// 评价人工号
        /// </summary>
        public string userId { set; get; }

        /// <summary>
        /// 评价人名称
        /// </summary>
        public string evaluateUserName { set; get; }
    }

    /// <summary>
    /// 提交接口响应类
    /// </summary>
    public class SubmitResponse : ResponseBase
    {
    }
}
