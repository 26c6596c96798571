/*
 * Makes sure a logged-in user has a service language stored for the current service region and
 * product. If none is stored, the language list is fetched synchronously from the REST service. A
 * single offered language is saved directly, and several open a modal selection window. The fetch
 * also fills in each product's stored selection and each language's display name from application
 * resources. The service and manager are created lazily into static fields. A static flag stops a
 * second selection window from opening while one is shown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Communication;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Configuration.ServiceLanguage;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.ServiceLanguage;
using ServiceLanguageInfo = LANTAVO.Desktop.RestfulService.ServiceLanguage.ServiceLanguageInfo;
using LANTAVO.Common;
using System.Windows;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Core;

namespace LANTAVO.Desktop.Shell.Utils
{
    internal static class ServiceLanguageHelper
    {
        private const string LOG_NAME = "ServiceLanguageHelper";

        private static ServiceLanguageService _serviceLanguageSrv;
        private static ServiceLanguageManager _serviceLanguageMgr;

        /// <summary>
        /// Created on first access and reused for all later calls.
        /// </summary>
        private static ServiceLanguageService ServiceLanguageSrv
        {
            get
            {
                if (_serviceLanguageSrv == null)
                {
                    _serviceLanguageSrv = new ServiceLanguageService();
                }
                return _serviceLanguageSrv;
            }
        }

        private static ServiceLanguageManager ServiceLanguageMgr
        {
            get
            {
                if (_serviceLanguageMgr == null)
                {
                    _serviceLanguageMgr = ServiceLanguageManager.Instance;
                }
                return _serviceLanguageMgr;
            }
        }

        /// <summary>
        /// Takes the service code, product code and service region from the current session.
        /// </summary>
        internal static void CheckServiceLanguage(Window owner)
        {
            UserSession session = UserSession.Current;
            CheckServiceLanguage(owner, session.ServiceCode, session.CustomerBasicInfo.ProductInfo.ProductCode, session.ServiceRegion);
        }

        /// <summary>
        /// Set only while the selection window is open, so a re-entrant call made while ShowDialog
        /// is running returns instead of stacking a second window.
        /// </summary>
        static bool _isShown = false;

        internal static void CheckServiceLanguage(Window owner, string serviceCode, string productCode, string serviceRegion)
        {
            // Three early exits come before any request: no login, a language already stored for
            // this region and product, or no running WPF application.
            if (!UserSession.Current.IsLogin)
            {
                return;
            }

            if (ServiceLanguageManager.Instance.IsServiceLanguageExist(serviceRegion, productCode))
            {
                return;
            }

            Application app = Application.Current;
            if (app == null)
            {
                return;
            }

            List<ServiceLanguageInfo> infoList;
            // Only a failed fetch shows the error message found under the
            // "GetServiceLanguageListError" resource; a successful fetch with an empty list
            // returns silently.
            if (!TryLoadServiceLanguage(serviceCode, productCode, serviceRegion, out infoList))
            {
                ScpMessageBox.Show(app.TryFindResource("GetServiceLanguageListError") as string, System.Windows.MessageBoxImage.Hand);
                return;
            }

            if (infoList == null || infoList.Count == 0)
            {
                return;
            }

            // Only the first service entry and its first product are used; later entries are
            // ignored here.
            List<ProductLanguageInfo> productLanguageInfoList = infoList[0].ProductList;
            if (productLanguageInfoList == null || productLanguageInfoList.Count == 0)
            {
                return;
            }

            List<RestfulService.Language.LanguageInfo> languages = productLanguageInfoList[0].LanguageList;
            int languageCount;
            // The count is captured in the condition so the branch below can choose between one
            // and several languages.
            if (languages == null || (languageCount = languages.Count) == 0)
            {
                return;
            }

            if (languageCount == 1)
            {
                // With exactly one language there is nothing to choose, so it is saved without
                // showing a window.
                ServiceLanguageMgr.UpdateConfig(serviceRegion, productCode, languages[0].Language);
                return;
            }
            else
            {
                if (_isShown)
                {
                    return;
                }
                _isShown = true;

                try
                {
                    ServiceLanguageSelectWindow window = new ServiceLanguageSelectWindow(owner, languages);
                    window.ShowDialog();
                }
                finally
                {
                    // The flag is cleared in finally so an exception from the window cannot leave
                    // every later call blocked.
                    _isShown = false;
                }
            }
        }

        /// <summary>
        /// Returns true only when the response code is "0", including when the list is empty. A
        /// null response, a non-zero code or a transport error logs and returns false, and infoList
        /// is then null.
        /// </summary>
        internal static bool TryLoadServiceLanguage(string serviceCode, string productCode, string serviceRegion, out List<ServiceLanguageInfo> infoList)
        {
            UserSession session = UserSession.Current;
            bool isSuccess = false;

            // Shared log message prefix; whichever handler runs appends its own outcome.
            StringBuilder sbContent = new StringBuilder("customerServiceCode:");           
            sbContent.Append(serviceCode);
            sbContent.Append(" productCode:");
            sbContent.Append(productCode);
            sbContent.Append(" serviceRegion:");
            sbContent.Append(serviceRegion);
            sbContent.Append(" get service language list");

            List<ServiceLanguageInfo> serviceLanguageInfoList = null;

            // The handlers assign captured locals that are read right after ExecuteSynch returns,
            // so they must have run by then.
            AsyncRequestExecuter<ServiceLanguageResponse> executer = new AsyncRequestExecuter<ServiceLanguageResponse>();

            executer.ConfigureRequest(ServiceLanguageSrv.GetServiceLanguageList(session.AccessToken, serviceRegion, serviceCode, productCode))
            .UseResponseHander(res =>
            {
                if (res == null)
                {
                    sbContent.Append(" fail, response is empty.");
                    LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), new System.Diagnostics.StackTrace().ToString());
                    return;
                }
                string code = res.Code;
                if (code != "0")
                {
                    sbContent.Append(" fail, code is ");
                    sbContent.Append(code);
                    LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), res.ErrMsg);
                    return;
                }

                serviceLanguageInfoList = res.ServiceLanguageInfoList;
                // An empty list still counts as success and is only written to the operation log.
                if (serviceLanguageInfoList == null || serviceLanguageInfoList.Count == 0)
                {
                    sbContent.Append(" serviceLanguageInfoList is empty.");
                    LogHelper.OperationLog(LOG_NAME, sbContent.ToString());
                    isSuccess = true;
                    return;
                }

                // The returned list is annotated in place before it is handed back through
                // infoList.
                SetSelectedServiceLanguage(serviceLanguageInfoList);
                isSuccess = true;
            })

            .Error(response =>
            {
                StringBuilder errInfo = new StringBuilder();
                Exception ex = response.ErrorException;
                if (ex != null)
                {
                    errInfo.AppendLine(ex.ToString());
                }
                errInfo.Append(response.Content);
                sbContent.Append(" error.");
                LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), errInfo.ToString());
            })
            .ExecuteSynch(false);

            infoList = serviceLanguageInfoList;
            return isSuccess;
        }

        /// <summary>
        /// For each region and product in the list, copies the stored language into
        /// SelectedLanguage when one exists. It sets each language's DisplayName to the string
        /// resource keyed by its language code, which is null when no such string resource is
        /// found. A null product or language list is treated as empty.
        /// </summary>
        private static void SetSelectedServiceLanguage(List<ServiceLanguageInfo> serviceLanguageInfoList)
        {
            if (serviceLanguageInfoList == null)
            {
                return;
            }

            ServiceLanguageManager mgr = ServiceLanguageMgr;
            ServiceLanguageConfig config = mgr.ServiceLanguageConfig;
            SelectedProductLanguageInfo selected = default(SelectedProductLanguageInfo);

            Application app = Application.Current;
            if (app == null)
            {
                return;
            }

            foreach (ServiceLanguageInfo slInfo in serviceLanguageInfoList)
            {
                string serviceRegion = slInfo.ServiceRegion;
                foreach (ProductLanguageInfo plInfo in slInfo.ProductList ?? new List<ProductLanguageInfo>())
                {
                    string productCode = plInfo.ProductCode;
                    // The last argument is passed as false; when the lookup fails,
                    // SelectedLanguage keeps whatever value the response gave it.
                    if (mgr.TryGetSelectedProductLanguageInfo(serviceRegion, productCode, out selected, false))
                    {
                        plInfo.SelectedLanguage = selected.Language;
                    }
                    foreach (RestfulService.Language.LanguageInfo lInfo in plInfo.LanguageList ?? new List<RestfulService.Language.LanguageInfo>())
                    {
                        lInfo.DisplayName = app.TryFindResource(lInfo.Language) as string;
                    }
                }
            }
        }
    }
}
