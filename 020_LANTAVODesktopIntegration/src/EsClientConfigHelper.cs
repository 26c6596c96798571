/*
 * Prepares an esClient installation. SaveEsClientConfig checks its inputs, looks up the customer
 * for a service code through a REST service, and activates a new customer when none exists yet. It
 * then writes eSClient.cfg, eSLicense.xml and, for database-server roles, db.cfg into the Config
 * folder under the install path. Access tokens are cached per service code in a static dictionary
 * shared by all calls, and a forced refresh replaces the entry. TryCheckDBConnection fills in the
 * common database and table names that SaveEsClientConfig later copies into db.cfg.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsClient.Encryption;
using LANTAVO.Common;
using LANTAVO.Common.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Esclientservice;
using LANTAVO.Desktop.RestfulService.Esclientservice.Implement;
using LANTAVO.Desktop.RestfulService.Esclientservice.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace LANTAVO.Desktop.Integration
{
    public static class EsClientConfigHelper
    {
        private const string LOG_NAME = "EsClientConfigHelper";
        private const string ESCLIENT_CFG = "eSClient.cfg";
        private const string CONFIG_FOLDER_NAME = "Config";
        private const string ESLICENSE_XML = "eSLicense.xml";
        private const string DB_CFG = "db.cfg";
        /// <summary>
        /// Placed between the service code and the password before hashing in GetEsAccount.
        /// </summary>
        private const string ACCOUNT_KEY = "__EsClient__";
        private const string DEFAULT_SETTING_CENTER_PORT = ":7512";

        /// <summary>
        /// Static, so one cache serves every call in the process. Keys are service codes; values
        /// are tokens from GetAccessTokenCore, which may be empty strings when a fetch failed.
        /// </summary>
        private static Dictionary<string, string> _serviceCodeAccessTokenMapping = new Dictionary<string, string>();

        private static IEsclientserviceBaseService _esclientServiceBaseSrv;
        /// <summary>
        /// Creates the REST service on first use and reuses it for all later requests.
        /// </summary>
        private static IEsclientserviceBaseService EsclientServiceBaseSrv
        {
            get
            {
                if (_esclientServiceBaseSrv == null)
                {
                    _esclientServiceBaseSrv = new EsclientserviceBaseService();
                }

                return _esclientServiceBaseSrv;
            }
        }

        /// <summary>
        /// The process-definition database name kept for the database server, as the install
        /// setting page last set it.
        /// </summary>
        public static string GetNewEsProcDefDbName(DBMachineInfo dbMachineInfo)
        {
            // Only reads the property; nothing is looked up or checked.
            return dbMachineInfo.NewEsProcDefDbName;
        }

        /// <summary>
        /// 真实连接数据库检查数据库连接。
        /// </summary>
        /// <param name="dbMachineInfo">dbMachineInfo</param>
        /// <param name="errorMsg">返回说明的错误</param>
        /// <returns><c>true</c> 连接数据库成功; 否则为<c>false</c>.</returns>
        public static bool TryCheckDBConnection(string productCode, DBMachineInfo dbMachineInfo, out string errorMsg, out List<string> dbList)
        {
            // dbList stays null unless the common-database check is reached.
            dbList = null;
            var serverIp = dbMachineInfo.ServerName;
            var integratedSecurity = dbMachineInfo.IsIntegratedSecurity;
            var account = dbMachineInfo.Account;
            var password = dbMachineInfo.Password;

            // The stages run in order and stop at the first failure; each failure replaces
            // errorMsg with a fixed code, so the text from CheckDBConnection is not kept.
            if (!ProductDBManagerBase.CheckDBConnection(serverIp, integratedSecurity, out errorMsg, account, password))
            {
                errorMsg = "NotConnectDB";
                return false;
            }

            IProductDBManager productDBMgr;

            if (!ProductDBManagerBase.TryGetDBManager(productCode, out productDBMgr))
            {
                errorMsg = "NotSupportProduct";
                return false;
            }

            if (!productDBMgr.CheckCommonDBExist(serverIp, integratedSecurity, out dbList, account, password, true))
            {
                errorMsg = "NotFoundCommonDBOrCommonTable";
                return false;
            }

            // These writes change the caller's DBMachineInfo; SaveEsClientConfig later copies
            // CommonDBName and CommonTableName into db.cfg.
            dbMachineInfo.CommonDBName = productDBMgr.CommonDBName;
            dbMachineInfo.CommonTableName = productDBMgr.CommonDBTableName;

            return true;
        }

        public static bool CheckConfigExist(string esClientInstallPath)
        {
            var folderPath = Path.Combine(esClientInstallPath, CONFIG_FOLDER_NAME);
            var esClientCfg = Path.Combine(folderPath, ESCLIENT_CFG);
            var esLicenseXml = Path.Combine(folderPath, ESLICENSE_XML);

            // True only when both files exist; db.cfg is not checked, because it is written only
            // for database-server roles.
            return File.Exists(esClientCfg) && File.Exists(esLicenseXml);
        }

        public static bool SaveEsClientConfig(string esClientInstallPath, string serviceCode,
                                                      List<MachineRoleInfoBase> machineRoleInfoList,
                                                      CustomerAgreementState customerAgreementState = null,
                                                      string language = "zh-TW", string placementPoint = "",
                                                      bool needSaveDbConfig = true)
        {
            // The three required inputs are checked first, so nothing is requested or written when
            // one is missing; each failure is logged with the current stack trace.
            if (string.IsNullOrWhiteSpace(esClientInstallPath))
            {
                LogHelper.ExceptionLog(LOG_NAME, "esClient install path is empty.", new System.Diagnostics.StackTrace().ToString());
                return false;
            }

            if (string.IsNullOrWhiteSpace(serviceCode))
            {
                LogHelper.ExceptionLog(LOG_NAME, "service code is empty.", new System.Diagnostics.StackTrace().ToString());
                return false;
            }

            if (machineRoleInfoList == null)
            {
                LogHelper.ExceptionLog(LOG_NAME, "machine role info list is null.", new System.Diagnostics.StackTrace().ToString());
                return false;
            }

            if (customerAgreementState == null)
            {
                // A missing state defaults to activated, registered and agreeing to UX improving;
                // the other agreement flags keep their default values.
                customerAgreementState = new CustomerAgreementState() { Actived = true, Registered = true, AgreeToUxImproving = true };
            }

            var esclientCfg = new EsClientConfig();

            ProxyInfo proxyInfo;

            // Proxy fields are filled only when a proxy is configured, and the port number is
            // written as invariant-culture text; otherwise the config keeps its defaults.
            if (ProxyHelper.TryGetProxySetting(out proxyInfo)) // 设置代理设置
            {
                esclientCfg.ProxyType = proxyInfo.ProxyType;
                var uri = proxyInfo.Uri;
                esclientCfg.ProxyAddress = uri.Host;
                esclientCfg.ProxyPort = uri.Port.ToString(CultureInfo.InvariantCulture);
                esclientCfg.ProxyUser = proxyInfo.UserName;
                // ProxyHelper has already decrypted the stored proxy password; it is encrypted
                // again with the scheme the client config expects.
                esclientCfg.ProxyPwd = DESHelper.Encrypt(proxyInfo.Password);
                esclientCfg.ProxyDomain = proxyInfo.Domain;
            }

            UserValidateInfoWithPwd customerIdInfo;

            // A failed lookup has already been logged inside TryGetCustomerIdInfo, so this returns
            // without another message and before any file is written.
            if (!TryGetCustomerIdInfo(serviceCode, out customerIdInfo))
            {
                return false;
            }

            string ipAddress;

            // Only the first IPv4 address of this host is used, in the order that name resolution
            // returns it.
            if (!TryGetFirstLocalIPAddress(out ipAddress))
            {
                LogHelper.ExceptionLog(LOG_NAME, "can't get local setting center ip address.", new System.Diagnostics.StackTrace().ToString());
                return false;
            }

            ipAddress += DEFAULT_SETTING_CENTER_PORT;

            var customerId = customerIdInfo.CustomerID;
            var esAccount = GetEsAccount(serviceCode, customerIdInfo.Password);
            // The same local register code goes into both register code fields of the license
            // below.
            var registerCode = EsClientRegisterCodeUtils.ReadLocalRegisterCode();

            // A blank customer id means the service code has no customer yet. A new one is made
            // from a GUID in N format (32 hex digits, no hyphens) and must be activated, using the
            // cached or newly fetched token, before any file is written.
            if (string.IsNullOrWhiteSpace(customerId))
            {
                customerId = Guid.NewGuid().ToString("N");

                if (!ActivateEsClient(customerId, GetAccessToken(serviceCode, esAccount, false), serviceCode, esAccount,
                                  registerCode, customerAgreementState, ipAddress, language, placementPoint))
                {
                    return false;
                }
            }

            // This machine is always marked as the setting center and is reached at its own
            // address.
            esclientCfg.IsSettingCenter = true;
            esclientCfg.SettingCenterAddress = ipAddress;
            esclientCfg.CustomerAgreementState = customerAgreementState;
            esclientCfg.PlacementPoint = placementPoint;

            var esclientProducts = esclientCfg.CurrentProducts;
            var configFolder = Path.Combine(esClientInstallPath, CONFIG_FOLDER_NAME);
            // Maps each product code to the role collection already attached to that product's
            // CurrentProduct entry, so a repeated code adds roles instead of a new entry.
            var productCodeRoleDic = new Dictionary<string, Collection<string>>(machineRoleInfoList.Count);//互动解设定（多机为主服/备服问题）

            foreach (var item in machineRoleInfoList)
            {
                var machineRoleType = item.MachineRoleType;
                var productCode = item.ProductCode;

                // Items without a product code are skipped entirely, including for db.cfg.
                if (productCode != null)
                {
                    Collection<string> serverRoles;

                    // Example: two items for product A with roles R1 then R2 give one
                    // CurrentProduct A. Its ServerRoles, the same collection object, ends as R1,
                    // R2, and its ErpInstallPath comes from the first item only.
                    if (productCodeRoleDic.TryGetValue(productCode, out serverRoles))
                    {
                        // ToString("G") writes the enum member name, for example DBServer.
                        serverRoles.Add(machineRoleType.ToString("G"));
                    }
                    else
                    {
                        serverRoles = new Collection<string>();
                        serverRoles.Add(machineRoleType.ToString("G"));
                        esclientProducts.Add(new CurrentProduct()
                            {
                                CustomerCode = serviceCode,
                                ErpInstallPath = item.ProgramPath,
                                ProductCode = item.ProductCode,
                                ServerRoles = serverRoles
                            });
                        productCodeRoleDic.Add(productCode, serverRoles);
                    }

                    // Each database-server item that is a DBMachineInfo writes a new DBConfig
                    // holding only its own setting to the same db.cfg path; a failed write there
                    // does not stop the method.
                    if (needSaveDbConfig && machineRoleType == MachineRoleType.DBServer)
                    {
                        DBMachineInfo dbMachineInfo = item as DBMachineInfo;

                        if (dbMachineInfo != null)
                        {
                            var dbConfig = new DBConfig();

                            dbConfig.DBConnectSettings.Add(new DBConnectSetting(dbMachineInfo.ServerName, dbMachineInfo.IsIntegratedSecurity,
                                                                                      productCode, dbMachineInfo.ProductName,
                                                                                      dbMachineInfo.Account, dbMachineInfo.Password, dbMachineInfo.CommonDBName,
                                                                                      dbMachineInfo.CommonTableName, dbMachineInfo.DBType));

                            ConfigFileHelper.TrySaveConfigFile<DBConfig>(Path.Combine(configFolder, DB_CFG), dbConfig, LOG_NAME);
                        }
                    }
                }
            }

            // eSClient.cfg is saved before eSLicense.xml, so a failed license save leaves the new
            // client config already on disk.
            if (!ConfigFileHelper.TrySaveConfigFile<EsClientConfig>(Path.Combine(configFolder, ESCLIENT_CFG), esclientCfg, LOG_NAME))
            {
                return false;
            }

            var esLicense = new EsLicense()
            {
                CustomerID = customerId,
                CustomerName = customerIdInfo.CustomerName,
                LocalRegisterCode = registerCode,
                RegisterCode = registerCode,
                EsAccount = esAccount,
                ServiceCode = serviceCode
            };

            if (!ConfigFileHelper.TrySaveConfigFile<EsLicense>(Path.Combine(configFolder, ESLICENSE_XML), esLicense, LOG_NAME))
            {
                return false;
            }

            return true;
        }

        private static bool TryGetFirstLocalIPAddress(out string ipAddress)
        {
            // Resolves this machine's own host name and scans the returned addresses in order.
            var ipEntries = Dns.GetHostEntry(Dns.GetHostName());

            foreach (var item in ipEntries.AddressList)
            {
                var netType = item.AddressFamily;

                // IPv6 and other address families are skipped; the method returns false when the
                // host has no IPv4 address.
                if (netType == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ipAddress = item.ToString();
                    return true;
                }
            }

            ipAddress = null;
            return false;
        }

        private static bool TryGetCustomerIdInfo(string serviceCode, out UserValidateInfoWithPwd customerIdInfo)
        {
            bool isSuccess = false;
            UserValidateInfoWithPwd result = null;

            // The handlers set isSuccess and result, which are read only after ExecuteSynch
            // returns.
            new LANTAVO.Desktop.WPF.Utility.AsyncRequestExecuter<UserValidateInfoWithPwd>()
            .ConfigureRequest(EsclientServiceBaseSrv.GetCustomerIdByServiceCode(serviceCode))
            .UseResponseHander((res) =>
            {
                // A null response counts as failure and is logged with the stack trace.
                if (res == null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, serviceCode + " get customer id info fail, response is empty", new System.Diagnostics.StackTrace().ToString());
                    return;
                }

                isSuccess = true;
                result = res;
            })
            .Error((response) =>
            {
                var exception = response.ErrorException;
                var sb = new StringBuilder();

                if (exception != null)
                {
                    sb.AppendLine(exception.ToString()); // 加入Error info
                }

                sb.Append(response.Content);

                string logMsg;

                // Uses the helper's message when it recognizes the error, and a generic one
                // otherwise; the exception text and the response body go into the detail part of
                // the log.
                if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out logMsg, serviceCode + " get customer id info"))
                {
                    logMsg = serviceCode + " get customer id info error.";
                }

                LogHelper.ExceptionLog(LOG_NAME, logMsg, sb.ToString());
            })
            .ExecuteSynch(false);

            customerIdInfo = result;

            return isSuccess;
        }

        private static string GetEsAccount(string serviceCode, string password)
        {
            // Example: service code S1 and password p hash the text S1__EsClient__p, so the same
            // inputs always give the same account.
            return MD5Extension.GetHashString(serviceCode + ACCOUNT_KEY + password);
        }

        private static string GetAccessToken(string serviceCode, string esAccount, bool isForce = false)
        {
            string accessToken;

            // Without isForce, a cached token is returned as is, and its validity is not checked.
            if (_serviceCodeAccessTokenMapping.TryGetValue(serviceCode, out accessToken) && (!isForce))
            {
                return accessToken;
            }

            // Removing the entry first keeps Add from throwing on a duplicate key when a forced
            // refresh replaces an existing entry.
            RemoveDicAccessToken(serviceCode);

            // The previously cached token, or null when none was cached, is sent with the request.
            accessToken = GetAccessTokenCore(serviceCode, esAccount, accessToken);

            // The result is cached even when it is empty, so later non-forced calls for this
            // service code return that empty string.
            _serviceCodeAccessTokenMapping.Add(serviceCode, accessToken);

            return accessToken;
        }

        private static void RemoveDicAccessToken(string serviceCode)
        {
            _serviceCodeAccessTokenMapping.Remove(serviceCode);
        }

        private static string MaskSecret(string value)
        {
            // Null and empty values pass through unchanged, so logs show whether a secret was
            // present without showing its content.
            return string.IsNullOrEmpty(value) ? value : "***";
        }

        private static string GetAccessTokenCore(string serviceCode, string esAccount, string accessToken)
        {
            string result = string.Empty;

            // Built once and used as the prefix of every log message below, with the account and
            // token masked.
            StringBuilder sbContent = new StringBuilder("serviceCode:");
            sbContent.Append(serviceCode);
            sbContent.Append(" esAccount:");
            sbContent.Append(MaskSecret(esAccount));
            sbContent.Append(" accessToken:");
            sbContent.Append(MaskSecret(accessToken));
            sbContent.Append(" get access token");

            new LANTAVO.Desktop.WPF.Utility.AsyncRequestExecuter<AuthorizeResult>()
            .ConfigureRequest(EsclientServiceBaseSrv.GetAccessToken(serviceCode, esAccount, accessToken))
            .UseResponseHander((res) =>
            {
                if (res == null)
                {
                    sbContent.Append(" fail, response is empty");
                    LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), new System.Diagnostics.StackTrace().ToString());
                    return;
                }

                // result stays empty when the response is null or reports Status false.
                if (res.Status)
                {
                    result = res.AccessToken;
                }
            })
            .Error((response) =>
            {
                var exception = response.ErrorException;
                var sb = new StringBuilder();

                if (exception != null)
                {
                    sb.AppendLine(exception.ToString()); // 加入Error info
                }

                sb.Append(response.Content);

                string logMsg;

                if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out logMsg, sbContent.ToString()))
                {
                    sbContent.Append(" error.");
                    logMsg = sbContent.ToString();
                }

                LogHelper.ExceptionLog(LOG_NAME, logMsg, sb.ToString());
            })
            .ExecuteSynch(false);

            return result;
        }

        private static bool ActivateEsClient(string customerId, string token, string serviceCode, string esAccount, string registerCode, CustomerAgreementState state,
                                                     string settingCenterIpAddress, string language, string placementPoint)
        {
            // Set only by the response handler; it stays false on a null response, a non-zero code
            // or an error.
            bool isSuccess = false;
            // canRetry is set when the first response is a 401, as it arrives: the executer asks
            // the retry handler before the error handler. The retry handler then sends one more
            // request with a freshly forced token.
            bool canRetry = false;
            bool retried = false;

            // The ContinueWith on the first request also sets retried on a 401, and the error
            // handler checks that flag before deciding how to treat the response.
            new LANTAVO.Desktop.WPF.Utility.AsyncRequestExecuter<ResponseBase>()
            .ConfigureRequest(EsclientServiceBaseSrv.ActivateEsCloudUser(token, customerId, serviceCode, registerCode,
                              state.Actived, state.AgreeToUxImproving,
                              state.AgreeToE10Examination, state.AgreeToTMS,
                              settingCenterIpAddress, language, "")
                              .ContinueWith(t => { retried = canRetry = t.Result.StatusCode == HttpStatusCode.Unauthorized; return t.Result; }))
            .UseResponseHander((res) =>
            {
                if (res == null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, CreateActivateLogContent(customerId, token, serviceCode, registerCode, state,
                                                                               " activate esClient fail, response is empty."), new System.Diagnostics.StackTrace().ToString());
                    return;
                }

                var code = res.Code;

                // Any code other than "0", including null, is logged with the service's error
                // message as detail and counts as failure.
                if (!string.Equals(code, "0"))
                {
                    LogHelper.ExceptionLog(LOG_NAME, CreateActivateLogContent(customerId, token, serviceCode, registerCode,
                                                                              state, "get quick install info fail, code is:", code), res.ErrMsg);
                    return;
                }

                isSuccess = true;
            })
            .Error((response) =>
            {
                // A 401 that was not yet marked returns here without logging and sets the flags
                // that the retry handler reads.
                if ((!retried) && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    canRetry = true;
                    retried = true;
                    return;
                }

                var exception = response.ErrorException;
                var sb = new StringBuilder();

                if (exception != null)
                {
                    sb.AppendLine(exception.ToString()); // 加入Error info
                }

                sb.Append(response.Content);

                string logMsg;

                if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out logMsg, CreateActivateLogContent(customerId, token, serviceCode, registerCode,
                                                                                                                  state, " activate esClient")))
                {
                    logMsg = CreateActivateLogContent(customerId, token, serviceCode, registerCode,
                                                      state, " activate esClient error.");
                }

                LogHelper.ExceptionLog(LOG_NAME, logMsg, sb.ToString());
            })
            .SetRetryHandler(1, () =>
            {
                // The retry calls GetAccessToken with isForce true, so the cached token for this
                // service code is replaced before the request is sent.
                if (canRetry)
                {
                    //刷新token
                    return EsclientServiceBaseSrv.ActivateEsCloudUser(GetAccessToken(serviceCode, esAccount, true), customerId,
                                                                      serviceCode,
                                                                      registerCode,
                                                                      state.Actived, state.AgreeToUxImproving,
                                                                      state.AgreeToE10Examination, state.AgreeToTMS,
                                                                      settingCenterIpAddress, language, placementPoint);

                }

                return null;
            })
            .ExecuteSynch(false);


            return isSuccess;
        }

        private static string CreateActivateLogContent(string customerId, string token, string serviceCode, string registerCode, CustomerAgreementState state,
                                                               params string[] otherMsg)
        {
            // The token is masked, but customer id, service code and register code are logged as
            // they are; otherMsg parts are joined with no separator, so "code is:" and "12" give
            // "code is:12".
            StringBuilder sb = new StringBuilder("customerId:");
            sb.Append(customerId);
            sb.Append(" token:");
            sb.Append(MaskSecret(token));
            sb.Append(" serviceCode:");
            sb.Append(serviceCode);
            sb.Append(" registerCode:");
            sb.Append(registerCode);
            sb.AppendLine(" customerAgreementState:");
            sb.AppendLine(JsonHelper.SerializeObject(state, true, false, "yyyy-MM-dd HH:mm:ss"));

            if (otherMsg != null && otherMsg.Length > 0)
            {
                foreach (var item in otherMsg)
                {
                    sb.Append(item);
                }
            }

            return sb.ToString();
        }
    }
}
