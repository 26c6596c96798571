/*
 * Declares one asynchronous call that fetches available languages for a token.
 */
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Language
{
    public interface ILanguageService
    {
        Task<RestSharp.IRestResponse<LanguageResponse>> GetLanguageList(string token);
    }
}
