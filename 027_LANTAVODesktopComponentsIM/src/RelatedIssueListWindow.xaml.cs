/*
 * Shows a service code and region's processing issues in a paged grid and reports the issue the
 * user double-clicks through _selectIssueId. On Loaded, InitData creates the issue service, resets
 * the pager to page 1 and starts two independent asynchronous requests: one for the current page
 * of issues and one for the total count that sizes the pager. Pressing Enter in the search box
 * repeats both requests, while a page change reloads only the list. Responses are applied on the
 * UI thread through the Dispatcher. Request errors are only logged, never shown to the user.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Common;
using RestSharp;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// RelatedIssueListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RelatedIssueListWindow : WindowBase
    {
        private const string LOG_NAME = "RelatedIssueViewer";

        /// <summary>
        /// Cached total, the sum of processing and waiting issues. It stays 0 until the count
        /// response arrives, so the pager starts with no pages.
        /// </summary>
        private int _IssueCount;

        /// <summary>
        /// Page size sent with every list request and used by CalculateSumPage.
        /// </summary>
        private int _size = 10;

        private string _userId = "";

        private string _accessToken = "";

        /// <summary>
        /// Created in InitData on Loaded; both request methods dereference it, so they must not run
        /// before the window has loaded.
        /// </summary>
        private IIssueService _issueService;

        private string _serviceCode = "";

        private string _serviceRegion = "";

        /// <summary>
        /// Stays empty unless a row is double-clicked; the caller reads it after the window closes.
        /// InitData clears it.
        /// </summary>
        public string _selectIssueId = "";

        public RelatedIssueListWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the controls exist first, then takes the user
        /// id and token from the current session.
        /// </summary>
        public RelatedIssueListWindow(string serviceCode, string serviceRegion)
            : this()
        {
            this._serviceCode = serviceCode;
            this._serviceRegion = serviceRegion;
            _userId = UserSession.Current.UserId;
            _accessToken = UserSession.Current.AccessToken;           
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void InitData()
        {
            _issueService = new IssueService();

            bool isCN = ChatConst.CurrentUser.IsCNArea;
            dataPager.PageIndex = 1;
            dataPager.PageSize = _size;
            dataPager.TotalCount = _IssueCount;
            // Removing the handler before adding it keeps the page event from firing twice if
            // InitData runs again.
            dataPager.PageChanged -= DataPager_PageChanged;
            dataPager.PageChanged += DataPager_PageChanged;
            // The two requests are not ordered, so the grid can fill before or after the count
            // arrives.
            GetIssueList(dataPager.PageIndex);
            GetIssueListCount();
            _selectIssueId = "";
        }


        #region [Events]

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // A new search always restarts at page 1, and the count is re-queried because the
                // filter changes the total.
                dataPager.PageIndex = 1;
                GetIssueList(dataPager.PageIndex);
                GetIssueListCount();

            }
        }

        private void DataPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            // Clears the old rows so they are not shown while the next page loads.
            dgIssue.ItemsSource = null;
            GetIssueList(dataPager.PageIndex);
        }

        private void ClearQueryData()
        {

        }

        #endregion


        #region [方法]
        /// <summary>
        /// The request takes the page number and size from dataPager and the trimmed search-box
        /// text at call time.
        /// </summary>
        private void GetIssueList(int pageIndex)
        {
            // Only exceptions raised while building and starting the request land here, and they
            // are logged only.
            try
            {
                Spinner spinner = new Spinner();
                spinner.Owner = this;
                new AsyncRequestExecuter<IssuesGetResponse>().UseSpinner(spinner)
                    .ConfigureRequest(_issueService.GetProcessingIssueByServiceCode(_userId, dataPager.PageIndex, dataPager.PageSize, _accessToken,_serviceCode,_serviceRegion,txtSearch.Text.Trim()))
                     .UseResponseHander(GetIssuesHandler)
                     .Error(GeneralErrorHandler)
                      .Execute();
            }
            catch (Exception GetIssueListException)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get related issue list fail!", GetIssueListException);
            }
        }

        private void GetIssuesHandler(IssuesGetResponse issues)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // A null response or null Issues list empties the grid instead of leaving stale
                // rows.
                if (issues != null && issues.Issues != null)
                {  
                    this.dgIssue.ItemsSource = issues.Issues;
                }
                else
                {
                    this.dgIssue.ItemsSource = null;
                }
            }));

            // Written after the Dispatcher call returns, so it is logged even when the grid was
            // emptied.
            LogHelper.OperationLog(LOG_NAME, "get related issuese success!");
        }

        /// <summary>
        /// Logs the first available detail: a parsed general error, then ErrorException, then
        /// ErrMsg if the response is a ResponseBase. Otherwise nothing is logged.
        /// </summary>
        private void GeneralErrorHandler<T>(IRestResponse<T> response)
        {
            string error;
            if (ResponseErrorHelper.TryAnalysisGeneralError(response, out error))
            {
                LogHelper.ExceptionLog(LOG_NAME, "request error", error);
                return;
            }

            var ex = response.ErrorException;
            if (ex != null)
            {
                LogHelper.ExceptionLog(LOG_NAME, "request error", ex);
                return;
            }

            var responseBase = response as ResponseBase;
            if (responseBase == null)
            {
                return;
            }
            LogHelper.ExceptionLog(LOG_NAME, "request error", responseBase.ErrMsg);
        }

        private void GetIssueListCount()
        {
            try
            {
                Spinner spinner = new Spinner();
                spinner.Owner = this;
                new AsyncRequestExecuter<IssueCountGetResponse>().UseSpinner(spinner)
                      .ConfigureRequest(_issueService.GetProcessingIssueCountByServiceCode( _userId, _accessToken, _serviceCode, _serviceRegion, txtSearch.Text.Trim()))
                     .UseResponseHander(GetIssueCountHandler)
                     .Error(GetIssueCountErrorHandler)
                      .Execute();
            }
            catch (Exception GetIssueListException)
            {
                LogHelper.ExceptionLog(LOG_NAME,"get related issue count fail!", GetIssueListException);
            }
        }

        private void GetIssueCountHandler(IssueCountGetResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                IssueCount issueCount = new IssueCount();
                // Needs Code "0" and a non-null IssueCount. For example, 3 processing and 4
                // waiting issues set TotalCount to 7.
                if (response != null && response.Code == "0" && response.IssueCount != null)
                {
                    issueCount = response.IssueCount;
                    dataPager.TotalCount = _IssueCount = issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount;
                }
                else
                {
                    // Any other response resets the total to 0.
                    dataPager.TotalCount = _IssueCount = 0;
                }
            }));
        }

        private void GetIssueCountErrorHandler(IRestResponse<IssueCountGetResponse> response)
        {
            string error;
            if (ResponseErrorHelper.TryAnalysisGeneralError(response, out error))
            {
                LogHelper.ExceptionLog(LOG_NAME, "get related issue count", error);
                return;
            }

            // Logs the exception even when it is null, after no general error could be parsed.
            LogHelper.ExceptionLog(LOG_NAME, "get related issue count", response.ErrorException);
        }

        /// <summary>
        /// 计算总页数
        /// </summary>
        /// <param name="totalCount">总数量</param>
        /// <returns></returns>
        private int CalculateSumPage(int totalCount)
        {
            try
            {
                // Float division then ceiling: 25 / 10 = 2.5 rounds up to 3 and 0 gives 0. A page
                // count above Int16 range throws, is logged, and returns 0.
                return Decimal.ToInt16(Math.Ceiling(Convert.ToDecimal((float)totalCount / this._size)));
            }
            catch (Exception CalculateSumPageException)
            {
                LogHelper.ExceptionLog(LOG_NAME, "calculate sum page fail!", CalculateSumPageException);
                return 0;
            }

        }
        #endregion

        private void dgIssue_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Ignores double-clicks from any button except the left one.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            if (dgIssue.SelectedItem == null)
            {
                return;
            }
            // Takes the current grid item as an Issue and stores its issueId as text, then closes
            // so the caller can read it.
            LANTAVO.Desktop.RestfulService.Issue.Issue issue = dgIssue.CurrentItem as LANTAVO.Desktop.RestfulService.Issue.Issue;
            _selectIssueId = issue.issueId.ToString();
            this.Close();
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading waits for Loaded so the pager, grid and search box exist before the first
            // request.
            this.InitData();
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {
            this.Close();
        }

    }
}
