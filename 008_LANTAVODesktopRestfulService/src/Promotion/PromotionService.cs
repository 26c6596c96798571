/*
 * Client for the promotion endpoints under ApplicationParameter.PromotionServiceApi. Each method
 * puts user and customer service codes into the path and adds accessToken plus either pageNum or a
 * fixed useApp value as query parameters. It then returns the task from a fresh RestAsyncExecuter.
 * The list and activity calls use GET, while the two coupon-claim calls use
 * ExecutePostQueryParamTask. No state is shared, so the calls are independent.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using LANTAVO.Common;

namespace LANTAVO.Desktop.RestfulService.Promotion
{
    /// <summary>
    /// 优惠服务
    /// </summary>
    public class PromotionService : IPromotionService
    {
        /// <summary>
        /// 查询用户优惠券信息
        /// </summary>
        /// <param name="accessToken">访问令牌</param>
        /// <param name="userId">用户Id</param>
        /// <param name="isEffective">是否有效: false -已失效 true-可使用 not exists-已失效待使用 为空时 返回所有</param>
        /// <param name="pageNum">权限分页 </param>
        /// <returns>优惠券列表</returns>
        public Task<IRestResponse<CouponListResponse>> GetCouponList(string accessToken, string userId, string isEffective, int pageNum)
        {
            // isEffective is appended as given as the last path segment. With userId 'u1' and an
            // empty isEffective, the trailing slash remains and the path ends
            // '/account/coupon/effective/u1/'.
            string url = ApplicationParameter.PromotionServiceApi + "/account/coupon/effective/" + userId + "/" + isEffective;
            var restClient = new RestAsyncExecuter<CouponListResponse>(url);
            Dictionary<string, string> queryDict = new Dictionary<string, string>();
            // The token key here is 'accessToken', not the 'token' key used by the ERP patch and
            // service region calls.
            queryDict.Add("accessToken", accessToken);
            queryDict.Add("pageNum", pageNum.ToString());
            return restClient.ExecuteGetQueryParamTask(queryDict);
        }

        /// <summary>
        /// 查用当前产品适用的所有优惠券
        /// </summary>
        /// <param name="accessToken">访问令牌</param>
        /// <param name="userId">用户Id</param>
        /// <param name="customerServiceCode">客服号</param>
        /// <param name="pageNum">权限分页 </param>
        /// <returns>当前产品适用的优惠券</returns>
        public Task<IRestResponse<CouponListResponse>> GetOtherCouponList(string accessToken, string userId, string customerServiceCode, int pageNum)
        {
            // The path puts the customer service code before the user id, the reverse of the login
            // and register claim paths below. Swapping the arguments would put each value into the
            // other's segment.
            string url = ApplicationParameter.PromotionServiceApi + "/account/coupon/all/effective/" + customerServiceCode + "/" + userId;
            var restClient = new RestAsyncExecuter<CouponListResponse>(url);
            Dictionary<string, string> queryDict = new Dictionary<string, string>();
            queryDict.Add("accessToken", accessToken);
            queryDict.Add("pageNum", pageNum.ToString());
            return restClient.ExecuteGetQueryParamTask(queryDict);
        }

        /// <summary>
        /// 领取登录劵
        /// </summary>
        /// <param name="accessToken">访问令牌</param>
        /// <param name="userId">用户Id</param>
        /// <param name="customerServiceCode">客服号</param>
        /// <returns>获取登录领取优惠券信息</returns>
        public Task<IRestResponse<CouponNoListResponse>> GetLoginCouponNoList(string accessToken, string userId, string customerServiceCode)
        {
            // Claims login coupons with a POST whose parameters still travel as a query
            // dictionary. The response lists only coupon numbers, not full CouponInfo objects.
            string url = ApplicationParameter.PromotionServiceApi + "/join/activate/get/coupon/login/" + userId + "/" + customerServiceCode;
            var restClient = new RestAsyncExecuter<CouponNoListResponse>(url);
            Dictionary<string, string> queryDict = new Dictionary<string, string>();
            queryDict.Add("accessToken", accessToken);
            // useApp is a fixed literal shared by the login, register and activity calls; the two
            // coupon list calls do not send it.
            queryDict.Add("useApp", "ES_CLOUD");
            return restClient.ExecutePostQueryParamTask(queryDict);
        }

        /// <summary>
        /// 领取注册劵
        /// </summary>
        /// <param name="accessToken">访问令牌</param>
        /// <param name="userId">用户Id</param>
        /// <param name="customerServiceCode">客服号</param>
        /// <returns>获取注册领取优惠券信息</returns>
        public Task<IRestResponse<CouponNoListResponse>> GetRegisterCouponNoList(string accessToken, string userId, string customerServiceCode)
        {
            string url = ApplicationParameter.PromotionServiceApi + "/join/activate/get/coupon/register/" + userId + "/" + customerServiceCode;
            var restClient = new RestAsyncExecuter<CouponNoListResponse>(url);
            Dictionary<string, string> queryDict = new Dictionary<string, string>();
            queryDict.Add("accessToken", accessToken);
            queryDict.Add("useApp", "ES_CLOUD");
            return restClient.ExecutePostQueryParamTask(queryDict);
        }

        /// <summary>
        /// 获取活动红包
        /// </summary>
        /// <param name="accessToken">访问令牌</param>
        /// <param name="userId">用户Id</param>
        /// <param name="customerServiceCode">客服号</param>
        /// <returns>获取活动领取优惠券信息</returns>
        public Task<IRestResponse<ActivateListResponse>> GetActivateList(string accessToken, string userId, string customerServiceCode)
        {
            // Back to GET, with the customer service code before the user id as in
            // GetOtherCouponList. The result is an ActivateListResponse rather than coupon data.
            string url = ApplicationParameter.PromotionServiceApi + "/reward/rule/get/lottery/challenge/" + customerServiceCode + "/" + userId;
            var restClient = new RestAsyncExecuter<ActivateListResponse>(url);
            Dictionary<string, string> queryDict = new Dictionary<string, string>();
            queryDict.Add("accessToken", accessToken);
            queryDict.Add("useApp", "ES_CLOUD");
            return restClient.ExecuteGetQueryParamTask(queryDict);
        }
    }
}
