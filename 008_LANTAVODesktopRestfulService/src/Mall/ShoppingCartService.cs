/*
 * Wraps the sales service's cart endpoints as asynchronous REST calls. Each method builds a URL
 * from ApplicationParameter.SalesServiceApi and a fixed path, creates a new RestAsyncExecuter
 * typed to the expected response, and returns its task without awaiting it, so awaiting and error
 * handling belong to the caller. The methods share no state and need no call order. The access
 * token goes with every request, either appended to the URL or placed in the query-parameter
 * dictionary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Operation.Model;
using LANTAVO.Desktop.RestfulService.Mall;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    /// <summary>
    /// 購物車服務接口實現
    /// </summary>
    public class ShoppingCartService : IShoppingCartService
    {
        /// <summary>
        /// 根据购物车Id删除购物车
        /// </summary>
        /// <param name="cartIdList"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<MallResponse>> DelCartById(List<int> cartIdList, string accessToken)
        {
            // The token is joined into the URL as given, while the cart ids go to the executer's
            // delete call instead of the URL.
            var url = LANTAVO.Common.ApplicationParameter.SalesServiceApi + "/api/sales/delCart?token=" + accessToken;

            var restExecuter = new RestAsyncExecuter<MallResponse>(url);

            return restExecuter.ExecuteDeleteTask(cartIdList);
        }

        /// <summary>
        /// 获取购物车数量
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<MallResponse>> GetCartCount(string userId, string accessToken)
        {
            // userId and token are placed into the query string by string.Format exactly as given;
            // userId "u1" and token "t" yield .../api/sales/cartCount?userId=u1&token=t.
            var url = string.Format("{0}/api/sales/cartCount?userId={1}&token={2}", 
                ApplicationParameter.SalesServiceApi, userId, accessToken);

            var restExecuter = new RestAsyncExecuter<MallResponse>(url);

            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// 根据购物车单号获取购物车明细
        /// </summary>
        /// <param name="cartId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<CartItemResponse>> GetCartItemById(int cartId, string accessToken)
        {
            // The cart id is turned into text here, so cartId 5 gives
            // .../api/sales/getCartItem?cartId=5&token=... with the token after it.
            var url = string.Format("{0}/api/sales/getCartItem?cartId={1}&token={2}",
                ApplicationParameter.SalesServiceApi, cartId.ToString(), accessToken);

            var restExecuter = new RestAsyncExecuter<CartItemResponse>(url);

            return restExecuter.ExecuteGetTask();
        }

        /// <summary>
        /// 根据用户Id获取购物车列表
        /// </summary>
        /// <param name="size"></param>
        /// <param name="pageIndex"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<CartListResponse>> GetCartList(int size, int pageIndex, string userId, string accessToken)
        {
            // Unlike the other cart calls, this URL has no query string; all four arguments go
            // through the dictionary below and the executer's query-parameter GET.
            var url = LANTAVO.Common.ApplicationParameter.SalesServiceApi + "/api/sales/cartList";

            var argumentDic = new Dictionary<string, string>();
            argumentDic.Add("token", accessToken);
            // pageIndex and size are sent as their decimal text with no range check, so zero or
            // negative values reach the server unchanged.
            argumentDic.Add("pageIndex", pageIndex.ToString());
            argumentDic.Add("size", size.ToString());
            argumentDic.Add("userId", userId);

            var restExecuter = new RestAsyncExecuter<CartListResponse>(url);

            return restExecuter.ExecuteGetQueryParamTask(argumentDic);
        }

        /// <summary>
        /// 提交購物車
        /// </summary>
        /// <param name="cart"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<MallResponse>> SubmitCart(ShoppingCart cart, string accessToken)
        {
            // SubmitCart and UpdateCart have the same shape and response type and differ only in
            // the path, submitCart versus updateCart.
            var url = LANTAVO.Common.ApplicationParameter.SalesServiceApi + "/api/sales/submitCart?token=" + accessToken;

            var restExecuter = new RestAsyncExecuter<MallResponse>(url);

            // The cart is passed to the executer's JSON POST, with ShoppingCart given explicitly
            // as the body type.
            return restExecuter.ExecutePostJsonTask<ShoppingCart>(cart);
        }

        /// <summary>
        /// 更新购物车
        /// </summary>
        /// <param name="cart"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public Task<IRestResponse<MallResponse>> UpdateCart(ShoppingCart cart, string accessToken)
        {
            var url = LANTAVO.Common.ApplicationParameter.SalesServiceApi + "/api/sales/updateCart?token=" + accessToken;

            var restExecuter = new RestAsyncExecuter<MallResponse>(url);

            return restExecuter.ExecutePostJsonTask<ShoppingCart>(cart);
        }

    }
}
