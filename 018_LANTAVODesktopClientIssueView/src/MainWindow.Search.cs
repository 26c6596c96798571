/*
 * Loads and pages the issue list in the main window. A tree-node click, an advanced search, a
 * column-header click or a pager button first updates shared fields: `_status`, the "Y"/"" flags
 * (`_waitingEvaluated`, `_leaveMessage`, `_updateSystemFile`, `_updateAuthFile`, `_userCollect`),
 * `_page`, `SearchByItemList` and `OrderByItemList`. It then asks the issue service for one page
 * of issues and, when the filter changed, for the status counts. The count handler picks the count
 * that matches the current filter, turns it into `_sumPage` and redraws the pager. A few handlers
 * also lay out the advanced-search panel, place tooltips and drive an Excel export on a
 * BackgroundWorker.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using M1 = System.Windows.Media.Animation;
using System.Windows.Interop;

using Microsoft.Win32;

using RestSharp;

using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Desktop.ExportExcel;

namespace LANTAVO.Desktop.Client.IssueView
{
    public partial class MainWindow : WindowBase
    {
        #region TreeViewSelectedItemChangedEventHandler

        /// <summary>
        /// Turns the node selected in the active tree (issues or update requests, chosen by
        /// `_issueType`) into `_status` plus at most one "Y" flag, then reloads counts, grid and
        /// pager. If nothing is selected or the node name matches no branch, `_status` keeps its
        /// previous value while the flags stay cleared.
        /// </summary>
        private void TreeViewSelectedItemFunction()
        {
            CTreeViewItem treeViewItem = null;
            // All flags are cleared before the node is matched, so only the flag set by the chosen
            // branch is "Y". `GetCondition_TW` and the count handler read these flags in a fixed
            // order, and a flag left over from an earlier node would win over the new one.
            _waitingEvaluated = "";
            _leaveMessage = "";
            _updateSystemFile = "";
            _updateAuthFile = "";

            _userCollect = "";

            if (_issueType == IssueType.P)
            {
                treeViewItem = treeView.SelectedItem as CTreeViewItem;
            }
            else if (_issueType == IssueType.U)
            {
                treeViewItem = treeViewUpdateRequest.SelectedItem as CTreeViewItem;
            }

            if (treeViewItem != null)
            {
                // Issue and update-request nodes share status codes: "all" maps to "",
                // closed/downloaded to Y, processing/approved to N, returned to D, and
                // waiting/submitted to T.
                if (treeViewItem.Name == "itmAllIssues" || treeViewItem.Name == "itmAllIssuesUpdateRequest")
                {
                    _status = "";
                }
                else if (treeViewItem.Name == "itmClosedIssues" ||
                    treeViewItem.Name == "itmDownloadedUpdateRequest")
                {
                    _status = IssueStatus.Y.ToString();
                    // Only the closed/downloaded branch writes an operation log record; no other
                    // node is logged here.
                    LANTAVO.Desktop.RestfulService.Record.RecordLogWriteHelper.AddOperationLogV2("IssueView_Y", LANTAVO.Desktop.RestfulService.Record.OperateType.issueClosedClicked.ToString(), "false",
                        LOG_NAME, this._userId, true, false);
                }
                else if (treeViewItem.Name == "itmProcessingIssues" || treeViewItem.Name == "itmApprovedUpdateRequest")
                {
                    _status = IssueStatus.N.ToString();
                }
                else if (treeViewItem.Name == "itmReturnedIssues" ||
                    treeViewItem.Name == "itmReturnedIssuesUpdateRequest")
                {
                    _status = IssueStatus.D.ToString();
                }
                else if (treeViewItem.Name == "itmWaitingIssues" || treeViewItem.Name == "itmWaitingUpdateRequest")
                {
                    _status = IssueStatus.T.ToString();
                }
                else if (treeViewItem.Name == "itmEvaluatedIssues")
                {
                    _status = IssueStatus.P.ToString();
                }
                else if (treeViewItem.Name == "itmSubmitedUpdateRequest")
                {
                    _status = IssueStatus.T.ToString();
                }
                else if (treeViewItem.Name == "itmWaitEvaluatedIssues")
                {
                    // Waiting-evaluated uses the same status Y as closed. The `_waitingEvaluated`
                    // flag is what tells them apart, both in the grid request and when the count
                    // handler picks a count.
                    _status = IssueStatus.Y.ToString();
                    _waitingEvaluated = "Y";
                }
                else if (treeViewItem.Name == "itmLeaveMessage")
                {
                    // An empty status means no status filter. The result set is narrowed only by
                    // the "servicecontact" condition that `GetCondition_TW` derives from this
                    // flag. The unread-only checkbox is shown so it can feed
                    // `GetCondition_Check_TW`.
                    _status = "";
                    _leaveMessage = "Y";
                    cbUnReadLeaveMessage.Visibility = Visibility.Visible;
                }
                else if (treeViewItem.Name == "itmUpdateSystemFile")
                {
                    _status = "";
                    _updateSystemFile = "Y";
                    cbUnUpdateSystemFile.Visibility = Visibility.Visible;
                }
                else if (treeViewItem.Name == "itmUpdateAuthFile")
                {
                    // Unlike the other two special nodes, the auth-file node keeps status N as
                    // well as setting its flag.
                    _status = IssueStatus.N.ToString();
                    _updateAuthFile = "Y";
                }
                else if (treeViewItem.Name == "itmCollectIssues")
                {
                    _status = "";
                    _userCollect = "Y";
                }

            }
            // The page goes back to 1 because the new filter may have fewer pages than the page
            // that was shown before.
            _page = 1;
            // The choice between plain and search-based counts is made from the raw text boxes and
            // the date combo, not from `SearchByItemList`. Any leftover text in these fields
            // therefore switches to the search-based count.
            if (string.IsNullOrWhiteSpace(txtSearch.Text) && string.IsNullOrWhiteSpace(txtSearchNo.Text) &&
                string.IsNullOrWhiteSpace(txtSearchContent.Text) && cmbSearchDateItems.SelectedIndex == -1)
            {
                SetIssueStatusCount();
            }
            else
            {
                SetIssueStatusCountbySearch();
            }

            // The grid request and the count request run asynchronously. SetPage below runs right
            // away with the _sumPage that is already there; the count handler runs it again with
            // the new count.
            SetIssueGridData();
            SetPage();
        }

        #endregion

        #region Get Issue General Data

        /// <summary>
        /// Requests status counts with no search criteria. For P it sends product, region, service
        /// code and the special-node condition; for U it sends only the session product code.
        /// Exceptions thrown while building or starting the request are logged here; a failed
        /// response goes to the error handler passed to `Error`.
        /// </summary>
        private void SetIssueStatusCount()
        {
            try
            {
                // Each request gets its own spinner owned by this window and passed to the
                // executer.
                Spinner spinner = new Spinner();
                spinner.Owner = this;
                if (_issueType == IssueType.P)
                {
                    string productCode = GetSelectedProduct();
                    string regionCode = GetSelectServiceRegion();
                    GetSelectAgent();
                    new AsyncRequestExecuter<IssueCountGetResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(_issueService.GetIssueCount(this._userId, this._accessToken,
                        productCode, _issueType.ToString(), regionCode, this._serviceCode,
                        GetCondition_TW(), GetCondition_Check_TW())
                        )
                        .UseResponseHander(GetIssueCountHandler)
                        .Error(GetIssueCountErrorHandler)
                        .Execute();
                }
                else
                {
                    new AsyncRequestExecuter<IssueCountGetResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(_issueService.GetUpdateRequestIssueCount(this._userId, this._accessToken,
                        UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, _issueType.ToString(), this._serviceCode)
                        )
                        .UseResponseHander(GetUpdateRequestIssueCountHandler)
                        .Error(GeneralErrorHandler)
                        .Execute();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get issue status count fail!", ex);
            }

        }

        /// <summary>
        /// Logs the parsed service message when there is one, otherwise the transport exception.
        /// Nothing in the UI is changed, so counts and pager keep their old values.
        /// </summary>
        private void GetIssueCountErrorHandler(IRestResponse<IssueCountGetResponse> response)
        {
            string message;
            if (ResponseErrorHelper.TryAnalysisGeneralError(response, out message))
            {
                LogHelper.ExceptionLog(LOG_NAME, "get issue status count", message);
            }
            else
            {
                LogHelper.ExceptionLog(LOG_NAME, "get issue status count", response.ErrorException);
            }
        }

        /// <summary>
        /// Maps the special-node flag to the condition string the service expects, checked in the
        /// order leave message, system file, auth file. For example, `_updateSystemFile` = "Y"
        /// gives "projectupdate", and no flag gives "".
        /// </summary>
        private string GetCondition_TW()
        {
            string condition = "";
            if ("Y".Equals(this._leaveMessage))
            {
                condition = "servicecontact";
            }
            else if ("Y".Equals(this._updateSystemFile))
            {
                condition = "projectupdate";
            }
            else if ("Y".Equals(this._updateAuthFile))
            {
                condition = "serialnumberupdate";
            }
            return condition;
        }

        /// <summary>
        /// True only for the leave-message node with its unread box checked, or the system-file
        /// node with its box checked. The auth-file node always yields false. `IsChecked` is a
        /// nullable bool, so comparing it to true treats an indeterminate state as unchecked.
        /// </summary>
        private bool GetCondition_Check_TW()
        {
            bool isSelectedFlag = false;
            if ("Y".Equals(this._leaveMessage))
            {
                if (true == this.cbUnReadLeaveMessage.IsChecked)
                {
                    isSelectedFlag = true;
                }
            }
            else if ("Y".Equals(this._updateSystemFile))
            {
                if (true == this.cbUnUpdateSystemFile.IsChecked)
                {
                    isSelectedFlag = true;
                }
            }

            return isSelectedFlag;
        }

        /// <summary>
        /// Same as `SetIssueStatusCount`, but for P it also sends `SearchByItemList` and the agent
        /// code, and its result goes to `GetIssueCountbySeacherHandler`. Its failures go to
        /// `GeneralErrorHandler`. For U it sends exactly the same request as the plain count, so
        /// search criteria do not affect update-request counts.
        /// </summary>
        private void SetIssueStatusCountbySearch()
        {
            try
            {
                Spinner spinner = new Spinner();
                spinner.Owner = this;
                if (_issueType == IssueType.P)
                {
                    string productCode = GetSelectedProduct();
                    string regionCode = GetSelectServiceRegion();
                    string agentCode = GetSelectAgent();
                    new AsyncRequestExecuter<IssueCountGetResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(_issueService.GetIssueCountbySearch(this._userId, this._accessToken,
                        productCode, _issueType.ToString(), SearchByItemList.ToArray(), regionCode, this._serviceCode,
                        agentCode, GetCondition_TW(), GetCondition_Check_TW())
                        )
                        .UseResponseHander(GetIssueCountbySeacherHandler)
                        .Error(GeneralErrorHandler)
                        .Execute();
                }
                else
                {
                    new AsyncRequestExecuter<IssueCountGetResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(_issueService.GetUpdateRequestIssueCount(this._userId, this._accessToken,
                        UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, _issueType.ToString(), this._serviceCode)
                        )
                        .UseResponseHander(GetUpdateRequestIssueCountHandler)
                        .Error(GeneralErrorHandler)
                        .Execute();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get issue status count by search fail!", ex);
            }
        }

        /// <summary>
        /// Requests the current `_page` of `_size` rows for the active tree, with the current
        /// status, filters and sort order. It does not request counts, so `_sumPage` stays as last
        /// computed.
        /// </summary>
        private void SetIssueGridData()
        {
            try
            {
                Spinner spinner = new Spinner();
                spinner.Owner = this;

                if (_issueType == IssueType.P)
                {
                    string productCode = GetSelectedProduct();
                    string regionCode = GetSelectServiceRegion();
                    string agentCode = GetSelectAgent();
                    // The waiting-evaluated argument is "Y" only when the status is Y and the
                    // waiting flag is set; a plain closed-issues query sends "". The collect flag
                    // is passed as a bool.
                    new AsyncRequestExecuter<IssuesGetResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(_issueService.GetIssuesbydescription(this._userId, this._status,
                        this._page, this._size, this._accessToken, productCode, "P", SearchByItemList.ToArray(),
                        OrderByItemList.ToArray(), regionCode, this._status == IssueStatus.Y.ToString() && "Y" == _waitingEvaluated ? "Y" : "", this._serviceCode,
                        agentCode, GetCondition_TW(), GetCondition_Check_TW(), "Y" == this._userCollect)
                        )
                        .UseResponseHander(GetIssuesHandler)
                        .Error(GeneralErrorHandler)
                        .Execute();

                }
                else if (_issueType == IssueType.U)
                {
                    // The update-request query sends neither search criteria nor sort order.
                    new AsyncRequestExecuter<IssuesGetResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(_issueService.GetUpdateRequestIssues(this._userId, this._status,
                        this._page, this._size, this._accessToken, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, _issueType.ToString(), this._serviceCode)
                        )
                        .UseResponseHander(GetUpdateRequestIssuesHandler)
                        .Error(GeneralErrorHandler)
                        .Execute();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get issuese by description data fail!", ex);
            }

        }

        /// <summary>
        /// Runs on whatever thread the executer calls back on and moves its work to the UI thread
        /// through `Dispatcher.Invoke`. It refreshes the count badges for the active tree, then
        /// stores in `_IssueCount` and `_sumPage` the single count that matches the current node.
        /// </summary>
        private void GetIssueCountHandler(IssueCountGetResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // When the response is missing, has a code other than "0" or has no count, a new
                // `IssueCount` is used instead. This lets the badge setters and page math run on
                // an object rather than on null.
                IssueCount issueCount = new IssueCount();
                if (response != null && response.Code == "0" && response.IssueCount != null)
                {
                    issueCount = response.IssueCount;
                }
                switch (_issueType)
                {
                    case IssueType.P:
                        SetIssueCount(issueCount);
                        break;
                    case IssueType.U:
                        SetUpdateRequestIssueCount(issueCount);
                        break;
                    default:
                        SetIssueCount(issueCount);
                        break;
                }

                // Taiwan-area special nodes take precedence over `_status`. Outside that area, the
                // leave-message and system-file nodes have status "" and fall through to the
                // all-issues count, while the auth-file node falls through to the processing
                // count.
                if (UserSession.Current.IsTWArea && _leaveMessage == "Y")
                {
                    this._IssueCount = issueCount.ServicecontactCount;
                    this._sumPage = CalculateSumPage(issueCount.ServicecontactCount);
                    return;
                }
                if (UserSession.Current.IsTWArea && _updateSystemFile == "Y")
                {
                    this._IssueCount = issueCount.ProjectupdateCount;
                    this._sumPage = CalculateSumPage(issueCount.ProjectupdateCount);
                    return;
                }

                if (UserSession.Current.IsTWArea && _updateAuthFile == "Y")
                {
                    this._IssueCount = issueCount.SerialnumberupdateCount;
                    this._sumPage = CalculateSumPage(issueCount.SerialnumberupdateCount);
                    return;
                }

                // An empty status, used by both the "all" node and the collected node, uses the
                // total issue count.
                if (_status == "")
                {
                    this._IssueCount = issueCount.IssuesCount;
                    this._sumPage = CalculateSumPage(issueCount.IssuesCount);
                    return;
                }
                // Closed
                if (_status == IssueStatus.Y.ToString())
                {
                    // The waiting-evaluated count is used only outside the CN area. In the CN
                    // area, that node shows the closed count even though its flag is set.
                    if (!UserSession.Current.IsCNArea && _waitingEvaluated == "Y")
                    {
                        this._IssueCount = issueCount.WaitingEvaluatedIssuesCount;
                        this._sumPage = CalculateSumPage(issueCount.WaitingEvaluatedIssuesCount);
                    }
                    else
                    {
                        this._IssueCount = issueCount.ClosedIssuesCount;
                        this._sumPage = CalculateSumPage(issueCount.ClosedIssuesCount);
                    }
                    return;
                }
                // Processing
                if (_status == IssueStatus.N.ToString())
                {
                    // The processing node counts processing and waiting issues together. For
                    // example, 7 + 3 = 10 rows with a page size of 20 gives 1 page.
                    this._IssueCount = issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount;
                    this._sumPage = CalculateSumPage(issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount);
                    return;
                }
                // Return 
                if (_status == IssueStatus.D.ToString())
                {
                    this._IssueCount = issueCount.ReturnedIssuesCount;
                    this._sumPage = CalculateSumPage(issueCount.ReturnedIssuesCount);
                    return;
                }
                // Approving
                if (_status == IssueStatus.T.ToString())
                {
                    // Status T is shared by the waiting-issues and submitted-update-request nodes,
                    // and both use the approving count.
                    this._IssueCount = issueCount.ApprovingIssuesCount;
                    this._sumPage = CalculateSumPage(issueCount.ApprovingIssuesCount);
                    return;
                }
                // Evaluated
                if (_status == IssueStatus.P.ToString())
                {
                    this._IssueCount = issueCount.EvaluatedIssuesCount;
                    this._sumPage = CalculateSumPage(issueCount.EvaluatedIssuesCount);
                    return;
                }
            }));
            // The return statements above leave only the lambda, so this second Invoke always
            // redraws the pager with whatever `_sumPage` was set, or with the old one if no branch
            // matched.
            this.Dispatcher.Invoke(new Action(SetPage));
        }

        #endregion

        #region Sum Page

        /// <summary>
        /// Returns the number of pages needed for `totalCount` rows at `_size` per page, and 0
        /// whenever the conversion fails.
        /// </summary>
        private int CalculateSumPage(int totalCount)
        {
            try
            {
                // totalCount is cast to float, so the division is done in float and the quotient keeps its
                // fraction and Math.Ceiling can round it up; integer division would drop the last
                // partial page. For example, with 45 issues and a page size of 20, 45/20 gives
                // 2.25, which rounds up to 3 pages. Zero issues gives 0 pages.
                decimal sp = Math.Ceiling(Convert.ToDecimal((float)totalCount / this._size));
                // `decimal.ToInt16` throws above 32767 pages. A `_size` of 0 makes the float
                // quotient infinite or NaN, which `Convert.ToDecimal` rejects. In both cases the
                // catch logs the error and returns 0.
                return decimal.ToInt16(sp);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "calculate sum page fail!", ex);
                return 0;
            }
        }
        #endregion

        #region OrderBy click

        /// <summary>
        /// Sorts the grid by the clicked column and always keeps exactly one entry in
        /// `OrderByItemList`. That entry is the same `orderByItem` instance each time, changed in
        /// place. Columns without a `SortMemberPath` are ignored. The current page is kept, so the
        /// grid reloads the same page number in the new order.
        /// </summary>
        private void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader columnHeader = sender as DataGridColumnHeader;
            if (columnHeader != null)
            {
                if (string.IsNullOrWhiteSpace(columnHeader.Column.SortMemberPath.ToString()))
                {
                    return;
                }
                // This branch is taken when there is no sort yet or when the clicked column is
                // already the sort column; any other column starts over ascending.
                if (this.OrderByItemList.Count == 0 ||
                    this.OrderByItemList[0].ColumnName.CompareTo(columnHeader.Column.SortMemberPath.ToString()) == 0)
                {
                    // Toggles the direction: no sort or descending becomes ascending, ascending
                    // becomes descending. For example, three clicks on one column give asc, desc,
                    // asc.
                    if (this.OrderByItemList.Count == 0 || this.OrderByItemList[0].IsAsc == false)
                    {
                        OrderByItemList.Clear();
                        this.orderByItem.ColumnName = columnHeader.Column.SortMemberPath.ToString();
                        this.orderByItem.IsAsc = true;
                        OrderByItemList.Add(this.orderByItem);
                        SetIssueGridData();
                    }
                    else
                    {
                        OrderByItemList.Clear();
                        this.orderByItem.ColumnName = columnHeader.Column.SortMemberPath.ToString();
                        this.orderByItem.IsAsc = false;
                        OrderByItemList.Add(this.orderByItem);
                        SetIssueGridData();
                    }
                }
                else
                {
                    OrderByItemList.Clear();
                    this.orderByItem.ColumnName = columnHeader.Column.SortMemberPath.ToString();
                    this.orderByItem.IsAsc = true;
                    OrderByItemList.Add(this.orderByItem);
                    SetIssueGridData();
                }
            }

        }

        #endregion

        #region Page Control

        /// <summary>
        /// Writes the page number and total into the pager of the active tree and sets which
        /// buttons are enabled. A `_sumPage` of 0 is shown as 1, so an empty list reads 1 of 1.
        /// </summary>
        private void SetPage()
        {
            switch (_issueType)
            {
                case IssueType.P:
                    this.txtPageIndex.Text = this._page.ToString();
                    this.txtPageSum.Text = (this._sumPage == 0 ? 1 : this._sumPage).ToString();
                    this.btnFirst.IsEnabled = !(this._page == 1);
                    this.btnPrevious.IsEnabled = !(this._page == 1);
                    // Next and Last are disabled only when `_page` equals `_sumPage`. With
                    // `_sumPage` 0 they stay enabled, and their click handlers then leave `_page`
                    // unchanged.
                    this.btnNext.IsEnabled = !(this._page == this._sumPage);
                    this.btnLast.IsEnabled = !(this._page == this._sumPage);
                    break;
                case IssueType.U:
                    this.txtPageIndexUpdateRequest.Text = this._page.ToString();
                    this.txtPageSumUpdateRequest.Text = (this._sumPage == 0 ? 1 : this._sumPage).ToString();
                    this.btnFirstUpdateRequest.IsEnabled = !(this._page == 1);
                    this.btnPreviousUpdateRequest.IsEnabled = !(this._page == 1);
                    this.btnNextUpdateRequest.IsEnabled = !(this._page == this._sumPage);
                    this.btnLastUpdateRequest.IsEnabled = !(this._page == this._sumPage);
                    break;
                default:
                    this.txtPageIndex.Text = this._page.ToString();
                    this.txtPageSum.Text = (this._sumPage == 0 ? 1 : this._sumPage).ToString();
                    this.btnFirst.IsEnabled = !(this._page == 1);
                    this.btnPrevious.IsEnabled = !(this._page == 1);
                    this.btnNext.IsEnabled = !(this._page == this._sumPage);
                    this.btnLast.IsEnabled = !(this._page == this._sumPage);
                    break;
            }

        }

        /// <summary>
        /// Each pager button changes `_page`, reloads the grid and redraws the pager without asking
        /// for counts again, so the page range stays the one from the last count response.
        /// </summary>
        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            this._page = 1;
            SetIssueGridData();
            SetPage();
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Stops at page 1; clicking on the first page reloads page 1.
            if (this._page > 1)
            {
                this._page--;
            }
            SetIssueGridData();
            SetPage();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last known page; clicking on the last page reloads that page.
            if (this._page < this._sumPage)
            {
                this._page++;
            }
            SetIssueGridData();
            SetPage();
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            // With no pages counted, `_page` is left as it is while the grid is still reloaded.
            if (this._sumPage > 0)
            {
                this._page = this._sumPage;
            }
            SetIssueGridData();
            SetPage();
        }

        #endregion

        #region Search

        /// <summary>
        /// Shows the advanced panel on one 45-pixel row when the column is at least twice the
        /// panel's width plus 35. For example, a 300-pixel panel needs a column of 635 or more;
        /// otherwise the panel stacks vertically in 90 pixels.
        /// </summary>
        private void btnAdvancedQuery_Checked(object sender, RoutedEventArgs e)
        {
            if (advenceCol.ActualWidth >= 0 + stkpAdvanced.ActualWidth * 2 + 35d)
            {
                this.stkpAdvanced.Orientation = Orientation.Horizontal;
                this.advenceRow.Height = new System.Windows.GridLength(45);
            }
            else
            {
                this.stkpAdvanced.Orientation = Orientation.Vertical;
                this.advenceRow.Height = new GridLength(90);
            }
            // The simple search box is cleared and disabled. Text left in it would otherwise count
            // as search input in `TreeViewSelectedItemFunction`.
            ImgSearch.IsEnabled = false;
            this.txtSearch.Text = "";
            this.txtSearch.IsEnabled = false;
        }

        /// <summary>
        /// Collapses the advanced row to zero height and brings back the simple search box. The
        /// advanced fields and `SearchByItemList` are left as they are.
        /// </summary>
        private void btnAdvancedQuery_Unchecked(object sender, RoutedEventArgs e)
        {
            this.advenceRow.Height = new GridLength(0);
            ImgSearch.IsEnabled = true;
            this.txtSearch.Text = "";
            this.txtSearch.IsEnabled = true;
        }

        /// <summary>
        /// Rebuilds `SearchByItemList` from the advanced fields and then runs the search. Name and
        /// content become LIKE items whose column names come from the text boxes' Tag values. The
        /// date item takes its column from the combo's Tag and its operator from the selected
        /// item's Tag.
        /// </summary>
        private void btnSearchData_Click(object sender, RoutedEventArgs e)
        {
            SearchByItemList.Clear();
            string userName = this.txtSearchNo.Text.Trim();
            string userContent = this.txtSearchContent.Text.Trim();
            // The dates are read by `Convert.ToDateTime` with the current culture and written as
            // yyyy/MM/dd using en-US format data. The "/" separator therefore stays a slash
            // whatever the user's culture.
            DateTimeFormatInfo usDtfi = new CultureInfo("en-US").DateTimeFormat;
            string dateS = this.dpSearchStartDate.Text.ToString();
            if (!string.IsNullOrEmpty(dateS))
            {
                dateS = Convert.ToDateTime(dateS).ToString("yyyy/MM/dd", usDtfi);
            }
            string dateE = this.dpSearchEndDate.Text.ToString();
            if (!string.IsNullOrEmpty(dateE))
            {
                dateE = Convert.ToDateTime(dateE).ToString("yyyy/MM/dd", usDtfi);
            }
            // `_startDate` and `_endDate` are cleared and then set only from a date filter that
            // passes the checks below.
            _startDate = _endDate = "";
            if (!string.IsNullOrEmpty(userName))
            {
                searchByItem = new SearchByItem();
                searchByItem.ColumnsName = txtSearchNo.Tag?.ToString();
                searchByItem.SearchType = "LIKE";
                searchByItem.Description = userName;
                SearchByItemList.Add(searchByItem);
            }
            if (!string.IsNullOrEmpty(userContent))
            {
                searchByItem = new SearchByItem();
                searchByItem.ColumnsName = txtSearchContent.Tag?.ToString();
                searchByItem.SearchType = "LIKE";
                searchByItem.Description = userContent;
                SearchByItemList.Add(searchByItem);
            }
            if (this.cmbSearchDateItems.SelectedIndex >= 0)
            {
                // Option 5 is a range and needs both dates. Any other option needs only the start
                // picker, the only one shown for those options.
                if (this.cmbSearchDateItems.SelectedIndex == 5)//it must between A and B.
                {
                    if (!string.IsNullOrEmpty(dateS) && !string.IsNullOrEmpty(dateE))
                    {
                        searchByItem = new SearchByItem();
                        searchByItem.ColumnsName = this.cmbSearchDateItems.Tag.ToString();
                        searchByItem.SearchType = ((ComboBoxItem)this.cmbSearchDateItems.SelectedItem).Tag.ToString();
                        // The range is sent as the two quoted dates joined by AND, for example
                        // 'start' AND 'end' with both in yyyy/MM/dd.
                        searchByItem.Description = "'" + dateS + "'" + " AND " + "'" + dateE + "'";
                        SearchByItemList.Add(searchByItem);
                        _startDate = dateS;
                        _endDate = dateE;
                    }
                    else
                    {
                        // The early return skips the query. `SearchByItemList` has already been
                        // cleared and may already hold the text items added above.
                        LogHelper.ExceptionLog(LOG_NAME, "select date error.", "date not finish");
                        ScpMessageBox.Show(this.TryFindResource("ShowDateError").ToString(), MessageBoxImage.Asterisk);
                        return;
                    }

                }
                else if (!string.IsNullOrEmpty(dateS))
                {
                    searchByItem = new SearchByItem();
                    searchByItem.ColumnsName = this.cmbSearchDateItems.Tag.ToString();
                    searchByItem.SearchType = ((ComboBoxItem)this.cmbSearchDateItems.SelectedItem).Tag.ToString();
                    searchByItem.Description = dateS;
                    SearchByItemList.Add(searchByItem);
                    // Options 0 and 2 store the date as a start bound and options 1 and 3 as an
                    // end bound; any other single-date option stores it as both.
                    if (this.cmbSearchDateItems.SelectedIndex == 0 || this.cmbSearchDateItems.SelectedIndex == 2)
                    {
                        _startDate = dateS;
                    }
                    else if (this.cmbSearchDateItems.SelectedIndex == 1 || this.cmbSearchDateItems.SelectedIndex == 3)
                    {
                        _endDate = dateS;
                    }
                    else
                    {
                        _startDate = dateS;
                        _endDate = dateS;
                    }

                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, "select date error.", "date not finish");
                    ScpMessageBox.Show(this.TryFindResource("ShowDateError").ToString(), MessageBoxImage.Asterisk);
                    return;
                }
            }

            this.SetIssueStatusbySearch();

        }

        /// <summary>
        /// Resets to page 1 and requests the first page with the new criteria, exactly as
        /// `SetIssueGridData` would. It then requests the search-based counts. The pager is not
        /// redrawn here.
        /// </summary>
        private void SetIssueStatusbySearch()
        {
            this._page = 1;
            try
            {
                Spinner spinner = new Spinner();
                spinner.Owner = this;
                if (_issueType == IssueType.P)
                {
                    string productCode = GetSelectedProduct();
                    string regionCode = GetSelectServiceRegion();
                    string agentCode = GetSelectAgent();
                    new AsyncRequestExecuter<IssuesGetResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(_issueService.GetIssuesbydescription(this._userId, this._status, this._page,
                        this._size, this._accessToken, productCode, "P", SearchByItemList.ToArray(),
                        OrderByItemList.ToArray(), regionCode, this._status == IssueStatus.Y.ToString() && "Y" == _waitingEvaluated ? "Y" : "",
                        this._serviceCode, agentCode, GetCondition_TW(), GetCondition_Check_TW(), "Y" == this._userCollect)
                        )
                        .UseResponseHander(GetIssuesHandler)
                        .Error(GeneralErrorHandler)
                        .Execute();

                }
                else if (_issueType == IssueType.U)
                {
                    new AsyncRequestExecuter<IssuesGetResponse>()
                        .UseSpinner(spinner)
                        .ConfigureRequest(_issueService.GetUpdateRequestIssues(this._userId, this._status,
                        this._page, this._size, this._accessToken, UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode, _issueType.ToString(), this._serviceCode)
                        )
                        .UseResponseHander(GetUpdateRequestIssuesHandler)
                        .Error(GeneralErrorHandler)
                        .Execute();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get issuese by description fail!", ex);
            }
            SetIssueStatusCountbySearch();
        }

        #endregion

        #region ToolTipOpenedHandler

        /// <summary>
        /// Converts point (4, 0) of the tooltip's target into tooltip coordinates. A positive Y
        /// means the tooltip's origin lies above the target, and the tooltip is then placed on top.
        /// The horizontal offset is stored in Tag as the left side of a Thickness. It is measured
        /// before the placement changes.
        /// </summary>
        private void ToolTipOpenedHandler(object sender, RoutedEventArgs e)
        {
            ToolTip toolTip = (ToolTip)sender;
            Point point = toolTip.PlacementTarget.TranslatePoint(new Point(4, 0), toolTip);
            if (point.Y > 0)
            {
                toolTip.Placement = PlacementMode.Top;
            }
            toolTip.Tag = new Thickness(point.X, -1.5, 0, -1.5);
        }

        #endregion

        #region Search By Date

        /// <summary>
        /// With no date option selected, all date inputs are hidden. Any option shows the start
        /// picker, and only option 5 also shows the "between" text and the end picker, matching the
        /// range check in `btnSearchData_Click`.
        /// </summary>
        private void cmbSearchDateItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbSearchDateItems.SelectedIndex < 0)
            {
                this.dpSearchStartDate.Visibility = System.Windows.Visibility.Hidden;
                this.txbBewteen.Visibility = System.Windows.Visibility.Hidden;
                this.dpSearchEndDate.Visibility = System.Windows.Visibility.Hidden;
            }
            if (cmbSearchDateItems.SelectedIndex >= 0)
            {
                this.dpSearchStartDate.Visibility = System.Windows.Visibility.Visible;
                this.txbBewteen.Visibility = System.Windows.Visibility.Hidden;
                this.dpSearchEndDate.Visibility = System.Windows.Visibility.Hidden;
                if (cmbSearchDateItems.SelectedIndex == 5)
                {
                    this.txbBewteen.Visibility = System.Windows.Visibility.Visible;
                    this.dpSearchEndDate.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        #endregion

        #region ExportExcel

        /// <summary>
        /// The export button only calls `SaveExcelFile`; `DoWork`, `AfterWork` and
        /// `Worker_ProgressChanged` below are the BackgroundWorker handlers.
        /// </summary>
        private void btnPrintExcelFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SaveExcelFile();
        }
        /// <summary>
        /// BackgroundWorker runs `DoWork` on a thread-pool thread, so `PrintExcel2` runs off the UI
        /// thread.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            PrintExcel2();

        }
        /// <summary>
        /// Runs when the worker completes and calls `CancelAsync` on the worker that raised the
        /// event.
        /// </summary>
        private void AfterWork(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != null)
            {
                worker.CancelAsync();
            }
        }
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Copies the reported percentage into the progress control's value.
            this.Progress.progressValue = e.ProgressPercentage;
        }

        #endregion
    }
}
