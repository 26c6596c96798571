/*
 * Requests the job competency list over HTTP GET and returns the pending task to the caller.
 */
using System.Text;
using System.Threading.Tasks;
using RestSharp;
using LANTAVO.Common;




namespace LANTAVO.Desktop.RestfulService.JobCompetency
{
    public class JobCompetencyService : IJobCompetencyService
    {
        public Task<IRestResponse<JobCompetencyResponse>> GetJobCompetencyList(string token, string language)
        {
            // The URL is the UserServiceSApi base plus
            // "/api/GetJobCompetencyList?&token=…&language=…", with token and language appended as
            // given.
            StringBuilder url = new StringBuilder(ApplicationParameter.UserServiceSApi);
            url.Append("/api/GetJobCompetencyList?");
            url.Append("&token=");
            url.Append(token);
            url.Append("&language=");
            url.Append(language);
            RestAsyncExecuter<JobCompetencyResponse> restExecuter;
            restExecuter = new RestAsyncExecuter<JobCompetencyResponse>(url.ToString());
            // The task is returned without being awaited, so the caller observes the response or
            // any failure.
            return restExecuter.ExecuteGetTask();
        }

      
    }
}
