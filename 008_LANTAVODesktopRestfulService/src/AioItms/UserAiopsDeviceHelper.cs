/*
 * Records on the server which Aiopskit device the current user session is attached to, together
 * with the isNobody flag. The public method reads the Aiopskit device id from configuration. If
 * the caller gives no isNobody value, it fills one from shell configuration. It then starts a save
 * request through AsyncRequestExecuter, built from UserSession.Current. Failures are only logged
 * and nothing is returned. The two services are created on first use and shared by all later
 * calls.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Aiopskit;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.UserV2;
using LANTAVO.Desktop.RestfulService.UserV2.Implement;
using LANTAVO.Desktop.RestfulService.UserV2.Model;
using LANTAVO.Desktop.WPF.Utility;
using System.Diagnostics;
using System.Text;

namespace LANTAVO.Desktop.RestfulService.AioItms
{
    public static class UserAiopsDeviceHelper
    {
        #region Field

        private const string LOG_NAME = "UserAiopsDeviceMappingHelper";

        private static IShellConfigService _shellConfigSrv;
        private static IUserV2Service _userV2Srv;

        #endregion Field

        #region Property

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        private static IShellConfigService ShellConfigSrv
        {
            get
            {
                if (_shellConfigSrv == null)
                {
                    _shellConfigSrv = new ShellConfigService();
                }
                return _shellConfigSrv;
            }
        }

        private static IUserV2Service UserV2Srv
        {
            get
            {
                if (_userV2Srv == null)
                {
                    _userV2Srv = new UserV2Service();
                }
                return _userV2Srv;
            }
        }

        #endregion Property

        #region Method

        /// <summary>
        /// Without an Aiopskit device id in configuration, the method returns before any request is
        /// built. sbContent is shared by the response and error handlers, so every failure log
        /// starts with the method name.
        /// </summary>
        public static void WriteUserAiopsDeviceMapping(bool isChangeNobody = false,
                                                       bool? isNobody = null,
                                                       string logName = LOG_NAME)
        {
            var session = UserSession.Current;
            if (!AiopskitHelper.TryGetAiopskitDeviceIdByConfig(out string aiopsDeviceId))
            {
                return;
            }
            // A null isNobody falls back to shell configuration; an explicit true or false skips
            // that read.
            if (isNobody == null)
            {
                isNobody = GetIsNobody();
            }
            UserAiopsDeviceMapping mapping = new UserAiopsDeviceMapping(session.Eid, session.ServiceCode,
                                                                        aiopsDeviceId,
                                                                        session.DeviceId, session.UserId,
                                                                        isNobody.Value);
            StringBuilder sbContent = new StringBuilder("WriteUserAiopsDeviceMapping");

            // The SaveUserAiopsDeviceMapping task is created here as the argument, before the
            // timeout and handlers are attached.
            var task = new AsyncRequestExecuter<ResponseBaseV2>()
                .SetRequestTimeOut(10000)
                .ConfigureRequest(
                UserV2Srv.SaveUserAiopsDeviceMapping(isChangeNobody, session.Token, mapping)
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

                    // Only code "0" counts as success, and success needs no further handling.
                    string code = res.Code;
                    if (code != "0")
                    {
                        sbContent.Append(" fail, code is ");
                        sbContent.Append(code);
                        LogHelper.ExceptionLog(logName, sbContent.ToString(), res.ErrMsg);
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
                });
            // The result of Execute is discarded, so callers cannot wait for the save to finish.
            task.Execute();
        }

        private static bool GetIsNobody()
        {
            // A missing IsNoBody setting counts as false.
            bool? isNobody = ShellConfigSrv.Read().IsNoBody;
            return isNobody != null && isNobody.Value;
        }

        #endregion Method
    }

}
