/*
 * Provides the dialog where a user adds a follow-up explanation, with optional file attachments,
 * to an existing issue and sends it to the issue service. The constructors lay out the form for
 * the session language and fill the read-only issue fields. Keyboard, text-input and paste
 * handlers hold the description under MAXDESCRIPTIONBYTESLENGTH. They rely on isMaxLength, which
 * the TextChanged handler keeps current. The dialog, drag-over and screenshot paths all go through
 * AddAttachment, which keeps AttachmentFileNames and _attachmentsSize in step. On submit,
 * IsSumitFormValid gates GetCustomerIssue, which writes the form into _issue before the request
 * runs asynchronously; SubmitResponseHandler or RequestErrorHandler then reports the result on the
 * UI thread.
 */
using Newtonsoft.Json;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace LANTAVO.Desktop.Client.IssueView
{
    public partial class IssueDetailContactWindow
    {
        private Issue _issue;

        /// <summary>
        /// Set by textIssueDesc_TextChanged once the remaining byte budget reaches zero; the
        /// key-down and text-input handlers then reject further typing without recomputing the
        /// length.
        /// </summary>
        private bool isMaxLength;

        /// <summary>
        /// Both limits are compared against doubles: the size in megabytes from FileSize and the
        /// count from AttachmentFileNames.Count.
        /// </summary>
        private const double MAXATTACHMENTSIZE = 5.0; // 附件上传的总大小
        private const double MAXATTACHEMENTSCOUNT = 6.0; // 附件总数量

        //设置字符字节长度
        private const int MAXDESCRIPTIONBYTESLENGTH = 252;

        private const string LOG_NAME = "IssueDetailContactWindow";

        private readonly string _userId = "";
        private readonly string _accessToken = "";

        private IIssueService _issueService;

        // 记录是否从留言生成的issue
        private bool _isFromLeaveMessage = false;

        // 记录留言信息
        IssueLeaveMessageInfo _leaveMessage;

        // 保存附件的名称集合
        List<string> AttachmentFileNames;

        //定义变量存储附件大小
        private double _attachmentsSize;

        // 记录是否有截图进行中
        private bool _isScreenShot = false;

        private static readonly object writeLock = new object();

        /// <summary>
        /// Captures the session user and token once, so a later change to UserSession.Current does
        /// not reach this window. It also creates the attachment list the other handlers depend on,
        /// so both public constructors chain here first.
        /// </summary>
        public IssueDetailContactWindow()
        {
            InitializeComponent();
            _userId = UserSession.Current.UserId;
            _accessToken = UserSession.Current.AccessToken;
            _issueService = new IssueService();
            AttachmentFileNames = new List<string>();
        }

        /// <summary>
        /// Order matters: InitialLangView needs the controls created by InitializeComponent, and
        /// LoadIssueProgress reads _issue, so the issue must be stored first.
        /// </summary>
        public IssueDetailContactWindow(Issue issue)
            : this()
        {
            InitialLangView();
            this._issue = issue;
            LoadIssueProgress();
          // The counter starts at a fixed 250. From then on textIssueDesc_TextChanged replaces it
          // with MAXDESCRIPTIONBYTESLENGTH minus the current byte length.
          RemainingLength.Text = 250.ToString(CultureInfo.InvariantCulture);
            
            // The ternary applies to the whole condition. The close-request checkbox is hidden for
            // the listed product codes in the VN area, and for any issue whose status is "Y".
            chkRequestCloseIssue.Visibility = (UserSession.Current.IsVNArea && (_issue.productCode == "100" || _issue.productCode == "06"
                || _issue.productCode == "164" || _issue.productCode == "194")) || _issue.issueStatus == "Y" ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 根据语言，初始化界面元素大小等
        /// </summary>
        private void InitialLangView()
        {
            // Chooses one of three layouts. Blank or Chinese languages keep the attachment buttons
            // in row 0 of the attachment grid. Thai and every other language move them to row 1,
            // let spAttachment span three columns and enlarge the minimum heights and column
            // widths.
            if (string.IsNullOrWhiteSpace(UserSession.Current.Language) || "zh-CN".Equals(UserSession.Current.Language) || "zh-TW".Equals(UserSession.Current.Language))
            {
                MinHeight = 644;
                gdDetail.MinHeight = 497;
                gridcol1.Width = new GridLength(40, GridUnitType.Star);
                gridAttachmentCol1.Width = new GridLength(132, GridUnitType.Pixel);
                gridAttachmentCol2.Width = new GridLength(68, GridUnitType.Pixel);
                Grid.SetRow(spAttachment, 0);
                Grid.SetColumn(spAttachment, 0);
                spAttachment.Margin = new Thickness(23, 0, 10, 1);
                Grid.SetRow(btnAddImg, 0);
                Grid.SetRow(btnScreenShort, 0);
            }
            else if ("th-TH".Equals(UserSession.Current.Language))
            {
                // Thai gets the middle layout: 10 pixels taller than the Chinese one and wider
                // attachment columns, but smaller than the default used for other languages.
                MinHeight = 654;
                gdDetail.MinHeight = 507;
                gridcol1.Width = new GridLength(45, GridUnitType.Star);
                gridAttachmentCol1.Width = new GridLength(152, GridUnitType.Pixel);
                gridAttachmentCol2.Width = new GridLength(88, GridUnitType.Pixel);
                Grid.SetRow(spAttachment, 0);
                Grid.SetColumn(spAttachment, 0);
                Grid.SetColumnSpan(spAttachment, 3);
                spAttachment.Margin = new Thickness(23, 0, 10, 10);
                Grid.SetRow(btnAddImg, 1);
                Grid.SetRow(btnScreenShort, 1);
            }
            else
            {
                MinHeight = 684;
                gdDetail.MinHeight = 537;
                gridcol1.Width = new GridLength(60, GridUnitType.Star);
                gridAttachmentCol1.Width = new GridLength(172, GridUnitType.Pixel);
                gridAttachmentCol2.Width = new GridLength(128, GridUnitType.Pixel);

                // Vietnamese starts from the default layout and widens only the first description
                // column and the second attachment column.
                if ("vi-VN".Equals(UserSession.Current.Language))
                {
                    gridcol1.Width = new GridLength(65, GridUnitType.Star);
                    gridAttachmentCol2.Width = new GridLength(170, GridUnitType.Pixel);
                }
                Grid.SetRow(spAttachment, 0);
                Grid.SetColumn(spAttachment, 0);
                Grid.SetColumnSpan(spAttachment, 3);
                spAttachment.Margin = new Thickness(23, 0, 10, 10);
                Grid.SetRow(btnAddImg, 1);
                Grid.SetRow(btnScreenShort, 1);
            }
        }

        /// <summary>
        /// Same setup as the single-argument constructor. It also records the leave message, so
        /// GetCustomerIssue later puts the submitter and an excerpt of that message in front of the
        /// explanation.
        /// </summary>
        public IssueDetailContactWindow(Issue issue, IssueLeaveMessageInfo LeaveMessage) : this()
        {
            InitialLangView();
            this._issue = issue;
            this._isFromLeaveMessage = true;
            this._leaveMessage = LeaveMessage;
            LoadIssueProgress();
          RemainingLength.Text = 250.ToString(CultureInfo.InvariantCulture);
            
            chkRequestCloseIssue.Visibility = (UserSession.Current.IsVNArea && (_issue.productCode == "100" || _issue.productCode == "06" 
                || _issue.productCode == "164" || _issue.productCode == "194")) || _issue.issueStatus == "Y" ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Each tooltip repeats its field's text, so a value too long for its box can still be read
        /// in full.
        /// </summary>
        private void LoadIssueProgress()
        {
            txtIssueID.Text = _issue.crmId;
            txtIssueDesc.Text = _issue.issueDescription;
            txtIssueDesc.ToolTip = txtIssueDesc.Text;
            txtIssuer.Text = _issue.userContact.name;
            txtIssuer.ToolTip = txtIssuer.Text;
            txtPhone01.Text = _issue.userContact.phone01;
            txtPhone01.ToolTip = txtPhone01.Text;
            txtPhone02.Text = _issue.userContact.phone02;
            txtPhone02.ToolTip = txtPhone02.Text;
        }

        /// <summary>
        /// Filters keys before they reach the rich text box. Navigation, modifier and editing keys,
        /// and any key pressed with Ctrl held, always pass, so the user can still delete, move the
        /// caret or use shortcuts when the limit is reached.
        /// </summary>
        private void textIssueDesc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var ctrl = sender as PlaceHolderRichTextBox;
            if (ctrl == null)
            {
                return;
            }

            Key key = e.Key;
            string strContent = ctrl.Text;
            var skipKeys = new Key[]
            {
                Key.Delete,
                Key.Back,
                Key.Up,
                Key.Down,
                Key.Left,
                Key.Right,
                Key.Prior,
                Key.Next,
                Key.Home,
                Key.End,
                Key.LeftAlt,
                Key.LeftCtrl,
                Key.LeftShift,
                Key.RightAlt,
                Key.RightCtrl,
                Key.RightShift,
                Key.LWin,
                Key.RWin,
                Key.Pause,
                Key.Insert,
                Key.Capital,
                Key.NumLock,
                Key.Scroll,
                Key.Snapshot,
                Key.Tab,
                Key.Escape
            };

            if (skipKeys.Contains(key))
            {
                return;
            }

            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                return;
            }

            // The selected text will be replaced by the keystroke, so its byte length is
            // subtracted from the current length before comparing against the limit.
            TextSelection selectText = ctrl.Selection;
            string text = selectText.Text;
            int selectTextLength = selectText != null ? TextLengthHelper.GetBig5Length(text) : 0;

            // Example: content measuring 260 bytes with a 5-byte selection gives 260 - 1 - 5 =
            // 254, which is over 252, so the key is swallowed.
            if (isMaxLength || TextLengthHelper.GetBig5Length(strContent) - 1 - selectTextLength > MAXDESCRIPTIONBYTESLENGTH)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Marking the drop as handled with a Link effect stops the rich text box from inserting
        /// the dropped file itself.
        /// </summary>
        private void Border_PreviewDrop(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Link;
            e.Handled = true;
        }

        /// <summary>
        /// The file is added while it is being dragged over the border, not on drop. Only the first
        /// path of a multi-file drag is taken, and a path already in the list is ignored.
        /// </summary>
        private void Border_PreviewDragOver(object sender, DragEventArgs e)
        {
            var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);

            if (fileNames == null || fileNames.Length < 1)
            {
                return;
            }

            string fileName = fileNames[0];
            if (!AttachmentFileNames.Contains(fileName))
            {
                AddAttachment(fileName);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Checks the final characters produced by typing or an IME composition. The projected text
        /// is the current content plus the input, less the selected text it will replace.
        /// </summary>
        private void textIssueDesc_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var ctrl = sender as PlaceHolderRichTextBox;
            if (ctrl == null)
            {
                return;
            }
            string strContent = ctrl.Text;
            int selectTextLength = ctrl.Selection != null ? TextLengthHelper.GetBig5Length(ctrl.Selection.Text) : 0;

            string strInput = e.Text;
            string strNewText = strContent + strInput;

            // Example: 250 bytes of content with no selection plus a 3-byte input gives 253, which
            // is over 252, so the input is dropped.
            if (isMaxLength || TextLengthHelper.GetBig5Length(strNewText) - selectTextLength > MAXDESCRIPTIONBYTESLENGTH)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Lets a paste through only while it fits the byte budget. An oversized paste is shortened
        /// to the space that is left and pasted again.
        /// </summary>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            var ctrl = sender as PlaceHolderRichTextBox;
            if (ctrl == null)
            {
                return;
            }

            try
            {
                // Anything without Unicode text, such as an image or files, is refused outright.
                if (!e.DataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    e.CancelCommand();
                    return;
                }
                var strPasteText = (string)e.DataObject.GetData(DataFormats.UnicodeText);

                int selectTextLength = ctrl.Selection != null ? TextLengthHelper.GetBig5Length(ctrl.Selection.Text) : 0;

                int currentTextLength = TextLengthHelper.GetBig5Length(ctrl.Text);
                // Space left once the selection is replaced. Example: 240 bytes of content with a
                // 10-byte selection leaves 252 - (240 - 10) = 22 bytes.
                int maxInputLength = MAXDESCRIPTIONBYTESLENGTH - (currentTextLength - selectTextLength);

                if (maxInputLength == 0)
                {
                    e.CancelCommand();
                    return;
                }

                int pressTextLength = TextLengthHelper.GetBig5Length(strPasteText);

                // Example: with 22 bytes left and a 30-byte clipboard string, the original paste
                // is cancelled and CutOffByBig5 supplies at most 22 bytes to paste instead.
                if (maxInputLength - pressTextLength < 0)
                {
                    e.CancelCommand();
                    // 将粘贴的内容截断
                    string newStrPasteText = TextLengthHelper.CutOffByBig5(strPasteText, maxInputLength, false);

                    // The handler is detached first so the programmatic Paste below does not come
                    // back into this method and get cut again.
                    DataObject.RemovePastingHandler(ctrl, PastingHandler);
                    // ApplicationCommands.Paste reads the clipboard, so the shortened text has to
                    // be placed there before executing the command.
                    Clipboard.SetData(DataFormats.UnicodeText, newStrPasteText);
                    ApplicationCommands.Paste.Execute(newStrPasteText, ctrl);
                    // Restores the full text the user copied, then reattaches the handler for
                    // later pastes.
                    Clipboard.SetData(DataFormats.UnicodeText, strPasteText);
                    DataObject.AddPastingHandler(ctrl, PastingHandler);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Issue", "PastingHandler", ex);
            }
        }

        /// <summary>
        /// Keeps the RemainingLength counter and the isMaxLength flag that the input handlers
        /// depend on.
        /// </summary>
        private void textIssueDesc_TextChanged(object sender, TextChangedEventArgs e)
        {
            var ctrl = sender as PlaceHolderRichTextBox;
            if (ctrl == null)
            {
                return;
            }
            // TextChanged can fire while the XAML is still loading, before RemainingLength exists.
            if (RemainingLength == null)
            {
                return;
            }

            var currentText = ctrl.Text;

            if (string.IsNullOrEmpty(@currentText))
            {
              RemainingLength.Text = 250.ToString(CultureInfo.InvariantCulture);
                isMaxLength = false;
                return;
            }

            int inputtinSize = TextLengthHelper.GetBig5Length(@currentText);

            // Example: 260 bytes gives -8, which is clamped to 0 and sets isMaxLength; 10 bytes
            // shows 242 and clears it.
            inputtinSize = MAXDESCRIPTIONBYTESLENGTH - inputtinSize;
            if (inputtinSize <= 0)
            {
                inputtinSize = 0;
                isMaxLength = true;
            }
            else
            {
                isMaxLength = false;
            }
            RemainingLength.Text = inputtinSize.ToString(CultureInfo.InvariantCulture);
        }

        #region 附件处理

        /// <summary>
        /// 附件文件大小(MB)
        /// </summary>
        /// <param name="fileFullName"></param>
        /// <returns></returns>
        public double FileSize(string fileFullName)
        {
            // Converts bytes to megabytes, so 2,621,440 bytes returns 2.5.
            try
            {
                System.IO.FileInfo file = new System.IO.FileInfo(@fileFullName);
                return file.Length/1024.0/1024.0;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0003FileSizeERROR") as string, ex);
                // Any failure, such as a missing or inaccessible file, returns 0, and
                // AddAttachment then rejects the file the same way it rejects an empty one.
                return 0;
            }
        }
        /// <summary>
        /// Removes a thumbnail after the user confirms, along with its path and its share of
        /// _attachmentsSize.
        /// </summary>
        private void Img_RemoveButtonMouseDownEvent(object sender, EventArgs e)
        {
            try
            {
                if (sender is AttachmentImage)
                {
                    var fileName = ((AttachmentImage)sender).ImgSource;
                    if (ScpMessageBox.Show(this, String.Format(TryFindResource("DeleteFile") as string, fileName),
                        TryFindResource("IssueLastSubmit") as string, scpMessageButtonType: ScpMessageButtonType.OKCancel,
                        img: MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        imageStackPanel.Children.Remove((AttachmentImage) sender);
                        // Once a single child is left in the panel, the empty-state layout comes
                        // back: vertical orientation with tempPanel shown.
                        if (imageStackPanel.Children.Count == 1)
                        {
                            imageStackPanel.Orientation = Orientation.Vertical;
                            tempPanel.Visibility = Visibility.Visible;
                        }
                        AttachmentFileNames.Remove(fileName);
                        // The size is read from disk again rather than stored. If the file was
                        // deleted in the meantime, FileSize returns 0 and the running total keeps
                        // that file's megabytes.
                        _attachmentsSize -= FileSize(fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0006DeleteImgERROR") as string, ex);
            }
        }

        /// <summary>
        /// 添加照片附件项
        /// </summary>
        /// <param name="fileName"></param>
        private void AddAttachment(string fileName)
        {
            //文件已存在
            if (AttachmentFileNames.Contains(fileName))
            {
                return;
            }

            // Checks run in this order: duplicate path, count, then size. Up to six files are
            // allowed, and each one is measured once here.
            if (AttachmentFileNames.Count < MAXATTACHEMENTSCOUNT)
            {
                var fileSize = FileSize(fileName);
                // Zero covers both an empty file and a size that FileSize could not read.
                if (fileSize == 0)
                {
                    ScpMessageBox.Show(this, TryFindResource("AddAttachmentMsg5") as string,
                        img: MessageBoxImage.Exclamation);
                    return;
                }
                // The second test also covers the first. Example: with 4.2 MB already attached, a
                // 1.0 MB file gives 5.2, which is over 5.0, so it is rejected with the size
                // message.
                if (fileSize > MAXATTACHMENTSIZE || _attachmentsSize + fileSize > MAXATTACHMENTSIZE)
                {
                    ScpMessageBox.Show(this,
                        TryFindResource("AddAttachmentMsg1") as string + ' ' + MAXATTACHMENTSIZE + ' '  
                        + TryFindResource("AddAttachmentMsg2"),
                        img: MessageBoxImage.Exclamation);
                    return;
                }

                var img = new AttachmentImage(fileName);
                var st = new StringBuilder(256 + 10);
                st.Append(TryFindResource("AttachmentFilename"));
                st.AppendLine(Path.GetFileName(fileName));
                st.Append(TryFindResource("AttachmentSize"));
                // The tooltip shows the size rounded to two decimals, with midpoints rounded away
                // from zero, so 1.235 displays as 1.24.
                st.Append(Math.Round(fileSize, 2, MidpointRounding.AwayFromZero));
                st.Append(TryFindResource("AttachmentMB"));
                img.ToolTip = st.ToString();

                // The remove button on the thumbnail is wired back to
                // Img_RemoveButtonMouseDownEvent. That handler relies on ImgSource matching the
                // path stored in AttachmentFileNames.
                img.RemoveButtonMouseDownEvent += Img_RemoveButtonMouseDownEvent;
                // The first attachment switches the panel to a horizontal row and hides the
                // empty-state placeholder.
                imageStackPanel.Orientation = Orientation.Horizontal;
                tempPanel.Visibility = Visibility.Collapsed;
                imageStackPanel.Children.Add(img);
                AttachmentFileNames.Add(@fileName);
                _attachmentsSize += fileSize;
            }
            else
            {
                ScpMessageBox.Show(this, TryFindResource("AddAttachmentMsg3") as string + ' '
                    + MAXATTACHEMENTSCOUNT + ' ' + TryFindResource("AddAttachmentMsg4"),
                    img: MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Opens a multi-select file dialog with no type filter. FileDialogHelper.OpenSafeFiles
        /// splits the chosen files into valid and blocked ones.
        /// </summary>
        private void btnAddImg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var openFileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    Filter = "所有文件(*.*)|*.*",
                    FilterIndex = 1,
                    Multiselect = true,
                    RestoreDirectory = true
                };

                // Returns a result marked Cancelled when the dialog is cancelled. Blocked extensions are reported, and
                // any remaining valid files are still added one by one. Each one is subject to the
                // count and size limits.
                var results = FileDialogHelper.OpenSafeFiles(openFileDialog);
                if (results.Cancelled)
                {
                    return;
                }
                // Blocked files are reported together in one message, while the valid ones are
                // still processed below.
                if (results.BlockedFiles.Length != 0)
                {
                    ScpMessageBox.Show(string.Format(TryFindResource("BlockedExtensions") as string, results.BlockedExtensionsString), img: MessageBoxImage.Error);
                }

                if (results.ValidFiles.Length != 0)
                {
                    // 显示图片
                    foreach (var fileName in results.ValidFiles)
                    {
                        AddAttachment(fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("error: {0}", JsonHelper.SerializeObject(ex, true, false, "yyyy-MM-dd HH:mm:ss")));
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0005SelectImgERROR") as string, ex);
            }
        }
        #endregion

        #region 截屏

        /// <summary>
        /// Captures the screen and attaches the captured image. The window is hidden for the
        /// capture, and _isScreenShot blocks a second capture while one is running.
        /// </summary>
        private void CallScreenShot()
        {
            if (_isScreenShot)
            {
                return;
            }

            _isScreenShot = true;

            // The capture runs on a worker thread. Every UI access is sent back through
            // Dispatcher.Invoke because WPF controls may only be used on their owning thread.
            Task.Factory.StartNew(() =>
            {
                string returnMsg;
                string screenshotNote = null;
                try
                {
                    // The 300 ms sleep runs inside the Invoke on the UI thread, so the hidden
                    // window gets time to disappear before the capture tool starts.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Hide();
                        screenshotNote = TryFindResource("ScreenshotNote") as string;
                        // 延迟300毫秒不然界面还没消失，界面就过来了
                        Thread.Sleep(300);
                    }));

                    // On failure returnMsg carries the message to show; on success it carries the
                    // path of the captured image.
                    if (!ScreenshotManager.StartScreenshot(out returnMsg, "scp_session", "IssueView", otherInfo: screenshotNote))
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(returnMsg.Trim(), img: MessageBoxImage.Asterisk);
                        }));
                    }
                    else
                    {
                        // An empty path after trimming means nothing was captured, so no
                        // attachment is added.
                        if (!string.IsNullOrEmpty(returnMsg = returnMsg.Trim()))
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                AddAttachment(returnMsg);
                            }));
                        }
                    }
                }
                finally
                {
                    // The window is shown again in finally, so it comes back even when the capture
                    // throws.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        Show();
                    }));
                }
            }).ContinueWith((t) =>
            {
                // The flag is cleared in the continuation, which runs whether the task succeeded
                // or faulted. A fault is only logged here.
                _isScreenShot = false;
                if (t.IsFaulted)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "Screenshot", t.Exception);
                }
            });
        }

        /// <summary>
        /// 截屏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnScreenShort_Click(object sender, RoutedEventArgs e)
        {
            CallScreenShot();
        }
        #endregion

        /// <summary>
        /// 判断提交表单的有效性
        /// </summary>
        private bool IsSumitFormValid
        {
            // Returns false and shows a message at the first failed check: empty description, byte
            // length over the limit, then attachments that cannot be opened.
            get
            {
                // Assigning the trimmed string back to richText replaces the text box's contents,
                // so validation itself removes the trailing line break from the box.
                var richText = new TextRange(textIssueDesc.Document.ContentStart, textIssueDesc.Document.ContentEnd);

                var strIssueDesc = richText.Text;
                if (strIssueDesc.Length >= 2)
                {
                    // 因为富文本框在每一个段落结束后，多出一个 \r\n，我们需要删除末尾的空行
                    richText.Text = strIssueDesc = strIssueDesc.Substring(0, strIssueDesc.Length - 2);
                }

                #region 系统提示：问题描述不能为空或空字符串

                if (string.IsNullOrEmpty(@strIssueDesc) || string.IsNullOrEmpty(strIssueDesc.Trim()))
                {
                    ScpMessageBox.Show(this, TryFindResource("SumitFormValidMsg1") as string,
                        img: MessageBoxImage.Exclamation);
                    return false;
                }
                #endregion

                #region 系统提示：不能超过250个字节

                // The limit is checked again at submit time because the typing and paste guards
                // can be bypassed.
                if (!TextLengthHelper.CheckBig5Length(strIssueDesc, MAXDESCRIPTIONBYTESLENGTH))
                {
                    ScpMessageBox.Show(this, TryFindResource("SumitFormValidMsg3") as string,
                        img: MessageBoxImage.Exclamation);
                    return false;
                }
                #endregion

                #region 系统提示：文件被占用
                // Collects every attachment that cannot be opened for reading, such as one locked
                // by another process or deleted since it was added, so all of them are reported in
                // one message.
                var st = new StringBuilder();
                bool isOccupation = false;
                string msg = TryFindResource("FileOccupation1") as string;
                st.AppendLine(msg);
                foreach (var item in AttachmentFileNames)
                {
                    try
                    {
                        // Opening and closing the stream at once is only a probe; the bytes are
                        // read later in ReadAttachmentFile.
                        using (var fs = new FileStream(item, FileMode.Open, FileAccess.Read))
                        {
                        }
                    }
                    catch
                    {
                        st.AppendLine(item);
                        isOccupation = true;
                    }
                }

                if (isOccupation)
                {
                    st.Append(TryFindResource("FileOccupation2") as string);
                    ScpMessageBox.Show(this, st.ToString(), img: MessageBoxImage.Exclamation);
                    return false;
                }
                #endregion

                return true;
            }
        }

        /// <summary>
        /// Reads the whole file into a buffer sized from the stream length. It is called once per
        /// attachment while the request is being built.
        /// </summary>
        private byte[] ReadAttachmentFile(string fileName)
        {
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
                fs.Close();
                return bytes;
            }
        }

        /// <summary>
        /// Sequence numbers start at 0 and follow the order in which files were added. fileType is
        /// the extension including its dot, for example ".png".
        /// </summary>
        private List<IssueAttachment> GetAttachments()
        {
            var attachments = new List<IssueAttachment>();
            int i = 0;
            foreach (var fileName in AttachmentFileNames)
            {
                attachments.Add(new IssueAttachment
                {
                    sequeceNum = i,
                    attachment = ReadAttachmentFile(fileName),
                    fileType = new FileInfo(fileName).Extension
                });
                i++;
            }
            return attachments;
        }

        /// <summary>
        /// Fills the submission fields on _issue itself and returns that same object, so the data
        /// from the last submit stays on this window's issue.
        /// </summary>
        private Issue GetCustomerIssue()
        {
            // Attachments are read from disk here, after IsSumitFormValid has confirmed each one
            // can be opened.
            _issue.issueAttachments = GetAttachments();

            var richText = new TextRange(textIssueDesc.Document.ContentStart, textIssueDesc.Document.ContentEnd);
            var strIssueDesc = richText.Text;
            // When the text is shorter than two characters, additionalExplanation is left as it
            // was. Validation has already rejected an empty description.
            if (strIssueDesc.Length >= 2)
            {
                // 因为富文本框在每一个段落结束后，多出一个 \r\n，我们需要删除末尾的空行
                _issue.issueCasedetail.additionalExplanation = strIssueDesc = strIssueDesc.Substring(0, strIssueDesc.Length - 2);
            }

            // A null checkbox state counts as not requesting closure.
            _issue.requestCloseIssue = chkRequestCloseIssue.IsChecked.GetValueOrDefault(false);
            // For an issue raised from a leave message, the explanation is prefixed with the
            // submitter and at most the first 25 characters of the message.
            if (_isFromLeaveMessage)
            {
                // 拼接来自哪条留言生成的issue（留言人、留言内容前25个字符）
                _issue.issueCasedetail.additionalExplanation = strIssueDesc = TryFindResource("returnIssueLeaveMessage01") as string + TryFindResource("returnIssueLeaveMessage02")
                    + _leaveMessage.submiter + "，" + (_leaveMessage.description.Length > 25 ? _leaveMessage.description.Substring(0, 25) : _leaveMessage.description)
                    + TryFindResource("returnIssueLeaveMessage04") + strIssueDesc;
            }

            // Only outside the CN area does status "Y" rewrite the issue description and reset
            // sync fields, and only there does a close request get its timestamp prefix.
            if (!UserSession.Current.IsCNArea)            
            {
                // For status "Y", the description is rebuilt around the crmId and the new text,
                // syncStatus goes back to "N", and submitWay records the client version.
                if (_issue.issueStatus == "Y")
                {
                    _issue.issueDescription = TryFindResource("NewIssueDes1") as string + _issue.crmId + TryFindResource("NewIssueDes2") 
                        + TryFindResource("NewIssueDes3") + strIssueDesc;
                    _issue.syncStatus = "N";

                    _issue.submitWay = "SCP_" + VersionHelper.GetVersion();
                }
                else if (_issue.requestCloseIssue)
                {
                    // Placed in front of any leave-message prefix added above. The time uses the
                    // "yyyy/MM/dd HH:mm" format.
                    _issue.issueCasedetail.additionalExplanation = TryFindResource("ClosingCaseDesc") as string + DateTime.Now.ToString("yyyy/MM/dd HH:mm") + _issue.issueCasedetail.additionalExplanation;
                }
            }

            return _issue;
        }

        /// <summary>
        /// Called off the UI thread by AsyncRequestExecuter, so all work is sent to the Dispatcher.
        /// A Code of "0" means the submit succeeded.
        /// </summary>
        private void SubmitResponseHandler(SubmitResponse response)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (response.Code == "0")
                {
                    #region 将信息置为空


                    try
                    {
                        // Clears the form for a new entry: description text, thumbnails, the path
                        // list and the running size.
                        textIssueDesc.Document.Blocks.Clear();
                        imageStackPanel.Children.RemoveRange(0, imageStackPanel.Children.Count);
                        AttachmentFileNames.Clear();
                        _attachmentsSize = 0;
                        chkRequestCloseIssue.IsChecked = false;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0007ERROR") as string, ex);
                    }
                    #endregion

                    #region 提交成功：【取消】退出程序
                    // Only a Cancel result from this dialog shuts down the whole application; OK
                    // leaves the window open.
                    if (ScpMessageBox.Show3(this, TryFindResource("IssueSubmit1") as string, TryFindResource("IssueLastSubmit") as string, ScpMessageButtonType.OK,
                            MessageBoxImage.Asterisk, "1") == MessageBoxResult.Cancel)
                    {
                        Application.Current.Shutdown();
                    }
                    #endregion
                }
                else
                {
                    ScpMessageBox.Show(this, TryFindResource("SubmitERROR") as string, img: MessageBoxImage.Error);
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("0008SubmitERROR") as string, new Exception(response.ErrMsg));
                }
            }));
        }

        /// <summary>
        /// Handles transport-level failures. ResponseErrorHelper gets the first chance to produce a
        /// message, and the raw ErrorMessage is the fallback.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<SubmitResponse> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);

            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, TryFindResource("Submit") as string))
            {
                errorMsg = response.ErrorMessage;
            }

            // The message box has to be shown on the UI thread because this handler is not called
            // on it.
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, img: MessageBoxImage.Error);
            }));
        }

        #region 提交按钮事件

        /// <summary>
        /// 提交按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSubmit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 验证表单
            if (!IsSumitFormValid)
            {
                return;
            }

            // GetCustomerIssue runs only after validation, so the attachments it reads were just
            // confirmed to be openable.
            Issue newIssue = GetCustomerIssue();

            var spinner = new Spinner();
            spinner.Owner = this;

            // Outside the CN area the request goes to IssueAdditionalExplanation_new; the CN area
            // uses IssueAdditionalExplanation. Both share the same spinner and handlers.
            if (!UserSession.Current.IsCNArea)
            {
                new AsyncRequestExecuter<SubmitResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(_issueService.IssueAdditionalExplanation_new(newIssue, _accessToken))
                .UseResponseHander(SubmitResponseHandler)
                .Error(RequestErrorHandler)
                .Execute();
                return;
            }

            new AsyncRequestExecuter<SubmitResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(_issueService.IssueAdditionalExplanation(newIssue, _accessToken))
                .UseResponseHander(SubmitResponseHandler)
                .Error(RequestErrorHandler)
                .Execute();
        }
        #endregion

        /// <summary>
        /// Adds or removes the localized close-request note in the description as the checkbox is
        /// toggled.
        /// </summary>
        private void chkRequestCloseIssue_Click(object sender, RoutedEventArgs e)
        {
            if (chkRequestCloseIssue.IsChecked == true)
            {
                // The note is only inserted into an empty box, so text the user already typed is
                // never overwritten.
                if (textIssueDesc.Text == string.Empty)
                    {
                        TextRange textRange;
                        textRange = new TextRange(textIssueDesc.Document.ContentStart, textIssueDesc.Document.ContentEnd);
                        textRange.Text = TryFindResource("RequestCloseIssueDes") as string;
                    }
            }
            else
            {
                // 切换为false时，若内容以请求结单备注开头，则去掉该备注
                if (textIssueDesc.Text.StartsWith(TryFindResource("RequestCloseIssueDes") as string))
                {
                    // The raw text ends in the paragraph's "\r\n", so a box holding only the note
                    // matches the note plus "\r\n" and is cleared.
                    var textRange = new TextRange(textIssueDesc.Document.ContentStart, textIssueDesc.Document.ContentEnd);
                    var strRequestCloseIssueDes = textRange.Text;
                    // 当恰好只剩下一个“请求结单备注开头”且后面没有其他字符时清空
                    if (strRequestCloseIssueDes == TryFindResource("RequestCloseIssueDes") as string + "\r\n")
                    {
                        textRange.Text = string.Empty;
                    }
                    else
                    {
                        // 文字中至少在RequestCloseIssueDes开头且后面跟其他字符
                        textRange.Text = strRequestCloseIssueDes.Substring((TryFindResource("RequestCloseIssueDes") as string).Length);
                    }
                }
            }
        }
    }
}
