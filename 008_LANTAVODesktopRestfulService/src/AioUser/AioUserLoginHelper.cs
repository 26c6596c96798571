/*
 * Calls the unified user service for the current session's service code in three ways: finding its
 * enterprise id, counting its tenant modules, and logging in to IAM for a token. Each public
 * method builds an AsyncRequestExecuter with two handlers: a response handler for the decoded body
 * and an error handler for transport failures. Both handlers append to one StringBuilder, so every
 * log line names the call and the service code. The two lookups pass their result to an optional
 * callback. The token login instead writes the token into ApplicationContext.Current and persists
 * the session. isAsync chooses between returning the running Task and running synchronously, then
 * returning null.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.AioUser.Implement;
using LANTAVO.Desktop.RestfulService.AioUser.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.RestfulService.AioUser
{
    public static class AioUserLoginHelper
    {
        #region Field

        private const string LOG_NAME = "AioUserLoginHelper";

        private static IAioUserService _aioUserSrv;

        #endregion Field

        #region Property

        /// <summary>
        /// Created on first read and kept for later calls.
        /// </summary>
        private static IAioUserService AioUserSrv
        {
            get
            {
                if (_aioUserSrv == null)
                {
                    _aioUserSrv = new AioUserService();
                }
                return _aioUserSrv;
            }
        }

        #endregion Property

        #region Method

        /// <summary>
        /// Reads the service code from UserSession.Current, so a session must exist before the
        /// call. eid stays null unless the server answers code "0" with data. For example, Data 42
        /// reaches finalCallback as 42, while code "1" or a transport error reaches it as null.
        /// </summary>
        public static Task GetEidByServiceCode(bool isAsync = true,
                                               string logName = LOG_NAME,
                                               Action<long?> finalCallback = null)
        {
            UserSession currentSession = UserSession.Current;
            string serviceCode = currentSession.ServiceCode;

            StringBuilder sbContent = new StringBuilder("CheckServiceCodeExistEid serviceCode:");
            sbContent.Append(serviceCode);

            // Set by the response handler and read by the finally handler, which is how the result
            // leaves the request chain.
            long? eid = null;
            var task = new AsyncRequestExecuter<ResponseBaseV2<long?>>()
                .ConfigureRequest(
                AioUserSrv.GetEidByServiceCode(serviceCode)
                )
                .UseResponseHander(
                (res) =>
                {
                    if (res == null)
                    {
                        sbContent.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog(logName, sbContent.ToString(), new StackTrace().ToString());
                        return;
                    }

                    // Any code other than "0" is treated as failure and logged with the server's
                    // ErrMsg.
                    string code = res.Code;
                    if (code != "0")
                    {
                        sbContent.Append(" fail, code is ");
                        sbContent.Append(code);
                        LogHelper.ExceptionLog(logName, sbContent.ToString(), res.ErrMsg);
                        return;
                    }

                    eid = res.Data;
                    // A null Data is a normal outcome here, logged as an operation rather than as
                    // an exception.
                    if (eid == null)
                    {
                        sbContent.Append(" ignore, eid is empty.");
                        LogHelper.OperationLog(logName, sbContent.ToString());
                        return;
                    }
                }
                )
                .Error((response)
                =>
                {
                    // The error detail is the exception text, when there is one, followed by the
                    // raw response body.
                    StringBuilder sbDetail = new StringBuilder();
                    var ex = response.ErrorException;
                    if (ex != null)
                    {
                        sbDetail.AppendLine(ex.ToString());
                    }
                    sbDetail.Append(response.Content);

                    sbContent.Append(" error.");
                    LogHelper.ExceptionLog(logName, sbContent.ToString(), sbDetail.ToString());
                }
                )
                .SetFinallyHandler(() =>
                {
                    // finalCallback is optional; when none is given, the result is only logged.
                    if (finalCallback != null)
                    {
                        finalCallback(eid);
                    }
                });
            // With isAsync the caller gets the executer's Task. Otherwise ExecuteSynch runs the
            // request and the method returns null, so callers must not await the result in that
            // mode.
            if (isAsync)
            {
                return task.Execute(false);
            }
            else
            {
                task.ExecuteSynch(true);
            }
            return null;
        }

        /// <summary>
        /// serviceCode 获取租户模块数量
        /// </summary>
        /// <param name="finalCallback"></param>
        /// <returns></returns>
        public static Task GetTenantModuleCountByServiceCode(bool isAsync = true,
                                                             string logName = LOG_NAME,
                                                             Action<int?> finalCallback = null)
        {
            UserSession currentSession = UserSession.Current;
            string serviceCode = currentSession.ServiceCode;

            StringBuilder sbContent = new StringBuilder("CheckTenantModuleExistByServiceCode serviceCode:");
            sbContent.Append(serviceCode);

            int? tenantModuleCount = null;
            var task = new AsyncRequestExecuter<ResponseBaseV2<int?>>()
                .ConfigureRequest(
                AioUserSrv.GetTenantModuleCountByServiceCode(serviceCode)
                )
                .UseResponseHander(
                (res) =>
                {
                    if (res == null)
                    {
                        sbContent.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog(logName, sbContent.ToString(), new StackTrace().ToString());
                        return;
                    }

                    string code = res.Code;
                    if (code != "0")
                    {
                        sbContent.Append(" fail, code is ");
                        sbContent.Append(code);
                        LogHelper.ExceptionLog(logName, sbContent.ToString(), res.ErrMsg);
                        return;
                    }

                    tenantModuleCount = res.Data;
                    if (tenantModuleCount == null)
                    {
                        sbContent.Append(" ignore, tenant module count is empty.");
                        LogHelper.OperationLog(logName, sbContent.ToString());
                        return;
                    }
                }
                )
                .Error((response)
                =>
                {
                    StringBuilder sbDetail = new StringBuilder();
                    var ex = response.ErrorException;
                    if (ex != null)
                    {
                        sbDetail.AppendLine(ex.ToString());
                    }
                    sbDetail.Append(response.Content);

                    sbContent.Append(" error.");
                    LogHelper.ExceptionLog(logName, sbContent.ToString(), sbDetail.ToString());
                }
                )
                .SetFinallyHandler(() =>
                {
                    if (finalCallback != null)
                    {
                        finalCallback(tenantModuleCount);
                    }
                });
            if (isAsync)
            {
                return task.Execute(false);
            }
            else
            {
                task.ExecuteSynch(true);
            }
            return null;
        }

        /// <summary>
        /// 获取 IAM Token
        /// </summary>
        /// <param name="logName"></param>
        /// <returns></returns>
        public static Task LoginIamGetToken(bool isAsync = true,
                                            string logName = LOG_NAME,
                                            bool isUser = true)
        {
            UserSession currentSession = UserSession.Current;
            string userId = currentSession.UserId;
            string serviceCode = currentSession.ServiceCode;

            StringBuilder sbContent = new StringBuilder("LoginIamGetToken userId:");
            sbContent.Append(userId);
            sbContent.Append(" serviceCode:");
            sbContent.Append(serviceCode);
            sbContent.Append(" DoEsIamUserLogin");

            // The timeout is 15000 here, while the two lookups above set none; the login is
            // requested for the AIO_MIS_SSM platform.
            var task = new AsyncRequestExecuter<AuthoredUserGetResponse>()
                .SetRequestTimeOut(15000)
                .ConfigureRequest(
                AioUserSrv.DoEsIamUserLogin(
                    AioPlatformEnum.AIO_MIS_SSM,
                    userId,
                    serviceCode
                    )
                )
                .UseResponseHander(
                (res) =>
                {
                    // A null body persists the session with the fallback token right away, because
                    // the return skips the shared persist at the end of the handler.
                    if (res == null)
                    {
                        sbContent.Append(" fail, response is empty.");
                        LANTAVO.Desktop.Core.ApplicationContext.Current.Token = currentSession.AccessToken;
                        if (isUser)
                            LANTAVO.Desktop.Core.ApplicationContextExtension.PersistUserSession(LANTAVO.Desktop.Core.ApplicationContext.Current);
                        else
                            LANTAVO.Desktop.Core.ApplicationContextExtension.PersistUserSession(LANTAVO.Desktop.Core.ApplicationContext.Current, "scp_session_zentelix");

                        LogHelper.ExceptionLog(logName, sbContent.ToString(), new StackTrace().ToString());
                        return;
                    }

                    string code = res.Code;
                    // Failure codes do not return; they fall through to the shared persist at the
                    // end of the handler.
                    if (code != "0")
                    {
                        sbContent.Append(" fail, code is ");
                        sbContent.Append(code);
                        LANTAVO.Desktop.Core.ApplicationContext.Current.Token = currentSession.AccessToken;
                        LogHelper.ExceptionLog(logName, sbContent.ToString(), res.ErrMsg);
                    }
                    else
                    {
                        AuthoredUser authoredUser = res.AuthoredUser;
                        if (authoredUser == null)
                        {
                            sbContent.Append(" ignore, authoredUser is empty.");
                            LANTAVO.Desktop.Core.ApplicationContext.Current.Token = currentSession.AccessToken;
                            LogHelper.OperationLog(logName, sbContent.ToString());
                        }
                        else
                        {
                            LANTAVO.Desktop.Core.ApplicationContext.Current.Token = authoredUser.Token; // 授权token
                            LANTAVO.Desktop.Core.ApplicationContext.Current.UserSid = authoredUser.Sid; // 用户sid
                        }
                    }
                    // Reached by the failure-code, empty-user and success paths, so each of them
                    // saves the context once.
                    if (isUser)
                        LANTAVO.Desktop.Core.ApplicationContextExtension.PersistUserSession(LANTAVO.Desktop.Core.ApplicationContext.Current);
                    else
                        LANTAVO.Desktop.Core.ApplicationContextExtension.PersistUserSession(LANTAVO.Desktop.Core.ApplicationContext.Current, "scp_session_zentelix");
                }
                )
                .Error((response)
                =>
                {
                    StringBuilder sbDetail = new StringBuilder();
                    var ex = response.ErrorException;
                    if (ex != null)
                    {
                        sbDetail.AppendLine(ex.ToString());
                    }
                    sbDetail.Append(response.Content);

                    sbContent.Append(" error.");
                    // Transport errors also reset Token to the session's AccessToken and persist
                    // it, in the same way as the other failure paths.
                    LANTAVO.Desktop.Core.ApplicationContext.Current.Token = currentSession.AccessToken;
                    if (isUser)
                        LANTAVO.Desktop.Core.ApplicationContextExtension.PersistUserSession(LANTAVO.Desktop.Core.ApplicationContext.Current);
                    else
                        LANTAVO.Desktop.Core.ApplicationContextExtension.PersistUserSession(LANTAVO.Desktop.Core.ApplicationContext.Current, "scp_session_zentelix");

                    LogHelper.ExceptionLog(logName, sbContent.ToString(), sbDetail.ToString());
                }
                );
            // As in the other two methods, only the async branch returns a Task.
            if (isAsync)
            {
                return task.Execute(false);
            }
            else
            {
                task.ExecuteSynch(true);
            }
            return null;
        }

        #endregion Method
    }
}
