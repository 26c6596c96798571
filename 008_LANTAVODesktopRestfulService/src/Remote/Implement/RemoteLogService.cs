/*
 * Sends remote-assistance log records to the ImConsumeServiceApi host. There is one save call for
 * each side of a session (controlled user and master user) and one for a user leaving. Two GET
 * lookups return a user's log summary and the user behind a remote id. The save methods send their
 * fields as query parameters on a POST through a dictionary, while the lookups build them straight
 * into the URL. Every method creates its own RestAsyncExecuter and returns the task unawaited, so
 * failures surface only in the response the caller reads.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Remote.Model;
using RestSharp;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Remote.Implement
{
    /// <summary>
    /// 远程日志服务实现
    /// </summary>
    public class RemoteLogService : IRemoteLogService
    {
        /// <summary>
        /// 远程日志服务，保存被控端日志。
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="sessionId"></param>
        /// <param name="controlledUserId"></param>
        /// <param name="remoteId"></param>
        /// <returns></returns>
        public Task<IRestResponse> SaveControlledRemoteLog(string accessToken, string sessionId, string controlledUserId, string remoteId)
        {
            // The controlled and master calls send the same accessToken, sessionId and remoteId
            // keys; they differ only in route and in the name of the user key.
            var exec = new RestAsyncExecuter(ApplicationParameter.ImConsumeServiceApi + "/api/remote/controlleduser");
            var data = new Dictionary<string, string> { { "accessToken", accessToken }, { "sessionId", sessionId}, { "controlledUserId", controlledUserId }, { "remoteId", remoteId } };
            return exec.ExecutePostQueryParamTask(data);
        }

        /// <summary>
        /// 远程日志服务，保存主控端日志。
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="sessionId"></param>
        /// <param name="masterUserId"></param>
        /// <param name="remoteId"></param>
        /// <returns></returns>
        public Task<IRestResponse> SaveMasterRemoteLog(string accessToken, string sessionId, string masterUserId, string remoteId)
        {
            var exec = new RestAsyncExecuter(ApplicationParameter.ImConsumeServiceApi + "/api/remote/masteruser");
            var data = new Dictionary<string, string> { { "accessToken", accessToken }, { "sessionId", sessionId }, { "masterUserId", masterUserId }, { "remoteId", remoteId } };
            return exec.ExecutePostQueryParamTask(data);
        }

        /// <summary>
        /// 远程日志服务，保存远程离开日志。
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="sessionId"></param>
        /// <param name="connectionType"></param>
        /// <returns></returns>
        public Task<IRestResponse> SaveRemoteLeaveLog(string accessToken, string sessionId, string connectionType)
        {
            // No user id is sent here; the leave record is keyed only by sessionId and
            // connectionType, plus the token.
            var exec = new RestAsyncExecuter(ApplicationParameter.ImConsumeServiceApi + "/api/remote/userleave");
            var data = new Dictionary<string, string> { { "accessToken", accessToken }, { "sessionId", sessionId }, { "connectionType", connectionType } };
            return exec.ExecutePostQueryParamTask(data);
        }

        public Task<IRestResponse<RemoteResponse>> GetRemoteLogSummary(string accessToken, string userId)
        {
            // Token and userId are appended directly into the URL instead of a query dictionary,
            // which is why ExecuteGetTask is called with no parameters.
            var exec = new RestAsyncExecuter<RemoteResponse>(ApplicationParameter.ImConsumeServiceApi + "/api/remote/summary?accessToken="+accessToken +
                "&userId=" +userId);
            return exec.ExecuteGetTask();
        }

        public Task<IRestResponse<RemoteResponse>> GetUserByRemoteId(string accessToken,string remoteId)
        {
            // Same pattern as GetRemoteLogSummary, keyed by remoteId instead of userId, with the
            // reply deserialized into RemoteResponse.
            var exec = new RestAsyncExecuter<RemoteResponse>(ApplicationParameter.ImConsumeServiceApi + "/api/remote/userbyremoteid?accessToken="+accessToken +
                "&remoteId="+remoteId);
            return exec.ExecuteGetTask();
        }

    }
}
