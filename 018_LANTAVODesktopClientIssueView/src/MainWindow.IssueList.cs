/*
 * Drives the issue list of the main window. It fetches per-status issue counts and pages of issues
 * from the issue service, fills the side-menu count badges, and binds issues into the grid. It
 * also handles the per-row confirm, view, evaluate and complaint buttons and the browser-based
 * evaluation link. Filter fields (_issueType, _status, _waitingEvaluated, _leaveMessage,
 * _updateSystemFile, _updateAuthFile) decide which count drives paging. The count handler writes
 * _IssueCount and _sumPage before calling SetPage. Response handlers marshal their UI work through
 * Dispatcher.Invoke, and the combo-box readers also cache the current selection into _product,
 * _serviceRegion and _agent as a side effect.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Client.IssueView
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        #region 取得IssueCount

        #region Set IssueCount Event
        /// <summary>
        /// Callback for the issue-count request. All of its work runs inside Dispatcher.Invoke
        /// because it updates menu badges and paging state. It first fills the badges, then picks
        /// the single count matching the active filter, stores it in _IssueCount, and derives the
        /// page total from it.
        /// </summary>
        private void GetIssueCountbySeacherHandler(IssueCountGetResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                IssueCount issueCount = new IssueCount();

                // Code "0" marks success; a null response, any other code or a missing payload
                // leaves the default-constructed counts in place, so badges and paging still get a
                // value instead of failing.
                if (response != null && response.Code == "0" && response.IssueCount != null)
                {
                    issueCount = response.IssueCount;
                }

                // Update-request issues (type U) use their own badge setter; every other issue
                // type shares SetIssueCount.
                switch (_issueType)
                {
                    case IssueType.U:
                        SetUpdateRequestIssueCount(issueCount);
                        break;
                    default:
                        SetIssueCount(issueCount);
                        break;
                }

                // Branch order is the priority: the leave-message flag wins over the system-file
                // flag, which wins over the auth-file flag. These flags only count in the TW area;
                // elsewhere, or when none is "Y", _status alone decides.
                if (UserSession.Current.IsTWArea && _leaveMessage == "Y")
                {
                    _IssueCount = issueCount.ServicecontactCount;
                    _sumPage = CalculateSumPage(issueCount.ServicecontactCount);
                }
                else if (UserSession.Current.IsTWArea && _updateSystemFile == "Y")
                {
                    _IssueCount = issueCount.ProjectupdateCount;
                    _sumPage = CalculateSumPage(issueCount.ProjectupdateCount);
                }
                else if (UserSession.Current.IsTWArea && _updateAuthFile == "Y")
                {
                    _IssueCount = issueCount.SerialnumberupdateCount;
                    _sumPage = CalculateSumPage(issueCount.SerialnumberupdateCount);
                }
                else
                {
                    // An empty status means the unfiltered list. A status that matches none of the
                    // branches below leaves _IssueCount and _sumPage at their previous values.
                    if (_status == "")
                    {
                        _IssueCount = issueCount.IssuesCount;
                        _sumPage = CalculateSumPage(issueCount.IssuesCount);
                    }
                    else if (_status == IssueStatus.Y.ToString())
                    {
                        // Outside the CN area, status Y with _waitingEvaluated "Y" pages over the
                        // waiting-for-evaluation count; in the CN area status Y always uses the
                        // closed count.
                        if (!UserSession.Current.IsCNArea && _waitingEvaluated == "Y")
                        {
                            //待評價
                            _IssueCount = issueCount.WaitingEvaluatedIssuesCount;
                            _sumPage = CalculateSumPage(issueCount.WaitingEvaluatedIssuesCount);
                        }
                        else
                        {
                            //已結案
                            _IssueCount = issueCount.ClosedIssuesCount;
                            _sumPage = CalculateSumPage(issueCount.ClosedIssuesCount);
                        }
                    }
                    else if (_status == IssueStatus.N.ToString())
                    {
                        // Status N merges two counters, e.g. 3 processing and 2 waiting give 5
                        // items to page over; the processing badge in SetIssueCount shows the same
                        // sum, so the two must change together.
                        _IssueCount = issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount;
                        _sumPage = CalculateSumPage(issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount);
                    }
                    else if (_status == IssueStatus.D.ToString())
                    {
                        _IssueCount = issueCount.ReturnedIssuesCount;
                        _sumPage = CalculateSumPage(issueCount.ReturnedIssuesCount);
                    }
                    else if (_status == IssueStatus.T.ToString())
                    {
                        _IssueCount = issueCount.ApprovingIssuesCount;
                        _sumPage = CalculateSumPage(issueCount.ApprovingIssuesCount);
                    }
                    else if (_status == IssueStatus.P.ToString())
                    {
                        _IssueCount = issueCount.EvaluatedIssuesCount;
                        _sumPage = CalculateSumPage(issueCount.EvaluatedIssuesCount);
                    }
                }
                // Called once both _IssueCount and _sumPage hold the values for the chosen filter,
                // since it is expected to read them.
                SetPage();
            }));
        }
        #endregion

        #region Get IssueCount
        /// <summary>
        /// Synchronous count fetch that blocks on the request task. Any failure is logged and the
        /// default-constructed IssueCount is returned instead. Reading both selections also
        /// refreshes the _product and _serviceRegion caches.
        /// </summary>
        private IssueCount GetIssueCount()
        {
            IssueCount issueCount = new IssueCount();
            string product = GetSelectedProduct();
            string serviceRegion = GetSelectServiceRegion();

            try
            {
                Task<IRestResponse<IssueCountGetResponse>> responseTask = this._issueService.GetUpdateRequestIssueCount(_userId,
                                                                    _accessToken, product, _issueType.ToString(), _serviceCode);
                // Wait blocks the calling thread until the request finishes; an exception from the
                // task arrives wrapped and is caught below.
                responseTask.Wait();

                // RestSharp reports transport failures through ErrorException rather than
                // throwing, so it is rethrown here, wrapped with the localized message, to reach
                // the shared catch and log.
                if (responseTask.Result.ErrorException != null)
                {
                    throw new Exception(TryFindResource("GetIssueCountERROR") as string, responseTask.Result.ErrorException);
                }
                // If Data is null this dereference throws into the catch below, and the method
                // falls back to the default counts.
                issueCount = responseTask.Result.Data.IssueCount;
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get issue count fail!", e);
            }

            return issueCount;
        }
        #endregion

        #region Set 各項IssueCount
        /// <summary>
        /// Writes each menu item's number text, then decides badge visibility. Most badges collapse
        /// at zero. The evaluated badge needs both the CN area and a non-zero count. The
        /// waiting-evaluation badge shows outside CN even at zero. The leave-message, system-file
        /// and auth-file badges show only in the TW area, zero included. The collect badge is
        /// always shown.
        /// </summary>
        private void SetIssueCount(IssueCount issueCount)
        {
            this.itmAllIssues.ItemNum = issueCount.IssuesCount.ToString();
            this.itmClosedIssues.ItemNum = issueCount.ClosedIssuesCount.ToString();
            this.itmProcessingIssues.ItemNum = (issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount).ToString();
            // The "waiting" menu item shows the approving count; it pairs with status T in the
            // count handler.
            this.itmWaitingIssues.ItemNum = issueCount.ApprovingIssuesCount.ToString();
            this.itmReturnedIssues.ItemNum = issueCount.ReturnedIssuesCount.ToString();
            this.itmEvaluatedIssues.ItemNum = issueCount.EvaluatedIssuesCount.ToString();
            this.itmWaitEvaluatedIssues.ItemNum = issueCount.WaitingEvaluatedIssuesCount.ToString();
            this.itmLeaveMessage.ItemNum = issueCount.ServicecontactCount.ToString();
            this.itmUpdateSystemFile.ItemNum = issueCount.ProjectupdateCount.ToString();
            this.itmUpdateAuthFile.ItemNum = issueCount.SerialnumberupdateCount.ToString();
            this.itmCollectIssues.ItemNum = issueCount.UserCollectCount.ToString();

            this.itmAllIssues.ItemNumVisibility = issueCount.IssuesCount == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.itmClosedIssues.ItemNumVisibility = issueCount.ClosedIssuesCount == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.itmProcessingIssues.ItemNumVisibility = (issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount) == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.itmWaitingIssues.ItemNumVisibility = issueCount.ApprovingIssuesCount == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.itmReturnedIssues.ItemNumVisibility = issueCount.ReturnedIssuesCount == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            // Nested conditional: outside the CN area the badge is always collapsed; inside it, it
            // collapses only when the count is zero.
            this.itmEvaluatedIssues.ItemNumVisibility = (!UserSession.Current.IsCNArea) ?
                                                          System.Windows.Visibility.Collapsed :
                                                          issueCount.EvaluatedIssuesCount == 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            this.itmWaitEvaluatedIssues.ItemNumVisibility = UserSession.Current.IsCNArea
                                                          ? System.Windows.Visibility.Collapsed
                                                          : System.Windows.Visibility.Visible;
            this.itmLeaveMessage.ItemNumVisibility = !UserSession.Current.IsTWArea
                                                          ? System.Windows.Visibility.Collapsed
                                                          : System.Windows.Visibility.Visible;
            this.itmUpdateSystemFile.ItemNumVisibility = !UserSession.Current.IsTWArea
                                                          ? System.Windows.Visibility.Collapsed
                                                          : System.Windows.Visibility.Visible;
            this.itmUpdateAuthFile.ItemNumVisibility = !UserSession.Current.IsTWArea
                                              ? System.Windows.Visibility.Collapsed
                                              : System.Windows.Visibility.Visible;
            this.itmCollectIssues.ItemNumVisibility = System.Windows.Visibility.Visible;
        }
        #endregion
        #endregion

        #region 取得產品還有服務區域的Code
        /// <summary>
        /// Index 0 of the product combo acts as "no filter" and yields an empty code. Otherwise the
        /// code comes from the ProductInfo stored in the item's Tag. _product is overwritten on
        /// every call, so a cleared selection also clears the cache.
        /// </summary>
        private string GetSelectedProduct()
        {
            string product = string.Empty;

            if (this.cmbProduct.SelectedIndex > 0)
            {
                ComboBoxItem cbi = this.cmbProduct.SelectedItem as ComboBoxItem;

                if (cbi != null)
                {
                    ProductInfo productOrg = cbi.Tag as ProductInfo;

                    if (productOrg != null)
                    {
                        product = productOrg.ProductCode;
                    }
                }
            }
            _product = product;

            return product;
        }

        /// <summary>
        /// Same index-0 rule as the product combo, but the region code is the string form of the
        /// item's Tag; _serviceRegion is overwritten on every call.
        /// </summary>
        private string GetSelectServiceRegion()
        {
            string serviceRegion = string.Empty;

            if (this.cmbServiceRegion.SelectedIndex > 0)
            {
                ComboBoxItem cbi = this.cmbServiceRegion.SelectedItem as ComboBoxItem;

                if (cbi != null)
                {
                    serviceRegion = cbi.Tag.ToString();
                }
            }
            _serviceRegion = serviceRegion;

            return serviceRegion;
        }

        /// <summary>
        /// The agent filter only applies while its combo is visible; a hidden combo yields an empty
        /// agent even if an item is still selected, and _agent is updated to match.
        /// </summary>
        private string GetSelectAgent()
        {
            string agent = string.Empty;

            if (this.cmbAgentIssue.Visibility == System.Windows.Visibility.Visible && this.cmbAgentIssue.SelectedIndex > 0)
            {
                ComboBoxItem cbi = this.cmbAgentIssue.SelectedItem as ComboBoxItem;

                if (cbi != null)
                {
                    agent = cbi.Tag.ToString();
                }
            }
            _agent = agent;

            return agent;
        }
        #endregion

        #region 取得Issues
        /// <summary>
        /// Synchronous fetch of page _page, of size _size, for the current _status and product. A
        /// failure or missing payload is logged and yields an empty list, so the result can be
        /// bound directly without null checks.
        /// </summary>
        private List<LANTAVO.Desktop.RestfulService.Issue.Issue> GetIssues()
        {
            string product = GetSelectedProduct();
            List<LANTAVO.Desktop.RestfulService.Issue.Issue> issues = new List<LANTAVO.Desktop.RestfulService.Issue.Issue>();

            try
            {
                Task<IRestResponse<IssuesGetResponse>> responseTask = this._issueService.GetIssues(_userId, _status, _page, _size,
                   _accessToken, product, "P", _serviceCode);

                responseTask.Wait();

                if (responseTask.Result.ErrorException != null)
                {
                    throw new Exception(TryFindResource("GetIssueListERROR") as string, responseTask.Result.ErrorException);
                }

                if (responseTask.Result.Data != null && responseTask.Result.Data.Issues != null)
                {
                    issues = responseTask.Result.Data.Issues;
                }
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get issues fail!", e);
            }

            return issues;
        }

        #region Get Issues Event
        /// <summary>
        /// Callback for the issue-page request. Outside the CN area, the status Y plus
        /// waiting-evaluation view is narrowed on the client. Only issues flagged as waiting for
        /// evaluation and owned by the current user are kept; other views bind the server list
        /// unchanged.
        /// </summary>
        private void GetIssuesHandler(IssuesGetResponse issues)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (issues != null && issues.Issues != null)
                {
                    if (!UserSession.Current.IsCNArea && _status == "Y" && _waitingEvaluated == "Y")
                    {
                       this.dgIssue.ItemsSource = issues.Issues.FindAll(p => p.waitingEvaluatedIssue && p.userId == this._userId);
                    }
                    else
                    {
                        this.dgIssue.ItemsSource = issues.Issues;
                    }
                    
                    // Runs after binding so the header arrow reflects the last requested ordering
                    // for the freshly loaded rows.
                    SetOrderByProperty();

                    // One-shot jump from another page: when the flag is "Y" and exactly one row
                    // came back, that row's leave-message list opens modally. The flag is cleared
                    // before the dialog opens and again afterwards, so later reloads never reopen
                    // it.
                    if (!UserSession.Current.IsCNArea && this.dgIssue.Items.Count == 1 && _isTurnToLeaveMessageByOtherPage == "Y")
                    {
                        _isTurnToLeaveMessageByOtherPage = "";
                        IssueLeaveMessageListWindow issueLeaveMessageListWindow = new IssueLeaveMessageListWindow(this.dgIssue.Items[0] as LANTAVO.Desktop.RestfulService.Issue.Issue, this._accessToken);
                        issueLeaveMessageListWindow.Owner = Window.GetWindow(this);
                        // ShowDialog blocks inside the synchronous Dispatcher.Invoke, so this
                        // handler does not return until the dialog is closed.
                        issueLeaveMessageListWindow.ShowDialog();
                    }
                    _isTurnToLeaveMessageByOtherPage = "";
                }
            }));
            // Runs after Invoke returns, i.e. after any dialog opened above has been closed.
            LogHelper.OperationLog(LOG_NAME, "get issuese success!");
        }
        #endregion
        #endregion

        #region 共用方法
        /// <summary>
        /// RESTful Error Handler(只記錄LOG)
        /// </summary>
        /// <param name="response"></param>
        private void GeneralErrorHandler<T>(IRestResponse<T> response)
        {
            string errorMsg;

            // Checks run in order: a parsed general error message first, then the transport
            // exception, then ErrMsg if the response is a ResponseBase. If none applies, nothing
            // is logged.
            if (ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                LogHelper.ExceptionLog(LOG_NAME, "request error", errorMsg);
            }
            else if (response.ErrorException != null)
            {
                LogHelper.ExceptionLog(LOG_NAME, "request error", response.ErrorException);
            }
            else
            {
                ResponseBase r = response as ResponseBase;
                if (r == null) { return; }
                LogHelper.ExceptionLog(LOG_NAME, "request error", r.ErrMsg);
            }
        }

        /// <summary>
        /// 將最後排序項目的符號更新到對應的欄位上
        /// </summary>
        private void SetOrderByProperty()
        {
            // Only the first entry of OrderByItemList is shown as the sort arrow; an empty list
            // leaves the headers untouched.
            if (OrderByItemList.Count <= 0)
            {
                return;
            }

            var orderByItem = OrderByItemList[0];
            string orderByColumnName = orderByItem.ColumnName;
            // 找出對應的欄位
            var column = dgIssue.Columns.SingleOrDefault(c => c.SortMemberPath == orderByColumnName);
            // SingleOrDefault allows at most one column per SortMemberPath (two would throw); no
            // match leaves every header as it is.
            if (column != null)
            {
                column.SortDirection = orderByItem.IsAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;
            }
        }

        #endregion

        #region 過濾twitter男神
        /// <summary>
        /// Has the object-to-bool shape of a collection-view filter. An item passes only when its
        /// description contains the substring "55".
        /// </summary>
        private bool MaleFilter(object item)
        {
            LANTAVO.Desktop.RestfulService.Issue.Issue _issue = new LANTAVO.Desktop.RestfulService.Issue.Issue();
            _issue = (item as LANTAVO.Desktop.RestfulService.Issue.Issue);

            if (_issue.issueDescription.Contains("55"))
            {
                return true;
            }
            else
                return false;
        }
        #endregion

        #region ToolTip的點擊事件
        /// <summary>
        /// Each click creates and shows a new, non-modal history window, so repeated clicks open
        /// separate windows.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainWindowHistory mw = new MainWindowHistory();
            mw.Show();
        }
        #endregion

        #region 確認按鈕事件

        /// <summary>
        /// Update-request issues (type U) are taken from the update-request grid's selected row.
        /// Other types take the issue from the DataContext of the StackPanel holding the clicked
        /// image, so the action hits the row whose button was pressed, regardless of grid
        /// selection. Both paths send the session access token with an empty third argument. They
        /// show a spinner owned by this window and share the same response and error handlers.
        /// </summary>
        private void btnConfirm_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LANTAVO.Desktop.RestfulService.Issue.Issue responseIssue = new LANTAVO.Desktop.RestfulService.Issue.Issue();

            Spinner spinner = new Spinner();
            spinner.Owner = this;

            switch (_issueType)
            {
                case IssueType.U:
                    responseIssue = this.dgIssueUpdateRequest.SelectedItem as LANTAVO.Desktop.RestfulService.Issue.Issue;

                    new AsyncRequestExecuter<IssuePutResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(this._issueService.ConfirmUpdateRequestIssue(responseIssue.issueId.ToString(), UserSession.Current.AccessToken, ""))
                    .UseResponseHander((response) => { ConfirmResponseHandler(response); })
                    .Error((response) => { ConfirmRequestErrorHandler(response); })
                    .Execute();
                    break;
                default:
                    responseIssue = (((Image)sender).Parent as StackPanel).DataContext as LANTAVO.Desktop.RestfulService.Issue.Issue;

                    new AsyncRequestExecuter<IssuePutResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(this._issueService.ConfirmIssue(responseIssue.issueId.ToString(), UserSession.Current.AccessToken, ""))
                    .UseResponseHander((response) => { ConfirmResponseHandler(response); })
                    .Error((response) => { ConfirmRequestErrorHandler(response); })
                    .Execute();
                    break;

            }
        }

        #region Set IssueStatus Event
        /// <summary>
        /// On code "0" shows a success message, then refreshes the list through
        /// SetIssueStatusbySearch; an exception from that refresh is logged rather than shown. Any
        /// other code shows a generic error and logs the server's ErrMsg.
        /// </summary>
        private void ConfirmResponseHandler(IssuePutResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (response.Code == "0")
                {
                    try
                    {
                        ScpMessageBox.Show(this, TryFindResource("ConfirmSuccess") as string, MessageBoxImage.Asterisk);

                        SetIssueStatusbySearch();
                    }
                    catch (Exception ex)
                    {
                        LoggerUtils.ExceptionLog("Issue", TryFindResource("0007ERROR") as string, ex);
                    }
                }
                else
                {
                    ScpMessageBox.Show(this, TryFindResource("ConfirmERROR") as string, MessageBoxImage.Error);
                    LoggerUtils.ExceptionLog("Issue", TryFindResource("0008ConfirmERROR") as string, new Exception(response.ErrMsg));
                }
            }));
        }
        #endregion

        #region 與Server請求時出現錯誤或逾時
        /// <summary>
        /// Logs the raw failure first, then prefers a parsed general error for the user and falls
        /// back to RestSharp's ErrorMessage; the message box is shown through the dispatcher.
        /// </summary>
        private void ConfirmRequestErrorHandler(IRestResponse<IssuePutResponse> response)
        {
            LoggerUtils.ExceptionLog("Issue", response.ErrorMessage, response.ErrorException);

            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                //若非General Error，則直接使用ErrorMessage
                errorMsg = response.ErrorMessage;
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }

        #endregion
        #endregion

        #region 檢視按鈕Event
        /// <summary>
        /// Picks the issue by the same rule as the confirm button (update-request selection for
        /// type U, the clicked row otherwise) and opens its detail window.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LANTAVO.Desktop.RestfulService.Issue.Issue _issue = new LANTAVO.Desktop.RestfulService.Issue.Issue();

            switch (_issueType)
            {
                case IssueType.U:
                    _issue = this.dgIssueUpdateRequest.SelectedItem as LANTAVO.Desktop.RestfulService.Issue.Issue;
                    break;
                default:
                    _issue = (((Image)sender).Parent as StackPanel).DataContext as LANTAVO.Desktop.RestfulService.Issue.Issue;
                    break;
            }

            ShowIssueDetailWindow(_issue);
        }

        /// <summary>
        /// Only a left double-click opens details. The issue comes from the current cell's row,
        /// which may differ from the row under the mouse if focus sits elsewhere.
        /// </summary>
        private void dgIssue_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            LANTAVO.Desktop.RestfulService.Issue.Issue _issue = this.dgIssue.CurrentCell.Item as LANTAVO.Desktop.RestfulService.Issue.Issue;
            ShowIssueDetailWindow(_issue);
        }
        #endregion
        #region 評價按鈕Event
        /// <summary>
        /// Outside the CN area, evaluation goes through the browser link flow; in the CN area it
        /// opens EvaluationGradeWindow modally. That window call differs from the complaint button
        /// only in its last argument, false here and true there.
        /// </summary>
        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            LANTAVO.Desktop.RestfulService.Issue.Issue _issue = new LANTAVO.Desktop.RestfulService.Issue.Issue();

            switch (_issueType)
            {
                case IssueType.U:
                    _issue = this.dgIssueUpdateRequest.SelectedItem as LANTAVO.Desktop.RestfulService.Issue.Issue;
                    break;
                default:
                    _issue = (((Image)sender).Parent as StackPanel).DataContext as LANTAVO.Desktop.RestfulService.Issue.Issue;
                    break;
            }

            if (!UserSession.Current.IsCNArea)
            {
                ShowEvaluationLink(_issue);
            }
            else
            {
                EvaluationGradeWindow issueSatisfyWindow = new EvaluationGradeWindow(3, _issue.issueId.ToString(), false);
                issueSatisfyWindow.Owner = Window.GetWindow(this);
                issueSatisfyWindow.ShowDialog();
            }
        }
        #endregion

        #region 投訴按鈕Event
        /// <summary>
        /// Same issue-selection rule as the other row buttons; opens EvaluationGradeWindow modally
        /// with its last argument set to true.
        /// </summary>
        private void Image_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            LANTAVO.Desktop.RestfulService.Issue.Issue _issue = new LANTAVO.Desktop.RestfulService.Issue.Issue();

            switch (_issueType)
            {
                case IssueType.U:
                    _issue = this.dgIssueUpdateRequest.SelectedItem as LANTAVO.Desktop.RestfulService.Issue.Issue;
                    break;
                default:
                    _issue = (((Image)sender).Parent as StackPanel).DataContext as LANTAVO.Desktop.RestfulService.Issue.Issue;
                    break;
            }

            EvaluationGradeWindow issueSatisfyWindow = new EvaluationGradeWindow(3, _issue.issueId.ToString(), true);
            issueSatisfyWindow.Owner = Window.GetWindow(this);
            issueSatisfyWindow.ShowDialog();
        }
        #endregion

        #region 評價連結
        /// <summary>
        /// Requests evaluation-link data for the issue's crmId and serviceCode, with a spinner
        /// owned by this window; GetEvaluationLinkInfoHandler builds and opens the link from the
        /// reply.
        /// </summary>
        private void ShowEvaluationLink(LANTAVO.Desktop.RestfulService.Issue.Issue issue)
        {
            Spinner spinner = new Spinner();
            spinner.Owner = this;

            new AsyncRequestExecuter<SatisfyEvaluateLinkInfoResponse>()
            .UseSpinner(spinner)
            .ConfigureRequest(this._evaluationService.GetEvaluationLinkInfo(issue.crmId, issue.serviceCode, _userId, this._accessToken))
            .UseResponseHander((response) => { GetEvaluationLinkInfoHandler(response); })
            .Error((response) => { GetEvaluationLinkInfoErrorHandler(response); })
            .Execute();
        }

        /// <summary>
        /// Handles the link reply on the UI thread. An issue already evaluated only gets a message.
        /// Otherwise the page name gets a language suffix and the query string is built from
        /// rendnum (k1) and mainkey (k2). The URL is then opened in a supported browser.
        /// </summary>
        private void GetEvaluationLinkInfoHandler(SatisfyEvaluateLinkInfoResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                SatisfyEvaluateData linkInfo = new SatisfyEvaluateData();

                if (response != null && response.Code == "0" && response.SatisfyEvaluateData != null)
                {
                    linkInfo = response.SatisfyEvaluateData;
                    if (linkInfo.isEvaluated)
                    {
                        ScpMessageBox.Show(this, TryFindResource("IssueIsEvaluated") as string, MessageBoxImage.Error);
                        return;
                    }

                    string newPath = "satisfy_400new";
                    string url = "https://eservice.example/satisfyNew/";


                    // Only vi-VN, en-US and th-TH add a suffix, e.g. en-US gives
                    // satisfy_400new_en.aspx; any other language uses the unsuffixed page.
                    if (UserSession.Current.Language.Equals("vi-VN"))
                    {
                        newPath = newPath + "_vn";
                    }
                    else if (UserSession.Current.Language.Equals("en-US"))
                    {
                        newPath = newPath + "_en";
                    }
                    else if (UserSession.Current.Language.Equals("th-TH"))
                    {
                        newPath = newPath + "_th";
                    }

                    url = url + newPath + ".aspx?k1=" + linkInfo.rendnum + "&k2=" + linkInfo.mainkey;


                    var support = this.DicMarketBrowser;

                    string id;

                    // DicMarketBrowser lists the supported browsers; when none is found, the user
                    // gets that list instead of a browser and the method stops.
                    if (!UrlOpenBrowserHelper.TryGetOpenBrowser(support, out id))
                    {
                        StringBuilder sb = new StringBuilder(this.TryFindResource("NotInstallSupportBorwser1") as string);
                        bool hasOne = false;
                        //提醒支援瀏覽器清單
                        foreach (BrowserInfo item in support.Values)
                        {
                            // Each entry is appended as name, colon, version and the "、"
                            // separator, e.g. two browsers A 1.0 and B 2.0 give "A:1.0、B:2.0、"
                            // before trimming.
                            sb.Append(item.DisplayName);
                            sb.Append(":");
                            sb.Append(item.Version.ToString());
                            sb.Append("、");
                            hasOne = true;
                        }

                        int i = sb.Length;//字串個數

                        // When at least one entry was written, the last character is the trailing
                        // separator, so it is removed and the closing text appended. With an empty
                        // list only the opening text is shown.
                        if (hasOne && i > 0)
                        {
                            sb.Remove(i - 1, 1);
                            sb.Append(this.TryFindResource("NotInstallSupportBorwser2") as string);
                        }

                        ScpMessageBox.Show(sb.ToString(), MessageBoxImage.Information);
                        return;
                    }

                    // The browser id found above is the program to start and the URL is passed as
                    // its argument.
                    Process.Start(id, url);
                    LogHelper.OperationLog(LOG_NAME, "EvaluationLink: " + url);
                }
                else if (response == null)
                {
                    // Each failure branch has its own tag: ERROR001 for a null response, ERROR002
                    // for a non-zero code, ERROR003 for missing link data. The shown message tells
                    // them apart and the log records the matching detail.
                    ScpMessageBox.Show(this, "[ERROR001]" + TryFindResource("GetEvaluationLinkFail"), MessageBoxImage.Error);
                    LogHelper.ExceptionLog(LOG_NAME, "get EvaluationLinkInfo fail, response is empty.", new Exception("response is empty."));
                }
                else if (response.Code != "0")
                {
                    ScpMessageBox.Show(this, "[ERROR002]" + TryFindResource("GetEvaluationLinkFail"), MessageBoxImage.Error);
                    LogHelper.ExceptionLog(LOG_NAME, "get EvaluationLinkInfo fail, response.Code = " + response.Code, new Exception(response.ErrMsg));
                }
                else if (response.SatisfyEvaluateData == null)
                {
                    ScpMessageBox.Show(this, "[ERROR003]" + TryFindResource("GetEvaluationLinkFail"), MessageBoxImage.Error);
                    LogHelper.ExceptionLog(LOG_NAME, "get EvaluationLinkInfo fail, SatisfyEvaluateData is null", new Exception(response.ErrMsg));
                }
            }));
        }

        /// <summary>
        /// Logs the transport-level failure, then shows the generic localized link-failure message
        /// on the UI thread.
        /// </summary>
        private void GetEvaluationLinkInfoErrorHandler(IRestResponse<SatisfyEvaluateLinkInfoResponse> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);

            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                //若非General Error，則直接使用ErrorMessage
                errorMsg = response.ErrorMessage;
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(this, TryFindResource("GetEvaluationLinkFail") as string, MessageBoxImage.Error);
            }));
        }
        #endregion
    }
}
