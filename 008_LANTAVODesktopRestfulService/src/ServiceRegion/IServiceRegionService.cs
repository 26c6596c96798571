/*
 * Declares one asynchronous call that lists service regions. Callers that omit mode pass 0.
 */
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.ServiceRegion
{
    public interface IServiceRegionService
    {
        Task<IRestResponse<ServiceRegionResponse>> GetServiceRegionList(string token, int mode = 0);
    }
}
