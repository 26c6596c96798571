/*
 * Declares asynchronous device calls that take a token: the offline device total, warnings, and
 * device-to-user mappings. Every result is wrapped in a ResponseBaseV2.
 */
using RestSharp;
using LANTAVO.Desktop.RestfulService.Generic;
using LANTAVO.Desktop.RestfulService.UserV2.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.AioItms
{
    public interface IAioItmsService
    {
        Task<IRestResponse<ResponseBaseV2<long>>> GetDeviceOfflineTotal(string token);

        /// <summary>
        /// deviceId is optional and defaults to an empty string.
        /// </summary>
        Task<IRestResponse<ResponseBaseV2>> GetWarning4scp(string token,string deviceId = "");

        /// <summary>
        /// The paged overload returns a PageInfo and takes pageNum and pageSize. The overload below
        /// takes no paging and returns an IList.
        /// </summary>
        Task<IRestResponse<ResponseBaseV2<PageInfo<UserAiopsDeviceMapping>>>> GetDeviceScpUserMappingList(
            long eid, string serviceCode, int pageNum, int pageSize, string searchText, string token);

        Task<IRestResponse<ResponseBaseV2<IList<UserAiopsDeviceMapping>>>> GetDeviceScpUserMappingList(
            long eid, string serviceCode, string searchText, string token);

    }
}
