using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.MutiServiceCode
{
    /// <summary>
    /// 多服务码Service
    /// </summary>
    public interface IMutiServiceCodeService
    {
        /// <summary>
        /// 获取当前用户可用的serviceCode
        /// </summary>
        /// <returns></returns>
        Task<IRestResponse<UserHasServiceCodeResponse>> GetUserServiceCodeList(string accessToken, string userId);
        /// <summary>
        /// 当前用户添加serviceCode
        /// </summary>
        /// <returns></returns>
        Task<IRestResponse<ResponseBase>> UserAddServiceCode(string accessToken, string userId, string newServiceCode, string serviceCodePWD,string productCode);
        /// <summary>
        /// 当前用户删除serviceCode
        /// </summary>
        /// <returns></returns>
        Task<IRestResponse<ResponseBase>> UserDeleteServiceCode(string accessToken, string userId, string deleteServiceCode);
        /// <summary>
        /// 当前用户切换serviceCode
        /// </summary>
        /// <returns></returns>
        Task<IRestResponse<ResponseBase>> UserSwitchServiceCode(string accessToken, string userId, string switchServiceCode);

        /// <summary>
        /// 新增绑定界面，根据产品料号查产品图片
        /// </summary>
        /// <param name="newServiceCode"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        Task<IRestResponse<MyProductCodeResponse>> GetUserProductCodeByServiceCode( string newServiceCode, string language);

    }
}
