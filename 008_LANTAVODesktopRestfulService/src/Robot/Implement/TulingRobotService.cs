/*
 * Sends one chat message to a remote robot API synchronously. It posts a JSON body holding the key
 * and the message, then returns the reply text or an empty string. Nothing is cached, and a new
 * RestClient is built on every call.
 */
using System;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.Robot.Model;

namespace LANTAVO.Desktop.RestfulService.Robot.Implement
{
    /// <summary>
    /// 图灵机器人
    /// </summary>
    public class TulingRobotService : IRobotService
    {
        /// <summary>
        /// apikey
        /// </summary>
        private const string API_KEY = "YOUR_TULING_API_KEY";

        /// <summary>
        /// 随机生成的16位的secret
        /// </summary>
        private const String SECRET = "YOUR_TULING_SECRET";

        /// <summary>
        /// 接口地址
        /// </summary>
        private const string URL = "http://www.tuling123.com/openapi/api";


        /// <summary>
        /// 机器人回复内容
        /// </summary>
        /// <param name="sendContent"></param>
        /// <returns></returns>
        public string SendMessage(string sendContent)
        {

            RestClient restClient = new RestClient(URL);

            RestRequest restRequest = new RestRequest(Method.POST);

            // loc and userid go out as empty strings, so the request carries no location or user
            // context.
            TulingRequetsBody robotRequetsBody = new TulingRequetsBody() { key = API_KEY, info = sendContent, loc = "", userid = "" };
            restRequest.AddJsonBody(robotRequetsBody);
            IRestResponse restResponse = restClient.Execute(restRequest);
            // In RestSharp, ResponseStatus.Completed only means a response arrived. An HTTP error
            // status still passes this test, and its body goes on to deserialization.
            if (restResponse.ResponseStatus != ResponseStatus.Completed || string.IsNullOrEmpty(restResponse.Content))
            {
                return string.Empty;
            }
            TulingResponseBody response = JsonHelper.DeserializeJsonToObject<TulingResponseBody>(restResponse.Content, false);
            // A body that does not deserialize into TulingResponseBody yields an empty string,
            // never null.
            return response != null ? response.text : string.Empty;
        }
    }
}
