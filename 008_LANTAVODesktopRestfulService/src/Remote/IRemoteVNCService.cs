using RestSharp;
using LANTAVO.Desktop.RestfulService.Remote.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Remote
{
    /// <summary>
    /// VNC remote sessions. CreateVNCConnectInfo registers the server side as waiting.
    /// InsertConnectInfo records a started connection, and UpdateConnectInfo sets its end time and
    /// can also clear the waiting entry when needDeleteServerWait is true. DeleteVNCServerWait
    /// removes only the waiting entry. The parameter serverUserType is 0 for a customer and 1 for
    /// an ERP employee. It is an int when creating but a nullable int when inserting. Times are
    /// passed as strings, so their format is set by the caller. CheckAllIdIsNotUse returns true
    /// when the ids are free. GetOtherWinVNCServiceNames returns text lines of the form
    /// area=service name.
    /// </summary>
    public interface IRemoteVNCService
    {
        /// <summary>
        /// 创建VNCServer连接信息
        /// </summary>
        /// <param name="vncPwd"></param>
        /// <param name="esId"></param>
        /// <param name="serverUserType">0：客户 1：ERP员工</param>
        /// <param name="serverUser"></param>
        /// <param name="mode"></param>
        /// <param name="repeaterArea"></param>
        /// <param name="connectedRepeaterIds"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="serverVNCVersion"></param>
        /// <returns></returns>
        Task<IRestResponse<RemoteVNCResponseBase>> CreateVNCConnectInfo(string vncPwd, string esId, int serverUserType, string serverUser, int mode, int repeaterArea, IList<string> connectedRepeaterIds, string serviceRegion, string serverVNCVersion);

        /// <summary>
        /// 删除Server端等待连接的信息
        /// </summary>
        /// <param name="repeaterId"></param>
        /// <param name="vncId"></param>
        /// <returns></returns>
        Task<IRestResponse<RemoteResponse>> DeleteVNCServerWait(string repeaterId, string vncId);

        /// <summary>
        /// 插入连接信息
        /// </summary>
        /// <param name="vncId"></param>
        /// <param name="esId"></param>
        /// <param name="serverUserType"></param>
        /// <param name="serverUser"></param>
        /// <param name="viewer"></param>
        /// <param name="startTime"></param>
        /// <param name="repeaterId"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="serverDeviceName"></param>
        /// <param name="serverIP"></param>
        /// <param name="serverVNCVersion"></param>
        /// <param name="viewerDeviceName"></param>
        /// <param name="viewerIP"></param>
        /// <param name="viewerVNCVersion"></param>
        /// <param name="seqId"></param>
        /// <returns></returns>
        Task<IRestResponse<RemoteResponse>> InsertConnectInfo(string vncId, string esId, int? serverUserType, string serverUser, string viewer, string startTime, string repeaterId, string serviceRegion, string serverDeviceName, string serverIP, string serverVNCVersion, string viewerDeviceName, string viewerIP, string viewerVNCVersion, string seqId = null);

        /// <summary>
        /// 查询某ID可用的RepeaterId和Password
        /// </summary>
        /// <param name="vncId"></param>
        /// <param name="vncPwd"></param>
        /// <returns></returns>
        Task<IRestResponse<RemoteVNCViewerResponse>> SelectViewerConnectionInfo(string vncId, string vncPwd);

        /// <summary>
        /// 更新连接结束时间（删除过期的连接日志）
        /// </summary>
        /// <param name="seqId"></param>
        /// <param name="id"></param>
        /// <param name="repeaterId"></param>
        /// <param name="endTime"></param>
        /// <param name="needDeleteServerWait"></param>
        /// <returns></returns>
        Task<IRestResponse<RemoteResponse>> UpdateConnectInfo(string seqId, string id, string repeaterId, string endTime, bool needDeleteServerWait);

        /// <summary>
        /// 校验Repeater上有无可用ID
        /// </summary>
        /// <param name="repeaterId"></param>
        /// <returns></returns>
        Task<IRestResponse<RemoteResponse>> CheckServerAccess(string repeaterId, string vncId);

        /// <summary>
        /// 校验传入的Id在内网有无使用
        /// </summary>
        /// <param name="vncIds"></param>
        /// <returns>true:可用 false:不可用</returns>
        Task<IRestResponse<bool>> CheckAllIdIsNotUse(IList<string> vncIds, string vncpwd);

        /// <summary>
        /// 获取各区vnc服务名称 txt的格式: 区号=服务名称
        /// </summary>
        /// <returns></returns>
        Task<IRestResponse<ResponseBase>> GetOtherWinVNCServiceNames();
  }
}
