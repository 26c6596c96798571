using RestSharp;
using LANTAVO.Desktop.RestfulService.Account;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Authentication
{
    /// <summary>
    /// Sign-on tokens are requested by user id and product code, or by email and phone, with no
    /// access token.
    /// </summary>
    public interface IAuthorizeService
    {
        /// <summary>
        /// 取得单点登录凭证
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        Task<IRestResponse<MarketSSOTokenResult>> TryGetSignOnToken(string userId, string productCode);

        /// <summary>
        /// 尝试获取SignOnKnow的凭证
        /// </summary>
        /// <param name="email">用户邮箱</param>
        /// <param name="phone">用户电话</param>
        /// <returns></returns>
        Task<IRestResponse<ResponseBase>> TryGetSignOnKnowToken(string email, string phone);
    }
}
