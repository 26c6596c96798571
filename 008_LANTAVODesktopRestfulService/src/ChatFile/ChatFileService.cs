/*
 * Requests the chat-file image through the V2 gateway with a GET. The token goes in the
 * header-and-query dictionary, while product code and service region go in the separate query
 * dictionary. The typed response task is returned unawaited.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.ChatFile
{
    public class ChatFileService : IChatFileService
    {

        private const string LOG_NAME = "ChatFileService";

        public Task<IRestResponse<ResponseBaseV2<ChatFileImage>>> GetChatFileImageMsg(string token, string productCode, string serviceRegion)
        {

            // The full path is EsCloudApi_V2 + "/aiogateway/userv2/api/robot/chatfile/img".
            StringBuilder urlPath = new StringBuilder(LANTAVO.Common.ApplicationParameter.EsCloudApi_V2 + "/aiogateway/userv2");

            urlPath.Append("/api/robot/chatfile/img");


            // This dictionary is passed as the first argument of ExecuteGetHeaderQueryParamTask,
            // apart from the plain query values.
            Dictionary<string, string> dicheaderQuery = new Dictionary<string, string>();
            dicheaderQuery.Add("token", token);

            //参数
            string url = urlPath.ToString();
            Dictionary<string, string> dicquery = new Dictionary<string, string>();
            dicquery.Add("productCode", productCode);
            dicquery.Add("serviceRegion", serviceRegion);

            RestAsyncExecuter<ResponseBaseV2<ChatFileImage>> executor = new RestAsyncExecuter<ResponseBaseV2<ChatFileImage>>(url);
            return executor.ExecuteGetHeaderQueryParamTask(dicheaderQuery, dicquery);
        }
    }
}
