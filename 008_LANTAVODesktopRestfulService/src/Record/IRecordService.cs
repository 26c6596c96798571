/*
 * Declares asynchronous calls that post usage logs: start, register, login, operation, error,
 * issue, knowledge base and AI search events. Every call returns a RestSharp response wrapping a
 * bool. Most calls take a single log object; the two BigData operation calls take a list so
 * several records go in one request.
 */
using RestSharp;
using LANTAVO.Desktop.RestfulService.Record.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Record
{
    public interface IRecordService
    {
        /// <summary>
        /// Start, register and login events each have their own log model.
        /// </summary>
        Task<IRestResponse<bool>> RecordStartLog(StartLog startLog);

        Task<IRestResponse<bool>> RecordRegisterLog(RegisterLog registerLog);

        Task<IRestResponse<bool>> RecordLoginLog(LoginLog loginLog);

        /// <summary>
        /// 记录操作日志(BigData存储)
        /// </summary>
        /// <param name="operateLog"></param>
        /// <returns></returns>
        Task<IRestResponse<bool>> RecordOperateLog(OperateLog operateLog);

        /// <summary>
        /// 记录操作日志(BigData存储 去除空参数)
        /// </summary>
        /// <param name="operateLog"></param>
        /// <returns></returns>
        Task<IRestResponse<bool>> OperateRecordLog(OperateRecordLog operateLog);

        /// <summary>
        /// Sends a batch of OperateRecordBigDataLog entries in one call.
        /// </summary>
        Task<IRestResponse<bool>> OperateRecord_BigDataLog(List<OperateRecordBigDataLog> operateLog);
        /// <summary>
        /// 计划指派使用记录日志
        /// </summary>
        /// <param name="operateLog"></param>
        /// <returns></returns>
        Task<IRestResponse<bool>> DmpPlanOperateRecord_BigDataLog(List<OperateRecordDmpPlanLog> operateLog);
        /// <summary>
        /// 记录错误日志(BigData存储)
        /// </summary>
        /// <param name="errorLog"></param>
        /// <returns></returns>
        Task<IRestResponse<bool>> RecordErrorLog(ErrorLog errorLog);

        /// <summary>
        /// Logs an issue evaluation action.
        /// </summary>
        Task<IRestResponse<bool>> RecordIssueEvaluationOperateLog(IssueEvaluationOperateLog operateLog);

        /// <summary>
        /// Logs a knowledge base action, using KbOperateLog.
        /// </summary>
        Task<IRestResponse<bool>> RecordkbOperationLog(KbOperateLog operateLog);

        /// <summary>
        /// Logs an issue submission action.
        /// </summary>
        Task<IRestResponse<bool>> RecordIssueSubmitOperationLog(IssueSubmitOperateLog operateLog);

        /// <summary>
        /// Logs an AI search action.
        /// </summary>
        Task<IRestResponse<bool>> RecordAiSearchOperationLog(AiSearchOperateLog operateLog);
    }
}
