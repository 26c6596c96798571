using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using LANTAVO.Desktop.RestfulService.IndepthAi.Model;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.Robot.Model;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Kinds of robot operation log entries (RobotOperationLogInfo.type).
    /// </summary>
    internal enum RobotMessageLogType
    {
        ask,
        category,
        kb
    }

    /// <summary>
    /// The "Y"/"N" flags of a robot message (offer an issue, offer a person, clicked).
    /// </summary>
    internal enum RobotIssueType
    {
        Y,
        N
    }

    internal enum RobotLevel
    {
        First,
        Sencond
    }

    internal enum RobotAnwersType
    {
        SingleMatched,
        MultipleMatched,
        NoMatched
    }

    internal enum MessageLogSourceType
    {
        Robot,
        RobotIndepthAI
    }

    internal enum RobotType
    {
        Tuling
    }

    /// <summary>
    /// One answer of a robot.
    /// </summary>
    internal class RobotText
    {
        public string RobotId { get; set; }

        public string Value { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// The AI search sources of the product setting ("1,2"), by number.
    /// </summary>
    internal static class AiSearchWayUtil
    {
        public static readonly Dictionary<string, string> TextServiceAISearchWay = new Dictionary<string, string>
        {
            { "1", "ChatFile" },
            { "2", "Indepth AI" }
        };
    }

    /// <summary>
    /// A robot answer as plain text (what is saved and shown outside the robot bubble): the
    /// bubble's line marks and HTML line breaks become new lines.
    /// </summary>
    internal static class RobotAnswerUtils
    {
        public static string HandleContent(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return "";
            }
            return content.Replace("[line=10px]", Environment.NewLine).Replace("<br />", Environment.NewLine).Replace("<br/>", Environment.NewLine).Replace("<br>", Environment.NewLine);
        }
    }
}

namespace LANTAVO.Desktop.Components.IM.Utils
{
    /// <summary>
    /// The robot's instruction list as text: 【num】：leadWord, one a line.
    /// </summary>
    internal static class RobotInstructionUtils
    {
        public static string HandleContent(List<RobotInstructionDetail> instructions)
        {
            if (instructions == null)
            {
                return "";
            }
            return string.Join(Environment.NewLine, instructions.Select(x => "【" + x.num + "】：" + x.leadWord));
        }
    }

    /// <summary>
    /// A question guide as text: its name, then its sub-questions numbered from 1.
    /// </summary>
    internal static class RobotQuestionQuideUtils
    {
        public static string HandleContent(RobotQuestionQuideInfo info)
        {
            StringBuilder sb = new StringBuilder(info.nameShow);
            if (info.children != null)
            {
                int i = 1;
                foreach (RobotQuestionQuideInfo child in info.children)
                {
                    sb.AppendLine();
                    sb.Append(i++).Append(". ").Append(child.nameShow);
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// A recommendation as text: "for you" + the guide's name + "click to view", then the
    /// titles of the recommended knowledge.
    /// </summary>
    internal static class RobotReCommendUtils
    {
        public static string HandleContent(RobotQuestionQuideInfo info, List<KbInfo> kbInfoList, string forYou, string clickViewInfo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(forYou).Append(info.nameShow).Append(clickViewInfo);
            if (kbInfoList != null)
            {
                foreach (KbInfo kb in kbInfoList)
                {
                    sb.AppendLine();
                    sb.Append(kb.title);
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// The in-depth AI's answer as text, and whether its knowledge list has a titled entry.
    /// </summary>
    internal static class IndepthAiRobotUtils
    {
        public static string HandleContent(IndepthAiInfo info, string notClearAnswer, string noAnswer)
        {
            if (info == null || string.IsNullOrWhiteSpace(info.answer))
            {
                return notClearAnswer;
            }
            StringBuilder sb = new StringBuilder(info.answer);
            if (knowledgeListHasTitle(info.aiKbList))
            {
                int i = 1;
                foreach (aiKbInfo kb in info.aiKbList.Where(x => !string.IsNullOrEmpty(x.title)))
                {
                    sb.AppendLine();
                    sb.Append(i++).Append(". ").Append(kb.title);
                }
                sb.AppendLine();
                sb.Append("0. ").Append(noAnswer);
            }
            return sb.ToString();
        }

        public static bool knowledgeListHasTitle(List<aiKbInfo> aiKbList)
        {
            return aiKbList != null && aiKbList.Any(x => !string.IsNullOrEmpty(x.title));
        }
    }

    internal static class ChatFileRobotUtils
    {
        public static bool knowledgeListHasTitle(List<KnowledgeInfo> knowledgeList)
        {
            return knowledgeList != null && knowledgeList.Any(x => !string.IsNullOrEmpty(x.original_knowledge_subject));
        }
    }
}
