/*
 * Fetches the connect-area list with a GET on the user service, passing the token in the query
 * string and returning the unawaited typed task.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.ConnectArea
{
    public class ConnectAreaService : IConnectAreaService
    {
        public Task<IRestResponse<ConnectAreaResponse>> GetConnectAreaList(string token)
        {
            StringBuilder urlParam = new StringBuilder(LANTAVO.Common.ApplicationParameter.UserServiceSApi);
            // Together with the next lines, this gives a URL ending in
            // "/api/GetConnectAreaList?&token=" followed by the token as given.
            urlParam.Append("/api/GetConnectAreaList?");
            urlParam.Append("&token=");
            urlParam.Append(token);
            RestAsyncExecuter<ConnectAreaResponse> executer = new RestAsyncExecuter<ConnectAreaResponse>(urlParam.ToString());
            return executer.ExecuteGetTask();
        }
    }
}
