/*
 * Builds asynchronous REST requests for the tiny-app service. Each method joins a base address
 * from ApplicationParameter with a path, gathers query parameters into a dictionary, and passes
 * both to a new RestAsyncExecuter. The executer's task is returned without being awaited. Every
 * method except SaveElearnLog sends a GET, and SaveElearnLog sends a POST. Nothing is shared
 * between calls, because each call creates its own dictionary and executer.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LANTAVO.Common;

namespace LANTAVO.Desktop.RestfulService.Tinyapp
{
    public class TinyappService : ITinyappService
    {
        public Task<IRestResponse<List<TinyappCategory>>> GetAllTinyAppCategorys(string accessToken, string userId, string language)
        {
            // This uses TinyAppServiceSApi, a different base field from the other methods. For a
            // base of "X", the URL becomes "X/categorys".
            string url = ApplicationParameter.TinyAppServiceSApi + "/categorys";
            Dictionary<string, string> paramPairs = new Dictionary<string, string>();
            // A null or empty value is sent as an empty string, so the key is always present in
            // the request.
            if (!string.IsNullOrEmpty(accessToken))
                paramPairs.Add("accessToken", accessToken);
            else
                paramPairs.Add("accessToken", "");
            if (!string.IsNullOrEmpty(userId))
                paramPairs.Add("userId", userId);
            else
                paramPairs.Add("userId", "");

            if (!string.IsNullOrEmpty(language))
                paramPairs.Add("language", language);
            else
                paramPairs.Add("language", "");

            // A new executer is built for each call, and its task goes straight back to the
            // caller, who awaits it to get the response.
            RestAsyncExecuter<List<TinyappCategory>> emailSendExecuter = new RestAsyncExecuter<List<TinyappCategory>>(url);
            return emailSendExecuter.ExecuteGetQueryParamTask(paramPairs);
        }

        public Task<IRestResponse<List<Tinyapp>>> GetAllTinyApps(string accessToken, string userId, string productCode, string serviceRegion, string language)
        {
            // The URL ends with a trailing slash, so the list is requested from the root path of
            // the service.
            string url = ApplicationParameter.TinyAppServiceApi + "/";
            Dictionary<string, string> paramPairs = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(accessToken))
                paramPairs.Add("accessToken", accessToken);
            else
                paramPairs.Add("accessToken", "");
            if (!string.IsNullOrEmpty(userId))
                paramPairs.Add("userId", userId);
            else
                paramPairs.Add("userId", "");

            // productCode and serviceRegion follow the same rule: missing values become empty
            // strings, so all five keys are always sent.
            if (!string.IsNullOrEmpty(productCode))
                paramPairs.Add("productCode", productCode);
            else
                paramPairs.Add("productCode", "");

            if (!string.IsNullOrEmpty(serviceRegion))
                paramPairs.Add("serviceRegion", serviceRegion);
            else
                paramPairs.Add("serviceRegion", "");

            if (!string.IsNullOrEmpty(language))
                paramPairs.Add("language", language);
            else
                paramPairs.Add("language", "");

            RestAsyncExecuter<List<Tinyapp>> emailSendExecuter = new RestAsyncExecuter<List<Tinyapp>>(url);
            return emailSendExecuter.ExecuteGetQueryParamTask(paramPairs);
        }

        /// <summary>
        /// 取得指定的小型應用程式
        /// </summary>
        public Task<IRestResponse<Tinyapp>> GetTinyApp(string accessToken, string userId, string tinyappId)
        {
            // tinyappId is joined into the path as given. A null or empty id adds nothing, which
            // gives the same URL as GetAllTinyApps.
            string url = ApplicationParameter.TinyAppServiceApi + "/" + tinyappId;
            Dictionary<string, string> paramPairs = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(accessToken))
                paramPairs.Add("accessToken", accessToken);
            else
                paramPairs.Add("accessToken", "");
            if (!string.IsNullOrEmpty(userId))
                paramPairs.Add("userId", userId);
            else
                paramPairs.Add("userId", "");

            RestAsyncExecuter<Tinyapp> emailSendExecuter = new RestAsyncExecuter<Tinyapp>(url);
            return emailSendExecuter.ExecuteGetQueryParamTask(paramPairs);
        }


        //小型应用程序标签
        public Task<IRestResponse<List<TinyappLabel>>> GetTinyAppLabels(string accessToken, string userId, string tinyappId)
        {
            // For an id of "7", the URL is the base plus "/7/labels".
            string url = ApplicationParameter.TinyAppServiceApi + "/" + tinyappId + "/labels";
            Dictionary<string, string> paramPairs = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(accessToken))
                paramPairs.Add("accessToken", accessToken);
            else
                paramPairs.Add("accessToken", "");
            if (!string.IsNullOrEmpty(userId))
                paramPairs.Add("userId", userId);
            else
                paramPairs.Add("userId", "");
            RestAsyncExecuter<List<TinyappLabel>> emailSendExecuter = new RestAsyncExecuter<List<TinyappLabel>>(url);
            return emailSendExecuter.ExecuteGetQueryParamTask(paramPairs);
        }

        public Task<IRestResponse<Boolean>> GetTinyAppAuthenticationStatus(string accessToken, string userId, string customerServiceCode, string tinyappId)
        {
            // The field=datacount query is written into the URL string itself, while the other
            // parameters are passed through the dictionary.
            string url = ApplicationParameter.TinyAppServiceApi + "/" + tinyappId + "/authentications?field=datacount";
            Dictionary<string, string> paramPairs = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(accessToken))
                paramPairs.Add("accessToken", accessToken);
            else
                paramPairs.Add("accessToken", "");
            if (!string.IsNullOrEmpty(userId))
                paramPairs.Add("userId", userId);
            else
                paramPairs.Add("userId", "");

            // Unlike the other parameters, customerServiceCode is left out entirely when null or
            // empty, instead of being sent as an empty string.
            if (!string.IsNullOrEmpty(customerServiceCode))
                paramPairs.Add("customerServiceCode", customerServiceCode);


            // The response body is deserialized as a bool.
            RestAsyncExecuter<Boolean> emailSendExecuter = new RestAsyncExecuter<bool>(url);
            return emailSendExecuter.ExecuteGetQueryParamTask(paramPairs);
        }

        /// <summary>
        /// 紀錄Elearn與實際進去次數，進去的時候會呼叫
        /// </summary>
        public Task<IRestResponse> SaveElearnLog(string accessToken, string elearnId,string customerServiceCode,string userId)
        {
            // The POST goes to the elearn path under the same TinyAppServiceApi base that the GET
            // methods use.
            string url = ApplicationParameter.TinyAppServiceApi + "/api/tinyapp/elearn";
            Dictionary<string, string> paramPairs = new Dictionary<string, string>();
            // No empty-string defaulting happens here, and Dictionary.Add accepts null values, so
            // null arguments reach the executer unchanged.
            paramPairs.Add("accessToken", accessToken);
            paramPairs.Add("elearnId", elearnId);
            paramPairs.Add("customerServiceCode", customerServiceCode);
            paramPairs.Add("userId", userId);
            // The non-generic executer returns a plain IRestResponse with no typed body, and it
            // sends the pairs as query parameters on the POST.
            RestAsyncExecuter emailSendExecuter = new RestAsyncExecuter(url);
            return emailSendExecuter.ExecutePostQueryParamTask(paramPairs);
        }
    }
}
