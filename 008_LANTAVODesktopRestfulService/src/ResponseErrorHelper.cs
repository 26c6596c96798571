/*
 * Turns failed RestSharp responses into localized error text for the WPF desktop UI. The generic
 * extension first calls the non-generic overload, which judges only the HTTP status code. If that
 * finds nothing, it looks at the deserialized body, when it is a ResponseBase, for the status
 * strings "400" and "401". Each message is a source label followed by a string looked up by key in
 * the current application's resources. Both methods return true with errorMsg set when they
 * recognize an error, and false otherwise.
 */
using RestSharp;
using LANTAVO.Common;
using System;
using System.Net;
using System.Windows;

namespace LANTAVO.Desktop.RestfulService
{
    public static class ResponseErrorHelper
    {
        /// <summary>
        /// 判断请求响应通用错误.
        /// 响应HTTPStatus不为200时: 404, 408, 500, 502.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="response"></param>
        /// <param name="errorMsg"></param>
        /// <param name="source"></param>
        public static bool TryAnalysisGeneralError<T>(this IRestResponse<T> response, out string errorMsg, string source = null)
        {
            // A null response gives false with no message, and errorMsg must still be assigned
            // before returning.
            if (response == null)
            {
                errorMsg = null;
                return false;
            }

            // HTTP-level errors take precedence. Codes the overload does not map fall through to
            // the body check, so a 403 response with body status "401" still reports the second
            // permission error.
            if (TryAnalysisGeneralError(response as IRestResponse, out errorMsg, source))
            {
                return true;
            }

            var data = response.Data;
            var respData = data as ResponseBase;
            // Only a body that is a ResponseBase is inspected; any other data type ends at false.
            if (respData != null)
            {
                var status = respData.Status;
                // Here source is not defaulted as it is in the overload, so a null source leaves
                // only the resource text.
                if ("400".Equals(status, StringComparison.InvariantCultureIgnoreCase))
                {
                    // 没有权限访问此链接
                    errorMsg = source + GetMultiLanguage("ResponsePermissionError");
                    return true;
                }
                if ("401".Equals(status, StringComparison.InvariantCultureIgnoreCase))
                {
                    // {0}授权已失效,请注销后重新登入!
                    errorMsg = source + GetMultiLanguage("ResponsePermissionError2");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 判断请求响应通用错误.
        /// 响应HTTPStatus不为200时: 404, 408, 500, 502.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="errorMsg"></param>
        /// <param name="source"></param>
        public static bool TryAnalysisGeneralError(IRestResponse response, out string errorMsg, string source = null)
        {
            // Assigned first so that every return path satisfies the out parameter.
            errorMsg = null;
            if (response == null)
            {
                return false;
            }

            HttpStatusCode httpStatusCode = response.StatusCode;
            // Only 200 counts as success here; other codes, such as 204, go on but match no branch
            // and return false.
            if (httpStatusCode == HttpStatusCode.OK)
            {
                return false;
            }
            // A blank or whitespace-only source is replaced by the "GeneralSourceName" resource,
            // so HTTP messages always carry a prefix.
            if (string.IsNullOrWhiteSpace(source))
            {
                source = GetMultiLanguage("GeneralSourceName");
            }

            if (httpStatusCode == HttpStatusCode.NotFound)
            {
                // 访问的服务/链接不存在
                errorMsg = source + GetMultiLanguage("ResponseNotFoundError");
                return true;
            }
            if (httpStatusCode == HttpStatusCode.RequestTimeout)
            {
                // 请求应用服务器超时或网关连接请求超时
                errorMsg = source + GetMultiLanguage("ResponseRequestTimeout");
                return true;
            }
            if (httpStatusCode == HttpStatusCode.InternalServerError || httpStatusCode == HttpStatusCode.BadGateway)
            {
                // 应用服务或匿名代理拒绝请求，请重试
                errorMsg = source + GetMultiLanguage("ResponseRefuse");
                return true;
            }

            // Unmapped codes, for example 401 or 503, return false with errorMsg still null.
            return false;
        }

        /// <summary>
        /// Returns an empty string when no WPF Application exists. Returns null when the key is
        /// missing or the resource is not a string, which concatenation treats as empty.
        /// </summary>
        private static string GetMultiLanguage(string key)
        {
            var app = Application.Current;
            if (app == null)
            {
                return string.Empty;
            }

            return app.TryFindResource(key) as string;
        }
    }
}
