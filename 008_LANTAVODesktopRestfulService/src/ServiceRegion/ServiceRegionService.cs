/*
 * Fetches the service region list with one GET. The query string is assembled by hand, and the
 * task from ExecuteGetTask is returned.
 */
using RestSharp;
using System.Text;
using System.Threading.Tasks;
using LANTAVO.Common;

namespace LANTAVO.Desktop.RestfulService.ServiceRegion
{
    /// <summary>
    /// 服务区域操作类
    /// </summary>
    public class ServiceRegionService : IServiceRegionService
    {
        /// <summary>
        /// 获得服务区域列表
        /// </summary>
        /// <param name="token">身份令牌：通过身份认证接口获得</param>
        /// <param name="mode">0-客服登录 1-用户登录 2-匿名用户登录</param>
        /// <returns>获得任务</returns>
        public Task<IRestResponse<ServiceRegionResponse>> GetServiceRegionList(string token, int mode = 0)
        {
            // mode defaults to 0 and is appended as a decimal number before the token. With mode 1
            // the URL ends '/api/GetServiceRegionList?mode=1&token=' followed by the token.
            StringBuilder url = new StringBuilder(ApplicationParameter.UserServiceSApi);
            url.Append("/api/GetServiceRegionList?");
            url.Append("mode=");
            url.Append(mode);
            url.Append("&token=");
            url.Append(token);
            RestAsyncExecuter<ServiceRegionResponse> request = new RestAsyncExecuter<ServiceRegionResponse>(url.ToString());
            return request.ExecuteGetTask();
        }

    }
}
