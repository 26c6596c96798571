/*
 * Requests the list of available languages from the user service with a GET call and returns the
 * pending response; LanguageResponse and LanguageInfo are the shapes the reply is read into.
 */
using LANTAVO.Common;
using RestSharp;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text;
using Newtonsoft.Json;

namespace LANTAVO.Desktop.RestfulService.Language
{
    public class LanguageService : ILanguageService
    {
        #region 获取语言列表

        public Task<IRestResponse<LanguageResponse>> GetLanguageList(string token)
        {
            // The URL is the configured user-service base plus "/api/GetLanguageList?&token=" and
            // the token appended as given, so it must already be valid in a query string.
            var strApi = new StringBuilder(ApplicationParameter.UserServiceSApi + "/api");
            strApi.Append("/GetLanguageList?");
            strApi.Append("&token=");
            strApi.Append(token);

            // A new executer is built for each call, and its task is handed back unawaited, so the
            // caller decides when to await it.
            var restSharpService = new RestAsyncExecuter<LanguageResponse>(strApi.ToString());
            return restSharpService.ExecuteGetTask();
        }

        #endregion
    }

    #region 获取语言列表

    public class LanguageInfo
    {
        public string Language { get; set; }
        public string DisplayName { get; set; }
        public bool IsDefault { get; set; }
    }

    public class LanguageResponse : ResponseBase
    {
        public LanguageResponse()
        {
            // A new instance starts with an empty list rather than null.
            LanguageInfoList = new List<LanguageInfo>();
        }
        public List<LanguageInfo> LanguageInfoList { get; set; }
    }
    #endregion
}
