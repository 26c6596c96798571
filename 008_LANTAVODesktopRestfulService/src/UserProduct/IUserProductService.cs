using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.UserProduct
{
    /// <summary>
    /// 用户产品相关接口类
    /// </summary>
    public interface IUserProductService
    {
        /// <summary>
        /// 查询【已申请】的产品
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<Model.ProductGetResponse>> GetUserProductList(string userId, string accessToken, int mode = 0);

        /// <summary>
        /// 查询【待审批和已审批】的产品
        /// </summary>
        /// <param name="eid"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<Model.ProductGetResponse>> GetMaybeUserProductList(string eid, string accessToken);
        /// <summary>
        /// 删除产品
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        Task<IRestResponse<Model.ProductPostResponse>> DeleteProduct(string productCode, string userId, string accessToken);
    }
}
