/*
 * Sends a robot operation log record for one chat message. SaveRobotLogMessage maps the displayed
 * message, an optional question-guide item and the session start and end times into a
 * RobotOperationLogInfo. It then posts the record through a lazily created text-customer service
 * while a spinner owned by the caller's window is shown. A missing response and request errors are
 * only written to the exception log, and nothing is reported back to the caller.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Linq;
using System.Text;
using System.Windows;

namespace LANTAVO.Desktop.Components.IM
{
    //机器人聊天记录公共逻辑
    class RobotChatRecordUtil
    {
        #region 服务接口

        private static ITextCustomerService textCustomerSrv;
        /// <summary>
        /// Creates TextCustomerService on first access and reuses it for every later call through
        /// this static property.
        /// </summary>
        public static ITextCustomerService TextCustomerSrv
        {
            get
            {
                if (textCustomerSrv == null)
                {
                    textCustomerSrv = new TextCustomerService();
                }
                return textCustomerSrv;
            }

        }
        #endregion

        #region   记录机器人操作日志

        /// <summary>
        ///  机器人在聊天历史记录里面保存操作日志
        /// </summary>
        /// <param name="robotIssueModel"></param>
        public static void SaveRobotLogMessage(DisplayMessageModel model,string type, RobotQuestionQuideInfo robotQuestionQuideInfo, string topStartDate, string topEndDate,string searchSource, Window parentWindow)
        {
            RobotOperationLogInfo robotOperationLogInfo = new RobotOperationLogInfo();
            // Reads model.SendData with no null check, so a model without SendData throws here
            // before any request is sent.
            robotOperationLogInfo.applyId = model.SendData.SessionId;//机器人事件编码
            robotOperationLogInfo.messageId = model.SendData.MessageId;//消息编码
            robotOperationLogInfo.type = type;//类型:答案/追问-关联问题/助手追问
            // When no guide item is given, businessId, businessName, level, clickType and
            // clickContent are all sent as empty strings.
            robotOperationLogInfo.businessId = robotQuestionQuideInfo != null ? robotQuestionQuideInfo.businessCode : "";//与当前操作最相关的业务编码
            robotOperationLogInfo.businessName = robotQuestionQuideInfo != null ?  robotQuestionQuideInfo.nameShow : "";//与当前操作最相关的业务名称
            robotOperationLogInfo.level = robotQuestionQuideInfo != null ? robotQuestionQuideInfo.level : "";//命中行为第几层
            robotOperationLogInfo.clickType = robotQuestionQuideInfo != null ? robotQuestionQuideInfo.clickType : "";//point=点击问题引导池;Link=点击问题链接图标；Card:名片
            robotOperationLogInfo.clickContent = robotQuestionQuideInfo != null ? robotQuestionQuideInfo.clickTypeName : ""; //点击的内容文字：功能、工单
            robotOperationLogInfo.startDate = topStartDate;//单次会话开始时间
            robotOperationLogInfo.endDate = topEndDate;//单次会话结束时间
            robotOperationLogInfo.question = model.RobotInputQuestion;//问题
            robotOperationLogInfo.answer = model.SendData.Content;//回答
            robotOperationLogInfo.issue = model.isShowCreateIssue;//是否出现报工单
            robotOperationLogInfo.clickIssue = model.isClickIssue;//是否点击了报工单
            robotOperationLogInfo.turnReal = model.isShowTurnChatSerivce;//是否出现转人工按钮
            robotOperationLogInfo.turnRealType = model.showTurnChatSerivceType;//转人工出现的方式 0：转人工按钮；1：问题引导池关键字
            robotOperationLogInfo.turnRealCount = model.RobotNoAnswerCount;//1~第几次无方案出现转人工按钮
            robotOperationLogInfo.turnRealKeyword = model.showTurnChatSerivceKeyWord;//转人工名称"
            robotOperationLogInfo.clickTurnReal = model.isClickTurnChatSerivce;//是否点击转人工
            // helpful is only assigned for a non-empty RobotHasHelp; otherwise it keeps the value
            // RobotOperationLogInfo starts with.
            if (model.RobotHasHelp != null && "" != model.RobotHasHelp)
            {
                robotOperationLogInfo.helpful = model.RobotHasHelp;//是否有帮助
            }
            // "ask".Equals(type) also handles a null type, and searchSource is recorded only for
            // the "ask" type.
            if ("ask".Equals(type) && !string.IsNullOrEmpty(searchSource))
            {
                robotOperationLogInfo.searchSource = searchSource;//检索来源：检索中心/专家池
            }
            if (!string.IsNullOrEmpty(model.isTurnToKnowledgeCenterSearch))
            {
                robotOperationLogInfo.turnToKnowledgeCenterSearch = model.isTurnToKnowledgeCenterSearch;//默认为"N"   当用户选择点击以下内容关注到SCP服务平台检索获得结果时传Y：1，客服平台的图片附件，客服平台的文档附件，客服平台的OTS问题头，客服平台的语音\r\n2，点击大视频名片
            }
            // The spinner is owned by the caller's window so that it stays tied to that window
            // while the request runs.
            var spinner = new Spinner();
            spinner.Owner = parentWindow;
            new AsyncRequestExecuter<bool?>().UseSpinner(spinner)
                .ConfigureRequest(TextCustomerSrv.RobotOperationLog(robotOperationLogInfo, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander((res) =>
                {
                    // Only a missing response is logged, with the current stack trace; a true or
                    // false value passes without any check.
                    if (!res.HasValue)
                    {
                        LogHelper.ExceptionLog("Chat", "save Robot Log fail, response is empty", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }
                })
                .Error((response) =>
                {
                    // The error log joins the exception text, when there is one, with the raw
                    // response body.
                    StringBuilder sb = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        sb.AppendLine(response.ErrorException.ToString());
                    }
                    sb.Append(response.Content);
                    LogHelper.ExceptionLog("Chat", "save Robot Log error.", sb.ToString());
                })
                .Execute();
        }


        #endregion

    }
}
