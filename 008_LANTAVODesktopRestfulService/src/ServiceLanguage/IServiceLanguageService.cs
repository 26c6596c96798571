/*
 * Declares one asynchronous call that lists service languages for a token, service region,
 * customer service code and product code.
 */
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.ServiceLanguage
{
    public interface IServiceLanguageService
    {
        Task<IRestResponse<ServiceLanguageResponse>> GetServiceLanguageList(string token, string serviceRegion,string customerServiceCode ,string productCode);
    }
}
