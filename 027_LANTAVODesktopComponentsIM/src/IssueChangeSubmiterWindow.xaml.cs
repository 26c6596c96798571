/*
 * Lets the user hand an issue over to a different submitter and record a reason. Opening the
 * window with an IssueInfo shows the current submitter and asynchronously loads the users for the
 * issue's service code, minus the current submitter, into an editable combo box. Typing in the
 * combo box filters that loaded list by display text. Confirm checks the issue state, the chosen
 * user and the reason text before posting the change. Server replies arrive off the UI thread and
 * are marshalled back through the Dispatcher before any control is touched.
 */
namespace LANTAVO.Desktop.Components.IM
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using LANTAVO.Desktop.Components.Core;
    using LANTAVO.Desktop.Components.Core.Control;
    using LANTAVO.Desktop.RestfulService;
    using LANTAVO.Desktop.RestfulService.Issue;
    using LANTAVO.Desktop.WPF.Utility;
    using System.Text;
    using LANTAVO.Common;
    using System.Windows.Documents;

    /// <summary>
    /// IssueChangeSubmiterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IssueChangeSubmiterWindow : WindowBase
    {
        /// <summary>
        /// Log category used by the submit response and error handlers; the loading and pasting
        /// paths log under their own literal names instead.
        /// </summary>
        private const string LOG_NAME = "IssueChangeSubmiterWindow";

        /// <summary>
        /// The user list from the last successful load, already without the current submitter.
        /// Filtering always starts from this full list, never from what the combo box currently
        /// shows, so deleting characters brings earlier matches back.
        /// </summary>
        private List<ServiceCodeUserInfo> _serviceCodeUserInfoData;

        public IssueChangeSubmiterWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is the constructor that loads data; the parameterless one leaves issueInfo null and
        /// fills nothing, and InitData reads issueInfo, so it must be assigned first.
        /// </summary>
        public IssueChangeSubmiterWindow(IssueInfo issueInfo)
            : this()
        {
            this.issueInfo = issueInfo;
            this.InitData();
        }

        public IssueInfo issueInfo { get; set; }

        private void InitData()
        {
            // Items show IssuesubmitterDisplayDesc while SelectedValue yields userId, which
            // confirm compares with issueInfo.UserId and the save request sends as the new
            // submitter.
            submiterComboBox.DisplayMemberPath = "IssuesubmitterDisplayDesc";
            submiterComboBox.SelectedValuePath = "userId";
            this.lbChangeSubmiter.Content = "";
            this.lbChangeSubmiter.Content = issueInfo.submitName + "-" + issueInfo.submitUserName;
            this.textDesc.Text = "";
            this.submiterComboBox.ItemsSource = null;
            GetServiceCodeUserInfo();
        }

        private void GetServiceCodeUserInfo()
        {
            this.submiterComboBox.ItemsSource = null;
            this._serviceCodeUserInfoData = null;
            IIssueService service = new IssueService();
            // The response and error callbacks run off the UI thread, which is why each wraps its
            // control access in Dispatcher.Invoke.
            new AsyncRequestExecuter<BaseResponse<List<ServiceCodeUserInfo>>>()
                .ConfigureRequest(service.GetServiceCodeUserInfo(issueInfo.CustomerServiceCode, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(new Action<BaseResponse<List<ServiceCodeUserInfo>>>(
                (res) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (res != null)
                        {
                            if (res.response != null)
                            {
                                // Removes the issue's current submitter, so the issue cannot be
                                // handed to the person who already holds it. For example, if the
                                // server returns users A, B and C and the issue belongs to B, only
                                // A and C are listed.
                                List<ServiceCodeUserInfo> list = res.response.FindAll((ServiceCodeUserInfo p) =>
                                {
                                    return p.userId != issueInfo.UserId;
                                });
                                this._serviceCodeUserInfoData = list;
                                this.submiterComboBox.ItemsSource = list;
                                return;
                            }
                        }
                        // A null reply, or one with no response payload, leaves the combo box
                        // empty and shows no message.
                        this.submiterComboBox.ItemsSource = null;
                    }));
                }))
                .Error(new Action<RestSharp.IRestResponse<BaseResponse<List<ServiceCodeUserInfo>>>>(
                (response) =>
                {
                    // The exception is logged only when there is one, while the raw response body
                    // is logged in every case.
                    if (null != response.ErrorException)
                    {
                        LogHelper.ExceptionLog("Chat", "get ServiceCodeUserInfo error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "get ServiceCodeUserInfo error", response.Content);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.submiterComboBox.ItemsSource = null;
                        string error;
                        // Falls back to the ConnectError resource text when the response cannot be
                        // read as a general server error.
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out error, null))
                        {
                            error = this.TryFindResource("ConnectError") as string;
                        }
                        ScpMessageBox.Show(error, MessageBoxImage.Error);
                    }));
                }))
                .Execute();
        }

        /// <summary>
        /// Validation runs in order and stops at the first failure: a closed issue (state Y), no
        /// selected user, the selected user being the current submitter, then an empty reason. Only
        /// when all pass is the request sent.
        /// </summary>
        private void confirm_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.issueInfo.State == IssueStatus.Y)
            {
                ScpMessageBox.Show((TryFindResource("ChangeSubmiterError1") as string), MessageBoxImage.Error);
                return;
            }
            // SelectedValue is null whenever the typed text matches no item, because LostFocusCore
            // clears the text when nothing is selected.
            if (submiterComboBox.SelectedValue!=null)
            {
                if (submiterComboBox.SelectedValue.ToString() == issueInfo.UserId)
                {
                    ScpMessageBox.Show((TryFindResource("ChangeSubmiterError4") as string), MessageBoxImage.Error);
                    return;
                }
            }
            else
            {
                ScpMessageBox.Show((TryFindResource("ChangeSubmiterError5") as string), MessageBoxImage.Error);
                return;
            }

            TextRange textRange = new TextRange(this.textDesc.Document.ContentStart, this.textDesc.Document.ContentEnd);
            string content = textRange.Text;
            // TextRange.Text ends with the paragraph break "\r\n", which is 4 bytes under
            // Encoding.Unicode, so the last four bytes are dropped. For example, "abc\r\n" (10
            // bytes) becomes "abc", and an empty box ("\r\n") becomes "", which trips the
            // empty-reason check below.
            byte[] contentBytes = System.Text.Encoding.Unicode.GetBytes(content);
            if (contentBytes.Length >= 4)
            {
                content = System.Text.Encoding.Unicode.GetString(contentBytes, 0, contentBytes.Length - 4);
                // Writing the trimmed text back replaces the box content, so what the user sees
                // matches what gets validated.
                textRange.Text = content;
            }
            if (string.IsNullOrEmpty(content))
            {
                ScpMessageBox.Show((TryFindResource("ChangeSubmiterError3") as string), MessageBoxImage.Error);
                return;
            }

            this.SaveChangeSubmiter();
        }

        #region 转单
        /// <summary>
        /// Expects confirm_MouseLeftButtonDown to have run first: it reads SelectedValue without a
        /// null check, so calling it with no selection throws. The reason is read from the box
        /// again and trimmed the same way as during validation.
        /// </summary>
        private void SaveChangeSubmiter()
        {
            IIssueService service = new IssueService();
            TextRange textRange = new TextRange(this.textDesc.Document.ContentStart, this.textDesc.Document.ContentEnd);
            string content = textRange.Text;
            byte[] contentBytes = System.Text.Encoding.Unicode.GetBytes(content);
            if (contentBytes.Length >= 4)
            {
                content = System.Text.Encoding.Unicode.GetString(contentBytes, 0, contentBytes.Length - 4);
            }

            IssueChangeSubmitterInfo info = new IssueChangeSubmitterInfo();
            info.issueId = this.issueInfo.IssueId;
            // The logged-in user is recorded as the operator, separate from afterSubmiter, the
            // user who receives the issue.
            info.operatorId = ChatConst.CurrentUser.UserId;
            info.changeReson = content;
            info.afterSubmiter = this.submiterComboBox.SelectedValue.ToString();

            new AsyncRequestExecuter<SimpleResponse>()
              .ConfigureRequest(service.SaveChangeSubmiter(info, ChatConst.CurrentUser.AccessToken))
              .UseResponseHander(this.SubmitResponseHandler)
              .Error(this.RequestErrorHandler)
              .Execute();
        }

        /// <summary>
        /// Success depends on the Status string being exactly "200". Any other value keeps the
        /// window open so the user can retry, and logs the server's ErrMsg.
        /// </summary>
        private void SubmitResponseHandler(SimpleResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (response.Status == "200")
                {
                    ScpMessageBox.Show(this, TryFindResource("ChangeSubmiterSuccess") as string, MessageBoxImage.Information);
                    this.Close();
                }
                else
                {
                    ScpMessageBox.Show(this, TryFindResource("ChangeSubmiterFail") as string, MessageBoxImage.Error);
                    LogHelper.ExceptionLog(LOG_NAME, (TryFindResource("ChangeSubmiterFail") as string), new Exception(response.ErrMsg));
                }
            }));
        }

        /// <summary>
        /// Logging happens on the calling thread; only the message box is marshalled to the UI
        /// thread. The Submit resource is passed to the error parser, and the raw ErrorMessage is
        /// used when parsing fails.
        /// </summary>
        private void RequestErrorHandler(RestSharp.IRestResponse<SimpleResponse> response)
        {
            string errorMsg;
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, this.TryFindResource("Submit") as string))
            {
                errorMsg = response.ErrorMessage;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show((this.TryFindResource("ChangeSubmiterFail") as string) + ":" + errorMsg, MessageBoxImage.Error);
            }));
        }
        #endregion

        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
        #region 处理trextbox的内容黏贴，快捷键等处理
        private void textDesc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            PlaceHolderRichTextBox textBox = sender as PlaceHolderRichTextBox;
            if (textBox == null)
            {
                return;
            }
            Key key = e.Key;
            if (key == Key.Delete || key == Key.Back || key == Key.Up || key == Key.Down || key == Key.Left || key == Key.Right || key == Key.PageUp || key == Key.PageDown || key == Key.Home || key == Key.End || key == Key.LeftAlt || key == Key.LeftCtrl || key == Key.LeftShift || key == Key.RightAlt || key == Key.RightCtrl || key == Key.RightShift || key == Key.LWin || key == Key.RWin || key == Key.Pause || key == Key.Insert || key == Key.Capital || key == Key.NumLock || key == Key.Scroll || key == Key.PrintScreen || key == Key.Tab || key == Key.Escape)
            {
                return;
            }
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                return;
            }
        }

        private void textDesc_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            PlaceHolderRichTextBox textBox = sender as PlaceHolderRichTextBox;
            if (textBox == null)
            {
                return;
            }
        }

        private void textDesc_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Paste粘贴文件的处理
        /// </summary>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            PlaceHolderRichTextBox textBoxInput = sender as PlaceHolderRichTextBox;
            if (textBoxInput == null)
            {
                return;
            }
            try
            {
                // 检查该对象是否为文本对象 
                bool isText = e.DataObject.GetDataPresent(DataFormats.UnicodeText);
                // Text-less data is cancelled here, before any clipboard change, so the clipboard
                // is left untouched.
                if (!isText) 
                {
                    e.CancelCommand();
                    return;
                }

                string dataText = (string)e.DataObject.GetData(DataFormats.UnicodeText);
                byte[] clipboardDataBytes = System.Text.Encoding.Unicode.GetBytes(dataText);
                
                // The original paste is cancelled and then repeated below with the clipboard
                // holding newData.
                e.CancelCommand();
                string newData = System.Text.Encoding.Unicode.GetString(clipboardDataBytes);


                // The handler is detached before running Paste again; otherwise the repeated paste
                // would raise this same handler and cancel itself in a loop. It is attached again
                // once the paste is done.
                DataObject.RemovePastingHandler(textBoxInput, PastingHandler);
                Clipboard.SetData(DataFormats.UnicodeText, newData);
                ApplicationCommands.Paste.Execute(newData, textBoxInput);
                // Puts the clipboard back to the text it held before this paste.
                Clipboard.SetData(DataFormats.UnicodeText, dataText);
                DataObject.AddPastingHandler(textBoxInput, PastingHandler);

            }
            catch (Exception dpe)
            {
                LogHelper.ExceptionLog("ReplyIssue", "PastingHandler", dpe);
            }
        }


        #endregion

        /// <summary>
        /// Returns null for a null or empty source list, the whole list for a null or blank search,
        /// and otherwise the items whose display text contains the trimmed search as an ordinal,
        /// case-sensitive substring. For example, "  Li " is matched as "Li", which finds "Lina"
        /// but not "lina".
        /// </summary>
        private List<ServiceCodeUserInfo> GetFilterSelection(List<ServiceCodeUserInfo> sourceList, string value = null)
        {
            if (sourceList == null || sourceList.Count == 0)
            {
                return null;
            }
            string searchText = value;
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return sourceList;
            }
            searchText = searchText.Trim();
            List<ServiceCodeUserInfo> list = sourceList.FindAll((ServiceCodeUserInfo s) =>
            {
                return s.IssuesubmitterDisplayDesc.Contains(searchText);
            });
            return list;
        }

        #region Event Handlers

        #region SubmiterComboBox
        TextBox _submiterComboBoxEditTextbox;
        /// <summary>
        /// Looks up the combo box's inner editable TextBox by its template part name and caches it.
        /// If the template is not applied yet, the lookup yields null, nothing is cached, and the
        /// next access tries again.
        /// </summary>
        private TextBox SubmiterComboBoxEditTextbox
        {
            get
            {
                if (this._submiterComboBoxEditTextbox == null)
                {
                    this._submiterComboBoxEditTextbox = (TextBox)this.submiterComboBox.Template.FindName("PART_EditableTextBox", submiterComboBox);
                }
                return this._submiterComboBoxEditTextbox;
            }
        }
        private void SubmiterComboBox_KeyUp(object sender, KeyEventArgs e)
        {
            this.KeyUpCore(e, this.submiterComboBox, this._serviceCodeUserInfoData, this.SubmiterComboBoxEditTextbox);
        }

        /// <summary>
        /// Rebuilds the items from the filtered list on each ordinary key release. The text is
        /// saved and put back because swapping ItemsSource can change the combo box text.
        /// </summary>
        private void KeyUpCore(KeyEventArgs e, ComboBox comboBox, List<ServiceCodeUserInfo> list, TextBox textBox)
        {
            if (this.IsEnterSpecialKey(e))
            {
                return;
            }
            Key key = e.Key;
            string text = comboBox.Text;
            comboBox.ItemsSource = null;
            comboBox.ItemsSource = GetFilterSelection(list, text);
            comboBox.Text = text;
            comboBox.IsDropDownOpen = true;
            if (textBox != null)
            {
                // After Delete or Backspace the caret is left where it is so the user can keep
                // deleting; other keys move the caret to the end of the text.
                if (key == Key.Delete || key == Key.Back)
                {
                    return;
                }
                textBox.Select(textBox.Text.Length, 0);
                // Return closes the drop-down that was just opened above, leaving the filtered
                // items in place.
                if (key == Key.Return)
                {
                    comboBox.IsDropDownOpen = false;
                }
            }
        }

        /// <summary>
        /// Navigation and modifier keys, and Ctrl+A, return true so that KeyUpCore does not
        /// refilter or reopen the drop-down for them. Other Ctrl combinations still count as
        /// ordinary keys.
        /// </summary>
        private bool IsEnterSpecialKey(KeyEventArgs e)
        {
            Key key = e.Key;
            if (key == Key.Home || key == Key.End || key == Key.Left || key == Key.Right || key == Key.Up || key == Key.Down || key == Key.Capital || key == Key.NumLock || key == Key.Scroll || key == Key.Escape || key == Key.LeftAlt || key == Key.RightAlt || key == Key.LeftShift || key == Key.RightShift || key == Key.LeftCtrl || key == Key.RightCtrl)
            {
                return true;
            }
            KeyboardDevice keyBoardDevice = e.KeyboardDevice;
            if (keyBoardDevice.IsKeyDown(Key.LeftCtrl) || keyBoardDevice.IsKeyDown(Key.RightCtrl))
            {
                if (key == Key.A)
                {
                    return true;
                }
            }

            return false;
        }

        private void SubmiterComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.LostFocusCore(this.submiterComboBox, this._serviceCodeUserInfoData);
        }

        /// <summary>
        /// Typed text that never turned into a selection is discarded when focus leaves, and the
        /// full list is restored. A null search makes GetFilterSelection return the whole list.
        /// </summary>
        private void LostFocusCore(ComboBox comboBox, List<ServiceCodeUserInfo> list)
        {
            if (comboBox.SelectedIndex < 0)
            {
                comboBox.Text = string.Empty;
                comboBox.ItemsSource = GetFilterSelection(list);
            }
        }

        private void SubmiterComboBox_DropDownClosed(object sender, EventArgs e)
        {
            DropDownClosedCore(this.submiterComboBox, this.SubmiterComboBoxEditTextbox);
        }

        /// <summary>
        /// Once an item is chosen, the box shows that item's full display text and the caret moves
        /// to the start, so the beginning of a long entry is visible.
        /// </summary>
        private void DropDownClosedCore(ComboBox comboBox, TextBox textBox)
        {
            ServiceCodeUserInfo item = comboBox.SelectedItem as ServiceCodeUserInfo;
            if (item != null)
            {
                comboBox.Text = item.IssuesubmitterDisplayDesc;
                if (textBox != null)
                {
                    textBox.Select(0, 0);
                }
            }
        }
        #endregion


        #endregion
    }
}
