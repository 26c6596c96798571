using LANTAVO.Desktop.MessageCenter;
using System.Collections.Generic;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// 直接负责控件显示的消息模型
    /// </summary>
    public class DisplayMessageModel
    {
        /// <summary>
        /// Ordinary messages use the defaults. Only greeting messages pass true together with their
        /// database id, which otherwise stays 0.
        /// </summary>
        public DisplayMessageModel(bool isGreetings = false, long greetingsId = 0)
        {
            IsGreetings = isGreetings;
            GreetingsId = greetingsId;
        }

        /// <summary>
        /// 消息左右类型
        /// </summary>
        public DisplayType DisplayType { get; set; }

        /// <summary>
        /// 消息正文
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 消息数据
        /// </summary>
        public MessageBase SendData { get; set; }

        /// <summary>
        /// 负责的显示控件类型
        /// </summary>
        public MessageDisplayType MessageDisplayType { get; set; }

        /// <summary>
        /// 消息类型
        /// </summary>
        public ESMessageType ESMessageType { get; set; }

        /// <summary>
        /// 是否标星收藏
        /// </summary>
        public bool Mark { get; set; }
        /// <summary>
        /// 知识库检索关键字，知识库语句
        /// </summary>
        public string KnowledgeBaseId { get; set; }
        /// <summary>
        /// 知识库检索全文，知识库切割前的部分
        /// </summary>
        public string KnowledgeBaseSearchText { get; set; }
        /// <summary>
        /// 消息序号
        /// </summary>
        internal int MessageIndex { get; set; }

        /// <summary>
        /// 是否是问候语消息
        /// </summary>
        internal bool IsGreetings { get; set; }

        /// <summary>
        /// 问候语的消息Id 同数据库 ID.
        /// </summary>
        internal long GreetingsId { get; set; }

        /// <summary>
        /// 是否是指引
        /// </summary>
        public bool IsInstruction { get; set; }

        /// <summary>
        /// 指引列表
        /// </summary>
        public List<RestfulService.Robot.Model.RobotInstructionDetail> InstructionList { get; set; }

        /// <summary>
        /// 是否为知识库中心机器人消息
        /// </summary>
        public bool IsKnowledgeCenterRobot { get; set; }

        /// <summary>
        /// 知识库中心机器人消息回复
        /// </summary>
        public RestfulService.KnowledgeBase.Model.KnowledgeCenterRobotReponse knowledgeCenterRobotReponse { get; set; }

        /// <summary>
        /// 是否为文件分析机器人消息
        /// </summary>
        public bool IsChatFileRobot { get; set; }

        /// <summary>
        /// 文件分析机器人消息回复
        /// </summary>
        public RestfulService.ChatFile.Model.ChatFileReponse chatFileRobotReponse { get; set; }

        /// <summary>
        /// 是否转知识库中心接管
        /// </summary>
        public string isTurnToKnowledgeCenterSearch { get; set; }

        /// <summary>
        /// 机器人接管开始时间
        /// </summary>
        public string topStartDate { get; set; }
        /// <summary>
        /// 机器人接管结束时间
        /// </summary>
        public string topEndDate { get; set; }

        /// <summary>
        /// 是否为协助提问
        /// </summary>
        public bool IsRobotQuestionQuide { get; set; }
        /// <summary>
        /// Question-guide details that go with IsRobotQuestionQuide.
        /// </summary>
        public RestfulService.Robot.Model.RobotQuestionQuideInfo RobotQuestionQuideInfo { get; set; }


        /// <summary>
        /// Robot recommendation flag. Its details use the same type as the question guide.
        /// </summary>
        public bool IsRobotRecommed { get; set; }
        public RestfulService.Robot.Model.RobotQuestionQuideInfo RobotRecommedInfo { get; set; }


        /// <summary>
        /// Knowledge-base entries attached to this message.
        /// </summary>
        public List<RestfulService.KnowledgeBase.Model.KbInfo> kbInfoList { get; set; }


        /// <summary>
        /// 是否显示创建问题
        /// </summary>
        public string isShowCreateIssue { get; set; }

        /// <summary>
        /// 是否点击创建问题
        /// </summary>
        public string isClickIssue { get; set; }

        /// <summary>
        /// 是否显示转人工
        /// </summary>
        public string isShowTurnChatSerivce { get; set; }

        /// <summary>
        /// 是否点击转人工
        /// </summary>
        public string isClickTurnChatSerivce { get; set; }

        /// <summary>
        /// 转人工类型
        /// </summary>
        public string showTurnChatSerivceType { get; set; }
        /// <summary>
        /// 转人工关键字
        /// </summary>
        public string showTurnChatSerivceKeyWord { get; set; }

        public int RobotNoAnswerCount { get; set; }

        /// <summary>
        /// 机器人是否解决
        /// </summary>
        public string RobotHasHelp { get; set; }
        /// <summary>
        /// 输入框输入的问题内容
        /// </summary>
        public string RobotInputQuestion { get; set; }

        /// <summary>
        /// 消息是否正在加载
        /// </summary>
        public bool IsRobotLoading { get; set; }

        /// <summary>
        /// 是否深度Ai机器人
        /// </summary>
        public bool IsIndepthAiRobot { get; set; }

        /// <summary>
        /// 深度Ai是否正在思考
        /// </summary>
        public bool IsIndepthAiThinking { get; set; }

        /// <summary>
        /// 是否转文件分析接管
        /// </summary>
        public string isTurnToChatFileSearch { get; set; }

        /// <summary>
        /// 是否转深度Ai接管
        /// </summary>
        public string isTurnToIndepthAiSearch { get; set; }
        /// <summary>
        /// Payload for deep-AI messages, alongside the IsIndepthAiRobot and IsIndepthAiThinking
        /// flags.
        /// </summary>
        public LANTAVO.Desktop.RestfulService.IndepthAi.Model.IndepthAiInfo IndepthAiInfo { get; set; }

        /// <summary>
        /// Unlike the string flags above, such as isShowCreateIssue, this flag is a plain bool.
        /// </summary>
        public bool isShowEndSmartChat { get; set; }
    }
}
