/*
 * Fetches an account's product settings through a lazily created ICustomerProductService, running
 * the request with AsyncRequestExecuter under the configured API timeout. Success is judged by the
 * reply's Code string being "0", not by an HTTP status, and only then is the settings list handed
 * to the caller's callback. Other outcomes are logged: a null reply or a null list goes to the
 * operation log, a non-zero Code or a transport error goes to the exception log, and a cancelled
 * request is dropped without logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.RestfulService.Issue
{
    public static class ProductSettingHelper
    {
        private static ICustomerProductService _customerProductService = null;
        private const string LOG_NAME = "ProductSettingHelper";

        /// <summary>
        /// Builds the service on first access and reuses it for every later call.
        /// </summary>
        private static ICustomerProductService CustomerProductService
        {
            get
            {
                if (_customerProductService == null)
                {
                    _customerProductService = new CustomerProductService();
                }
                return _customerProductService;
            }
        }

        private static List<ProductSettingInfo> _productSettingInfoList;

        /// <summary>
        /// Calls GetProductSetting with sid, serviceRegion, an empty third argument and true.
        /// affterAction receives the list only when Code is "0" and the list is non-null, and is
        /// not called in any other case.
        /// </summary>
        public static void GetProductSetting(string sid, string serviceRegion, string accessToken, Action<List<ProductSettingInfo>> affterAction)
        {
            string errorMsg = string.Empty;
            Exception exception = null;
            StringBuilder sbLog = new StringBuilder();

            var executer = new AsyncRequestExecuter<ProductSettingResponse>();
            executer
            .SetRequestTimeOut(SystemConfigManager.Instance.SystemConfig.ApiWaitMillisecond)
            .ConfigureRequest(CustomerProductService.GetProductSetting(sid, serviceRegion, "", true))
            .UseResponseHander(res =>
            {
                if (res == null)
                {
                    // sbLog is still empty at this point, so the logged line reads only " res is
                    // null".
                    LogHelper.OperationLog(LOG_NAME, sbLog.ToString() + " res is null");
                    return;
                }

                if (res.Code != "0")
                {
                    LogHelper.ExceptionLog(LOG_NAME, "GetProductSetting error", res.ErrMsg);
                    return;
                }

                if (res.productSettingInfoList != null)
                {
                    if (affterAction != null)
                    {
                        affterAction(res.productSettingInfoList);
                    }
                }
                else
                {
                    LogHelper.OperationLog(LOG_NAME, "res.response is null");
                }

            }).Error(response =>
            {
                var ex = response.ErrorException;
                if (ex != null)
                {
                    exception = ex;
                    if (ex is OperationCanceledException)
                    {
                        return;
                    }
                    sbLog.AppendLine(ex.ToString());
                }
                sbLog.Append(response.Content);
                if (exception == null)
                {
                    exception = new Exception(errorMsg);
                }
                LogHelper.ExceptionLog(LOG_NAME, sbLog.ToString(), exception);
            })
               .ExecuteSynch(true);
        }
       
    }
}
