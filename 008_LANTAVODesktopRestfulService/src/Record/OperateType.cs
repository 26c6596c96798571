namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// Operation types written to the usage log. Some names are lowercase, such as
    /// issueSubmitRecommend and issueKbHelpful, and they are kept as they stand because the name
    /// may be the value that gets recorded. Members have no explicit numbers, so inserting one in
    /// the middle shifts every later value if the type is stored as an integer. Adding new types at
    /// the end avoids that. RemoteViewerVerify, UserSCPDetect and the Splashtop entries log remote
    /// assistance steps, and the RobotW entries log robot case submission and messages.
    /// </summary>
    public enum OperateType
    {
        /// <summary>
        /// 打开
        /// </summary>
        Open,

        /// <summary>
        /// 关闭
        /// </summary>
        Close,

        /// <summary>
        /// 隐藏
        /// </summary>
        Hide,

        /// <summary>
        /// 模块导航
        /// </summary>
        ModuleNavigation,

        /// <summary>
        /// 启动应用
        /// </summary>
        AppLaunch,

        /// <summary>
        /// 无图模式开启
        /// </summary>
        OpenNoBody,

        /// <summary>
        /// 无图模式启动
        /// </summary>
        StartNoBody,

        /// <summary>
        /// 关闭应用
        /// </summary>
        AppShutDown,

        /// <summary>
        /// 知识库详情摘要访问
        /// </summary>
        KnowledgeRead,

        /// <summary>
        /// 知识库工具箱浏览
        /// </summary>
        ToolBrowse,

        /// <summary>
        /// 知识库工具箱下载
        /// </summary>
        ToolDownload,

        /// <summary>
        /// 电商商品点击
        /// </summary>
        GoodsClicked,

        /// <summary>
        /// 电商商品购买
        /// </summary>
        GoodsPurchase,

        /// <summary>
        /// 广告AD访问
        /// </summary>
        AD_Fastpass,

        /// <summary>
        /// 服务云管家点击访问
        /// </summary>
        ZentelixCloud,

        /// <summary>
        /// 产品切换
        /// </summary>
        ProductSwitch,

        /// <summary>
        /// 智能陪练对话
        /// </summary>
        RobotChat,

        /// <summary>
        /// 点赞功能
        /// </summary>
        EvaluationGrade,

        /// <summary>
        /// 知识库视频点击
        /// </summary>
        KnowledgeVideo,

        /// <summary>
        /// 知识库访问停留详情
        /// </summary>
        KnowledgeStayTime,

        /// <summary>
        /// 电商课程详情视频访问
        /// </summary>
        MallVideoView,

        /// <summary>
        /// 电商课程详情视频访问（课程详情）
        /// </summary>
        MallCourseDetail,

        /// <summary>
        /// 电商课程详情视频访问（服务详情）
        /// </summary>
        MallServiceDetail,

        /// <summary>
        /// 电商确认订单
        /// </summary>
        GoodsSubmitOrder,

        /// <summary>
        /// 电商支付完成
        /// </summary>
        GoodsPayCompleted,

        /// <summary>
        /// 电商视频推荐点击
        /// </summary>
        MallVideoClicked,

        /// <summary>
        /// 从网页部分应用启动exe
        /// </summary>
        ExeStartByNw,

        /// <summary>
        /// 预警功能
        /// </summary>
        EarlyWarningDetail,

        /// <summary>
        /// 服务云下载
        /// </summary>
        ServiceCloudButlerDownload,

        /// <summary>
        /// 服务云查看
        /// </summary>
        ServiceCloudButlerRead,

        /// <summary>
        /// 客服单提交根据问题推荐知识
        /// </summary>
        issueSubmitRecommend,
        /// <summary>
        /// 运维任务点击
        /// </summary>
        Ops,
        /// <summary>
        /// 运维广告点击
        /// </summary>
        OpsAd,
        /// <summary>
        /// DigiKnow流程点击
        /// </summary>
        DigiKnow,

        /// <summary>
        /// 客服单知识库问题解决点击
        /// </summary>
        issueKbHelpful,

        /// <summary>
        /// 客服单关闭点击
        /// </summary>
        issueClosedClicked,
        /// <summary>
        /// 验证某客户ID的VNCServer是否可被controller
        /// </summary>
        RemoteViewerVerify,
        /// <summary>
        /// 权益管理
        /// </summary>
        ServiceRights,
        /// <summary>
        /// 指派执行应用启动
        /// </summary>
        DmpPlan_SPECIFY_APP,
        /// <summary>
        /// Server端启动Splashop
        /// </summary>
        RemoteServerSplashtop,
        /// <summary>
        /// 检测收集终端上Splashtop是否已安装
        /// </summary>
        UserSCPDetect,

        /// <summary>
        /// Server端启动Splashop无人值守模式
        /// </summary>
        RemoteServerSplashtopUnattended,

        /// <summary>
        /// 机器人智能提单收集
        /// </summary>
        IssuecollectFromRobotW,
        /// <summary>
        /// 机器人智能提单处理查询
        /// </summary>
        IssueProcessingFromRobotW,
        /// <summary>
        /// 机器人智能留言
        /// </summary>
        LeaveMessageFromRobotW,
        DownloadAndRun,
        Download,
        Search,
        Click,
        SwitchProductPrinter,
        Repair,
        RemoteDesktopService,
        Exit,
        OpenModule,
        视图,
        下载,
        DmpV2OpenImWindowFail,
        DOWNLOAD_MESSAGE_FROM_SERVER,
        ClickIcon,
        导航,
        ChangePage,
        Show,
        Run,
        ToCustoms,
        Remote,
        Browse,
        AccessMarket,
        OpenServiceRights,
        Create,
        ClickMessageOpen,
        Announcement,
        AccessZentelixKnow,
        ChatFileValidSearch,
        SearchCountAndAnalysis,
        进入OPS,
        ItmsClick,
        AIOPSTrial,
        ActiveClientAccess,
        Check,
    }
}
