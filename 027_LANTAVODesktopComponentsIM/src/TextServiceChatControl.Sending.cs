/*
 * Drives the input side of a text-service chat: the screenshot button and its hover popup, picking
 * images and files, toggling the history and phrase tabs, and sending typed text, images and
 * guided questions. Sending first shows the message locally, then either pushes it through
 * MessageCenterService or saves it to the robot session. Afterwards it may hand the content to
 * keyword-based transfer to human service, to instruction lookup, or to one of several robot
 * backends. The popup's close check runs on a one-shot DispatcherTimer held in
 * _printScreenContentMenuCloseTimer, and a capture requested while the popup is open waits for the
 * popup's Closed event. _isScreenShot keeps captures from overlapping, and
 * _instructionReplyToRobot together with the cached robot responses decides where a sent message
 * goes next.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Components.IM
{
    partial class TextServiceChatControl
    {
        /// <summary>
        /// Returns true only when the pointer is outside both the popup menu and the screenshot
        /// button. As a side effect it swaps the button image between the hover and normal brushes.
        /// Mouse.GetPosition gives coordinates relative to the element, so a negative value or one
        /// beyond ActualWidth/ActualHeight means outside. Example: for a 120x80 menu, a pointer at
        /// (130, 10) has x &gt; 120 and is outside the menu.
        /// </summary>
        private bool CanClosePrintScreenContentMenu()
        {
            Point targetPoint = Mouse.GetPosition(printScreenMenu);

            double x = targetPoint.X;
            double y = targetPoint.Y;

            bool isOutOfPrintScreenButton = OutOfPrintScreenButton();
            if (isOutOfPrintScreenButton)
            {
                imgPrintScreen.Source = _mouseLeaveScreentPrintImgBrush;
            }
            else
            {
                imgPrintScreen.Source = _mouseOverScreentPrintImgBrush;
            }

            // Both tests are required, so moving the pointer from the menu back onto the button
            // keeps the menu open.
            if ((x < 0 || y < 0 || x > printScreenMenu.ActualWidth || y > printScreenMenu.ActualHeight) &&
                isOutOfPrintScreenButton)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Same bounds test as the menu check, but relative to printScreenButton; a point exactly
        /// on the edge (x == ActualWidth) still counts as inside.
        /// </summary>
        private bool OutOfPrintScreenButton()
        {
            Point targetPoint = Mouse.GetPosition(printScreenButton);

            double x = targetPoint.X;
            double y = targetPoint.Y;

            return x < 0 || y < 0 || x > printScreenButton.ActualWidth || y > printScreenButton.ActualHeight;
        }
        /// <summary>
        /// Creates the 200 ms timer on first use. The DispatcherTimer constructor that takes a
        /// callback and a dispatcher starts the timer at once. Because each tick disposes the timer
        /// and clears the field, later calls normally take the creation path again; the else path
        /// only restarts a timer that is still held.
        /// </summary>
        private void StartPrintScreenContentMenuCloseTimer()
        {
            var timer = _printScreenContentMenuCloseTimer;
            if (timer == null)
            {
                timer = new DispatcherTimer(TimeSpan.FromMilliseconds(200), DispatcherPriority.Normal, ClosePrintScreenContentMenu, this.Dispatcher);
                _printScreenContentMenuCloseTimer = timer;
            }
            else
            {
                timer.Interval = TimeSpan.FromMilliseconds(200);
                timer.Start();
            }
        }
        /// <summary>
        /// Tick handler. It disposes the timer first, so each start gives exactly one check. If the
        /// pointer is still over the menu or the button, the menu stays open and nothing here
        /// schedules another check.
        /// </summary>
        private void ClosePrintScreenContentMenu(object sener, EventArgs e)
        {
            DisposePrintScreenContentMenuCloseTimer();
            if (CanClosePrintScreenContentMenu())
            {
                printScreenMenu.IsOpen = false;
            }
        }
        /// <summary>
        /// Clears the field before unhooking and stopping the timer, so the next
        /// StartPrintScreenContentMenuCloseTimer builds a fresh timer instead of restarting this
        /// one.
        /// </summary>
        private void DisposePrintScreenContentMenuCloseTimer()
        {
            var timer = _printScreenContentMenuCloseTimer;
            if (timer != null)
            {
                _printScreenContentMenuCloseTimer = null;
                timer.Tick -= ClosePrintScreenContentMenu;
                timer.Stop();
            }
        }
        /// <summary>
        /// Resets the open flag and the button image whenever the popup closes, however it was
        /// closed, and drops any pending close check.
        /// </summary>
        private void printScreenMenu_Closed(object sender, RoutedEventArgs e)
        {
            DisposePrintScreenContentMenuCloseTimer();
            _printScreenMenuIsOpen = false;
            imgPrintScreen.Source = _mouseLeaveScreentPrintImgBrush; ;
        }
        /// <summary>
        /// Closes the popup and defers the capture to PrintScreenMenu_Closed (capital P), not to
        /// printScreenMenu_Closed. The unsubscribe-then-subscribe pair keeps exactly one
        /// subscription, so repeated clicks cannot start several captures.
        /// </summary>
        private void printScreenItem_Click(object sender, RoutedEventArgs e)
        {
            DisposePrintScreenContentMenuTimer();
            DisposePrintScreenContentMenuCloseTimer();
            printScreenMenu.IsOpen = false;
            printScreenMenu.Closed -= PrintScreenMenu_Closed;
            printScreenMenu.Closed += PrintScreenMenu_Closed;
        }
        /// <summary>
        /// Hides and closes the popup, then flips the setting in a callback queued at Background
        /// priority, so it runs after higher-priority work already on the dispatcher. Both menu
        /// items get the same new check state. The toggled value is written to the shared
        /// IMSettingConfig and persisted through IMSettingHelper.Write.
        /// </summary>
        private void printScreenHiddenOwnerWindowSetting_Click(object sender, RoutedEventArgs e)
        {
            printScreenMenu.Visibility = Visibility.Hidden;
            printScreenMenu.IsOpen = false;
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(() =>
                {
                    bool wasPrintScreenHiddenOwnerWindow = printScreenHiddenOwnerWindow.IsChecked;
                    LANTAVO.Desktop.Core.Configuration.IMSettingConfig config = IMSettingHelper.IMSettingConfig;
                    if (wasPrintScreenHiddenOwnerWindow)
                    {
                        printScreenHiddenOwnerWindow.IsChecked = false;
                        config.PrintScreenHiddenOwnerWindow = false;
                        printScreenItem.IsChecked = false;
                    }
                    else
                    {
                        printScreenHiddenOwnerWindow.IsChecked = true;
                        config.PrintScreenHiddenOwnerWindow = true;
                        printScreenItem.IsChecked = true;
                    }
                    IMSettingHelper.Write(config);
                }));
        }
        /// <summary>
        /// IsEnabled acts as a re-entry guard for the click, and the finally block always turns it
        /// back on. If the popup is open, the capture waits for its Closed event; otherwise it
        /// starts immediately.
        /// </summary>
        private void imgPrintScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (imgPrintScreen.IsEnabled == false)
            {
                return;
            }
            imgPrintScreen.IsEnabled = false;
            try
            {
                DisposePrintScreenContentMenuTimer();
                DisposePrintScreenContentMenuCloseTimer();

                if (_printScreenMenuIsOpen)
                {
                    printScreenMenu.IsOpen = false;
                    printScreenMenu.Closed -= PrintScreenMenu_Closed;
                    printScreenMenu.Closed += PrintScreenMenu_Closed;
                }
                else
                {
                    CallScreenShot();
                }
            }
            finally
            {
                imgPrintScreen.IsEnabled = true;
            }
        }
        /// <summary>
        /// One-shot handler: it removes itself before capturing, so a later close of the popup does
        /// not trigger another screenshot.
        /// </summary>
        private void PrintScreenMenu_Closed(object sender, RoutedEventArgs e)
        {
            printScreenMenu.Closed -= PrintScreenMenu_Closed;
            CallScreenShot();
        }
        /// <summary>
        /// Does nothing when the button is not visible or a capture is already running.
        /// _isScreenShot is set here and cleared only in the continuation, after the whole task has
        /// finished.
        /// </summary>
        internal void CallScreenShot()
        {
            if (printScreenButton.Visibility != Visibility.Visible || _isScreenShot)
                return;
            _isScreenShot = true;
            // A setting that was never stored (null) is treated as true, so by default the owner
            // window is hidden during capture.
            bool isPrintScreenHiddenOwnerWindow = IMSettingHelper.IMSettingConfig.PrintScreenHiddenOwnerWindow ?? true;
            // The work runs in a task started with Task.Factory.StartNew; every access to the
            // window or the input box inside it goes through Dispatcher.Invoke.
            Task.Factory.StartNew(() =>
            {
                string returnMsg;
                try
                {
                    if (isPrintScreenHiddenOwnerWindow)
                    {
                        // The 300 ms sleep runs inside the dispatcher call, so the UI thread is
                        // blocked for that time before StartScreenshot is called.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            ParentWindow.Hide();
                            Thread.Sleep(300);
                        }), new object[] { });
                    }
                    // On failure, returnMsg holds text shown to the user. On success, the trimmed
                    // returnMsg is used as the saved image path, stored in _imgPath and inserted
                    // into the input box. An empty result inserts nothing.
                    if (!ScreenshotManager.StartScreenshot(out returnMsg, sessionKey: ChatConst.SessionKey, sourceType: "IM", saveImageWay: SaveImageWay.File))
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(returnMsg.Trim(), System.Windows.MessageBoxImage.Asterisk);
                        }), new object[] { });
                    }
                    else
                    {
                        returnMsg = returnMsg.Trim();
                        if (!string.IsNullOrEmpty(returnMsg))
                        {
                            string imagePath;

                            _imgPath = imagePath = returnMsg;

                            Dispatcher.Invoke(new Action(() =>
                            {
                                richTextInput.InsertImage(imagePath);
                            }), new object[] { });
                        }
                    }
                }
                finally
                {
                    // Runs on success, failure or exception, and also when the window was never
                    // hidden.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ParentWindow.Show();
                    }), new object[] { });
                }
            }).ContinueWith((t) =>
            {
                _isScreenShot = false;
                if (t.IsFaulted)
                {
                    LogHelper.ExceptionLog("Chat", "Screenshot", t.Exception);
                }
            });
        }
        /// <summary>
        /// The chosen image is only inserted into the input box; it is sent later together with the
        /// text when the send button is clicked. The filter comes from the "ImageFormat" resource.
        /// </summary>
        private void imgSendImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string selectedFileName = "";
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = this.TryFindResource("ImageFormat") as string;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                selectedFileName = openFileDialog.FileName;

                if (!string.IsNullOrEmpty(selectedFileName))
                {
                    richTextInput.InsertImage(selectedFileName);
                }
            }
        }
        /// <summary>
        /// Staff cannot send files until IsShowGreeting is true, and transfer chats get their own
        /// refusal text. Files are offered only when TextChatRecord.ToUserStatus is true; otherwise
        /// the "OtherOffline" resource is shown.
        /// </summary>
        private void imgSendFiles_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ChatConst.CurrentUserIsStaff && !IsShowGreeting)
            {
                if (TextChatRecord.IsTransferChat)
                {
                    DisplaySystemMessage(this.TryFindResource("NotSendDocumentByTransfer") as string);
                }
                else
                {
                    DisplaySystemMessage(this.TryFindResource("NotSendDocument") as string);
                }
                return;
            }
            if (TextChatRecord.ToUserStatus)
            {
                System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
                fileDialog.Filter = "All(*.*)|*.*";
                fileDialog.Multiselect = false;
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string file = fileDialog.FileName;
                    List<string> imageFormats = new List<string> { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
                    // The extension is compared case-insensitively against five image types.
                    // Example: "Photo.PNG" gives ".png" and FileType.Image, while "notes.txt"
                    // gives FileType.File.
                    FileType fileType = imageFormats.Contains(Path.GetExtension(fileDialog.FileName).ToLowerInvariant())
                        ? FileType.Image
                        : FileType.File;
                    TransmissionFile(file, fileType);
                }
            }
            else
            {
                ScpMessageBox.Show(this.TryFindResource("OtherOffline") as string, MessageBoxImage.Warning);
            }

        }
        /// <summary>
        /// Calls ShowDoc, then queues the upload with BeginInvoke, so this method returns before
        /// any upload happens. The outer catch only sees failures from ShowDoc or from queuing;
        /// anything thrown during the upload is handled by the inner catch.
        /// </summary>
        private void TransmissionFile(string file, FileType fileType)
        {
            try
            {
                ShowDoc();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                  try
                  {
                    // Expects the "Document" entry of _cacheControl to be a TransmissionPanel. A
                    // null from the as cast makes UploadFile throw, which ends in the inner catch.
                    TransmissionPanel uploadFile = _cacheControl["Document"] as TransmissionPanel;
                    CloudFileMetadata resultMetadata = uploadFile.UploadFile(file, TextChatRecord.ToUserId, fileType);
                    // A null result is reported to the user with the "FileContentEmpty" resource,
                    // after the panel is closed.
                    if (resultMetadata == null)
                    {
                        uploadFile.CloseControl();
                        ScpMessageBox.Show(this.TryFindResource("FileContentEmpty") as string, MessageBoxImage.Error);
                        return;
                    }
                    DocMessage message = new DocMessage(TextChatRecord.ApplyId);
                    message.FromUserJid = TextChatRecord.FromUserJid;
                    message.ToUserJid = TextChatRecord.ToUserJid;
                    message.FileName = Path.GetFileName(file);
                    // The uploaded file's Md5 identifies the document, and the full upload
                    // metadata travels as DataSource.
                    message.Identify = resultMetadata.Md5;
                    message.DataSource = resultMetadata;
                    message.ToUserName = TextChatRecord.ReceiverInfo.Name;
                    message.FromUserName = CurrentUserNickname;
                    message.ChatSource = ChatSourceType.GROUP_TEXT;
                    message.SourceType = SourceType.LANTAVO;
                    message.DocMessageType = DocMessageType.Upload;
                    message.Content = (this.TryFindResource("RequestSendFile") as string) + message.FileName;

                    bool sendFileResult = MessageCenterService.SendMessage(message,
                                               type: ESMessageType.Document,
                                               isBroadcast: true, requestType: RequestType.None);
                    // If MessageCenterService cannot send, the panel is closed without its own tip
                    // and a system message is shown in the chat instead.
                    if (!sendFileResult)
                    {
                        uploadFile.CloseWithoutTip();
                        DisplaySystemMessage(this.TryFindResource("NotConnectSendFileFail") as string);
                    }
                  }
                  catch (System.Exception ex)
                  {
                    ScpMessageBox.Show(ex.Message, MessageBoxImage.Error);
                    LogHelper.ExceptionLog("Chat", this.TryFindResource("TransferFileError") as string, ex);
                  }
                }), new object[] { });
            }
            catch (System.Exception ex)
            {
                ScpMessageBox.Show(ex.Message, MessageBoxImage.Error);
                LogHelper.ExceptionLog("Chat", this.TryFindResource("TransferFileError") as string, ex);
            }
        }
        /// <summary>
        /// Acts as a toggle: when the tab control is shown and a History tab exists, the tab is
        /// removed and the robot panel layout is restored; otherwise the history view is opened.
        /// </summary>
        private void imgHistory_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (TabControlIsShow && tabManager.IsExist("History"))
            {
                tabManager.RemoveTabItem("History");
                checkNewRobotService();
            }
            else
            {
                ShowHistory();
            }
        }
        /// <summary>
        /// Same toggle as the history button, for the Phrase tab.
        /// </summary>
        private void imgPhrase_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (TabControlIsShow && tabManager.IsExist("Phrase"))
            {
                tabManager.RemoveTabItem("Phrase");
                checkNewRobotService();
            }
            else
            {
                ShowPhrase();
            }
        }
        /// <summary>
        /// Re-shows the side panel at 300 px wide with a 100 px minimum. For a non-staff user on
        /// the new robot service whose chat has not stopped with the robot, it collapses both
        /// change borders. In the TW area it also starts a 2 second timer that calls _timer_Tick;
        /// the DispatcherTimer constructor starts it.
        /// </summary>
        private void checkNewRobotService()
        {
            tabPanel.Visibility = Visibility.Visible;
            tabColumn.Width = new GridLength(300, GridUnitType.Pixel);
            tabColumn.MinWidth = 100;
            LANTAVO.Desktop.Core.Session.UserSession userInfo = ChatConst.CurrentUser;
            if (!ChatConst.CurrentUserIsStaff)
            {
                if (ChatConst.IsShowRobot && ChatConst.isNewRobotService
                    && TextChatRecord.HasStopChatWithRobot == false)
                {
                    if (userInfo.IsTWArea)
                    {
                        _timer = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Background, _timer_Tick, this.Dispatcher);
                    }
                    changeBor.Visibility = Visibility.Collapsed;
                    changeBor_knowledge.Visibility = Visibility.Collapsed; ;
                }
                var productCode = userInfo.CustomerBasicInfo.ProductInfo.ProductCode;
            }
        }
        /// <summary>
        /// Clicks are ignored while a robot reply is loading. When sending is not allowed, the
        /// refusal text depends on the TextServiceCommand status, then on whether the user is
        /// staff, then on whether the new robot service is in use.
        /// </summary>
        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            if (isRobotLoadingMessage)
            {
                return;
            }
            if (!CanSendMessage)
            {
                TextServiceStatus textServiceStatus = TextServiceCommand;
                if (textServiceStatus == TextServiceStatus.Apply || textServiceStatus == TextServiceStatus.Waiting)
                {
                    DisplaySystemMessage(this.TryFindResource("WaitingOrApply") as string);
                }
                else
                {
                    if (ChatConst.CurrentUserIsStaff)
                    {
                        DisplaySystemMessage(this.TryFindResource("NotConnection2") as string);
                    }
                    else
                    {
                        if (ChatConst.isNewRobotService)
                        {
                            DisplaySystemMessage(this.TryFindResource("NotConnection02") as string);
                        }
                        else
                        {
                            DisplaySystemMessage(this.TryFindResource("NotConnection") as string);
                        }
                    }
                }
                return;
            }
            // Staff must wait until IsShowGreeting is true before sending, and the wording differs
            // for transferred chats.
            if (ChatConst.CurrentUserIsStaff && !IsShowGreeting)
            {
                if (TextChatRecord.IsTransferChat)
                {
                    DisplaySystemMessage(this.TryFindResource("NotSendMessageByTransfer") as string);
                }
                else
                {
                    DisplaySystemMessage(this.TryFindResource("NotSendMessage") as string);
                }
                return;
            }
            // Images and text are read before ClearText, which empties the box. Text is sent
            // before images, and SendImageMessage is called even when the list is empty.
            List<System.Windows.Controls.Image> imageList = richTextInput.GetRtbImages();
            string content = richTextInput.GetText();
            richTextInput.ClearText();
            borMsg.Visibility = Visibility.Collapsed;
            // The trimmed check rejects whitespace-only input such as "   ", but the untrimmed
            // text is what is sent; for example "  hi " goes out as "  hi ".
            if (!string.IsNullOrEmpty(content) && !string.IsNullOrEmpty(content.Trim()))
            {
                SendMessage(content);
            }
            SendImageMessage(imageList);
        }
        /// <summary>
        /// Asks the knowledge base for input suggestions using the session id, filter, language and
        /// product code, and turns each returned prefix into a RobotChatProgramSelectInfo with
        /// DisplayName set. Only the empty string short-circuits; a null filter still makes the
        /// request. A new KnowledgeBaseService is created on every call.
        /// </summary>
        private List<RobotChatProgramSelectInfo> GetMsgSuggest(String filter, bool isAsync = false)
        {
            List<String> msgDatas;
            bool isSuccess = false;
            _knowledgeBaseSrv = new KnowledgeBaseService();
            StringBuilder sbContent = new StringBuilder("");
            List<RobotChatProgramSelectInfo> msgs = new List<RobotChatProgramSelectInfo>(); ;
            if ("".Equals(filter))
            {
                return msgs;
            }
            UserSession userInfo = ChatConst.CurrentUser;
            AsyncRequestExecuter<AssociativeWordsGetResponse> executer = new AsyncRequestExecuter<AssociativeWordsGetResponse>().ConfigureRequest(_knowledgeBaseSrv
                .GetMsgSuggest(userInfo.Sid.ToString(), filter, userInfo.Language
                , userInfo.CustomerBasicInfo.ProductInfo.ProductCode))
                .UseResponseHander((response) =>
                {
                    // sbContent starts empty, so a logged entry reads only like " fail, response
                    // is empty." or, for code "3", " fail, code is 3".
                    if (response == null)
                    {
                        sbContent.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog("Chat", sbContent.ToString(),
                            new StackTrace().ToString());
                        return;
                    }

                    string resCode = response.Code;
                    // Only the code "0" counts as success. Any other code, including null, is
                    // logged with response.ErrMsg and leaves msgs empty.
                    if (resCode != "0")
                    {
                        sbContent.Append(" fail, code is ");
                        sbContent.Append(resCode);
                        LogHelper.ExceptionLog("Chat", sbContent.ToString(),
                            response.ErrMsg);
                        return;
                    }
                    msgDatas = response.SuggestPrefix;
                    msgs = new List<RobotChatProgramSelectInfo>();
                    foreach (String m in msgDatas)
                    {
                        RobotChatProgramSelectInfo rm = new RobotChatProgramSelectInfo();
                        rm.DisplayName = m;
                        msgs.Add(rm);
                    }
                    isSuccess = true;
                }).Error((response) =>
                {
                    StringBuilder error = new StringBuilder();
                    Exception ex = response.ErrorException;
                    if (ex != null)
                    {
                        error.AppendLine(ex.ToString());
                    }
                    error.Append(response.Content);
                    sbContent.Append(" error.");
                    LogHelper.ExceptionLog("Chat", sbContent.ToString(),
                        error.ToString());
                })
                .SetFinallyHandler(() =>
                {
                    if (!isSuccess)
                    {
                        msgs = new List<RobotChatProgramSelectInfo>();
                    }
                });
            // The handlers replace the captured msgs variable instead of filling the list. With
            // ExecuteSynch they have finished before the return. With Execute, the caller gets the
            // replacement list only if the handlers ran before the return statement.
            if (isAsync)
            {
                executer.Execute();
            }
            else
            {
                executer.ExecuteSynch(false);
            }
            return msgs;
        }
        /// <summary>
        /// Builds one MessageBase and shows it through DisplayMessage with DisplayType.Sended. The
        /// branch taken depends on region and status: CN non-robot sends through
        /// MessageCenterService, non-CN shows the message and then either sends it or saves it to
        /// the robot session, and CN robot saves it. After that, the content may start a transfer
        /// to human service, an instruction lookup or a robot query.
        /// </summary>
        private void SendMessage(string content)
        {
            var model = TextChatRecord;
            MessageBase message = new MessageBase(model.ApplyId);
            message.Content = content;
            message.FromUserJid = model.FromUserJid;
            message.ToUserJid = model.ToUserJid;
            message.ToUserName = model.ReceiverInfo.Name;
            message.FromUserName = CurrentUserNickname;
            message.ChatSource = ChatSourceType.GROUP_TEXT;
            message.SourceType = SourceType.LANTAVO;
            DisplayMessageModel displayMessage = new DisplayMessageModel();
            displayMessage.Content = content;
            displayMessage.DisplayType = DisplayType.Sended;
            displayMessage.ESMessageType = ESMessageType.TextService;
            displayMessage.MessageDisplayType = MessageDisplayType.PlainText;
            displayMessage.SendData = message;

            if (ChatConst.CurrentUser.IsCNArea && TextServiceCommand != TextServiceStatus.Robot)
            {
                DisplayMessage(displayMessage);
                // In the CN non-robot branch, missing user ids mark the message Unarrive and
                // return from the whole method, skipping the transfer and robot steps below.
                if (string.IsNullOrEmpty(message.FromUserId) || string.IsNullOrEmpty(message.ToUserId))
                {
                    message.MessageStatus = MessageStatus.Unarrive;
                    return;
                }
                MessageCenterService.SendMessage(message, type: ESMessageType.TextService,
                    isBroadcast: true, requestType: RequestType.None);
            }
            else if (!ChatConst.CurrentUser.IsCNArea)
            {
                DisplayMessage(displayMessage);
                if (TextServiceCommand != TextServiceStatus.Robot)
                {
                    // Unlike the CN branch, missing ids here only mark the message Unarrive; the
                    // method carries on to the checks below.
                    if (string.IsNullOrEmpty(message.FromUserId) || string.IsNullOrEmpty(message.ToUserId))
                    {
                        message.MessageStatus = MessageStatus.Unarrive;
                    }
                    else
                    {
                        MessageCenterService.SendMessage(message, type: ESMessageType.TextService,
                            isBroadcast: true, requestType: RequestType.None);
                    }
                }
                else
                {
                    // Robot-mode messages are not sent through MessageCenterService; they are
                    // saved under the robot session id without a receipt.
                    message.IsNeedReceipt = false;
                    message.SessionId = TextChatRecord.RobotSessionId;
                    SaveMessage(message);
                }
            }
            else
            {
                // displayMessage.SendData is the same object as message. It is shown with
                // IsNeedReceipt true and status Unread, and then IsNeedReceipt is set to false
                // before saving.
                displayMessage.SendData.IsNeedReceipt = true;
                displayMessage.SendData.MessageStatus = MessageStatus.Unread;
                DisplayMessage(displayMessage);
                message.IsNeedReceipt = false;
                message.SessionId = TextChatRecord.RobotSessionId;
                SaveMessage(message);
            }
            // 转人工客服
            if (ChatConst.isNewRobotService && TextServiceCommand == TextServiceStatus.Robot
                && checkWorkDay() && ChatConst.turnChatServiceKeyWords != null)
            {
                _descriptionInput = content;
                RobotTurnServiceKeywordInfo resultInfo = ChatConst.turnChatServiceKeyWords
                    .Find(x => (x.keyword) != null && x.keyword.Split(',').ToList().FindIndex(k => content.Contains(k)) >= 0 && x.changeMechanismId == 1);
                if (resultInfo != null)
                {
                    CreateRobotKeyWordTurnChatServiceMessage(this.TryFindResource("ChangeWait02") as string, this.TryFindResource("ChatKeyWord") as string, resultInfo.keyword, content);
                    if (resultInfo.changeMechanismId == 1)
                    {
                        isSendRobotDescription = true;
                        _keyword = resultInfo.serviceGroupKeyword;
                        _classificationNo = resultInfo.serviceGroupAttribute;
                        forceStopFlag = true;
                        applyTextService(resultInfo.changeToProductCode);
                        return;
                    }
                }
            }
            // 指令查询
            if (_isSearchInstruction && GetInstructionReply(content))
            {
                return;
            }
            if (TextServiceCommand != TextServiceStatus.Robot)
            {
                if (_instructionReplyToRobot)
                {
                    // With a human agent, a numeric reply picks an item from the last cached robot
                    // answer. The IndepthAI and ChatFile checks accept 0 through Count, so with 3
                    // items "3" passes and "4" does not. The knowledge-center check accepts 0
                    // through Count - 1 and also needs IsRobotWhitelist.
                    if (ChatConst.isIndepthAiRobot)
                    {
                        int inputContent;
                        if (_aiReponse != null && int.TryParse(content, out inputContent)
                            && inputContent >= 0 && _aiReponse.aiKbList != null && inputContent <= _aiReponse.aiKbList.Count)
                        {
                            GetRobotMessage_IndepthAI(content, false);
                        }
                    }
                    else if (ChatConst.isChatFileRobot)
                    {
                        int inputContent;
                        if (_cfReponse != null && int.TryParse(content, out inputContent)
                            && inputContent >= 0 && _cfReponse.knowledgeList != null && inputContent <= _cfReponse.knowledgeList.Count)
                        {
                            GetRobotMessage_ChatFile(content, false);
                        }
                    }
                    else
                    {
                        int inputContent;
                        if (ChatConst.IsRobotWhitelist && _kcReponse != null && int.TryParse(content, out inputContent)
                            && inputContent >= 0 && inputContent <= _kcReponse.recommend.Count - 1)
                        {
                            if (ChatConst.CurrentUser.IsCNArea == false)
                            {
                                GetRobotMessage_KnowledgeCenter(content, false);
                            }
                            else
                            {
                                GetCNRobotMessage_KnowledgeCenter(content, false);
                            }
                        }
                    }
                }
                else
                {
                    // When replies are not routed to the robot, all three cached robot answers are
                    // dropped, so later numeric input selects nothing.
                    _cfReponse = null;
                    _kcReponse = null;
                    _aiReponse = null;
                }
            }
            else
            {
                // 机器人服务获取返回
                if (_instructionReplyToRobot)
                {
                    if (ChatConst.isIndepthAiRobot)
                    {
                        GetRobotMessage_IndepthAI(content, false);
                    }
                    else if (ChatConst.isChatFileRobot)
                    {
                        GetRobotMessage_ChatFile(content, false);
                    }
                    else if (ChatConst.IsRobotWhitelist)
                    {
                        if (ChatConst.CurrentUser.IsCNArea == false)
                        {
                            GetRobotMessage_KnowledgeCenter(content, false);
                        }
                        else
                        {
                            GetCNRobotMessage_KnowledgeCenter(content, false);
                        }
                    }
                    else
                    {
                        if (ChatConst.CurrentUser.IsCNArea == false)
                        {
                            GetRobotMessage(content);
                        }
                        else
                        {

                            GetCNRobotMessage(content);
                        }
                    }
                }
                else
                {
                    // The message that finds routing off is not forwarded to the robot, but it
                    // turns routing back on for the next one.
                    _instructionReplyToRobot = true;
                }
            }
        }
        /// <summary>
        /// Sends the chosen guide question as "&lt;ShowQuestionList resource&gt;:&lt;nameShow&gt;"
        /// and carries the top dates on the displayed model. Unlike SendMessage, the CN robot
        /// branch only displays the message and does not save it, and the non-CN branch clears
        /// IsNeedReceipt before displaying. _descriptionInput keeps the bare nameShow.
        /// </summary>
        private void SendQuestionQuideMessage(RobotQuestionQuideInfo robotQuestionQuideInfo, String topStartDate, String topEndDate)
        {
            String content = robotQuestionQuideInfo.nameShow;
            var model = TextChatRecord;
            MessageBase message = new MessageBase(model.ApplyId);
            message.Content = (this.TryFindResource("ShowQuestionList") as string) + ":" + content;
            message.FromUserJid = model.FromUserJid;
            message.ToUserJid = model.ToUserJid;
            message.ToUserName = model.ReceiverInfo.Name;
            message.FromUserName = CurrentUserNickname;
            message.ChatSource = ChatSourceType.GROUP_TEXT;
            message.SourceType = SourceType.LANTAVO;
            DisplayMessageModel displayMessage = new DisplayMessageModel();
            displayMessage.topStartDate = topStartDate;
            displayMessage.topEndDate = topEndDate;
            displayMessage.Content = (this.TryFindResource("ShowQuestionList") as string) + ":" + content;
            displayMessage.DisplayType = DisplayType.Sended;
            displayMessage.ESMessageType = ESMessageType.TextService;
            displayMessage.MessageDisplayType = MessageDisplayType.PlainText;
            displayMessage.SendData = message;

            if (ChatConst.CurrentUser.IsCNArea && TextServiceCommand != TextServiceStatus.Robot)
            {
                DisplayMessage(displayMessage);
                // As in SendMessage, missing ids in the CN non-robot branch mark the message
                // Unarrive and return before the clickType dispatch.
                if (string.IsNullOrEmpty(message.FromUserId) || string.IsNullOrEmpty(message.ToUserId))
                {
                    message.MessageStatus = MessageStatus.Unarrive;
                    return;
                }
                MessageCenterService.SendMessage(message, type: ESMessageType.TextService,
                    isBroadcast: true, requestType: RequestType.None);
            }
            else if (!ChatConst.CurrentUser.IsCNArea)
            {
                message.IsNeedReceipt = false;
                DisplayMessage(displayMessage);
                if (TextServiceCommand != TextServiceStatus.Robot)
                {
                    if (string.IsNullOrEmpty(message.FromUserId) || string.IsNullOrEmpty(message.ToUserId))
                    {
                        message.MessageStatus = MessageStatus.Unarrive;
                    }
                    else
                    {
                        MessageCenterService.SendMessage(message, type: ESMessageType.TextService,
                            isBroadcast: true, requestType: RequestType.None);
                    }
                }
                else
                {
                    message.SessionId = TextChatRecord.RobotSessionId;
                    SaveMessage(message);
                }
            }
            else
            {
                displayMessage.SendData.IsNeedReceipt = true;
                displayMessage.SendData.MessageStatus = MessageStatus.Unread;
                DisplayMessage(displayMessage);
            }
            _descriptionInput = content;
            // clickType "2" sends descShow to the robot backend, in the same priority order as
            // SendMessage but without checking _instructionReplyToRobot. "1" opens a sub-question
            // list, and "3" to "6" ask for recommended knowledge. Any other value stops after the
            // message is displayed.
            if ("2" == robotQuestionQuideInfo.clickType)
            {
                if (ChatConst.isIndepthAiRobot)
                {
                    GetRobotMessage_IndepthAI(robotQuestionQuideInfo.descShow, false);
                }
                else if (ChatConst.isChatFileRobot)
                {
                    GetRobotMessage_ChatFile(robotQuestionQuideInfo.descShow, false);
                }
                else if (ChatConst.IsRobotWhitelist)
                {
                    if (ChatConst.CurrentUser.IsCNArea == false)
                    {
                        GetRobotMessage_KnowledgeCenter(robotQuestionQuideInfo.descShow, false);
                    }
                    else
                    {
                        GetCNRobotMessage_KnowledgeCenter(robotQuestionQuideInfo.descShow, false);
                    }
                }
                else
                {
                    if (ChatConst.CurrentUser.IsCNArea == false)
                    {
                        GetRobotMessage(robotQuestionQuideInfo.descShow);
                    }
                    else
                    {

                        GetCNRobotMessage(robotQuestionQuideInfo.descShow);
                    }
                }
            }
            else if ("1" == robotQuestionQuideInfo.clickType)
            {
                CreateRobotSubQuestionListMessage(robotQuestionQuideInfo, topStartDate, topEndDate);
            }
            else if ("3" == robotQuestionQuideInfo.clickType || "4" == robotQuestionQuideInfo.clickType
                || "5" == robotQuestionQuideInfo.clickType || "6" == robotQuestionQuideInfo.clickType)
            {
                GetRobotReCommendKbMessage(robotQuestionQuideInfo, topStartDate, topEndDate);
            }
        }
        /// <summary>
        /// Blocks the calling thread for 2 seconds first. It then looks for
        /// SCPPath/RUNTIME_FOLDER_NAME/DMPPLAN_FOLDER_NAME/&lt;DMPPLAN_FOLDER_NAME&gt;&lt;DmpPlanId&gt;.png;
        /// for DmpPlanId 42 the file name ends in "42.png". Every failure path falls back to
        /// SendDmpPlanTextMessage: no config, empty SCPPath, missing folder or file, or an
        /// exception while loading or sending.
        /// </summary>
        private void SendDmpPlanMessage()
        {
            Thread.Sleep(2000);
            string planImageFilesPath = "";
            string imagePathName = "";
            string planImageFilesName = $"{DMPPLAN_FOLDER_NAME.ToString()}{_textChatRecord.DmpPlanId.ToString()}.png";

            InstallConfig config = new InstallConfigService().ReadLocal();
            if (config != null && !string.IsNullOrEmpty(config.SCPPath))
            {
                planImageFilesPath = Path.Combine(config.SCPPath, RUNTIME_FOLDER_NAME, DMPPLAN_FOLDER_NAME);
                imagePathName = Path.Combine(planImageFilesPath, planImageFilesName);
                if (Directory.Exists(planImageFilesPath) && File.Exists(imagePathName))
                {
                    // Loading and sending run on the UI thread through Dispatcher.Invoke. The
                    // image is wrapped in an ImageExpender whose Tag carries the file path and
                    // whose ImageType is "Image", and it goes through SendImageMessage as a
                    // one-item list, the same path as images taken from the input box.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            System.Windows.Media.Imaging.BitmapImage myImg = IconUtils.ReadImageFromFile(imagePathName);

                            ImageExpender expender = new ImageExpender();

                            expender.IsEnabled = true;
                            expender.Source = myImg;
                            expender.Tag = imagePathName;
                            expender.Stretch = System.Windows.Media.Stretch.Uniform;
                            expender.ImageType = "Image";

                            List<System.Windows.Controls.Image> imageList = new List<System.Windows.Controls.Image>();
                            imageList.Add(expender);
                            SendImageMessage(imageList);
                        }
                        catch (Exception)
                        {
                            SendDmpPlanTextMessage();
                        }
                    }
                    ), new object[] { });
                }
                else
                {
                    SendDmpPlanTextMessage();
                }

            }
            else
            {
                SendDmpPlanTextMessage();
            }
        }
    }
}
