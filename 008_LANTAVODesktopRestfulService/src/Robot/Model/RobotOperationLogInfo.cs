namespace LANTAVO.Desktop.RestfulService.Robot.Model
{
    /// <summary>
    /// 机器人操作日志
    /// </summary>
    public class RobotOperationLogInfo
    {
        /// <summary>
        /// 客服号
        /// </summary>
        public string applyId { get; set; }

        /// <summary>
        /// 当前会话UUID
        /// </summary>
        public string messageId { get; set; }

        /// <summary>
        /// 模块类型描述
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 模块类型
        /// </summary>
        public string businessId { get; set; }


        /// <summary>
        /// 一级分类
        /// </summary>
        public string businessName { get; set; }


        /// <summary>
        /// 菜单级别
        /// </summary>
        public string level { get; set; }

        /// <summary>
        /// 点击类型业务码,知识AG
        /// </summary>
        public string clickType { get; set; }

        /// <summary>
        /// 点击内容
        /// </summary>
        public string clickContent { get; set; }

        /// <summary>
        /// 点击开始日期
        /// </summary>
        public string startDate { get; set; }

        /// <summary>
        /// 点击截至日期
        /// </summary>
        public string endDate { get; set; }

        /// <summary>
        /// 提问内容
        /// </summary>
        public string question { get; set; }

        /// <summary>
        /// 匹配知识
        /// </summary>
        public string answer { get; set; }

        /// <summary>
        /// 是否有效（有用）
        /// </summary>
        public string helpful { get; set; }

        /// <summary>
        /// 反馈问题描述
        /// </summary>
        public string issue { get; set; }

        /// <summary>
        /// 反馈问题指标
        /// </summary>
        public string clickIssue { get; set; }

        /// <summary>
        /// 转实务
        /// </summary>
        public string turnReal { get; set; }

        /// <summary>
        /// 转实务类型
        /// </summary>
        public string turnRealType { get; set; }

        /// <summary>
        /// 找不到知识匹配次数
        /// </summary>
        public int turnRealCount { get; set; }

        /// <summary>
        /// 转实务类型关联的“指令前导词/问题类型指导”关键字
        /// </summary>
        public string turnRealKeyword { get; set; }

        /// <summary>
        /// 点点击转实务或知识库搜索指标
        /// </summary>
        public string clickTurnReal { get; set; }

        /// <summary>
        /// 搜索来源
        /// </summary>
        public string searchSource { get; set; }

        /// <summary>
        /// 转知识库搜索
        /// </summary>
        public string turnToKnowledgeCenterSearch { get; set; }
    }
}
