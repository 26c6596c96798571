/*
 * Declares asynchronous calls that each take an access token first. Each returns a RestSharp
 * response typed to an ErpPatch.Model type, except IgnorePatchs, which returns SimpleResponse.
 */
using System.Threading.Tasks;

using RestSharp;
using LANTAVO.Desktop.RestfulService.ErpPatch.Model;

namespace LANTAVO.Desktop.RestfulService.ErpPatch
{
    public interface IErpPatchService
    {
        Task<IRestResponse<ModulesGetResponse>> GetErpModules(string accessToken, string product);

        Task<IRestResponse<LatestPatchGetResponse>> GetLatestPatch(string accessToken, string product, string programCode, string productVersion, string programVersion);

        Task<IRestResponse<SimpleResponse>> IgnorePatchs(string accessToken, string userId, string patchID, string serviceCode);

        Task<IRestResponse<ReleasedPatchGetResponse>> GetReleasedPatchs(string accessToken, string product, string productVersion, string module);

        /// <summary>
        /// This is the only paged member. It takes page and size as ints after the same product,
        /// program and version strings that GetLatestPatch takes.
        /// </summary>
        Task<IRestResponse<ReleaseRecordGetResponse>> GetReleaseRecords(string accessToken, string product, string programCode, string productVersion, string programVersion, int page, int size);

        Task<IRestResponse<ErpPatchSummaryGetResponse>> GetErpPatchSummary(string accessToken, string serviceCode, string product, string productVersion);
    }
}
