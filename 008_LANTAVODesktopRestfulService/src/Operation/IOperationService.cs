using LANTAVO.Desktop.RestfulService.Authentication.Model;
using LANTAVO.Desktop.RestfulService.Operation.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;


namespace LANTAVO.Desktop.RestfulService.Operation
{
    /// <summary>
    /// Operation and warning queries per customer. productCode defaults to "37" on every method
    /// that takes it, so callers that leave it out all query the same product.
    /// </summary>
    public interface IOperationService
    {
        /// <summary>
        /// 获取老异常条数
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="customerCode"></param>
        /// <returns></returns>
        Task<IRestResponse<int>> GetRemark(
            string accessToken,
            string customerCode,
            string productCode = "37");

        /// <summary>
        /// 获取当年12月月份预警信息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="customerCode"></param>
        /// <returns></returns>
        Task<IRestResponse<List<WarningSummary>>> GetServerMonthlySummary(
            string accessToken,
            string customerCode,
            string productCode = "37");

        /// <summary>
        /// 获取当年12月月份预警信息，返回值为字符串的JSON数组
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="customerCode"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        Task<IRestResponse<string>> GetServerMonthlySummary2(
            string accessToken,
            string customerCode,
            string productCode = "37");

        /// <summary>
        /// 获取一年内的历史预警/CPU等情况
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="customerCode"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        Task<IRestResponse<string>> GetWraningsByYear(
            string accessToken,
            string customerCode,
            string productCode = "37");

        /// <summary>
        /// E10认证 获取用户的accessToken
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        Task<IRestResponse<EsCloudCustomerTokenGetResponse>> getCustomerAccessToken(string accessToken, string userId);
    }
}
