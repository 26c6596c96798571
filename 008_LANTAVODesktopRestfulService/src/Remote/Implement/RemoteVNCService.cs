/*
 * Calls the relay service at RemoteServiceApi for VNC remote control. The controlled end registers
 * a waiting VNC server, a viewer's connection info is queried by id and password, and connection
 * records are inserted and later closed out. Other calls check id availability and server access.
 * Some ids and passwords pass through AESHelper.Encryption_AES before sending, and most payloads
 * go as JSON bodies. InsertConnectInfo and UpdateConnectInfo share the InsertOrUpdateConnectInfo
 * route, and the only state the class holds is the VNCSafeLevel constant, which all three
 * connection-record methods attach.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.Remote.Model;
using RestSharp;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using SCP.Encryption;
using System;

namespace LANTAVO.Desktop.RestfulService.Remote.Implement
{
    /// <summary>
    /// 远程VNC服务实现
    /// </summary>
    public class RemoteVNCService : IRemoteVNCService
    {
        /// <summary>
        /// Fixed value copied into the VNCSafeLevel field of every VNC record this class posts; it
        /// is sent as stored, without passing through AESHelper.
        /// </summary>
        private const string VNCSafeLevel = "Js3yDgSTSwN+xauvh/nZvQ==";
        /// <summary>
        /// 接入中继服务，插入被控端VNC连接信息。
        /// </summary>
        /// <param name="vncPwd"></param>
        /// <param name="esId"></param>
        /// <param name="serverUserType"></param>
        /// <param name="serverUser"></param>
        /// <param name="mode"></param>
        /// <param name="repeaterArea"></param>
        /// <param name="connectedRepeaterIds"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="serverVNCVersion"></param>
        /// <returns></returns>
        public Task<IRestResponse<RemoteVNCResponseBase>> CreateVNCConnectInfo(string vncPwd,
            string esId,
            int serverUserType,
            string serverUser,
            int mode,
            int repeaterArea,
            IList<string> connectedRepeaterIds,
            string serviceRegion,
            string serverVNCVersion
            )
        {

            // Only the encrypted form of the VNC password is placed in the payload; the plain
            // value is not sent.
            string vncpwd = AESHelper.Encryption_AES(vncPwd);
            // The device name is built as "<machine name>$<current user name>" and the IP as
            // "<local ip>/<external ip>". Both are read from this machine at call time, so
            // IPAddressHelper is queried on every registration.
            var postData = new VNCServerWaitInfo
            {
                ESId = esId ,
                VNCPw = vncpwd ,
                ServerUserType = serverUserType,
                ServerUser = serverUser,
                Mode = mode,
                RepeaterArea = repeaterArea,
                ConnectedRepeaterIds = (List<string>)connectedRepeaterIds,
                ServiceRegion = serviceRegion,
                ControlledEndDeviceName = Environment.MachineName + "$" + ApplicationContext.Current.UserName,
                ControlledEndIP = IPAddressHelper.GetLocalIp() + "/"+ IPAddressHelper.GetExtenalIpAddress(),
                ControlledEndVNCVersion = serverVNCVersion ,
                VNCSafeLevel= VNCSafeLevel
            };
            // The JSON body is the VNCServerWaitInfo object built above, and the reply is read as
            // RemoteVNCResponseBase.
            var exec = new RestAsyncExecuter<RemoteVNCResponseBase>(LANTAVO.Common.ApplicationParameter.RemoteServiceApi + "/api/remote/CreateVNCConnectInfo");
            return exec.ExecutePostJsonTask(postData);
        }

        /// <summary>
        /// 接入中继服务，删除被控端等待的VNC服务。
        /// </summary>
        /// <param name="repeaterId"></param>
        /// <param name="vncId"></param>
        /// <returns></returns>
        public Task<IRestResponse<RemoteResponse>> DeleteVNCServerWait(string repeaterId, string vncId)
        {
            // repeaterId and vncId travel in the query string of a POST that has no body, and
            // neither is passed through AESHelper here.
            var exec = new RestAsyncExecuter<RemoteResponse>(LANTAVO.Common.ApplicationParameter.RemoteServiceApi + "/api/remote/DeleteVNCServerWait?repeaterId="+ repeaterId+ "&vncId="+ vncId);
            return exec.ExecutePostTask();
        }

        /// <summary>
        /// 接入中继服务，插入连接信息。
        /// </summary>        
        /// <param name="seqId"></param>
        /// <param name="esId"></param>
        /// <param name="serverUserType"></param>
        /// <param name="serverUser"></param>
        /// <param name="viewer"></param>
        /// <param name="startTime"></param>
        /// <param name="repeaterId"></param>
        /// <param name="serviceRegion"></param>
        /// <param name="serverDeviceName">被控端终端名称</param>
        /// <param name="serverIP">被控端IP地址</param>
        /// <param name="serverVNCVersion">被控端VNC版本</param>
        /// <param name="viewerDeviceName">主控端终端名称</param>
        /// <param name="viewerIP">主控端IP地址</param>
        /// <param name="viewerVNCVersion">主控端VNC版本</param>
        /// <returns></returns>
        public Task<IRestResponse<RemoteResponse>> InsertConnectInfo(string vncId, string esId, int? serverUserType, string serverUser, string viewer,
            string startTime, string repeaterId, string serviceRegion,string serverDeviceName,
            string serverIP, string serverVNCVersion, string viewerDeviceName, string viewerIP, string viewerVNCVersion,String seqId =null)
        {

            // The incoming vncId is what gets AES-encrypted and stored in VNCId. seqId is optional
            // and defaults to null.
            string vncpwd = AESHelper.Encryption_AES(vncId);
            var connectionInfo = new VNCConnectionInfo
            {
                VNCId = vncpwd,              
                ESId = esId,
                ServerUserType = serverUserType,
                ServerUser = serverUser,
                Viewer = viewer,
                StartTime = startTime,
                RepeaterId = repeaterId,
                SeqId = seqId,
                ServiceRegion=serviceRegion,
                ControlledEndDeviceName = serverDeviceName,
                ControlledEndIP = serverIP,
                ControlledEndVNCVersion = serverVNCVersion,
                MainControlDeviceName = viewerDeviceName,
                MainControlIP = viewerIP,                
                MainControlVNCVersion = viewerVNCVersion,
                VNCSafeLevel = VNCSafeLevel
        };
            // Same route as UpdateConnectInfo; this call supplies the start-side fields for both
            // the controlled end and the viewer.
            var exec = new RestAsyncExecuter<RemoteResponse>(LANTAVO.Common.ApplicationParameter.RemoteServiceApi + "/api/remote/InsertOrUpdateConnectInfo");
            return exec.ExecutePostJsonTask(connectionInfo);
        }
        /// <summary>
        /// 接入中继编程，查询主控端VNC连接信息
        /// </summary>
        /// <param name="vncId"></param>
        /// <param name="vncPwd"></param>
        /// <returns></returns>
        public Task<IRestResponse<RemoteVNCViewerResponse>> SelectViewerConnectionInfo(string vncId, string vncPwd)
        {
            // The vncId and vncPwd values actually sent are the ones in the JSON body built below.
            var exec = new RestAsyncExecuter<RemoteVNCViewerResponse>(LANTAVO.Common.ApplicationParameter.RemoteServiceApi + "/api/remote/SelectViewerConnectionInfo?vncId=&vncPwd=");
            var querys = new Dictionary<string, string> { { "vncId", vncId }, { "vncPwd", vncPwd } };
            return exec.ExecutePostJsonTask(querys);
        }

        /// <summary>
        /// 接入中继服务，更新主控端有效请求完成时间。
        /// </summary>
        /// <param name="seqId"></param>
        /// <param name="id"></param>
        /// <param name="repeaterId"></param>
        /// <param name="endTime"></param>
        /// <param name="needDeleteServerWait"></param>
        /// <returns></returns>
        public Task<IRestResponse<RemoteResponse>> UpdateConnectInfo(string seqId, string id, string repeaterId, string endTime, Boolean needDeleteServerWait)
        {

            // Only the closing fields are set here, and id is placed in VNCId exactly as the
            // caller passed it.
            var connectInfo = new VNCConnectionInfo
            {
                SeqId = seqId,
                EndTime = endTime,
                VNCId = id,
                RepeaterId = repeaterId,
                NeedDeleteServerWait = needDeleteServerWait,
                VNCSafeLevel = VNCSafeLevel
        };
            var exec = new RestAsyncExecuter<RemoteResponse>(LANTAVO.Common.ApplicationParameter.RemoteServiceApi + "/api/remote/InsertOrUpdateConnectInfo");
            return exec.ExecutePostJsonTask(connectInfo);
        }

        /// <summary>
        /// 接入中继资格，校验被控端访问资格。
        /// </summary>
        /// <param name="repeaterId"></param>
        /// <param name="vncId"></param>
        /// <returns></returns>
        public Task<IRestResponse<RemoteResponse>> CheckServerAccess(string repeaterId, string vncId)
        {
            StringBuilder uri = new StringBuilder();
            uri.Append(LANTAVO.Common.ApplicationParameter.RemoteServiceApi);
            uri.Append("/api/remote/CheckServerAccessNew");
            // Both ids are AES-encrypted and posted as a JSON object with the keys repeaterId and
            // vncId.
            var postData = new Dictionary<string, string> { { "repeaterId", AESHelper.Encryption_AES(repeaterId) }, { "vncId", AESHelper.Encryption_AES(vncId) } };
            var exec = new RestAsyncExecuter<RemoteResponse>(uri.ToString());
            return exec.ExecutePostJsonTask(postData);
        }
        /// <summary>
        /// Asks the server, by GET, whether none of the given ids is in use; the reply deserializes
        /// directly to a Boolean.
        /// </summary>
        public Task<IRestResponse<Boolean>> CheckAllIdIsNotUse(IList<string> vncIds, string vncpwd)
        {
            StringBuilder uri = new StringBuilder();
            // vncpwd is placed in the query as passed, and the ids are appended after "vncIds=" by
            // the loop below.
            uri.Append(LANTAVO.Common.ApplicationParameter.RemoteServiceApi+ "/api/remote/CheckAllIdIsNotUse?vncPwd="+vncpwd+"&vncIds=");
            var tagets = (List<string>)vncIds;
            int restCount = tagets.Count;
            // The cast does not copy the list, so Sort reorders the caller's own list using the
            // default string comparer.
            tagets.Sort();
            // restCount counts down so that a comma follows every id except the last:
            // ["b","a","c"] yields "vncIds=a,b,c". An empty list leaves the URL ending in
            // "vncIds=".
            foreach (var item in tagets)
            {
                uri.Append(item);
                restCount--;
                if (restCount > 0)
                {
                    uri.Append(",");
                }
            }
            var exec = new RestAsyncExecuter<Boolean>(uri.ToString());
            return exec.ExecuteGetTask();
        }

        /// <summary>
        /// Plain GET with no parameters; the service names come back wrapped in a ResponseBase.
        /// </summary>
        public Task<IRestResponse<ResponseBase>> GetOtherWinVNCServiceNames()
        {
            var exec = new RestAsyncExecuter<ResponseBase>(LANTAVO.Common.ApplicationParameter.RemoteServiceApi + "/api/remote/GetOtherWinVNCServiceNames");
            return exec.ExecuteGetTask();
        }
    
    }
}
