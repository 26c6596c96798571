/*
 * Runs a WPF dialog where the user types a follow-up note for an issue and submits it to the issue
 * service. The note's size is measured with TextLengthHelper.GetBig5Length and capped at
 * MAXDESCRIPTIONBYTESLENGTH. The TextChanged handler keeps isMaxLength current, and the key,
 * text-input and paste handlers read it, together with the current selection, to block or shorten
 * input. On confirm, IsSumitFormValid trims and checks the text, then an asynchronous
 * FollowUpIssue request runs. Its responses are shown back on the UI thread through the
 * Dispatcher.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LANTAVO.Desktop.Client.IssueView
{
    /// <summary>
    /// FollowUpWindow.xaml 的互動邏輯
    /// </summary>
    public partial class FollowUpWindow : WindowBase
    {
        private IIssueService _issueService;
        private Issue _issue;
        /// <summary>
        /// Only textFollowUpDesc_TextChanged writes this flag. While it is true, the preview
        /// handlers reject every key and text input except the editing and navigation keys they let
        /// through.
        /// </summary>
        private bool isMaxLength; // 输入字数大于252個字符
        /// <summary>
        /// The limit is in GetBig5Length units, not in string.Length characters, and every check in
        /// this window compares against it.
        /// </summary>
        private const int MAXDESCRIPTIONBYTESLENGTH = 252;

        #region [Constructor]
        public FollowUpWindow()
        {
            InitializeComponent();
            this.SubTitle = "";
        }

        /// <summary>
        /// Replaces the document with the FollowUpDescDefault resource text and sizes the two
        /// buttons by the session language.
        /// </summary>
        public FollowUpWindow(Issue issue)
            : this()
        {
            _issueService = new IssueService();
            _issue = issue;
            // 初始为空内容
            this.textFollowUpDesc.Document.Blocks.Clear();
            // 添加资源文档中的跟进内容
            this.textFollowUpDesc.AppendText(TryFindResource("FollowUpDescDefault") as string);

            // 添加特别处理，跟进窗口确定和取消按钮，英语最长，超过150px
            String language = UserSession.Current.Language;
            // Any non-blank language other than zh-CN and zh-TW gets 150-wide buttons. A blank
            // language or either Chinese variant falls to the else branch and gets 120.
            if (!String.IsNullOrWhiteSpace(language) && !"zh-CN".Equals(language) && !"zh-TW".Equals(language))
            {
                this.bdConfirm.Width = 150;
                this.bdCancel.Width = 150;
            }
            else
            {
                this.bdConfirm.Width = 120;
                this.bdCancel.Width = 120;
            }
        }
        #endregion

        #region [控制跟进描述的字符数]
        // 说明：
        //方向键上下左右 + 功能按键PageUp+PageDoun/Home/End + 左右ALT/CTRL/SHIFT/WIN + 暂停/插入/大写锁等 + 截图 + 鼠标单击
        private void textFollowUpDesc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            PlaceHolderRichTextBox item = sender as PlaceHolderRichTextBox;
            if (item == null)
            {
                return;
            }
            var key = e.Key;
            var text = item.Text;

            // Deletion, navigation, modifier, lock and similar keys always pass, so the user can
            // still delete or move the caret once the limit is reached.
            if (key == Key.Delete || key == Key.Back || key == Key.Up || key == Key.Down || key == Key.Left || key == Key.Right
              || key == Key.PageUp || key == Key.PageDown || key == Key.Home || key == Key.End || key == Key.LeftAlt || key == Key.LeftCtrl
              || key == Key.LeftShift || key == Key.RightAlt || key == Key.RightCtrl || key == Key.RightShift || key == Key.LWin || key == Key.RWin
              || key == Key.Pause || key == Key.Insert || key == Key.Capital || key == Key.NumLock || key == Key.Scroll || key == Key.Snapshot || key == Key.Tab || key == Key.Escape)
            {
                return;
            }
            // 為保證得出的字數準確（一位製表符當成一個漢字字數計算），現處理Ctrl+V事件
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                // Any key pressed with Ctrl held goes through unchecked, so a paste shortcut is
                // measured by PastingHandler instead of here.
                return;
            }

            int selectCount = 0;
            var selection = item.Selection;
            var selectStr = selection.Text;
            // The selected text counts as space that will be freed, because typing replaces the
            // selection.
            if (selection != null)
            {
                selectCount = (selection != null) ? TextLengthHelper.GetBig5Length(selectStr) : 0;
            }
            // Example: text measuring 254 with no selection gives 254 - 1 - 0 = 253 > 252, so the
            // key is swallowed. If a selection measuring 2 is present, 251 passes.
            if (isMaxLength || (TextLengthHelper.GetBig5Length(text) - 1) - selectCount > MAXDESCRIPTIONBYTESLENGTH)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Measures the current text plus the incoming composition, less the selection it will
        /// replace. Example: text 250, input 3, no selection gives 253 &gt; 252, so the input is
        /// cancelled. With a selection of 2 the result is 251 and the input is allowed.
        /// </summary>
        private void textFollowUpDesc_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            PlaceHolderRichTextBox item = sender as PlaceHolderRichTextBox;
            if (item == null)
            {
                return;
            }
            var text = item.Text;
            var selectCount = item.Selection != null ? TextLengthHelper.GetBig5Length(item.Selection.Text) : 0;
            var inputStr = e.Text;
            var totalStr = text + inputStr;

            if (isMaxLength || TextLengthHelper.GetBig5Length(totalStr) - selectCount > MAXDESCRIPTIONBYTESLENGTH)
            {
                // 作废后续操作
                e.Handled = true;
                return;
            }
        }

        // 处理文本变化事件, 触发此事件的方式过滤掉：keyDown不是输入框输入的字符
        private void textFollowUpDesc_TextChanged(object sender, TextChangedEventArgs e)
        {
            PlaceHolderRichTextBox item = sender as PlaceHolderRichTextBox;
            if (item == null)
            {
                return;
            }
            var text = item.Text;
            // Emptying the box always clears the flag, so input is allowed again.
            if (String.IsNullOrEmpty(text))
            {
                isMaxLength = false;
                return;
            }

            int left = TextLengthHelper.GetBig5Length(text);
            left = MAXDESCRIPTIONBYTESLENGTH - left;
            // Because left <= 0, the flag is already set once the text reaches exactly 252, not
            // only when it exceeds the limit.
            if (left <= 0)
            {
                left = 0;
                isMaxLength = true;
                return;
            }
            isMaxLength = false;
        }

        // 粘贴事件
        void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            PlaceHolderRichTextBox item = sender as PlaceHolderRichTextBox;
            if (item == null)
            {
                return;
            }
            try
            {
                // Anything that cannot be read as Unicode text, such as images or files, is never
                // pasted.
                if (!e.DataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    // 阻止数据对象被粘贴
                    e.CancelCommand();
                    return;
                }

                // 获得要粘贴的字符串
                string pasteText = (string)e.DataObject.GetData(DataFormats.UnicodeText);

                // 计算剪切区域的字符数
                int selectCount = (item.Selection != null) ? TextLengthHelper.GetBig5Length(item.Selection.Text) : 0;

                int count = TextLengthHelper.GetBig5Length(item.Text);
                // Free space counts the selection as reclaimed. Example: text 240 with no
                // selection gives left = 12.
                int left = MAXDESCRIPTIONBYTESLENGTH - (count - selectCount);
                // Only an exactly full box cancels here. Every other case continues to the length
                // comparison.
                if (left == 0)
                {
                    e.CancelCommand();
                    return;
                }

                int pasteLength = TextLengthHelper.GetBig5Length(pasteText);
                // A paste that fits, such as 10 units with left = 12, is left to WPF's normal
                // paste.
                if ((left - pasteLength) >= 0)
                {
                    return;
                }

                // 阻止数据对象被粘贴
                e.CancelCommand();
                // 获得被截断的字符串
                string cutText = TextLengthHelper.CutOffByBig5(pasteText, left, false);
                // 移除粘贴事件
                DataObject.RemovePastingHandler(item, PastingHandler);
                // 把字符串放入剪切板
                System.Windows.Clipboard.SetData(DataFormats.UnicodeText, cutText);
                // 进行指定的数据对象的粘贴
                ApplicationCommands.Paste.Execute(cutText, item);
                // 把字符串放入剪切板
                System.Windows.Clipboard.SetData(DataFormats.UnicodeText, pasteText);
                // 添加粘贴事件
                DataObject.AddPastingHandler(item, PastingHandler);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the paste event returns normally.
                LANTAVO.Common.LogHelper.ExceptionLog("followUpDesc", "PastingHandler", ex);
            }
        }
        #endregion

        #region 跟进提交的验证
        /// <summary>
        /// 验证跟进内容的合法性
        /// </summary>
        private bool IsSumitFormValid
        {
            get
            {
                // Reads the whole document, including the line break that FlowDocument text ends
                // with.
                TextRange textRange = new TextRange(this.textFollowUpDesc.Document.ContentStart, this.textFollowUpDesc.Document.ContentEnd);
                string followUpDesc = textRange.Text;

                // 添加剔除空白的后缀字符
                if (followUpDesc.Length >= 2)
                {
                    // This getter writes the shortened text back into the document, so reading it
                    // changes the box's content before bdConfirm reads it again.
                    textRange.Text = followUpDesc = followUpDesc.Substring(0, followUpDesc.Length - 2);
                }

                // Rejects notes that are empty or whitespace only.
                if (string.IsNullOrEmpty(followUpDesc) || string.IsNullOrEmpty(followUpDesc.Trim()))
                {
                    ScpMessageBox.Show(this, TryFindResource("FollowUpDescValidMsg1") as string, MessageBoxImage.Warning);
                    return false;
                }

                // A second size check at submit time also catches text that reached the box
                // without passing through the input handlers.
                if (!TextLengthHelper.CheckBig5Length(followUpDesc, MAXDESCRIPTIONBYTESLENGTH))
                {
                    ScpMessageBox.Show(this, TryFindResource("FollowUpDescValidMsg2") as string, MessageBoxImage.Warning);
                    return false;
                }
                return true;
            }
        }
        #endregion

        #region 按钮事件
        // 跟进确认事件
        private void bdConfirm_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 验证跟进内容
            if (!this.IsSumitFormValid) return;

            // The document is read again after validation has rewritten it, and the last two
            // characters are dropped again.
            TextRange textRange = new TextRange(
                  this.textFollowUpDesc.Document.ContentStart,
                   this.textFollowUpDesc.Document.ContentEnd);
            // 跟进的描述字段
            string followUpDesc = textRange.Text;
            // 删除最后两个空字符
            followUpDesc = followUpDesc.Substring(0, followUpDesc.Length - 2);

            var req = _issueService.FollowUpIssue(UserSession.Current.UserId, followUpDesc, _issue, UserSession.Current.AccessToken);

            // The callbacks run off the UI thread, so each one uses Dispatcher.Invoke before
            // touching the window or showing a message.
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(req)
                .UseResponseHander((r) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (r.Code == "0")
                        {
                            // 跟进成功，将提示内容清空
                            this.textFollowUpDesc.Document.Blocks.Clear();
                            ScpMessageBox.Show(this, TryFindResource("FollowUpSuccess") as string, MessageBoxImage.Information);
                            // Setting DialogResult closes a window opened with ShowDialog and
                            // reports success to the caller.
                            this.DialogResult = true;
                        }
                        else if (r.Code == "2")
                        {
                            // Code "2" shows the FollowUpFrequently message and leaves the dialog
                            // open with its text.
                            ScpMessageBox.Show(this, TryFindResource("FollowUpFrequently") as string, MessageBoxImage.Information);
                        }
                        else
                        {
                            ScpMessageBox.Show(this, TryFindResource("FollowUpFail") as string, MessageBoxImage.Error);
                            // Any other code is shown as a failure and logged, with the server's
                            // ErrMsg wrapped in an exception.
                            LoggerUtils.ExceptionLog("FollowUpIssue", TryFindResource("FollowUpFail") as string, new Exception(r.ErrMsg));
                        }
                    }));
                })
                .Error(
                    (res) =>
                    {
                        string errorMsg;
                        // A general error message parsed from the response is preferred, with the
                        // raw ErrorMessage as the fallback. This box is shown without the window
                        // as its owner.
                        bool existErrorResult = ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg);
                        if (!existErrorResult)
                            errorMsg = res.ErrorMessage;

                        this.Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(errorMsg, System.Windows.MessageBoxImage.Error)));
                    }
                )
                .Execute();

        }
        // 跟进取消事件
        private void bdCancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closes without setting DialogResult, so the caller sees no success.
            this.Close();
        }

        #endregion
    }
}
