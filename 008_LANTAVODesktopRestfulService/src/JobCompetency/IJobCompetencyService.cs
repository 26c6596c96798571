/*
 * Declares one asynchronous call that fetches the job competency list for a token and language,
 * returning the RestSharp response wrapping a JobCompetencyResponse.
 */
using RestSharp;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.JobCompetency
{
    public interface IJobCompetencyService
    {
        Task<IRestResponse<JobCompetencyResponse>> GetJobCompetencyList(string token, string language);
    }
}
