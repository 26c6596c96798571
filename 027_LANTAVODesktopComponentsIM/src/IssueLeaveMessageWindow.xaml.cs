/*
 * A dialog that collects a short free-text message for one issue and submits it to the issue
 * service. The constructors capture the session user and token, the issue and its CRM id, and fill
 * the title text from resources. The preview key, text input, paste and quick-phrase handlers all
 * enforce one length limit; they read isMaxLength, which TextChanged keeps current. Submit strips
 * and validates the text, then sends it asynchronously with a spinner. Replies are marshalled to
 * the UI thread, and a successful one clears the editor and closes the window.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// IssueLeaveMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IssueLeaveMessageWindow : WindowBase
    {
        public IssueLeaveMessageWindow()
        {
            InitializeComponent();
            // User id and token are copied once here; every later request in this window reuses
            // these copies.
            this._userId = LANTAVO.Desktop.Core.Session.UserSession.Current.UserId;
            this._accessToken = LANTAVO.Desktop.Core.Session.UserSession.Current.AccessToken;
            this._issueService = new IssueService();
            // 200 is the visible limit; MAXDESCRIPTIONBYTESLENGTH is 202 because the counted text
            // includes two trailing characters that submit and the counter both drop.
            this.MaxContentLength.Text = 200.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Needed for submitting, since saveLeaveMessage reads _issue.IssueId, which the
        /// parameterless constructor leaves unset.
        /// </summary>
        public IssueLeaveMessageWindow(IssueInfo issue, string crmId, string issueSubmiter)
            : this()
        {
            this.isViewQuickPhrase = false;
            this._issue = issue;
            this._crmId = crmId;
            this._issueSubmiter = issueSubmiter;
            this.txtTitleCrmId.Text = (this.TryFindResource("CrmId") as string) + this._crmId;
            // The submitter name is wrapped in full-width parentheses only when it is not blank
            // after trimming; for "" the two resource strings are simply joined.
            this.txtTitleUser.Text = (this.TryFindResource("InputIssueLeaveMessage01") as string) + (this._issueSubmiter.Trim().Length <= 0 ? "" : "（" + this._issueSubmiter + "）") + this.TryFindResource("InputIssueLeaveMessage02");
            this.quickPhrase.QuickPhrasePanelInit();
            this.quickPhrase.DoubleClicked += new EventHandler<QuickPhraseEventArgs>(QuickPhrase_DoubleClicked);
            // Collapsed here to match isViewQuickPhrase = false, so the first toggle click opens
            // the panel.
            this.spQuickPhrase.Visibility = Visibility.Collapsed;
        }

        #region 公共属性
        /// <summary>
        /// Written only by textIssueDesc_TextChanged; when true, the key, text-input and
        /// quick-phrase handlers refuse new content.
        /// </summary>
        private bool isMaxLength = false;
        /// <summary>
        /// 最大输入长度
        /// </summary>
        private const int MAXDESCRIPTIONBYTESLENGTH = 202;

        private LANTAVO.Desktop.RestfulService.Issue.IIssueService _issueService;
        private LANTAVO.Desktop.RestfulService.Issue.IssueInfo _issue;
        private const string LOG_NAME = "IssueLeaveMessageWindow";
        private string _userId = "";
        private string _accessToken = "";
        private string _crmId = "";
        private string _issueSubmiter = "";

        #endregion

        #region 快捷短语
        /// <summary>
        /// Tracks whether the quick-phrase panel is shown; btnQuickPhraseTip1_Click flips it after
        /// resizing.
        /// </summary>
        private bool isViewQuickPhrase;
        #endregion

        #region 事件处理

        #region 关闭
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCloseTip_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Despite its summary, this appends the IssueCloseMessage resource to the message
            // text.
            TextRange range = new TextRange(this.textIssueDesc.Document.ContentStart, this.textIssueDesc.Document.ContentEnd);
            string text = range.Text;
            text += TryFindResource("IssueCloseMessage");
            // Assigning Text replaces the whole document with plain text, so formatting is lost.
            // The message lands after the existing trailing line break and does not go through the
            // PreviewTextInput limit, though TextChanged still updates isMaxLength.
            range.Text = text;
        }
        #endregion

        #region 留言
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            TextRange range = new TextRange(this.textIssueDesc.Document.ContentStart, this.textIssueDesc.Document.ContentEnd);
            string description = range.Text;
            // Text from a whole-document range ends with a two-character line break; dropping it
            // keeps the sent text to what the user typed.
            if (description.Length >= 2)
            {
                description = description.Substring(0, description.Length - 2);
            }
            // Whitespace-only input is rejected with a warning and nothing is sent.
            if (description.Trim().Length <= 0)
            {
                ScpMessageBox.Show(this, this.TryFindResource("InputIssueLeaveMessage01") as string, MessageBoxImage.Warning);
                return;
            }
            this.saveLeaveMessage(description.Trim());
        }
        /// <summary>
        /// The spinner is owned by this window, the request is built from _crmId, _issue.IssueId
        /// and the session token, and replies go to SubmitResponseHandler or RequestErrorHandler.
        /// </summary>
        private void saveLeaveMessage(string content)
        {
            Spinner spinner = new Spinner();
            spinner.Owner = this;
            IssueLeaveMessageInfo info = new IssueLeaveMessageInfo();
            info.crmId = this._crmId;
            info.description = content;
            new AsyncRequestExecuter<BaseResponseV2>()
                .UseSpinner(spinner)
                .ConfigureRequest(_issueService.SubmitIssueLeaveMessage(info, this._issue.IssueId, this._userId, this._accessToken))
                .UseResponseHander(SubmitResponseHandler)
                .Error(RequestErrorHandler)
                .Execute();
        }

        private void SubmitResponseHandler(BaseResponseV2 response)
        {
            // The reply is handled through Dispatcher.Invoke so UI changes happen on the window's
            // thread, whichever thread the executer calls back on.
            this.Dispatcher.Invoke(new Action(delegate
            {
                if (response.status == 200)
                {
                    // 清空输入框
                    try
                    {
                        // A failure while clearing is only logged, so the success message and
                        // Close still run.
                        this.textIssueDesc.Document.Blocks.Clear();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0010ERRPR") as string, ex);
                    }
                    ScpMessageBox.Show(this, this.TryFindResource("SubmitIssueLeaveMessage") as string, MessageBoxImage.Information);
                    this.Close();
                }
                else
                {
                    // Any status other than 200 counts as failure; the window stays open with the
                    // text intact so the user can retry.
                    ScpMessageBox.Show(this, this.TryFindResource("SubmitIssueLeaveMessageERRPR") as string, MessageBoxImage.Error);
                    // statusDescription is wrapped in a new Exception only so the logger receives
                    // it.
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("0011SubmitIssueLeaveMessageERRPR") as string, new Exception(response.statusDescription));
                    return;
                }
            }));
        }

        private void RequestErrorHandler(IRestResponse<BaseResponseV2> response)
        {
            string errorMsg;
            // Transport-level failures are logged before any message is built.
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            // The Submit resource labels the failed action; if the helper cannot interpret the
            // error, the raw ErrorMessage is shown instead.
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, this.TryFindResource("Submit") as string))
            {
                errorMsg = response.ErrorMessage;
            }
            this.Dispatcher.Invoke(new Action(delegate
            {
                // Shown without an owner window, unlike the other message boxes here.
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                return;
            }));
        }
        #endregion

        #region 关闭
        private void btnClosed_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region 留言内容
        /// <summary>
        /// 留言内容输入验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textIssueDesc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            PlaceHolderRichTextBox txtControl = sender as PlaceHolderRichTextBox;
            if (txtControl == null)
            {
                return;
            }
            Key eKey = e.Key;
            string fullContent = txtControl.Text;
            // Deletion, navigation, lock and modifier keys always pass, so the user can still edit
            // and move at the limit.
            if (eKey == Key.Delete
                || eKey == Key.Back
                || eKey == Key.Up
                || eKey == Key.Down
                || eKey == Key.Left
                || eKey == Key.Right
                || eKey == Key.Prior
                || eKey == Key.Next
                || eKey == Key.Home
                || eKey == Key.End
                || eKey == Key.LeftAlt
                || eKey == Key.LeftCtrl
                || eKey == Key.LeftShift
                || eKey == Key.RightAlt
                || eKey == Key.RightCtrl
                || eKey == Key.RightShift
                || eKey == Key.LWin
                || eKey == Key.RWin
                || eKey == Key.Pause
                || eKey == Key.Insert
                || eKey == Key.Capital
                || eKey == Key.NumLock
                || eKey == Key.Scroll
                || eKey == Key.Snapshot
                || eKey == Key.Tab
                || eKey == Key.Escape)
            {
                return;
            }
            // 用户按下ctrl组合键时不报异常
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                // Ctrl shortcuts pass here; a paste they trigger is limited by PastingHandler.
                return;
            }
            TextSelection selectedText = txtControl.Selection;
            var text = selectedText.Text;
            var selectedCount = selectedText != null ? text.Length : 0;
            // Other keys, such as Enter, are blocked once isMaxLength is set, even over a
            // selection. Example: Text length 204 with nothing selected gives 204 - 1 - 0 = 203 >
            // 202, so it is blocked.
            if (isMaxLength || fullContent.Length - 1 - selectedCount > MAXDESCRIPTIONBYTESLENGTH)
            {
                e.Handled = true;
            }
        }

        private void textIssueDesc_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            PlaceHolderRichTextBox txtControl = sender as PlaceHolderRichTextBox;
            if (txtControl == null)
            {
                return;
            }
            string fullContent = txtControl.Text;
            var selectedCount = txtControl.Selection != null ? txtControl.Selection.Text.Length : 0;
            string selectionAddition = e.Text;
            string allNewText = fullContent + selectionAddition;
            // Rejects the whole input rather than part of it. Example: Text length 200 with
            // nothing selected accepts "ab" (202) but blocks "abc" (203).
            if (isMaxLength || allNewText.Length - selectedCount > MAXDESCRIPTIONBYTESLENGTH)
            {
                e.Handled = true;
            }
        }

        private void textIssueDesc_TextChanged(object sender, TextChangedEventArgs e)
        {
            PlaceHolderRichTextBox txtControl = sender as PlaceHolderRichTextBox;
            if (txtControl == null)
            {
                return;
            }
            // Guards calls made before RemainingLength exists, such as while InitializeComponent
            // builds the tree.
            if (this.RemainingLength == null)
            {
                return;
            }
            string contractLength = txtControl.Text;
            if (string.IsNullOrEmpty(contractLength))
            {
                RemainingLength.Text = 0.ToString(CultureInfo.InvariantCulture);
                isMaxLength = false;
                return;
            }
            int length = contractLength.Length;
            // The flag turns on at 202 raw characters, i.e. 200 visible ones.
            if (length >= MAXDESCRIPTIONBYTESLENGTH)
            {
                isMaxLength = true;
            }
            else
            {
                isMaxLength = false;
            }
            // Shows the characters used, not those left: a raw length of 12 shows 10, against the
            // 200 in MaxContentLength.
            RemainingLength.Text = (length - 2).ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region 留言内容复制-粘贴
        /// <summary>
        /// 备注信息的粘贴事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            PlaceHolderRichTextBox txtControl = sender as PlaceHolderRichTextBox;
            if (txtControl == null)
            {
                return;
            }
            try
            {
                // Only Unicode text can be pasted; images, files and other formats are cancelled.
                if (!e.DataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    e.CancelCommand();
                    return;
                }
                string text = (string)e.DataObject.GetData(DataFormats.UnicodeText);
                var selectedCount = txtControl.Selection != null ? txtControl.Selection.Text.Length : 0;
                var fullCount = txtControl.Text.Length;
                // Free space after the selection is replaced. Example: Text length 150 with 10
                // selected gives 202 - 140 = 62.
                int remainCount = MAXDESCRIPTIONBYTESLENGTH - (fullCount - selectedCount);
                // 没有剩余的空位，取消
                if (remainCount == 0)
                {
                    e.CancelCommand();
                    return;
                }
                int totalCount = text.Length;

                // If the text fits, the default paste runs untouched.
                if (remainCount - totalCount >= 0)
                {
                    return;
                }
                // Otherwise the original paste is cancelled and a version cut to remainCount by
                // TextLengthHelper.CutOffByBig5 is pasted in its place; 100 characters with 62
                // free yields that cut.
                e.CancelCommand();
                // 剩余的大于0 进行剪下
                string subStr = TextLengthHelper.CutOffByBig5(text, remainCount, false);
                // The handler is detached first so the Paste below does not re-enter it.
                DataObject.RemovePastingHandler(txtControl, PastingHandler);
                // The cut text goes through the clipboard because ApplicationCommands.Paste reads
                // from there.
                Clipboard.SetData(DataFormats.UnicodeText, subStr);
                ApplicationCommands.Paste.Execute(subStr, txtControl);
                // Puts the user's original clipboard text back before the handler is reattached.
                Clipboard.SetData(DataFormats.UnicodeText, text);
                DataObject.AddPastingHandler(txtControl, PastingHandler);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "PastingHandler", ex);
            }
        }
        #endregion

        #region 快捷短语
        private void btnQuickPhraseTip1_Click(object sender, RoutedEventArgs e)
        {
            if (isViewQuickPhrase)
            {
                // The window widens from 530 to 830 to make room for the panel and shrinks back
                // when it closes.
                this.Width = 530;
                spQuickPhrase.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Width = 830;
                spQuickPhrase.Visibility = Visibility.Visible;
            }
            isViewQuickPhrase = !isViewQuickPhrase;
        }

        private void QuickPhrase_DoubleClicked(object sender, QuickPhraseEventArgs e)
        {
            if (e.QuickPhrase != null)
            {
                PlaceHolderRichTextBox txtControl = this.textIssueDesc;
                if (txtControl == null)
                {
                    return;
                }
                string fullContent = txtControl.Text;
                var selectedCount = txtControl.Selection != null ? txtControl.Selection.Text.Length : 0;
                string selectionAddition = e.QuickPhrase.Content;
                string allNewText = fullContent + selectionAddition;
                // Uses the same limit as typed input; a phrase that does not fit is dropped
                // silently, not cut.
                if (!isMaxLength && allNewText.Length - selectedCount <= MAXDESCRIPTIONBYTESLENGTH)
                {
                    // Always added at the end of the document, not at the caret.
                    this.textIssueDesc.AppendText(selectionAddition);
                }
            }
        }
        #endregion

        #endregion
    }
}
