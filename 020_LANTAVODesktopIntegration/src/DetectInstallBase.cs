/*
 * Runs the common install-detection sequence for one program type. TryGetInstallInfo asks the
 * subclass whether the program is installed, then asks for the machine's roles, sends those roles
 * with the session's service code to the quick-install API, and checks the reply's promote
 * timestamp and product list. Each check stops at the first failure, logs the step and returns its
 * own InstallDetectStatus value. Subclasses supply LogFileName, HasInstalled and
 * TryGetMachineRole, and can use the service lookup and config reading helpers.
 */
namespace LANTAVO.Desktop.Integration
{
    using Zentelix.EsClient.Appilication;
    using RestSharp;
    using LANTAVO.Common;
    using LANTAVO.Desktop.Core.Session;
    using LANTAVO.Desktop.Domain.Model;
    using LANTAVO.Desktop.RestfulService;
    using LANTAVO.Desktop.RestfulService.Account;
    using LANTAVO.Desktop.WPF.Utility;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using System.Text;

    /// <summary>
    /// 探测安装所需要的部分公共能力
    /// </summary>
    internal abstract class DetectInstallBase
    {
        #region service
        /// <summary>
        /// Created on first use by CustomerProductSrv and kept for the life of this detector
        /// instance.
        /// </summary>
        private ICustomerProductService _customerProductSrv;
        #endregion

        /// <summary>记录日志的名称
        /// </summary>
        protected abstract string LogFileName { get; }

        /// <summary>是否已经安装
        /// </summary>
        protected abstract bool HasInstalled { get; }

        protected abstract bool TryGetMachineRole(out List<MachineRoleInfoBase> machineRoleInfoList);

        #region service instance
        protected ICustomerProductService CustomerProductSrv
        {
            get
            {
                if (_customerProductSrv == null)
                {
                    _customerProductSrv = new CustomerProductService();
                }
                return _customerProductSrv;
            }
        }
        #endregion

