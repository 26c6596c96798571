/*
 * Declares the asynchronous REST contract for saving a user-to-host mapping. It returns the
 * RestSharp response, with the body typed as ResponseBaseV2.
 */
using RestSharp;
using LANTAVO.Desktop.RestfulService.UserV2.Model;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.UserV2
{
	/// <summary>
	/// Callers pass the token on each call rather than setting it once on the service.
	/// </summary>
	public interface IUserV2Service
    {
        /// <summary>
        /// 保存用户主机映射
        /// </summary>
        /// <param name="isChangeNobody">当主机无人使用时，自动修改主机信息 x-api-code,isAdminUser以UserAiopsDeviceMapping的属性为准</param>
        /// <param name="token">用户令牌</param>
        /// <param name="userAiopsDeviceMapping">用户主机映射</param>
        Task<IRestResponse<ResponseBaseV2>> SaveUserAiopsDeviceMapping(bool isChangeNobody,string token, UserAiopsDeviceMapping userAiopsDeviceMapping);
    }
}
