/*
 * Handles sign-in for the desktop shell and then hands off to the command's own work. Execute
 * parses the command arguments on a background task and takes one of two paths. The WEB path waits
 * and calls InternalExecute. The ERP path reads login.bin from the temp folder, keeps, replaces or
 * creates the session, and authorizes against the ERP service. The other public methods are
 * per-source login flows (ERP, E-Service, ES-Cloud, WechatMP), each in an isAutoLogin overload
 * that ends with Execute() and a serviceRegion overload that ends with ExecuteSynch(true). Every
 * successful login in this class goes through InitLoginUserInfo, which fills
 * ApplicationContext.Current using blocking requests of up to 5 seconds each; the shell config,
 * chat subscription, login record and LoggedIn event follow. The shared state is
 * ApplicationContext.Current, the per-user shell config and Application.Current.Properties, and
 * results reach the UI through the inherited events rather than return values.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using RestSharp;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Command;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Events;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Services.LogBin;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter;
using SubscribeManager = LANTAVO.Desktop.MessageCenter.SubscribeManager;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.Authentication.Implement;
using LANTAVO.Desktop.RestfulService.Promotion;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Communication;
using SCP.Encryption;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Shell.Account.ERP;
using System.Collections.Generic;
using System.IO;

namespace LANTAVO.Desktop.Shell.Commands
{
    /// <summary>
    /// Shared login plumbing for shell commands. Subclasses put their own work in InternalExecute,
    /// and the methods here settle the session first. InternalExecute is called on the web path,
    /// when no login.bin file exists, and after a successful ERP authorization; it is not called
    /// when an existing session is kept or a login attempt fails.
    /// </summary>
    public class CommandBase : Command
    {
        /// <summary>
        /// Category passed to the login, logout and register record helpers and to most LogHelper
        /// calls here; the coupon and customer-info helpers log under the literal "shell" instead.
        /// </summary>
        const string LOG_NAME = "Shell";

        /// <summary>
        /// Backing field for ShellConfigSrv; stays null until the property is first read.
        /// </summary>
        IShellConfigService _shellConfigSrv;

        /// <summary>
        /// 基礎ShellConfigService
        /// </summary>
        IShellConfigService ShellConfigSrv
        {
            // Builds one ShellConfigService on first access and reuses it. Execute's background
            // task and every request handler below then read and write shell config through the
            // same object.
            get
            {
                if (_shellConfigSrv == null)
                {
                    _shellConfigSrv = new ShellConfigService();
                }
                return _shellConfigSrv;
            }
        }

        /// <summary>
        /// Backing field for UserSrv. Only UpdateUserSettingInfo goes through UserSrv; the other
        /// user requests in this class create their own UserService.
        /// </summary>
        IUserService _userService;

        /// <summary>
        /// 基礎UserService
        /// </summary>
        IUserService UserSrv
        {
            // Same lazy pattern as ShellConfigSrv: created on first read, then kept for the life
            // of this command instance.
            get
            {
                if (_userService == null)
                {
                    _userService = new UserService();
                }
                return _userService;
            }
        }

        /// <summary>
        /// Backing field for ServiceRegionConfigSrv, used only by the serviceRegion overloads of
        /// the login methods to copy the chosen region into the region config.
        /// </summary>
        IServiceRegionConfigService _serviceRegionConfigSrv;

        /// <summary>
        /// 基礎ServiceRegionConfigService
        /// </summary>
        IServiceRegionConfigService ServiceRegionConfigSrv
        {
            // Created on first access and kept for the life of the command, so each Read in a
            // login handler is followed by a Write on the same service object.
            get
            {
                if (_serviceRegionConfigSrv == null)
                {
                    _serviceRegionConfigSrv = new ServiceRegionConfigService();
                }
                return _serviceRegionConfigSrv;
            }
        }

        /// <summary>
        /// 開啟Application內部錯誤協助指令
        /// </summary>
        public virtual void InternalExecute(Window owner = null)
        {
        }

        /// <summary>
        /// Runs the base command first, then does all login work off the caller's thread. Because
        /// of that, every UI step in the ERP and WEB paths has to go through owner.Dispatcher or
        /// the command's events. Errors surface only through the faulted continuation below, not to
        /// the caller of Execute.
        /// </summary>
        public override void Execute(Window owner = null)
        {
            base.Execute();
            // The command itself is passed as task state and read back as obj, so the chosen path
            // raises MessagePopupRequired, Excecuted and the other events on this same instance.
            // owner is captured by the closure.
            Task.Factory.StartNew(obj =>
            {
                // Stays false unless the parsed arguments contain key s with value WEB; every
                // other case, including no arguments at all, takes the ERP path.
                bool isWeb = false;

                // Null, empty or whitespace-only Args skips parsing entirely, which leaves isWeb
                // false.
                if (!string.IsNullOrWhiteSpace(Args))
                {
                    // Args is split on single spaces only, so runs of several spaces produce empty
                    // tokens that CommandLine.Parse receives as they are.
                    CommandArgs ca = CommandLine.Parse(Args != null ? Args.Split(' ') : null);
                    if (ca != null)
                    {
                        // ContainsKey guards the indexer, which would throw for a missing key. The
                        // value test below is exact and case-sensitive: "WEB" selects the web
                        // path, while "web" or any other value falls through to ERP.
                        if (ca.ArgPairs.ContainsKey("s"))
                        {
                            if (ca.ArgPairs["s"] == "WEB")
                            {
                                isWeb = true;
                            }
                        }
                    }
                }

                if (isWeb)
                {
                    // No TaskCompleted callback is passed on either path, so the callback
                    // invocations inside these methods do nothing when reached from Execute.
                    WebCommandExecute(obj as Command, null, owner);
                }
                else
                {
                    ErpCommandExecute(obj as Command, null, owner);
                }

            }, this).ContinueWith(task =>
            {
                // Reached only when an exception escapes the chosen path. task.Exception is an
                // AggregateException, and each inner exception gets its own message box and log
                // entry.
                foreach (var item in task.Exception.InnerExceptions)
                {
                    ShowErrror(item);
                }
            }
            , TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Reports an exception to the user and writes it to the log. It is called from the faulted
        /// continuation and also from the authorize loop in ErpCommandExecute, in both cases from a
        /// background thread rather than through owner.Dispatcher.
        /// </summary>
        private void ShowErrror(Exception item)
        {
            // The ERRORFormat resource takes five placeholders in this order: exception type,
            // newline, source, newline, then the message with the stack trace appended directly
            // after it.
            MessageBox.Show(String.Format(Application.Current.TryFindResource("ERRORFormat") as String, item.GetType(), Environment.NewLine, item.Source, Environment.NewLine, item.Message + item.StackTrace));
            // Logged under the Authentication category whichever flow failed, with the ERROR
            // resource as the log text.
            LANTAVO.Common.LoggerUtils.Error("Authentication", Application.Current.TryFindResource("ERROR") as String, item);
        }

        /// <summary>
        /// ERP端queryString啟動服務
        /// </summary>
        public void ErpCommandExecute(Command _command, EventHandler<TaskCallBackEventArgs> TaskCompleted = null, Window owner = null)
        {
            //Profile模組需要更新授權，須先開啟模組加載
            _command.ModuleNavigateRequired(this, new ModuleNavigateEventArgs() { ModuleName = "Profile" });
            //讀取logBin內容
            ILogBinReadService logBinService = new LogBinReadService();
            // ErpCommandExecute runs on Execute's background task and blocks it throughout. It
            // first handles an existing session: if the ERP user in login.bin is the same as the
            // current one, it stops; if the user differs, it logs out first. It then authorizes
            // with the login.bin data and loops only while the user keeps confirming the
            // service-code dialog.
            IShellConfigService shellConfigService = ShellConfigSrv;
            LogBin logBin = null;
            // The file is read from %TEMP%\SCP\Users\login.bin. hasLogBin is false both when the
            // file is missing and when it cannot be parsed; logBin is used only when hasLogBin is
            // true.
            bool hasLogBin = logBinService.TryParseLogBin(Path.Combine(Path.GetTempPath(), "SCP", "Users", "login.bin"), out logBin);

            // context is the process-wide session that every later step reads and writes. A
            // non-empty UserId means someone is already logged in.
            ApplicationContext context = ApplicationContext.Current;
            string userId = context.UserId;
            if (!string.IsNullOrEmpty(userId))  //如果有登入，由CheckIdenticalUser檢查是否為相同使用者，如果相同,不做事。不相同做logout。
            {
                // A session exists but login.bin cannot be read. There is nothing to compare
                // against, so the current session is left as it is, with no popup and no
                // InternalExecute.
                if (!hasLogBin)
                {
                    return;
                }
                // For the identity check, the account set is sent only when the product category
                // is ErpFramework and blanked for every other category. The authorize loop further
                // down uses the opposite rule and blanks it only for Ezbs.
                var accountSet = logBin.AccountSet;
                if (logBin.ProductCategory != EnumProductType.ErpFramework.ToString())
                {
                    accountSet = "";
                }
                //check identical user 
                IUserService userService = new UserService();
                // Sends the current session's user id and token together with the login.bin
                // identity and the customer service code from context.CustomerBasicInfo. The
                // server answers whether both describe the same user.
                var userTask = userService.CheckIdenticalUserByERP(
                        userId, context.AccessToken,
                        logBin.User, accountSet, logBin.LicenseKeySeed,
                        logBin.LicenseCode, logBin.LicenseKey, logBin.ProductCategory, context.CustomerBasicInfo.CustomerServiceCode);
                // Wait(5000) returns after five seconds without cancelling the request. Reading
                // Result below then blocks until the request actually completes.
                userTask.Wait(5000);

                // A usable answer needs a non-faulted task, a response and a deserialized body.
                // Anything else goes to the else branch.
                if (userTask.Exception == null && userTask.Result != null && userTask.Result.Data != null)
                {
                    // Same user with SUCCESS: the session is kept and the method ends without
                    // re-authorizing or calling InternalExecute.
                    if (userTask.Result.Data.Code == ResponseCode.SUCCESS.ToString() && userTask.Result.Data.IsIdenticalUser)
                    {
                        return;
                    }
                    // INVALID_PARAM also keeps the current session and ends the method.
                    if (userTask.Result.Data.Code == ResponseCode.INVALID_PARAM.ToString())
                    {
                        return;
                    }
                    // Any other code means a different user. The two popups frame the teardown
                    // that follows, and the order of the teardown steps matters.
                    _command.MessagePopupRequired(owner, new MessagePopupEventArgs() { Message = Application.Current.TryFindResource("Execute_MSG1") as String });
                    //關閉訊息視窗、聯機通知
                    ((ISubProcessService)SubProcessService.Instance).CloseAll();
                    // Second notice, raised after the sub-processes have been closed and before
                    // the server logout.
                    _command.MessagePopupRequired(owner, new MessagePopupEventArgs() { Message = Application.Current.TryFindResource("Execute_MSG2") as String });
                    //登出
                    ISCPUserLogoutService logoutService = new SCPUserLogoutService();
                    // Logout uses the token and user id still in the context. It must run before
                    // ClearSession, which would otherwise wipe them. The wait is capped at two
                    // seconds.
                    logoutService.Logout(ApplicationContext.Current.AccessToken, ApplicationContext.Current.UserId).Wait(2000);
                    // Clears the in-memory session, then persists that cleared state so a restart
                    // does not bring back the old user.
                    context.ClearSession();
                    context.PersistUserSession();
                    // userId still holds the logged-out user here; it is only overwritten later in
                    // the success branch of the authorize loop.
                    LoginLogoutRecordManager.Instance.RemoveLoginRecord(userId, context.DeviceId, true);
                    CommunicationCenter.Instance.StopListen();
                    RecordLogWriteHelper.AddLogoutLog(LOG_NAME, true);
                    // Listeners learn of the logout before the method falls through to authorize
                    // the login.bin user.
                    context.RaiseLoggedOut();

                    // The callback reports Success = true for the logout itself, before any new
                    // authorization has happened.
                    if (TaskCompleted != null)
                    {
                        TaskCompleted(this, new TaskCallBackEventArgs() { Success = true });
                    }
                }
                else
                {
                    // The check failed or returned no body. Only a response-level ErrorException
                    // stops the method; otherwise execution continues to authorization with the
                    // old session still in place.
                    if (userTask.Result.ErrorException != null)
                    {
                        // Dispatcher.Invoke is synchronous, so the box is shown and the refresh
                        // event raised on the UI thread before this background thread returns.
                        owner.Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(userTask.Result.ErrorException.Message, MessageBoxImage.Exclamation);
                            _command.Excecuted(this, new CommandExecutedEventArgs { NeedRefresh = true });
                        }));
                        return;
                    }
                }
            }
            // Shown on each path that goes on to authorize: no prior session, after a forced
            // logout, or after a failed check without an ErrorException.
            _command.MessagePopupRequired(owner, new MessagePopupEventArgs() { Message = Application.Current.TryFindResource("Execute_MSG3") as string });

            IERPAuthorizeService _service = new ERPAuthorizeService();
            // The file is checked for existence separately from hasLogBin. This separates "no ERP
            // login file at all" from "file present but unreadable", and the two cases are handled
            // differently below.
            bool hasLoginFile = false;
            if (File.Exists(Path.Combine(Path.GetTempPath(), "SCP", "Users", "login.bin")))
            {
                hasLoginFile = true;
            }

            if (!hasLoginFile)
            {
                // Without a login file this behaves like WebCommandExecute: a two-second pause,
                // then the subclass action, without any authorization.
                Thread.Sleep(2000);
                this.InternalExecute(owner);
            }
            else
            {
                // The file exists but could not be parsed. The callback gets Success = false, the
                // user sees ERPLoginMsg, and Excecuted is raised with NeedRefresh = false, so no
                // InternalExecute runs.
                if (!hasLogBin)
                {
                    if (TaskCompleted != null)
                    {
                        TaskCompleted(this, new TaskCallBackEventArgs() { Success = false });
                    }
                    owner.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(Application.Current.TryFindResource("ERPLoginMsg") as string, MessageBoxImage.Exclamation);
                        _command.Excecuted(this, new CommandExecutedEventArgs { NeedRefresh = false });
                    }));
                }
                else
                {
                    // needRetry is reset at the top of each pass and set again only in the
                    // SERVICECODE_ERROR branch. Every other outcome, including the early returns,
                    // leaves the loop after one pass.
                    bool needRetry = false;
                    do
                    {
                        needRetry = false;
                        var accountSet = logBin.AccountSet;
                        // Only the Ezbs product sends an empty account set; every other category
                        // sends logBin.AccountSet unchanged.
                        if (logBin.ProductCategory == EnumProductType.Ezbs.ToString())
                        {
                            accountSet = "";
                        }
                        // The token argument is empty because this is a fresh authorization from
                        // login.bin. The service code is re-read from the shell config (Read()
                        // without a user id) on every pass.
                        var task = _service.Authorize("", logBin.User, accountSet, logBin.LicenseKeySeed, logBin.LicenseCode, logBin.LicenseKey, logBin.ProductCategory, shellConfigService.Read().ServiceCode);
                        // A ten-second cap on the wait. As above, reading Result afterwards blocks
                        // until the request ends.
                        task.Wait(10000);
                        // Raised with Success = true on every pass, before the result is examined,
                        // so callers cannot learn from it whether authorization succeeded.
                        if (TaskCompleted != null)
                        {
                            TaskCompleted(this, new TaskCallBackEventArgs() { Success = true });
                        }
                        // A faulted task or a transport error is shown through ShowErrror.
                        // needRetry stays false, so the loop ends.
                        if (task.Exception != null)
                        {
                            ShowErrror(task.Exception);
                        }
                        else if (task.Result.ErrorException != null)
                        {
                            ShowErrror(task.Result.ErrorException);
                        }
                        else
                        {
                            AuthorizeResponse authorizeResult = task.Result.Data;

                            // A response with no body is logged with the current stack trace and
                            // the whole method returns, leaving whatever session state existed.
                            if (authorizeResult == null)
                            {
                                LogHelper.ExceptionLog(LOG_NAME, "authorizeResult is empty!", new StackTrace().ToString());
                                return;
                            }

                            // Defaults used when the code is not a known ResponseCode: error
                            // title, error icon, continue allowed, no message shown.
                            var code = authorizeResult.Code;
                            string message = string.Empty;
                            string title = Application.Current.TryFindResource("ErrorTitle") as String;
                            var msgImage = MessageBoxImage.Error;
                            bool isContinue = true;
                            bool showMessage = false;
                            ResponseCode responseCode;
                            // success is decided from the raw code string and is used by the
                            // branches below whether or not the code is a known ResponseCode.
                            var success = code == ResponseCode.SUCCESS.ToString();

                            // Only a recognized code fills title, message, icon and the two flags.
                            // An unrecognized code keeps the defaults, so showMessage stays false.
                            if (ResponseCode.TryFindResponseCode(code, out responseCode))
                            {
                                //處理資料
                                string data = authorizeResult.Data;

                                // SUCCESS with a non-empty Data field means the user is already
                                // logged in elsewhere. The duplicate-login warning text becomes
                                // the template that HaveOtherDataInfo fills.
                                if (success && !string.IsNullOrWhiteSpace(data))
                                {
                                    message = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                                    title = ResponseCode.USERDUPLICATELOGIN_WARNING.Title;
                                    msgImage = ResponseCode.USERDUPLICATELOGIN_WARNING.MsgImage;
                                }
                                else
                                {
                                    title = responseCode.Title;
                                    message = responseCode.Msg;
                                    msgImage = responseCode.MsgImage;
                                }

                                // Both flags come from the matched code even when the
                                // duplicate-login warning texts were chosen above.
                                isContinue = responseCode.IsContinue;
                                showMessage = responseCode.NeedShowMessage;

                                // Either the code's own flag or a non-empty list of other devices
                                // is enough to show the message. Example: NeedShowMessage false
                                // but two other devices listed, so showMessage becomes true.
                                showMessage |= HaveOtherDataInfo(data, ref message);
                            }
                            if (success)
                            {
                                if (showMessage)
                                {
                                    // The dialog's result is ignored. Because Invoke waits for it
                                    // to close, login continues after either button.
                                    owner.Dispatcher.Invoke(new Action(() =>
                                    {
                                        ScpMessageBox.Show(message, title, ScpMessageButtonType.ContinueCancelBtn, msgImage, null, true);
                                    }));
                                }

                                // Chained assignments update the context and the locals together,
                                // so the calls below see the newly authorized identity.
                                userId = context.UserId = authorizeResult.UserId;
                                string erpAccessToken = context.AccessToken = authorizeResult.AccessToken;
                                string customerCode = context.CustomerCode = authorizeResult.CustomerCode;
                                long eid = context.Eid = authorizeResult.Eid;
                                long sid = context.Sid = authorizeResult.Sid;

                                // The shared config (no user id) is read before InitLoginUserInfo
                                // to capture IsHideWhenClosed and IsRemember. These serve as
                                // fallbacks if the user's own config has never set them.
                                var config = shellConfigService.Read();
                                var isHideWhenClosed = config.IsHideWhenClosed;
                                var isRemember = config.IsRemember;

                                // Must come before Read(userId). Inside InitLoginUserInfo,
                                // GetCustomerBasicInfo writes ServiceCode and ProductType into
                                // this user's config, and reading afterwards picks up that file;
                                // ServiceCode is then overwritten with the authorize response
                                // value below.
                                InitLoginUserInfo(EnumUserType.ERP, erpAccessToken, userId, customerCode, eid, sid);

                                // From here on, config is the per-user file, not the shared one
                                // read above.
                                config = shellConfigService.Read(userId);

                                // Every field of login.bin is copied so that later automatic
                                // logins for this user can rebuild the ERP request without
                                // login.bin.
                                config.AccessToken = authorizeResult.AccessToken;
                                config.AccountSet = logBin.AccountSet;
                                config.ERPUserName = logBin.User;
                                config.IsAutoLogin = logBin.IsAutologin;
                                config.LicenseCode = logBin.LicenseCode;
                                config.LicenseKey = logBin.LicenseKey;
                                config.LicenseKeySeed = logBin.LicenseKeySeed;
                                config.ProductType = logBin.ProductCategory;    //ERP登入才寫入，WEB登入不寫入
                                config.UserType = logBin.Source;
                                config.ProductVersion = logBin.ProductVersion;  //ERP登入才寫入，WEB登入不寫入
                                config.ProductFolder = logBin.ProductFolder;    //ERP登入才寫入，WEB登入不寫入
                                config.NickName = logBin.Name;
                                config.Telephone = logBin.Telephone;
                                config.Email = logBin.Email;
                                config.ServiceCode = authorizeResult.ServiceCode;
                                config.Eid = eid;
                                config.Sid = sid;

                                // ConnectArea is taken from the registry InstallArea value only
                                // when the user has none yet. GetInstallInfo returns an empty
                                // string when that value is absent.
                                var installConnectArea = config.ConnectArea;
                                if (string.IsNullOrWhiteSpace(installConnectArea))
                                {
                                    config.ConnectArea = installConnectArea = GetInstallInfo("InstallArea");
                                }
                                
                                // An unset language defaults to the thread's culture name, for
                                // example zh-TW, and a saved language is kept.
                                if (string.IsNullOrWhiteSpace(config.Language))
                                {
                                    config.Language = Thread.CurrentThread.CurrentCulture.Name;
                                }

                                // The region always follows the session, overwriting any saved
                                // value.
                                config.ServiceRegion = context.ServiceRegion;

                                // Null means the per-user file never stored this setting, so the
                                // shared value captured before InitLoginUserInfo is used. An
                                // explicit false in the user's file is kept.
                                if (config.IsHideWhenClosed == null)
                                {
                                    config.IsHideWhenClosed = isHideWhenClosed;
                                }
                                if (config.IsRemember == null)
                                {
                                    config.IsRemember = isRemember;
                                }
                                // The per-user config is written only after all fields are set, in
                                // one call.
                                shellConfigService.Write(config, userId);

                                // Chat subscription and the login record come after the config is
                                // saved and before LoggedIn is raised, so listeners see a complete
                                // session.
                                SubscribeManager.SubscribeChat(owner, "scp_session");
                                LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);
                                context.RaiseLoggedIn();

                                // A 1.5-second pause before the refresh event and the subclass
                                // action run.
                                Thread.Sleep(1500);
                                _command.Excecuted(this, new CommandExecutedEventArgs { NeedRefresh = true });
                                this.InternalExecute(owner);
                            }
                            else if (code == ResponseCode.SERVICECODE_ERROR.ToString())
                            {
                                // needRetry is set before the synchronous Invoke, and the dialog
                                // code may clear it. Its final value is therefore settled before
                                // the while test runs.
                                needRetry = true;
                                owner.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (ScpMessageBox.Show(owner, ResponseCode.SERVICECODE_ERROR.Msg, Application.Current.TryFindResource("Warning") as String, ScpMessageButtonType.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
                                    {
                                        // After the service-code window closes, the loop
                                        // authorizes again and re-reads ServiceCode from the shell
                                        // config.
                                        CustomerLicenseInfo.ShowServiceCodeInputWindow(null);
                                    }
                                    else
                                    {
                                        // Cancel ends the loop with no further message.
                                        needRetry = false;
                                    }
                                }));
                            }
                            else if (code == ResponseCode.User_Not_Found.ToString())
                            {
                                #region 未被ERP註冊過
                                // The user is unknown to the ERP side, so the registration window
                                // must run. logBin and customerCode are stashed in application
                                // properties for later steps; ErpUserLogin with isAutoLogin false
                                // reads "logBin" from here. Each key is removed before Add because
                                // Add throws on a key that already exists.
                                if (Application.Current.Properties.Contains("logBin"))
                                {
                                    Application.Current.Properties.Remove("logBin");
                                }
                                Application.Current.Properties.Add("logBin", logBin);

                                if (Application.Current.Properties.Contains("customerCode"))
                                {
                                    Application.Current.Properties.Remove("customerCode");
                                }
                                Application.Current.Properties.Add("customerCode", authorizeResult.CustomerCode);

                                // Both license keys are cleared first, so values from an earlier
                                // attempt cannot survive when this response has no duplicate.
                                if (Application.Current.Properties.Contains("LicenseDuplicated"))
                                {
                                    Application.Current.Properties.Remove("LicenseDuplicated");
                                }
                                if (Application.Current.Properties.Contains("CustomerLicenseInfo"))
                                {
                                    Application.Current.Properties.Remove("CustomerLicenseInfo");
                                }
                                // Only a duplicated license stores the two keys. Data is then
                                // parsed as a JSON list of CustomerLicenseInfo entries.
                                if (authorizeResult.LicenseDuplicated)
                                {
                                    Application.Current.Properties.Add("LicenseDuplicated", true);
                                    Application.Current.Properties.Add("CustomerLicenseInfo", JsonHelper.DeserializeJsonToList<CustomerLicenseInfo>(authorizeResult.Data));
                                }

                                // Same 1.5-second pause as the success path, then the registration
                                // window opens modally on the UI thread and a refresh is requested
                                // after it closes.
                                Thread.Sleep(1500);
                                owner.Dispatcher.Invoke(new Action(() =>
                                {
                                    ERPUserRegisterWindow registerWindow = new ERPUserRegisterWindow();
                                    registerWindow.ShowDialog();
                                    _command.Excecuted(this, new CommandExecutedEventArgs { NeedRefresh = true });
                                }));
                                #endregion
                            }
                            else
                            {
                                // Any other code: a flagged message is shown with the
                                // ContinueCancel buttons. When the code forbids continuing the
                                // method returns, and otherwise the loop simply ends.
                                if (showMessage)
                                {
                                    owner.Dispatcher.Invoke(new Action(() =>
                                    {
                                        ScpMessageBox.Show(message, title, ScpMessageButtonType.ContinueCancelBtn, msgImage, null, true);
                                    }));
                                    if (isContinue == false)
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    // The server's own error text is copied to a local before it
                                    // is used in the UI closure, for codes that carry no message
                                    // to show.
                                    var errMsg = authorizeResult.ErrMsg;
                                    owner.Dispatcher.Invoke(new Action(() =>
                                    {
                                        ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                                    }));
                                }

                            }
                        }
                    } while (needRetry);
                }
            }
        }

        /// <summary>
        /// WEB端queryString啟動服務
        /// </summary>
        public void WebCommandExecute(Command _command, EventHandler<TaskCallBackEventArgs> TaskCompleted = null, Window owner = null)
        {
            // _command and TaskCompleted are unused. The web path only waits two seconds and then
            // runs the subclass action on the calling thread, with no authorization step.
            Thread.Sleep(2000);
            this.InternalExecute(owner);
        }

        /// <summary>
        /// 微信登入
        /// </summary>
        public void WeChatManualAuthorize(string openId, Window owner = null)
        {
            // Authorizes manually by openId and, on success, sets up a WechatMP session and stores
            // auto-login data for it. The response handler below follows the same shape as every
            // login handler in this class: duplicate-login wording, optional popup, IsContinue
            // check, then session setup. That handler and the error handler report failure only
            // through MessagePopupRequired.
            IWechatAuthorizeService service = new WechatAuthorizeService();
            AsyncRequestExecuter<WechatAuthorizeResponse> asyncRequestExecuter = new AsyncRequestExecuter<WechatAuthorizeResponse>();
            asyncRequestExecuter.ConfigureRequest(service.ManualAuthorize(openId))
            .UseResponseHander(response =>
            {
                // A null response (no body) counts as a failed login, with no session changes.
                if (response != null)
                {
                    string message = string.Empty;

                    ResponseCode responseCode;
                    var code = response.Code;
                    string data = response.Data;

                    //處理資料
                    if (ResponseCode.TryFindResponseCode(code, out responseCode))
                    {
                        // SUCCESS with non-empty Data selects the duplicate-login template;
                        // HaveOtherDataInfo then places the other devices into it.
                        if (code == ResponseCode.SUCCESS.ToString()
                            && !string.IsNullOrWhiteSpace(data))
                        {
                            message = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                        }
                        else
                        {
                            message = responseCode.Msg;
                        }

                        bool showMessage = responseCode.NeedShowMessage;

                        showMessage |= HaveOtherDataInfo(data, ref message);

                        if (showMessage)
                        {
                            if (this.MessagePopupRequired != null)
                            {
                                this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, message));
                            }
                        }

                        // A known code that forbids continuing stops here, after any popup and
                        // before the session is touched.
                        if (responseCode.IsContinue == false)
                        {
                            return;
                        }
                    }
                    var userId = response.UserId;
                    long tempEid = response.Eid;
                    long tempSid = response.Sid;
                    //初始化登入使用者資料
                    InitLoginUserInfo(EnumUserType.WechatMP, response.AccessToken, userId, response.CustomerCode, tempEid, tempSid);
                    ApplicationContext context = ApplicationContext.Current;
                    //紀錄登入
                    RecordLogWriteHelper.AddLoginLog(EnumUserType.WechatMP, userId, LOG_NAME);
                    //寫入是否自動登入
                    IShellConfigService shellConfigService = ShellConfigSrv;
                    // The per-user config always records auto-login for this path, along with the
                    // token and openId.
                    var shellConfig = shellConfigService.Read(userId);
                    shellConfig.IsAutoLogin = true;
                    shellConfig.AccessToken = response.AccessToken;
                    shellConfig.OpenId = openId;
                    // UserBasicInfo may be unset when the user request failed without an
                    // exception, so a null check falls back to a null nickname.
                    shellConfig.NickName = context.UserBasicInfo == null ? null : context.UserBasicInfo.NickName;
                    shellConfig.LastLoginUserId = userId;
                    shellConfig.Eid = tempEid;
                    shellConfig.Sid = tempSid;

                    var installConnectArea = shellConfig.ConnectArea;
                    // Same defaults as in the ERP flow: registry InstallArea only if ConnectArea
                    // is empty, and culture name only if Language is empty.
                    if (string.IsNullOrWhiteSpace(installConnectArea))
                    {
                        shellConfig.ConnectArea = installConnectArea = GetInstallInfo("InstallArea");
                    }

                    if (string.IsNullOrWhiteSpace(shellConfig.Language))
                    {
                        shellConfig.Language = Thread.CurrentThread.CurrentCulture.Name;
                    }

                    shellConfig.ServiceRegion = context.ServiceRegion;

                    shellConfigService.Write(shellConfig, userId);

                    // The context is persisted after the config write, and chat subscription,
                    // login record and LoggedIn follow in that order.
                    context.PersistUserSession();
                    SubscribeManager.SubscribeChat(owner, "scp_session");
                    LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);
                    context.RaiseLoggedIn();

                    // The registration coupon query runs only when this command is flagged
                    // IsRegister.
                    if (this.IsRegister)
                    {
                        GetRegisterCouponInfo(owner);
                    }

                    if (ModuleNavigateRequired != null)
                    {
                        // The forced Profile refresh is scheduled through WindowTask.Delay with
                        // 2000 rather than raised at once.
                        WindowTask.Delay(() =>
                        {
                            ModuleNavigateRequired(owner, new ModuleNavigateEventArgs()
                            {
                                ModuleName = "Profile",
                                NeedForceRefresh = true
                            });
                        }, 2000);
                    }
                }
                else
                {
                    if (this.MessagePopupRequired != null)
                    {
                        this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                    }
                }
            })
            .Error((response)
                      =>
            {
                // The transport error handler shows the same generic LoginFailed popup as an empty
                // response.
                if (this.MessagePopupRequired != null)
                {
                    this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                }
            }).Execute();
        }

        /// <summary>
        /// 微信登入
        /// </summary>
        public void WeChatUserLogin(bool isAutoLogin, string token, string openId, Window owner = null)
        {
            // Authorizes with a stored token and openId. Only a non-automatic login (isAutoLogin
            // false) writes a register record and saves openId, auto-login, Eid and Sid. An
            // automatic login reuses the saved config as it is and skips the ConnectArea and
            // Language defaults.
            IWechatAuthorizeService service = new WechatAuthorizeService();
            AsyncRequestExecuter<WechatAuthorizeResponse> asyncRequestExecuter = new AsyncRequestExecuter<WechatAuthorizeResponse>();
            asyncRequestExecuter.ConfigureRequest(service.AutoAuthorize(token, openId))
            .UseResponseHander(response =>
            {
                if (response != null)
                {
                    string message = string.Empty;

                    ResponseCode responseCode;
                    var code = response.Code;
                    string data = response.Data;

                    //處理資料
                    if (ResponseCode.TryFindResponseCode(code, out responseCode))
                    {
                        if (code == ResponseCode.SUCCESS.ToString()
                            && !string.IsNullOrWhiteSpace(data))
                        {
                            message = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                        }
                        else
                        {
                            message = responseCode.Msg;
                        }

                        bool showMessage = responseCode.NeedShowMessage;

                        showMessage |= HaveOtherDataInfo(data, ref message);

                        if (showMessage)
                        {
                            if (this.MessagePopupRequired != null)
                            {
                                this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, message));
                            }
                        }

                        // Stops after the optional popup when the code does not allow continuing;
                        // no session state has changed yet.
                        if (responseCode.IsContinue == false)
                        {
                            return;
                        }
                    }
                    var userId = response.UserId;

                    long tempEid = response.Eid;
                    long tempSid = response.Sid;
                    //初始化登入使用者資料
                    InitLoginUserInfo(EnumUserType.WechatMP, response.AccessToken, userId, response.CustomerCode, tempEid, tempSid);
                    ApplicationContext context = ApplicationContext.Current;

                    // isAutoLogin true means the config already holds these values from an earlier
                    // login, so nothing is rewritten.
                    if (!isAutoLogin)
                    {
                        RecordLogWriteHelper.AddRegisterLog(EnumUserType.WechatMP, userId, LOG_NAME);
                        //寫入是否自動登入
                        IShellConfigService shellConfigService = ShellConfigSrv;
                        var shellConfig = shellConfigService.Read(userId);
                        shellConfig.IsAutoLogin = true;
                        shellConfig.OpenId = openId;
                        shellConfig.LastLoginUserId = userId;
                        shellConfig.Eid = tempEid;
                        shellConfig.Sid = tempSid;

                        shellConfigService.Write(shellConfig, userId);

                        // The session is persisted only on this first-login branch;
                        // InitLoginUserInfo has already persisted it once for both branches.
                        context.PersistUserSession();
                    }
                    SubscribeManager.SubscribeChat(owner, "scp_session");
                    LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);
                    context.RaiseLoggedIn();
                    
                    if (ModuleNavigateRequired != null)
                    {
                        // The Profile refresh is scheduled with 2000 and the coupon prompt below
                        // with 2500, which orders them in the same way in every login flow.
                        WindowTask.Delay(() =>
                        {
                            ModuleNavigateRequired(owner, new ModuleNavigateEventArgs()
                            {
                                ModuleName = "Profile",
                                NeedForceRefresh = true
                            });
                        }, 2000);
                    }
                        
                    if (CouponLoginRequired != null)
                    {
                        WindowTask.Delay(() =>
                        {
                            // The coupon prompt is raised whenever a handler is attached; this
                            // overload does not check IsRegister.
                            CouponLoginRequired(owner, new EventArgs());
                        }, 2500);
                    }
                }
                else
                {
                    if (this.MessagePopupRequired != null)
                    {
                        this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                    }
                }
            })
            .Error((response)
                      =>
            {
                if (this.MessagePopupRequired != null)
                {
                    this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                }
            }).Execute();
        }

        /// <summary>
        /// ERP本机登入
        /// </summary>
        public void ErpUserLogin(bool isAutoLogin, string token, string erpUserName, string accountSet, string licenseKeySeed, string licenseCode, string licenseKey, string productType, string serviceCode, Window owner = null)
        {
            // Authorizes an ERP user with explicit license data while a Spinner owned by owner is
            // attached to the request. A first login (isAutoLogin false) fills the user's config
            // from the LogBin that ErpCommandExecute stored in
            // Application.Current.Properties["logBin"], so that entry is expected to be there
            // before this overload runs.
            var spinner = new Spinner();
            spinner.Owner = owner;
            IERPAuthorizeService service = new ERPAuthorizeService();
            AsyncRequestExecuter<AuthorizeResponse> asyncRequestExecuter = new AsyncRequestExecuter<AuthorizeResponse>();
            asyncRequestExecuter.UseSpinner(spinner);
            asyncRequestExecuter.ConfigureRequest(service.Authorize(token, erpUserName, accountSet, licenseKeySeed, licenseCode, licenseKey, productType, serviceCode))
            .UseResponseHander(response =>
            {
                if (response != null)
                {
                    var code = response.Code;
                    string message = string.Empty;

                    ResponseCode responseCode;
                    string data = response.Data;

                    //處理資料
                    if (ResponseCode.TryFindResponseCode(code, out responseCode))
                    {
                        if (code == ResponseCode.SUCCESS.ToString()
                            && !string.IsNullOrWhiteSpace(data))
                        {
                            message = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                        }
                        else
                        {
                            message = responseCode.Msg;
                        }

                        bool showMessage = responseCode.NeedShowMessage;

                        showMessage |= HaveOtherDataInfo(data, ref message);

                        if (showMessage)
                        {
                            if (this.MessagePopupRequired != null)
                            {
                                this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, message));
                            }
                        }

                        // Stops before the session is touched when the matched code does not allow
                        // continuing.
                        if (responseCode.IsContinue == false)
                        {
                            return;
                        }
                    }
                    var userId = response.UserId;

                    long tempEid = response.Eid;
                    long tempSid = response.Sid;
                    ApplicationContext context = ApplicationContext.Current;

                    //初始化登入使用者資料
                    InitLoginUserInfo(EnumUserType.ERP, response.AccessToken, userId, response.CustomerCode, tempEid, tempSid);

                    // Only a first login copies login.bin data into the config. Automatic logins
                    // keep what is already saved.
                    if (!isAutoLogin)
                    {
                        //第一次使用ERP登入，注册登入信息
                        RecordLogWriteHelper.AddRegisterLog(EnumUserType.ERP, userId, LOG_NAME);
                        IShellConfigService shellConfigService = ShellConfigSrv;
                        var shellConfig = shellConfigService.Read(userId);
                        // The LogBin is read from the application properties, not from disk. The
                        // earlier User_Not_Found branch put it there just before opening the
                        // register window.
                        LogBin currentLogBin = Application.Current.Properties["logBin"] as LogBin;
                        shellConfig.AccessToken = context.AccessToken;
                        shellConfig.AccountSet = currentLogBin.AccountSet;
                        shellConfig.ERPUserName = currentLogBin.User;
                        shellConfig.IsAutoLogin = currentLogBin.IsAutologin;
                        shellConfig.LicenseCode = currentLogBin.LicenseCode;
                        shellConfig.LicenseKey = currentLogBin.LicenseKey;
                        shellConfig.LicenseKeySeed = currentLogBin.LicenseKeySeed;
                        shellConfig.UserType = currentLogBin.Source;    //ERP登入才寫入，WEB登入不寫入
                        shellConfig.ProductVersion = currentLogBin.ProductVersion;  //ERP登入才寫入，WEB登入不寫入
                        shellConfig.ProductFolder = currentLogBin.ProductFolder;    //ERP登入才寫入，WEB登入不寫入
                        shellConfig.NickName = currentLogBin.Name;
                        shellConfig.Telephone = currentLogBin.Telephone;
                        shellConfig.Email = currentLogBin.Email;
                        // ServiceCode comes from the authorize response and replaces the one
                        // GetCustomerBasicInfo stored moments earlier.
                        shellConfig.ServiceCode = response.ServiceCode;
                        shellConfig.Eid = tempEid;
                        shellConfig.Sid = tempSid;
                        shellConfig.LastLoginUserId = userId;

                        var installConnectArea = shellConfig.ConnectArea;
                        // ConnectArea and Language are defaulted only when empty, matching the
                        // other first-login paths.
                        if (string.IsNullOrWhiteSpace(installConnectArea))
                        {
                            shellConfig.ConnectArea = installConnectArea = GetInstallInfo("InstallArea");
                        }

                        if (string.IsNullOrWhiteSpace(shellConfig.Language))
                        {
                            shellConfig.Language = Thread.CurrentThread.CurrentCulture.Name;
                        }

                        shellConfig.ServiceRegion = context.ServiceRegion;

                        shellConfigService.Write(shellConfig, userId);

                        context.PersistUserSession();
                    }
                    SubscribeManager.SubscribeChat(owner, "scp_session");
                    LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);
                    context.RaiseLoggedIn();
                    // Coupon lookup only for registration commands. The login coupon prompt below
                    // is raised whenever a handler is attached.
                    if (this.IsRegister)
                    {
                        GetRegisterCouponInfo(owner);
                    }

                    if (ModuleNavigateRequired != null)
                    {
                        WindowTask.Delay(() =>
                        {
                            ModuleNavigateRequired(owner, new ModuleNavigateEventArgs()
                            {
                                ModuleName = "Profile",
                                NeedForceRefresh = true
                            });
                        }, 2000);
                    }

                    if (CouponLoginRequired != null)
                    {
                        WindowTask.Delay(() =>
                        {
                            CouponLoginRequired(owner, new EventArgs());
                        }, 2500);
                    }
                }
                else
                {
                    if (this.MessagePopupRequired != null)
                    {
                        this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                    }
                }
            })
            .Error((response)
                      =>
            {
                if (this.MessagePopupRequired != null)
                {
                    this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                }
            }).Execute();
        }

        /// <summary>
        /// E-Service用户登入
        /// </summary>
        public void EServiceUserLogin(bool isAutoLogin, string token, string eServiceUserName, string eServicePassword, string serviceCode, Window owner = null)
        {
            // Authorizes an E-Service account through AuthorizeNewLock. The argument order differs
            // from this method's parameters: token, user name, service code, then password. A
            // first login reads the register form from
            // Application.Current.Properties["eServiceUserRegisterRequest"], and the
            // "isFirstRegister" flag there triggers a one-time IAM check.
            IEServiceAuthorizeService service = new EServiceAuthorizeService();
            AsyncRequestExecuter<AuthorizeResponse> asyncRequestExecuter = new AsyncRequestExecuter<AuthorizeResponse>();
            asyncRequestExecuter.ConfigureRequest(service.AuthorizeNewLock(token, eServiceUserName, serviceCode, eServicePassword))
            .UseResponseHander(response =>
            {
                if (response != null)
                {
                    string message = string.Empty;

                    ResponseCode responseCode;
                    var code = response.Code;
                    string data = response.Data;

                    //處理資料
                    if (ResponseCode.TryFindResponseCode(code, out responseCode))
                    {
                        if (code == ResponseCode.SUCCESS.ToString()
                            && !string.IsNullOrWhiteSpace(data))
                        {
                            message = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                        }
                        else
                        {
                            message = responseCode.Msg;
                        }

                        bool showMessage = responseCode.NeedShowMessage;

                        showMessage |= HaveOtherDataInfo(data, ref message);

                        if (showMessage)
                        {
                            if (this.MessagePopupRequired != null)
                            {
                                this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, message));
                            }
                        }

                        if (responseCode.IsContinue == false)
                        {
                            // Leaves before the IAM check and before any session change when the
                            // code does not allow continuing.
                            return;
                        }
                    }

                    var properties = Application.Current.Properties;
                    var userId = response.UserId;

                    long tempEid = response.Eid;
                    long tempSid = response.Sid;
                    // The flag is consumed at this point, so the IAM check runs only once per
                    // registration even if the user logs in again later.
                    if (properties.Contains("isFirstRegister"))
                    {
                        IamCheckApi(userId);
                        properties.Remove("isFirstRegister");
                    }
                    //初始化登入使用者資料
                    InitLoginUserInfo(EnumUserType.EService, response.AccessToken, userId, response.CustomerCode, tempEid, tempSid);
                    ApplicationContext context = ApplicationContext.Current;
                    if (!isAutoLogin)
                    {
                        // The register request is read only on first login. Its fields, not the
                        // method's parameters, supply product type, nickname, phone, mail and the
                        // stored password.
                        var eServiceUserRegisterRequest = properties["eServiceUserRegisterRequest"] as EServiceUserRegisterRequest;
                        IShellConfigService shellConfigService = ShellConfigSrv;
                        var shellConfig = shellConfigService.Read(userId);
                        //第一次使用ERP登入，注册登入信息
                        RecordLogWriteHelper.AddRegisterLog(EnumUserType.EService, userId, LOG_NAME);
                        shellConfig.ProductType = eServiceUserRegisterRequest.ProductCategory;
                        shellConfig.EServiceUserName = eServiceUserName;
                        shellConfig.AccessToken = context.AccessToken;
                        shellConfig.UserType = EnumUserType.EService.ToString();
                        shellConfig.NickName = eServiceUserRegisterRequest.NickName;
                        shellConfig.Telephone = eServiceUserRegisterRequest.Telephone;
                        shellConfig.Email = eServiceUserRegisterRequest.Mail;
                        // The stored password is the register request's password passed through
                        // DESEncrypt.Encrypt, not the eServicePassword argument.
                        shellConfig.EServiceUserPwd = DESEncrypt.Encrypt(eServiceUserRegisterRequest.Password);
                        // The service code saved here is the method argument. The customer service
                        // code that GetCustomerBasicInfo wrote earlier is overwritten.
                        shellConfig.ServiceCode = serviceCode;
                        shellConfig.Eid = tempEid;
                        shellConfig.Sid = tempSid;
                        shellConfig.LastLoginUserId = userId;

                        var installConnectArea = shellConfig.ConnectArea;
                        if (string.IsNullOrWhiteSpace(installConnectArea))
                        {
                            shellConfig.ConnectArea = installConnectArea = GetInstallInfo("InstallArea");
                        }

                        if (string.IsNullOrWhiteSpace(shellConfig.Language))
                        {
                            shellConfig.Language = Thread.CurrentThread.CurrentCulture.Name;
                        }

                        shellConfig.ServiceRegion = context.ServiceRegion;

                        shellConfigService.Write(shellConfig, userId);

                        context.PersistUserSession();
                    }
                    SubscribeManager.SubscribeChat(owner, "scp_session");
                    LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);
                    context.RaiseLoggedIn();

                    if (this.IsRegister)
                    {
                        // Registration coupons are fetched only for the service regions TW and CN,
                        // compared exactly and case-sensitively against the context's region.
                        if ("TW".Equals(context.ServiceRegion) || "CN".Equals(context.ServiceRegion))
                        {
                            GetRegisterCouponInfo(owner);
                        }
                    }

                    if (ModuleNavigateRequired != null)
                    {
                        WindowTask.Delay(() =>
                        {
                            ModuleNavigateRequired(owner, new ModuleNavigateEventArgs()
                            {
                                ModuleName = "Profile",
                                NeedForceRefresh = true
                            });
                        },2000);

                    }

                    // The login coupon prompt is also limited to TW and CN, unlike the ERP and
                    // ES-Cloud flows, which raise it for every region.
                    if (CouponLoginRequired != null && ("TW".Equals(context.ServiceRegion) || "CN".Equals(context.ServiceRegion)))
                    {
                        WindowTask.Delay(() =>
                        {
                           CouponLoginRequired(owner, new EventArgs());
                        },2500);
                    }
                }
                else
                {
                    if (this.MessagePopupRequired != null)
                    {
                        this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                    }
                }
            })
            .Error((response)
                      =>
            {
                if (this.MessagePopupRequired != null)
                {
                    this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                }
            }).Execute();
        }

        /// <summary>
        /// 取得登入使用者註冊折扣
        /// </summary>
        public void GetRegisterCouponInfo(Window owner = null)
        {
            // Looks up the coupons granted at registration and raises CouponRegisterRequired with
            // a count message. The finally handler may then show a trial notice. Context values
            // are captured before the request, so the handlers use the session as it was when the
            // lookup started; cbi is dereferenced right away for the service code.
            ApplicationContext currentContext = ApplicationContext.Current;
            IPromotionService promotionService = new PromotionService();
            // One builder is shared by the response handler and the finally handler; the finally
            // handler clears it before reuse.
            StringBuilder sbMsg = new StringBuilder();
            var cbi = currentContext.CustomerBasicInfo;
            var userId = currentContext.UserId;
            var currentApp = Application.Current;

            AsyncRequestExecuter<CouponNoListResponse> asyncRequestExecuter = new AsyncRequestExecuter<CouponNoListResponse>();
            asyncRequestExecuter.ConfigureRequest(promotionService.GetRegisterCouponNoList(currentContext.AccessToken, userId, cbi.CustomerServiceCode))
            .UseResponseHander(res =>
            {
                if (res == null)
                {
                    LogHelper.ExceptionLog("shell", string.Concat(userId, " get register coupon no list fail, response is empty."), new StackTrace().ToString());
                    return;
                }

                string code = res.Code;
                // Success for this service is the code "200". UpdateUserSettingInfo, by contrast,
                // treats "0" as success.
                if (code != "200")
                {
                    LogHelper.ExceptionLog("shell", string.Concat(userId, " get register coupon no list fail, code is ", code), res.ErrMsg);
                    return;
                }

                var couponNos = res.Coupons;

                int count;
                // count is assigned inside the condition only when the list is non-null. A null or
                // empty list is logged as an operation, not as an error.
                if (couponNos == null || (count = couponNos.Count) == 0)
                {
                    LogHelper.OperationLog("shell", string.Concat(userId, " get register coupon no list, coupons is empty"));
                    return;
                }

                // Without a subscriber there is no one to show the message to, so no text is
                // built.
                if (this.CouponRegisterRequired == null)
                {
                    return;
                }

                // Example: with 3 coupons the message is UserRegisterGetCoupon1 + "3" +
                // UserGetCoupon2. The count is formatted with the invariant culture so digits do
                // not depend on the user's locale.
                sbMsg.Append(currentApp.TryFindResource("UserRegisterGetCoupon1") as string);
                sbMsg.Append(count.ToString(CultureInfo.InvariantCulture));
                sbMsg.Append(currentApp.TryFindResource("UserGetCoupon2") as string);
                this.CouponRegisterRequired(owner, new RegisterCouponEventArgs(currentApp.TryFindResource("GetCoupon") as string, sbMsg.ToString()));

            })
            .Error(res =>
            {
                // A transport error logs the exception text, if any, followed by the raw response
                // content.
                StringBuilder sbErr = new StringBuilder();
                var ex = res.ErrorException;
                if (ex != null)
                {
                    sbErr.AppendLine(ex.ToString());
                }
                sbErr.Append(res.Content);
                LogHelper.ExceptionLog("shell", string.Concat(userId, " get register coupon no list error."), sbErr.ToString());
            })
            .SetFinallyHandler(() =>
            {
                // Runs after either handler. For trial customers it builds a separate message from
                // UserRegisterGetCoupon1, KnowledgeExperience and ExperienceDate.
                if (cbi.IsExperience)
                {
                    // Setting Length to 0 clears the coupon text the response handler may have
                    // appended, so the two messages are not joined together.
                    sbMsg.Length = 0;
                    sbMsg.Append(currentApp.TryFindResource("UserRegisterGetCoupon1") as string);
                    sbMsg.Append(currentApp.TryFindResource("KnowledgeExperience") as string);
                    sbMsg.Append(cbi.ExperienceDate);
                    // Shown through owner.Dispatcher, so this branch needs an owner window.
                    owner.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(sbMsg.ToString(), currentApp.TryFindResource("GetExperienceTitle") as string, ScpMessageButtonType.ContinueCancelBtn, MessageBoxImage.Information, null, false);
                    }));
                }
            }).Execute();
        }

        /// <summary>
        /// Sends the IAM authorization check for a newly registered E-Service user as
        /// fire-and-forget. The login flow does not wait for the result or depend on it.
        /// </summary>
        private void IamCheckApi(string userId)
        {
            IEServiceAuthorizeService service = new EServiceAuthorizeService();
            AsyncRequestExecuter<string> asyncRequestExecuter = new AsyncRequestExecuter<string>();
            asyncRequestExecuter.ConfigureRequest(service.CheckIamAuthorize(userId))
            .UseResponseHander(response =>
            {

                //不影响功能正常使用，Iam请求也不需要提示信息
            })
            .Error((response)
                      =>
            {
                // Failures are only logged, under the Login category, with the response's error
                // message and exception.
                LogHelper.ExceptionLog("Login", response.ErrorMessage, response.ErrorException);
            }).Execute();
        }

        /// <summary>
        /// Es-Cloud用户登入
        /// </summary>
        public void EsCloudUserLogin(bool isAutoLogin, string token, string userName, string password, bool needEncryption, string serviceCode, Window owner = null)
        {
            // Authorizes an ES-Cloud account, where needEncryption is passed on to AuthorizeLock
            // unchanged. A first login reads the register form from
            // Application.Current.Properties["esCloudUserRegisterRequest"]. It also sets
            // context.UserName from that form before the config is written.
            IESCloudAuthorizeService service = new ESCloudAuthorizeService();
            AsyncRequestExecuter<AuthorizeResponse> asyncRequestExecuter = new AsyncRequestExecuter<AuthorizeResponse>();
            asyncRequestExecuter.ConfigureRequest(service.AuthorizeLock(token, userName, password, serviceCode, needEncryption))
            .UseResponseHander(response =>
            {
                if (response != null)
                {
                    string message = string.Empty;

                    ResponseCode responseCode;

                    var code = response.Code;
                    string data = response.Data;

                    //處理資料
                    if (ResponseCode.TryFindResponseCode(code, out responseCode))
                    {
                        if (code == ResponseCode.SUCCESS.ToString()
                            && !string.IsNullOrWhiteSpace(data))
                        {
                            message = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                        }
                        else
                        {
                            message = responseCode.Msg;
                        }

                        bool showMessage = responseCode.NeedShowMessage;

                        showMessage |= HaveOtherDataInfo(data, ref message);

                        if (showMessage)
                        {
                            if (this.MessagePopupRequired != null)
                            {
                                this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, message));
                            }
                        }

                        if (responseCode.IsContinue == false)
                        {
                            // As in the other flows, a code that does not allow continuing ends
                            // here after any popup.
                            return;
                        }
                    }

                    var userId = response.UserId;
                    long tempEid = response.Eid;
                    long tempSid = response.Sid;
                    ApplicationContext context = ApplicationContext.Current;

                    //初始化登入使用者資料
                    InitLoginUserInfo(EnumUserType.ESCloud, response.AccessToken, userId, response.CustomerCode, tempEid, tempSid);
                    if (!isAutoLogin)
                    {
                        var esCloudUserRegisterRequest = Application.Current.Properties["esCloudUserRegisterRequest"] as EsCloudUserRegisterRequest;

                        IShellConfigService shellConfigService = ShellConfigSrv;
                        var shellConfig = shellConfigService.Read(userId);
                        // UserName is set on the context only for a first login; automatic logins
                        // leave it as it was.
                        context.UserName = esCloudUserRegisterRequest.UserName;
                        //第一次使用ERP登入，注册登入信息
                        RecordLogWriteHelper.AddRegisterLog(EnumUserType.ESCloud, userId, LOG_NAME);

                        shellConfig.ProductType = esCloudUserRegisterRequest.ProductCategory;
                        shellConfig.UserName = esCloudUserRegisterRequest.UserName;
                        shellConfig.AccessToken = context.AccessToken;
                        shellConfig.UserType = EnumUserType.ESCloud.ToString();
                        shellConfig.NickName = esCloudUserRegisterRequest.NickName;
                        shellConfig.Telephone = esCloudUserRegisterRequest.Telephone;
                        shellConfig.Email = esCloudUserRegisterRequest.Mail;
                        // ServiceCode is taken from the register request rather than from the
                        // serviceCode argument, and it replaces the value GetCustomerBasicInfo
                        // just saved.
                        shellConfig.ServiceCode = esCloudUserRegisterRequest.ServiceCode;
                        shellConfig.Eid = tempEid;
                        shellConfig.Sid = tempSid;
                        shellConfig.LastLoginUserId = userId;

                        var installConnectArea = shellConfig.ConnectArea;
                        if (string.IsNullOrWhiteSpace(installConnectArea))
                        {
                            shellConfig.ConnectArea = installConnectArea = GetInstallInfo("InstallArea");
                        }

                        if (string.IsNullOrWhiteSpace(shellConfig.Language))
                        {
                            shellConfig.Language = Thread.CurrentThread.CurrentCulture.Name;
                        }

                        shellConfig.ServiceRegion = context.ServiceRegion;

                        shellConfigService.Write(shellConfig, userId);

                        context.PersistUserSession();
                    }
                    SubscribeManager.SubscribeChat(owner, "scp_session");
                    LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);
                    context.RaiseLoggedIn();
                    if (this.IsRegister)
                    {
                        GetRegisterCouponInfo(owner);
                    }

                    // Profile refresh at 2000, then the coupon prompt at 2500; neither is limited
                    // by region in this flow.
                    if (ModuleNavigateRequired != null)
                    {
                        WindowTask.Delay(() =>
                        {
                            ModuleNavigateRequired(owner, new ModuleNavigateEventArgs()
                            {
                                ModuleName = "Profile",
                                NeedForceRefresh = true
                            });
                        },2000);
                    }

                    if (CouponLoginRequired != null)
                    {
                        WindowTask.Delay(() =>
                        {
                            CouponLoginRequired(owner, new EventArgs());
                        },2500);
                    }
                }
                else
                {
                    if (this.MessagePopupRequired != null)
                    {
                        this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                    }
                }
            })
            .Error((response)
                      =>
            {
                if (this.MessagePopupRequired != null)
                {
                    this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                }
            }).Execute();
        }

        /// <summary>
        /// 初始化登入者資料
        /// </summary>
        /// <param name="userType">使用者類型</param>
        /// <param name="token">使用者Token</param>
        /// <param name="userId">UserId</param>
        /// <param name="customerCode">客戶編號</param>
        /// <param name="eid">環境Id</param>
        public void InitLoginUserInfo(EnumUserType userType, string token, string userId, string customerCode, long eid, long sid)
        {
            // Central session setup used by every login flow. The order matters. Token, customer
            // code, user id, Eid and Sid go into the context first, because GetCustomerBasicInfo
            // reads the token and user id from ApplicationContext.Current rather than from its
            // arguments. Each of the three lookups below blocks for up to five seconds.
            RecordLogWriteHelper.AddLoginLog(userType, userId, LOG_NAME);
            ApplicationContext currentContext = ApplicationContext.Current;
            currentContext.AccessToken = token;
            currentContext.CustomerCode = customerCode;
            currentContext.UserId = userId;
            currentContext.Eid = eid;
            currentContext.Sid = sid;
            // User info must be loaded before the login flows read context.UserBasicInfo for the
            // nickname.
            GetUserBasicInfo(token, userId);
            GetCustomerBasicInfo(token, userId);//需要客戶編號、userId、AccessToken，取得認證是否過期
            // cbi can still be null when the customer request completes with no data. In that case
            // the product login record is skipped.
            var cbi = currentContext.CustomerBasicInfo;
            if (cbi != null)
            {
                //紀錄登入
                RecordLogWriteHelper.AddLoginLog(cbi.ProductInfo.ProductCode.ToString(), userId, LOG_NAME);
            }

            // Modules are loaded after customer info, and their failure leaves an empty list
            // rather than aborting the login.
            GetUserModules(token, userId);

            // A different user than last time resets LastLoginUserId in both config and context,
            // and adopts that user's saved language when one exists. The same user keeps the
            // current context language.
            if (currentContext.LastLoginUserId != userId)
            {
                //清空上一个用户缓存的产品模块信息
                IShellConfigService shellConfigService = ShellConfigSrv;
                var shellConfig = shellConfigService.Read(userId);
                shellConfig.LastLoginUserId = userId;
                shellConfigService.Write(shellConfig, userId);
                currentContext.LastLoginUserId = userId;

                var language = shellConfig.Language;

                if (!string.IsNullOrWhiteSpace(language))
                {
                    currentContext.Language = language;
                }
            }
            // Sends the context's language, region and time zone to the server before the session
            // is persisted. The request runs through Execute() and its outcome is only logged.
            UpdateUserSettingInfo(currentContext);
            currentContext.PersistUserSession();
        }

        /// <summary>
        /// 取得使用者基本資料
        /// </summary>
        /// <param name="token">access token</param>
        /// <param name="userId">userId</param>
        public void GetUserBasicInfo(string token, string userId)
        {
            // Fetches the user's profile into context.UserBasicInfo. On a timeout or an empty
            // response the previous value is left in place. A faulted request makes Wait throw, so
            // the catch installs an empty UserBasicInfo instead.
            IUserService userService = new UserService();
            try
            {
                Task<IRestResponse<UserInfoGetResponse>> userTask = userService.GetUserInfoByUserId(token, userId);
                // A five-second cap. Unlike the customer lookup there is no IsCompleted check, so
                // reading Result after a timeout waits until the request ends.
                userTask.Wait(5000);
                if (userTask.Exception == null && userTask.Result != null && userTask.Result.Data != null)
                {
                    ApplicationContext.Current.UserBasicInfo = userTask.Result.Data.UserBasicInfo;
                }
            }
            catch (Exception ex)
            {
                ApplicationContext.Current.UserBasicInfo = new UserBasicInfo();
                LogHelper.ExceptionLog("shell", Application.Current.TryFindResource("GetCustomerBasicInfoERROR") as String, ex);
            }
        }

        /// <summary>
        /// 取得客戶基本資料
        /// </summary>
        public void GetCustomerBasicInfo(string token, string userId)
        {
            // Convenience overload that asks for customer info with an empty product code.
            GetCustomerBasicInfo(token, userId, "");
        }

        /// <summary>
        /// 取得客戶基本資料
        /// </summary>
        public void GetCustomerBasicInfo(string token, string userId, string productCode)
        {
            // The request uses the token and user id held by ApplicationContext.Current and
            // ignores the token argument. The userId argument only selects which config file
            // receives ServiceCode and ProductType.
            ICustomerService customerService = new CustomerService();
            try
            {
                Task<IRestResponse<CustomerInfoGetResponse>> userTask = customerService.GetCustomerInfoByUserId(ApplicationContext.Current.AccessToken, ApplicationContext.Current.UserId, productCode, ApplicationContext.Current.Language);
                userTask.Wait(5000);
                // IsCompleted is checked because Wait(5000) can return while the request is still
                // running. After a timeout nothing is stored and the context keeps its previous
                // customer info.
                if (userTask.IsCompleted && userTask.Exception == null && userTask.Result != null && userTask.Result.Data != null)
                {
                    // Stored before the null check, so a response whose body carries no customer
                    // info clears the context value to null.
                    ApplicationContext.Current.CustomerBasicInfo = userTask.Result.Data.CustomerBasicInfo;

                    if (ApplicationContext.Current.CustomerBasicInfo != null)
                    {
                        IShellConfigService shellConfigService = ShellConfigSrv;
                        var shellConfig = shellConfigService.Read(userId);
                        // The customer service code is persisted for this user. ProductType is
                        // written only when product info is present, and an existing value is kept
                        // otherwise.
                        shellConfig.ServiceCode = ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode;
                        if (ApplicationContext.Current.CustomerBasicInfo.ProductInfo != null)
                        {
                            shellConfig.ProductType = ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCategory;
                        }
                        shellConfigService.Write(shellConfig, userId);
                    }
                }
            }
            catch (Exception ex)
            {
                // A faulted request makes Wait throw. The catch then replaces customer info with
                // an empty object so later reads do not see null.
                ApplicationContext.Current.CustomerBasicInfo = new CustomerBasicInfo();
                LogHelper.ExceptionLog("shell", Application.Current.TryFindResource("GetCustomerBasicInfoERROR") as String, ex);
            }
        }

        /// <summary>
        /// 取得使用者模塊
        /// </summary>
        public void GetUserModules(string token, string userId)
        {
            // Fills context.Modules with the user's module names. Any failure, including a 404, a
            // transport error or an exception, sets an empty list, so a failed lookup looks the
            // same as having no modules.
            IUserService userService = new UserService();
            try
            {
                // The user id comes before the token in this call, the reverse of this method's
                // own parameters.
                Task<IRestResponse<List<string>>> userTask = userService.GetModules(userId, token);
                userTask.Wait(5000);
                // Data is stored as it is on success; a 404 counts as failure even though it is
                // not an exception.
                if (userTask.Exception == null && userTask.Result != null && userTask.Result.ErrorException == null && userTask.Result.StatusCode != System.Net.HttpStatusCode.NotFound)
                {
                    var modules = userTask.Result.Data;
                    ApplicationContext.Current.Modules = modules;
                }
                else
                {
                    ApplicationContext.Current.Modules = new List<string>();
                }
            }
            catch (Exception ex)
            {
                ApplicationContext.Current.Modules = new List<string>();
                LogHelper.ExceptionLog("shell", Application.Current.TryFindResource("GetUserModulesERROR") as String, ex);
            }
        }

        /// <summary>
        /// 處理other訊息
        /// </summary>
        protected bool HaveOtherDataInfo(string data, ref string message)
        {
            // Builds the list of other devices already logged in and puts it into message. data is
            // expected to be JSON for OtherResponseData. Entries that are blank or equal to this
            // machine's DeviceId are skipped, and the method returns true only when at least one
            // entry remains, leaving message unchanged otherwise.
            if (string.IsNullOrWhiteSpace(data))
            {
                return false;
            }

            OtherResponseData otherData = null;
            try
            {
                // A parse failure is logged and treated the same as no data.
                otherData = JsonHelper.DeserializeJsonToObject<OtherResponseData>(data, false);
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog("CommandBase", "data descrialize json OtherResponseData fail.", e);
            }
            if (otherData == null)
            {
                return false;
            }

            List<string> loginUsers = otherData.AlreadyLoginUsers;
            if (loginUsers == null || loginUsers.Count <= 0)
            {
                return false;
            }

            StringBuilder sbLoginUsers = new StringBuilder();

            var currentApp = Application.Current;
            var winLoginUser = currentApp.TryFindResource("WindowsLoginUser") as string;
            var mechineName = currentApp.TryFindResource("MechineName") as string;
            var currentDeviceId = ApplicationContext.Current.DeviceId;
            foreach (var loginUser in loginUsers)
            {
                // Entries are compared with the current DeviceId by exact, case-sensitive string
                // equality.
                if (!string.IsNullOrWhiteSpace(loginUser) && !loginUser.Equals(currentDeviceId))
                {
                    sbLoginUsers.Append("「");
                    sbLoginUsers.Append(mechineName);
                    // Each "$" in an entry is replaced with the WindowsLoginUser text. Example:
                    // with MechineName "M", WindowsLoginUser "W" and entries "PC1$" and "PC2", the
                    // list becomes 「MPC1W」,「MPC2」.
                    sbLoginUsers.Append(loginUser.Replace("$", winLoginUser));
                    sbLoginUsers.Append("」,");
                }
            }

            var len = sbLoginUsers.Length;
            if (len > 0)
            {
                // Removes the comma after the last entry. An empty builder means every entry was
                // filtered out, so false is returned.
                sbLoginUsers.Remove(len - 1, 1);
            }
            else
            {
                return false;
            }

            // message is used as a composite format string, and {0} receives the device list. A
            // template without {0} keeps its text as it is.
            message = string.Format(message, sbLoginUsers.ToString());
            return true;
        }

        /// <summary>
        /// Pushes the session's language, service region and time zone for the user to the server
        /// and only logs the outcome. The log line is prepared before sending, for example "update
        /// user:U1 language:zh-TW serviceRegion:TW timeZone:…", and the handlers append the result
        /// to it.
        /// </summary>
        private void UpdateUserSettingInfo(ApplicationContext current)
        {
            string userId = current.UserId;
            string language = current.Language;
            string serviceRegion = current.ServiceRegion;
            string timeZone = current.TimeZoneString;

            string errorMsg = null;
            StringBuilder sbLogContent = new StringBuilder("update user:");
            sbLogContent.Append(userId);
            sbLogContent.Append(" language:");
            sbLogContent.Append(language);
            sbLogContent.Append(" serviceRegion:");
            sbLogContent.Append(serviceRegion);
            sbLogContent.Append(" timeZone:");
            sbLogContent.Append(timeZone);
            AsyncRequestExecuter<SimpleResponse> asyncRequestExecuter = new AsyncRequestExecuter<SimpleResponse>();
            asyncRequestExecuter.ConfigureRequest(UserSrv.UpdateUserSettingInfo(userId, language, serviceRegion, timeZone, current.AccessToken))
            .UseResponseHander(res =>
            {
                if (res == null)
                {
                    sbLogContent.Append(" fail, response is empty.");
                    LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), new StackTrace().ToString());
                    return;
                }

                var code = res.Code;
                // The settings service reports success with "0"; on success nothing is logged.
                if (code != "0")
                {
                    sbLogContent.Append(" fail, code is ");
                    sbLogContent.Append(code);
                    LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), res.ErrMsg);
                    return;
                }

            })
            .Error(response =>
            {
                StringBuilder sbErr = new StringBuilder();
                var ex = response.ErrorException;
                if (ex != null)
                {
                    sbErr.AppendLine(ex.ToString());
                }
                sbErr.Append(response.Content);
                var log = sbLogContent.ToString();
                // The general-error helper may supply a specific reason. Otherwise " error." is
                // appended, so the log line always ends with a reason.
                if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, log))
                {
                    errorMsg = " error.";
                }
                sbLogContent.Append(errorMsg);
                LogHelper.ExceptionLog(LOG_NAME, sbLogContent.ToString(), sbErr.ToString());
            }).Execute();
        }

        /// <summary>
        /// 微信登入
        /// </summary>
        public void WeChatUserLogin(string serviceRegion, string token, string openId, Window owner = null)
        {
            // Authorizes a WechatMP user against an explicit service region. The region and user
            // id are put into the session and persisted before InitLoginUserInfo runs, so its
            // requests already see the new region. Afterwards the region, language and connect
            // area are copied back from the saved config into both the context and the region
            // config.
            IWechatAuthorizeService service = new WechatAuthorizeService();
            AsyncRequestExecuter<WechatAuthorizeResponse> asyncRequestExecuter = new AsyncRequestExecuter<WechatAuthorizeResponse>();
            asyncRequestExecuter.ConfigureRequest(service.AutoAuthorize(token, openId, serviceRegion))
            .UseResponseHander(response =>
            {
                if (response != null)
                {
                    string message = string.Empty;

                    ResponseCode responseCode;
                    var code = response.Code;
                    string data = response.Data;

                    //處理資料
                    if (ResponseCode.TryFindResponseCode(code, out responseCode))
                    {
                        if (code == ResponseCode.SUCCESS.ToString()
                            && !string.IsNullOrWhiteSpace(data))
                        {
                            message = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                        }
                        else
                        {
                            message = responseCode.Msg;
                        }

                        bool showMessage = responseCode.NeedShowMessage;

                        showMessage |= HaveOtherDataInfo(data, ref message);

                        if (showMessage)
                        {
                            if (this.MessagePopupRequired != null)
                            {
                                this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, message));
                            }
                        }

                        if (responseCode.IsContinue == false)
                        {
                            return;
                        }
                    }
                    ApplicationContext context = ApplicationContext.Current;

                    var userId = response.UserId;
                    long tempEid = response.Eid;
                    long tempSid = response.Sid;

                    //切換服务器域
                    context.ServiceRegion = serviceRegion;
                    context.UserId = userId;
                    context.PersistUserSession();

                    //初始化登入使用者資料
                    InitLoginUserInfo(EnumUserType.WechatMP, response.AccessToken, userId, response.CustomerCode, tempEid, tempSid);

                    // Re-reads the current context after InitLoginUserInfo and uses that object
                    // for the steps below.
                    context = ApplicationContext.Current;
                    //寫入是否自動登入
                    IShellConfigService shellConfigService = ShellConfigSrv;
                    var shellConfig = shellConfigService.Read(userId);
                    shellConfig.IsAutoLogin = true;
                    shellConfig.OpenId = openId;
                    // The saved config takes the region given to this method. The context and the
                    // region config then take it from the config.
                    shellConfig.ServiceRegion = serviceRegion;
                    shellConfig.LastLoginUserId = userId;
                    shellConfig.Eid = tempEid;
                    shellConfig.Sid = tempSid;
                    
                    shellConfigService.Write(shellConfig, userId);

                    // The context adopts the saved connect area and language as they are,
                    // including empty values, because this overload applies no registry or culture
                    // defaults.
                    context.ConnectArea = shellConfig.ConnectArea;
                    context.Language = shellConfig.Language;
                    context.ServiceRegion = shellConfig.ServiceRegion;

                    //为满足需求ServiceRegionConfig委托微服务值
                    var serviceRegionConfig = ServiceRegionConfigSrv.Read();
                    // Copies the chosen region into the separate region config file, so the region
                    // config and the user config hold the same value.
                    serviceRegionConfig.ServiceRegion = shellConfig.ServiceRegion;
                    ServiceRegionConfigSrv.Write(serviceRegionConfig);

                    context.PersistUserSession();
                    SubscribeManager.SubscribeChat(owner, "scp_session");
                    LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);
                    context.RaiseLoggedIn();

                    if (ModuleNavigateRequired != null)
                    {
                        WindowTask.Delay(() =>
                        {
                            ModuleNavigateRequired(owner, new ModuleNavigateEventArgs()
                            {
                                ModuleName = "Profile",
                                NeedForceRefresh = true
                            });
                        },2000);
                    }

                    if (CouponLoginRequired != null)
                    {
                        WindowTask.Delay(() =>
                        {
                           CouponLoginRequired(owner, new EventArgs());
                        },2500);
                    }

                }
                else
                {
                    if (this.MessagePopupRequired != null)
                    {
                        this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                    }
                }
            })
            .Error((response)
                      =>
            {
                if (this.MessagePopupRequired != null)
                {
                    this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                }
            }).ExecuteSynch(true);
        }

        /// <summary>
        /// ERP本机登入
        /// </summary>
        public void ErpUserLogin(string serviceRegion, string token, string erpUserName, string accountSet, string licenseKeySeed, string licenseCode, string licenseKey, string productType, string serviceCode, Window owner = null)
        {
            // ERP authorization with a spinner against an explicit service region. There is no
            // register record or login.bin copy here; only the token, service code, region, Eid
            // and Sid are saved to the user's config. The session ordering is the same as in the
            // WechatMP region overload.
            var spinner = new Spinner();
            spinner.Owner = owner;
            IERPAuthorizeService service = new ERPAuthorizeService();
            AsyncRequestExecuter<AuthorizeResponse> asyncRequestExecuter = new AsyncRequestExecuter<AuthorizeResponse>();
            asyncRequestExecuter.UseSpinner(spinner);
            asyncRequestExecuter.ConfigureRequest(service.Authorize(token, erpUserName, accountSet, licenseKeySeed, licenseCode, licenseKey, productType, serviceCode, serviceRegion))
            .UseResponseHander(response =>
            {
                if (response != null)
                {
                    var code = response.Code;
                    string message = string.Empty;

                    ResponseCode responseCode;

                    string data = response.Data;

                    //處理資料
                    if (ResponseCode.TryFindResponseCode(code, out responseCode))
                    {
                        if (code == ResponseCode.SUCCESS.ToString()
                            && !string.IsNullOrWhiteSpace(data))
                        {
                            message = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                        }
                        else
                        {
                            message = responseCode.Msg;
                        }

                        bool showMessage = responseCode.NeedShowMessage;

                        showMessage |= HaveOtherDataInfo(data, ref message);

                        if (showMessage)
                        {
                            if (this.MessagePopupRequired != null)
                            {
                                this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, message));
                            }
                        }

                        if (responseCode.IsContinue == false)
                        {
                            return;
                        }
                    }
                    var userId = response.UserId;
                    long tempEid = response.Eid;
                    long tempSid = response.Sid;
                    ApplicationContext context = ApplicationContext.Current;
                    // The region and user id are set and persisted before InitLoginUserInfo fills
                    // in the token and customer data.
                    context.ServiceRegion = serviceRegion;
                    context.UserId = userId;
                    context.PersistUserSession();
                    //初始化登入使用者資料
                    InitLoginUserInfo(EnumUserType.ERP, response.AccessToken, userId, response.CustomerCode, tempEid, tempSid);
                    context = ApplicationContext.Current;

                    IShellConfigService shellConfigService = ShellConfigSrv;
                    var shellConfig = shellConfigService.Read(userId);
                    shellConfig.AccessToken = context.AccessToken;
                    // The service code comes from the authorize response, replacing the customer
                    // service code GetCustomerBasicInfo saved during InitLoginUserInfo.
                    shellConfig.ServiceCode = response.ServiceCode;
                    shellConfig.ServiceRegion = serviceRegion;
                    shellConfig.LastLoginUserId = userId;
                    shellConfig.Eid = tempEid;
                    shellConfig.Sid = tempSid;

                    shellConfigService.Write(shellConfig, userId);

                    // The context takes its connect area, language and region back from the saved
                    // config. The region is therefore the serviceRegion argument written just
                    // above.
                    context.ConnectArea = shellConfig.ConnectArea;
                    context.Language = shellConfig.Language;
                    context.ServiceRegion = shellConfig.ServiceRegion;

                    //为满足需求ServiceRegionConfig委托微服务值
                    var serviceRegionConfig = ServiceRegionConfigSrv.Read();
                    serviceRegionConfig.ServiceRegion = shellConfig.ServiceRegion;
                    ServiceRegionConfigSrv.Write(serviceRegionConfig);

                    context.PersistUserSession();
                    SubscribeManager.SubscribeChat(owner, "scp_session");
                    LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);
                    context.RaiseLoggedIn();

                    // Registration coupons are queried for any region in this overload. The login
                    // coupon prompt below is not limited by region either.
                    if (this.IsRegister)
                    {
                        GetRegisterCouponInfo(owner);
                    }

                    if (ModuleNavigateRequired != null)
                    {
                        WindowTask.Delay(() =>
                        {
                            ModuleNavigateRequired(owner, new ModuleNavigateEventArgs()
                            {
                                ModuleName = "Profile",
                                NeedForceRefresh = true
                            });
                        },2000);
                    }

                    if (CouponLoginRequired != null)
                    {
                        WindowTask.Delay(() =>
                        {
                            CouponLoginRequired(owner, new EventArgs());
                        },2500);
                    }
                }
                else
                {
                    if (this.MessagePopupRequired != null)
                    {
                        this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                    }
                }
            })
            .Error((response)
                      =>
            {
                if (this.MessagePopupRequired != null)
                {
                    this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                }
            }).ExecuteSynch(true);
        }

        /// <summary>
        /// E-Service用户登入
        /// </summary>
        public void EServiceUserLogin(string serviceRegion, string token, string eServiceUserName, string eServicePassword, string serviceCode, Window owner = null)
        {
            // E-Service authorization against an explicit service region, with the same argument
            // reordering as the isAutoLogin overload. Only the user name, token, user type,
            // service code, Eid and Sid are saved; no register request is read and no IAM check
            // runs here.
            IEServiceAuthorizeService service = new EServiceAuthorizeService();
            AsyncRequestExecuter<AuthorizeResponse> asyncRequestExecuter = new AsyncRequestExecuter<AuthorizeResponse>();
            asyncRequestExecuter.ConfigureRequest(service.AuthorizeNewLock(token, eServiceUserName, serviceCode, eServicePassword, serviceRegion))
            .UseResponseHander(response =>
            {
                if (response != null)
                {
                    string message = string.Empty;

                    ResponseCode responseCode;
                    var code = response.Code;
                    string data = response.Data;

                    //處理資料
                    if (ResponseCode.TryFindResponseCode(code, out responseCode))
                    {
                        if (code == ResponseCode.SUCCESS.ToString()
                            && !string.IsNullOrWhiteSpace(data))
                        {
                            message = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                        }
                        else
                        {
                            message = responseCode.Msg;
                        }

                        bool showMessage = responseCode.NeedShowMessage;

                        showMessage |= HaveOtherDataInfo(data, ref message);

                        if (showMessage)
                        {
                            if (this.MessagePopupRequired != null)
                            {
                                this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, message));
                            }
                        }

                        if (responseCode.IsContinue == false)
                        {
                            return;
                        }
                    }

                    ApplicationContext context = ApplicationContext.Current;
                    var userId = response.UserId;
                    long tempEid = response.Eid;
                    long tempSid = response.Sid;
                    // The region and user id are set and persisted before InitLoginUserInfo, as in
                    // the other region overloads.
                    context.ServiceRegion = serviceRegion;
                    context.UserId = userId;
                    context.PersistUserSession();
                    //初始化登入使用者資料
                    InitLoginUserInfo(EnumUserType.EService, response.AccessToken, userId, response.CustomerCode, tempEid, tempSid);
                    context = ApplicationContext.Current;

                    IShellConfigService shellConfigService = ShellConfigSrv;
                    var shellConfig = shellConfigService.Read(userId);
                    shellConfig.EServiceUserName = eServiceUserName;
                    shellConfig.AccessToken = context.AccessToken;
                    shellConfig.UserType = EnumUserType.EService.ToString();
                    // The serviceCode argument is saved, replacing the value GetCustomerBasicInfo
                    // wrote a moment earlier.
                    shellConfig.ServiceCode = serviceCode;
                    shellConfig.LastLoginUserId = userId;
                    shellConfig.Eid = tempEid;
                    shellConfig.Sid = tempSid;

                    shellConfigService.Write(shellConfig, userId);

                    context.ConnectArea = shellConfig.ConnectArea;
                    context.Language = shellConfig.Language;
                    // The region is read back from the config, which received it from an earlier
                    // save rather than from this method, since this overload never sets
                    // shellConfig.ServiceRegion.
                    context.ServiceRegion = shellConfig.ServiceRegion;

                    //为满足需求ServiceRegionConfig委托微服务值
                    var serviceRegionConfig = ServiceRegionConfigSrv.Read();
                    serviceRegionConfig.ServiceRegion = shellConfig.ServiceRegion;
                    ServiceRegionConfigSrv.Write(serviceRegionConfig);

                    context.PersistUserSession();
                    SubscribeManager.SubscribeChat(owner, "scp_session");
                    LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);
                    context.RaiseLoggedIn();

                    // As in the other E-Service flow, the coupon lookup and the login coupon
                    // prompt are limited to regions TW and CN, checked against the region just
                    // copied into the context.
                    if (this.IsRegister)
                    {
                        if ("TW".Equals(context.ServiceRegion) || "CN".Equals(context.ServiceRegion))
                        {
                            GetRegisterCouponInfo(owner);
                        }
                    }

                    if (ModuleNavigateRequired != null)
                    {
                        WindowTask.Delay(() =>
                        {
                            ModuleNavigateRequired(owner, new ModuleNavigateEventArgs()
                            {
                                ModuleName = "Profile",
                                NeedForceRefresh = true
                            });
                        },2000);
                    }

                    if (CouponLoginRequired != null && ("TW".Equals(context.ServiceRegion) || "CN".Equals(context.ServiceRegion)))
                    {
                        WindowTask.Delay(() =>
                        {
                            CouponLoginRequired(owner, new EventArgs());
                        },2500);
                    }
                }
                else
                {
                    if (this.MessagePopupRequired != null)
                    {
                        this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                    }
                }
            })
            .Error((response)
                      =>
            {
                if (this.MessagePopupRequired != null)
                {
                    this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                }
            }).ExecuteSynch(true);
        }

        /// <summary>
        /// Es-Cloud用户登入
        /// </summary>
        public void EsCloudUserLogin(string serviceRegion, string token, string userName, string password, bool needEncryption, string serviceCode, Window owner = null)
        {
            // ES-Cloud authorization against an explicit service region, with needEncryption
            // passed on unchanged. The saved config gets only the token, user type, Eid and Sid,
            // and the region comes back from the config as in the E-Service region overload.
            IESCloudAuthorizeService service = new ESCloudAuthorizeService();
            AsyncRequestExecuter<AuthorizeResponse> asyncRequestExecuter = new AsyncRequestExecuter<AuthorizeResponse>();
            asyncRequestExecuter.ConfigureRequest(service.AuthorizeLock(token, userName, password, serviceCode, needEncryption, serviceRegion))
                .UseResponseHander(response =>
                {
                    if (response != null)
                    {
                        string message = string.Empty;

                        ResponseCode responseCode;

                        var code = response.Code;
                        string data = response.Data;

                        //處理資料
                        if (ResponseCode.TryFindResponseCode(code, out responseCode))
                        {
                            if (code == ResponseCode.SUCCESS.ToString()
                                && !string.IsNullOrWhiteSpace(data))
                            {
                                message = ResponseCode.USERDUPLICATELOGIN_WARNING.Msg;
                            }
                            else
                            {
                                message = responseCode.Msg;
                            }

                            bool showMessage = responseCode.NeedShowMessage;

                            showMessage |= HaveOtherDataInfo(data, ref message);

                            if (showMessage)
                            {
                                if (this.MessagePopupRequired != null)
                                {
                                    this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, message));
                                }
                            }

                            if (responseCode.IsContinue == false)
                            {
                                return;
                            }
                        }

                        ApplicationContext context = ApplicationContext.Current;
                        var userId = response.UserId;

                        long tempEid = response.Eid;
                        long tempSid = response.Sid;
                        // The session receives the region and user id before the blocking lookups
                        // inside InitLoginUserInfo.
                        context.ServiceRegion = serviceRegion;
                        context.UserId = userId;
                        context.PersistUserSession();

                        //初始化登入使用者資料
                        InitLoginUserInfo(EnumUserType.ESCloud, response.AccessToken, userId, response.CustomerCode, tempEid, tempSid);

                        context = ApplicationContext.Current;

                        IShellConfigService shellConfigService = ShellConfigSrv;
                        var shellConfig = shellConfigService.Read(userId);
                        shellConfig.AccessToken = context.AccessToken;
                        shellConfig.UserType = EnumUserType.ESCloud.ToString();
                        shellConfig.LastLoginUserId = userId;
                        shellConfig.Eid = tempEid;
                        shellConfig.Sid = tempSid;
                        
                        shellConfigService.Write(shellConfig, userId);

                        context.ConnectArea = shellConfig.ConnectArea;
                        context.Language = shellConfig.Language;
                        // shellConfig.ServiceRegion is not set in this overload, so the context
                        // and the region config take whatever region the user's config already
                        // held.
                        context.ServiceRegion = shellConfig.ServiceRegion;

                        //为满足需求ServiceRegionConfig委托微服务值
                        var serviceRegionConfig = ServiceRegionConfigSrv.Read();
                        serviceRegionConfig.ServiceRegion = shellConfig.ServiceRegion;
                        ServiceRegionConfigSrv.Write(serviceRegionConfig);

                        context.PersistUserSession();
                        SubscribeManager.SubscribeChat(owner, "scp_session");
                        LoginLogoutRecordManager.Instance.AddLoginRecord(userId, context.DeviceId);
                        context.RaiseLoggedIn();

                        // Registration coupons and the login coupon prompt are raised for every
                        // region here.
                        if (this.IsRegister)
                        {
                            GetRegisterCouponInfo(owner);
                        }

                        if (ModuleNavigateRequired != null)
                        {
                            WindowTask.Delay(() =>
                            {
                                ModuleNavigateRequired(owner, new ModuleNavigateEventArgs()
                                {
                                    ModuleName = "Profile",
                                    NeedForceRefresh = true
                                });
                            },2000);
                        }

                        if (CouponLoginRequired != null)
                        {
                            WindowTask.Delay(() =>
                            {
                                CouponLoginRequired(owner, new EventArgs());
                            },2500);
                        }
                    }
                    else
                    {
                        if (this.MessagePopupRequired != null)
                        {
                            this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                        }
                    }
                })
            .Error((response)
                      =>
            {
                if (this.MessagePopupRequired != null)
                {
                    this.MessagePopupRequired(owner, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("LoginFailed") as string));
                }
            }).ExecuteSynch(true);
        }

        /// <summary>
        /// 初始化登入者資料, 通過user type 判斷是否直接registerLogReq
        /// </summary>
        /// <param name="userType">使用者類型</param>
        /// <param name="token">使用者Token</param>
        /// <param name="userId">UserId</param>
        /// <param name="customerCode">客戶編號</param>
        public void InitLoginUserInfoByUser(EnumUserType userType, string token, string userId, string customerCode)
        {
            // Variant of InitLoginUserInfo without Eid and Sid. It uses GetCustomerBasicInfoByUser
            // with an empty product code and does not adopt the saved language when the user
            // changes. Context fields are set before the lookups for the same reason as there.
            RecordLogWriteHelper.AddLoginLog(userType, userId, LOG_NAME);
            ApplicationContext currentContext = ApplicationContext.Current;
            currentContext.AccessToken = token;
            currentContext.CustomerCode = customerCode;
            currentContext.UserId = userId;
            GetUserBasicInfo(token, userId);
            GetCustomerBasicInfoByUser(token, userId, "");
            var cbi = currentContext.CustomerBasicInfo;
            // The product login record is written only when customer info was loaded;
            // cbi.ProductInfo is read without a null check.
            if (cbi != null)
            {
                //紀錄登入
                RecordLogWriteHelper.AddLoginLog(cbi.ProductInfo.ProductCode.ToString(), userId, LOG_NAME);
            }

            GetUserModules(token, userId);

            // A changed user updates LastLoginUserId in the config and the context; the context
            // language is kept.
            if (currentContext.LastLoginUserId != userId)
            {
                //清空上一个用户缓存的产品模块信息
                IShellConfigService shellConfigService = ShellConfigSrv;
                var shellConfig = shellConfigService.Read(userId);
                shellConfig.LastLoginUserId = userId;
                shellConfigService.Write(shellConfig, userId);
                currentContext.LastLoginUserId = userId;
            }
            UpdateUserSettingInfo(currentContext);
            currentContext.PersistUserSession();
        }

        /// <summary>
        /// 取得客戶基本資料
        /// </summary>
        public void GetCustomerBasicInfoByUser(string token, string userId, string productCode)
        {
            // Same body as GetCustomerBasicInfo. The request uses the context's token, user id and
            // language, and userId selects the config file to update. A timeout leaves the context
            // as it is, and an exception stores an empty CustomerBasicInfo.
            ICustomerService customerService = new CustomerService();
            try
            {
                Task<IRestResponse<CustomerInfoGetResponse>> userTask = customerService.GetCustomerInfoByUserId(ApplicationContext.Current.AccessToken, ApplicationContext.Current.UserId, productCode, ApplicationContext.Current.Language);
                userTask.Wait(5000);
                // IsCompleted stops a request that is still pending after five seconds from being
                // read and blocking on Result.
                if (userTask.IsCompleted && userTask.Exception == null && userTask.Result != null && userTask.Result.Data != null)
                {
                    ApplicationContext.Current.CustomerBasicInfo = userTask.Result.Data.CustomerBasicInfo;

                    if (ApplicationContext.Current.CustomerBasicInfo != null)
                    {
                        IShellConfigService shellConfigService = ShellConfigSrv;
                        var shellConfig = shellConfigService.Read(userId);
                        shellConfig.ServiceCode = ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode;
                        if (ApplicationContext.Current.CustomerBasicInfo.ProductInfo != null)
                        {
                            shellConfig.ProductType = ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCategory;
                        }
                        shellConfigService.Write(shellConfig, userId);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationContext.Current.CustomerBasicInfo = new CustomerBasicInfo();
                LogHelper.ExceptionLog("shell", Application.Current.TryFindResource("GetCustomerBasicInfoERROR") as String, ex);
            }
        }

        /// <summary>
        /// 取安装到本地的数据信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetInstallInfo(string key)
        {
            // Reads a named value from the install key under HKEY_LOCAL_MACHINE. On a 64-bit OS
            // the Wow6432Node path is used. The result is an empty string when the key or value is
            // missing or any registry call throws, since the catch turns every exception into "".
            try
            {
                string area = "";
                bool is64 = System.Environment.Is64BitOperatingSystem;
                string regField = "SOFTWARE\\RENBELIX\\SCP";
                // On a 64-bit OS the value is looked up under the 32-bit registry view path.
                if (is64)
                {
                    regField = "SOFTWARE\\Wow6432Node\\RENBELIX\\SCP";
                }
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
                // The key is opened read-only.
                Microsoft.Win32.RegistryKey rkSub = rk.OpenSubKey(regField, false);
                if (rkSub != null && rkSub.GetValue(key) != null)
                {
                    // The value is converted with ToString, so a non-string registry value comes
                    // back in its text form.
                    area = rkSub.GetValue(key).ToString();
                }
                rkSub.Close();
                rk.Close();
                return area;
            }
            catch (Exception)
            {
                return "";
            }            
        }
    }
}
