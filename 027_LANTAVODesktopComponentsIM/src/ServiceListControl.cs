using LANTAVO.Common;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService.Account;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// What TextServiceListControl and WebServiceListControl share, after ChatListControl: a list of
    /// text chat records on the left, the chat control of the selected one on the right. A message
    /// for a chat that is not shown is kept on its record and announced with UnreadMessage.
    /// </summary>
    public abstract class ServiceListControl<TChat> : UserControl where TChat : UserControl
    {
        /// <summary>
        /// The chat controls, by receiver id (created when a chat is first shown).
        /// </summary>
        public ConcurrentDictionary<string, TChat> _cacheSingleChatCol = new ConcurrentDictionary<string, TChat>();

        /// <summary>
        /// The chat records, by receiver id.
        /// </summary>
        protected readonly ConcurrentDictionary<string, TextChatRecord> _currentUserChatList = new ConcurrentDictionary<string, TextChatRecord>();

        private readonly ObservableCollection<ListBoxItem> _dataSource = new ObservableCollection<ListBoxItem>();
        private readonly ListBox _chatListBox = new ListBox { BorderThickness = new Thickness(0) };
        private readonly Grid _chatPanel = new Grid();
        private TChat _currentChatControl;

        protected ServiceListControl(IMessageCenterService messageCenterService, Window parentWindow)
        {
            MessageCenterService = messageCenterService;
            ParentWindow = parentWindow;
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var border = new Border { BorderBrush = System.Windows.Media.Brushes.LightGray, BorderThickness = new Thickness(0, 0, 1, 0), Child = _chatListBox };
            Grid.SetColumn(_chatPanel, 1);
            grid.Children.Add(border);
            grid.Children.Add(_chatPanel);
            Content = grid;
            _chatListBox.ItemsSource = _dataSource;
            _chatListBox.SelectionChanged += ChatListBox_SelectionChanged;
        }

        public IMessageCenterService MessageCenterService { get; private set; }

        public Window ParentWindow { get; private set; }

        /// <summary>
        /// A chat got a message (or was taken up): listeners count or clear its unread messages.
        /// </summary>
        public event EventHandler<WaitingTakeOverArgs> UnreadMessage;

        /// <summary>
        /// A chat was opened or closed: listeners close its notice.
        /// </summary>
        public event EventHandler<WaitingTakeOverArgs> RequestProcessed;

        protected abstract TChat CreateChatControl(TextChatRecord record);

        protected abstract void ShowMessage(TChat control, DisplayMessageModel model);

        protected abstract void ShowMessages(TChat control, TextChatRecord record);

        protected abstract string GetCloseTip(TChat control);

        protected abstract void CloseChat(TChat control);

        protected abstract void SetNotTipClose(TChat control, bool value);

        protected abstract void ScreenShot(TChat control);

        protected abstract ChatRichTextBox GetInput(TChat control);

        /// <summary>
        /// Adds the record's row (or brings the existing one up) and selects it when asked.
        /// </summary>
        public void CreateChatRecord(TextChatRecord record, bool isSelect)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }
            TextChatRecord chat = _currentUserChatList.GetOrAdd(record.ToUserId, record);
            ListBoxItem item = FindItem(chat.ToUserId);
            if (item == null)
            {
                chat.IsCreateListItem = true;
                item = new ListBoxItem { FocusVisualStyle = null, Content = new UserRecordControl(chat, chat.ReceiverInfo == null) };
                _dataSource.Insert(0, item);
            }
            if (isSelect)
            {
                _chatListBox.SelectedItem = item;
            }
        }

        /// <summary>
        /// The record of this receiver, made (as a virtual desk's chat, with this apply id) when
        /// there is none yet.
        /// </summary>
        protected TextChatRecord CreateOrGetChatRecord(string toUserId, string applyId)
        {
            TextChatRecord chat = _currentUserChatList.GetOrAdd(toUserId, id => new TextChatRecord(ChatConst.CurrentUser.UserId, id, false)
            {
                ReceiverInfo = new UserInfo { UserId = id, Name = id }
            });
            if (!string.IsNullOrEmpty(applyId))
            {
                chat.ApplyId = applyId;
            }
            return chat;
        }

        /// <summary>
        /// Shows the message in the chat when it is the one shown, else keeps it on the record.
        /// </summary>
        protected void ShowMessageCore(TextChatRecord chat, DisplayMessageModel model)
        {
            TChat control = _currentChatControl;
            TChat chatControl;
            if (control != null && _cacheSingleChatCol.TryGetValue(chat.ToUserId, out chatControl) && chatControl == control)
            {
                ShowMessage(control, model);
            }
            else if (!chat.PutUnreadMessage(model))
            {
                return;
            }
            var handler = UnreadMessage;
            if (handler != null)
            {
                handler(this, new WaitingTakeOverArgs(chat));
            }
        }

        protected TChat SelectChat(TextChatRecord record)
        {
            CreateChatRecord(record, true);
            TChat control;
            _cacheSingleChatCol.TryGetValue(record.ToUserId, out control);
            return control;
        }

        private void ChatListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = _chatListBox.SelectedItem as ListBoxItem;
            UserRecordControl row = item == null ? null : item.Content as UserRecordControl;
            if (row == null)
            {
                return;
            }
            TextChatRecord record = (TextChatRecord)row.ToUserRecord;
            TChat control = _cacheSingleChatCol.GetOrAdd(record.ToUserId, id => CreateChatControl(record));
            ShowMessages(control, record);
            TChat old = _currentChatControl;
            if (old != null && old != control)
            {
                foreach (var r in _currentUserChatList.Values)
                {
                    r.IsCurrentChat = false;
                }
            }
            record.IsCurrentChat = true;
            _chatPanel.Children.Clear();
            _chatPanel.Children.Add(control);
            _currentChatControl = control;
            var handler = RequestProcessed;
            if (handler != null)
            {
                handler(this, new WaitingTakeOverArgs(record));
            }
        }

        /// <summary>
        /// Removes a chat (its row, record and control).
        /// </summary>
        protected void RemoveChat(string toUserId)
        {
            TextChatRecord record;
            TChat control;
            ListBoxItem item = FindItem(toUserId);
            if (item != null)
            {
                ((UserRecordControl)item.Content).DisposeEvents();
                _dataSource.Remove(item);
            }
            if (_cacheSingleChatCol.TryRemove(toUserId, out control) && control == _currentChatControl)
            {
                _chatPanel.Children.Clear();
                _currentChatControl = null;
            }
            if (_currentUserChatList.TryRemove(toUserId, out record))
            {
                record.StopTimer();
                record.Dispose();
                var handler = RequestProcessed;
                if (handler != null)
                {
                    handler(this, new WaitingTakeOverArgs(record));
                }
            }
        }

        private ListBoxItem FindItem(string toUserId)
        {
            return _dataSource.FirstOrDefault(i =>
            {
                UserRecordControl row = i.Content as UserRecordControl;
                return row != null && row.ToUserRecord.ToUserId == toUserId;
            });
        }

        /// <summary>
        /// Selects the chat with this receiver, if there is one.
        /// </summary>
        public bool TrySelectedChat(string userId)
        {
            ListBoxItem item = FindItem(userId);
            if (item == null)
            {
                return false;
            }
            _chatListBox.SelectedItem = item;
            return true;
        }

        public void SetIsNotTipClose(bool value)
        {
            foreach (var control in _cacheSingleChatCol.Values)
            {
                SetNotTipClose(control, value);
            }
        }

        /// <summary>
        /// What closing the window would break, chat by chat.
        /// </summary>
        public string GetCloseWindowTipMessage()
        {
            var sb = new StringBuilder();
            foreach (var control in _cacheSingleChatCol.Values)
            {
                string tip = GetCloseTip(control);
                if (!string.IsNullOrWhiteSpace(tip))
                {
                    sb.Append(tip);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The window closes: every chat is ended on the server.
        /// </summary>
        public void CloseStaffChat()
        {
            foreach (var control in _cacheSingleChatCol.Values)
            {
                try
                {
                    CloseChat(control);
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog("Chat", "close staff chat error.", ex);
                }
            }
        }

        public void PrintScreen()
        {
            TChat control = _currentChatControl;
            if (control != null)
            {
                ScreenShot(control);
            }
        }

        /// <summary>
        /// Pastes a shared knowledge link into the shown chat's input.
        /// </summary>
        public void PasteKBShareLink(string kBShareLink)
        {
            TChat control = _currentChatControl;
            if (control != null)
            {
                GetInput(control).InsertText(kBShareLink);
                Clipboard.Clear();
            }
        }
    }
}
