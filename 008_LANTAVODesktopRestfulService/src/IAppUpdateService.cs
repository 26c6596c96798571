/*
 * Declares one call that returns an update path string for a service code and connect area.
 */
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService
{
    public interface IAppUpdateService
    {
        Task<IRestResponse<string>> GetSCPUpdatePath(string serviceCode, string connectArea);
    }
}
