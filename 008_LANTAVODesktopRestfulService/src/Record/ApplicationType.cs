namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// 操作应用类型
    /// </summary>
    public enum ApplicationType
    {
        /// <summary>
        /// 应用宝
        /// </summary>
        SCP,
        /// <summary>
        /// 业务服务平台
        /// </summary>
        CustomerService,
        /// <summary>
        /// 客服单
        /// </summary>
        Issue,
        /// <summary>
        /// 客服单视图
        /// </summary>
        IssueView,
        /// <summary>
        /// 知识库搜索界面
        /// </summary>
        Search
    }
}
