/*
 * Declares calls that map a service code to an eid, count tenant modules, and obtain a login token
 * for a given Aio platform.
 */
using System.Threading.Tasks;
using RestSharp;
using LANTAVO.Desktop.RestfulService.AioUser.Model;

namespace LANTAVO.Desktop.RestfulService.AioUser
{
    public interface IAioUserService
    {
        /// <summary>
        /// The payloads are nullable, so a successful response may still carry no eid or count.
        /// </summary>
        Task<IRestResponse<ResponseBaseV2<long?>>> GetEidByServiceCode(string serviceCode);
        Task<IRestResponse<ResponseBaseV2<int?>>> GetTenantModuleCountByServiceCode(string serviceCode);

        /// <summary>
        /// 获取登录用Token (远程服务)
        /// </summary>
        /// <param name="aioPlatform">Aio平台类型</param>
        /// <param name="userId">用户标识</param>
        /// <param name="serviceCode">服务标识</param>
        /// <returns></returns>
        Task<IRestResponse<AuthoredUserGetResponse>> DoEsIamUserLogin(AioPlatformEnum aioPlatform, string userId, string serviceCode);
    }
}
