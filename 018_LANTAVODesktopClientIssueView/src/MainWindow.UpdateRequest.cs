/*
 * Handles the issue view's row actions, search input, grid copy support and the update-request
 * list for the main window. The shared field _issueType picks where an action finds its Issue: for
 * IssueType.U it reads dgIssueUpdateRequest.SelectedItem, which the row hover handlers keep
 * pointed at the row under the mouse; for other types it reads the DataContext of the clicked
 * element's parent StackPanel. Search handlers fill SearchByItemList and then call
 * SetIssueStatusbySearch, which is also the refresh used after a successful send-back, ignore or
 * detail dialog. Callbacks from async REST requests go through Dispatcher.Invoke before touching
 * controls. The count handler also rebuilds the page total from the current _status filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Services;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Client.IssueView
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        /// <summary>
        /// Asks the server whether a follow-up is allowed for the issue, and opens the follow-up
        /// dialog only when it is. The check is synchronous on the UI thread: Wait(1000) waits up
        /// to one second, and reading Result afterwards blocks until the task finishes.
        /// </summary>
        private void Image_MouseLeftButtonDown_3(object sender, MouseButtonEventArgs e)
        {
            Issue _issue = new Issue();
            // Update-request rows are found through the grid selection, which
            // Row_UpdateRequest_MouseEnter sets on hover; other list types take the Issue bound to
            // the button's StackPanel.
            switch (_issueType)
            {
                case IssueType.U:
                    _issue = dgIssueUpdateRequest.SelectedItem as Issue;
                    break;

                case IssueType.P:
                default:
                    _issue = (((sender as FrameworkElement).Parent) as StackPanel).DataContext as Issue;
                    break;
            }

            bool sendflag = false;
            SimpleResponse rsp = new SimpleResponse();
            Task<IRestResponse<SimpleResponse>> result = this._issueService.FollowUpIssueStatus(_issue.issueId.ToString(), UserSession.Current.AccessToken);

            result.Wait(1000);
            if (null != result.Result && null != result.Result.Data)
            {
                rsp = result.Result.Data;
                // Code "0" means the call itself worked; Data then says whether a follow-up may be
                // sent. "1" allows it, and any other value means the last follow-up was too
                // recent.
                if (rsp.Code == "0")
                {
                    if (rsp.Data == "1")
                    {
                        sendflag = true;
                    }
                    else
                    {
                        LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(this, TryFindResource("FollowUpFrequently") as string, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(this, TryFindResource("FollowUpFail") as string, MessageBoxImage.Error);
                    // The server's ErrMsg is wrapped in an Exception only so the log helper can
                    // record it with the localized text.
                    LogHelper.ExceptionLog("FollowUpIssueStatus", TryFindResource("FollowUpFail") as string, new Exception(rsp.ErrMsg));
                }
            }
            else
            {
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(this, TryFindResource("FollowUpFail") as string, MessageBoxImage.Error);
                LogHelper.ExceptionLog("FollowUpIssueStatus", "Error getting FollowUpIssueStatus", result.Result.Content);
                LogHelper.ExceptionLog("FollowUpIssueStatus", "Error getting FollowUpIssueStatus", result.Result.ErrorException);
            }

            // Every branch that showed a message leaves sendflag false, so the dialog opens only
            // after Code "0" with Data "1".
            if (!sendflag)
            {
                return;
            }

            // add to follow tracking
            Window followWindow = new FollowUpWindow(_issue);
            // Setting Owner keeps the modal dialog centred on and above the host window, even when
            // this control sits inside another window.
            followWindow.Owner = Window.GetWindow(this);
            followWindow.ShowDialog();
        }

        /// <summary>
        /// Builds an IssueDetailWindow, sets which of its buttons are shown from the session area
        /// and the issue's flags, and shows it as a modal dialog. A null issue, as from a
        /// double-click with no selection, does nothing.
        /// </summary>
        private void ShowIssueDetailWindow(Issue issue)
        {
            if (null != issue)
            {
                this.issueDetailWindow = new IssueDetailWindow(issue.issueId.ToString(), this._userId, this._accessToken, issue.issueStatus.ToString());
                this.issueDetailWindow.Owner = Window.GetWindow(this);

                // Evaluation is offered only outside the CN area, only for closed (status Y)
                // issues still waiting for evaluation, and only to the issue's own user; the issue
                // is handed to the dialog so its evaluate button can act on it.
                if (false == UserSession.Current.IsCNArea && true == issue.waitingEvaluatedIssue && issue.issueStatus == IssueStatus.Y.ToString() && issue.userId == _userId)
                {
                    issueDetailWindow.btnEvaluateIssue.Visibility = Visibility.Visible;
                    issueDetailWindow._evaluateIssue = issue;
                }
                else
                {
                    issueDetailWindow.btnEvaluateIssue.Visibility = Visibility.Collapsed;
                }
                // The leave-message, update-system-file and auth-install buttons are all limited
                // to the TW area and each depends on its own flag on the issue.
                if (UserSession.Current.IsTWArea && true == issue.serviceContact)
                {
                    issueDetailWindow.btnViewLeaveMessage.Visibility = Visibility.Visible;
                }
                else
                {
                    issueDetailWindow.btnViewLeaveMessage.Visibility = Visibility.Collapsed;
                }
                if (UserSession.Current.IsTWArea && true == issue.projectUpdate)
                {
                    issueDetailWindow.btnUpdateSystemFile.Visibility = Visibility.Visible;
                }
                else
                {
                    issueDetailWindow.btnUpdateSystemFile.Visibility = Visibility.Collapsed;
                }

                if (UserSession.Current.IsTWArea && true == issue.serialNumberUpdate)
                {
                    issueDetailWindow.btnUpdateAuthInstall.Visibility = Visibility.Visible;
                }
                else
                {
                    issueDetailWindow.btnUpdateAuthInstall.Visibility = Visibility.Collapsed;
                }
                // Exactly one of the collect and cancel-collect buttons is visible, chosen by
                // whether the user has already collected the issue.
                if (true == issue.userCollect)
                {
                    issueDetailWindow.btnCancelCollectIssue.Visibility = Visibility.Visible;
                    issueDetailWindow.btnCollectIssue.Visibility = Visibility.Collapsed;
                }
                else
                {
                    issueDetailWindow.btnCancelCollectIssue.Visibility = Visibility.Collapsed;
                    issueDetailWindow.btnCollectIssue.Visibility = Visibility.Visible;
                }
                bool? result = this.issueDetailWindow.ShowDialog();
                // A true dialog result means something changed, so the list and counters are
                // reloaded with the current search.
                if (true == result)
                {
                    SetIssueStatusbySearch();
                }

                // The field refers to the dialog only while it is open.
                this.issueDetailWindow = null;
            }
        }

        /// <summary>
        /// Opens the evaluation link for the chosen issue and records the action under the issue's
        /// crmId. In the CN area the click does nothing, matching the rule that hides the evaluate
        /// button there.
        /// </summary>
        private void BtnEvaluateIssue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Issue _issue = new Issue();
            switch (_issueType)
            {
                case IssueType.U:
                    _issue = dgIssueUpdateRequest.SelectedItem as Issue;
                    break;

                case IssueType.P:
                default:
                    _issue = (((sender as FrameworkElement).Parent) as StackPanel).DataContext as Issue;
                    break;
            }
            if (false == UserSession.Current.IsCNArea)
            {
                this.ShowEvaluationLink(_issue);
                RecordLogWriteHelper.AddIssueEvaluationOperationLog(_issue.crmId, "IssueView_Evaluate", _userId);
            }
        }

        private void dgIssue_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        /// <summary>
        /// Hovering a row selects it, so actions that read SelectedIndex or SelectedItem act on the
        /// row under the mouse.
        /// </summary>
        private void Row_MouseEnter(object sender, MouseEventArgs e)
        {
            DataGridRow row = (DataGridRow)sender;
            this.dgIssue.SelectedIndex = row.GetIndex();
        }

        /// <summary>
        /// Enter starts a simple search: earlier advanced filters and search items are cleared, and
        /// one LIKE condition is added when the box holds more than whitespace. An empty box
        /// therefore reloads with no filter.
        /// </summary>
        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.ClearAdvancedQueryData();
                this.SearchByItemList.Clear();

                if (!string.IsNullOrEmpty(this.txtSearch.Text.Trim()))
                {
                    searchByItem = new SearchByItem();
                    // The column to search is carried in the text box's Tag; the check uses the
                    // trimmed text, but the condition stores the text as typed.
                    searchByItem.ColumnsName = this.txtSearch.Tag.ToString();
                    searchByItem.SearchType = "LIKE";
                    searchByItem.Description = this.txtSearch.Text.ToString();
                    SearchByItemList.Add(searchByItem);
                }

                this.SetIssueStatusbySearch();
            }
        }

        /// <summary>
        /// Same single LIKE condition as the Enter path, but this method adds to SearchByItemList
        /// without clearing it first.
        /// </summary>
        private void imgIssueSubmit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ClearAdvancedQueryData();
            if (!string.IsNullOrEmpty(this.txtSearch.Text.Trim()))
            {
                searchByItem = new SearchByItem();
                searchByItem.ColumnsName = this.txtSearch.Tag.ToString();
                searchByItem.SearchType = "LIKE";
                searchByItem.Description = this.txtSearch.Text.ToString();
                SearchByItemList.Add(searchByItem);
            }
            this.SetIssueStatusbySearch();
        }

        /// <summary>
        /// Decides whether the grid's context menu may open and remembers which cell it was opened
        /// on. The visual tree is walked up from the clicked element until a DataGridCell is found,
        /// or the root is passed and obj becomes null.
        /// </summary>
        private void dataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid == null)
            {
                return;
            }
            DependencyObject obj = e.OriginalSource as DependencyObject;
            while (obj != null && !(obj is DataGridCell))
            {
                obj = VisualTreeHelper.GetParent(obj);
            }

            DataGridCell cell = obj as DataGridCell;
            ContextMenu contextMenu = dataGrid.ContextMenu;
            // No cell was found, as on a header or empty grid area, so marking the event handled
            // stops the menu from opening.
            if (null == obj)
            {
                e.Handled = true;
                return;
            }
            // Template columns are excluded because their content is not a plain TextBlock that
            // the copy command can read.
            if (cell.Column is DataGridTemplateColumn)
            {
                e.Handled = true;
                return;
            }

            // The cell is kept in the menu's Tag; CopyCommand_Executed accepts a DataGridCell
            // parameter as its first source.
            dataGrid.ContextMenu.Tag = obj;
        }

        private void CopyCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Copies a cell's text to the clipboard as Unicode text. A DataGridCell passed as the
        /// command parameter wins; otherwise the grid's current cell is used, resolved through its
        /// content element's Parent.
        /// </summary>
        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string value = string.Empty;
            try
            {
                DataGridCell selectedCell = e.Parameter as DataGridCell;
                if (selectedCell != null)
                {
                    TextBlock textBlk = selectedCell.Content as TextBlock;
                    if (textBlk != null)
                    {
                        value = textBlk.Text;
                        // The "Cell:" prefix is used only in the failure log message; the
                        // clipboard gets the plain text.
                        value = "Cell:" + value;

                        System.Windows.Clipboard.SetText(textBlk.Text, TextDataFormat.UnicodeText);
                    }

                    // A parameter cell always ends the command here, even when its content is not
                    // a TextBlock and nothing was copied.
                    e.Handled = true;
                    return;
                }

                DataGrid datagrid = sender as DataGrid;
                selectedCell = (DataGridCell)(datagrid.CurrentCell.Column.GetCellContent(datagrid.CurrentCell.Item).Parent);

                if (null != selectedCell)
                {
                    TextBlock textBlk = selectedCell.Content as TextBlock;
                    if (textBlk != null)
                    {
                        value = textBlk.Text;
                        value = "Cell:" + value;
                        System.Windows.Clipboard.SetText(textBlk.Text, TextDataFormat.UnicodeText);
                    }

                    e.Handled = true;
                }
            }
            catch (Exception exp)
            {
                // Exceptions from either path, such as a missing current cell or a clipboard
                // error, are logged and not rethrown.
                LogHelper.ExceptionLog(LOG_NAME, value + " copy value fail.", exp);
            }
        }

        /// <summary>
        /// With zero or one product there is nothing to switch between, so the tree refresh is
        /// skipped.
        /// </summary>
        private void cmbProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cmbProduct.Items.Count <= 1)
            {
                return;
            }
            this.TreeViewSelectedItemFunction();
        }

        #region UpdateRequest

        /// <summary>
        /// Applies a count response on the UI thread: it updates the counters for the current list
        /// type and recomputes the page total for the current status filter. A failed or empty
        /// response falls back to a newly built IssueCount instead of keeping the previous numbers.
        /// </summary>
        private void GetUpdateRequestIssueCountHandler(IssueCountGetResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                IssueCount issueCount = new IssueCount();
                if (null != response && response.Code == "0" && null != response.IssueCount)
                {
                    issueCount = response.IssueCount;
                }

                switch (_issueType)
                {


                    case IssueType.U:
                        this.SetUpdateRequestIssueCount(issueCount);
                        break;

                    case IssueType.P:
                    default:
                        this.SetIssueCount(issueCount);
                        break;
                }


                // update pagination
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
                    _sumPage = CalculateSumPage(issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount);
                }
                else if (_status == IssueStatus.D.ToString())
                {
                    _sumPage = CalculateSumPage(issueCount.ReturnedIssuesCount);
                }
                else if (_status == IssueStatus.T.ToString())
                {
                    _sumPage = CalculateSumPage(issueCount.ApprovingIssuesCount);
                }
                else if (_status == IssueStatus.P.ToString())
                {
                    _sumPage = CalculateSumPage(issueCount.EvaluatedIssuesCount);
                }
                SetPage();

            }), new object[0]);
        }

        /// <summary>
        /// Writes each update-request tree item's badge number and hides the badge when its count
        /// is zero. The approved item shows processing plus waiting, and both the submitted and
        /// waiting items show the approving count.
        /// </summary>
        private void SetUpdateRequestIssueCount(IssueCount issueCount)
        {
            this.itmAllIssuesUpdateRequest.ItemNum = issueCount.IssuesCount.ToString();
            this.itmDownloadedUpdateRequest.ItemNum = issueCount.ClosedIssuesCount.ToString();
            this.itmApprovedUpdateRequest.ItemNum = (issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount).ToString();
            this.itmSubmitedUpdateRequest.ItemNum = issueCount.ApprovingIssuesCount.ToString();
            this.itmReturnedIssuesUpdateRequest.ItemNum = issueCount.ReturnedIssuesCount.ToString();
            this.itmWaitingUpdateRequest.ItemNum = issueCount.ApprovingIssuesCount.ToString();

            this.itmAllIssuesUpdateRequest.ItemNumVisibility = issueCount.IssuesCount == 0 ? Visibility.Collapsed : Visibility.Visible;
            this.itmDownloadedUpdateRequest.ItemNumVisibility = issueCount.ClosedIssuesCount == 0 ? Visibility.Collapsed : Visibility.Visible;
            this.itmApprovedUpdateRequest.ItemNumVisibility = (issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount) == 0 ? Visibility.Collapsed : Visibility.Visible;
            this.itmSubmitedUpdateRequest.ItemNumVisibility = issueCount.ApprovingIssuesCount == 0 ? Visibility.Collapsed : Visibility.Visible;
            this.itmReturnedIssuesUpdateRequest.ItemNumVisibility = issueCount.ReturnedIssuesCount == 0 ? Visibility.Collapsed : Visibility.Visible;
            this.itmWaitingUpdateRequest.ItemNumVisibility = issueCount.ApprovingIssuesCount == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Loads one page of update requests for the current user, status, page, size, product and
        /// service code, blocking until the request completes. Any failure is logged and an empty
        /// list is returned, so callers never get null.
        /// </summary>
        private List<Issue> GetUpdateRequestIssues()
        {
            List<Issue> issues = new List<Issue>();
            try
            {
                Task<IRestResponse<IssuesGetResponse>> taskIssues = this._issueService
                    .GetUpdateRequestIssues(_userId, _status, _page, _size, _accessToken, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, _issueType.ToString(), this._serviceCode);
                taskIssues.Wait();

                // ErrorException
                if (null != taskIssues.Result.ErrorException)
                {
                    // A transport error is wrapped with the localized message and thrown only to
                    // reach the catch below, which logs it.
                    throw new Exception(TryFindResource("GetUpdateRequestListERROR") as string, taskIssues.Result.ErrorException);
                }
                else if (null != taskIssues.Result.Data && null != taskIssues.Result.Data.Issues)
                {
                    issues = taskIssues.Result.Data.Issues;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetUpdateRequestListERROR") as string, ex);
            }
            return issues;
        }

        /// <summary>
        /// A null response or issue list leaves the grid's current rows in place.
        /// </summary>
        private void GetUpdateRequestIssuesHandler(IssuesGetResponse issues)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (null != issues && null != issues.Issues)
                {
                    this.dgIssueUpdateRequest.ItemsSource = issues.Issues;
                }
            }), new object[0]);
        }

        /// <summary>
        /// Only a left double-click opens details; the selected item may be null, which
        /// ShowIssueDetailWindow ignores.
        /// </summary>
        private void dgIssueUpdateRequest_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            Issue issue = dgIssueUpdateRequest.SelectedItem as Issue;
            this.ShowIssueDetailWindow(issue);
        }

        /// <summary>
        /// Rows can be reused and LoadingRow raised again for them, so the handler is removed
        /// before it is added to keep one subscription per row.
        /// </summary>
        private void dgIssueUpdateRequest_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.MouseEnter -= new MouseEventHandler(Row_UpdateRequest_MouseEnter);
            e.Row.MouseEnter += new MouseEventHandler(Row_UpdateRequest_MouseEnter);
        }

        private void Row_UpdateRequest_MouseEnter(object sender, MouseEventArgs e)
        {
            DataGridRow row = (DataGridRow)sender;
            this.dgIssueUpdateRequest.SelectedIndex = row.GetIndex();
        }

        /// <summary>
        /// Starts the external operation program in version-confirm mode for the selected update
        /// request. Each issue field is appended with its flag only when it is not blank, and
        /// quoted as needed; for example, a productVersion of "1.0 beta" adds -pv "1.0 beta".
        /// </summary>
        private void btnViewVersion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Issue issue = dgIssueUpdateRequest.SelectedItem as Issue;
            if (null == issue)
            {
                return;
            }

            StringBuilder sb = new StringBuilder(" -m Version -type Confirm");

            string productCode = issue.productCode;
            if (!String.IsNullOrWhiteSpace(productCode))
            {
                sb.Append(" -p ");
                sb.Append(QuoteArgument(productCode));
            }

            string programCode = issue.programCode;
            if (!String.IsNullOrWhiteSpace(programCode))
            {
                sb.Append(" -tk ");
                sb.Append(QuoteArgument(programCode));
            }

            string productVersion = issue.productVersion;
            if (!String.IsNullOrWhiteSpace(productVersion))
            {
                sb.Append(" -pv ");
                sb.Append(QuoteArgument(productVersion));
            }

            string programVersion = issue.programVersion;
            if (!String.IsNullOrWhiteSpace(programVersion))
            {
                sb.Append(" -vs ");
                sb.Append(QuoteArgument(programVersion));
            }

            string issueId = issue.issueId.ToString();
            if (!String.IsNullOrWhiteSpace(issueId))
            {
                sb.Append(" -issueId ");
                sb.Append(QuoteArgument(issueId));
            }

            string status = issue.issueStatus;
            if (!String.IsNullOrWhiteSpace(status))
            {
                sb.Append(" -issuestatus ");
                sb.Append(QuoteArgument(status));
            }

            string pathAssemb = AppDomain.CurrentDomain.BaseDirectory;
            string errMsg;
            // The program is resolved from the application's base directory, which is also its
            // working directory; if launching fails, the returned error text is shown.
            if (!SubProcessSrv.OpenWithParams(Path.Combine(pathAssemb, OPERATION_EXE), sb.ToString(), pathAssemb, out errMsg))
            {
                ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Quotes a value as one Windows command-line argument. Values with no space, tab or double
        /// quote, including the empty string, are returned unchanged, because backslashes are
        /// literal unless they come before a quote. Null is never passed here, since callers check
        /// for blank values first.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0)
            {
                return value;
            }

            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            // Backslashes are counted instead of copied, because their meaning depends on the next
            // character.
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, each held backslash is doubled and one more escapes the quote,
                // so a\" becomes a\\\" inside the quotes; before any other character the
                // backslashes stay as counted. For example, say "hi" becomes "say \"hi\"".
                quoted.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                quoted.Append(ch);
            }
            // Trailing backslashes are doubled so the closing quote is not escaped: a b\ becomes
            // "a b\\".
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Sends the selected issue back, showing a spinner owned by this window. Update requests
        /// use SendBackUpdateRequestIssue; other types use SendBackIssue. Both pass an empty third
        /// argument.
        /// </summary>
        private void btnIgnore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Issue _issue = new Issue();
            Spinner spinner = new Spinner();
            spinner.Owner = this;
            switch (_issueType)
            {
                case IssueType.U:
                    _issue = dgIssueUpdateRequest.SelectedItem as Issue;
                    new AsyncRequestExecuter<SimpleResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(this._issueService.SendBackUpdateRequestIssue(_issue.issueId.ToString(), UserSession.Current.AccessToken, ""))
                        .UseResponseHander(IgnorePatchResponseHandler)
                        .Error(IgnorePatchRequestErrorHandler)
                        .Execute();
                    break;

                default:
                case IssueType.P:
                    // This path casts the sender to Image, so the button must be an Image inside a
                    // StackPanel bound to an Issue.
                    _issue = (((sender as Image).Parent) as StackPanel).DataContext as Issue;
                    new AsyncRequestExecuter<SimpleResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(this._issueService.SendBackIssue(_issue.issueId.ToString(), UserSession.Current.AccessToken, ""))
                        .UseResponseHander(IgnorePatchResponseHandler)
                        .Error(IgnorePatchRequestErrorHandler)
                        .Execute();
                    break;
            }
        }

        /// <summary>
        /// Issues the same requests as btnIgnore_MouseLeftButtonDown; only the response and error
        /// handlers differ, so only the messages shown differ.
        /// </summary>
        private void btnSendBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Issue _issue = new Issue();
            Spinner spinner = new Spinner();
            spinner.Owner = this;
            switch (_issueType)
            {
                case IssueType.U:
                    _issue = dgIssueUpdateRequest.SelectedItem as Issue;
                    new AsyncRequestExecuter<SimpleResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(this._issueService.SendBackUpdateRequestIssue(_issue.issueId.ToString(), UserSession.Current.AccessToken, ""))
                        .UseResponseHander(SendBackResponseHandler)
                        .Error(SendBackRequestErrorHandler)
                        .Execute();
                    break;

                default:
                case IssueType.P:
                    _issue = (((sender as Image).Parent) as StackPanel).DataContext as Issue;
                    new AsyncRequestExecuter<SimpleResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(this._issueService.SendBackIssue(_issue.issueId.ToString(), UserSession.Current.AccessToken, ""))
                        .UseResponseHander(SendBackResponseHandler)
                        .Error(SendBackRequestErrorHandler)
                        .Execute();
                    break;
            }
        }

        /// <summary>
        /// On Code "0", shows the ignore confirmation and reloads the list; otherwise shows the
        /// server's ErrMsg and logs it. Runs on the dispatcher because it is called back from the
        /// async request.
        /// </summary>
        private void IgnorePatchResponseHandler(SimpleResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (response.Code == "0")
                {
                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(this, this.TryFindResource("IgnoreUpdate") as String, MessageBoxImage.Information);
                    this.SetIssueStatusbySearch();
                }
                else
                {
                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(this, response.ErrMsg, MessageBoxImage.Error);
                    LoggerUtils.ExceptionLog("Issue", this.TryFindResource("0001IgnoreUpdateERROR") as String, new Exception(response.ErrMsg));
                }
            }), new object[0]);
        }

        /// <summary>
        /// Handles a failed ignore request. The transport error is logged first; a general error
        /// message is derived from the response when possible, otherwise the localized fallback is
        /// used. The message box is then shown on the UI thread.
        /// </summary>
        private void IgnorePatchRequestErrorHandler(IRestResponse<SimpleResponse> response)
        {
            LoggerUtils.ExceptionLog("Issue", response.ErrorMessage, response.ErrorException);

            String errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError<SimpleResponse>(response, out errorMsg, null))
            {
                errorMsg = this.TryFindResource("IgnoreUpdateERROR") as String;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }), new object[0]);
        }

        /// <summary>
        /// Same flow as IgnorePatchResponseHandler, with send-back messages.
        /// </summary>
        private void SendBackResponseHandler(SimpleResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (response.Code == "0")
                {
                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(this, this.TryFindResource("SendBackSuccess") as string, MessageBoxImage.Information);
                    this.SetIssueStatusbySearch();
                }
                else
                {
                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(this, response.ErrMsg, MessageBoxImage.Error);
                    LoggerUtils.ExceptionLog("Issue", this.TryFindResource("0010SendBackERROR") as String, new Exception(response.ErrMsg));
                }
            }), new object[0]);
        }

        /// <summary>
        /// Same flow as IgnorePatchRequestErrorHandler, with the send-back fallback message.
        /// </summary>
        private void SendBackRequestErrorHandler(IRestResponse<SimpleResponse> response)
        {
            LoggerUtils.ExceptionLog("Issue", response.ErrorMessage, response.ErrorException);

            String errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError<SimpleResponse>(response, out errorMsg, null))
            {
                errorMsg = this.TryFindResource("SendBackERROR") as String;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }), new object[0]);
        }
        #endregion UpdateRequest

        /// <summary>
        /// Reacts to a tree selection after the selection change finishes: the work is queued at
        /// Background priority rather than run inside the event.
        /// </summary>
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {

                // Both filter checkboxes are hidden first, so at most one is visible afterwards,
                // and only for the P list type.
                this.cbUnReadLeaveMessage.Visibility = System.Windows.Visibility.Collapsed;
                this.cbUnUpdateSystemFile.Visibility = System.Windows.Visibility.Collapsed;
                if (_issueType == IssueType.P)
                {
                    CTreeViewItem item = null;
                    item = this.treeView.SelectedItem as CTreeViewItem;
                    if (null != item)
                    {
                        // Choosing the leave-message or update-system-file item shows and ticks
                        // its matching "unread"/"not updated" checkbox before the list is
                        // reloaded.
                        if (item.Name == "itmLeaveMessage")
                        {
                            this.cbUnReadLeaveMessage.IsChecked = true;
                            this.cbUnReadLeaveMessage.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (item.Name == "itmUpdateSystemFile")
                        {
                            this.cbUnUpdateSystemFile.IsChecked = true;
                            this.cbUnUpdateSystemFile.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }

                this.TreeViewSelectedItemFunction();
            }));
        }
    }
}
