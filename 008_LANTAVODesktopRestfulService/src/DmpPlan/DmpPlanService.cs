/*
 * Fetches one plan's details with a GET to EsCloudV2ApiGateway + "/dmp/api/plan/info/" + planId.
 * It sends sid, eid and token through the header-and-query dictionary and returns an untyped
 * ResponseBaseV2 task.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.DmpPlan
{
    public class DmpPlanService : IDmpPlanService
    {
        private const string LOG_NAME = "IssueService";

        public Task<IRestResponse<ResponseBaseV2>> GetDmpPlanInfo(long planId, long eid, long sid, string token)
        {
            StringBuilder requestUrl = new StringBuilder(LANTAVO.Common.ApplicationParameter.EsCloudV2ApiGateway);
            requestUrl.Append("/dmp/api/plan/info/");
            requestUrl.Append(planId);

            Dictionary<string, string> headerQueryParams = new Dictionary<string, string>();
            headerQueryParams.Add("sid", sid.ToString());
            headerQueryParams.Add("eid", eid.ToString());
            headerQueryParams.Add("token", token);

            RestAsyncExecuter<ResponseBaseV2> executor = new RestAsyncExecuter<ResponseBaseV2>(requestUrl.ToString(), false, false, true, LOG_NAME, false);
            // null is passed for the query dictionary, because every value goes through the
            // header-and-query dictionary.
            return executor.ExecuteGetHeaderQueryParamTask(headerQueryParams, null);
        }
    }
}
