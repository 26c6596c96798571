/*
 * Answers presence and chat-status questions synchronously by wrapping the asynchronous calls of
 * the chat-server API service. Each executor-based method gives AsyncRequestExecuter a request, a
 * success handler and an error handler, and runs it with ExecuteSynch. The handlers set captured
 * locals, and the method returns whatever they left there. In these methods failures go to the
 * "Chat" exception log and become false, null or the string "error" rather than exceptions.
 * CheckUserOnLine instead asks the presence plugin directly through OpenfireApiClient.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.OpenfireRestApi;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Text;

namespace LANTAVO.Desktop.MessageCenter.Implement
{
    public class UserChatStatusService : IUserChatStatusService
    {
        private IOpenfireApiService _openfireApiSrv;

        /// <summary>
        /// The API service is created on first use and then reused by later calls on this instance.
        /// </summary>
        private IOpenfireApiService OpenfireApiSrv
        {
            get
            {
                if (_openfireApiSrv == null)
                {
                    _openfireApiSrv = new OpenfireApiService();
                }
                return _openfireApiSrv;
            }
        }

        /// <summary>
        /// Returns true when the presence plugin reports the user as online and false for every
        /// other status.
        /// </summary>
        public bool CheckUserOnLine(string jid)
        {
            // Asks the presence plugin path of the configured HTTP server for this JID's status.
            var restclient = new OpenfireApiClient(ApplicationParameter.OpenfireHttp, "/plugins/presence/");
            var userStatus = restclient.GetUserStatus(jid);
            if (userStatus == UserStatus.online)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检测用户在线状态——旧接口
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool CheckChatUserIsOnline(string userId, string resourceKey = null, bool forceCheckResourceKey = false)
        {
            // Stays false unless the success handler sees a blank body; the error handler sets it
            // back to false.
            bool isSuccess = false;
            // The log prefix is built before the request and extended by whichever handler runs,
            // e.g. "userId:u1 resourceKey:r1 check user is online fail, response is empty.".
            StringBuilder sbLogContent = new StringBuilder("userId:");
            sbLogContent.Append(userId);
            sbLogContent.Append(" resourceKey:");
            sbLogContent.Append(resourceKey);
            sbLogContent.Append(" check user is online");
            new AsyncRequestExecuter()
                .ConfigureRequest(OpenfireApiSrv.ChatUserIsOnline(userId, resourceKey, forceCheckResourceKey))
                .UseResponseHander(res =>
                {
                    #region 成功回调 当返回的内容为空时才会触发
                    // A null response is logged with the current stack trace and leaves the result
                    // false. An empty or whitespace body means online; any other body leaves false
                    // without a log entry.
                    if (res == null)
                    {
                        sbLogContent.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog("Chat", sbLogContent.ToString(), new System.Diagnostics.StackTrace().ToString());
                    }
                    else if (string.IsNullOrWhiteSpace(res.Content))
                    {
                        //为空时，返回值正确
                        isSuccess = true;
                    }
                    #endregion
                })
                .Error(response =>
                {
                    #region 错误回调
                    // The exception text and the raw body become the detail part of the log entry.
                    StringBuilder exMsg = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        exMsg.AppendLine(response.ErrorException.ToString());
                    }
                    exMsg.Append(response.Content);
                    string errMsg;
                    // If TryAnalysisGeneralError cannot build a message from the response, the
                    // prefix plus " error." is logged instead.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, sbLogContent.ToString()))
                    {
                        sbLogContent.Append(" error.");
                        errMsg = sbLogContent.ToString();
                    }
                    LogHelper.ExceptionLog("Chat", errMsg, exMsg.ToString());
                    isSuccess = false;
                    #endregion
                })
                .ExecuteSynch(true);
            return isSuccess;
        }

        /// <summary>
        /// 检测用户在线状态
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool CheckChatUserIsOnlineV2(string userId, string resourceKey = null, bool forceCheckResourceKey = false)
        {
            // Same flow as CheckChatUserIsOnline but calls ChatUserIsOnlineV2; here too a blank
            // body means online.
            bool isSuccess = false;
            StringBuilder sbLogContent = new StringBuilder("userId:");
            sbLogContent.Append(userId);
            sbLogContent.Append(" resourceKey:");
            sbLogContent.Append(resourceKey);
            sbLogContent.Append(" check user is online");
            new AsyncRequestExecuter()
                .ConfigureRequest(OpenfireApiSrv.ChatUserIsOnlineV2(userId, resourceKey, forceCheckResourceKey))
                .UseResponseHander(res =>
                {
                    #region 成功回调 当返回的内容为空时才会触发
                    if (res == null)
                    {
                        sbLogContent.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog("Chat", sbLogContent.ToString(), new System.Diagnostics.StackTrace().ToString());
                    }
                    else if (string.IsNullOrWhiteSpace(res.Content))
                    {
                        //为空时，返回值正确
                        isSuccess = true;
                    }
                    #endregion
                })
                .Error(response =>
                {
                    #region 错误回调
                    StringBuilder exMsg = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        exMsg.AppendLine(response.ErrorException.ToString());
                    }
                    exMsg.Append(response.Content);
                    string errMsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, sbLogContent.ToString()))
                    {
                        sbLogContent.Append(" error.");
                        errMsg = sbLogContent.ToString();
                    }
                    LogHelper.ExceptionLog("Chat", errMsg, exMsg.ToString());
                    isSuccess = false;
                    #endregion
                })
                .ExecuteSynch(true);
            return isSuccess;
        }

        /// <summary>
        /// 批量查询用户在线状态
        /// </summary>
        /// <param name="dicList"></param>
        /// <param name="resultDic"></param>
        /// <param name="forceCheckResourceKey"></param>
        /// <returns></returns>
        public bool TryBatchCheckChatUserIsOnline(IList<Dictionary<string,string>> dicList, out IDictionary<string, string> resultDic, bool forceCheckResourceKey = false)
        {
            // A null or empty list returns false with a null resultDic before any request is made.
            if (dicList == null || dicList.Count <= 0)
            {
                resultDic = null;
                return false;
            }
            // Serializes the whole request list, so the prefix is built only when something fails,
            // and each call gets a fresh builder.
            Func<StringBuilder> logCallback = () =>
            {
                StringBuilder sbMsg = new StringBuilder("BatchCheckChatUserIsOnline content:");
                sbMsg.Append(JsonHelper.SerializeObject(dicList));
                sbMsg.AppendLine();
                return sbMsg;
            };
            bool isSuccess = false;
            IDictionary<string, string> result = null;
            new AsyncRequestExecuter<ResponseBaseV2<Dictionary<string, string>>>()
                .ConfigureRequest(OpenfireApiSrv.BatchCheackChatUserIsOnline(dicList, forceCheckResourceKey))
                .UseResponseHander(res =>
                {
                    #region 成功回调
                    string serverMsg;
                    // Success needs a non-null response that CheckSuccessGetErrMsg accepts; only
                    // then are isSuccess and result set.
                    if (res == null)
                    {
                        StringBuilder sbLog = logCallback.Invoke();
                        sbLog.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog("Chat", sbLog.ToString(), new System.Diagnostics.StackTrace().ToString());
                    }
                    //检查成功与要求的服务端返回状态是否一致
                    else if (!res.CheckSuccessGetErrMsg(out serverMsg))
                    {
                        // A code mismatch logs the returned code, with the server's message as
                        // detail.
                        StringBuilder sbLog = logCallback.Invoke();
                        sbLog.Append(" fail, code is ");
                        sbLog.Append(res.Code);
                        LogHelper.ExceptionLog("Chat", sbLog.ToString(), serverMsg);
                    }
                    #endregion
                    else
                    {
                        isSuccess = true;
                        // The server's dictionary is passed out as it is, keyed however the server
                        // chose.
                        result = res.Data;
                    }
                })
                .Error(response =>
                {
                    #region 错误回调
                    StringBuilder exMsg = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        exMsg.AppendLine(response.ErrorException.ToString());
                    }
                    exMsg.Append(response.Content);
                    string errMsg;
                    // On this path isSuccess stays false and result stays null.
                    var sbLog = logCallback.Invoke();
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, sbLog.ToString()))
                    {
                        sbLog.Append(" error.");
                        errMsg = sbLog.ToString();
                    }
                    LogHelper.ExceptionLog("Chat", errMsg, exMsg.ToString());
                    #endregion 错误回调
                })
                .ExecuteSynch(true);
            // resultDic is assigned on every path after the request and is null unless the success
            // branch ran.
            resultDic = result;
            return isSuccess;
        }

        /// <summary>
        /// Returns Data on code "200", or "" if Data is null. Any other code, a null response or a
        /// transport error gives the literal "error", which callers must check for.
        /// </summary>
        public string FindLastChatStatusByUserId(string userId)
        {
            string result = "";
            new AsyncRequestExecuter<SimpleResponse>()
                        .ConfigureRequest(OpenfireApiSrv.FindLastChatStatusByUserId(userId))
                        .UseResponseHander(response =>
                        {
                            if (response != null)
                            {
                                // Compared as the string "200", not as a number.
                                if (response.Code == "200")
                                {
                                    if (response.Data != null)
                                    {
                                        result = response.Data;
                                    }
                                }
                                else
                                {
                                    LogHelper.ExceptionLog("Chat", "Check user is chat fail - code error.", response.ErrMsg);
                                    result = "error";
                                }
                            }
                            else
                            {
                                LogHelper.ExceptionLog("Chat", "Check user is chat fail.", "response is empty.");
                                result = "error";
                            }
                        })
                        .Error(response =>
                        {
                            if (response.ErrorException != null)
                            {
                                // A transport error writes the exception and the response body as
                                // two separate log entries.
                                LogHelper.ExceptionLog("Chat", "Check user is chat error", response.ErrorException);
                            }
                            LogHelper.ExceptionLog("Chat", "Check user is chat error", response.Content);
                            result = "error";
                        })
                        .ExecuteSynch(true);
            return result;
        }
    }
}
