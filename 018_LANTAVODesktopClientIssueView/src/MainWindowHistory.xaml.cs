/*
 * Shows the signed-in user's issue history as a paged grid, beside a status tree whose items show
 * a count for each status. Selecting a tree item sets _status, resets to page 1 and starts two
 * independent spinner-backed GET requests. One fetches the counts; its handler recomputes _sumPage
 * for the current status and refreshes the pager. The other fetches the current page of issues,
 * and its handler binds that page to the grid. Both handlers run their control updates on the
 * window's dispatcher. The paging buttons change _page, fetch that page and update the pager at
 * once. Hovering a row selects it, and clicking its image or double-clicking the grid opens a
 * modal detail window for that issue.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Client.IssueView
{
    public partial class MainWindowHistory : WindowBase
    {

        /// <summary>
        /// Log category passed to every LogHelper.ExceptionLog call in this window.
        /// </summary>
        private const string LOG_NAME = "Issue";
        /// <summary>
        /// These session values are copied once in the constructor and sent as query parameters on
        /// every request, so later session changes are not seen by this window.
        /// </summary>
        private string _userId = "";
        private string _accessToken = "";
        private string _serviceCode = "";

        // 当前页
        private int _page = 1;

        // 页面总数
        private int _sumPage = 1;

        /// <summary>
        /// Rows per page, sent as the size parameter and used as the divisor in CalculateSumPage.
        /// </summary>
        private int _size = 8;

        // Issue状态
        private string _status = "";

        private static readonly object writeLock = new object();

        // 异步方法的返回值放在UI上是，需要用Delegate，后台任务是通过proxy直接访问UI
        private delegate void NoArgDelegate();

        // RESTful Service
        private IIssueService _issueService;

        // Config file service
        private IShellConfigService _shellconfigService;

        // Config parameter
        private ShellConfig _shellConfig;

        public MainWindowHistory()
        {
            // Must run first because it creates tabIssue, tabControl and itmAllIssues, which the
            // last lines of the constructor use.
            InitializeComponent();
            //取得userId,accessToken,ServiceCode
            _userId = UserSession.Current.UserId;
            _accessToken = UserSession.Current.AccessToken;
            _serviceCode = UserSession.Current.ServiceCode;

            _issueService = new IssueService();
            _shellconfigService = new ShellConfigService();
            _shellConfig = _shellconfigService.Read();
            
            tabIssue.Visibility = Visibility.Visible;

            tabControl.SelectedIndex = 0;
            this.itmAllIssues.IsSelected = true;
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 取得Issue状态列表异步方法
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        private Task<IRestResponse<IssueCount>> GetIssueCount(string userId, string accessToken, string serviceCode)
        {
            // Builds the issueCount GET URL from the API base and the three session values and
            // returns the response task without waiting on it; SetIssueStatusCount hands this task
            // to the executer together with GetIssueCountHandler.
            return new RestAsyncExecuter<IssueCount>(ApplicationParameter.EsCloudApi + "/scp/Issue/issueCount"
                            + "?userId=" + userId + "&accessToken=" + accessToken + "&serviceCode=" + serviceCode).ExecuteGetTask();
        }        

        /// <summary>
        /// 取得Issue状态列表方法的后续处理
        /// </summary>
        /// <param name="issueCount"></param>
        private void GetIssueCountHandler(IssueCount issueCount)
        {
            // All control updates are wrapped in one action and run through Dispatcher.Invoke, so
            // they happen on the window's thread whatever thread calls this handler; a null count
            // leaves the badges and pager unchanged.
            Action action = (() =>
            {
                if (issueCount != null)
                {
                    //画面设值
                    SetIssueCount(issueCount);
                    if (_status == "")
                    {
                        _sumPage = CalculateSumPage(issueCount.IssuesCount);
                    }
                    else if (_status == IssueStatus.Y.ToString())
                    {
                        _sumPage = CalculateSumPage(issueCount.ClosedIssuesCount);
                    }
                    else if (_status == IssueStatus.N.ToString())
                    {
                        _sumPage = CalculateSumPage(issueCount.ProcessingIssuesCount);
                    }
                    else if (_status == IssueStatus.D.ToString())
                    {
                        _sumPage = CalculateSumPage(issueCount.ReturnedIssuesCount);
                    }
                    else if (_status == IssueStatus.T.ToString())
                    {
                        _sumPage = CalculateSumPage(issueCount.WaitingIssuesCount);
                    }
                    // Runs after _sumPage is set, so the pager's total and the Next and Last
                    // buttons reflect the new counts.
                    SetPage();
                }
            });
            Dispatcher.Invoke(action);
        }

        /// <summary>
        /// 更新Issue状态件数
        /// </summary>
        /// <param name="issueCount"></param>
        private void SetIssueCount(IssueCount issueCount)
        {
            // 全部
            itmAllIssues.ItemNum = issueCount.IssuesCount.ToString();
            itmClosedIssues.ItemNum = issueCount.ClosedIssuesCount.ToString();
            itmProcessingIssues.ItemNum = issueCount.ProcessingIssuesCount.ToString();
            itmWaitingIssues.ItemNum = issueCount.WaitingIssuesCount.ToString();
            itmReturnedIssues.ItemNum = issueCount.ReturnedIssuesCount.ToString();

            // 设定Issue状态件数隐藏或表示
            itmAllIssues.ItemNumVisibility = (issueCount.IssuesCount == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
            // As with the all-issues item, a zero count collapses the badge instead of showing 0.
            itmClosedIssues.ItemNumVisibility = (issueCount.ClosedIssuesCount == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
            itmProcessingIssues.ItemNumVisibility = (issueCount.ProcessingIssuesCount == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
            itmWaitingIssues.ItemNumVisibility = (issueCount.WaitingIssuesCount == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
            itmReturnedIssues.ItemNumVisibility = (issueCount.ReturnedIssuesCount == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible);
        }

        /// <summary>
        /// 取得Issue状态列表
        /// </summary>
        private void SetIssueStatusCount()
        {
            // Only exceptions thrown while building or starting the request are caught here; the
            // response itself is handled in GetIssueCountHandler.
            try
            {
                // Create a spinner to use with the async excuter.
                var spinner = new Spinner();
                spinner.Owner = this;

                // The executer is set up in order: spinner, then the request task from
                // GetIssueCount, then the response handler, and Execute is called last.
                var executer = new WPF.Utility.AsyncRequestExecuter<IssueCount>();

                // 使用spinner调用API
                executer.UseSpinner(spinner)
                    .ConfigureRequest(GetIssueCount(_userId, _accessToken, _serviceCode))
                    .UseResponseHander(this.GetIssueCountHandler).Execute();
            }
            catch (Exception exp)
            {
                // The log text is looked up as a window resource; if the key is missing,
                // TryFindResource returns null and the message is logged as null.
                string logMessage = this.TryFindResource("GetIssueCountERROR") as string;
                LogHelper.ExceptionLog(LOG_NAME, logMessage, exp);
            }
        }

        /// <summary>
        /// 页面总数计算方法
        /// </summary>
        /// <param name="totalCount"></param>
        /// <returns></returns>
        private int CalculateSumPage(int totalCount)
        {
            try
            {
                // Divides as float and rounds up: 17 issues with _size 8 give 2.125, so 3 pages;
                // 16 give exactly 2; 0 give 0. Decimal.ToInt16 throws OverflowException above
                // 32767 pages, which the catch below handles.
                return Decimal.ToInt16(Math.Ceiling(Convert.ToDecimal((float)totalCount / _size)));
            }
            catch (Exception exp)
            {
                string logMessage = this.TryFindResource("CalculateSumPageERROR") as string;
                LogHelper.ExceptionLog(LOG_NAME, logMessage, exp);
                // A failed calculation yields 0 pages, which SetPage shows as a total of 1 with
                // Next and Last disabled.
                return 0;
            }
        }

        /// <summary>
        /// 取得Issue情报
        /// </summary>
        /// <returns></returns>
        private List<Model.Issue> GetIssues()
        {
            // Starts as an empty list so that every failure path still returns a non-null result.
            var issues = new List<Model.Issue>();

            try
            {
                var resultTask = GetIssues(_userId, _status, _page, _size, _accessToken, _serviceCode);

                // Blocks the calling thread until the REST task completes.
                resultTask.Wait();

                // An error recorded on the response is rethrown with the resource message, so the
                // catch below logs it the same way as any other failure.
                if (resultTask.Result.ErrorException != null)
                {
                    throw new Exception(this.TryFindResource("GetIssueListERROR") as string, resultTask.Result.ErrorException);
                }

                if (resultTask.Result.Data != null && resultTask.Result.Data != null)
                {
                    issues = resultTask.Result.Data;
                }
            }
            catch (Exception exp)
            {
                string logMessage = this.TryFindResource("GetIssueListERROR") as string;
                LogHelper.ExceptionLog(LOG_NAME, logMessage, exp);
            }
            return issues;
        }

        /// <summary>
        /// 取得Issue情报异步方法
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        private Task<IRestResponse<List<Model.Issue>>> GetIssues(string userId, string status, int page, int size, string accessToken, string serviceCode)
        {
            // Follows the same pattern as GetIssueCount and adds status, page and size; for the
            // all-issues item, _status is empty and is sent as an empty status parameter.
            return new RestAsyncExecuter<List<Model.Issue>>(ApplicationParameter.EsCloudApi + string.Format("/scp/Issue/issuesByStatus?userId={0}&status={1}&page={2}&size={3}&accessToken={4}&serviceCode={5}", userId, status, page, size, accessToken, serviceCode)).ExecuteGetTask();
        }

        /// <summary>
        /// 取得Issue情报方法的后续处理
        /// </summary>
        /// <param name="issues"></param>
        private void GetIssuesHandler(List<Model.Issue> issues)
        {
            // Runs on the window's dispatcher; a null list leaves the grid showing the previous
            // page.
            Action action = (() =>
            {
                if (issues != null && issues != null)
                {
                    dgIssue.ItemsSource = issues;
                }
            });
            Dispatcher.Invoke(action);
        }

        /// <summary>
        /// 设定Issue情报表
        /// </summary>
        private void SetIssueGridData()
        {
            try
            {
                // Create a spinner to use with the async excuter.
                var spinner = new Spinner();
                spinner.Owner = this;

                var executer = new WPF.Utility.AsyncRequestExecuter<List<Model.Issue>>();

                // 使用spinner调用API
                executer.UseSpinner(spinner)
                    .ConfigureRequest(GetIssues(_userId, _status, _page, _size, _accessToken, _serviceCode))
                    .UseResponseHander(this.GetIssuesHandler).Execute();
            }
            catch (Exception exp)
            {
                string logMessage = this.TryFindResource("ShowIssueListERROR") as string;
                LogHelper.ExceptionLog(LOG_NAME, logMessage, exp);
            }

        }

        /// <summary>
        /// 页面设定
        /// </summary>
        private void SetPage()
        {
            // Only reflects _page and _sumPage and fetches nothing. With _sumPage 0 the total
            // shows 1, and because 1 < 0 is false, Next and Last are disabled; on page 1, First
            // and Previous are disabled.
            txtPageIndex.Text = _page.ToString();
            txtPageSum.Text = (_sumPage == 0 ? 1 : _sumPage).ToString();
            btnFirst.IsEnabled = _page > 1;
            btnPrevious.IsEnabled = _page > 1;
            btnNext.IsEnabled = _page < _sumPage;
            btnLast.IsEnabled = _page < _sumPage;
        }

        /// <summary>
        /// TreeView选择发生变更时的处理
        /// </summary>
        /// <param name="e"></param>
        private void TreeViewSelectedItemFunction(RoutedPropertyChangedEventArgs<Object> e)
        {
            CTreeViewItem itm = null;
            // The selection is read from the tree rather than from e; if it is not a
            // CTreeViewItem, _status is left as is, but page 1 is still reloaded.
            itm = treeView.SelectedItem as CTreeViewItem;

            // 根据选择菜单设定Status
            if (itm != null)
            {
                // Each branch pairs an issue item name with an update-request item name that maps
                // to the same status letter; a name that matches no branch keeps the current
                // _status.
                if (itm.Name == "itmAllIssues" || itm.Name == "itmAllIssuesUpdateRequest")
                {
                    _status = "";
                }
                else if (itm.Name == "itmClosedIssues" || itm.Name == "itmDownloadedUpdateRequest")
                {
                    _status = IssueStatus.Y.ToString();
                }
                else if (itm.Name == "itmProcessingIssues" || itm.Name == "itmApprovedUpdateRequest")
                {
                    _status = IssueStatus.N.ToString();
                }
                else if (itm.Name == "itmReturnedIssues" || itm.Name == "itmReturnedIssuesUpdateRequest")
                {
                    _status = IssueStatus.D.ToString();
                }
                else if (itm.Name == "itmWaitingIssues")
                {
                    _status = IssueStatus.T.ToString();
                }
                else if (itm.Name == "itmSubmitedUpdateRequest")
                {
                    _status = IssueStatus.I.ToString();
                }
            }
            // Any selection change returns to the first page, even one that keeps the same status.
            _page = 1;
            // Both requests run independently, so SetPage below can use a _sumPage from before the
            // new counts arrive; the count handler runs it again with the new counts.
            SetIssueStatusCount();
            SetIssueGridData();
            SetPage();
        }

        /// <summary>
        /// TreeView选择发生变更时的处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            // Deferred at Background priority, so the reload runs after the selection change has
            // been processed rather than inside the event.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new NoArgDelegate(() => TreeViewSelectedItemFunction(e)));
        }

        /// <summary>
        /// Issue一览的Image的鼠标单击处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Model.Issue issue = new Model.Issue();

            // Because Row_MouseEnter selects the row under the mouse, SelectedItem here is
            // normally the row whose image was clicked.
            issue = dgIssue.SelectedItem as Model.Issue;
            ShowIssueDetailWindow(issue);
        }

        /// <summary>
        /// IssueデータグリットをダブルクリックしてIssue詳細を表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgIssue_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click outside any row uses the current selection; a null selection opens
            // nothing.
            Model.Issue issue = dgIssue.SelectedItem as Model.Issue;
            ShowIssueDetailWindow(issue);
        }

        /// <summary>
        /// 显示Issue明细画面
        /// </summary>
        /// <param name="issue"></param>
        private void ShowIssueDetailWindow(Model.Issue issue)
        {
            if (issue != null)
            {
                // The detail window receives the issue id as a string, plus the session user id
                // and access token.
                Window detailWindow = new IssueDetailWindowHistory(issue.issueId.ToString(), _userId, _accessToken);
                // The window is owned by the window that contains this one and shown modally, so
                // this method returns only after the detail window closes.
                detailWindow.Owner = System.Windows.Window.GetWindow(this);
                detailWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Issue一览页面，最前对ページ按钮被单击时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            // Each paging button sets _page, requests that page and updates the pager at once,
            // without waiting for the grid data.
            _page = 1;
            SetIssueGridData();
            SetPage();
        }

        /// <summary>
        /// Issue一览页面的上一页按钮被单击时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Previous is enabled only while _page is above 1, so reaching this through the button
            // keeps _page at 1 or more.
            _page = _page - 1;
            SetIssueGridData();
            SetPage();
        }

        /// <summary>
        /// Issue一览页面的下一页按钮被单击时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Next is enabled only while _page is below _sumPage, so reaching this through the
            // button keeps _page within the page count.
            _page = _page + 1;
            SetIssueGridData();
            SetPage();
        }

        /// <summary>
        /// Issue一览页面的最后一页按钮被单击时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the page count last computed in GetIssueCountHandler.
            _page = _sumPage;
            SetIssueGridData();
            SetPage();
        }

        /// <summary>
        /// 数据ｇｒｉｄにLoadingRow時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgIssue_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Removing the handler before adding it keeps a single handler when the grid raises
            // LoadingRow again for a row it reuses.
            e.Row.MouseEnter -= new MouseEventHandler(Row_MouseEnter);
            e.Row.MouseEnter += new MouseEventHandler(Row_MouseEnter);
        }

        /// <summary>
        /// 选择Issue列表的一行记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Row_MouseEnter(object sender, MouseEventArgs e)
        {
            var dataGridRow = (DataGridRow)sender;
            // Selecting on hover makes the hovered row the grid's SelectedItem, which the
            // image-click and double-click handlers then read.
            this.dgIssue.SelectedIndex = dataGridRow.GetIndex();
        }

        /// <summary>
        /// 这个窗口关闭时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowBase_Closed(object sender, EventArgs e)
        {

        }
    }
}
