/*
 * Builds GET requests for release version notes against the user service API and returns the
 * RestSharp task without awaiting it. Both calls send sid as a header and accessToken as a query
 * parameter, and each deserializes into a BaseResponse wrapper.
 */
using Newtonsoft.Json;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.VersionNotes
{
    public class VersionNotesService : IVersionNotesService
    {

        public Task<IRestResponse<BaseResponse<VersionNotesResponse>>> GetVersionNotesList(string platformId, string sid, string accessToken)
        {
            var resourcePath = ApplicationParameter.UserServiceSApi + "/release/version/list";

            var headerParams = new Dictionary<string, string>();
            headerParams.Add("sid", sid);

            var queryParams = new Dictionary<string, string>();
            queryParams.Add("platformId", platformId);
            // Asks for page 1 with size 9999, so a single response holds up to 9999 entries,
            // filtered to versionStatus "1".
            queryParams.Add("page", "1");
            queryParams.Add("size", "9999");
            queryParams.Add("versionStatus", "1");
            queryParams.Add("accessToken", accessToken);

            // A new executer is created per call, bound to this resource path.
            var restExecuter = new RestAsyncExecuter<BaseResponse<VersionNotesResponse>>(resourcePath);
            return restExecuter.ExecuteGetHeaderQueryParamTask(headerParams, queryParams);
        }

        public Task<IRestResponse<BaseResponse<VersionNotesInfo>>> GetVersionNotesDetail(string id, string sid, string accessToken)
        {
            // The id is inserted into the path as given, so id "42" yields
            // ".../release/version/42/detail".
            var resourcePath = ApplicationParameter.UserServiceSApi + "/release/version/" + id + "/detail";

            var headerParams = new Dictionary<string, string>();
            headerParams.Add("sid", sid);

            var queryParams = new Dictionary<string, string>();
            queryParams.Add("accessToken", accessToken);

            var restExecuter = new RestAsyncExecuter<BaseResponse<VersionNotesInfo>>(resourcePath);
            return restExecuter.ExecuteGetHeaderQueryParamTask(headerParams, queryParams);
        }

    }


}
