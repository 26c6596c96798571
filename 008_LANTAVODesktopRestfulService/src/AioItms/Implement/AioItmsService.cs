/*
 * Queries the AioItms service at ApplicationParameter.AioItmsUrl for the offline device total,
 * warning statistics and the user-to-device mapping list. Every executer here is created with a
 * second argument of true. The two mapping-list overloads differ only in the needPaging flag and
 * the result shape: a PageInfo page when paging, a plain IList otherwise.
 */
using RestSharp;
using System.Web;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Generic;
using System.Collections.Generic;
using System.Threading.Tasks;
using LANTAVO.Desktop.RestfulService.UserV2.Model;
using System.Text;

namespace LANTAVO.Desktop.RestfulService.AioItms.Implement
{
    public class AioItmsService : IAioItmsService
    {
        #region Constructor

        #endregion Constructor

        #region Method

        /// <summary>
        /// SCP首页数据：离线设备总计
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBaseV2<long>>> GetDeviceOfflineTotal(string token)
        {
            var url = ApplicationParameter.AioItmsUrl + "/v2/device/offline/total";
            var httpExeObj = new RestAsyncExecuter<ResponseBaseV2<long>>(url, true);
            // No query values are added; the path alone selects the data.
            return httpExeObj.ExecuteGetQueryParamTask(null);
        }

        /// <summary>
        /// SCP首页数据：预警统计数
        /// </summary>
        /// <returns></returns>
        public Task<IRestResponse<ResponseBaseV2>> GetWarning4scp(string token, string deviceId = "")
        {
            // deviceId is appended as it is, so with the default nothing follows deviceId=.
            var url = ApplicationParameter.AioItmsUrl + "/warning/scp?deviceId=" + deviceId;
            var httpExeObj = new RestAsyncExecuter<ResponseBaseV2>(url, true);
            return httpExeObj.ExecuteGetQueryParamTask(null);
        }

        public Task<IRestResponse<ResponseBaseV2<PageInfo<UserAiopsDeviceMapping>>>>
               GetDeviceScpUserMappingList(long eid,
                                           string serviceCode,
                                           int pageNum, int pageSize,
                                           string searchText,
                                           string token)
        {
            var url = new StringBuilder(ApplicationParameter.AioItmsUrl);
            url.Append("/v2/device/scp/user/mapping/list");
            url.Append("?serviceCode=");
            url.Append(serviceCode);
            url.Append("&needPaging=");
            // StringBuilder.Append(bool) writes "True", so the query reads needPaging=True.
            url.Append(true);
            url.Append("&pageNum=");
            url.Append(pageNum);
            url.Append("&pageSize=");
            url.Append(pageSize);
            url.Append("&searchText=");
            // Only searchText is URL-encoded, since free text may hold spaces or &; a search for
            // "a b" is sent as a+b.
            url.Append(HttpUtility.UrlEncode(searchText));

            var httpExeObj = new RestAsyncExecuter<ResponseBaseV2<PageInfo<UserAiopsDeviceMapping>>>(url.ToString(), true);
            return httpExeObj.ExecuteGetTask();
        }

        /// <summary>
        /// The unpaged overload sends needPaging=False with no pageNum or pageSize, so the whole
        /// list comes back as an IList.
        /// </summary>
        public Task<IRestResponse<ResponseBaseV2<IList<UserAiopsDeviceMapping>>>>
               GetDeviceScpUserMappingList(long eid,
                                           string serviceCode,
                                           string searchText,
                                           string token)
        {
            var url = new StringBuilder(ApplicationParameter.AioItmsUrl);
            url.Append("/v2/device/scp/user/mapping/list");
            url.Append("?serviceCode=");
            url.Append(serviceCode);
            url.Append("&needPaging=");
            url.Append(false);
            url.Append("&searchText=");
            url.Append(HttpUtility.UrlEncode(searchText));

            var httpExeObj = new RestAsyncExecuter<ResponseBaseV2<IList<UserAiopsDeviceMapping>>>(url.ToString(), true);
            return httpExeObj.ExecuteGetTask();
        }

        #endregion Method

    }
}
