/*
 * A window that shows, for the session's service and product codes, a training course list paged
 * ten rows at a time, the contract period, and used/total counts for three benefit kinds. On load,
 * initInfo starts three requests in a fixed order: training courses, the product list, then the
 * usage record. The product step fills _contractStartDate and _contractExprityDate, which the
 * usage request sends, so the usage request has to be built after it; that step is started with
 * ExecuteSynch where the others use Execute. The course list and the page counters are shared by
 * the response handler and the four paging buttons.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.TrainingCourses;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// ERPBenefitUsageRecordWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ERPBenefitUsageRecordWindow : WindowBase
    {
        /// <summary>
        /// Log category written with every failure this window records.
        /// </summary>
        private const string LOG_NAME = "ERPBenefitUsageRecord";

        /// <summary>
        /// Set only by the constructor that takes a parent, which also makes that window the Owner.
        /// </summary>
        public Window ParentWindow
        {
            get
            {
                return _parentWindow;
            }
            private set
            {
                _parentWindow = value;
            }
        }
        /// <summary>
        /// Created on the first hyperlink click and reused for later ones.
        /// </summary>
        private OpenBrowser OpenBrowser
        {
            get
            {
                if (_openBrowser == null)
                {
                    _openBrowser = new OpenBrowser();
                }
                return _openBrowser;
            }
        }

        private Window _parentWindow;
        private OpenBrowser _openBrowser;
        private ICustomerProductService _customService = null;
        private ITrainingCoursesService _trainingCoursesService = null;
        /// <summary>
        /// The entry in the fetched product list whose code equals _productCode; null when none
        /// matches or the request failed, and the contract dates then show as blank.
        /// </summary>
        private LANTAVO.Desktop.Domain.Model.ProductInfo productInfo = null;
        private ICustomerProductService customService
        {
            get
            {
                if (_customService == null)
                {
                    _customService = new CustomerProductService();
                }
                return _customService;
            }
        }
        private ITrainingCoursesService trainingCoursesService
        {
            get
            {
                if (_trainingCoursesService == null)
                {
                    _trainingCoursesService = new TrainingCoursesService();
                }
                return _trainingCoursesService;
            }
        }

        /// <summary>
        /// These five values are copied from UserSession.Current in the constructor and are passed
        /// to every request.
        /// </summary>
        private string _userId = "";
        private string _accessToken = "";
        private string _serviceCode = "";
        private string _productCode = "";
        private string _iamToken = "";

        /// <summary>
        /// Filled in yyyy-MM-dd form by getProductContractDate when the raw value parses; they stay
        /// empty if no product was found, and are sent as they are to the usage request.
        /// </summary>
        private string _contractStartDate = "";
        private string _contractExprityDate = "";

        List<ProductInfo> productInfoList = new List<ProductInfo>();

        /// <summary>
        /// Full course list; the grid only ever shows one page-sized slice of it.
        /// </summary>
        List<TrainingCoursesInfo> trainingCoursesInfoList = new List<TrainingCoursesInfo>();

        /// <summary>
        /// _nowPage is 1-based and _totalPage is never below 1; with 23 courses and _pageSize 10,
        /// _totalPage is 3.
        /// </summary>
        private int _nowPage = 1;
        private int _totalPage = 1;
        private int _pageSize = 10;
        /// <summary>
        /// Reads the session before InitializeComponent and dereferences
        /// CustomerBasicInfo.ProductInfo, so a current session with product info must exist when
        /// the window is created.
        /// </summary>
        public ERPBenefitUsageRecordWindow()
        {
            UserSession session = UserSession.Current;
            _userId = session.UserId;
            _accessToken = session.AccessToken;
            _serviceCode = session.ServiceCode;
            _productCode = session.CustomerBasicInfo.ProductInfo.ProductCode;
            _iamToken = session.Token;
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the default constructor first, so the session values are read before the owner
        /// is set.
        /// </summary>
        public ERPBenefitUsageRecordWindow(Window parentWindow)
            : this()
        {
            ParentWindow = parentWindow;
            Owner = parentWindow;
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            initInfo();
        }
        /// <summary>
        /// Order matters: the usage request reads the contract dates that getServiceCodeProduct
        /// sets.
        /// </summary>
        private void initInfo()
        {
            getTrainingCoursesInfo();//训练课程资讯	
            getServiceCodeProduct();//获取企业产品 合同日期
            getERPBenefitUsageRecord();//ERP服务权益使用记录
        }
        //ERP服务权益使用记录
        private void getERPBenefitUsageRecord()
        {
            // Each request gets its own spinner owned by this window, so three requests can each
            // show one.
            var spinner = new Spinner();
            spinner.Owner = this;
            new AsyncRequestExecuter<ResponseBaseV2<ERPBenefitUsageRecordInfo>>()
                .UseSpinner(spinner)
                .ConfigureRequest(this.trainingCoursesService.GetERPBenefitUsageRecordInfo(_serviceCode, _productCode,_contractStartDate, _contractExprityDate, _iamToken))
                .UseResponseHander(GetERPBenefitUsageRecordInfoResponseHandler)
                .Error(RequestERPBenefitUsageRecordInfoErrorHandler)
                .Execute();
        }
        /// <summary>
        /// A null response or any code other than "0" is only logged and leaves the three count
        /// texts as they were; Dispatcher.Invoke runs the UI updates on the window's thread
        /// whatever thread calls the handler.
        /// </summary>
        private void GetERPBenefitUsageRecordInfoResponseHandler(ResponseBaseV2<ERPBenefitUsageRecordInfo> res)
        {
            if (res == null)
            {
                LogHelper.ExceptionLog(LOG_NAME, "Get ERP Benefit Usage Record Info fail, response is empty.", "");
                return;
            }
            String code = res.Code;
            if ("0" != code)
            {
                LogHelper.ExceptionLog(LOG_NAME, "Get ERP Benefit Usage Record Info fail, code is " + code, res.ErrMsg);
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                ERPBenefitUsageRecordInfo erpBenefitUsageRecordInfo = res.Data;
                if(null != erpBenefitUsageRecordInfo)
                {
                    // A total of 0 means the benefit is not offered: the text shows N/A and its
                    // title is hidden but keeps its layout space. Otherwise the text is
                    // "used/total", e.g. 2 used of 5 shows "2/5".
                    if(0 == erpBenefitUsageRecordInfo.ServiceReportTotal)
                    {
                        tbServiceReportUsageCount.Text = "N/A";
                        tbServiceReportUsageCountTitle.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        tbServiceReportUsageCount.Text = erpBenefitUsageRecordInfo.ServiceReportCount.ToString() + "/" + erpBenefitUsageRecordInfo.ServiceReportTotal.ToString();
                        tbServiceReportUsageCountTitle.Visibility = Visibility.Visible;
                    }
                    if (0 == erpBenefitUsageRecordInfo.SafeExaminationTotal)
                    {
                        tbSecurityCheckupUsageCount.Text = "N/A";
                        tbSecurityCheckupUsageCountTitle.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        tbSecurityCheckupUsageCount.Text = erpBenefitUsageRecordInfo.SafeExaminationCount.ToString() + "/" + erpBenefitUsageRecordInfo.SafeExaminationTotal.ToString();
                        tbSecurityCheckupUsageCountTitle.Visibility = Visibility.Visible;
                    }
                    if (0 == erpBenefitUsageRecordInfo.HealthExaminationTotal)
                    {
                        tbHealthCheckupUsageCount.Text = "N/A";
                        tbHealthCheckupUsageCountTitle.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        tbHealthCheckupUsageCount.Text = erpBenefitUsageRecordInfo.HealthExaminationCount.ToString() + "/" + erpBenefitUsageRecordInfo.HealthExaminationTotal.ToString();
                        tbHealthCheckupUsageCountTitle.Visibility = Visibility.Visible;
                    }
                }
            }));
        }
        /// <summary>
        /// Prefers the message parsed from a general error response, falling back to RestSharp's
        /// ErrorMessage; it only logs, so the usage texts keep their design-time content.
        /// </summary>
        private void RequestERPBenefitUsageRecordInfoErrorHandler(IRestResponse<ResponseBaseV2<ERPBenefitUsageRecordInfo>> response)
        {
            string message;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out message))
            {
                message = response.ErrorMessage;
            }
            LogHelper.ExceptionLog(LOG_NAME, "Get ERP Benefit Usage Record Info fail!", message);
        }

        private void getTrainingCoursesInfo()
        {
            var spinner = new Spinner();
            spinner.Owner = this;
            new AsyncRequestExecuter<ResponseBaseV2<List<TrainingCoursesInfo>>>()
                .UseSpinner(spinner)
                .ConfigureRequest(this.trainingCoursesService.GetTrainingCoursesInfoByServcieCodeAndProductCode(_serviceCode,_productCode, _iamToken))
                .UseResponseHander(GetTrainingCoursesInfosResponseHandler)
                .Error(RequestTrainingCoursesInfosErrorHandler)
                .Execute();
        }
        private void GetTrainingCoursesInfosResponseHandler(ResponseBaseV2<List<TrainingCoursesInfo>> res)
        {
            if (res == null)
            {
                LogHelper.ExceptionLog(LOG_NAME, "Get Training Courses Info fail, response is empty.", "");
                return;
            }
            String code = res.Code;
            if ("0" != code)
            {
                LogHelper.ExceptionLog(LOG_NAME, "Get Training Courses Info fail, code is " + code, res.ErrMsg);
                return;
            }
            // A null Data keeps the previous list, so later page clicks still have a
            // list to page through in SetTrainingCoursesInfosGridData.
            trainingCoursesInfoList = res.Data ?? trainingCoursesInfoList;
            if (null != trainingCoursesInfoList)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Example: 23 courses gives Ceiling(2.3) = 3 pages; an empty list gives 0,
                    // which the next line raises to 1 so the page counter never reads 0.
                    _totalPage = (int)Math.Ceiling((double)trainingCoursesInfoList.Count / _pageSize);
                    _totalPage = _totalPage <= 0 ? 1 : _totalPage;
                    txtPageSum.Text = _totalPage.ToString();
                    SetTrainingCoursesInfosGridData();
                }));
            }
        }
        private void RequestTrainingCoursesInfosErrorHandler(IRestResponse<ResponseBaseV2<List<TrainingCoursesInfo>>> response)
        {
            string message;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out message))
            {
                message = response.ErrorMessage;
            }
            LogHelper.ExceptionLog(LOG_NAME, "Get Training Courses Info fail!", message);
        }

        /*设置分页dataGrid中绑定的数据源*/
        private void SetTrainingCoursesInfosGridData()
        {
            // Wrapped in Dispatcher.Invoke because it is called both from the response handler and
            // from the paging button clicks.
            this.Dispatcher.Invoke(new Action(() =>
            {
                txtPageIndex.Text = _nowPage.ToString();
                // Page 3 of 23 courses skips 20 and takes up to 10, so the grid shows the last 3
                // rows.
                dgTrainingCourses.ItemsSource = trainingCoursesInfoList.Skip((_nowPage - 1) * _pageSize).Take(_pageSize).ToList();
            }));
        }

        /*获取企业产品 合同日期*/
        private void getServiceCodeProduct()
        {
            var spinner = new Spinner();
            spinner.Owner = this;
            // Asks for every product of the service code, passing an empty string as the second
            // argument; the matching product is picked out locally in the handler.
            new AsyncRequestExecuter<List<ProductInfo>>()
                .UseSpinner(spinner)
                .ConfigureRequest(this.customService.GetProductInfos(this._serviceCode, ""))
                .UseResponseHander(GetProductInfosResponseHandler)
                .Error(RequestErrorHandler)
                .ExecuteSynch(true);
        }
        private void GetProductInfosResponseHandler(List<ProductInfo> products)
        {
            productInfoList = products;
            // _productCode.Equals is an ordinal, case-sensitive match; Find returns null when no
            // product matches.
            this.productInfo = products.Find(x => _productCode.Equals(x.ProductCode));
            getProductContractDate();
        }
        /// <summary>
        /// Logs the failure, then clears productInfo and runs getProductContractDate so the date
        /// texts are blanked; the contract date fields keep their previous values.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<List<ProductInfo>> response)
        {
            string message;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out message))
            {
                message = response.ErrorMessage;
            }
            LogHelper.ExceptionLog(LOG_NAME, "Get ServiceCode Product info fail!", message);

            productInfo = null;
            getProductContractDate();
        }
        private void getProductContractDate()
        {
            if (productInfo != null)
            {
                _contractStartDate = FormatDateString(productInfo.ContractStartDate);
                _contractExprityDate = FormatDateString(productInfo.ContractExprityDate);
                StringBuilder checkExtensionDate = new StringBuilder();
                checkExtensionDate.Append(_contractStartDate);
                checkExtensionDate.Append(" ~ ");
                checkExtensionDate.Append(_contractExprityDate);
                // With both dates empty the builder holds " ~ ", which trims to "~", so the texts
                // are blank; with one date, e.g. "2011-06-07 ~ ", the text is shown as built. All
                // three text blocks always get the same text.
                tbContractDate_1.Text = tbContractDate_2.Text = tbContractDate_3.Text = "~".Equals(checkExtensionDate.ToString().Trim()) ? "" : checkExtensionDate.ToString();
            }
            else
            {
                tbContractDate_1.Text = tbContractDate_2.Text = tbContractDate_3.Text = "";
            }
        }

        /// <summary>
        /// 统一时间格式
        /// </summary>
        /// <param name="input">传入的时间格式字符串（"20110607"格式可解析，其他格式原样返回）</param>
        /// <returns></returns>
        public static string FormatDateString(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return "";
            }
            DateTime dt;
            // Invariant culture and an exact pattern make the result independent of locale;
            // "20110631" fails because June has no 31st and is returned unchanged.
            if (DateTime.TryParseExact(input, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                return dt.ToString("yyyy-MM-dd");
            }
            else { return input; }
        }
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            string errorMessage = "";
            // If no browser can open the link, the user sees a message built from two resource
            // strings around the returned error text.
            if (!OpenBrowser.OpenLinkByBrowser(e.Uri.ToString(), out errorMessage))
            {
                StringBuilder sb = new StringBuilder(this.TryFindResource("NotInstallSupportBorwser1") as string);
                sb.Append(errorMessage);
                sb.Append(this.TryFindResource("NotInstallSupportBorwser2") as string);
                ScpMessageBox.Show(sb.ToString(), MessageBoxImage.Asterisk);
            }
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            _nowPage = 1;
            SetTrainingCoursesInfosGridData();
        }
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Already on the first page, so nothing changes.
            if (_nowPage <= 1)
            {
                return;
            }
            _nowPage = _nowPage - 1;
            SetTrainingCoursesInfosGridData();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last page; before the courses arrive _totalPage is 1, so this is a
            // no-op.
            if (_nowPage + 1 > _totalPage)
            {
                return;
            }
            _nowPage = _nowPage + 1;
            SetTrainingCoursesInfosGridData();
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            // Jumps straight to the last page computed from the current list size.
            _nowPage = _totalPage;
            SetTrainingCoursesInfosGridData();
        }
    }
}
