using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Promotion
{
    /// <summary>
    /// Coupon queries. GetCouponList takes isEffective as a string, not a bool; pageNum is the page
    /// number.
    /// </summary>
    public interface IPromotionService
    {
        /// <summary>
        /// 获取优惠券列表
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="isEffective"></param>
        /// <param name="pageNum">页码</param>
        /// <returns></returns>
        Task<IRestResponse<CouponListResponse>> GetCouponList(string accessToken, string userId, string isEffective, int pageNum);

        /// <summary>
        /// 查询当前服务号、账号没有分配的优惠券
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="customerServiceCode"></param>
        /// <param name="pageNum"></param>
        /// <returns></returns>
        Task<IRestResponse<CouponListResponse>> GetOtherCouponList(string accessToken, string userId, string customerServiceCode, int pageNum);

        /// <summary>
        /// 获取当前服务号登录优惠券
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="customerServiceCode"></param>
        /// <returns></returns>
        Task<IRestResponse<CouponNoListResponse>> GetLoginCouponNoList(string accessToken, string userId, string customerServiceCode);

        /// <summary>
        /// 获取当前服务号注册优惠券
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="customerServiceCode"></param>
        /// <returns></returns>
        Task<IRestResponse<CouponNoListResponse>> GetRegisterCouponNoList(string accessToken, string userId, string customerServiceCode);

        /// <summary>
        /// 达成优惠券
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="userId"></param>
        /// <param name="customerServiceCode"></param>
        /// <returns></returns>
        Task<IRestResponse<ActivateListResponse>> GetActivateList(string accessToken, string userId, string customerServiceCode);
    }
}
