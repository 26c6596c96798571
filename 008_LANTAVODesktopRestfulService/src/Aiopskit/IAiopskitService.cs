/*
 * Declares a single call that fetches a device id and takes no arguments.
 */
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Aiopskit
{
    public interface IAiopskitService
    {
        Task<IRestResponse<ResponseBaseV2>> GetDeviceId();
    }
}
