/*
 * Fetches product languages for a region with one GET. The query string is built by hand and the
 * task comes from ExecuteGetTask.
 */
using RestSharp;
using System.Text;
using System.Threading.Tasks;
using LANTAVO.Common;

namespace LANTAVO.Desktop.RestfulService.ServiceLanguage
{
    /// <summary>
    /// 客服系统语言操作类
    /// </summary>
    public class ServiceLanguageService : IServiceLanguageService
    {
        /// <summary>
        /// 获取客服系统语言列表
        /// </summary>
        /// <param name="token">身份令牌：通过身份认证接口获得</param>
        /// <param name="serviceRegion">区域编号</param>
        /// <param name="customerServiceCode">CS客服分配的客服单号</param>
        /// <param name="productCode">产品编码</param>
        /// <returns>获得任务</returns>
        public Task<IRestResponse<ServiceLanguageResponse>> GetServiceLanguageList(string token, string serviceRegion, string customerServiceCode, string productCode)
        {
            // Parameters are appended as given in a fixed order: token, serviceRegion,
            // customerServiceCode, productCode. For region 'R' and product 'P', the URL ends
            // '/api/getProductLanguages?token=…&serviceRegion=R&customerServiceCode=…&productCode=P'.
            StringBuilder url = new StringBuilder(ApplicationParameter.UserServiceSApi);
            url.Append("/api/getProductLanguages?");
            url.Append("token=");
            url.Append(token);
            url.Append("&serviceRegion=");
            url.Append(serviceRegion);
            url.Append("&customerServiceCode=");
            url.Append(customerServiceCode);
            url.Append("&productCode=");
            url.Append(productCode);
            RestAsyncExecuter<ServiceLanguageResponse> request = new RestAsyncExecuter<ServiceLanguageResponse>(url.ToString());
            return request.ExecuteGetTask();
        }
    }
}
