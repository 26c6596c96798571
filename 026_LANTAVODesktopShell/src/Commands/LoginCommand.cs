/*
 * Drives the shell's login flows from stored data. Execute performs an auto login from the default
 * shell configuration. ExecuteBySwitchUser and ExecuteFromSwitchServiceCode log in as a chosen
 * stored user. ExcuteAfterRegister logs in with values read from Application.Current.Properties.
 * Each flow branches on the user type, compared with the EnumUserType names WechatMP, ERP,
 * EService and ESCloud, and calls the matching login helper of the base class, mostly after
 * raising MessagePopupRequired. When a login cannot go ahead, a flow either returns silently or
 * raises SwitchUserByWindow with the configuration it read.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Enums;
using LANTAVO.Desktop.Core.Events;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Services.LogBin;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Authentication;
using SCP.Encryption;

namespace LANTAVO.Desktop.Shell.Commands
{
    class LoginCommand : CommandBase
    {
        public LoginCommand()
        {
            CommandType = "Login";
        }

        public override void Execute(Window owner = null)
        {
            try
            {
                // Read with no user id loads the default configuration; nothing happens at all
                // unless IsAutoLogin is set.
                var config = new ShellConfigService().Read();
                if (config.IsAutoLogin)
                {
                    // UserType is stored as text and compared exactly with the enum member names;
                    // a value matching none of the four leaves Execute without any action.
                    if (config.UserType == EnumUserType.WechatMP.ToString())
                    {
                        // Each user type has its own set of required stored fields; if any of them
                        // is empty, the auto login is abandoned silently, without a popup or
                        // message.
                        if (string.IsNullOrEmpty(config.AccessToken) || string.IsNullOrEmpty(config.OpenId))
                        {
                            return;
                        }

                        MessagePopupRequired(this, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("Logining") as string));
                        WeChatUserLogin(true, config.AccessToken, config.OpenId, owner);
                    }
                    else if (config.UserType == EnumUserType.ERP.ToString())
                    {
                        if (string.IsNullOrEmpty(config.AccessToken) || 
                            string.IsNullOrEmpty(config.ERPUserName) || 
                            string.IsNullOrEmpty(config.AccountSet) || 
                            string.IsNullOrEmpty(config.LicenseCode) || 
                            string.IsNullOrEmpty(config.ProductType))
                        {
                            return;
                        }

                        string accountSet = config.AccountSet;
                        // For K3 products the account set is cleared, so the login helper receives
                        // an empty string instead of the stored value.
                        if (config.ProductType == EnumProductType.K3.ToString())
                        {
                            accountSet = "";
                        }

                        ERPAuthorizeService erpAuthorizeService = new ERPAuthorizeService();
                        MessagePopupRequired(this, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("Logining") as string));
                        ErpUserLogin(true, config.AccessToken, config.ERPUserName, accountSet,
                            config.LicenseKeySeed, config.LicenseCode, config.LicenseKey, config.ProductType, config.ServiceCode, owner);
                    }
                    else if (config.UserType == EnumUserType.EService.ToString())
                    {

                        if (string.IsNullOrEmpty(config.AccessToken) ||
                            string.IsNullOrEmpty(config.EServiceUserName) 
                            || string.IsNullOrWhiteSpace(config.ServiceCode))
                        {
                            return;
                        }

                        MessagePopupRequired(this, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("Logining") as string));

                        // When a registration request is held in the application properties, its
                        // Password is replaced in place by its Base64-decoded form, which changes
                        // the shared object that later readers see.
                        if (Application.Current.Properties["eServiceUserRegisterRequest"] is EServiceUserRegisterRequest request)
                        {
                            request.Password = Base64Helper.DecodeBase64(request.Password);
                        }

                        EServiceUserLogin(true, config.AccessToken, config.EServiceUserName, "", config.ServiceCode, owner);
                    }
                    else if (config.UserType == EnumUserType.ESCloud.ToString())
                    {

                        if (string.IsNullOrEmpty(config.AccessToken) ||
                            string.IsNullOrEmpty(config.UserName) 
                            || string.IsNullOrWhiteSpace(config.ServiceCode))
                        {
                            return;
                        }

                        MessagePopupRequired(this, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("Logining") as string));

                        // The ESCloud branch passes an empty password and relies on the stored
                        // access token.
                        EsCloudUserLogin(true, config.AccessToken, config.UserName, "", true, config.ServiceCode, owner);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under the Shell log name and shown to the user with the
                // message and stack trace; the exception is not rethrown.
                LoggerUtils.Error("Shell", Application.Current.TryFindResource("LoginERROR") as string, ex);
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(ex.Message + ex.StackTrace, System.Windows.MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Asks the user service whether the token is still valid for the given region. The result
        /// is true only when the response arrives within the wait, carries data, and has Code "0"
        /// with Data exactly "true". A timeout, missing data, any other code or value, or an
        /// exception thrown while waiting all give false.
        /// </summary>
        public bool CheckValidToken(string serviceRegion, string token)
        {
            try
            {
                Task<IRestResponse<SimpleResponse>> checkValidTokenTask = new UserService().CheckValidToken(serviceRegion, token);
                // Waits at most 5 seconds. If the task has not finished by then, the token counts
                // as invalid.
                if (!checkValidTokenTask.Wait(5000))
                {
                    return false;
                }
                if ((checkValidTokenTask.Exception == null) && (checkValidTokenTask.Result != null)
                    && (checkValidTokenTask.Result.Data != null))
                {
                    SimpleResponse validResult = checkValidTokenTask.Result.Data;
                    return validResult.Code == "0" && validResult.Data == "true";
                }
                return false;
            }
            catch (Exception ex)
            {
                // A faulted task makes Wait throw, so request failures land here and are logged
                // instead of propagating.
                LogHelper.ExceptionLog("shell", "CheckValidToken failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Logs in as the stored user identified by userId. The token is checked with
        /// CheckValidToken before the user type is examined, so the remote check runs even when the
        /// later field checks abandon the login. With a valid token, the matching login helper is
        /// called with the stored service region. Otherwise SwitchUserByWindow is raised with the
        /// configuration, and the login is left to its handler.
        /// </summary>
        public void ExecuteBySwitchUser(string userId, Window owner = null)
        {
            try
            {
                var config = new ShellConfigService().Read(userId);
                bool checkTokenFlag = CheckValidToken(config.ServiceRegion, config.AccessToken);

                // Built once up front so every user-type branch can hand the same configuration to
                // SwitchUserByWindow.
                var switchUserByWindowArgs = new SwitchUserByWindowArgs()
                {
                    ShellConfig = config
                };
                if (config.UserType == EnumUserType.WechatMP.ToString())
                {
                    // Missing required fields end the switch silently: neither a login nor
                    // SwitchUserByWindow happens.
                    if (string.IsNullOrEmpty(config.AccessToken) || string.IsNullOrEmpty(config.OpenId))
                    {
                        return;
                    }

                    if (checkTokenFlag)
                    {
                        MessagePopupRequired(this, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("Logining") as string));
                        WeChatUserLogin(config.ServiceRegion, config.AccessToken, config.OpenId, owner);
                    }
                    else
                    {
                        SwitchUserByWindow?.Invoke(this, switchUserByWindowArgs);
                    }
                    // Each branch returns, so a UserType matching none of the four names reaches
                    // the end without any action.
                    return;
                }


                if (config.UserType == EnumUserType.ERP.ToString())
                {

                    if (string.IsNullOrEmpty(config.AccessToken) ||
                        string.IsNullOrEmpty(config.ERPUserName) ||
                        string.IsNullOrEmpty(config.AccountSet) ||
                        string.IsNullOrEmpty(config.LicenseCode) ||
                        string.IsNullOrEmpty(config.ProductType))
                    {
                        return;
                    }

                    if (checkTokenFlag)
                    {
                        string accountSet = config.AccountSet;
                        // As in Execute, K3 products log in with an empty account set.
                        if (config.ProductType == EnumProductType.K3.ToString())
                        {
                            accountSet = "";
                        }

                        ERPAuthorizeService erpAuthorizeService = new ERPAuthorizeService();
                        MessagePopupRequired(this, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("Logining") as string));
                        ErpUserLogin(config.ServiceRegion, config.AccessToken, config.ERPUserName, accountSet,
                            config.LicenseKeySeed, config.LicenseCode, config.LicenseKey, config.ProductType, config.ServiceCode, owner);
                    }
                    else
                    {
                        SwitchUserByWindow?.Invoke(this, switchUserByWindowArgs);
                    }
                    return;
                }



                if (config.UserType == EnumUserType.EService.ToString())
                {

                    if (string.IsNullOrEmpty(config.AccessToken) ||
                        string.IsNullOrEmpty(config.EServiceUserName)
                        || string.IsNullOrWhiteSpace(config.ServiceCode))
                    {
                        return;
                    }

                    if (checkTokenFlag)
                    {
                        MessagePopupRequired(this, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("Logining") as string));

                        _ = Application.Current.Properties["eServiceUserRegisterRequest"];

                        EServiceUserLogin(config.ServiceRegion, config.AccessToken, config.EServiceUserName, "", config.ServiceCode, owner);
                    }
                    else
                    {
                        SwitchUserByWindow?.Invoke(this, switchUserByWindowArgs);
                    }
                    return;
                }



                if (config.UserType == EnumUserType.ESCloud.ToString())
                {

                    if (string.IsNullOrEmpty(config.AccessToken) ||
                        string.IsNullOrEmpty(config.UserName)
                        || string.IsNullOrWhiteSpace(config.ServiceCode))
                    {
                        return;
                    }

                    if (checkTokenFlag)
                    {
                        MessagePopupRequired(this, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("Logining") as string));


                        EsCloudUserLogin(config.ServiceRegion, config.AccessToken, config.UserName, "", true, config.ServiceCode, owner);
                    }
                    else
                    {
                        SwitchUserByWindow?.Invoke(this, switchUserByWindowArgs);
                    }
                    return;
                }


            }
            catch (Exception ex)
            {
                LoggerUtils.Error("Shell", Application.Current.TryFindResource("LoginERROR") as string, ex);
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(ex.Message + ex.StackTrace, System.Windows.MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Logs in as the stored user after the service code has changed. When IsRemember is
        /// exactly the string "true", the stored credentials are reused without a token check:
        /// empty access-token strings are passed and stored passwords are Base64-decoded. Otherwise
        /// SwitchUserByWindow is raised with the configuration.
        /// </summary>
        public void ExecuteFromSwitchServiceCode(string userId, Window owner = null)
        {
            try
            {
                var config = new ShellConfigService().Read(userId);
                if ("true".Equals(config.IsRemember))
                {
                    // These are separate ifs rather than else-ifs, but UserType can equal only one
                    // enum name, so at most one login runs.
                    if (config.UserType == EnumUserType.ERP.ToString())
                    {
                        string accountSet = config.AccountSet;
                        if (config.ProductType == EnumProductType.K3.ToString())
                        {
                            accountSet = "";
                        }
                        MessagePopupRequired(this, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("Logining") as string));
                        ErpUserLogin(config.ServiceRegion, "", config.ERPUserName, accountSet,
                            config.LicenseKeySeed, config.LicenseCode, config.LicenseKey, config.ProductType, config.ServiceCode, owner);
                    }

                    if (config.UserType == EnumUserType.ESCloud.ToString())
                    {
                        string esCloudPassword = Base64Helper.DecodeBase64(config.EsCloudUserPwd);
                        MessagePopupRequired(this, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("Logining") as string));
                        EsCloudUserLogin(config.ServiceRegion, "", config.UserName, esCloudPassword, true, config.ServiceCode, owner);
                    }


                    if (config.UserType == EnumUserType.EService.ToString())
                    {
                        string eServicePassword = Base64Helper.DecodeBase64(config.EServiceUserPwd);
                        MessagePopupRequired(this, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("Logining") as string));
                        EServiceUserLogin(config.ServiceRegion, "", config.EServiceUserName, eServicePassword, config.ServiceCode, owner);
                    }

                    if (config.UserType == EnumUserType.WechatMP.ToString())
                    {
                        MessagePopupRequired(this, new MessagePopupEventArgs(Application.Current.TryFindResource("Login") as string, Application.Current.TryFindResource("Logining") as string));
                        // The WeChat path does a manual authorization by OpenId instead of a
                        // token-based login.
                        WeChatManualAuthorize(config.OpenId, owner);
                    }
                }
                else
                {
                    var switchUserByWindowArgs = new SwitchUserByWindowArgs()
                    {
                        ShellConfig = config
                    };
                    SwitchUserByWindow?.Invoke(this, switchUserByWindowArgs);
                }
            }
            catch (Exception ex)
            {
                LoggerUtils.Error("Shell", Application.Current.TryFindResource("LoginERROR") as string, ex);
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(ex.Message + ex.StackTrace, System.Windows.MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Logs in right after registration using values read from Application.Current.Properties.
        /// registerMode picks the flow, and logBin, esCloudUserRegisterRequest,
        /// eServiceUserRegisterRequest or wechatUserInfo supply the credentials. Unlike the other
        /// flows, it raises no popup and catches no exception.
        /// </summary>
        public void ExcuteAfterRegister(Window owner = null)
        {
            // The parse result is ignored; if the text is not an enum name, subRegisterMode keeps
            // the enum's default value, and the branches below compare that value instead.
            Enum.TryParse(Application.Current.Properties["registerMode"].ToString(), out EnumUserType subRegisterMode);
            if (subRegisterMode == EnumUserType.ERP)
            {
                LogBin logBin = Application.Current.Properties["logBin"] as LogBin;

                string accountSet = logBin.AccountSet;
                if (logBin.ProductCategory == EnumProductType.K3.ToString())
                {
                    accountSet = "";
                }

                var shellConfigService = new ShellConfigService();
                // Only ServiceCode is taken from the default configuration; all other ERP
                // credentials come from the LogBin object.
                var config = shellConfigService.Read();

                ErpUserLogin(false, "", logBin.User, accountSet,
                    logBin.LicenseKeySeed, logBin.LicenseCode, logBin.LicenseKey, logBin.ProductCategory, config.ServiceCode, owner);
            }
            else if (subRegisterMode == EnumUserType.ESCloud)
            {
                ESCloudAuthorizeService eSCloudAuthorizeService = new ESCloudAuthorizeService();

                EsCloudUserRegisterRequest eSCloudUserRegisterRequest = Application.Current.Properties["esCloudUserRegisterRequest"] as EsCloudUserRegisterRequest;
                if (eSCloudUserRegisterRequest != null)
                {
                    // The stored request password is AES-decrypted in place before use, so the
                    // properties object afterwards holds the decrypted form.
                    eSCloudUserRegisterRequest.Password = AESHelper.Decryption_AES(eSCloudUserRegisterRequest.Password);
                }

                EsCloudUserLogin(false, "", eSCloudUserRegisterRequest.UserName,
                    eSCloudUserRegisterRequest.Password, false, eSCloudUserRegisterRequest.ServiceCode, owner);
            }
            else if (subRegisterMode == EnumUserType.EService)
            {
                EServiceUserRegisterRequest eServiceUserRegisterRequest = Application.Current.Properties["eServiceUserRegisterRequest"] as EServiceUserRegisterRequest;
                if (eServiceUserRegisterRequest != null)
                {
                    // EService passwords go through two steps, in this order: AES decryption, then
                    // Base64 decoding.
                    eServiceUserRegisterRequest.Password = Base64Helper.DecodeBase64(AESHelper.Decryption_AES(eServiceUserRegisterRequest.Password));
                }

                EServiceUserLogin(false, "", eServiceUserRegisterRequest.EServiceUserName,
                    eServiceUserRegisterRequest.Password, eServiceUserRegisterRequest.ServiceCode, owner);
            }
            else
            {
                // Any mode other than ERP, ESCloud and EService is treated as WeChat and
                // authorized by the stored Openid.
                WechatUserInfo wechatUserInfo = Application.Current.Properties["wechatUserInfo"] as WechatUserInfo;

                WeChatManualAuthorize(wechatUserInfo.Openid, owner);
            }
        }

    }
}
