/*
 * Sends log records to the remote log service, with one method per record kind. Each method builds
 * a new RestAsyncExecuter<bool> for ApplicationParameter.LogApi plus a fixed path, posts the
 * record and returns the task without awaiting it. The caller therefore decides whether to wait
 * and reads the outcome from the IRestResponse. The two big-data methods are different: they post
 * a list to ApplicationParameter.OperateRecordURL with ExecutePostTask instead of
 * ExecutePostJsonTask.
 */
using RestSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Record.Model;

namespace LANTAVO.Desktop.RestfulService.Record
{
    public class RecordService : IRecordService
    {
        #region  异步执行

        public Task<IRestResponse<bool>> RecordStartLog(StartLog startLog)
        {
            // A fresh executer for each call keeps requests from sharing state, and the bool type
            // argument is what the response body is read as.
            RestAsyncExecuter<Boolean> executer = new RestAsyncExecuter<bool>(ApplicationParameter.LogApi + "/startLogMessage");
            return executer.ExecutePostJsonTask(startLog);
        }
        public Task<IRestResponse<bool>> RecordRegisterLog(RegisterLog registerLog)
        {
            RestAsyncExecuter<Boolean> executer = new RestAsyncExecuter<bool>(ApplicationParameter.LogApi + "/registerLogMessage");
            return executer.ExecutePostJsonTask(registerLog);
        }
        public Task<IRestResponse<bool>> RecordLoginLog(LoginLog loginLog)
        {
            RestAsyncExecuter<Boolean> executer = new RestAsyncExecuter<bool>(ApplicationParameter.LogApi + "/loginLogMessage");
            return executer.ExecutePostJsonTask(loginLog);
        }
        public Task<IRestResponse<bool>> RecordOperateLog(OperateLog operateLog)
        {
            // OperateLog goes to /operationLogMessage, which is a different path from the
            // /operationRecordLogMessage used by OperateRecordLog, so the two must not be swapped.
            RestAsyncExecuter<Boolean> executer = new RestAsyncExecuter<bool>(ApplicationParameter.LogApi + "/operationLogMessage");
            return executer.ExecutePostJsonTask(operateLog);
        }

        public Task<IRestResponse<bool>> RecordErrorLog(ErrorLog errorLog)
        {
            RestAsyncExecuter<Boolean> executer = new RestAsyncExecuter<bool>(ApplicationParameter.LogApi + "/errorLogMessage");
            return executer.ExecutePostJsonTask(errorLog);
        }

        /// <summary>
        /// 录制问题改善操作日志
        /// </summary>
        /// <param name="operateLog"></param>
        /// <returns></returns>
        public Task<IRestResponse<bool>> RecordIssueEvaluationOperateLog(IssueEvaluationOperateLog operateLog)
        {
            RestAsyncExecuter<Boolean> executer = new RestAsyncExecuter<bool>(ApplicationParameter.LogApi + "/issueEvaluationOperationLogMessage");
            return executer.ExecutePostJsonTask(operateLog);
        }

        /// <summary>
        /// 录制知识相关操作日志
        /// </summary>
        /// <param name="operateLog"></param>
        /// <returns></returns>
        public Task<IRestResponse<bool>> RecordkbOperationLog(KbOperateLog operateLog)
        {
            RestAsyncExecuter<Boolean> executer = new RestAsyncExecuter<bool>(ApplicationParameter.LogApi + "/kbOperationLogMessageV2");
            return executer.ExecutePostJsonTask(operateLog);
        }

        /// <summary>
        /// 录制操作记录日志
        /// </summary>
        /// <param name="operateLog"></param>
        /// <returns></returns>
        public Task<IRestResponse<bool>> OperateRecordLog(OperateRecordLog operateLog)
        {
            RestAsyncExecuter<Boolean> executer = new RestAsyncExecuter<bool>(ApplicationParameter.LogApi + "/operationRecordLogMessage");
            return executer.ExecutePostJsonTask(operateLog);
        }

        /// <summary>
        /// Posts the whole list in one request instead of one call per log, so the batch gets a
        /// single response.
        /// </summary>
        public Task<IRestResponse<bool>> OperateRecord_BigDataLog(List<OperateRecordBigDataLog> operateLog)
        {
            RestAsyncExecuter<Boolean> executer = new RestAsyncExecuter<bool>(ApplicationParameter.OperateRecordURL);
            // This uses ExecutePostTask rather than ExecutePostJsonTask, and RestAsyncExecuter
            // decides how each one encodes the body.
            return executer.ExecutePostTask(operateLog);
        }
        public Task<IRestResponse<bool>> DmpPlanOperateRecord_BigDataLog(List<OperateRecordDmpPlanLog> operateLog)
        {
            // Uses the same upload address and call as OperateRecord_BigDataLog, and only the
            // list's element type differs.
            RestAsyncExecuter<Boolean> executer = new RestAsyncExecuter<bool>(ApplicationParameter.OperateRecordURL);
            return executer.ExecutePostTask(operateLog);
        }

        public Task<IRestResponse<bool>> RecordIssueSubmitOperationLog(IssueSubmitOperateLog operateLog)
        {
            RestAsyncExecuter<Boolean> executer = new RestAsyncExecuter<bool>(ApplicationParameter.LogApi + "/issueSubmitLogMessage");
            return executer.ExecutePostJsonTask(operateLog);
        }

        /// <summary>
        /// AI搜索操作记录
        /// </summary>
        /// <param name="operateLog"></param>
        /// <returns></returns>
        public Task<IRestResponse<bool>> RecordAiSearchOperationLog(AiSearchOperateLog operateLog)
        {
            // Takes AiSearchOperateLog, which comes from the Record.Model namespace and not from
            // this one.
            RestAsyncExecuter<Boolean> executer = new RestAsyncExecuter<bool>(ApplicationParameter.LogApi + "/textserviceaiOperationLogMessage");
            return executer.ExecutePostJsonTask(operateLog);
        }

        #endregion
    }
}
