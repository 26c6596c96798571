/*
 * Turns a result string sent back by the local ServiceCloudAdapter into a saved record of an
 * issue's update or install step, and lets the user collect or uncollect issues. The adapter
 * result is parsed into positional parameters and mapped to one IssueSelfUpdateInfo: a file
 * record, a log record and a progress entry with a localized description. That object is posted to
 * the issue service, and only after a 200 reply is the open list or detail window told to reload,
 * which may lead it to show the next step. The progress text looks up the update file's name
 * through a blocking request on the same service. The collect button sends a collect or cancel
 * request by the issue's current flag, then reports the outcome on the UI thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.RestfulService;
using RestSharp;
using Newtonsoft.Json;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Client.IssueView
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        #region 客户端ServiceCloudAdapter调用本地客户端返回方法

        /// <summary>
        /// 客户端ServiceCloudAdapter调用本地客户端返回方法
        /// </summary>
        /// <param name="innerData"></param>
        private void ServiceCloudAdapterReturn(string innerData)
        {
            LogHelper.OperationLog(LOG_NAME, "ServiceCloudAdapterReturn：" + innerData);

            // The second argument to the JSON helper is passed as true; a payload that does not
            // deserialize is expected to come back null and is then ignored.
            var commandArgs = JsonHelper.DeserializeJsonToObject<CommandArgs>(innerData, true);
            // Params is a positional list: 0 run type, 1 crm id, 2 service code, 3 issue id, 4
            // isusf id, 5 token, 6 user id, 7 result, 8 error message, 9 optional extra; at least
            // nine entries are required before anything is read.
            if (commandArgs != null && commandArgs.Params != null)
            {
                //1. Deserialized param  
                if (commandArgs.Params.Count > 8)
                {
                    // Only the authinstall, restart and updateservice run types (any letter case)
                    // are saved from here; any other first parameter, agree included, is dropped
                    // without a log entry.
                    if ("authinstall".Equals(commandArgs.Params[0], StringComparison.InvariantCultureIgnoreCase) ||
                        "restart".Equals(commandArgs.Params[0], StringComparison.InvariantCultureIgnoreCase) ||
                        "updateservice".Equals(commandArgs.Params[0], StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.SaveServiceCloudAdapterResult(commandArgs);
                    }
                }
            }
        }

        /// <summary>
        /// 获取客户端ServiceCloudAdapter 返回结果，并保存
        /// </summary>
        /// <param name="_args"></param>
        private void SaveServiceCloudAdapterResult(CommandArgs _args)
        {
            //1. Parse
            try
            {
                // Indexes 0 to 8 are safe because the caller checked Count > 8; the catch below
                // still guards a direct call with a shorter list.
                var runType = _args.Params[0];
                var crmId = _args.Params[1];
                var serviceCode = _args.Params[2];
                var issueId = _args.Params[3];
                var isusfId = _args.Params[4];
                var token = _args.Params[5];
                var userId = _args.Params[6];

                var result = _args.Params[7];
                var errMsg = _args.Params[8];
                // Defaults hold when the optional tenth parameter is absent: no follow-up window
                // and no update info text.
                var showNextWindow = "0";
                var updateInfo = "";
                if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase) ||
                    "restart".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The tenth parameter means different things by run type: for authinstall and
                    // restart it is the "show next window" flag, for updateservice it is free
                    // update info that goes into the progress description.
                    if (_args.Params.Count > 9)
                    {
                        showNextWindow = _args.Params[9];
                    }
                }
                else
                {
                    if(_args.Params.Count>9)
                    {
                        updateInfo = _args.Params[9];
                    }
                }

                // Builds the payload first, so a failure while building it (for example a missing
                // session) lands in the catch and no request is sent.
                var serviceCloudAdapterInfo = SetIssueSelfUpdateInfo(runType, crmId, serviceCode, issueId, isusfId, token, 
                    userId, result, errMsg, updateInfo);

                this.SaveResult(token, userId, issueId, isusfId, serviceCloudAdapterInfo, runType, result, 
                    showNextWindow);
            }
            catch
            {
                // Any exception while reading parameters, building the payload or starting the
                // save is logged with a fixed message and swallowed, so the adapter callback does
                // not surface the error.
                LogHelper.OperationLog(LOG_NAME, "Set ServiceCloudAdapter Info error");
            }
        }


        /// <summary>
        ///  保存升级文件、升级日志及事件进度
        /// </summary>
        /// <param name="token"></param>
        /// <param name="userId"></param>
        /// <param name="issueId"></param>
        /// <param name="isusfId"></param>
        /// <param name="serviceCloudAdapterInfo"></param>
        /// <param name="runType"></param>
        /// <param name="result"></param>
        /// <param name="showNextWindow"></param>
        private void SaveResult(string token, string userId, string issueId, string isusfId, 
            IssueSelfUpdateInfo serviceCloudAdapterInfo, string runType, string result, string showNextWindow)
        {
            // Carries the outcome from the response handler to the finally handler, so the window
            // refresh below runs only after a save answered with status 200.
            bool isSuccess = false;
            // The request saves the file record, log record and progress entry in one call, using
            // the token and user id the adapter sent rather than the current session's.
            new AsyncRequestExecuter<BaseResponseV2>()
            .ConfigureRequest(_issueService.SaveIssueUpdateFileInfo(serviceCloudAdapterInfo, issueId, isusfId, userId, token))
            .UseResponseHander(res =>
            {
                // A non-200 status in the body counts as failure even when the HTTP call itself
                // succeeded; the status description is logged.
                if (res.status == 200)
                {
                    LogHelper.OperationLog(LOG_NAME, "Save ServiceCloudAdapter Result success");
                    isSuccess = true;
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, "Save ServiceCloudAdapter Result fail", res.statusDescription);
                }
            })
            .Error(response => {
                // Transport errors only get logged; isSuccess stays false, so no window is
                // refreshed.
                LogHelper.ExceptionLog(LOG_NAME, "Save ServiceCloudAdapter Result error", response.ErrorException);
            })
            .SetFinallyHandler(() =>
            {
                // Refreshes exactly one window: for authinstall and restart the auth-install list
                // window wins over the detail window; for updateservice the update-file list
                // window wins over the detail window.
                if (isSuccess)
                {
                    if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase) ||
                        "restart".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (issueAuthInstallListWindow != null)
                        {
                            // Setting Topmost to true and back to false brings the list window to
                            // the front while it reloads without leaving it pinned above other
                            // windows.
                            issueAuthInstallListWindow.Topmost = true;
                            issueAuthInstallListWindow.ReloadAuthInstallInfo();
                            issueAuthInstallListWindow.Topmost = false;

                            // The follow-up window opens only when both the adapter result and the
                            // show-next flag are the string "1"; for example result "1" with flag
                            // "0" just reloads the list.
                            if ("1".Equals(result) && "1".Equals(showNextWindow))
                            {
                                if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    issueAuthInstallListWindow.showReStartWindow(isusfId);
                                }
                                else if ("restart".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // A successful restart chains to the agree window, passing the
                                    // AUTHINSTALL update type by name and the same isusf id; a
                                    // successful authinstall chains to the restart window instead.
                                    issueAuthInstallListWindow.showAgreeWindow(IssueSelfUpdateSystemUpdateType.AUTHINSTALL.ToString("G"), isusfId);
                                }
                            }
                        }
                        else if(issueDetailWindow != null)
                        {
                            // The detail window gets the run type and decides the next window
                            // itself, unlike the list window where the choice is made here.
                            issueDetailWindow.ReloadAuthInstallInfo();

                            if ("1".Equals(result) && "1".Equals(showNextWindow))
                            {
                                issueDetailWindow.AuthInstallShowNextWindow(runType, isusfId);
                            }
                        }
                    }
                    else if ("updateservice".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // updateservice has no follow-up window; only the system-update data is
                        // reloaded.
                        if (issueUpdateFileListWindow != null)
                        {
                            issueUpdateFileListWindow.Topmost = true;
                            issueUpdateFileListWindow.ReloadSystemUpdateInfo();
                            issueUpdateFileListWindow.Topmost = false;
                        }
                        else if(issueDetailWindow!= null)
                        {
                            issueDetailWindow.ReloadSystemUpdateInfo();
                        }
                    }
                }
            })
            .Execute();
        }

        /// <summary>
        /// 设置IssueSelfUpdateInfo对象
        /// </summary>
        /// <param name="runType"></param>
        /// <param name="crmId"></param>
        /// <param name="serviceCode"></param>
        /// <param name="issueId"></param>
        /// <param name="isusfId"></param>
        /// <param name="token"></param>
        /// <param name="userId"></param>
        /// <param name="result"></param>
        /// <param name="errMsg"></param>
        /// <param name="updateInfo"></param>
        /// <returns></returns>
        private IssueSelfUpdateInfo SetIssueSelfUpdateInfo(string runType, string crmId, string serviceCode, string issueId, 
            string isusfId, string token, string userId, string result, string errMsg, 
            string updateInfo)
        {
            //2. set IssueSelfUpdateInfo
            var serviceCloudAdapterInfo = new IssueSelfUpdateInfo();

            var serviceCloudAdapterSystemFile = new IssueSelfUpdateSystemFile();
            var serviceCloudAdapterSystemLog = new IssueSelfUpdateSystemLog();
            var issueProgress = new IssueProgress();

            // A non-numeric issue id is logged but not fatal: TryParse leaves 0, so the file and
            // log records carry issue id 0 while the progress entry keeps the raw string.
            long issueIdL = 0;
            if (!long.TryParse(issueId, out issueIdL))
            {
                LogHelper.ExceptionLog(LOG_NAME, "SetIssueSelfUpdateInfo error, issueId is not long type", issueId);
            }
            serviceCloudAdapterSystemFile.issueId = serviceCloudAdapterSystemLog.issueId = issueIdL;

            issueProgress.issueId = issueId;


            // The same crm id and the same server-time timestamp string are shared by all three
            // records, so file, log and progress agree on when the step happened.
            serviceCloudAdapterSystemFile.crmId = serviceCloudAdapterSystemLog.crmId = issueProgress.crmId = crmId;
            //操作时间使用服务器时间
            serviceCloudAdapterSystemFile.operationTime = serviceCloudAdapterSystemLog.operationTime = issueProgress.processTime = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss");            
            // The operating user name, user id and device come from the current session, while the
            // progress processor is the user id passed in by the adapter.
            var userInfo = UserSession.Current;
            serviceCloudAdapterSystemFile.operationUser = serviceCloudAdapterSystemLog.operationUser = userInfo.UserNickName;
            serviceCloudAdapterSystemLog.operationUserId = userInfo.UserId;
            serviceCloudAdapterSystemLog.deviceName = userInfo.DeviceId;
            // Every progress entry is created with reply type Q and sync status "P", whatever the
            // run type or outcome.
            issueProgress.processor = userId;
            // The description is built before the branch below, from the same operation time
            // string already stored on the file record.
            issueProgress.replyType = IssueReplyType.Q.ToString("G");
            issueProgress.syncStatus = "P";
            issueProgress.description = this.ProgressDescription(runType, crmId, issueId, isusfId, token, userId,
                serviceCloudAdapterSystemFile.operationTime, result, errMsg, updateInfo);
            // updateservice maps to log type 2; result "1" gives status S on both records, any
            // other result gives F with UPDATE_FAIL on the file record.
            if ("updateservice".Equals(runType, StringComparison.InvariantCultureIgnoreCase)) {
                serviceCloudAdapterSystemFile.updateType = IssueSelfUpdateSystemUpdateType.UPDATESERVICE.ToString("G");
                serviceCloudAdapterSystemLog.typeId = 2;
                issueProgress.processType = IssueProcessType.Process.ToString("G");
                issueProgress.currentStatus = IssueStatus.C.ToString("G");
                if ("1".Equals(result))
                {
                    serviceCloudAdapterSystemFile.operationStatus = serviceCloudAdapterSystemLog.operationStatus
                        = IssueSelfUpdateSystemOperationStatus.S.ToString("G");

                    serviceCloudAdapterSystemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.SUCCESS.ToString("G");

                    // On success the log description stays SUCCESS when the error message is blank
                    // or equals the literal "成功"; any other text is kept as is, e.g. errMsg "done
                    // with warnings" is stored verbatim on the log record.
                    serviceCloudAdapterSystemLog.operationResultDes = string.IsNullOrWhiteSpace(errMsg) ? 
                        IssueSelfUpdateSystemUpdateOperationResultDes.SUCCESS.ToString("G") :  
                        "成功".Equals(errMsg) ? IssueSelfUpdateSystemUpdateOperationResultDes.SUCCESS.ToString("G") : errMsg;
                    
                }
                else
                {
                    // On failure the file record always says UPDATE_FAIL, while the log record
                    // prefers the adapter's error message and falls back to UPDATE_FAIL only when
                    // it is blank.
                    serviceCloudAdapterSystemFile.operationStatus = serviceCloudAdapterSystemLog.operationStatus
                        = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                    serviceCloudAdapterSystemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G");
                    serviceCloudAdapterSystemLog.operationResultDes = string.IsNullOrWhiteSpace(errMsg) ? 
                        IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G") : errMsg;
                }
            }
            else
            {
                // Every non-updateservice run type is filed as AUTHINSTALL, so restart and agree
                // records are grouped with the auth install they follow.
                serviceCloudAdapterSystemFile.updateType = IssueSelfUpdateSystemUpdateType.AUTHINSTALL.ToString("G");
                if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                {
                    serviceCloudAdapterSystemLog.typeId = 4;
                    issueProgress.processType = IssueProcessType.Process.ToString("G");
                    issueProgress.currentStatus = IssueStatus.C.ToString("G");
                    if ("1".Equals(result))
                    {
                        // A successful authinstall leaves the file record in R and the log in S,
                        // both described as UPDATE_SUCCESS_MUST_RESTART, marking that a restart
                        // step is still expected.
                        serviceCloudAdapterSystemFile.operationStatus = IssueSelfUpdateSystemOperationStatus.R.ToString("G");
                        serviceCloudAdapterSystemLog.operationStatus =  IssueSelfUpdateSystemOperationStatus.S.ToString("G");
                        serviceCloudAdapterSystemFile.operationResultDes = serviceCloudAdapterSystemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_SUCCESS_MUST_RESTART.ToString("G");
                    }
                    else
                    {
                        serviceCloudAdapterSystemFile.operationStatus = serviceCloudAdapterSystemLog.operationStatus = 
                            IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                        serviceCloudAdapterSystemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G");
                        serviceCloudAdapterSystemLog.operationResultDes = string.IsNullOrWhiteSpace(errMsg) ? IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G") : errMsg;
                    }
                }
                else if ("restart".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                {
                    // restart uses log type 5; success moves the file record to A with
                    // RESTART_SUCCESS_MUST_AGREE, failure keeps the file record in R so the
                    // restart can be tried again.
                    serviceCloudAdapterSystemLog.typeId = 5;
                    if ("1".Equals(result))
                    {
                        issueProgress.processType = IssueProcessType.Process.ToString("G");
                        issueProgress.currentStatus = IssueStatus.C.ToString("G");
                        serviceCloudAdapterSystemFile.operationStatus = IssueSelfUpdateSystemOperationStatus.A.ToString("G");
                        serviceCloudAdapterSystemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.S.ToString("G");

                        serviceCloudAdapterSystemFile.operationResultDes = serviceCloudAdapterSystemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.RESTART_SUCCESS_MUST_AGREE.ToString("G");
                    }
                    else
                    {

                        issueProgress.processType = IssueProcessType.Process.ToString("G");
                        issueProgress.currentStatus = IssueStatus.C.ToString("G");
                        serviceCloudAdapterSystemFile.operationStatus = IssueSelfUpdateSystemOperationStatus.R.ToString("G");
                        serviceCloudAdapterSystemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                        serviceCloudAdapterSystemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.RESTART_FAIL.ToString("G");
                        serviceCloudAdapterSystemLog.operationResultDes = string.IsNullOrWhiteSpace(errMsg) ? 
                            IssueSelfUpdateSystemUpdateOperationResultDes.RESTART_FAIL.ToString("G") : errMsg;
                    }
                }
                else if ("agree".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                {
                    // agree uses log type 7 and is the only case that sets issue status Y; it is
                    // recorded as S/SUCCESS whatever the result value.
                    serviceCloudAdapterSystemLog.typeId = 7;

                    issueProgress.processType = IssueProcessType.Process.ToString("G");
                    issueProgress.currentStatus = IssueStatus.Y.ToString("G");
                    serviceCloudAdapterSystemFile.operationStatus = serviceCloudAdapterSystemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.S.ToString("G");
                    serviceCloudAdapterSystemFile.operationResultDes = serviceCloudAdapterSystemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.SUCCESS.ToString("G");
                }
            }

            // An unrecognized run type still returns a populated object, but updateType is
            // AUTHINSTALL and the log type, statuses and progress type stay unset.
            serviceCloudAdapterInfo.issueSelfUpdateSystemFile = serviceCloudAdapterSystemFile;
            serviceCloudAdapterInfo.issueSelfUpdateSystemLog = serviceCloudAdapterSystemLog;
            serviceCloudAdapterInfo.issueProgress = issueProgress;

            return serviceCloudAdapterInfo;
        }

        /// <summary>
        /// ProgressDescription
        /// </summary>
        /// <param name="runType"></param>
        /// <param name="crmId"></param>
        /// <param name="issueId"></param>
        /// <param name="isusfId"></param>
        /// <param name="token"></param>
        /// <param name="userId"></param>
        /// <param name="operationTime"></param>
        /// <param name="result"></param>
        /// <param name="errMsg"></param>
        /// <param name="updateInfo"></param>
        /// <returns></returns>
        private string ProgressDescription(string runType, string crmId, string issueId, string isusfId,
            string token, string userId, string operationTime, string result, string errMsg, string updateInfo)
        {
            // Each segment comes from window resources by key; a missing key yields null from the
            // "as string" cast, which StringBuilder.Append treats as adding nothing.
            var userInfo = UserSession.Current;
            
            var descBuilder = new StringBuilder();
            // The opening is a title plus a result label, chosen by whether the run type is
            // updateservice or any auth-install step.
            descBuilder.Append("updateservice".Equals(runType, StringComparison.InvariantCultureIgnoreCase) ? this.TryFindResource("ProgressUpdateSystemFileTitle") as string : this.TryFindResource("ProgressUpdateAuthFileTitle") as string);
            if ("updateservice".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
            {
                descBuilder.Append(this.TryFindResource("ProgressUpdateSystemFileResult") as string);
            }
            else
            {
                descBuilder.Append(this.TryFindResource("ProgressUpdateAuthFileResult") as string);
            }
            // Success and failure append different status phrases per run type; e.g. a successful
            // restart appends finish, restart-finish and agree-fail phrases, because agreement is
            // still pending.
            if ("1".Equals(result))
            {
                descBuilder.Append(this.TryFindResource("ProgressFinish") as string);
                if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                {
                    descBuilder.Append(this.TryFindResource("ProgressUpdateAuthFileFinish") as string);
                }
                else if ("restart".Equals(runType))
                {
                    // This restart match is case-sensitive, unlike the other checks, so only the
                    // exact lowercase "restart" adds the restart phrases on success.
                    descBuilder.Append(this.TryFindResource("ProgressRestartFinish") as string);
                    descBuilder.Append(this.TryFindResource("ProgressAgreeFail") as string);
                }
                else if ("agree".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                {
                    descBuilder.Append(this.TryFindResource("ProgressRestartFinish") as string);
                    descBuilder.Append(this.TryFindResource("ProgressAgreeFinish") as string);
                }
            }
            else
            {
                // On failure, authinstall and any run type not listed here get the generic fail
                // phrase, while restart gets its own restart-fail phrase.
                if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                {
                    descBuilder.Append(this.TryFindResource("ProgressFail") as string);
                }
                else if ("restart".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                {
                    descBuilder.Append(this.TryFindResource("ProgressRestartFail") as string);
                }
                else if ("agree".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                {
                    // A failed agree is described as finished install and restart with agreement
                    // failed, since those earlier steps already succeeded.
                    descBuilder.Append(this.TryFindResource("ProgressFinish") as string);
                    descBuilder.Append(this.TryFindResource("ProgressRestartFinish") as string);
                    descBuilder.Append(this.TryFindResource("ProgressAgreeFail") as string);
                }
                else
                {
                    descBuilder.Append(this.TryFindResource("ProgressFail") as string);
                }
            }

            // After the status, comma-separated fields follow: file label and name, optional
            // update info, time, device, account and, when present, the error text.
            descBuilder.Append(",");
            descBuilder.Append("updateservice".Equals(runType, StringComparison.InvariantCultureIgnoreCase) ? this.TryFindResource("ProgressSystemFile") as string : this.TryFindResource("ProgressAuthFile") as string);
            // The file name comes from a blocking request to the server; if that lookup finds
            // nothing the isusf id itself is written.
            descBuilder.Append(GetFileName(issueId, isusfId));
            // Update info is added only when it is not exactly the empty string, which is the
            // default the caller uses when no tenth parameter was sent.
            if (!"".Equals(updateInfo))
            {
                descBuilder.Append(",");
                descBuilder.Append("updateservice".Equals(runType, StringComparison.InvariantCultureIgnoreCase) ? 
                    this.TryFindResource("ProgressSystemFileInfo") as string 
                    : this.TryFindResource("ProgressAuthFileInfo") as string);
                descBuilder.Append(updateInfo);
            }
            descBuilder.Append(",");
            descBuilder.Append(this.TryFindResource("ProgressUpdateTime") as string);
            descBuilder.Append(operationTime);
            descBuilder.Append(",");
            descBuilder.Append(this.TryFindResource("ProgressDevice") as string);
            descBuilder.Append(userInfo.DeviceId);
            descBuilder.Append(",");
            descBuilder.Append(this.TryFindResource("ProgressAccount") as string);
            descBuilder.Append(userInfo.UserName);
            // The error text is shown for any non-"1" result; on success it is shown only for
            // updateservice, and only when it differs from the literal "成功".
            if (!"1".Equals(result))
            {
                descBuilder.Append(",");
                descBuilder.Append(this.TryFindResource("ProgressDesc") as string);
                descBuilder.Append(errMsg);
            }
            else if ("updateservice".Equals(runType, StringComparison.InvariantCultureIgnoreCase)
                && !"成功".Equals(errMsg))
            {
                // For example updateservice with result "1" and errMsg "partial" ends with the
                // description label followed by "partial".
                descBuilder.Append(",");
                descBuilder.Append(this.TryFindResource("ProgressDesc") as string);
                descBuilder.Append(errMsg);
            }

            // Returns the joined text with no trailing separator, since each comma is added before
            // its field.
            return descBuilder.ToString();
        }
        #endregion

        /// <summary>
        /// Toggles the collected state of the issue whose row holds the clicked element, picking
        /// cancel or collect from the issue's current userCollect flag.
        /// </summary>
        private void btnCollect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Issue item = new Issue();
            Spinner spinner = new Spinner();
            spinner.Owner = this;
            // The issue comes from the DataContext of the StackPanel that is the clicked element's
            // parent, so the element must sit directly in such a panel bound to an Issue.
            item = ((StackPanel)((FrameworkElement)sender).Parent).DataContext as Issue;
            if(item.userCollect)//用户已收藏此事件
            {
                // Both requests use the current session's user id and access token and show a
                // spinner owned by this window while they run.
                new AsyncRequestExecuter<SimpleResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(_issueService.CancelCollectIssue(UserSession.Current.UserId,item.issueId.ToString(),UserSession.Current.AccessToken))
                    .UseResponseHander(CancelCollectResponseHandler)
                    .Error(CollectRequestErrorHandler)
                    .Execute();
            }
            else
            {
                new AsyncRequestExecuter<SimpleResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(_issueService.CollectIssue(UserSession.Current.UserId, item.issueId.ToString(), UserSession.Current.AccessToken))
                    .UseResponseHander(CollectResponseHandler)
                    .Error(CollectRequestErrorHandler)
                    .Execute();
            }
        }


        /// <summary>
        /// Marshals to the window's dispatcher so the message box and refresh run on the UI thread.
        /// </summary>
        private void CollectResponseHandler(SimpleResponse response)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // SimpleResponse carries its status as a string, so success means exactly "200".
                if (response.Status == "200")
                {
                    try
                    {
                        ScpMessageBox.Show(this, TryFindResource("CollectSuccess") as string, MessageBoxImage.Asterisk);
                        // The issue list is refreshed after the success message; if that refresh
                        // throws, the failure message is shown even though the server accepted the
                        // request.
                        SetIssueStatusbySearch();
                    }
                    catch (Exception)
                    {
                        ScpMessageBox.Show(this, TryFindResource("CollectFail") as string, MessageBoxImage.Error);
                    }
                }
                else
                {
                    ScpMessageBox.Show(this, TryFindResource("CollectFail") as string, MessageBoxImage.Error);
                }
            }));
        }


        /// <summary>
        /// Mirrors the collect handler with the cancel messages, using the same "200" check and
        /// refresh.
        /// </summary>
        private void CancelCollectResponseHandler(SimpleResponse response)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (response.Status == "200")
                {
                    try
                    {
                        ScpMessageBox.Show(this, TryFindResource("CancelCollectSuccess") as string, MessageBoxImage.Asterisk);
                        SetIssueStatusbySearch();
                    }
                    catch (Exception)
                    {
                        ScpMessageBox.Show(this, TryFindResource("CancelCollectFail") as string, MessageBoxImage.Error);
                    }
                }
                else
                {
                    ScpMessageBox.Show(this, TryFindResource("CancelCollectFail") as string, MessageBoxImage.Error);
                }
            }));
        }




        /// <summary>
        /// Shared error path for both collect and cancel requests: logs under "Issue", then shows
        /// the best message it can find.
        /// </summary>
        private void CollectRequestErrorHandler(RestSharp.IRestResponse<SimpleResponse> response)
        {
            string errorMsg;
            LoggerUtils.ExceptionLog("Issue", response.ErrorMessage, response.ErrorException);
            // A general error message parsed from the response is preferred; only when parsing
            // fails is the raw transport message shown.
            if (!response.TryAnalysisGeneralError(out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }
            // The message box is shown through the dispatcher, so this handler can be invoked from
            // a non-UI thread.
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }



        /// <summary>
        /// 根据authinstall id查询文件名
        /// </summary>
        /// <param name="issueId"></param>
        /// <param name="isusfId"></param>
        /// <returns></returns>
        private string GetFileName(string issueId, string isusfId)
        {
            // Starts with the isusf id so a failed lookup, an error status or an empty list still
            // yields a usable label.
            string fileName = isusfId;
            try
            {
                // Fetches every update file of the issue with the window's own access token and
                // waits for the request before returning, so the name can be used in the
                // description being built.
                new AsyncRequestExecuter<IssueSelfUpdateSystemFileBaseResponse>()
                .ConfigureRequest(_issueService.GetIssueUpdateFileInfo(issueId, _accessToken, true))
                .UseResponseHander(res =>
                {
                    // A non-200 status is logged and the fallback id stays in place.
                    if (res.status == 200)
                    {
                         if(res.response != null && res.response.Count > 0)
                         {
                            // Matching compares the isusf id string with each file id's
                            // ToString(), so "45" matches id 45 but "045" does not.
                            var file = res.response.Find(x => isusfId.Equals(x.id.ToString()));
                                fileName = file.fileName;
                         }
                        
                    }
                    else
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get file name error", res.statusDescription);
                    }
                })
                .Error(response => {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueProgressERROR") as string, response.ErrorMessage);
                })
                .ExecuteSynch(true);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueProgressERROR") as string, ex);
            }

            // Returns either the matched file's name or the original isusf id.
            return fileName;
        }
    }
}
