/*
 * Wraps two agent-related issue API calls in static methods. Each runs its request through
 * AsyncRequestExecuter with the configured API timeout and unpacks a BaseResponse. CheckAgent
 * turns the reply into a bool, while GetAgentSubmitIssue hands the AgentIssue payload to a caller
 * callback. Both share one lazily created IIssueService and the same handling: a null reply, a
 * status other than 200 or an empty payload is only written to the operation log. Transport errors
 * go to the exception log unless the request was cancelled.
 */
using System;
using System.Linq;
using System.Text;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.RestfulService.Issue
{
    public static class IssueAgentHelper
    {
        private const string LOG_NAME = "IssueAgentHelper";

        private static IIssueService _issueService = null;

        /// <summary>
        /// Creates the IssueService on first access and returns that same instance to every later
        /// call from either method.
        /// </summary>
        private static IIssueService IssueService
        {
            get
            {
                if (_issueService == null)
                {
                    _issueService = new IssueService();
                }
                return _issueService;
            }
        }

        /// <summary>
        /// Returns true only when the reply has status 200 and a non-null payload of true. A null
        /// reply, any other status, a null payload, an error or a cancellation all leave the result
        /// false.
        /// </summary>
        public static bool CheckAgent(string serviceCode, string productCode, string accessToken)
        {
            bool isCode = false;
            string errorMsg = string.Empty;
            Exception exception = null;

            // Collects context for the log lines. The two values are appended with no separator,
            // for example "serviceCode：S1productCode：P1".
            StringBuilder sbLog = new StringBuilder();
            sbLog.Append("serviceCode：" + serviceCode);
            sbLog.Append("productCode：" + productCode);

            var executer = new AsyncRequestExecuter<BaseResponse<bool?>>();
            executer
            .SetRequestTimeOut(SystemConfigManager.Instance.SystemConfig.ApiWaitMillisecond)
            .ConfigureRequest(IssueService.CheckAgent(serviceCode, productCode, accessToken))
            .UseResponseHander(res =>
            {
                if (res == null)
                {
                    LogHelper.OperationLog(LOG_NAME, sbLog.ToString() + " res is null");
                    return;
                }

                int code = res.status;

                if (code != 200)
                {
                    sbLog.Append("res code：" + code);
                    LogHelper.OperationLog(LOG_NAME, sbLog.ToString());
                    return;
                }

                if (res.response.HasValue)
                {
                    isCode = res.response.Value;
                }
                else
                {
                    sbLog.Append("res response：" + res.response.HasValue.ToString());
                    LogHelper.OperationLog(LOG_NAME, sbLog.ToString());
                }

            }).Error(response =>
            {
                // A cancellation returns without logging. Any other error adds its exception text
                // and then the raw response body to the log context before logging.
                var ex = response.ErrorException;
                if (ex != null)
                {
                    exception = ex;
                    if (ex is OperationCanceledException)
                    {
                        return;
                    }
                    sbLog.AppendLine(ex.ToString());
                }
                sbLog.Append(response.Content);
                // When the error carries no exception, an Exception built from errorMsg, which
                // stays empty here, is passed so that ExceptionLog still gets an exception object.
                if (exception == null)
                {
                    exception = new Exception(errorMsg);
                }
                LogHelper.ExceptionLog(LOG_NAME, sbLog.ToString(), exception);
            })
               .ExecuteSynch(true);
            // isCode is read right after ExecuteSynch(true) and holds only what the response
            // handler set before this point.
            return isCode;
        }

        /// <summary>
        /// Invokes affterAction with the AgentIssue payload only when the reply has status 200 and
        /// a non-null payload. The callback runs inside the response handler; on every other
        /// outcome nothing is passed back and the case is only logged.
        /// </summary>
        public static void GetAgentSubmitIssue(string serviceCode, string productCode, string accessToken, Action<AgentIssue> affterAction)
        {
            string errorMsg = string.Empty;
            Exception exception = null;

            StringBuilder sbLog = new StringBuilder();
            sbLog.Append("serviceCode：" + serviceCode);
            sbLog.Append("productCode：" + productCode);

            var executer = new AsyncRequestExecuter<BaseResponse<AgentIssue>>();
            executer
            .SetRequestTimeOut(SystemConfigManager.Instance.SystemConfig.ApiWaitMillisecond)
            .ConfigureRequest(IssueService.GetAgentIssueCount(serviceCode, productCode, accessToken))
            .UseResponseHander(res =>
            {
                if (res == null)
                {
                    LogHelper.OperationLog(LOG_NAME, sbLog.ToString() + " res is null");
                    return;
                }

                int code = res.status;

                if (code != 200)
                {
                    sbLog.Append("res code："+code);
                    LogHelper.OperationLog(LOG_NAME, sbLog.ToString());
                    return;
                }

                if (res.response != null)
                {
                    if (affterAction != null)
                    {
                        affterAction(res.response);
                    }
                }
                else
                {
                    LogHelper.OperationLog(LOG_NAME, "res.response is null");
                }

            }).Error(response =>
            {
                var ex = response.ErrorException;
                if (ex != null)
                {
                    exception = ex;
                    if (ex is OperationCanceledException)
                    {
                        return;
                    }
                    sbLog.AppendLine(ex.ToString());
                }
                sbLog.Append(response.Content);
                if (exception == null)
                {
                    exception = new Exception(errorMsg);
                }
                LogHelper.ExceptionLog(LOG_NAME, sbLog.ToString(), exception);
            })
               .ExecuteSynch(true);
        }
    }
}
