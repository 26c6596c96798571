/*
 * Declares the asynchronous calls that check user input and then bind or register a user against
 * an ERP, WeChat, ES Cloud or EService account. Apart from the input check, every call returns a
 * UserBindResponse. Most calls take a single request object.
 */
using System.Threading.Tasks;
using RestSharp;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public interface IUserBindService
    {
        Task<IRestResponse<UserInfoInputCheckResponse>> CheckUserInfoInput(UserInfoInputCheckRequest userInfoInputCheckRequest);

        Task<IRestResponse<UserBindResponse>> BindERPUser(ERPUserBindRequest erpUserBindRequest);

        /// <summary>
        /// RebindUser takes a user id and a service code directly rather than a request object.
        /// </summary>
        Task<IRestResponse<UserBindResponse>> RebindUser(string userId, string serviceCode);

        Task<IRestResponse<UserBindResponse>> RegisterByERPUser(ERPUserRegisterRequest erpUserRegisterRequest);

        Task<IRestResponse<UserBindResponse>> BindWechatUser(WechatUserBindRequest wechatUserBindRequest);

        Task<IRestResponse<UserBindResponse>> RegisterByWechatUser(WechatUserRegisterRequest wechatUserRegisterRequest);

        Task<IRestResponse<UserBindResponse>> RegisterByEsCloudUser(EsCloudUserRegisterRequest esCloudUserRegisterRequest);

        Task<IRestResponse<UserBindResponse>> RegisterByEServiceUser(EServiceUserRegisterRequest eServiceUserRegisterRequest);

        /// <summary>
        /// This overload adds isLoginRegister, which is passed as a string rather than a bool.
        /// </summary>
        Task<IRestResponse<UserBindResponse>> RegisterByEServiceUser(EServiceUserRegisterRequest eServiceUserRegisterRequest, string isLoginRegister);

        Task<IRestResponse<UserBindResponse>> BindEServiceUser(EServiceUserBindRequest eServiceUserBindRequest);
    }
}
