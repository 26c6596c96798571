/*
 * Declares one asynchronous call that takes a token and returns a RestSharp response of
 * ConnectAreaResponse.
 */
using System.Threading.Tasks;

using RestSharp;

namespace LANTAVO.Desktop.RestfulService.ConnectArea
{
    public interface IConnectAreaService
    {
        System.Threading.Tasks.Task<global::RestSharp.IRestResponse<LANTAVO.Desktop.RestfulService.ConnectArea.ConnectAreaResponse>> GetConnectAreaList(string token);
    }
}
