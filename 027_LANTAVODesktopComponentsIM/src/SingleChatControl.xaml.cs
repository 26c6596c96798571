/*
 * Shows one person's chat, sends what is typed or picked, and manages a side panel of tabs (file
 * transfer, history, quick phrases). Incoming and sent messages go through ShowMessage, which
 * drops repeats by message id and adds the controls on the UI thread, with a time line when
 * DateUtils asks for one. Text is sent at once; pictures and files are sent by their own controls
 * and panels, which call back through events. StopChat, ChangeChatUser and StaffApply change the
 * UserChatRecord's apply id and status, and talk to the message center and the text customer
 * service.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Forms = System.Windows.Forms;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// The exclusive (one-to-one) chat of ChatListControl: shows the messages of one UserChatRecord,
    /// sends text and pictures through the message center, and keeps the side tabs (files,
    /// history, quick phrases). Built on the same lines as WebServiceChatControl.
    /// </summary>
    public partial class SingleChatControl : UserControl
    {
        /// <summary>
        /// Every message shown so far, by message id: it filters repeated messages and lets later
        /// status receipts find the message to update.
        /// </summary>
        private readonly ConcurrentDictionary<string, MessageBase> _cacheAllMessage = new ConcurrentDictionary<string, MessageBase>();
        /// <summary>
        /// Side tab contents by tab key. A content stays here after its tab is closed, so reopening
        /// the tab reuses the same panel with its state.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISupportTabContent> _cacheControl = new ConcurrentDictionary<string, ISupportTabContent>();
        /// <summary>
        /// Send time of the last time line shown. It moves only when a time line is added, so gaps
        /// are measured from that line, not from the previous message.
        /// </summary>
        private DateTime _latetMsgTime;
        /// <summary>
        /// Set while a screenshot is running, so a second click is ignored until the task's
        /// continuation clears it.
        /// </summary>
        private bool _isScreenShot;
        private bool _tabControlIsShow;
        private ITextCustomerService _textCustomerSrv;

        /// <summary>
        /// Wires the tab, input and record events, then fills the header and shows or hides the
        /// robot parts once.
        /// </summary>
        public SingleChatControl(IMessageCenterService messageCenterService, UserChatRecord userChatRecord, Window parentWindow)
        {
            InitializeComponent();
            MessageCenterService = messageCenterService;
            UserChatRecord = userChatRecord;
            ParentWindow = parentWindow;
            // A tab whose content refuses to close is kept (see TabManager_TabItemClosing).
            // Closing the whole tab control only hides the side column.
            tabManager.TabItemClosing += TabManager_TabItemClosing;
            tabManager.TabControlClosing += (s, e) => TabControlIsShow = false;
            richTextInput.PreviewKeyDown += RichTextInput_PreviewKeyDown;
            // The record's changes may arrive off the UI thread, so the header refresh is queued
            // on the dispatcher.
            userChatRecord.ReceiverInfoChanged += (s, e) => Dispatcher.BeginInvoke(new Action(ShowHeader));
            userChatRecord.UserStatusChanged += (s, e) => Dispatcher.BeginInvoke(new Action(ShowHeader));
            ShowHeader();
            // The robot menu shows only while the global robot flag is on and the current user is
            // not staff. No listener can be attached yet during construction, so here only the
            // layout changes.
            ShowRobotParts(ChatConst.IsShowRobot && !ChatConst.CurrentUserIsStaff);
        }

        /// <summary>
        /// Asks the list to show its column (the chat left the robot).
        /// </summary>
        public event EventHandler ListBorderShowEvent;

        /// <summary>
        /// Asks the list to hide its column again where the layout wants it (robot chats).
        /// </summary>
        public event EventHandler ListBorderDisableEvent;

        public IMessageCenterService MessageCenterService { get; private set; }

        public UserChatRecord UserChatRecord { get; private set; }

        public Window ParentWindow { get; private set; }

        /// <summary>
        /// Closing the window does not ask about this chat.
        /// </summary>
        public bool IsNotTipClose { get; set; }

        /// <summary>
        /// Created on first use and then kept.
        /// </summary>
        private ITextCustomerService TextCustomerSrv
        {
            get { return _textCustomerSrv ?? (_textCustomerSrv = new TextCustomerService()); }
        }

        /// <summary>
        /// Shows or hides the side column. Setting the same value again does nothing. Hiding sets
        /// the column width to 0 as well, so the chat takes the whole width.
        /// </summary>
        private bool TabControlIsShow
        {
            get { return _tabControlIsShow; }
            set
            {
                if (_tabControlIsShow == value)
                {
                    return;
                }
                _tabControlIsShow = value;
                tabPanel.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                tabColumn.Width = new GridLength(value ? 250 : 0, GridUnitType.Pixel);
            }
        }

        #region header

        private void ShowHeader()
        {
            UserInfo info = UserChatRecord.ReceiverInfo;
            // Prefers the note name, then the name, then the bare id when there is no receiver
            // info. For example, a receiver with Name "Li" and no note name is shown as "Li".
            string name = info == null ? UserChatRecord.ToUserId : (string.IsNullOrWhiteSpace(info.NoteName) ? info.Name : info.NoteName);
            lbName.Text = name;
            lbName.ToolTip = name;
            // Virtual accounts show no online status. Other accounts show the localized Online or
            // Offline text from the resources.
            lbMsg.Text = UserChatRecord.IsVirtualAccount ? string.Empty : TryFindResource(UserChatRecord.ToUserStatus ? "Online" : "Offline") as string;
        }

        /// <summary>
        /// Shows or hides the robot menu and its 40-pixel row. It then raises
        /// ListBorderDisableEvent when shown or ListBorderShowEvent when hidden, so the list column
        /// follows.
        /// </summary>
        private void ShowRobotParts(bool show)
        {
            Visibility visibility = show ? Visibility.Visible : Visibility.Collapsed;
            spRotobQuaidMemu.Visibility = visibility;
            changeBor.Visibility = visibility;
            rdRobotQuideChatFunction.Height = new GridLength(show ? 40 : 0, GridUnitType.Pixel);
            var handler = show ? ListBorderDisableEvent : ListBorderShowEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The customer leaves the robot for the owner consultant.
        /// </summary>
        private void changeBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StaffUserInfo staff = ChatConst.OwnerServiceStaffUserInfo;
            // Without an owner consultant the customer stays with the robot.
            if (staff == null || string.IsNullOrWhiteSpace(staff.UserId))
            {
                ScpMessageBox.Show(TryFindResource("StaffUserInfoIsEmpty") as string, MessageBoxImage.Information);
                return;
            }
            // The robot session is stopped first. The record is then flagged, and the global flag
            // is cleared so chats created later start without the robot parts. The chat then moves
            // to the consultant as a real account.
            TextCustomerSrv.StopRobotService(UserChatRecord.RobotSessionId, ChatConst.CurrentUser.AccessToken, "b_changePCTalker");
            UserChatRecord.HasStopChatWithRobot = true;
            ChatConst.IsShowRobot = false;
            ChangeChatUser(staff.UserId, false);
        }

        #endregion

        #region display

        /// <summary>
        /// Runs on the UI thread. Each model goes through ShowMessage(model), whose repeat check
        /// runs at once and whose control is queued after this call. Status receipts update only
        /// messages already in the cache, and unknown ids are ignored.
        /// </summary>
        public void ShowMessage(List<DisplayMessageModel> models, List<StatusMessage> statusMessages)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (models != null)
                {
                    foreach (var model in models)
                    {
                        ShowMessage(model);
                    }
                }
                if (statusMessages != null)
                {
                    foreach (var status in statusMessages)
                    {
                        MessageBase message;
                        if (_cacheAllMessage.TryGetValue(status.MessageId, out message))
                        {
                            // The status is set on the cached message object, which is the same
                            // object the message's control was built from.
                            message.MessageStatus = status.MessageStatus;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Safe to call from any thread: the repeat check runs on the caller's thread, and the
        /// control is added later on the UI thread. A null SendData skips the repeat check, and the
        /// current time is used for the time line.
        /// </summary>
        public void ShowMessage(DisplayMessageModel model)
        {
            if (model == null)
            {
                return;
            }
            MessageBase message = model.SendData;
            // One control per message id: a message seen twice (live and unread replay) shows once.
            if (message != null && !_cacheAllMessage.TryAdd(message.MessageId, message))
            {
                LogHelper.OperationLog("Chat", "single chat filter displayed message:" + message.MessageId);
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The provider decides the control from the model's display type. A null
                    // control means nothing is shown.
                    UserControl control = MessageDisplayProvider.GetControl(model, false, UserChatRecord);
                    if (control == null)
                    {
                        return;
                    }
                    ISupportDisplay display = control as ISupportDisplay;
                    if (display != null)
                    {
                        // Only controls that support display can be withdrawn or send themselves,
                        // for example an image after its upload.
                        display.Withdrawed += MessageControl_Withdrawed;
                        display.MessageSended += MessageControl_MessageSended;
                    }
                    UserControl timeDis;
                    // System messages never get a time line.
                    if (model.MessageDisplayType != MessageDisplayType.System && TryGetTimeDisControl(message == null ? DateTime.Now : message.SendTime, out timeDis))
                    {
                        tbChatView.Items.Add(timeDis);
                    }
                    tbChatView.Items.Add(control);
                    scrollViewer.ScrollToEnd();
                }
                catch (Exception ex)
                {
                    // The error is logged and swallowed, so one bad message does not stop the ones
                    // queued after it.
                    LogHelper.ExceptionLog("Chat", "display message error：", ex);
                }
            }));
        }

        /// <summary>
        /// A status receipt (read, withdrawn, arrived) for a message of this chat.
        /// </summary>
        public void HandleStatusMessage(StatusMessage statusMessage)
        {
            ShowMessage(null, new List<StatusMessage> { statusMessage });
        }

        private bool TryGetTimeDisControl(DateTime msgTime, out UserControl control)
        {
            DateTime retValue;
            // DateUtils decides whether the gap since the last time line needs a new one, and
            // gives the time to show.
            if (!DateUtils.CheckIsDisplayTime(_latetMsgTime, msgTime, out retValue))
            {
                control = null;
                return false;
            }
            _latetMsgTime = retValue;
            control = new TimeDisControl(DateUtils.GetTime(retValue));
            return true;
        }

        /// <summary>
        /// Shows a plain system line in the chat.
        /// </summary>
        public void DisplaySystemMessage(string content)
        {
            // Unlike ShowMessage this waits until the line is added. Called on the UI thread it
            // runs at once, ahead of message controls still queued by ShowMessage.
            Dispatcher.Invoke(new Action(() =>
            {
                tbChatView.Items.Add(new SystemMessageControl(content));
                scrollViewer.ScrollToEnd();
            }));
        }

        private void MessageControl_Withdrawed(object sender, WithdrawedEventArgs e)
        {
            MessageBase message = e.MessageData;
            if (message == null)
            {
                return;
            }
            // Builds a withdraw receipt from the message's own sender and receiver, stamped with
            // the current user and server time.
            var status = new StatusMessage();
            status.FromUserJid = message.FromUserJid;
            status.ToUserJid = message.ToUserJid;
            status.MessageId = message.MessageId;
            status.MessageStatus = MessageStatus.Withdraw;
            status.ChangedUser = ChatConst.CurrentUser.UserId;
            status.ChangedTime = EsCloudDateTimeService.Instence().Now;
            // The message is marked withdrawn here only when the receipt was sent. Otherwise it
            // keeps its status.
            if (MessageCenterService.SendStatusReceipt(status))
            {
                message.MessageStatus = MessageStatus.Withdraw;
            }
        }

        private void MessageControl_MessageSended(object sender, MessageSendedEventArgs e)
        {
            // Raised by an image control once its picture is ready. It is sent as an Image message
            // with the same flags as text.
            MessageCenterService.SendMessage(e.MessageSendData, ESMessageType.Image, RequestType.None, true, false);
        }

        /// <summary>
        /// Shows the question the customer asked the AI robot before turning to a person.
        /// </summary>
        public void ShowRobotChatfile(string questionDescription)
        {
            // The localized prefix is followed directly by the customer's question text.
            DisplaySystemMessage((TryFindResource("RobotChatfileQuestion") as string) + questionDescription);
        }

        /// <summary>
        /// A voice call was accepted: only the CN area shows it (as TextServiceChatControl does).
        /// </summary>
        public void ShowAudio(string roomId, string audioId)
        {
            if (!ChatConst.CurrentUser.IsCNArea)
            {
                return;
            }
            // Outside the CN area nothing happens. In it, only the side column is opened; the room
            // and audio ids are not used here.
            TabControlIsShow = true;
        }

        #endregion

        #region send

        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            SendInput();
        }

        private void RichTextInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Plain Enter sends and Ctrl+Enter inserts a line break. Enter with other modifiers,
            // such as Shift, falls through to the box's own handling.
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None)
            {
                SendInput();
                e.Handled = true;
            }
            else if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.Control)
            {
                richTextInput.RichTextBox.CaretPosition.InsertLineBreak();
                e.Handled = true;
            }
        }

        private void SendInput()
        {
            // Pictures and text are read before the box is cleared; blank text is not sent.
            List<Image> images = richTextInput.GetRtbImages();
            // Text is sent before the pictures, and the pictures go out in the order GetRtbImages
            // returns them. A picture without a Tag is skipped, because the Tag carries the local
            // file path.
            string text = richTextInput.GetText();
            richTextInput.ClearText();
            if (!string.IsNullOrWhiteSpace(text))
            {
                SendMessage(text);
            }
            foreach (var image in images)
            {
                if (image.Tag != null)
                {
                    SendImage(image.Tag.ToString());
                }
            }
        }

        /// <summary>
        /// Fills in the routing fields from the record and returns the same instance it was given,
        /// so callers may cast the result back. For example, SendImage casts it back to
        /// ImageMessage.
        /// </summary>
        private MessageBase NewMessage(MessageBase msg)
        {
            UserChatRecord record = UserChatRecord;
            msg.ImRecordId = record.ImRecordId;
            msg.FromUserJid = record.FromUserJid;
            msg.ToUserJid = record.ToUserJid;
            // Falls back to the receiver id when no receiver info has been loaded.
            msg.ToUserName = record.ReceiverInfo == null ? record.ToUserId : record.ReceiverInfo.Name;
            msg.FromUserName = ChatConst.CurrentUser.UserNickName;
            msg.SourceType = SourceType.LANTAVO;
            msg.ChatSource = record.ChatSource;
            // Product and region fields go only on messages from customers, not from staff.
            if (!ChatConst.CurrentUserIsStaff)
            {
                msg.ProductCode = record.ProductCode;
                msg.ProductCategory = record.ProductCategory;
                msg.ServiceRegion = record.ServiceRegion;
                msg.MachineRegion = record.MachineRegion;
            }
            msg.IsChatStartFromStaff = record.IsChatByStaff;
            return msg;
        }

        private void SendMessage(string content)
        {
            // The record's ApplyId is passed to the new message.
            MessageBase msg = NewMessage(new MessageBase(UserChatRecord.ApplyId));
            msg.Content = content;
            var model = new DisplayMessageModel(false, 0)
            {
                Content = content,
                DisplayType = DisplayType.Sended,
                ESMessageType = ESMessageType.Chat,
                MessageDisplayType = MessageDisplayType.PlainText,
                SendData = msg
            };
            // Shown before sending, so the text appears even when it is not sent.
            ShowMessage(model);
            // Shown but not sent when either end is unknown, as the other chats do.
            if (string.IsNullOrEmpty(msg.FromUserId) || string.IsNullOrEmpty(msg.ToUserId))
            {
                // The message stays in the chat marked as not arrived.
                msg.MessageStatus = MessageStatus.Unarrive;
                return;
            }
            MessageCenterService.SendMessage(msg, ESMessageType.Chat, RequestType.None, true, false);
        }

        /// <summary>
        /// The picture's control sends it (MessageSended) once it has been uploaded.
        /// </summary>
        private void SendImage(string path)
        {
            // NewMessage returns the same ImageMessage, so the cast holds.
            ImageMessage msg = (ImageMessage)NewMessage(new ImageMessage(UserChatRecord.ApplyId));
            msg.LocalFilePath = path;
            ShowMessage(new DisplayMessageModel(false, 0)
            {
                DisplayType = DisplayType.Sended,
                ESMessageType = ESMessageType.Image,
                MessageDisplayType = MessageDisplayType.Image,
                SendData = msg
            });
        }

        private void imgSendImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var dialog = new Forms.OpenFileDialog();
            dialog.Filter = TryFindResource("ImageFormat") as string;
            // The picture goes into the input box only. It is sent when the user sends the input.
            if (dialog.ShowDialog() == Forms.DialogResult.OK && !string.IsNullOrEmpty(dialog.FileName))
            {
                richTextInput.InsertImage(dialog.FileName);
            }
        }

        private void imgPrintScreen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CallScreenShot();
        }

        /// <summary>
        /// Takes a screenshot (the window hidden meanwhile) and puts it into the input box.
        /// </summary>
        public void CallScreenShot()
        {
            if (_isScreenShot)
            {
                return;
            }
            _isScreenShot = true;
            // The capture runs on a worker thread. Each UI step (hide, message box, insert, show)
            // is marshalled with Dispatcher.Invoke.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ParentWindow.Hide();
                        // The UI thread pauses 300 ms after the hide, before the capture starts.
                        System.Threading.Thread.Sleep(300);
                    }));
                    string returnMsg;
                    // When it fails, returnMsg carries the text shown to the user. When it
                    // succeeds, it carries the saved image path, and an empty path inserts
                    // nothing.
                    if (!ScreenshotManager.StartScreenshot(out returnMsg, ChatConst.SessionKey, "IM", null, null, null, SaveImageWay.File))
                    {
                        Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(returnMsg.Trim(), MessageBoxImage.Asterisk)));
                    }
                    else if (!string.IsNullOrEmpty(returnMsg = returnMsg.Trim()))
                    {
                        string imagePath = returnMsg;
                        Dispatcher.Invoke(new Action(() => richTextInput.InsertImage(imagePath)));
                    }
                }
                finally
                {
                    // In finally, so the window comes back even when the capture throws.
                    Dispatcher.Invoke(new Action(() => ParentWindow.Show()));
                }
            }).ContinueWith(t =>
            {
                // The continuation runs whether the task faulted or not, so the guard is always
                // cleared and a fault is logged here.
                _isScreenShot = false;
                if (t.IsFaulted)
                {
                    LogHelper.ExceptionLog("Chat", "Screenshot", t.Exception);
                }
            });
        }

        #endregion

        #region side tabs

        private void imgSendFiles_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only this button checks that the receiver is online. ShowDocFile opens the panel
            // without the check.
            if (!UserChatRecord.ToUserStatus)
            {
                ScpMessageBox.Show(TryFindResource("OtherOffline") as string, MessageBoxImage.Exclamation);
                return;
            }
            ShowDoc();
        }

        /// <summary>
        /// Opens the side column and the Document tab, creating the transfer panel and its handlers
        /// only the first time. Unlike ShowTab it does not select an existing tab. The cast is
        /// valid because only this method stores under "Document".
        /// </summary>
        private TransmissionPanel ShowDoc()
        {
            TabControlIsShow = true;
            ISupportTabContent content = _cacheControl.GetOrAdd("Document", key =>
            {
                var panel = new TransmissionPanel(UserChatRecord);
                panel.ControlClosing += Content_ControlClosing;
                panel.TransmissionChanged += SingleChatControl_TransmissionChanged;
                return panel;
            });
            if (!tabManager.IsExist("Document"))
            {
                tabManager.AddTabItem("TransferFile", "Document", content);
            }
            return (TransmissionPanel)content;
        }

        /// <summary>
        /// A file offered in a chat (double-clicked document) is sent to the receiver.
        /// </summary>
        public void ShowDocFile(string fileName, string md5, long length)
        {
            ShowDoc().DownloadFile(fileName, md5, length);
        }

        private void SingleChatControl_TransmissionChanged(object sender, TransmissionChangedEventArgs e)
        {
            ShowMessage(new DisplayMessageModel(false, 0)
            {
                Content = e.DocMessage.Content,
                SendData = e.DocMessage,
                DisplayType = DisplayType.Sended,
                ESMessageType = ESMessageType.Document,
                MessageDisplayType = MessageDisplayType.System
            });
            // The record's apply id is set on the message as its session before sending.
            e.DocMessage.SessionId = UserChatRecord.ApplyId;
            MessageCenterService.SendMessage(e.DocMessage, ESMessageType.Document, e.RequestType, true, false);
        }

        private void imgHistory_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowTab("History", "History", () => new ChatHistoryControl(UserChatRecord));
        }

        private void imgPhrase_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowTab("QuickPhrase", "Phrase", () =>
            {
                var panel = new QuickPhrasePanel(UserChatRecord, richTextInput);
                panel.DoubleClicked += (s, args) =>
                {
                    if (args.QuickPhrase != null)
                    {
                        richTextInput.InsertText(args.QuickPhrase.Content);
                    }
                };
                return panel;
            });
        }

        /// <summary>
        /// Selects the tab when it is open, or adds it with the cached content or a new one.
        /// ControlClosing is wired only when the content is first created, so reopening does not
        /// add a second handler.
        /// </summary>
        private void ShowTab(string headerKey, string key, Func<ISupportTabContent> create)
        {
            TabControlIsShow = true;
            if (tabManager.IsExist(key))
            {
                tabManager.SelectTabByKey(key);
                return;
            }
            ISupportTabContent content = _cacheControl.GetOrAdd(key, k =>
            {
                var c = create();
                c.ControlClosing += Content_ControlClosing;
                return c;
            });
            tabManager.AddTabItem(headerKey, key, content);
        }

        /// <summary>
        /// The content asked to close: the tab goes away, but the content stays cached.
        /// </summary>
        private void Content_ControlClosing(object sender, ClosingEventArgs e)
        {
            tabManager.RemoveTabItem(e.Key);
        }

        /// <summary>
        /// Asks the content whether it may close, for example a panel with running transfers, and
        /// cancels the tab close when it says no. Tabs without cached content close freely.
        /// </summary>
        private void TabManager_TabItemClosing(object sender, ClosingEventArgs e)
        {
            ISupportTabContent content;
            if (_cacheControl.TryGetValue(e.Key, out content))
            {
                e.Cancel = !content.CloseControl();
            }
        }

        /// <summary>
        /// Stops the file transfers of this chat without asking.
        /// </summary>
        public void StopTransmission()
        {
            // Works on the cached panel even when its tab is closed. The argument passed is true.
            ISupportTabContent panel;
            if (_cacheControl.TryGetValue("Document", out panel))
            {
                panel.CloseWithoutTip(true);
            }
        }

        #endregion

        #region chat state

        /// <summary>
        /// What closing this chat would break (running transfers), followed by lastMsg; empty when
        /// nothing is at stake.
        /// </summary>
        public string GetCloseWindowTipMessage(string lastMsg)
        {
            var sb = new StringBuilder();
            if (tabManager.IsExist("Document"))
            {
                sb.AppendLine(TryFindResource("DocTransmissionEndTip") as string);
            }
            sb.Append(lastMsg);
            string tip = sb.ToString();
            // With no open Document tab and a blank lastMsg, the result is empty.
            if (string.IsNullOrWhiteSpace(tip))
            {
                return string.Empty;
            }
            return lbName.Text + Environment.NewLine + tip;
        }

        /// <summary>
        /// Ends the exclusive chat: cuts the remote session, stops it on the server and closes the
        /// transfers.
        /// </summary>
        public void StopChat()
        {
            // Order: the remote session is cut, the exclusive service is stopped (only when there
            // is an apply id), the transfers are closed without asking, and the record is marked
            // ended.
            UserChatRecord record = UserChatRecord;
            MessageCenterService.RemoteDisConnect(record.ToUserId);
            if (!string.IsNullOrEmpty(record.ApplyId))
            {
                TextCustomerSrv.StopExclusiveService(record.ApplyId, ChatConst.CurrentUser.AccessToken);
            }
            StopTransmission();
            record.ChatStatus = TextServiceStatus.End;
        }

        /// <summary>
        /// The chat goes on with another receiver (the customer's new consultant).
        /// </summary>
        public void ChangeChatUser(string toUserId, bool isVirtualAccount)
        {
            // The record is moved to the new receiver with a fresh 32-hex-digit apply id and
            // status Apply.
            UserChatRecord record = UserChatRecord;
            record.ChangeToUserId(toUserId, isVirtualAccount);
            record.ApplyId = Guid.NewGuid().ToString("N");
            record.ChatStatus = TextServiceStatus.Apply;
            if (!isVirtualAccount)
            {
                // Blocks the calling thread for up to 5 seconds waiting for the receiver's info.
                // When it has not finished in time or returned no data, a UserInfo carrying only
                // the id is used. Virtual accounts keep their receiver info as it is.
                var task = new UserService().GetUserInfo(ChatConst.CurrentUser.AccessToken, toUserId);
                task.Wait(5000);
                record.ReceiverInfo = task.Status == TaskStatus.RanToCompletion && task.Result != null && task.Result.Data != null
                    ? task.Result.Data : new UserInfo { UserId = toUserId };
            }
            // Hiding the robot parts raises ListBorderShowEvent, so the list column comes back.
            ShowRobotParts(false);
            DisplaySystemMessage(TryFindResource("OwnerServiceStaffChangeTip") as string);
        }

        /// <summary>
        /// The staff member asks to chat with the customer of an issue (exclusive service).
        /// </summary>
        public void StaffApply()
        {
            // An existing apply id is kept. A new one is made only when there is none.
            UserChatRecord record = UserChatRecord;
            if (string.IsNullOrEmpty(record.ApplyId))
            {
                record.ApplyId = Guid.NewGuid().ToString("N");
            }
            record.IsChatByStaff = true;
            string token = ChatConst.CurrentUser.AccessToken;
            // The request runs asynchronously. DisplaySystemMessage marshals to the UI thread, so
            // its handlers can call it whatever thread they run on.
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(TextCustomerSrv.ApplyExclusiveService(record.ToUserId, record.ApplyId, record.ProductCode, record.FromUserId, token,
                    Environment.MachineName, string.Empty, string.Empty, record.ServiceRegion, record.MachineRegion, record.IssueId))
                .UseResponseHander(res =>
                {
                    // Anything other than code 200, including no response, counts as failure and
                    // leaves the status unchanged.
                    if (res == null || res.Code != Constants.STR_200)
                    {
                        LogHelper.ExceptionLog("Chat", record.ApplyId + " staff apply exclusive chat fail.", res == null ? null : res.ErrMsg);
                        DisplaySystemMessage(TryFindResource("StaffApplyFail") as string);
                        return;
                    }
                    // The returned data becomes the record's IM record id. Empty data keeps the
                    // old one.
                    if (!string.IsNullOrEmpty(res.Data))
                    {
                        record.ImRecordId = res.Data;
                    }
                    record.ChatStatus = TextServiceStatus.Apply;
                    DisplaySystemMessage(TryFindResource("StaffApplySent") as string);
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog("Chat", record.ApplyId + " staff apply exclusive chat error.", response.ErrorException);
                    DisplaySystemMessage(TryFindResource("StaffApplyFail") as string);
                })
                .Execute();
        }

        /// <summary>
        /// The header is refreshed so the Online and Offline text follows the new language
        /// resources.
        /// </summary>
        public void ReloadMultiLanguage()
        {
            ShowHeader();
            tabManager.ReloadMultiLanguage();
        }

        #endregion
    }
}
