/*
 * Shows one issue's leave messages and progress history in a window, and lets the issue's owner
 * ask for the issue to be closed. The issue-taking constructor first starts an asynchronous
 * leave-message request. It then fetches the issue's progress synchronously, lays out controls
 * from the resulting issue, draws progress paragraphs into a rich text box, and posts a read mark
 * when the session user owns the issue. Asynchronous handlers use Dispatcher.Invoke to reach the
 * UI thread before they touch controls or show message boxes. The _issue field is shared: the
 * server copy replaces it, the contact dialogs read it, and the close request changes it in place.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.Client.IssueView
{
    /// <summary>
    /// UI component for Issue LeaveMessage Detail
    /// </summary>
    public partial class IssueLeaveMessageListWindow : WindowBase
    {
        private const string LOG_NAME = "IssueLeaveMessageListWindow";
        /// <summary>
        /// Field initializers run before either constructor body, so this holds the session object
        /// current when the window is built. submitIssueClose reads UserSession.Current again
        /// instead of using this field.
        /// </summary>
        LANTAVO.Desktop.Core.Session.UserSession current = LANTAVO.Desktop.Core.Session.UserSession.Current;
        /// <summary>
        /// Isv or isvStaff have the true, cust has the false.
        /// </summary>
        private bool _isClientView = true;
        /// <summary>
        /// Set from the session in the parameterless constructor and sent with every service
        /// request; ClientRead also compares it with the issue owner.
        /// </summary>
        private string _userId = "";
        /// <summary>
        /// Starts as the session token, and the issue constructor replaces it with the caller's
        /// token before any request is made.
        /// </summary>
        private string _accessToken = "";
        private string _issueId = "";
        /// <summary>
        /// Taken from the caller's issue, not from the server copy that later replaces _issue;
        /// InitialView compares it with "Y".
        /// </summary>
        private string _issueStatus = "";
        /// <summary>
        /// LoadIssueProgress calls the process-record service only when this equals "CN".
        /// </summary>
        private string _serviceRegion = "";
        private Issue _issue;
        private IIssueService _issueService;
        /// <summary>
        /// Sent to GetProcessRecordForCustomer with each process-record request.
        /// </summary>
        private string _language = "";

        /// <summary>
        /// constructor for issue leave message detail list.
        /// </summary>
        public IssueLeaveMessageListWindow()
        {
            // Named controls exist only after this call, and the issue constructor chains here
            // through this(), so the grid exists before GetIssueLeaveMessage clears it.
            InitializeComponent();
            _userId = current.UserId;
            _accessToken = current.AccessToken;
            // One service instance serves every request the window makes: leave messages,
            // progress, process records, the read mark and the close request.
            _issueService = new IssueService();
        }
        /// <summary>
        /// constructor for issue leave message detail list.
        /// </summary>
        public IssueLeaveMessageListWindow(Issue issue, string accessToken)
            : this()
        {
            // The caller's issue supplies the id and status used below, and stays in place until
            // the server copy replaces it.
            _issue = issue;
            // Region and language are read from the session once here, not on each request.
            _serviceRegion = current.ServiceRegion;
            _issueStatus = _issue.issueStatus;
            _issueId = _issue.issueId.ToString();
            _language = current.Language;
            // This overrides the session token copied by the parameterless constructor, so every
            // request below uses the caller's token.
            _accessToken = accessToken;
            // Only starts the request; the response handler fills the grid later on the UI thread,
            // while the steps below go on.
            GetIssueLeaveMessage(_issueId);
            // This blocks the UI thread until the progress request finishes. If the request fails,
            // the caller's issue is kept, and every later step reads it.
            _issue = GetIssueProgress(_issueId);
            // This must run after GetIssueProgress, because the title and description come from
            // the issue it returns.
            InitialView();
            // Reads productCode and issueProgresses from whichever issue GetIssueProgress
            // returned.
            LoadIssueProgress();
            // Set Isv Read Flag
            ClientRead();
        }

        /// <summary>
        /// Get issue leave message list by issue id
        /// </summary>
        /// <param name="issueId"></param>
        private void GetIssueLeaveMessage(string issueId)
        {
            // The grid is emptied first, so a failed or empty response leaves no rows from an
            // earlier load.
            dgIssueLeaveMessage.ItemsSource = null;
            // The fluent chain sets the request, the success handler and the transport-error
            // handler, and Execute starts it.
            new AsyncRequestExecuter<IssueLeaveMessageBaseResponse>()
                .ConfigureRequest(_issueService.GetIssueLeaveMessage(issueId, _userId, _accessToken))
                .UseResponseHander(LeaveMessageResponseHandler)
                .Error(LeaveMessageRequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// Leave message list response handler.
        /// </summary>
        /// <param name="response"></param>
        private void LeaveMessageResponseHandler(IssueLeaveMessageBaseResponse response)
        {
            // The handler sets ItemsSource, so the work is moved onto the window's dispatcher
            // thread.
            Dispatcher.Invoke(() =>
            {
                if (response.status == 200)
                {
                    LogHelper.OperationLog(LOG_NAME, " get LeaveMessage success");
                    List<IssueLeaveMessageInfo> msgList = response.response;
                    // A null or empty list leaves ItemsSource at the null set in
                    // GetIssueLeaveMessage, so the grid shows no rows.
                    if (null != msgList && msgList.Count > 0)
                    {
                        dgIssueLeaveMessage.ItemsSource = msgList;
                    }
                }
                else
                {
                    // A non-200 status is only logged; the user sees an empty grid and no message
                    // box.
                    LogHelper.ExceptionLog(LOG_NAME, " get LeaveMessage fail", response.statusDescription);
                }
            });
        }

        /// <summary>
        /// Http request error handler.
        /// </summary>
        /// <param name="response"></param>
        private void LeaveMessageRequestErrorHandler(RestSharp.IRestResponse<IssueLeaveMessageBaseResponse> response)
        {
            // Runs for transport failures, as opposed to a server reply with a non-200 status.
            LogHelper.ExceptionLog(LOG_NAME, " Client Read LeaveMessage fail", response.ErrorException);
        }

        /// <summary>
        /// Initial View.
        /// </summary>
        private void InitialView()
        {
            if (_isClientView)
            {
                txtIssueDesc.Text = "";
                // Client layout: a 48-pixel title row, the read-time column hidden and the reply
                // column shown.
                row2title.Height = new GridLength(48);
                dgIssueLeaveMessageReadTime.Visibility = Visibility.Collapsed;
                dgReplyOperation.Visibility = Visibility.Visible;
                // Example: a status of "Y" hides both the close button and the reply column; any
                // other value, empty included, shows the close button.
                if ("Y" == _issueStatus)
                {
                    btnIssueClose.Visibility = Visibility.Collapsed;
                    dgReplyOperation.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnIssueClose.Visibility = Visibility.Visible;
                }
            }
            else
            {
                btnIssueClose.Visibility = Visibility.Collapsed;
                // Other layout: the title row collapses to zero height, the read-time column is
                // shown, and the close button and reply column are hidden.
                row2title.Height = new GridLength(0);
                dgIssueLeaveMessageReadTime.Visibility = Visibility.Visible;
                dgReplyOperation.Visibility = Visibility.Collapsed;
            }
            // TryFindResource returns null when the "CrmId" key is missing, and concatenating null
            // gives the crmId alone.
            txtTitleCrmId.Text = TryFindResource("CrmId") as String + _issue.crmId;
            // Both branches end here, and the tooltip repeats the description so it can be read in
            // full on hover.
            txtIssueDesc.ToolTip = txtIssueDesc.Text = _issue.issueDescription;
        }

        /// <summary>
        /// mark the isv read.
        /// </summary>
        private void ClientRead()
        {
            // Only the issue's owner marks it read. If _issue.userId is null, Equals returns false
            // and no request is sent.
            if (_userId.Equals(_issue.userId))
            {
                // Fire-and-forget: the outcome is only logged by the two handlers below.
                new AsyncRequestExecuter<BaseResponseV2>()
                    .ConfigureRequest(this._issueService.IssueLeaveMessageRead(this._issue.issueId.ToString(), this._userId, _accessToken))
                    .UseResponseHander(this.BaseResponseHandler)
                    .Error(this.BaseRequestErrorHandler)
                    .Execute();
            }
        }

        /// <summary>
        /// set read flag response handler
        /// </summary>
        /// <param name="response"></param>
        private void BaseResponseHandler(BaseResponseV2 response)
        {
            // Only logging happens inside the dispatcher call; no control is touched.
            Dispatcher.Invoke(() =>
            {
                if (response.status == 200)
                {
                    LogHelper.OperationLog(LOG_NAME, " Client Read LeaveMessage success");
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, " Client Read LeaveMessage fail", response.statusDescription);
                }
            });

        }

        /// <summary>
        /// set read flag request error handler
        /// </summary>
        /// <param name="response"></param>
        private void BaseRequestErrorHandler(RestSharp.IRestResponse<BaseResponseV2> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, " Client Read LeaveMessage fail", response.ErrorException);
        }

        /// <summary>
        /// show the issue contact info.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtIssueContact_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The casts require the clicked element to be a TextBlock directly inside a
            // StackPanel; any other template layout throws InvalidCastException.
            StackPanel sp = (StackPanel)((TextBlock)sender).Parent;
            // The row's DataContext is a leave-message entry; anything else yields null and no
            // dialog opens.
            IssueLeaveMessageInfo issueUserInfo = sp.DataContext as IssueLeaveMessageInfo;

            if (_issue != null && issueUserInfo != null)
            {
                // Opens a modal dialog owned by this window's host, and passes the shared _issue
                // with the clicked message.
                Window issueDetail = new IssueDetailContactWindow(_issue, issueUserInfo);
                issueDetail.Owner = Window.GetWindow(this);
                issueDetail.ShowDialog();
            }
        }

        /// <summary>
        /// Close the issue
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnIssueClose_Click(object sender, RoutedEventArgs e)
        {
            submitIssueClose();
        }

        /// <summary>
        /// submit response handler
        /// </summary>
        /// <param name="response"></param>
        private void SubmitResponseHandler(SubmitResponse response)
        {
            Dispatcher.Invoke(() =>
            {
                // Only a Code of "0" counts as success; any other value, null included, takes the
                // error branch.
                if (response.Code == "0")
                {
                    try
                    {
                        // A failure while showing the success box is caught and logged, so it does
                        // not escape the dispatcher call.
                        ScpMessageBox.Show(this, TryFindResource("IssueCloseSuccess") as string, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, (TryFindResource("0007ERROR") as string), ex);
                    }
                }
                else
                {
                    ScpMessageBox.Show(this, TryFindResource("IssueCloseERROR") as string, MessageBoxImage.Error);
                    // ErrMsg is wrapped in a new Exception so the log call gets an exception
                    // object.
                    LogHelper.ExceptionLog(LOG_NAME, (TryFindResource("0012IssueCloseERROR") as string), new Exception(response.ErrMsg));
                }
            });

        }

        /// <summary>
        /// Request Error handler
        /// </summary>
        /// <param name="response"></param>
        private void RequestErrorHandler(RestSharp.IRestResponse<SubmitResponse> response)
        {
            // Logs first, then tries to build a readable message with TryAnalysisGeneralError
            // using the "Submit" resource, and falls back to the raw ErrorMessage.
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError<SubmitResponse>(response, out errorMsg, TryFindResource("Submit") as string))
            {
                errorMsg = response.ErrorMessage;
            }

            // The message box is shown on the UI thread and, unlike the submit handler's boxes, is
            // given no owner window.
            Dispatcher.Invoke(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            });
        }

        /// <summary>
        /// Close the issue.
        /// </summary>
        private void submitIssueClose()
        {
            // GetCustomerIssue changes _issue itself, so the contact dialog and later requests see
            // the close flags too.
            Issue issue = GetCustomerIssue();
            // Outside the CN area the _new endpoint is used and inside it the other one; both
            // share the same response and error handlers.
            if (!LANTAVO.Desktop.Core.Session.UserSession.Current.IsCNArea)
            {
                new AsyncRequestExecuter<SubmitResponse>()
                    .ConfigureRequest(this._issueService.IssueAdditionalExplanation_new(issue, _accessToken))
                    .UseResponseHander(this.SubmitResponseHandler)
                    .Error(this.RequestErrorHandler)
                    .Execute();
            }
            else
            {
                new AsyncRequestExecuter<SubmitResponse>()
                       .ConfigureRequest(this._issueService.IssueAdditionalExplanation(issue, _accessToken))
                       .UseResponseHander(this.SubmitResponseHandler)
                       .Error(this.RequestErrorHandler)
                       .Execute();
            }
        }
        /// <summary>
        /// Get the issue need to upload.
        /// </summary>
        /// <returns></returns>
        private Issue GetCustomerIssue()
        {
            // An empty attachment list replaces any attachments already on the issue, so the close
            // request carries none.
            List<IssueAttachment> litAttachments = new List<IssueAttachment>();
            _issue.issueAttachments = litAttachments;
            _issue.requestCloseIssue = true;
            // The explanation text comes from a resource; issueCasedetail must be non-null or this
            // line throws NullReferenceException.
            _issue.issueCasedetail.additionalExplanation = TryFindResource("RequestCloseIssueDes") as string;
            return _issue;
        }

        /// <summary>
        /// Close the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Determines whether the copy command can execute.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CopyCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; CopyCommand_Executed copes itself when there is no usable cell.
            e.CanExecute = (true);
        }
        /// <summary>
        /// Copies the text of the selected cell.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Holds the copied value so the failure log can say which text it was copying.
            string strlog = string.Empty;
            try
            {
                // When the command is invoked with a cell as its parameter, that cell is copied
                // directly.
                DataGridCell cell = e.Parameter as DataGridCell;
                if (null != cell)
                {
                    var textblock = cell.Content as TextBlock;
                    if (null != textblock)
                    {
                        string cellValue = textblock.Text;
                        strlog = "Cell:" + cellValue;
                        Clipboard.SetText(cellValue, TextDataFormat.UnicodeText);
                    }
                    // Handled is set even when the cell holds no TextBlock, so the command stops
                    // routing here.
                    e.Handled = true;
                }
                else
                {
                    // With no cell parameter, the grid's current cell is used; a sender that is
                    // not a DataGrid, or no current cell, throws and is logged by the catch below.
                    DataGrid dg = sender as DataGrid;
                    // GetCellContent returns the element shown in the cell, and that element's
                    // Parent is the DataGridCell.
                    cell = dg.CurrentCell.Column.GetCellContent(dg.CurrentCell.Item).Parent as DataGridCell;
                    if (null != cell)
                    {
                        var textblock = cell.Content as TextBlock;
                        if (null != textblock)
                        {
                            string cellValue = textblock.Text;
                            strlog = "Cell:" + cellValue;
                            Clipboard.SetText(cellValue, TextDataFormat.UnicodeText);
                        }
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Clipboard and lookup failures are logged only; nothing is shown to the user.
                LogHelper.ExceptionLog(LOG_NAME, strlog + " copy value fail.", ex);
            }
        }

        /// <summary>
        /// Does the same as txtIssueContact_MouseLeftButtonDown for a Button instead of a
        /// TextBlock, with the same StackPanel and DataContext requirements.
        /// </summary>
        private void txtIssueContact_Click(object sender, RoutedEventArgs e)
        {
            Button btnEditContact = (Button)sender;
            StackPanel sp = (StackPanel)btnEditContact.Parent;
            IssueLeaveMessageInfo issueUserInfo = sp.DataContext as IssueLeaveMessageInfo;

            if (_issue != null && issueUserInfo != null)
            {
                Window issueDetail = new IssueDetailContactWindow(_issue, issueUserInfo);
                issueDetail.Owner = Window.GetWindow(this);
                issueDetail.ShowDialog();
            }
        }

        #region Load Issue Progress

        private Issue GetIssueProgress(string issueId)
        {
            // The caller's issue is the fallback result whenever the server gives no usable issue.
            Issue issue = _issue;
            try
            {
                Task<RestSharp.IRestResponse<IssueProgressGetResponse>> task = _issueService.GetIssueProgress(issueId, _userId, _accessToken);
                // Blocks the calling thread; when the request task faults, Wait throws
                // AggregateException, which the catch below logs.
                task.Wait();

                if (task.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, (TryFindResource("GetIssueProgressERROR") as string), task.Result.ErrorException);
                    // On a transport error the caller's issue is returned, not a blank one.
                    return issue;
                }
                else if (task.Result.Data != null && task.Result.Data.Issue != null)
                {
                    // Only a response whose Data and Data.Issue are both non-null replaces the
                    // fallback issue.
                    issue = task.Result.Data.Issue;
                }
            }
            catch (Exception ex)
            {
                // After an exception the fallback issue is still returned, so the constructor goes
                // on with the caller's copy.
                LogHelper.ExceptionLog(LOG_NAME, (TryFindResource("GetIssueProgressERROR") as string), ex);
            }
            return issue;
        }
        /// <summary>
        /// Loads the issue progress.
        /// </summary>
        private void LoadIssueProgress()
        {
            // Clears earlier blocks so that each call redraws the history instead of adding to it.
            txtIssueProcessDesc.Document.Blocks.Clear();

            ProcessRecordForCustomerBaseResponse issueProgress = new ProcessRecordForCustomerBaseResponse();

            // Issues with these four product codes may use the process-record service; every other
            // code goes straight to the issue's own progress list.
            if (_issue.productCode == "100"
                || _issue.productCode == "06"
                || _issue.productCode == "164"
                || _issue.productCode == "194")
            {
                // Example: with region "CN", a null result or a null response list falls through
                // to the issue's progress list; with any other region null is forced, so the
                // fallback is used.
                issueProgress = _serviceRegion == "CN" ? GetProcessRecordForCustomer() : null;
                if (issueProgress != null && issueProgress.response != null)
                {
                    foreach (var item in issueProgress.response)
                    {
                        Paragraph headerParagraph = new Paragraph();
                        // Each record becomes a bullet header paragraph followed by an indented
                        // description paragraph.
                        Run run_symbol = new Run("● ");
                        headerParagraph.Inlines.Add(run_symbol);
                        // Records of type B, R, E, C or M get a green header and all others a blue
                        // one; the header text is the same in both cases.
                        if (item.type.Equals("B") || item.type.Equals("R") || item.type.Equals("E") || item.type.Equals("C") || item.type.Equals("M"))
                        {
                            Run run_processor = new Run(item.processorName + " " + item.time);
                            run_processor.Foreground = Brushes.Green;
                            headerParagraph.Inlines.Add(run_processor);
                        }
                        else
                        {
                            Run run_processor = new Run(item.processorName + " " + item.time);
                            run_processor.Foreground = Brushes.Blue;
                            headerParagraph.Inlines.Add(run_processor);
                        }
                        txtIssueProcessDesc.Document.Blocks.Add(headerParagraph);
                        Paragraph descriptionParagraph = new Paragraph();
                        if (!String.IsNullOrEmpty(item.message))
                        {
                            // The message is overwritten in the response object: it goes through
                            // NoHTML, then each literal "/r/n" sequence becomes
                            // Environment.NewLine.
                            item.message = HtmlConverterHelper.NoHTML(item.message).Replace("/r/n", Environment.NewLine);
                        }
                        else
                        {
                            // A null message becomes empty, so the Run always gets a string.
                            item.message = string.Empty;
                        }
                        Run run_description = new Run(item.message);
                        descriptionParagraph.Inlines.Add(run_description);
                        // Left 15, top 5 and bottom 15 indent the description under its header and
                        // space it from the next record.
                        descriptionParagraph.Margin = new Thickness(15, 5, 0, 15);
                        txtIssueProcessDesc.Document.Blocks.Add(descriptionParagraph);
                    }
                }
                else
                {
                    // Fallback path: _issue.issueProgresses must be non-null here, or the loop
                    // throws inside the constructor.
                    foreach (var issueProcess in _issue.issueProgresses)
                    {
                        // Entries whose process type is on the excluded list in
                        // checkIssueProgressIsOpenToSubmit are not drawn.
                        if (checkIssueProgressIsOpenToSubmit(issueProcess.processType))
                        {
                            Paragraph headerParagraph = new Paragraph();
                            Run run_symbol = new Run("● ");
                            headerParagraph.Inlines.Add(run_symbol);
                            // Example: a "Close" entry with replyType " Q " trims to "Q" and gets
                            // the MyQuestion label in blue; a "Process" entry with replyType "A"
                            // gets ServiceAnwser in green.
                            if (!String.IsNullOrWhiteSpace(issueProcess.replyType) && (issueProcess.processType.Contains("Process") || issueProcess.processType.Equals("Close")))
                            {
                                Run run_time = new Run((issueProcess.replyType.Trim().Equals("Q") ? (TryFindResource("MyQuestion") as string) + " " : (TryFindResource("ServiceAnwser") as string) + " ") + issueProcess.processTime);
                                run_time.Foreground = issueProcess.replyType.Trim().Equals("Q") ? Brushes.Blue : Brushes.Green;
                                headerParagraph.Inlines.Add(run_time);
                            }
                            else
                            {
                                // Entries with a blank replyType, or with another process type,
                                // show only their time, in blue.
                                Run run_processor = new Run(issueProcess.processTime);
                                run_processor.Foreground = Brushes.Blue;
                                headerParagraph.Inlines.Add(run_processor);
                            }
                            txtIssueProcessDesc.Document.Blocks.Add(headerParagraph);
                            Paragraph descriptionParagraph = new Paragraph();
                            if (!String.IsNullOrEmpty(issueProcess.description))
                            {
                                // The description is overwritten on _issue's own progress objects,
                                // so a second call would convert text that is already converted.
                                issueProcess.description = HtmlConverterHelper.NoHTML(issueProcess.description).Replace("/r/n", Environment.NewLine);
                            }
                            else
                            {
                                issueProcess.description = string.Empty;
                            }
                            Run run_description = new Run(issueProcess.description);
                            descriptionParagraph.Inlines.Add(run_description);
                            descriptionParagraph.Margin = new Thickness(15, 5, 0, 15);
                            txtIssueProcessDesc.Document.Blocks.Add(descriptionParagraph);
                        }
                    }
                }
            }
            else
            {
                // Product codes outside the list above use the same filtering and formatting as
                // the fallback path.
                foreach (var issueProcess in _issue.issueProgresses)
                {
                    if (checkIssueProgressIsOpenToSubmit(issueProcess.processType))
                    {
                        Paragraph headerParagraph = new Paragraph();
                        Run run_symbol = new Run("● ");
                        headerParagraph.Inlines.Add(run_symbol);
                        if (!String.IsNullOrWhiteSpace(issueProcess.replyType) && (issueProcess.processType.Contains("Process") || issueProcess.processType.Equals("Close")))
                        {
                            Run run_time = new Run((issueProcess.replyType.Trim().Equals("Q") ? (TryFindResource("MyQuestion") as string) + " " : (TryFindResource("ServiceAnwser") as string) + " ") + issueProcess.processTime);
                            run_time.Foreground = issueProcess.replyType.Trim().Equals("Q") ? Brushes.Blue : Brushes.Green;
                            headerParagraph.Inlines.Add(run_time);
                        }
                        else
                        {
                            Run run_processor = new Run(issueProcess.processTime);
                            run_processor.Foreground = Brushes.Blue;
                            headerParagraph.Inlines.Add(run_processor);
                        }

                        txtIssueProcessDesc.Document.Blocks.Add(headerParagraph);
                        Paragraph descriptionParagraph = new Paragraph();
                        if (!String.IsNullOrEmpty(issueProcess.description))
                        {
                            issueProcess.description = HtmlConverterHelper.NoHTML(issueProcess.description).Replace("/r/n", Environment.NewLine);
                        }
                        else
                        {
                            issueProcess.description = string.Empty;
                        }
                        Run run_description = new Run(issueProcess.description);
                        descriptionParagraph.Inlines.Add(run_description);
                        descriptionParagraph.Margin = new Thickness(15, 5, 0, 15);
                        txtIssueProcessDesc.Document.Blocks.Add(descriptionParagraph);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the process record for customer.
        /// </summary>
        /// <returns></returns>
        private ProcessRecordForCustomerBaseResponse GetProcessRecordForCustomer()
        {
            // This empty response is what the method returns if an exception is caught below.
            ProcessRecordForCustomerBaseResponse processRecord = new ProcessRecordForCustomerBaseResponse();
            try
            {
                // The arguments are user id, issue id, language and token, in that order, and the
                // call blocks until the task finishes.
                Task<RestSharp.IRestResponse<ProcessRecordForCustomerBaseResponse>> task = _issueService.GetProcessRecordForCustomer(_userId, _issueId, _language, _accessToken);
                task.Wait();
                // A missing body is logged and null is returned, which sends LoadIssueProgress to
                // its fallback.
                if (null == task.Result || null == task.Result.Data)
                {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueProgressERROR") as string, task.Result.ErrorException);
                    return null;
                }
                // A body with a non-200 status is treated like a missing one: logged, and null
                // returned.
                if (200 != task.Result.Data.status)
                {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueProgressERROR") as string, task.Result.ErrorException);
                    return null;
                }
                processRecord = task.Result.Data;

            }
            catch (Exception ex)
            {
                // After an exception the empty object from the start is returned instead of null,
                // and LoadIssueProgress then checks its response list.
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueProgressERROR") as string, ex);
            }
            return processRecord;
        }

        /// <summary>
        /// Checks the type of the issue progress is open to submit.
        /// </summary>
        /// <param name="processType">Type of the process.</param>
        /// <returns>
        ///   <c>true</c> if [is open to submit] [the specified process type]; otherwise, <c>false</c>.
        /// </returns>
        private bool checkIssueProgressIsOpenToSubmit(String processType)
        {
            // Example: "TurnToISV" and the six other listed types return false; "Close", unknown
            // values and null fall through to default and return true.
            bool isOpenToIsv = true;
            switch (processType)
            {
                case "Reassignment":
                case "ProductProcess":
                case "TurnToProduct":
                case "TurnToISV":
                case "AgreeProductClose":
                case "ProductClose":
                case "DisAgreeProductClose":
                    isOpenToIsv = false;
                    break;
                default:
                    break;
            }
            return isOpenToIsv;
        }
        #endregion
    }
}
