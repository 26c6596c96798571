/*
 * Posts an Sft body as JSON to a fixed local serial-number registration endpoint. Custom digi-*
 * headers describe the calling system and the target service. The returned task yields the
 * response deserialized as Sft.
 */
using Newtonsoft.Json;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService.External.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.External
{
    public class SftService: ISftService
    {
        public Task<IRestResponse<Model.Sft>> PostSFTPlatform(string ip, string lang, Model.Sft sftData)
        {
            // The endpoint is fixed here; ip and lang reach the request only through the digi-host
            // header.
            string url = "http://127.0.0.1:8100/SFT_CMSIntegrate/Restful/SerialNumberRegist";//本地

            var host = new
            {
                system_id = "CMS",
                ip = ip,
                lang_id = lang
            };

            var service = new
            {
                app_id = "SFT",
                service_id = "serial.number.regist"
            };

            Dictionary<string, string> mHeader = new Dictionary<string, string>();
            mHeader.Add("digi-type", "sync");
            mHeader.Add("digi-protocol", "raw");
            // CR and LF are stripped from the serialized JSON because an HTTP header value must
            // stay on one line, even if JsonHelper indents its output.
            mHeader.Add("digi-host", JsonHelper.SerializeObject(host).Replace("\r", "").Replace("\n", ""));
            mHeader.Add("digi-service", JsonHelper.SerializeObject(service).Replace("\r", "").Replace("\n", ""));

            RestAsyncExecuter<Model.Sft> restClient = new RestAsyncExecuter<Model.Sft>(url);
            return restClient.ExecutePostJsonHeaderTask<Model.Sft>(mHeader, sftData);
        }
    }
}
