/*
 * Declares asynchronous shopping cart calls: paged listing, counting, fetching, deleting,
 * submitting and updating cart items.
 */
using RestSharp;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public interface IShoppingCartService
    {
        Task<IRestResponse<CartListResponse>> GetCartList(int size, int pageIndex, string userId, string accessToken);

        Task<IRestResponse<MallResponse>> GetCartCount(string userId, string accessToken);

        Task<IRestResponse<CartItemResponse>> GetCartItemById(int cartId, string accessToken);

        /// <summary>
        /// Takes a list of ids, so several cart entries go in one call.
        /// </summary>
        Task<IRestResponse<MallResponse>> DelCartById(List<int>cartIdList, string accessToken);

        Task<IRestResponse<MallResponse>> SubmitCart(ShoppingCart cart, string accessToken);

        Task<IRestResponse<MallResponse>> UpdateCart(ShoppingCart cart, string accessToken);
    }
}
