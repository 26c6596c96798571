/*
 * Shows a dialog where the user picks a date range and a save location, then exports the chat
 * records between two users for that range into a three-column .xlsx file. The OK handler checks
 * the inputs, and SaveExcel stores the range as strings and starts the BackgroundWorker while a
 * modal Progress window is open. On the worker thread, DoWork calls PrintExcel, which fetches the
 * records, filters and rewrites the messages, fills a DataTable and writes it through
 * ExcelOperation. Progress values and message boxes are sent back to the UI thread. The date
 * pickers keep the start date no later than the end date.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.ExportExcel;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// SelectDateRange.xaml 的交互逻辑
    /// </summary>
    public partial class SelectDateRange : WindowBase
    {
        /// <summary>
        /// These identifiers come from the constructor and are passed unchanged to GetChatRecords.
        /// saveFilePath is set only by btnChangeLocation_Click, so it stays null until the user
        /// picks a file, and until then btnOK_Click refuses to export.
        /// </summary>
        private string toUserId = "", fromUserId = "", saveFilePath, productCode = "";
        private bool isStaff;
        /// <summary>
        /// A new instance is created for each export in SaveExcel before the worker starts, so it
        /// is already assigned when Worker_ProgressChanged runs.
        /// </summary>
        private Progress Progress;
        /// <summary>
        /// Both bounds are written on the UI thread in SaveExcel before RunWorkerAsync and are only
        /// read by the worker afterwards.
        /// </summary>
        private string _StartDate = "";
        private string _EndDate = "";
        private BackgroundWorker _backgroundWorker = new BackgroundWorker();
        private IIssueService _issueService = new IssueService();
        /// <summary>
        /// Overwritten by each TakeOverIssue message that carries an id. It is only used when that
        /// message's own id is not empty, so a value left over from an earlier message is not
        /// applied.
        /// </summary>
        private Issue _issue = new Issue();

        /// <summary>
        /// SelectDateRange 的构造方法.
        /// </summary>       
        public SelectDateRange(string ToUserId, string FromUserId, bool IsStaff, string ProductCode)
        {
            InitializeComponent();
            dpStartDate.SelectedDate = DateTime.Today;
            dpEndDate.SelectedDate = DateTime.Today;
            toUserId = ToUserId;
            fromUserId = FromUserId;
            isStaff = IsStaff;
            productCode = ProductCode;
            // The handlers are wired here, on the UI thread, so ProgressChanged and
            // RunWorkerCompleted are raised back on this window's dispatcher.
            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.DoWork += DoWork;
            _backgroundWorker.RunWorkerCompleted += AfterWork;
            _backgroundWorker.ProgressChanged += Worker_ProgressChanged;
        }

        /// <summary>
        /// Passes the worker's percentage straight to the Progress window that SaveExcel opened.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Progress.progressValue = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs after PrintExcel returns on every path, including "no data" and errors. Setting
        /// DialogResult to true closes this window unless cancellation was requested on the worker.
        /// </summary>
        private void AfterWork(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!_backgroundWorker.CancellationPending) {
                DialogResult = true;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so anything PrintExcel does on the UI has to go through
        /// the Dispatcher.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            PrintExcel();
        }

        /// <summary>
        /// The save path is checked before the dates, so a missing path is reported even when the
        /// dates are also missing.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(saveFilePath)) {
                ScpMessageBox.Show(TryFindResource("IncompleteConditions").ToString(),
                    MessageBoxImage.Asterisk);
            } else if (dpStartDate.SelectedDate == null || dpEndDate.SelectedDate == null) {
                ScpMessageBox.Show(TryFindResource("IncompleteConditions2").ToString(),
                    MessageBoxImage.Asterisk);
            } else {
                SaveExcel();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Suggests a file name made from the ChatRecord resource plus the start and end dates in
        /// yyyy-MM-dd form, for example Name_start_end.xlsx. Changing the dates later does not
        /// update a path that has already been chosen.
        /// </summary>
        private void btnChangeLocation_Click(object sender, RoutedEventArgs e)
        {
            if (dpStartDate.SelectedDate == null || dpEndDate.SelectedDate == null) {
                ScpMessageBox.Show(TryFindResource("IncompleteConditions3").ToString(),
                    MessageBoxImage.Asterisk);
            } else {
                StringBuilder sb = new StringBuilder(TryFindResource("ChatRecord").ToString());
                sb.Append("_");
                sb.Append(Convert.ToDateTime(dpStartDate.SelectedDate).ToString("yyyy-MM-dd"));
                sb.Append("_");
                sb.Append(Convert.ToDateTime(dpEndDate.SelectedDate).ToString("yyyy-MM-dd"));
                sb.Append(".xlsx");
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.FileName = sb.ToString();
                saveFileDialog.Filter = "Excel files (*.xlsx)|*.xlsx|All files (*.*)|*.*";
                saveFileDialog.Title = TryFindResource("SaveFile").ToString();
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    // GetFullPath turns the dialog's file name into an absolute path, which is
                    // both shown to the user and used for the export.
                    saveFilePath = System.IO.Path.GetFullPath(saveFileDialog.FileName);
                    tbPrintLocation.Text = saveFilePath;
                    tbPrintLocation.ToolTip = saveFilePath;
                }
            }
        }

        /// <summary>
        /// Pushes the end date forward when the new start date is after it. It also stops the end
        /// calendar from showing days before the start; a cleared start (null) removes that limit.
        /// </summary>
        private void dpStartDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker ethis = (DatePicker)sender;
            if (dpEndDate.SelectedDate != null) {
                if (dpEndDate.SelectedDate < ethis.SelectedDate) {
                    dpEndDate.SelectedDate = ethis.SelectedDate;
                }
            }
            dpEndDate.DisplayDateStart = ethis.SelectedDate;
        }

        /// <summary>
        /// Pulls the start date back when it is after the new end date. The start handler that this
        /// triggers then finds end &gt;= start and changes nothing, so the two handlers do not
        /// loop.
        /// </summary>
        private void dpEndDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker ethis = (DatePicker)sender;
            if (dpStartDate.SelectedDate != null) {
                if (dpStartDate.SelectedDate > ethis.SelectedDate) {
                    dpStartDate.SelectedDate = ethis.SelectedDate;
                }
            }
        }

        /// <summary>
        /// The IsBusy check stops a second export from starting while one is still running.
        /// </summary>
        private void SaveExcel()
        {
            if (!_backgroundWorker.IsBusy) {
                string titleRange = TryFindResource("PrintingDataRange") + dpStartDate.SelectedDate.Value.ToShortDateString() + " ~ " + dpEndDate.SelectedDate.Value.ToShortDateString();
                _StartDate = dpStartDate.SelectedDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                // The end bound is the day after the chosen end date, which acts as an exclusive
                // limit. If start and end are the same day D, the range sent is D 00:00:00 to D+1
                // 00:00:00, which covers all of D.
                _EndDate = dpEndDate.SelectedDate.Value.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
                Progress = new Progress(_backgroundWorker, titleRange);
                // The worker starts before ShowDialog because ShowDialog blocks this method until
                // the Progress window closes.
                _backgroundWorker.RunWorkerAsync();
                Progress.ShowDialog();
            }
        }

        /// <summary>
        /// Builds one row per Chat or TextService message, in CreateDate order, with sender, send
        /// time and content, and reports progress at 10, 30 and 50 along the way.
        /// </summary>
        private void PrintExcel()
        {
            ExcelContent excelContent = new ExcelContent();
            DataTable dtData = new DataTable("Sheet1");
            dtData.Columns.Add(TryFindResource("ContextUser").ToString(), typeof(string));
            dtData.Columns.Add(TryFindResource("ContextTime").ToString(), typeof(string));
            dtData.Columns.Add(TryFindResource("Context").ToString(), typeof(string));
            // A single DataRow is filled and added, then replaced with a fresh NewRow, because a
            // DataRow can belong to a table only once.
            DataRow row = dtData.NewRow();
            _backgroundWorker.ReportProgress(10);

            try {
                // Waits on the task synchronously. That is acceptable here because this runs on
                // the worker thread, and any failure ends up in the catch below.
                var task = new MessageRecordService().GetChatRecords(fromUserId, toUserId, isStaff, _StartDate, _EndDate, ChatConst.CurrentUser.AccessToken, productCode);
                task.Wait();
                MessageRecordsResponse responseData = task.Result.Data;
                // Success is shown by the string code "200" together with a non-null response.
                if (responseData != null && responseData.Code == "200") {
                    if (responseData.RecordList == null) {
                        LogHelper.ExceptionLog("Chat", TryFindResource("GetChatRecordsError") as string, responseData.ErrMsg);
                        this.Dispatcher.Invoke(new Action(() => {
                            ScpMessageBox.Show(TryFindResource("GetChatRecordsError") as string, MessageBoxImage.Asterisk);
                        }));
                    } else {
                        List<MessageRecord> recordList = responseData.RecordList.OrderBy(p => p.CreateDate).ToList();
                        _backgroundWorker.ReportProgress(30);
                        foreach (var record in recordList) {
                            // Enum.Parse throws on a type name the enum does not define, and that
                            // ends the whole export in the catch below.
                            ESMessageType messageType = (ESMessageType)Enum.Parse(typeof(ESMessageType), record.MessageType);
                            if (messageType == ESMessageType.Chat || messageType == ESMessageType.TextService) {
                                MessageBase messageBase = JsonHelper.DeserializeJsonToObject<MessageBase>(record.Content, false);
                                // Face-image markers are stripped. A message that contained
                                // nothing but images becomes blank and is skipped without adding a
                                // row.
                                if (messageBase.Content.Contains("<img>:")) {
                                    string content = RemoveFaceImage(messageBase.Content);
                                    if (string.IsNullOrWhiteSpace(content)) {
                                        continue;
                                    }
                                    messageBase.Content = content;
                                }
                                // For content such as "TakeOverIssue: 123", the part after the
                                // first colon is trimmed to "123" and looked up. If the issue has
                                // a non-empty crmId, it replaces "123", and the keyword is then
                                // replaced with its localized text. Each such message makes one
                                // synchronous service call.
                                if (messageBase.Content.StartsWith("TakeOverIssue:")) {
                                    string issueId = "";
                                    if (messageBase.Content.Split(':').Length > 1) {
                                        issueId = messageBase.Content.Split(':')[1].Trim();
                                        _issue = GetIssueProgress(issueId);
                                    }
                                    if (issueId != "" && _issue.crmId != null && _issue.crmId != "") {
                                        messageBase.Content = messageBase.Content.Replace(issueId, _issue.crmId);
                                    }
                                    messageBase.Content = messageBase.Content.Replace("TakeOverIssue", TryFindResource("TakeOverIssue").ToString());
                                }
                                row[0] = messageBase.FromUserName;
                                // Robot-sourced text whose sender JID does not start with
                                // "smartrobot@" is credited to the localized SmartService name
                                // instead of the sender.
                                if (messageBase.ChatSource == ChatSourceType.ROBOT_TEXT && !messageBase.FromUserJid.StartsWith("smartrobot@")) {                               
                                    row[0] = (TryFindResource("SmartService") as string);                                                          
                                }

                                row[1] = messageBase.SendTime;
                                row[2] = messageBase.Content;

                                //构建一个新的记录行
                                dtData.Rows.Add(row);
                                row = dtData.NewRow();
                            }
                        }

                        // When no rows are left after filtering, no file is written. Progress
                        // jumps to 100, and AfterWork still closes the dialog with true.
                        if (dtData.Rows.Count <= 0) {
                            this.Dispatcher.Invoke(new Action(() => {
                                ScpMessageBox.Show(TryFindResource("NoDataToPrint") as string, MessageBoxImage.Asterisk);
                            }));
                            _backgroundWorker.ReportProgress(100);
                        } else {
                            _backgroundWorker.ReportProgress(50);
                            ExcelOperation excelOperation = new ExcelOperation();
                            // ExcelOperation receives the table and target path, and then the
                            // worker itself so it can report its own progress.
                            excelOperation.ExcelData(null, dtData, saveFilePath);
                            bool IsSuccess = excelOperation.PrintExcel(_backgroundWorker);
                            if (!IsSuccess) {
                                LogHelper.ExceptionLog("ChatPrintToExcel", TryFindResource("ChatPrintToExcelERROR") as string, "Create Excel Document Error.");
                                this.Dispatcher.Invoke(new Action(() => {
                                    ScpMessageBox.Show(TryFindResource("ChatPrintToExcelERROR") as string, MessageBoxImage.Asterisk);
                                }));
                                return;
                            } else {
                                LogHelper.OperationLog("ChatPrintToExcel", TryFindResource("PrintFinish") as string);
                                this.Dispatcher.Invoke(new Action(() => {
                                    ScpMessageBox.Show(TryFindResource("PrintFinish") as string, MessageBoxImage.Asterisk);
                                }));
                            }
                        }
                    }
                } else {
                    // Reached when the response code is not "200". The error text from the
                    // response is logged and a generic message is shown.
                    LogHelper.ExceptionLog("Chat", TryFindResource("GetChatRecordsError") as string, responseData.ErrMsg);
                    this.Dispatcher.Invoke(new Action(() => {
                        ScpMessageBox.Show(TryFindResource("GetChatRecordsError") as string, MessageBoxImage.Asterisk);
                    }));
                    _backgroundWorker.ReportProgress(100);
                }
            } catch {
                LogHelper.ExceptionLog("Chat", TryFindResource("GetChatRecordsError") as string, "Get ChatRecords Error");
                this.Dispatcher.Invoke(new Action(() => {
                    ScpMessageBox.Show(TryFindResource("GetChatRecordsError") as string, MessageBoxImage.Asterisk);
                }));
            }
        }

        /// <summary>
        /// Always returns an Issue and never null. Both a service error and a thrown exception are
        /// logged and produce an empty one, so the caller only needs to check crmId.
        /// </summary>
        private Issue GetIssueProgress(string issueId)
        {
            Issue issue = new Issue();
            try {
                UserSession session = ChatConst.CurrentUser;
                var task = _issueService.GetIssueProgress(issueId, session.UserId, session.AccessToken);
                task.Wait();

                if (task.Result.ErrorException != null) {
                    LogHelper.ExceptionLog("Chat", TryFindResource("GetIssueProgressERROR") as string, task.Result.ErrorException);
                    return issue;
                } else {
                    if (task.Result.Data != null && task.Result.Data.Issue != null) {
                        issue = task.Result.Data.Issue;
                    }

                }
            } catch (Exception ex) {
                LogHelper.ExceptionLog("Chat", TryFindResource("GetIssueProgressERROR") as string, ex);
            }
            return issue;
        }

        /// <summary>
        /// A forward scan first records each "&lt;img&gt;:" position, stepping past the marker each
        /// time so every one is found once. The removal pass below then works on those positions.
        /// </summary>
        private string RemoveFaceImage(string str)
        {
            List<int> contentBeginList = new List<int>();

            string beginLabel = "<img>:";
            string endLabel = ".gif";

            int k = 0;
            while (true) {
                k = str.IndexOf(beginLabel, k);
                if (k == -1) {
                    break;
                } else {
                    contentBeginList.Add(k);
                    k += beginLabel.Length;
                }
            }

            for (int i = contentBeginList.Count - 1; i >= 0; i--) {
                int contentEnd = str.IndexOf(endLabel, contentBeginList[i] + beginLabel.Length);
                if (contentEnd != -1) {
                    // Walks backwards so removing a later image leaves earlier indices valid. Each
                    // "<img>:" is paired with the first ".gif" after it; a start marker without
                    // one is left in the text. Example: "a<img>:x.gif b" has its start at 1 and
                    // end at 8, so 8 - 1 + 4 = 11 characters go, leaving "a b".
                    str = str.Remove(contentBeginList[i], contentEnd - contentBeginList[i] + endLabel.Length);
                }
            }

            // "[br]" tokens are dropped after the images are removed, so a message made only of
            // images and [br] ends up empty and is skipped by the caller.
            str = str.Replace("[br]", "");
            return str;
        }
    }
}
