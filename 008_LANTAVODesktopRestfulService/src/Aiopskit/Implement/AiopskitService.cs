/*
 * Asks the Aiopskit endpoint at ApplicationParameter.AiopskitUrl for its device id with a single
 * GET, returning the unawaited Task.
 */
using LANTAVO.Common;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.Aiopskit.Implement
{
    public class AiopskitService : IAiopskitService
    {
        #region Constructor

        #endregion Constructor

        #region Method

        /// <summary>
        /// 读取设备ID
        /// </summary>
        /// <returns></returns>
        public Task<RestSharp.IRestResponse<ResponseBaseV2>> GetDeviceId()
        {
            // No query values are sent; the caller reads the device id from the returned
            // ResponseBaseV2.
            string url = ApplicationParameter.AiopskitUrl + "/aiopskit/deviceId";
            var httpExeObj = new RestAsyncExecuter<ResponseBaseV2>(url, true);
            return httpExeObj.ExecuteGetTask();
        }

        #endregion Method
    }
}
