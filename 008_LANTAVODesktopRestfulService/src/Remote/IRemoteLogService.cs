using RestSharp;
using LANTAVO.Desktop.RestfulService.Remote.Model;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Remote
{

    /// <summary>
    /// Remote assistance session logs. The controlled side and the master side are logged by
    /// separate calls for the same sessionId, and the leave log closes that session by
    /// connectionType.
    /// </summary>
    public interface IRemoteLogService
    {
        /// <summary>
        /// 记录被连接端日志
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="sessionId"></param>
        /// <param name="controlledUserId"></param>
        /// <param name="remoteId"></param>
        /// <returns></returns>
        Task<IRestResponse> SaveControlledRemoteLog(
            string accessToken,
            string sessionId,
            string controlledUserId,
            string remoteId
            );

        /// <summary>
        /// 记录连接端日志
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="sessionId"></param>
        /// <param name="masterUserId"></param>
        /// <param name="remoteId"></param>
        /// <returns></returns>
        Task<IRestResponse> SaveMasterRemoteLog(
            string accessToken,
            string sessionId,
            string masterUserId,
            string remoteId);

        /// <summary>
        /// 记录退出连接日志
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="sessionId"></param>
        /// <param name="connectionType"></param>
        /// <returns></returns>
        Task<IRestResponse> SaveRemoteLeaveLog(
            string accessToken,
            string sessionId,
            string connectionType
            );

        /// <summary>
        /// 获取连接端和被连接端的发起成功次数和总次数
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IRestResponse<RemoteResponse>> GetRemoteLogSummary(
            string accessToken,
            string userId);

        /// <summary>
        /// 根据RemoteId获取日志信息(只允许内网调用)
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="remoteId">远程ID</param>
        /// <returns></returns>
        Task<IRestResponse<RemoteResponse>> GetUserByRemoteId(string accessToken, string remoteId);

    }
}
