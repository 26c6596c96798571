namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// 操作记录
    /// </summary>
    public class ImOperationRecord
    {
        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 访客ID
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// 操作表ID
        /// </summary>
        public string ApplyId { get; set; }

        /// <summary>
        /// 聊天发起时间
        /// </summary>
        public string ApplyDate { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 服务人
        /// </summary>
        public string StaffId { get; set; }
        /// <summary>
        /// 开始服务
        /// </summary>
        public string StartDate { get; set; }
        /// <summary>
        /// 结束服务
        /// </summary>
        public string EndDate { get; set; }
        /// <summary>
        /// 服务组织ID
        /// </summary>
        public string CustomerServiceCode { get; set; }
        /// <summary>
        /// 辅导产品
        /// </summary>
        public string ProductCode { get; set; }
        /// <summary>
        /// 再分配次数
        /// </summary>
        public string Redistribution { get; set; }
        /// <summary>
        /// 留言信息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 商谈ID
        /// </summary>
        public string ChangeId { get; set; }

        /// <summary>
        /// 虚拟账户ID
        /// </summary>
        public string VirtualAccountId { get; set; }

        /// <summary>
        /// 服务群ID
        /// </summary>
        public string ServiceGroupCode { get; set; }

        /// <summary>
        /// 问题单号
        /// </summary>
        public string IssueId { get; set; }

        /// <summary>
        /// 相关问题单
        /// </summary>
        public string RelatedIssue { get; set; }

        /// <summary>
        /// 来源
        /// </summary>
        public ChatSourceType ChatSource { get; set; }

        /// <summary>
        /// 来源ID（如果是banner的话，这个是bannerId，如果是direcARea的，则是Id，如果是直接浏览网址进入的，则这个字段不存储）
        /// </summary>
        public string ChatSourceId { get; set; }

        /// <summary>
        /// ServiceRegion
        /// </summary>
        public string ServiceRegion { get; set; }

        /// <summary>
        /// 机器所属地区代码
        /// </summary>
        public string MachineRegion { get; set; }
    }
}
