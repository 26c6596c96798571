/*
 * Declares calls that save and read a user's default product. The read call takes an optional
 * language that defaults to an empty string.
 */
using RestSharp;
using LANTAVO.Desktop.Domain.Model;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public interface IUserProductService
    {
        Task<IRestResponse<ResponseBase>> SaveDefaultProductInfo(string userId, string productCode);

        Task<IRestResponse<ProductInfo>> GetUserDefaultProductInfo(string userId, string language = "");
    }
}