        /// <summary>获取是否存在某服务
        /// </summary>
        /// <param name="serviceName">服务名称</param>
        /// <param name="serviceController">存在时返回服务配置</param>
        /// <returns></returns>
        protected bool TryGetServiceInfoByServiceName(string serviceName, out ServiceController serviceController)
        {
            // Enumerates every service on the machine and matches the name exactly and
            // case-sensitively. A missing service gives null and false.
            serviceController = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
            if (serviceController == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>尝试读取指定路径的配置
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fileFullName"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        protected bool TryReadConfig<T>(string fileFullName, out T config)
        {
            // Unlike ConfigFileHelper.TryReadConfigFile, a missing file never creates a default.
            // Blank paths and missing files return false without logging; only deserialization
            // errors are logged.
            if (string.IsNullOrWhiteSpace(fileFullName))
            {
                config = default(T);
                return false;
            }
            if (!File.Exists(fileFullName))
            {
                config = default(T);
                return false;
            }
            try
            {
                config = SerializationUtils.XmlDeserializeFromFile<T>(fileFullName);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LogFileName, "read config error.", ex);
                config = default(T);
                return false;
            }
        }


        public virtual InstallDetectStatus TryGetInstallInfo(out InstallInfo installInfo)
        {
            // Cleared first so that every early return leaves installInfo null; only the Matched
            // path assigns it.
            installInfo = null;
            LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " checking install...");
            // 1.检查是否已安装
            if (HasInstalled)
            {
                LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " has installed!");
                // An existing install ends detection before any role detection or API call.
                return InstallDetectStatus.Installed;
            }
            LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " checking machine role...");
            // 2.检查机器角色
            List<MachineRoleInfoBase> machineRoleInfoList;
            if (!TryGetMachineRole(out machineRoleInfoList))
            {
                LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " role not match!");
                return InstallDetectStatus.RoleNotMatch; // 此机器保证只与安装程序的机器关系不一致
            }
            LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " getting quick install info...");
            // 3.请求API查询安装匹配信息
            QuickInstallResponse quickInstallInfoResponse;
            // The request carries one entry per detected role, holding the role name and its
            // program version.
            if (!TryGetQuickInstallInfo(CreateRequestInfo(machineRoleInfoList), out quickInstallInfoResponse))
            {
                LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " got quick install info by api fail!");
                return InstallDetectStatus.RequestFail;
            }
            // The response is non-null here, since TryGetQuickInstallInfo returns true only after
            // its handler stored a response with code "0".
            DateTime promoteTimestamp = quickInstallInfoResponse.PromoteTimestamp;
            LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " checking promote timestamp..." + promoteTimestamp);
            // 4.检查升级日期白名单
            if (promoteTimestamp == default(DateTime) || promoteTimestamp == DateTime.MinValue)
            {
                // An unset timestamp (DateTime.MinValue) ends detection with WhileListNotMatch.
                LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " while list not match!");
                return InstallDetectStatus.WhileListNotMatch; // 匹配不上升级日期白名单
            }
            var productList = quickInstallInfoResponse.ProductInfoList;
            int productCount;
            // The assignment inside the condition runs only when the list is non-null, so
            // productCount holds the count for the checks below.
            if (productList == null || (productCount = productList.Count) == 0)
            {
                LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " product not match!");
                return InstallDetectStatus.ProductNotMatch; // 服务器无匹配产品
            }

            if (productCount == 1) //仅当匹配得到一个产品，才可以赋值代码，否则由用户进行选择操作                      
            {
                // Writes into the same MachineRoleInfoBase objects that go into InstallInfo below,
                // so callers see the code on each role.
                SetProductCode(machineRoleInfoList, productList[0]);
            }

            LogHelper.OperationLog("DetectEsClientInstall", LogFileName + " have matched product!" + productCount);

            // The role list passed here includes any product codes set above, and productList is
            // the API's list as received.
            installInfo = new InstallInfo(machineRoleInfoList, productList, quickInstallInfoResponse.PromoteTimestamp);
            return InstallDetectStatus.Matched;

        }


        /// <summary>创建请求用户体
        /// </summary>
        /// <param name="machineRoleInfoList"></param>
        /// <returns></returns>
        private List<QuickInstallMachineInfo> CreateRequestInfo(List<MachineRoleInfoBase> machineRoleInfoList)
        {
            int roleCount;
            // Null or empty input gives an empty list rather than null.
            if (machineRoleInfoList == null || (roleCount = machineRoleInfoList.Count) == 0)
            {
                return new List<QuickInstallMachineInfo>();
            }
            var result = new List<QuickInstallMachineInfo>(roleCount);
            foreach (var item in machineRoleInfoList)
            {
                // The role is sent by its enum name, e.g. MachineRoleType.DBServer becomes
                // "DBServer". The version may be an empty string when the detector could not read
                // it.
                result.Add(new QuickInstallMachineInfo((item.MachineRoleType).ToString(), item.ProgramVersion));
            }
            return result;
        }

        /// <summary>请求API查询安装匹配信息
        /// </summary>
        /// <param name="quickInstallMachineInfoList"></param>
        /// <returns></returns>
        protected bool TryGetQuickInstallInfo(List<QuickInstallMachineInfo> quickInstallMachineInfoList, out QuickInstallResponse quickInstallResponse)
        {
            // Assigned up front so that every return, including the early one for a blank service
            // code, leaves the out value null unless the request succeeds.
            quickInstallResponse = null;

            var userSession = UserSession.Current;

            var serviceCode = userSession.ServiceCode;
            bool isSuccess = false;
            QuickInstallResponse result = null;

            // Without a service code no request is made and the method returns false, which
            // TryGetInstallInfo reports as RequestFail.
            bool anyNullValue = string.IsNullOrWhiteSpace(serviceCode);

            if (anyNullValue)
            {
                return false;
            }

            // The handlers report back only through the captured locals isSuccess and result,
            // which are read once ExecuteSynch returns. If no handler sets them, the method
            // returns false with a null response.
            new AsyncRequestExecuter<QuickInstallResponse>()
                .ConfigureRequest(CustomerProductSrv.GetQuickInstallInfo(userSession.AccessToken, serviceCode, quickInstallMachineInfoList))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LogFileName, CreateLogContent(serviceCode, quickInstallMachineInfoList, new string[] { "get quick install info fail, response is empty" }), new StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    // Only the code string "0" counts as success. Any other code is logged with
                    // ErrMsg and leaves isSuccess false.
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LogFileName, CreateLogContent(serviceCode, quickInstallMachineInfoList, new string[] { "get quick install info fail, code is:", code }), res.ErrMsg);
                        return;
                    }

                    isSuccess = true;
                    result = res;
                    return;


                })
                .Error(response =>
                {
                    // Builds the logged detail from the exception text, if any, followed by the
                    // raw response body.
                    Exception ex = response.ErrorException;
                    var sb = new StringBuilder();
                    if (ex != null)
                    {
                        sb.AppendLine(ex.ToString());
                    }
                    sb.Append(response.Content);

                    string errorMessage;
                    // When ResponseErrorHelper cannot recognize a general error, a generic message
                    // with the service code and request body is logged instead.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMessage,
                        CreateLogContent(serviceCode, quickInstallMachineInfoList, new string[] { "get quick install" })))
                    {
                        errorMessage = CreateLogContent(serviceCode, quickInstallMachineInfoList, new string[] { "get quick install error." });
                    }
                    LogHelper.ExceptionLog(LogFileName, errorMessage, sb.ToString());
                })
            .ExecuteSynch(false);
            quickInstallResponse = result;
            return isSuccess;
        }

        /// <summary>创建日志内容 格式：serviceCode：XXXXXX\r\nbody:
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <param name="quickInstallMachineInfoList"></param>
        /// <param name="otherMsg"></param>
        /// <returns></returns>
        private string CreateLogContent(string serviceCode, List<QuickInstallMachineInfo> quickInstallMachineInfoList, params string[] otherMsg)
        {
            // Example: service code "S1" with otherMsg "get quick install info fail, code is:" and
            // "5" gives "serviceCode:S1 body:", a line break, the JSON of the request list, a line
            // break, then "get quick install info fail, code is:5". The otherMsg parts are joined
            // without separators.
            StringBuilder sb = new StringBuilder("serviceCode:");
            sb.Append(serviceCode);
            sb.AppendLine(" body:");
            sb.AppendLine(LANTAVO.Common.JsonHelper.SerializeObject(quickInstallMachineInfoList, true, false, "yyyy-MM-dd HH:mm:ss"));
            if (otherMsg != null && otherMsg.Length > 0)
            {
                foreach (var item in otherMsg)
                {
                    sb.Append(item);
                }
            }
            return sb.ToString();
        }

        /// <summary>当一个产品被匹配成功后会设置属性ProductCode
        /// </summary>
        /// <param name="machineRoleInfoList"></param>
        /// <param name="productCode"></param>
        private void SetProductCode(List<MachineRoleInfoBase> machineRoleInfoList, ProductInfo productCode)
        {
            if (machineRoleInfoList == null)
            {
                return;
            }
            foreach (var item in machineRoleInfoList)
            {
                // Each role gets the matched product's ProductCode, and its ProductName is taken
                // from the product's ProductCategory.
                item.ProductCode = productCode.ProductCode;
                item.ProductName = productCode.ProductCategory;
            }
        }


    }
}
