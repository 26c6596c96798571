/*
 * Collects a reason for marking an issue's update file invalid, builds an IssueSelfUpdateInfo with
 * file, log and progress parts, and posts it through IssueService.SaveIssueUpdateFileInfo. The
 * submit path is btnSubmit_Click to saveInvalidMessage, then SetIssueSelfUpdateInfo (which calls
 * ProgressDescription), then SaveResult, whose callbacks show the outcome and may close the
 * window. The ids, file name, user and token come from the parameterized constructor; with the
 * parameterless one they stay empty and the numeric parsing in SetIssueSelfUpdateInfo throws. The
 * key, text-input, paste and text-changed handlers share isMaxLength and MAXDESCRIPTIONBYTESLENGTH
 * to cap the reason text.
 */
#region Reference

using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;

using System;
using System.Text;
using System.Globalization;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Documents;


#endregion

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Description for IssueUpdateFileInvalidWindow.
    /// </summary>
    public partial class IssueUpdateFileInvalidWindow : WindowBase
    {
        #region Field
        /// <summary>
        /// Set by textIssueDesc_TextChanged once the text reaches the cap and cleared when it drops
        /// below or empties; while true, the key-down and text-input handlers swallow typed
        /// characters.
        /// </summary>
        private bool isMaxLength = false;
        /// <summary>
        /// Compared against string lengths in characters (string.Length), not encoded bytes, in
        /// every handler that limits the text box.
        /// </summary>
        private const int MAXDESCRIPTIONBYTESLENGTH = 202;

        private IIssueService _issueService;
        /// <summary>
        /// Created on first use, so one IssueService instance serves the window for its lifetime.
        /// </summary>
        private IIssueService IssueService
        {
            get
            {
                if (_issueService == null)
                {
                    _issueService = new IssueService();
                }

                return _issueService;
            }
        }

        private string _userId = "";
        private string _accessToken = "";

        /// <summary>
        /// issueId and isusfId must hold numeric text, since SetIssueSelfUpdateInfo parses them
        /// with Convert.ToInt32 and long.Parse.
        /// </summary>
        private string _issueId = "";
        private string _crmId = "";
        private string _isusfId = "";
        /// <summary>
        /// Used only to name the file in the progress description text.
        /// </summary>
        private string _fileName = "";

        private const string LOG_NAME = "IssueUpdateFileInvalidWindow";
        #endregion

        #region Construct
        /// <summary>
        /// Initializes a new instance of the IssueUpdateFileInvalidWindow class.
        /// </summary>
        public IssueUpdateFileInvalidWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so the XAML elements exist before the fields are filled.
        /// </summary>
        public IssueUpdateFileInvalidWindow(string crmId ,string issueId, string isusfId, string fileName, string userId, string token)
            : this()
        {
            _userId = userId;
            _accessToken = token;

            _issueId = issueId;
            _crmId = crmId;
            _isusfId = isusfId;
            _fileName = fileName;
        }
        #endregion

        #region Event Methods

        #region SubmitReplyMessage 提交留言回覆訊息
        /// <summary>
        /// Submits the invalid reason.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Range spans the whole FlowDocument, so its text includes the paragraph break WPF
            // adds after the last paragraph.
            TextRange range = new TextRange(this.textIssueDesc.Document.ContentStart, this.textIssueDesc.Document.ContentEnd);
            string content = range.Text;
            if (content.Length >= 2)
            {
                // Drops that trailing break: for example "abc\r\n" (length 5) becomes "abc".
                content = content.Substring(0, content.Length - 2);
            }

            // Empty or whitespace-only reasons show a warning and send nothing.
            if (content.Trim().Length <= 0)
            {
                ScpMessageBox.Show(this, this.TryFindResource("Input_invaild_reason") as String, MessageBoxImage.Exclamation);

                return;
            }
            this.saveInvalidMessage(content.Trim());
        }

        private void saveInvalidMessage(string content)
        {
            // "updateservice" selects the update-service branch in SetIssueSelfUpdateInfo and the
            // system-file titles in ProgressDescription.
            string runType = "updateservice";
            IssueSelfUpdateInfo _info = SetIssueSelfUpdateInfo(runType, _crmId, _issueId, _isusfId, _accessToken, _userId, content);

            // The outcome is handled in SaveResult's callbacks, not by a return value.
            SaveResult(_accessToken, _userId, _issueId, _isusfId, _info, runType);
        }

        /// <summary>
        /// Handles the submit response.
        /// </summary>
        /// <param name="response">The submit response.</param>
        private void SubmitResponseHandler(SubmitResponse response)
        {
            // Invoke runs the body on the window's dispatcher thread, which the text box and
            // message box require.
            this.Dispatcher.Invoke(new Action(() =>
            {

                // Code "0" counts as success; any other value takes the error branch.
                if (response.Code == "0")
                {
                    try
                    {
                        // A failure to clear the editor is only logged, so the success message and
                        // shutdown still follow.
                        this.textIssueDesc.Document.Blocks.Clear();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0010ERRPR") as String, ex);
                    }

                    ScpMessageBox.Show(this, TryFindResource("SubmitIssueLeaveMessage") as String, MessageBoxImage.Asterisk);
                    // Ends the whole application, not just this window.
                    System.Windows.Application.Current.Shutdown();
                }
                else
                {
                    ScpMessageBox.Show(this, TryFindResource("SubmitIssueLeaveMessageERRPR") as String, MessageBoxImage.Error);
                    // The server's ErrMsg is wrapped in an Exception only so it can go through the
                    // exception log.
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0011SubmitIssueLeaveMessageERRPR") as String, new Exception(response.ErrMsg));
                }
            }));
        }

        /// <summary>
        /// Requests the error handler.
        /// </summary>
        /// <param name="response">The response.</param>
        private void RequestErrorHandler(RestSharp.IRestResponse<SubmitResponse> response)
        {
            string errorMsg;
            // The raw transport error is logged before any friendly message is worked out.
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            // When the helper cannot map the response to a general error, the raw ErrorMessage is
            // shown instead.
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, this.TryFindResource("Submit") as String))
            {
                errorMsg = response.ErrorMessage;
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }
        #endregion

        /// <summary>
        /// The local code is shared by the three callbacks: the response handler maps status 200 to
        /// 0, 903 to 903 and anything else to -1, the error handler sets -1, and the finally
        /// handler reads it to pick the message. The window closes on 0 and 903 but stays open on
        /// -1, so the user can submit again.
        /// </summary>
        private void SaveResult(string token, string userId, string issueId, string isusfId, IssueSelfUpdateInfo serviceCloudAdapterInfo, string runType)
        {
            //连线-保存作废结果
            int code = 0;
            // Receives exactly one resource string, chosen by code in the finally handler.
            StringBuilder sbParam = new StringBuilder();
            new AsyncRequestExecuter<BaseResponseV2>()
                .ConfigureRequest(this.IssueService.SaveIssueUpdateFileInfo(serviceCloudAdapterInfo, issueId, isusfId, userId, token))
                .UseResponseHander(res =>
                {
                    if (res.status == 200)
                    {
                        LogHelper.OperationLog(LOG_NAME, "Save updateSystem File invalid success");

                        code = 0;
                    }
                    else if (res.status == 903)
                    {
                        code = 903;
                        LogHelper.ExceptionLog(LOG_NAME, "Save updateSystem File invalid fail", res.statusDescription);
                    }
                    else
                    {
                        code = -1;
                        LogHelper.ExceptionLog(LOG_NAME, "Save updateSystem File invalid fail", res.statusDescription);
                    }
                })
                .Error(response =>
                {
                    // A transport failure is treated the same as an unexpected status.
                    code = -1;
                    LogHelper.ExceptionLog(LOG_NAME, "Save updateSystem File invalid error", response.ErrorException);
                })
                .SetFinallyHandler(() =>
                {
                    // Reads code as left by whichever of the response or error handler ran.
                    if (code == 0)
                    {
                        sbParam.Append(TryFindResource("SaveResult_invaild_success") as String);

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(sbParam.ToString(), MessageBoxImage.Asterisk);
                            this.Close();
                        }));
                    }
                    else if (code == 903)
                    {
                        sbParam.Append(TryFindResource("SaveResult_invaild_fail_903") as String);

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(sbParam.ToString(), MessageBoxImage.Asterisk);
                            this.Close();
                        }));
                    }
                    else
                    {
                        sbParam.Append(TryFindResource("SaveResult_invaild_fail") as String);

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(sbParam.ToString(), MessageBoxImage.Asterisk);
                        }));
                    }
                })
                .Execute();
        }

        /// <summary>
        /// Fills three linked records from the same inputs; chained assignments keep shared values,
        /// such as crmId and the timestamp, identical across them.
        /// </summary>
        private IssueSelfUpdateInfo SetIssueSelfUpdateInfo(string runType, string crmId, string issueId, string isusfId, string token, string userId, string content)
        {
            IssueSelfUpdateInfo _info = new IssueSelfUpdateInfo();

            IssueSelfUpdateSystemFile _systemFile = new IssueSelfUpdateSystemFile();
            IssueSelfUpdateSystemLog _systemLog = new IssueSelfUpdateSystemLog();
            IssueProgress _issueProgress = new IssueProgress();

            // Convert.ToInt32 throws for empty or non-numeric text; the progress record keeps
            // issueId as a string.
            _systemFile.issueId = _systemLog.issueId = Convert.ToInt32(issueId);
            _issueProgress.issueId = issueId;

            _systemFile.crmId = _systemLog.crmId = _issueProgress.crmId = crmId;

            // long.Parse throws the same way; the log's isusfId copies the parsed value rather
            // than parsing again.
            _systemFile.id = long.Parse(isusfId);
            _systemLog.isusfId = _systemFile.id;

            UserSession session = UserSession.Current;
            // One formatted timestamp, for example "2000-01-31 14:05:09", feeds invalidTime,
            // operationTime, processTime and the description, so all of them match.
            string time = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss");

            _systemFile.invalidStatus = true;
            // The session's nickname and id go into the file and log records, while the progress
            // processor is the userId passed in.
            _systemFile.invalidUser = _systemLog.operationUser = session.UserNickName;
            _systemLog.operationUserId = session.UserId;
            _systemFile.invalidTime = _systemLog.operationTime = _issueProgress.processTime = time;
            _systemFile.invalidReason = content.Trim();
            _systemLog.deviceName = session.DeviceId;

            _issueProgress.processor = userId;
            _issueProgress.replyType = IssueReplyType.A.ToString("G");
            _issueProgress.syncStatus = "P";
            // Must run after operationTime is assigned above, because the description embeds that
            // value.
            _issueProgress.description = this.ProgressDescription(runType, crmId, issueId, isusfId, token, userId, _systemLog.operationTime, content);

            // Only a runType of "updateservice" (any case) sets the update type, log type, process
            // type, status and result; any other value leaves them at their defaults.
            if ("updateservice".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
            {
                _systemFile.updateType = IssueSelfUpdateSystemUpdateType.UPDATESERVICE.ToString("G");
                _systemLog.typeId = 2;
                _issueProgress.processType = IssueProcessType.Process.ToString("G");
                _issueProgress.currentStatus = IssueStatus.N.ToString("G");
                _systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.I.ToString("G");
                _systemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.INVALID.ToString("G");
            }

            _info.issueSelfUpdateSystemFile = _systemFile;
            _info.issueSelfUpdateSystemLog = _systemLog;
            _info.issueProgress = _issueProgress;
            return _info;
        }

        /// <summary>
        /// Concatenates localized pieces in a fixed order: title, invalid text 01, comma, file
        /// label, file name, comma, invalid text 02, time. A missing resource yields null from
        /// TryFindResource, which StringBuilder.Append adds as nothing.
        /// </summary>
        private string ProgressDescription(string runType, string crmId, string issueId, string isusfId, string token, string userId, string operationTime, string content)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("updateservice".Equals(runType, StringComparison.InvariantCultureIgnoreCase) ? this.TryFindResource("ProgressUpdateSystemFileTitle") as string : this.TryFindResource("ProgressUpdateAuthFileTitle") as string);
            sb.Append(this.TryFindResource("ProgressDescription_invaild01") as string);
            sb.Append(",");
            sb.Append("updateservice".Equals(runType, StringComparison.InvariantCultureIgnoreCase) ? this.TryFindResource("ProgressSystemFile") as string : this.TryFindResource("ProgressAuthFile") as string);
            sb.Append(_fileName);
            sb.Append(",");
            sb.Append(this.TryFindResource("ProgressDescription_invaild02") as string);
            sb.Append(operationTime);

            return sb.ToString();
        }
        #endregion

        #region common buttonClick
        #region btnClosedClick 關閉按鈕
        /// <summary>
        /// Buttons the closed click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void btnClosed_Click(object sender, RoutedEventArgs e)
        {
            // Closes only this window, unlike the success path in SubmitResponseHandler.
            base.Close();
        }
        #endregion
        #endregion

        #region textBox event
        #region textBox keyevent

        #region textIssueDesc_PreviewKeyDown 内容文本框输入按键KeyDown
        /// <summary>
        /// Lets navigation, modifier and lock keys through, lets any Ctrl combination through, and
        /// otherwise blocks the key when the cap is reached.
        /// </summary>
        private void textIssueDesc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var currentInput = sender as PlaceHolderRichTextBox;

            if (currentInput == null) { return; }

            var key = e.Key;
            var curString = currentInput.Text;

            //当按下 回车删除 or Shift Caps lock
            if (key == Key.Delete
                || key == Key.Back
                || key == Key.Up
                || key == Key.Down
                || key == Key.Left
                || key == Key.Right
                || key == Key.Prior
                || key == Key.Next
                || key == Key.Home
                || key == Key.End
                || key == Key.LeftAlt
                || key == Key.LeftCtrl
                || key == Key.LeftShift
                || key == Key.RightAlt
                || key == Key.RightCtrl
                || key == Key.RightShift
                || key == Key.LWin
                || key == Key.RWin
                || key == Key.Pause
                || key == Key.Insert
                || key == Key.Capital
                || key == Key.NumLock
                || key == Key.Scroll
                || key == Key.Snapshot
                || key == Key.Tab
                || key == Key.Escape)
            {
                return;
            }


            // 编辑模式屏蔽CTRL组合键
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                // Ctrl combinations pass so copy, select-all and paste still work; pasted length
                // is limited separately by PastingHandler.
                return;
            }

            //获取 选中的文本
            var selectText = currentInput.Selection;
            var selectString = selectText.Text;//选中文本
            // Selected text is counted because typing replaces it, which frees that many
            // characters.
            int length = (selectText != null) ? selectString.Length : 0;//选中文本长度

            //如果已达最大长度 或者 本身文本长度减去选中文本长度 大于 202
            if (isMaxLength || (curString.Length - 1 - length > MAXDESCRIPTIONBYTESLENGTH))
            {
                // Example: text length 205 with nothing selected gives 205-1-0=204 > 202, so the
                // key is blocked; with 3 characters selected it gives 201 and passes.
                e.Handled = true;
            }
        }
        #endregion

        #region textIssueDesc_PreviewTextInput 内容文本框输入TextInput
        /// <summary>
        /// Checks the composed text as a whole: if it would push the length past the cap, all of it
        /// is rejected rather than trimmed.
        /// </summary>
        private void textIssueDesc_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var currentInput = sender as PlaceHolderRichTextBox;

            if (currentInput == null) { return; }

            var curString = currentInput.Text;
            int length = (currentInput.Selection != null) ? currentInput.Selection.Text.Length : 0;
            string input = e.Text;

            // Example: 200 characters, input "abc", no selection: 203-0 > 202, so the input is
            // dropped; selecting 1 character gives 202 and it is accepted.
            var totalString = curString + input;

            if (isMaxLength || (totalString.Length - length > MAXDESCRIPTIONBYTESLENGTH))
            {
                e.Handled = true;
            }
        }
        #endregion
        #endregion

        #region textIssueDesc_TextChanged 内容文本框输入
        /// <summary>
        /// Keeps isMaxLength in step with the text and updates the counter shown in
        /// RemainingLength.
        /// </summary>
        private void textIssueDesc_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var currentInput = sender as PlaceHolderRichTextBox;

            if (currentInput == null) { return; }

            // Returns without touching isMaxLength or the counter while RemainingLength is null.
            if (RemainingLength == null) { return; }

            var content = currentInput.Text;

            if (string.IsNullOrEmpty(content))
            {
                RemainingLength.Text = (0).ToString(CultureInfo.InvariantCulture);

                isMaxLength = false;

                return;
            }

            var curReduce = content.Length;

            // At 202 or more characters the typing handlers start blocking input.
            if (curReduce >= MAXDESCRIPTIONBYTESLENGTH)
            {
                isMaxLength = true;
            }
            else
            {
                isMaxLength = false;
            }

            // Shows the text length less two, for example 12 becomes 10.
            RemainingLength.Text = (curReduce - 2).ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region PastingHandler Paste Event
        /// <summary>
        /// Pastings the handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DataObjectPastingEventArgs" /> instance containing the event data.</param>
        void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Trims an oversized paste to the room left instead of rejecting it outright.
            var currentInput = sender as PlaceHolderRichTextBox;

            if (currentInput == null) { return; }

            try
            {
                // Pastes with no Unicode text, such as images, are cancelled.
                if (!e.DataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    e.CancelCommand();
                    return;
                }

                //判断粘贴选择区是否有选中文本
                string content = (string)e.DataObject.GetData(DataFormats.UnicodeText);//粘贴文本
                int length = (currentInput.Selection != null) ? currentInput.Selection.Text.Length : 0;//选中文本长度
                int currentCount = currentInput.Text.Length;//原生控件文本长度
                // Room left once the selection is replaced: with 150 characters and 10 selected,
                // 202-(150-10)=62.
                int restMax = MAXDESCRIPTIONBYTESLENGTH - (currentCount - length);//还可以输入的长度

                if (restMax == 0)
                {
                    e.CancelCommand();
                    return;
                }

                int contentLength = content.Length;//需要粘贴文本长度

                // A paste that fits proceeds untouched; for example 62 free and 40 pasted.
                if (restMax - contentLength >= 0) { return; } //未超过范围,正常粘贴

                //当粘贴后总数大于最大长度 的处理实现
                e.CancelCommand();

                // The text is cut to restMax, keeping its head.
                var newContent = TextLengthHelper.CutOffByBig5(content, restMax, false);

                // Detached so the re-issued paste below is not intercepted again by this same
                // handler.
                DataObject.RemovePastingHandler(currentInput, PastingHandler);

                Clipboard.SetData(DataFormats.UnicodeText, newContent);
                ApplicationCommands.Paste.Execute(newContent, currentInput);
                Clipboard.SetData(DataFormats.UnicodeText, content);

                // Re-attached so later pastes are limited again.
                DataObject.AddPastingHandler(currentInput, PastingHandler);

            }
            catch (Exception ex)
            {
                // Exceptions are only logged; by then the original paste may already have been
                // cancelled.
                LogHelper.ExceptionLog(LOG_NAME, "PastingHandler", ex);
            }
        }
        #endregion
        #endregion
    }
}
