/*
 * Exports the issue search result to an Excel file and drives the advanced-search panel that
 * produces the search conditions. SaveExcelFile asks for a target path, stores it in saveFilePath,
 * starts _backgroundWorker and shows a modal Progress window. PrintExcel2 reports progress and
 * checks cancellation on that same worker. It re-queries the issues, fetches each issue's
 * progress, customer and ERP details, builds a DataTable plus a title, and hands both to
 * ExcelOperation. btnSearchData_MouseLeftButtonDown and ClearAdvancedQueryData write the shared
 * SearchByItemList, _startDate and _endDate that PrintExcel2 later reads. The remaining handlers
 * toggle panel layout, refresh the tree view, or open per-issue dialogs.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Data;
using System.Text;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.ExportExcel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Common;
using System.Windows.Forms;
using LANTAVO.Desktop.Components.IM;
using System.Windows.Media;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.Core.Session;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace LANTAVO.Desktop.Client.IssueView
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        /// <summary>
        /// 準備輸出excel檔
        /// </summary>
        private void SaveExcelFile()
        {
            //檢查需要輸出数據表
            if (dgIssue.ItemsSource != null && dgIssue.Items.Count != 0)
            {
                // The try covers building the file name, showing the dialog and starting the
                // worker, so any exception here is logged and shown in a message box instead of
                // escaping the click handler.
                try
                {                    
                    // The default file name is the localized "IssueSearch" text, an underscore,
                    // today's date as yyyy-MM-dd and the .xlsx extension.
                    StringBuilder StrFileName = new StringBuilder(TryFindResource("IssueSearch").ToString());
                    StrFileName.Append("_");
                    StrFileName.Append( DateTime.Today.ToString("yyyy-MM-dd"));
                    StrFileName.Append( ".xlsx");
                    SaveFileDialog saveDialog = new SaveFileDialog();
                    saveDialog.FileName = StrFileName.ToString();
                    saveDialog.Filter = @"Excel files (*.xlsx)|*.xlsx|All files (*.*)|*.*";
                    saveDialog.Title = "Save File";
                    // This is the Windows Forms dialog. Only OK continues; Cancel or closing the
                    // dialog leaves every field unchanged and starts nothing.
                    DialogResult result = saveDialog.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        // The path is kept in a field rather than passed along, because
                        // PrintExcel2 reads it later when it calls ExcelOperation.ExcelData.
                        saveFilePath = System.IO.Path.GetFullPath(saveDialog.FileName);
                        // A click while the worker is still busy is ignored without any message,
                        // so only one export runs at a time.
                        if (!_backgroundWorker.IsBusy)
                        {
                            // prepare param for progress windows
                            string _stringContentMain = "";
                            string _stringContentSub = "";
                            // With no user conditions, PrintExcel2 falls back to a default
                            // submit-date range. The window then shows ViewMessage2 as its main
                            // text and PrintingExcel as a sub-line; with conditions it shows only
                            // PrintingExcel.
                            if (SearchByItemList.Count == 0)
                            {
                                // startdate enddate is null
                                _stringContentSub = TryFindResource("PrintingExcel").ToString();
                                _stringContentMain = TryFindResource("ViewMessage2").ToString();
                            }
                            else if(SearchByItemList.Count > 0)
                            {
                                // contain other condition
                                _stringContentSub = "";
                                _stringContentMain = TryFindResource("PrintingExcel").ToString();
                            }

                            // parameter backgroundWorker, Content, SubContent
                            Progress = new Progress(_backgroundWorker, _stringContentMain, _stringContentSub);
                            // The worker must be started before ShowDialog, because ShowDialog
                            // blocks this handler until the progress window closes.
                            _backgroundWorker.RunWorkerAsync();
                            Progress.ShowDialog();
                        }
                    }                                        
                }
                catch (Exception e)
                {
                    // The same IssuePrintToExcelERROR text is used for both the exception log
                    // entry and the message shown to the user.
                    LANTAVO.Common.LogHelper.ExceptionLog("IssuePrintToExcel", TryFindResource("IssuePrintToExcelERROR") as string, e);
                    Components.Core.Control.ScpMessageBox.Show(TryFindResource("IssuePrintToExcelERROR") as string, MessageBoxImage.Asterisk);
                }
            }
            else
            {
                // An empty grid writes nothing and is logged as an operation log entry, not as an
                // exception.
                LANTAVO.Common.LogHelper.OperationLog("IssuePrintToExcel", "Data is empty.");
                Components.Core.Control.ScpMessageBox.Show(TryFindResource("NoIssueData") as string, MessageBoxImage.Asterisk);
            }
        }

        #region excel提出方法格式二
        /// <summary>
        /// 輸出excel file
        /// </summary>
        private void PrintExcel2()
        {
            // The progress values reported in this method are 0, 10, 30, 50 and 60 on success. The
            // failure path in the finally handler jumps straight to 100.
            _backgroundWorker.ReportProgress(0);
            var excelContent = new ExcelContent();
            // The rows below are filled by column index 0 through 10. Adding or reordering a
            // column here means shifting every row[n] assignment to match. Header texts come from
            // resources, so they follow the UI language.
            var dt = new DataTable("Sheet1");
            dt.Columns.Add(TryFindResource("CRMId2").ToString(), typeof(string));
            dt.Columns.Add(TryFindResource("SubmitDate2").ToString(), typeof(string));
            dt.Columns.Add(TryFindResource("ProcessStatus2").ToString(), typeof(string));
            dt.Columns.Add(TryFindResource("ProductName2").ToString(), typeof(string));
            dt.Columns.Add(TryFindResource("SystemCode").ToString(), typeof(string));
            dt.Columns.Add(TryFindResource("SystemShortName").ToString(), typeof(string));
            dt.Columns.Add(TryFindResource("ServiceRegion2").ToString(), typeof(string));
            dt.Columns.Add(TryFindResource("IssueDesc2").ToString(), typeof(string));
            dt.Columns.Add(TryFindResource("UserContactName2").ToString(), typeof(string));
            dt.Columns.Add(TryFindResource("ProcessDate2").ToString(), typeof(string));
            dt.Columns.Add(TryFindResource("ProcessDescription2").ToString(), typeof(string));

            // The en-US DateTimeFormat gives a Gregorian calendar and a literal "/" separator, so
            // "yyyy/MM/dd" formats and parses the same way whatever the user's culture is.
            System.Globalization.DateTimeFormatInfo format = new System.Globalization.CultureInfo("en-US").DateTimeFormat;
            // Today's date comes from EsCloudDateTimeService.Instence().Now rather than the local
            // clock, formatted as yyyy/MM/dd.
            string NowTimeStr = EsCloudDateTimeService.Instence().Now.ToString("yyyy/MM/dd", format);

            // These are local copies, so the defaults filled in below affect only this export's
            // query and title, not the _startDate and _endDate fields.
            string StartDate = _startDate;
            string EndDate = _endDate;
            // One DataRow is reused per issue. Columns 0 to 8 are filled once, then each progress
            // entry sets columns 9 and 10, adds the row and starts a fresh one. As a result, only
            // the first progress row of an issue carries its CRM id, dates, product and contact;
            // later rows hold only the process date and description.
            DataRow row = dt.NewRow();
            string serviceCode = "";
            string serviceShortName = "";
            string statusText = "";
            // Both bounds are kept as date strings and compared with CompareTo, not parsed as
            // dates.
            string earliestSubmitDate = "";
            string latestSubmitDate = "";
            string agent = _agent;

            _backgroundWorker.ReportProgress(10);
            IssuesGetResponse data = null;

            //查詢條件:當使用者沒有任何查詢條件時，會搜尋"本日"與"六個月前"之間的單子
            List<SearchByItem> tmpList = new List<SearchByItem>();
            tmpList.AddRange(SearchByItemList);
            // Defaults apply only when there are no conditions at all. A missing end becomes
            // today, and a missing start becomes end minus six months. AddMonths clamps the day,
            // so an end on 31 August gives a start on the last day of February.
            if (tmpList.Count == 0)
            {
                if (string.IsNullOrWhiteSpace(EndDate))
                {
                    searchByItem = new SearchByItem();
                    searchByItem.ColumnsName = "submitTime";
                    searchByItem.SearchType = "<=";
                    // The chained assignment also updates the local EndDate, so the start default
                    // is computed from it and the title shows the same range the query used.
                    searchByItem.Description = EndDate = NowTimeStr;
                    tmpList.Add(searchByItem);
                }
                if (string.IsNullOrWhiteSpace(StartDate))
                {
                    searchByItem = new SearchByItem();
                    searchByItem.ColumnsName = "submitTime";
                    searchByItem.SearchType = ">=";
                    // The end date is parsed with the same en-US format it was written in, so the
                    // yyyy/MM/dd text round-trips regardless of culture.
                    searchByItem.Description = StartDate = Convert.ToDateTime(EndDate, format).AddMonths(-6).ToString("yyyy/MM/dd", format);
                    tmpList.Add(searchByItem);
                }
            }

            // isSuccess becomes true only in the response handler when the service returns code
            // "0". The finally handler and the check after ExecuteSynch both depend on that.
            bool isSuccess = false;
            // Every matching issue is requested as a single page 1 of size _IssueCount.
            // waitingEvaluated is "Y" only when the status filter equals IssueStatus.Y and
            // _waitingEvaluated is "Y"; otherwise it is an empty string. The code right after
            // ExecuteSynch reads isSuccess and data, so it relies on these handlers having run by
            // then.
            var requestExecuter = new WPF.Utility.AsyncRequestExecuter<IssuesGetResponse>();
            requestExecuter
                .ConfigureRequest(_issueService.GetIssuesbydescription(userId: _userId,
                                                                    status: _status,
                                                                    page: 1,
                                                                    size: _IssueCount,
                                                                    accessToken: _accessToken,
                                                                    product: _product,
                                                                    issueType: "P",
                                                                    searchByItems: tmpList.ToArray(),
                                                                    orderByItems: OrderByItemList.ToArray(),
                                                                    serviceRegion: _serviceRegion,
                                                                    waitingEvaluated: (_status == IssueStatus.Y.ToString()) && (_waitingEvaluated == "Y") ? "Y" : "",
                                                                    serviceCode: _serviceCode,
                                                                    agent: agent,
                                                                    condition_TW: GetCondition_TW(),
                                                                    condition_check_TW: GetCondition_Check_TW(),
                                                                    userCollect: (_userCollect == "Y")
                        ))
                .UseResponseHander(res =>
                {
                    // A null response is logged with the current stack trace in place of an
                    // exception, and data stays null.
                    if (res == null)
                    {
                        LANTAVO.Common.LogHelper.ExceptionLog("IssuePrintToExcel", "getting Issue information fail, response is empty.", new System.Diagnostics.StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    // Any code other than "0" counts as failure. The service's ErrMsg is logged
                    // and isSuccess stays false.
                    if (code != "0")
                    {
                        LANTAVO.Common.LogHelper.ExceptionLog("IssuePrintToExcel", "getting Issue information fail, code is " + code, res.ErrMsg);
                        return;
                    }
                    data = res;
                    isSuccess = true;
                    return;
                })
                .Error((response) =>
                {
                    // The log text combines the exception, if any, with the raw response content.
                    // TryAnalysisGeneralError may supply a more specific summary; otherwise the
                    // fixed text is used.
                    var exception = response.ErrorException;
                    StringBuilder errorMsg = new StringBuilder();
                    if (exception != null)
                    {
                        errorMsg.AppendLine(exception.ToString());
                    }
                    errorMsg.Append(response.Content);
                    string errCodeMessage;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errCodeMessage, "Error getting Issue information"))
                    {
                        errCodeMessage = "Error getting Issue information";
                    }
                    LANTAVO.Common.LogHelper.ExceptionLog("IssuePrintToExcel", errCodeMessage, errorMsg.ToString());
                    return;
                })
                .SetFinallyHandler(() =>
                {
                    // On failure the progress is pushed to 100, and the error box is shown through
                    // Dispatcher.Invoke so it runs on the window's own thread.
                    if (!isSuccess)
                    {
                        _backgroundWorker.ReportProgress(100);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            Components.Core.Control.ScpMessageBox.Show(TryFindResource("IssuePrintToExcelERROR") as string, MessageBoxImage.Asterisk);
                        }));
                    }
                })
                .ExecuteSynch(false);

            // No file is written when the query failed; the user has already been told in the
            // finally handler.
            if (!isSuccess)
            {
                return;
            }

            _backgroundWorker.ReportProgress(30);
            // Each listed issue is fetched again through GetIssueProgress, which costs one extra
            // blocking request per issue, because the progress entries are read from that detailed
            // copy.
            foreach (var varIssue in data.Issues)
            {
                // Cancellation is checked once per issue, so a stop takes effect between issues,
                // before any file is written.
                if (_backgroundWorker.CancellationPending)
                {
                    LogHelper.ExceptionLog("IssuePrintToExcel", TryFindResource("IssuePrintToExcelERROR") as string, "User Stop Print Excel.");
                    return;
                }
                //搜尋該IssueID的IssueProgress
                RestfulService.Issue.Issue issue = varIssue;
                issue = GetIssueProgress(issue.issueId.ToString());
                // GetIssueProgress returns an empty Issue on any failure, so a null submitTime or
                // issueCasedetail marks a failed fetch. That issue adds no rows, but it still
                // counts in the title's total, which uses data.Issues.Count.
                if (issue.submitTime == null || issue.issueCasedetail == null)
                {
                    LogHelper.ExceptionLog("IssuePrintToExcel", TryFindResource("GetIssueProgressERROR") as string, "Issue progress is empty, issue skipped.");
                    continue;
                }
                _customerServiceInfo = CustomerServiceInfo(issue.serviceCode, issue.productCode);

                // The title's service code and short name come from the first issue that returned
                // customer information; later issues never change them.
                if (serviceCode == "" && _customerServiceInfo != null)
                {
                    serviceShortName = _customerServiceInfo.CustomerName;
                    serviceCode = _customerServiceInfo.CustomerServiceCode;
                }

                // earliestSubmitDate and latestSubmitDate track the earliest and latest submit dates among the
                // exported issues. They are used in the title when the search gave no start or end
                // date.
                if (earliestSubmitDate == "")
                {
                    // Only the first ten characters of submitTime are kept, both here and in
                    // column 1.
                    earliestSubmitDate = issue.submitTime.Substring(0, 10);
                    latestSubmitDate = issue.submitTime.Substring(0, 10);
                }
                else
                {
                    // The string comparison gives chronological order only while the date text is
                    // fixed-width and year-first, as yyyy/MM/dd is.
                    if (earliestSubmitDate.CompareTo(issue.submitTime.Substring(0, 10)) > 0)
                    {
                        earliestSubmitDate = issue.submitTime.Substring(0, 10);
                    }
                    if (latestSubmitDate.CompareTo(issue.submitTime.Substring(0, 10)) < 0)
                    {
                        latestSubmitDate = issue.submitTime.Substring(0, 10);
                    }
                }
                //寫入第一行資料
                row[0] = issue.crmId;
                row[1] = issue.submitTime.Substring(0, 10);
                // A finished issue is marked with the placeholder "Y", which the progress loop
                // replaces with a date. Any other status becomes the localized IssueUnfinished
                // text.
                statusText = (issue.issueStatus == "Y") ? "Y" : TryFindResource("IssueUnfinished") as string;
                row[2] = statusText;
                row[3] = _customerServiceInfo == null ? "" : _customerServiceInfo.ProductName;
                row[4] = (string.IsNullOrWhiteSpace(issue.issueCasedetail.erpSystemCode) ? "" : issue.issueCasedetail.erpSystemCode);
                // The ERP system name is looked up only when the case detail has a system code,
                // which costs one more service call per such issue. A failed lookup leaves the
                // cell empty.
                row[5] = (string.IsNullOrWhiteSpace(issue.issueCasedetail.erpSystemCode) ? "" : GetErpSystemCode(issue));
                // The region code is used as a resource key; a code without a matching resource
                // is written as it is.
                row[6] = (TryFindResource(issue.serviceRegion) ?? issue.serviceRegion).ToString();
                // Trailing line breaks are stripped in two steps. "text\r\n" becomes "text\r"
                // after TrimEnd('\n') and then "text" after TrimEnd('\r'). "text\n\r" ends as
                // "text\n", because the first trim finds no '\n' at the end.
                row[7] = (string.IsNullOrWhiteSpace(issue.issueDescription) ? "" : issue.issueDescription.TrimEnd('\n').TrimEnd('\r'));
                row[8] = issue.userContact.name;

                //將所有資料寫入Table中
                foreach (var progress in issue.issueProgresses)
                {
                    // For a finished issue the status column holds the date of its first progress
                    // entry instead of "Y". Clearing statusText keeps later progress rows from
                    // overwriting it.
                    if (statusText == "Y")
                    {
                        row[2] = progress.processTime.Substring(0, 10);
                        statusText = "";
                    }
                    // The process date keeps only the first ten characters of processTime.
                    row[9] = progress.processTime.Substring(0, 10);
                    row[10] = (string.IsNullOrWhiteSpace(progress.description) ? "" : progress.description.Replace("/r/n", Environment.NewLine));

                    dt.Rows.Add(row);
                    // The fresh row starts with columns 0 to 8 empty, which is why later progress
                    // rows of the same issue show only columns 9 and 10.
                    row = dt.NewRow();
                }
            }
            _backgroundWorker.ReportProgress(50);

            // This check catches a stop requested after the last issue was processed, before the
            // title is built and the data is handed to ExcelOperation.
            if (_backgroundWorker.CancellationPending)
            {
                LogHelper.ExceptionLog("IssuePrintToExcel", TryFindResource("IssuePrintToExcelERROR") as string, "User Stop Print Excel.");
                return;
            }

            // start process issues data
            var titleContent = new ExcelTitle();
            titleContent.SubTitle = new List<List<string>>();
            titleContent.SubTitle.Add(new List<string> { TryFindResource("ServiceCode2").ToString(), serviceCode, serviceShortName});
            var sbDateRange = new StringBuilder();
            // The range uses the search dates when they are present, including the defaults set
            // above. Otherwise it uses the earliest and latest submit dates seen in the data. Each
            // side has "/" turned into "-", so "yyyy/MM/dd" prints as "yyyy-MM-dd", with the
            // SubmitDateRange text between the two sides.
            if (!String.IsNullOrWhiteSpace(StartDate))
            {
                sbDateRange.Append(StartDate.Replace('/', '-'));
            }
            else
            {
                sbDateRange.Append(earliestSubmitDate.Replace('/', '-'));
            }
            sbDateRange.Append(TryFindResource("SubmitDateRange"));            
            if (string.IsNullOrWhiteSpace(EndDate))
            {
                sbDateRange.Append(latestSubmitDate.Replace('/', '-'));
            }
            else
            {
                sbDateRange.Append(EndDate.Replace('/', '-'));
            }
            // The total is the number of issues the search returned, not the number of rows
            // written and not the number of issues actually exported.
            titleContent.SubTitle.Add(new List<string> { TryFindResource("SubmitDate2") + "：", sbDateRange.ToString(), "", TryFindResource("Total") + " " + data.Issues.Count + " " + TryFindResource("Cases") });

            // ExcelData receives the title, table and path first; PrintExcel, called further down,
            // then writes the document. That order must be kept.
            ExcelOperation.ExcelData(titleContent, dt, saveFilePath);
            _backgroundWorker.ReportProgress(60);

            if (_backgroundWorker.CancellationPending)
            {
                LogHelper.ExceptionLog("IssuePrintToExcel", TryFindResource("IssuePrintToExcelERROR") as string, "User Stop Print Excel.");
                return;
            }
            // end process issues data
            //write to excel file
            if (!ExcelOperation.PrintExcel(_backgroundWorker))
            {
                LogHelper.ExceptionLog("IssuePrintToExcel", TryFindResource("IssuePrintToExcelERROR") as string, "Create Excel Document Error.");
                return;
            }

            // Success is logged and then announced on the window's thread through
            // Dispatcher.Invoke.
            LogHelper.OperationLog("IssuePrintToExcel", TryFindResource("PrintFinish") as string);
            Dispatcher.Invoke(new Action(() =>
            {
                Components.Core.Control.ScpMessageBox.Show(TryFindResource("PrintFinish") as string, MessageBoxImage.Asterisk);
            }));
        }

        #endregion

        /// <summary>
        /// 取得ERP名稱
        /// </summary>
        private string GetErpSystemCode(RestfulService.Issue.Issue issue)
        {
            string product_code = issue.productCode; //是他issue詳細的ProductCode
            string _erpSystemName = "";
            try
            {
                // Wait() has no timeout, so the worker blocks until the ERP list request finishes.
                var response = _issueService.GetErpSystemCode(product_code, _accessToken, _serviceRegion);
                response.Wait();
                // A transport error is logged and an empty name is returned, which ends up as an
                // empty column 5.
                if (response.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog("IssuePrintToExcel", TryFindResource("GetIssueerpSystemNameERROR") as string, response.Result.ErrorException);
                    return _erpSystemName;
                }
                if (response.Result.Data != null)
                {
                    if (response.Result.Data.Result != null)
                    {
                        foreach (var _item in response.Result.Data.Result)
                        {
                            // Both codes are trimmed before comparing, so surrounding spaces on
                            // either side do not prevent a match. The first matching entry's
                            // ErpSystemName is returned.
                            if (_item.ErpSystemCode.Trim().CompareTo(issue.issueCasedetail.erpSystemCode.Trim()) == 0)
                            {
                                _erpSystemName = _item.ErpSystemName;
                                return _erpSystemName;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.ExceptionLog("IssuePrintToExcel", TryFindResource("GetIssueerpSystemNameERROR") as string, e);
            }
            // An empty string is returned when there is no data, no matching code, or an exception
            // was caught.
            return _erpSystemName;
        }
        /// <summary>
        /// Get Issue Progress By IssueId
        /// </summary>
        private RestfulService.Issue.Issue GetIssueProgress(string issueId)
        {
            // A new, empty Issue is the fallback result, so callers detect failure by checking its
            // fields rather than checking for null.
            RestfulService.Issue.Issue _progress = new RestfulService.Issue.Issue();
            //Get Issue Progress
            try
            {
                //request
                var response = _issueService.GetIssueProgress(issueId, _userId, _accessToken);
                // The request is given up to 10000 ms before its result is read.
                response.Wait(10000);
                // A transport error is logged and the empty Issue is returned, so PrintExcel2
                // skips that issue.
                if (response.Result.ErrorException != null)
                {
                    LANTAVO.Common.LogHelper.ExceptionLog("IssuePrintToExcel", TryFindResource("GetIssueProgressERROR") as string, response.Result.ErrorException);
                    return _progress;
                }
                if (response.Result.Data != null)
                {
                    if (response.Result.Data.Issue != null)
                    {
                        // The service's Issue replaces the fallback only when both the data and
                        // its Issue are present.
                        _progress = response.Result.Data.Issue;
                    }
                }
            }
            catch (Exception e)
            {
                LANTAVO.Common.LogHelper.ExceptionLog("IssuePrintToExcel", TryFindResource("GetIssueProgressERROR") as string, e);
            }
            return _progress;
        }
        /// <summary>
        /// get customer service information
        /// </summary>
        private CustomerServiceInfo CustomerServiceInfo(string serviceCode, string productCode)
        {
            CustomerServiceInfo customerServiceInfo = null;
            // A new CustomerService is created on each call. The access token comes from
            // UserSession.Current, not from the _accessToken field used by the other requests.
            ICustomerService customerService = new CustomerService();
            System.Threading.Tasks.Task<RestSharp.IRestResponse<CustomerServiceInfo>> customerServiceInfoTask = customerService.CustomerServiceInfo(serviceCode, productCode, Core.Session.UserSession.Current.AccessToken);
            // The call waits up to 1000 ms for the customer request before checking its result.
            customerServiceInfoTask.Wait(1000);
            // Data is used only when both the response and its deserialized Data are non-null.
            // Otherwise the raw content and the error are logged as two entries.
            if (customerServiceInfoTask.Result != null && customerServiceInfoTask.Result.Data != null)
            {
                customerServiceInfo = customerServiceInfoTask.Result.Data;
            }
            else
            {
                LogHelper.ExceptionLog("IssuePrintToExcel", "Error getting customer information", customerServiceInfoTask.Result.Content);
                LogHelper.ExceptionLog("IssuePrintToExcel", "Error getting customer information", customerServiceInfoTask.Result.ErrorException);
            }
            // The result is null when no data came back, so the caller checks it before reading
            // its fields.
            return customerServiceInfo;
        }

        private void btnPrintExcelFile_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The print button only starts the dialog and worker flow. The export itself happens
            // in PrintExcel2, with progress reported on _backgroundWorker.
            SaveExcelFile();
        }


        private void btnClearData_Click(object sender, RoutedEventArgs e)
        {
            ClearAdvancedQueryData();
        }

        /// <summary>
        /// This clears the inputs, the shared condition list and both date fields. A later export
        /// without a new search therefore falls back to the default six-month range.
        /// </summary>
        private void ClearAdvancedQueryData()
        {
            txtSearchNo.Text = "";
            txtSearchContent.Text = "";
            // Setting SelectedIndex to -1 makes btnSearchData skip the date condition entirely
            // until an item is chosen again.
            cmbSearchDateItems.SelectedIndex = -1;
            cmbSearchDateItems.Text = "";
            dpSearchStartDate.Text = "";
            dpSearchEndDate.Text = "";
            SearchByItemList.Clear();

            _startDate = "";
            _endDate = "";
        }

        /// <summary>
        /// When the new start date is later than the chosen end date, the end date is moved up to
        /// it. The end picker also stops offering dates before the start.
        /// </summary>
        private void dpSearchStartDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker CurrentCalendar = (DatePicker)sender;

            // For example, an end of the 10th with a new start of the 15th changes the end to the
            // 15th.
            if (dpSearchEndDate.SelectedDate != null && dpSearchEndDate.SelectedDate < CurrentCalendar.SelectedDate)
            {
                dpSearchEndDate.SelectedDate = CurrentCalendar.SelectedDate;
            }
            dpSearchEndDate.DisplayDateStart = CurrentCalendar.SelectedDate;
        }

        /// <summary>
        /// Only the start date is moved back here; unlike the start handler, no display limit is
        /// set on the start picker.
        /// </summary>
        private void dpSearchEndDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker CurrentCalendar = (DatePicker)sender;

            if (dpSearchStartDate.SelectedDate != null && dpSearchStartDate.SelectedDate > CurrentCalendar.SelectedDate)
            {
                dpSearchStartDate.SelectedDate = CurrentCalendar.SelectedDate;
            }
        }

        /// <summary>
        /// 開啟進階查詢按鈕Event
        /// </summary>
        private void OpeningAdvancedQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The panel is laid out horizontally, in a 45-unit row, only when the column is at
            // least twice the panel's width plus 35. Otherwise it stacks vertically in a 90-unit
            // row.
            if (advenceCol.ActualWidth >= stkpAdvanced.ActualWidth * 2 + 35)
            {
                stkpAdvanced.Orientation = System.Windows.Controls.Orientation.Horizontal;
                advenceRow.Height = new GridLength(45);
            }
            else
            {
                stkpAdvanced.Orientation = System.Windows.Controls.Orientation.Vertical;
                advenceRow.Height = new GridLength(90);
            }
            // While the advanced panel is open, the simple search box is cleared and disabled, and
            // its icon and background switch to the disabled look.
            ImgSearch.IsEnabled = false;
            SearchImage.Source = EmbeddedResourceToBitmapImage("LANTAVO.Desktop.Client.IssueView.Resources.ImageDisableIssueSearch.png");
            txtSearch.Text = "";
            borSearch.IsEnabled = false;
            // BrushConverter parses the ARGB hex string; ConvertFrom returns an object, so the
            // result is cast to SolidColorBrush.
            borSearch.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFEBEBEB"));
            OpeningAdvancedQuery.Visibility = Visibility.Hidden;
            ClosingAdvancedQuery.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 關閉進階查詢按鈕Event
        /// </summary>
        private void ClosingAdvancedQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A row height of 0 hides the advanced panel. The rest of this handler reverses every
            // change made when the panel was opened.
            advenceRow.Height = new GridLength(0);
            stkpAdvanced.Orientation = System.Windows.Controls.Orientation.Vertical;
            ImgSearch.IsEnabled = true;
            SearchImage.Source = EmbeddedResourceToBitmapImage("LANTAVO.Desktop.Client.IssueView.Resources.ImageEnableIssueSearch.png");
            txtSearch.Text = "";
            borSearch.IsEnabled = true;
            borSearch.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFFFFFFF"));
            OpeningAdvancedQuery.Visibility = Visibility.Visible;
            ClosingAdvancedQuery.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 將指定路徑的圖檔embeddedresource轉換成BitmapImage
        /// </summary>
        /// <param name="embeddedResource">圖檔的相對路徑.</param>
        public BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            // The resource name must be the full manifest name, namespace plus folder plus file.
            // Any exception during loading makes the method return null instead of a
            // half-initialized image.
            BitmapImage bitmap = null;
            try
            {
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                // The stream is assigned between BeginInit and EndInit, which is required for a
                // BitmapImage to accept its source.
                bitmap.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);                
                bitmap.EndInit();

            }
            catch
            {
                bitmap = null;
            }
            return bitmap;
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the btClearData control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void btClearData_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ClearAdvancedQueryData();
        }

        private void btnSearchData_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The list is cleared first, so each search replaces all previous conditions instead
            // of adding to them.
            SearchByItemList.Clear();
            string _likeNo = txtSearchNo.Text.Trim();
            string _likeContent = txtSearchContent.Text.Trim();

            DateTimeFormatInfo dtFormat = new CultureInfo("en-US").DateTimeFormat;
            // The picker text is parsed with Convert.ToDateTime in the current culture, then
            // rewritten as yyyy/MM/dd in en-US, the form used in conditions and export titles.
            string _sDatetime = dpSearchStartDate.Text.ToString(); //訓:01/19/2016 | 擬:2016/01/19
            if (!string.IsNullOrEmpty(_sDatetime))
                _sDatetime = System.Convert.ToDateTime(_sDatetime).ToString("yyyy/MM/dd", dtFormat);

            string _eDatetime = dpSearchEndDate.Text.ToString(); //訓:01/19/2016 | 擬:2016/01/19
            if (!string.IsNullOrEmpty(_eDatetime))
                _eDatetime = System.Convert.ToDateTime(_eDatetime).ToString("yyyy/MM/dd", dtFormat);

            // Both dates are reset here and set again only by a valid date condition below, so a
            // search with text conditions alone leaves them empty.
            _startDate = _endDate = "";

            if (!string.IsNullOrEmpty(_likeNo))
            {
                searchByItem = new SearchByItem();
                // The column to match comes from the text box's Tag. A missing Tag gives a null
                // column name, but the condition is still added.
                searchByItem.ColumnsName = txtSearchNo.Tag == null ? null : txtSearchNo.Tag.ToString();
                searchByItem.SearchType = "LIKE";
                searchByItem.Description = _likeNo;

                SearchByItemList.Add(searchByItem);
            }

            if (!string.IsNullOrEmpty(_likeContent))
            {
                searchByItem = new SearchByItem();
                searchByItem.ColumnsName = txtSearchContent.Tag == null ? null : txtSearchContent.Tag.ToString();
                searchByItem.SearchType = "LIKE";
                searchByItem.Description = _likeContent;

                SearchByItemList.Add(searchByItem);
            }

            // A date condition is built only when an item is selected in the combo box. The
            // operator comes from the selected item's Tag, and the column from the combo box's own
            // Tag.
            if (cmbSearchDateItems.SelectedIndex >= 0)
            {
                // Index 5 is the one choice that needs both dates. It sends the range as the
                // quoted text "'start' AND 'end'".
                if (cmbSearchDateItems.SelectedIndex == 5)
                {
                    if (!string.IsNullOrEmpty(_sDatetime) && !string.IsNullOrEmpty(_eDatetime))
                    {
                        searchByItem = new SearchByItem();
                        searchByItem.ColumnsName = cmbSearchDateItems.Tag.ToString();
                        searchByItem.SearchType = ((ComboBoxItem)cmbSearchDateItems.SelectedItem).Tag.ToString();
                        searchByItem.Description = "'" + _sDatetime + "' AND '" + _eDatetime + "'";

                        SearchByItemList.Add(searchByItem);

                        // Storing the range here lets PrintExcel2 print exactly this range in the
                        // export title and skip its default dates.
                        _startDate = _sDatetime; //填值才能排除5個月的時間限制
                        _endDate = _eDatetime; //填值才能排除5個月的時間限制

                    }
                    else
                    {
                        LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "select date error.", "date not finish");
                        LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("ShowDateError").ToString(), MessageBoxImage.Asterisk);
                        return;
                    }
                }
                else if (!string.IsNullOrEmpty(_sDatetime))
                {
                    searchByItem = new SearchByItem();
                    searchByItem.ColumnsName = cmbSearchDateItems.Tag.ToString();
                    searchByItem.SearchType = ((ComboBoxItem)cmbSearchDateItems.SelectedItem).Tag.ToString();
                    searchByItem.Description = _sDatetime;

                    SearchByItemList.Add(searchByItem);

                    // Indexes 0 and 2 store the date as the start, indexes 1 and 3 store it as the
                    // end, and any other index stores it as both.
                    if (cmbSearchDateItems.SelectedIndex == 0) //"日期區間與起始日(含)以后" == begin_in_period_with_date
                    {
                        _startDate = _sDatetime; //填值才能排除5個月的時間限制                        
                    }
                    else if (cmbSearchDateItems.SelectedIndex == 1) //日期區間與起始日(含)以前
                    {
                        _endDate = _sDatetime; //填值才能排除5個月的時間限制
                    }
                    else if (cmbSearchDateItems.SelectedIndex == 2)
                    {
                        _startDate = _sDatetime;
                    }
                    else if (cmbSearchDateItems.SelectedIndex == 3)
                    {
                        _endDate = _sDatetime;
                    }
                    else
                    {
                        _startDate = _endDate = _sDatetime; //填值才能排除5個月的時間限制
                    }
                }
                else
                {
                    // A date item chosen without a start date stops the search with ShowDateError.
                    // Any text conditions already added stay in SearchByItemList.
                    LANTAVO.Common.LogHelper.ExceptionLog(LOG_NAME, "select date error.", "date not finish");
                    LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(TryFindResource("ShowDateError").ToString(), MessageBoxImage.Asterisk);
                    return;
                }

            }
            // The search runs only after every condition and date field has been set.
            SetIssueStatusbySearch();
        }

        private void cbUnReadLeaveMessage_Checked(object sender, RoutedEventArgs e)
        {
            // Checking and unchecking both re-run the current tree-view selection, so this filter
            // applies immediately in either direction.
            TreeViewSelectedItemFunction();
        }

        private void cbUnReadLeaveMessage_Unchecked(object sender, RoutedEventArgs e)
        {

            TreeViewSelectedItemFunction();
        }

        private void cbUnUpdateSystemFile_Checked(object sender, RoutedEventArgs e)
        {
            TreeViewSelectedItemFunction();
        }

        private void cbUnUpdateSystemFile_Unchecked(object sender, RoutedEventArgs e)
        {
            TreeViewSelectedItemFunction();
        }
   
        /// <summary>
        /// Handles the MouseLeftButtonDown event of the btnLeaveMessage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void btnLeaveMessage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // For IssueType.U the issue is the selected row of the update-request grid. Otherwise
            // it is the DataContext of the StackPanel holding the clicked Image, so the sender
            // must be an Image inside a StackPanel.
            RestfulService.Issue.Issue issueView = new RestfulService.Issue.Issue();
            switch (_issueType)
            {
                case IssueType.U:
                    issueView = this.dgIssueUpdateRequest.SelectedItem as RestfulService.Issue.Issue;
                    break;
                default:
                    issueView = ((sender as Image).Parent as StackPanel).DataContext as RestfulService.Issue.Issue;
                    break;
            }

            // The window opens as a modal dialog owned by the window that hosts this one.
            var window = new IssueLeaveMessageListWindow(issueView,_accessToken) as Window;
            window.Owner = Window.GetWindow(this);
            window.ShowDialog();
        }

        private void btnUpdateSystemFile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RestfulService.Issue.Issue issueView = new RestfulService.Issue.Issue();
            switch(_issueType)
            {
                case IssueType.U:
                    issueView = this.dgIssueUpdateRequest.SelectedItem as RestfulService.Issue.Issue;
                    break;
                default:                   
                    // As in the other handlers, the DataContext of the clicked icon's StackPanel
                    // identifies the issue row.
                    issueView = ((sender as Image).Parent as StackPanel).DataContext as RestfulService.Issue.Issue;
                    break;
            }

            // The dialog is kept in a field while it is shown modally. Unlike the auth window
            // below, the field is not cleared afterwards.
            issueUpdateFileListWindow = new IssueUpdateFileListWindow(null, issueView, _accessToken, _userId);
            issueUpdateFileListWindow.Owner = Window.GetWindow(this);
            #region 可以模式的視窗
            issueUpdateFileListWindow.ShowDialog();
            #endregion
        }

        private void btnUpdateAuthFile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RestfulService.Issue.Issue issueView = new RestfulService.Issue.Issue();
            switch (_issueType)
            {
                case IssueType.U:
                    issueView = this.dgIssueUpdateRequest.SelectedItem as RestfulService.Issue.Issue;
                    break;
                default:
                    issueView = ((sender as Image).Parent as StackPanel).DataContext as RestfulService.Issue.Issue;
                    break;
            }
            issueAuthInstallListWindow = new IssueAuthInstallListWindow(null, issueView, _accessToken, _userId);
            issueAuthInstallListWindow.Owner = Window.GetWindow(this);
            issueAuthInstallListWindow.ShowDialog();
            // Clearing the field after ShowDialog returns means it refers to a window only while
            // that dialog is open.
            issueAuthInstallListWindow = null;
        }
    }
}
