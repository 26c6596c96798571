/*
 * Maintains the chat partner list and chat panel of an instant-messaging window, with one
 * UserChatRecord per partner user id in _currentUserChatList and one lazily created
 * SingleChatControl per id in _cacheSingleChatCol. Message-center events are filtered, marshalled
 * onto the Dispatcher and mapped to a record by CreateOrGetChatRecord. ShowMessageCore then routes
 * each one into the open chat or the record's unread queue. The list shows DataSource, newest
 * first, but search and two placeholder lists can swap ItemsSource. The public constructor wires
 * the service before InitData, which adds default chats, loads server lists and fetches unread
 * messages. Remote and voice prompts auto-close after 60 seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.IM.Utils;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class ChatListControl : UserControl
    {
        /// <summary>
        /// Startup parameters from the host window. SelectSingleChatCore runs its one-shot actions:
        /// a document file, an audio invite or a robot question. After the file or audio action it
        /// sets this field to null, which also ends the contact-client overrides it applies on
        /// every selection.
        /// </summary>
        private ParamsContext _paramsContext;
        private UserSession _userSession;
        /// <summary>
        /// The staff partner handed in through the startup context. For non-CN customers,
        /// FilterMessage accepts messages only from its ToUserId. CreateDefaultChat lists and
        /// selects it first, and ChangeStaffChat replaces it when the customer's staff changes.
        /// </summary>
        private UserChatRecord _staffChatRecord;
        /// <summary>
        /// The chat control currently hosted in chatPanel, or null. ShowMessageCore compares its
        /// UserChatRecord by reference to decide whether a message is shown or queued as unread. A
        /// search with no hits sets it to null. Clicking the already selected item reopens a chat
        /// only while it is null.
        /// </summary>
        private SingleChatControl _currentChatControl;
        /// <summary>
        /// The last real list selection. ResetSearch restores it when the list is swapped back from
        /// search results, and CheckNoRecordItem clears it when the list becomes empty.
        /// </summary>
        private object _selectedChatListItem;
        private IMessageCenterService _messageCenterService;

        /// <summary>
        /// Called with a null class name, so it matches a top-level window by its exact title alone
        /// and returns IntPtr.Zero when no such window exists.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        private extern static IntPtr FindWindow(string lpClassName, string lpWindowName); // lpClassName为窗体类名， lpWindowName为窗体标题名

        /// <summary>
        /// The Win32 close message; posting it to a dialog closes the dialog as if the user had
        /// closed the window.
        /// </summary>
        public const int WM_CLOSE = 0x10;

        /// <summary>
        /// PostMessage only queues the message and returns, so the timer's pool thread never waits
        /// on the dialog's UI thread.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]

        public extern static int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Auto-close timer for the remote-control prompt. StartTimer replaces it for every prompt,
        /// and the prompt handler disables it once the user answers.
        /// </summary>
        System.Timers.Timer timer = null;

        /// <summary>
        /// Auto-close timer for the voice-call prompt, handled the same way through StartAudioTimer
        /// and audioTimer_Elapsed.
        /// </summary>
        System.Timers.Timer audioTimer = null;

        

        /// <summary>
        /// 获取当前聊天列表
        /// </summary>
        private ConcurrentDictionary<string, UserChatRecord> _currentUserChatList = new ConcurrentDictionary<string, UserChatRecord>();
        /// <summary>
        /// 获取缓存的聊天控件列表
        /// </summary>
        private ConcurrentDictionary<string, SingleChatControl> _cacheSingleChatCol = new ConcurrentDictionary<string, SingleChatControl>();

        /// <summary>
        /// Both are recreated and re-read on every CheckCode call, so a change to the shell
        /// configuration applies to the next unattended request.
        /// </summary>
        private IShellConfigService _shellConfigService;
        private ShellConfig _config;

        /// <summary>
        /// Static, so every ChatListControl instance shares this one lock around
        /// CreateChatListItem's list edits.
        /// </summary>
        public static object obj = new object();

        /// <summary>
        /// Lazily created service; the getter builds it on first use. TextCustomerSrv and UserSrv
        /// below follow the same pattern.
        /// </summary>
        private IMessageRecordService MessageRecordSrv
        {
            get
            {
                if (_messageRecordSrv == null)
                {
                    _messageRecordSrv = new MessageRecordService();
                }
                return _messageRecordSrv;
            }
        }

        private ITextCustomerService TextCustomerSrv
        {
            get
            {
                if (_textCustomerSrv == null)
                {
                    _textCustomerSrv = new TextCustomerService();
                }
                return _textCustomerSrv;
            }
        }

        private IUserService UserSrv
        {
            get
            {
                if (_userSrv == null)
                {
                    _userSrv = new UserService();
                }
                return _userSrv;
            }
        }
        /// <summary>
        /// 是否首次自动获取未读消息
        /// </summary>
        private bool _needInitUnreadMessage = true;
        /// <summary>
        /// Shared setup for the public constructor: it stores the window and context, takes the
        /// staff record from the context and binds the list to DataSource. A missing current user
        /// id is fatal, because every record is keyed by user ids. The LoginMsg resource is shown
        /// and the process is killed.
        /// </summary>
        private ChatListControl(Window parentWindow, ParamsContext paramsContext)
        {
            InitializeComponent();
            ParentWindow = parentWindow;
            _paramsContext = paramsContext;
            if (_paramsContext != null)
            {
                _staffChatRecord = _paramsContext.StaffRecord;
            }

            if (string.IsNullOrEmpty(ChatConst.CurrentUser.UserId))
            {
                ScpMessageBox.Show(TryFindResource("LoginMsg") as string, MessageBoxImage.Error);
                Process.GetCurrentProcess().Kill();
                return;
            }

            _userSession = ChatConst.CurrentUser;
            chatListBox.ItemsSource = DataSource;
        }

        /// <summary>
        /// Order matters here. The setter subscribes the service events first. SelectionChanged is
        /// attached next, so the default chat selected in InitData opens at once. InitData then
        /// reads MessageCenterService.IsOnline, which would throw on a null service.
        /// checkNewRobotService runs last and resets the list-pane visibility that InitData may
        /// have changed.
        /// </summary>
        public ChatListControl(IMessageCenterService messageCenterService, Window parentWindow, ParamsContext paramsContext)
            : this(parentWindow, paramsContext)
        {
            MessageCenterService = messageCenterService;
            chatListBox.SelectionChanged += ChatListBox_SelectionChanged;
            MessageCenterService.StatusOnLine += MessageCenterService_StatusOnLine;
            MessageCenterService.StatusOffLine += MessageCenterService_StatusOffLine;
            //创建默认聊天
            InitData();
            //AI机器人开关
            checkNewRobotService();

        }

        /// <summary>
        /// Assigning the service subscribes all of this control's display, status, confirmation,
        /// filter and connection-limit handlers to it. The public constructor assigns it once.
        /// </summary>
        public IMessageCenterService MessageCenterService
        {
            get
            {
                return _messageCenterService;
            }
            set
            {
                _messageCenterService = value;
                _messageCenterService.MessageDisplayed += _messageCenterService_MessageDisplayed;

                _messageCenterService.ReceiptMessageDisplayed += _messageCenterService_ReceiptMessageDisplayed;

                _messageCenterService.StatusMessageReceived += messageCenterService_StatusMessageReceived;

                _messageCenterService.TextServiceMessageDisplayed += _messageCenterService_TextServiceMessageDisplayed;
                // Runs the remote-control confirmation synchronously on the UI thread through
                // Dispatcher.Invoke, so the raising thread waits until Confirmed is set. Requests
                // for another owner return untouched. Unattended (IsNobody) requests are decided
                // by CheckCode with no prompt, and hidden requests return untouched. The rest show
                // a modal Yes/No box that can carry a custom content element.
                _messageCenterService.RemoteConfirmRequest += (oo, ee) =>
                {
                    // The action's parameter ev is the same ConfirmRequestEventArgs passed as the
                    // second Invoke argument, so ev and ee name one object.
                    this.Dispatcher.Invoke(new Action<ConfirmRequestEventArgs>((ev) =>
                    {
                        // The Dispatcher and ParentWindow are handed back before any check, so the
                        // requester receives them even when the request belongs to another owner.
                        ee.Dispatcher = this.Dispatcher;
                        ee.ParentWindow = ParentWindow;
                        if (!ee.IsOwner)
                        {
                            return;
                        }
                        // No one is at the machine: the request is accepted only when the supplied
                        // remote code matches the configured one, and no dialog is shown.
                        if (ee.IsNobody)
                        {
                            if (CheckCode(ee.RemoteCode))
                            {
                                ee.Confirmed = true;
                            }
                            else
                            {
                                ee.Confirmed = false;
                            }
                            return;
                        }
                        if (!ee.IsShow)
                        {
                            return;
                        }
                        UIElement uc = null;
                        if (ee.UserControlCreater != null)
                        {
                            uc = ee.UserControlCreater();
                        }
                        // The timer must start before Show, because Show blocks until the dialog
                        // closes. If 60 seconds pass first, timer_Elapsed posts WM_CLOSE to the
                        // dialog. Any result from Show other than Yes then sets Confirmed to
                        // false.
                        StartTimer();
                        if (ScpMessageBox.Show(ev.Message, ev.Title, ScpMessageButtonType.YesNo, MessageBoxImage.Question, uc, true) == MessageBoxResult.Yes)
                        {

                            ee.Confirmed = true;
                        }
                        else
                        {
                            ee.Confirmed = false;
                        }

                        // Stops the pending auto-close once an answer exists, so a later elapse
                        // cannot close a newer dialog with the same title.
                        timer.Enabled = false;
                    }), ee);
                };
                // Voice-call confirmation follows the same flow as the remote-control prompt,
                // except it has no unattended branch. A shown request always waits for the user's
                // answer or the 60-second auto-close.
                _messageCenterService.AudioConfirmRequest += (oo, ee) =>
                {
                    this.Dispatcher.Invoke(new Action<ConfirmRequestEventArgs>((ev) =>
                    {
                        ee.Dispatcher = this.Dispatcher;
                        ee.ParentWindow = ParentWindow;
                        if (!ee.IsOwner)
                        {
                            return;
                        }
                        if (!ee.IsShow)
                        {
                            return;
                        }
                        UIElement uc = null;
                        if (ee.UserControlCreater != null)
                        {
                            uc = ee.UserControlCreater();
                        }
                        StartAudioTimer();
                        if (ScpMessageBox.Show(ev.Message, ev.Title, ScpMessageButtonType.YesNo, MessageBoxImage.Question, uc, true) == MessageBoxResult.Yes)
                        {
                            ee.Confirmed = true;
                        }
                        else
                        {
                            ee.Confirmed = false;
                        }

                        audioTimer.Enabled = false;
                    }), ee);
                };


                // Cancels filtered messages before the message center handles them. FilterMessage
                // also marks them FilterRead on the server.
                _messageCenterService.BeforeHandle += (ss, ee) =>
                {
                    if (FilterMessage(ee.Message))
                    {
                        ee.IsCancel = true;
                    }
                };

                // Raised when the message center cannot connect; the handler reports the server
                // host and port to the user.
                _messageCenterService.ConnectionLimit += _messageCenterService_ConnectionLimit;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, which is
        /// why closing goes through FindWindow and PostMessage rather than WPF objects. An interval
        /// of 60 * 1000 ms is 60 seconds.
        /// </summary>
        private void StartTimer()
        {
            timer = new System.Timers.Timer();             
            //设置计时器的循环间隔时间(单位为毫秒) ，60秒后关闭弹框
            timer.Interval = 60*1000;       
            //启用计时器
            timer.Elapsed += timer_Elapsed;
          
            timer.Enabled = true;
        }

        /// <summary>
        /// Disabling the sender makes each prompt timer fire at most once, even though
        /// System.Timers.Timer repeats by default.
        /// </summary>
        private void timer_Elapsed(object sender, EventArgs e)
        {        
            //过时设备是只关闭弹框
            KillMessageBox();
            ((System.Timers.Timer)sender).Enabled = false;
        }

        /// <summary>
        /// Finds the remote-request dialog by its literal window title and posts WM_CLOSE. If the
        /// user already answered and the window is gone, FindWindow returns IntPtr.Zero and nothing
        /// is sent.
        /// </summary>
        private void KillMessageBox()
        {
            IntPtr ptr = FindWindow(null, "远程请求");
            if (ptr != IntPtr.Zero)
            {
               
                PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);             
            }
        }

      
        /// <summary>
        /// Same as StartTimer for the voice-call prompt: each prompt gets a fresh 60-second timer,
        /// stored in audioTimer.
        /// </summary>
        private void StartAudioTimer()
        {
            audioTimer = new System.Timers.Timer();
            //设置计时器的循环间隔时间(单位为毫秒) ，60秒后关闭弹框
            audioTimer.Interval = 60 * 1000;
            //启用计时器
            audioTimer.Elapsed += audioTimer_Elapsed;

            audioTimer.Enabled = true;
        }

        /// <summary>
        /// Fires once for the voice-call prompt, then disables itself.
        /// </summary>
        private void audioTimer_Elapsed(object sender, EventArgs e)
        {
            //过时设备是只关闭弹框
            KillAudioMessageBox();
            ((System.Timers.Timer)sender).Enabled = false;
        }

        /// <summary>
        /// Closes the voice-call dialog by its own literal title, which differs from the
        /// remote-request title, so each timer reaches only its own prompt.
        /// </summary>
        private void KillAudioMessageBox()
        {
            IntPtr ptr = FindWindow(null, "请求语音通话");
            if (ptr != IntPtr.Zero)
            {
                PostMessage(ptr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                
            }
        }
        /// <summary>
        /// Decides unattended remote requests. Returns true only when four conditions hold: the
        /// shell config can be read, the code is non-null, IsNoBody is enabled, and the code equals
        /// RemoteCode exactly (ordinal and case-sensitive). Example: IsNoBody false with a matching
        /// code gives false. IsNoBody true with a code that differs only in letter case also gives
        /// false.
        /// </summary>
        private bool CheckCode(string code)
        {
            _shellConfigService = new ShellConfigService();
            _config = _shellConfigService.Read();
            if (_config == null)
            {
                return false;
            }
            if (code == null)
            {
                return false;
            }
            if (_config.IsNoBody == false)
            {
                return false;
            }
            if (code == _config.RemoteCode)
            {
                return true;
            }
            return false;
        }

        private IMessageRecordService _messageRecordSrv;
        private ITextCustomerService _textCustomerSrv;
        private IUserService _userSrv;
        /// <summary>
        /// 父级窗体对象
        /// </summary>
        public Window ParentWindow { set; get; }
        /// <summary>
        /// Master list of every chat item, newest at index 0. The ListBox may be showing a search
        /// result or a placeholder list instead, but all inserts and removals go to this
        /// collection.
        /// </summary>
        private ObservableCollection<ListBoxItem> _dataSource;
        /// <summary>
        /// 数据源
        /// </summary>
        private ObservableCollection<ListBoxItem> DataSource
        {
            get
            {
                if (_dataSource == null)
                {
                    _dataSource = new ObservableCollection<ListBoxItem>();
                }
                return _dataSource;
            }
        }

        /// <summary>
        /// One-item placeholder list shown when there are no chats. The getter builds it lazily
        /// with the current NoRecord text. ReloadMultiLanguage sets the field to null so the next
        /// read rebuilds it in the new language. ChatListBox_SelectionChanged compares ItemsSource
        /// against it by reference to ignore clicks on the placeholder.
        /// </summary>
        private List<ListBoxItem> _emptyDataSource;
        /// <summary>
        /// 空数据源
        /// </summary>
        private List<ListBoxItem> EmptyDataSource
        {
            get
            {
                if (_emptyDataSource == null)
                {
                    _emptyDataSource = new List<ListBoxItem>(1);
                    TextBlock tb = new TextBlock();
                    tb.Text = TryFindResource("NoRecord") as string;
                    ListBoxItem lbi = new ListBoxItem()
                    {
                        FocusVisualStyle = null,
                        Content = tb,
                    };
                    _emptyDataSource.Add(lbi);
                }
                return _emptyDataSource;
            }
        }

        /// <summary>
        /// Placeholder shown when a search finds nothing. It is built and refreshed the same way as
        /// EmptyDataSource, using the NoFoundRecord text.
        /// </summary>
        private List<ListBoxItem> _noFoundDataSource;
        /// <summary>
        /// 未找到数据来源
        /// </summary>
        private List<ListBoxItem> NoFoundDataSource
        {
            get
            {
                if (_noFoundDataSource == null)
                {
                    _noFoundDataSource = new List<ListBoxItem>(1);
                    TextBlock tb = new TextBlock();
                    tb.Text = TryFindResource("NoFoundRecord") as string;
                    ListBoxItem lbi = new ListBoxItem()
                    {
                        FocusVisualStyle = null,
                        Content = tb,
                    };
                    _noFoundDataSource.Add(lbi);
                }
                return _noFoundDataSource;
            }
        }

        /// <summary>
        /// Set when a takeover message for a staff-started chat must be sent while the message
        /// center is offline. The StatusOnLine handler sends it once the connection is up and
        /// clears the flag.
        /// </summary>
        private bool _isSendTakeOver;

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData()
        {
            // Nothing can be loaded without a session. The default chats are created first.
            // CN-area staff then load recent partners, other staff load their held customers, and
            // customers load no list. GetHoldCustomer clears DataSource before loading. Every role
            // may then fetch unread messages.
            if (_userSession == null)
            {
                return;
            }
            //创建默认会话
            CreateDefaultChat();

            //是否是工程师
            if (ChatConst.CurrentUserIsStaff)
            {
                //中国区请求工程师会话数据
                if (ChatConst.CurrentUser.IsCNArea)
                {
                    InitUserRecord();
                }
                //工程师请求自己含有的会话列表
                else
                {
                    GetHoldCustomer();
                }
            }
            //出客户端外工程师自动获取未读消息
            CheckNeedInitUnreadMessage();
        }

        /// <summary>
        /// 设置有未聊完的聊天i
        /// </summary>
        public void SetIsNotTipClose(bool value)
        {
            // Only chat controls already in the cache receive the flag; controls created later by
            // GetSingleChat keep their own default.
            foreach (var item in _cacheSingleChatCol.Values)
            {
                item.IsNotTipClose = value;
            }
        }

        /// <summary>
        /// 尝试获取聊天给谁
        /// </summary>
        public bool TryGetCurrentUserChatRecord(out UserChatRecord userChatRecord)
        {
            // Returns false when nothing is selected or the control has no record. It also returns
            // false when the selection is a placeholder item, whose content is a TextBlock rather
            // than a UserRecordControl.
            userChatRecord = null;
            ListBoxItem ls = chatListBox.SelectedItem as ListBoxItem;
            if (ls == null)
            {
                return false;
            }
            UserRecordControl c = ls.Content as UserRecordControl;
            if (c == null)
            {
                return false;
            }
            if ((userChatRecord = c.ToUserRecord) == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 通过聊天对象ID尝试选择聊天对象
        /// </summary>
        /// <param name="userId">聊天对象Id</param>
        /// <returns>是否选中</returns>
        public bool TrySelectedChat(string userId)
        {
            //聊天列表数据源
            var dataSource = DataSource;
            // An empty list returns before the search box is touched.
            if (dataSource.Count == 0)
            {
                return false;
            }
            //清空搜索内容
            ResetSearch(true);
            // Linear scan of the full list by ToUserId. The first match is selected, which raises
            // SelectionChanged and opens its chat through SelectSingleChatCore.
            for (int i = 0; i < dataSource.Count; i++)
            {
                //聊天列表对象
                var item = dataSource[i];
                //聊天对象控件
                UserRecordControl urCtrol = item.Content as UserRecordControl;
                if (urCtrol != null)
                {
                    //聊天对象模型
                    var record = urCtrol.ToUserRecord;
                    if (record != null && record.ToUserId == userId)
                    {
                        chatListBox.SelectedItem = item;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clearing the text raises TextChanged and so starts the search timer. Focus moves to the
        /// list only when the search box itself had focus.
        /// </summary>
        private void ClearSearchText()
        {
            txtSearch.Text = string.Empty;
            if (txtSearch.IsFocused)
            {
                chatListBox.Focus();
            }
        }

        /// <summary>
        /// Puts the ListBox back on the full DataSource and restores the remembered selection, or
        /// shows the empty placeholder when there are no chats. Pass false when the text is already
        /// blank, as SearchTimer_Tick does, to avoid raising another TextChanged.
        /// </summary>
        private void ResetSearch(bool clearText = true)
        {
            if (clearText)
            {
                ClearSearchText();
            }
            ICollection<ListBoxItem> ds = DataSource;
            if (ds.Count == 0)
            {
                ds = EmptyDataSource;
                //清除搜索，置空数据源
                chatListBox.ItemsSource = ds;
                return;
            }
            //恢复显示源
            chatListBox.ItemsSource = ds;
            chatListBox.SelectedItem = _selectedChatListItem;
        }

        /// <summary>
        /// 未读消息
        /// </summary>
        public event EventHandler<WaitingTakeOverArgs> UnreadMessage;

        /// <summary>
        /// タイマー用のイベント
        /// </summary>
        public event EventHandler<WaitingTakeOverArgs> RequestProcessed;

        /// <summary>
        /// 检查是否要更新未读消息
        /// </summary>
        private void CheckNeedInitUnreadMessage()
        {
            //判断消息中心是否在线&&需要初始化未读消息
            if (MessageCenterService.IsOnline && _needInitUnreadMessage)
            {
                // Runs only while connected and still marked as needing the first fetch. Otherwise
                // the StatusOnLine handler does the fetch when the connection comes up.
                InitUnreadMessage();
            }
        }
        /// <summary>
        /// 消息中心服务下线
        /// </summary>
        private void MessageCenterService_StatusOffLine(object sender, EventArgs e)
        {
            //重置成需要更新查询消息
            _needInitUnreadMessage = true;
        }

        /// <summary>
        /// 消息中心服务上线
        /// </summary>
        private void MessageCenterService_StatusOnLine(object sender, EventArgs e)
        {
            // Invoke blocks this event's thread while a pending takeover message is sent for the
            // selected staff-started chat. That message was deferred by the Waiting handler while
            // offline. Afterwards the flag is cleared and unread messages are fetched, which
            // happens on every online event.
            this.Dispatcher.Invoke(new Action(() =>
            {
                UserChatRecord chat;
                //判断是否有会话，判断是否需要发送上线接管消息
                if (TryGetCurrentUserChatRecord(out chat)
                    && chat.IsChatByStaff
                    && _isSendTakeOver)
                {
                    // Cleared before sending, so a second online event cannot send the same
                    // takeover message again.
                    _isSendTakeOver = false;
                    CreateTakeOverChatMessage(TryFindResource("CustomerAgreeChat") as string, chat);
                }
            }));
            //重置成不需要更新查询消息
            _needInitUnreadMessage = false;
            //执行查询消息
            InitUnreadMessage();
        }

        /// <summary>
        /// Builds the connection error from three resource fragments around the server host and
        /// port: part1 + host + part2 + port + part3. It goes into the selected chat as a system
        /// line if that partner's control is cached, and into a message box otherwise.
        /// </summary>
        private void _messageCenterService_ConnectionLimit(object sender, EventArgs e)
        {
            var openfireServer = MessageConst.OpenfireServerInfo;
            StringBuilder sbMsg = new StringBuilder(TryFindResource("NotConnectOpenfireError1") as string);
            sbMsg.Append(openfireServer.Host);
            sbMsg.Append(TryFindResource("NotConnectOpenfireError2") as string);
            sbMsg.Append(openfireServer.Port);
            sbMsg.Append(TryFindResource("NotConnectOpenfireError3") as string);
            this.Dispatcher.Invoke(new Action(() =>
            {
                UserChatRecord chat;
                if (!TryGetCurrentUserChatRecord(out chat))
                {
                    ScpMessageBox.Show(sbMsg.ToString(), MessageBoxImage.Information);
                    return;
                }
                SingleChatControl c;
                // A partner that is selected but whose chat was never opened has no cached
                // control, so the message box is used.
                if (!_cacheSingleChatCol.TryGetValue(chat.ToUserId, out c))
                {
                    ScpMessageBox.Show(sbMsg.ToString(), MessageBoxImage.Information);
                    return;
                }
                c.DisplaySystemMessage(sbMsg.ToString());
            }));
        }

        /// <summary>
        /// Handles the text-service commands Apply, ApproveTransfer, Takeover and Waiting for the
        /// sender's record; other message types are ignored. Unlike the other display handlers it
        /// uses BeginInvoke, so the event thread does not wait. Outside the CN area the record gets
        /// a list item and the message is shown. Inside it, needCreateListItem is false, so the
        /// record is only updated, with ChatSource NONE, and nothing is displayed.
        /// </summary>
        private void _messageCenterService_TextServiceMessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            MessageBase mb = e.Message;
            TextServiceMessage msgTxt = mb as TextServiceMessage;
            if (msgTxt != null)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (FilterMessage(msgTxt))
                    {
                        return;
                    }

                    //中国区闪烁桌面图标
                    bool isCNArea = ChatConst.CurrentUser.IsCNArea;
                    // Taskbar flashing applies only outside the CN area.
                    if (!isCNArea)
                    {
                        FlashTaskBar();
                    }
                    //消息类容获取类型
                    ESMessageType esMessageType = e.ESMessageType;
                    // Transfer approved: the sender's record takes SessionId as its apply id.
                    // WriteTakeOver asks the server to start the exclusive service, and its reply
                    // later fills ImRecordId. Product and region fields are copied as sent, even
                    // when empty, and the status becomes Takeover.
                    if (msgTxt.TextServiceCommand == TextServiceStatus.ApproveTransfer)
                    {
                        string msgApplyId = mb.SessionId;
                        UserChatRecord chat = CreateOrGetChatRecord(_userSession.UserId, mb.FromUserId, msgApplyId, true, !isCNArea);
                        WriteTakeOver(msgApplyId, chat);
                        chat.ProductCode = mb.ProductCode;
                        chat.ProductCategory = mb.ProductCategory;
                        chat.ServiceRegion = mb.ServiceRegion;
                        chat.MachineRegion = mb.MachineRegion;
                        chat.ChatStatus = TextServiceStatus.Takeover;

                        if (!isCNArea)
                        {
                            //消息处理
                            TextMessageDisplayHandler(msgTxt, chat, esMessageType);
                            //判断用户是否在线
                            Task.Factory.StartNew(() => { chat.CheckUserStatusCore(); });
                        }
                    }
                    else if (msgTxt.TextServiceCommand == TextServiceStatus.Apply)
                    {
                        // New application: unlike the other branches, each field is copied only
                        // when non-blank, so values learned from earlier messages survive a sparse
                        // Apply message.
                        UserChatRecord chat = CreateOrGetChatRecord(_userSession.UserId, mb.FromUserId, mb.SessionId, true, !isCNArea);

                        string imRecordId = mb.ImRecordId;
                        if (!string.IsNullOrWhiteSpace(imRecordId))
                        {
                            chat.ImRecordId = imRecordId;
                        }
                        string productCode = mb.ProductCode;
                        if (!string.IsNullOrWhiteSpace(productCode))
                        {
                            chat.ProductCode = productCode;
                            chat.ProductCategory = mb.ProductCategory;
                        }
                        string serviceRegion = mb.ServiceRegion;
                        if (!string.IsNullOrWhiteSpace(serviceRegion))
                        {
                            chat.ServiceRegion = serviceRegion;
                        }
                        string machineRegion = mb.MachineRegion;
                        if (!string.IsNullOrWhiteSpace(machineRegion))
                        {
                            chat.MachineRegion = machineRegion;
                        }
                        chat.ChatStatus = TextServiceStatus.Apply;

                        if (!isCNArea)
                        {
                            //消息处理
                            TextMessageDisplayHandler(msgTxt, chat, esMessageType);
                            //判断用户是否在线
                            Task.Factory.StartNew(() => { chat.CheckUserStatusCore(); });
                        }
                    }
                    else if (msgTxt.TextServiceCommand == TextServiceStatus.Takeover)
                    {
                        // Takeover uses the message's ApplyId, falling back to SessionId when it
                        // is null. IsChatByStaff follows the message's staff-start flag.
                        UserChatRecord chat = CreateOrGetChatRecord(_userSession.UserId, mb.FromUserId, msgTxt.ApplyId == null ? mb.SessionId : msgTxt.ApplyId, true, !isCNArea);
                        chat.ProductCode = mb.ProductCode;
                        chat.ProductCategory = mb.ProductCategory;
                        chat.ServiceRegion = mb.ServiceRegion;
                        chat.MachineRegion = mb.MachineRegion;
                        chat.IsChatByStaff = mb.IsChatStartFromStaff;
                        chat.ChatStatus = TextServiceStatus.Takeover;

                        if (!isCNArea)
                        {
                            //消息处理
                            TextMessageDisplayHandler(msgTxt, chat, esMessageType);
                            //判断用户是否在线
                            Task.Factory.StartNew(() => { chat.CheckUserStatusCore(); });
                            //从工单进来自动发送工单号
                            if (mb.IsChatStartFromStaff && chat.IssueId != null && chat.IssueId != "")
                            {
                                // Chats opened from a ticket send the ticket number when the
                                // takeover arrives. IssueId is set only by CreateChatListItem or
                                // the held-customer list, so a chat without one sends nothing.
                                // Example: IssueId 123 sends the text TakeOverIssue:123.
                                chat.ImRecordId = mb.ImRecordId;
                                chat.ApplyId = msgTxt.ApplyId == null ? mb.SessionId : msgTxt.ApplyId;
                                //判断用户是否在线
                                Task.Factory.StartNew(() => { chat.CheckUserStatusCore(); });
                                SendIssueMessage("TakeOverIssue:" + chat.IssueId, chat);
                            }
                        }
                    }
                    else if (msgTxt.TextServiceCommand == TextServiceStatus.Waiting)
                    {
                        // Waiting is ignored when the record is already in Takeover, so a repeated
                        // waiting notice cannot restart the exclusive service or reset fields.
                        string msgApplyId = mb.SessionId;
                        UserChatRecord chat = CreateOrGetChatRecord(_userSession.UserId, mb.FromUserId, msgApplyId, true, !isCNArea);
                        if (chat.ChatStatus == TextServiceStatus.Takeover)
                        {
                            return;
                        }
                        WriteTakeOver(msgApplyId, chat);
                        chat.ProductCode = mb.ProductCode;
                        chat.ProductCategory = mb.ProductCategory;
                        chat.ServiceRegion = mb.ServiceRegion;
                        chat.MachineRegion = mb.MachineRegion;
                        // IsChatByStaff is forced to true here and is overwritten from the message
                        // only in the customer branch below.
                        chat.IsChatByStaff = true;
                        chat.ChatStatus = TextServiceStatus.Takeover;
                        
                        LogHelper.OperationLog("Chat", "checkCustomerHasExclusiveStaff:" + mb.ProductCode);

                        if (!isCNArea)
                        {
                            //消息处理
                            TextMessageDisplayHandler(msgTxt, chat, esMessageType);

                            //自动接管具有的专属工程师

                            if (!ChatConst.CurrentUserIsStaff && mb.IsChatStartFromStaff)
                            {
                                // A customer receiving a staff-started waiting notice takes the
                                // chat over automatically. If offline, it sets _isSendTakeOver and
                                // connects, and the StatusOnLine handler sends the takeover later.
                                // If online, it sends it now.
                                chat.IsChatByStaff = mb.IsChatStartFromStaff;
                                if (!MessageCenterService.IsOnline)
                                {
                                    _isSendTakeOver = true;
                                    UserSession userSession = ChatConst.CurrentUser;
                                    MessageCenterService.Connect(userSession, "ChatWindow", 10);
                                }
                                else
                                {
                                    // This code already runs on the Dispatcher thread through
                                    // BeginInvoke, so Invoke executes the action inline.
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        CreateTakeOverChatMessage(TryFindResource("CustomerAgreeChat") as string, chat);
                                    }));

                                }
                            }
                            //判断用户是否在线
                            Task.Factory.StartNew(() => { chat.CheckUserStatusCore(); });
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 创建自动接管的消息记录
        /// </summary>
        /// <param name="content">消息内容</param>
        /// <param name="userChatRecord">聊天对象</param>
        private void CreateTakeOverChatMessage(string content, UserChatRecord userChatRecord)
        {
            // Builds a Takeover text-service message, flagged as staff-started, for the record's
            // apply id and JIDs; customers also attach product and region fields. Outside the CN
            // area it is first shown in the chat as a sent system line. It goes out only when both
            // user ids are present; otherwise its status becomes Unarrive. The record's
            // ReceiverInfo must be non-null, because its Name is read directly.
            TextServiceMessage sendData = new TextServiceMessage(userChatRecord.ApplyId);
            sendData.ImRecordId = userChatRecord.ImRecordId;

            UserSession user = ChatConst.CurrentUser;
            bool isCNArea = user.IsCNArea;
            sendData.Content = content;
            sendData.FromUserJid = userChatRecord.FromUserJid;
            sendData.ToUserJid = userChatRecord.ToUserJid;
            sendData.ToUserName = userChatRecord.ReceiverInfo.Name;
            sendData.FromUserName = user.UserNickName;
            sendData.SourceType = SourceType.SIM;
            sendData.ChatSource = ChatSourceType.EXCLUSIVE_TEXT;
            sendData.TextServiceCommand = TextServiceStatus.Takeover;
            sendData.IsChatStartFromStaff = true;
            //客户发
            if (!ChatConst.CurrentUserIsStaff)
            {
                sendData.ProductCode = userChatRecord.ProductCode;
                sendData.ProductCategory = userChatRecord.ProductCategory;
                sendData.ServiceRegion = userChatRecord.ServiceRegion;
                sendData.MachineRegion = userChatRecord.MachineRegion;
            }


            var sendModel = new DisplayMessageModel(false, 0)
            {
                Content = content,
                DisplayType = DisplayType.Sended,
                ESMessageType = ESMessageType.Chat,
                MessageDisplayType = MessageDisplayType.System,
                SendData = sendData,
            };

            if (!isCNArea)
            {
                ShowMessageCore(userChatRecord, sendModel);
            }
            
            
            //消息基本信息判断
            if (string.IsNullOrEmpty(sendData.FromUserId) || string.IsNullOrEmpty(sendData.ToUserId))
            {
                sendData.MessageStatus = MessageStatus.Unarrive;
            }
            else
            {
                MessageCenterService.SendMessage(sendData, ESMessageType.TextService, isCNArea ? RequestType.Message : RequestType.Message, false, false);
            }
        }

        /// <summary>
        /// 创建工单的消息记录
        /// </summary>
        /// <param name="userChatRecord">聊天对象</param>
        private void SendIssueMessage(string content, UserChatRecord userChatRecord)
        {
            // Sends a plain chat message, such as the TakeOverIssue text, in the record's session.
            // Unlike CreateTakeOverChatMessage, it shows the message in every area and accepts a
            // missing ReceiverInfo. For customers it takes product code and category from the
            // logged-in user's customer info rather than from the record.
            MessageBase sendData = new MessageBase(userChatRecord.ApplyId);
            sendData.ImRecordId = userChatRecord.ImRecordId;
            sendData.Content = content;
            sendData.FromUserJid = userChatRecord.FromUserJid;
            sendData.ToUserJid = userChatRecord.ToUserJid;
            UserInfo receiverInfo = userChatRecord.ReceiverInfo;
            if (receiverInfo != null)
            {
                sendData.ToUserName = receiverInfo.Name;
            }
            UserSession user = ChatConst.CurrentUser;
            sendData.FromUserName = user.UserNickName;
            sendData.ChatSource = ChatSourceType.EXCLUSIVE_TEXT;
            sendData.SourceType = SourceType.SIM;
            //客户发
            if (!ChatConst.CurrentUserIsStaff)
            {
                // For customers, CustomerBasicInfo and its ProductInfo must be non-null, since
                // both are read directly.
                ProductInfo productInfo = user.CustomerBasicInfo.ProductInfo;
                sendData.ProductCode = productInfo.ProductCode;
                sendData.ProductCategory = productInfo.ProductCategory;
                sendData.ServiceRegion = userChatRecord.ServiceRegion;
                sendData.MachineRegion = userChatRecord.MachineRegion;
            }

            var sendModel = new DisplayMessageModel(false, 0)
            {
                Content = content,
                DisplayType = DisplayType.Sended,
                ESMessageType = ESMessageType.Chat,
                MessageDisplayType = MessageDisplayType.PlainText,
                SendData = sendData,
            };
            //将消息写入会话列表
            ShowMessageCore(userChatRecord, sendModel);
            //消息基本信息判断
            if (string.IsNullOrEmpty(sendData.FromUserId) || string.IsNullOrEmpty(sendData.ToUserId))
            {
                sendData.MessageStatus = MessageStatus.Unarrive;
            }
            else
            {
                MessageCenterService.SendMessage(sendData, ESMessageType.Chat, RequestType.Message, true, false);
            }
        }

        /// <summary>
        /// 文本消息处理逻辑
        /// </summary>
        /// <param name="message">文本消息</param>
        private void TextMessageDisplayHandler(TextServiceMessage message, UserChatRecord chat,ESMessageType esMessageType)
        {
            // Received text-service messages are always displayed as system lines, whatever the
            // command.
            var dispayModel = new DisplayMessageModel(false, 0)
            {
                SendData = message,
                Content = message.Content,
                DisplayType = DisplayType.Received,
                MessageDisplayType = MessageDisplayType.System,
                ESMessageType = esMessageType,
            };
            ShowMessageCore(chat, dispayModel);
        }

        /// <summary>
        /// 任务栏进度条上闪烁提示
        /// </summary>
        private void FlashTaskBar()
        {
            // Flashes the parent window's taskbar button through its Win32 handle. Any failure is
            // logged and swallowed so the message is still displayed.
            try
            {
                WindowFlashUtil.FlashTaskBar(new WindowInteropHelper(ParentWindow).Handle);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("ChatListControl", "flash task bar fail", ex);
            }
        }

        /// <summary>
        /// Asks the server to start exclusive service for the apply id, showing a spinner owned by
        /// the parent window. Up to three retries rebuild the request. Success requires Code equal
        /// to Constants.STR_200, and the returned Data becomes the record's ImRecordId. Empty
        /// responses and other codes are only logged. Transport errors are logged and shown in a
        /// message box on the UI thread.
        /// </summary>
        private void WriteTakeOver(string applyId, UserChatRecord chat)
        {
            Spinner spinner = new Spinner();
            spinner.Owner = ParentWindow;

            new AsyncRequestExecuter<SimpleResponse>()
                                .UseSpinner(spinner)
                                .ConfigureRequest(TextCustomerSrv.StartExclusiveService(applyId, ChatConst.CurrentUser.AccessToken))
                                .UseResponseHander(res =>
                                {
                                    if (res == null)
                                    {
                                        LogHelper.ExceptionLog("Chat", applyId + " takeOver exclusive chat fail, response is empty.", new StackTrace().ToString());
                                        return;
                                    }
                                    //状态码比对
                                    string code = res.Code;
                                    if (code != Constants.STR_200)
                                    {
                                        LogHelper.ExceptionLog("Chat", applyId + " takeOver exclusive chat fail, code is " + code, res.ErrMsg);
                                        return;
                                    }
                                    //消息处理
                                    string data = res.Data;
                                    chat.ImRecordId = data;
                                })
                                .Error(response =>
                                {
                                    StringBuilder sbLog = new StringBuilder();
                                    var ex = response.ErrorException;
                                    if (ex != null)
                                    {
                                        sbLog.AppendLine(ex.ToString());
                                    }
                                    sbLog.Append(response.Content);
                                    LogHelper.ExceptionLog("Chat", applyId + " takeOver exclusive chat error", sbLog.ToString());

                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        string errMsg;
                                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, TryFindResource("TakeOver") as string))
                                        {
                                            errMsg = TryFindResource("WriteTakeoverConnectError") as string;
                                        }
                                        ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                                    }));
                                })
                                .SetRetryHandler(3, () =>
                                {
                                    return TextCustomerSrv.StartExclusiveService(applyId, ChatConst.CurrentUser.AccessToken);
                                })
                                .Execute();
        }
        

        /// <summary>
        /// Status messages matter only for senders already in the chat dictionary. If that chat is
        /// open, the control handles the message now. Otherwise the record stores it, and
        /// SelectSingleChatCore passes it to the control through OutStatusMessage when the chat is
        /// opened.
        /// </summary>
        private void messageCenterService_StatusMessageReceived(object sender, StatusMessageEventArgs e)
        {
            StatusMessage sm = e.MsgData;
            if (sm == null)
            {
                return;
            }
            UserChatRecord chat;
            if (_currentUserChatList.TryGetValue(sm.FromUserId, out chat))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SingleChatControl sChat = _currentChatControl;
                    if (sChat != null && sChat.UserChatRecord == chat)
                    {
                        sChat.HandleStatusMessage(sm);
                    }
                    else
                    {
                        //上线通知
                        chat.PutStatusMessage(sm);
                    }
                }));
            }
        }

        /// <summary>
        /// Receipts pass only the chat-source filter, not the staff-sender filter that chat
        /// messages go through.
        /// </summary>
        private void _messageCenterService_ReceiptMessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            MessageBase mb = e.Message;
            //渠道外来消息
            if (FilterChatSourceMessage(mb))
            {
                return;
            }
            HandleReceiptMessage(mb, e.ESMessageType);
        }

        /// <summary>
        /// Shows a receipt as a received system line. In the CN area a list item is created only
        /// for exclusive-text messages; elsewhere it always is. A non-blank ImRecordId on the
        /// receipt replaces the record's.
        /// </summary>
        private void HandleReceiptMessage(MessageBase mb, ESMessageType eSMessageType)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                //任务栏闪烁
                FlashTaskBar();
                UserChatRecord chat;
                //中国区
                if (ChatConst.CurrentUser.IsCNArea)
                {
                    chat = CreateOrGetChatRecord(_userSession.UserId, mb.FromUserId
                    , mb.SessionId, ChatConst.CurrentUserIsStaff, mb.ChatSource == ChatSourceType.EXCLUSIVE_TEXT);
                }
                else
                {
                    chat = CreateOrGetChatRecord(_userSession.UserId, mb.FromUserId
                    , mb.SessionId, ChatConst.CurrentUserIsStaff, true);
                }
                string imRecordId = mb.ImRecordId;
                if (!string.IsNullOrWhiteSpace(imRecordId))
                {
                    chat.ImRecordId = imRecordId;
                }
                //消息显示模型
                var dispayModel = new DisplayMessageModel(false, 0)
                {
                    SendData = mb,
                    Content = mb.Content,
                    DisplayType = DisplayType.Received,
                    MessageDisplayType = MessageDisplayType.System,
                    ESMessageType = eSMessageType,
                };
                //将消息写入会话列表
                ShowMessageCore(chat, dispayModel);
            }));
        }
        /// <summary>
        /// Single routing point for displayed messages. If the open chat belongs to this record (by
        /// reference), the message is shown and UnreadMessage is raised so listeners can clear the
        /// count. Otherwise PutUnreadMessage queues it, and UnreadMessage is raised only when that
        /// call returns true. Queued messages reach the control in SelectSingleChatCore.
        /// </summary>
        private void ShowMessageCore(UserChatRecord chat, DisplayMessageModel model)
        {
            SingleChatControl cControl = _currentChatControl;
            //加入当前会话中
            if (cControl != null && cControl.UserChatRecord == chat)
            {
                cControl.ShowMessage(model);
                if (UnreadMessage != null)
                {
                    //清除当前未读消息数
                    UnreadMessage(this, new WaitingTakeOverArgs(chat));
                }
            }
            //存入到聊天对象
            else
            {
                if (chat.PutUnreadMessage(model))
                {
                    if (UnreadMessage != null)
                    {
                        UnreadMessage(this, new WaitingTakeOverArgs(chat));
                    }
                }
            }
        }

        /// <summary>
        /// Chat message entry point; filtered messages are dropped before marshalling. The record
        /// is refreshed from non-blank message fields, except ServiceRegion, which falls back to
        /// the current user's region when blank. MessageDisplayHandler then chooses the display
        /// type.
        /// </summary>
        private void _messageCenterService_MessageDisplayed(object sender, MessageDisplayedEventArgs e)
        {
            MessageBase mb = e.Message;
            //是否需要过滤
            if (FilterMessage(mb))
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                //桌面闪
                FlashTaskBar();
                UserChatRecord chat;
                //中国区
                if (ChatConst.CurrentUser.IsCNArea)
                {
                    chat = CreateOrGetChatRecord(_userSession.UserId, mb.FromUserId
                    , mb.SessionId, ChatConst.CurrentUserIsStaff, mb.ChatSource == ChatSourceType.EXCLUSIVE_TEXT);
                }
                else
                {
                    chat = CreateOrGetChatRecord(_userSession.UserId, mb.FromUserId
                    , mb.SessionId, ChatConst.CurrentUserIsStaff, true);
                }
                ESMessageType esMessageType = e.ESMessageType;
                string productCode = mb.ProductCode;
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    chat.ProductCode = productCode;
                    chat.ProductCategory = mb.ProductCategory;
                }
                string serviceRegion = mb.ServiceRegion;
                if (!string.IsNullOrWhiteSpace(serviceRegion))
                {
                    chat.ServiceRegion = serviceRegion;
                }
                else
                {
                    chat.ServiceRegion = ChatConst.CurrentUser.ServiceRegion;
                }
                string machineRegion = mb.MachineRegion;
                if (!string.IsNullOrWhiteSpace(machineRegion))
                {
                    chat.MachineRegion = machineRegion;
                }

                string imRecordId = mb.ImRecordId;
                if (!string.IsNullOrWhiteSpace(imRecordId))
                {
                    chat.ImRecordId = imRecordId;
                }

                MessageDisplayHandler(mb, chat, esMessageType);
            }));
        }

        /// <summary>
        /// 消息处理逻辑
        /// </summary>
        /// <param name="message">消息</param>
        private void MessageDisplayHandler(MessageBase message, UserChatRecord chat, ESMessageType esMessageType)
        {
            // Display type rules: text-service Apply, ApproveTransfer or Waiting show as system
            // lines, and other text-service commands keep the model's default type. Images show as
            // images, robot chat outside the CN area as robot text, and everything else as plain
            // text.
            var dispayModel = new DisplayMessageModel(false, 0)
            {
                SendData = message,
                Content = message.Content,
                DisplayType = DisplayType.Received,
            };

            if (esMessageType == ESMessageType.TextService)
            {
                TextServiceMessage tSM = message as TextServiceMessage;
                if (tSM != null && (tSM.TextServiceCommand == TextServiceStatus.Apply || tSM.TextServiceCommand == TextServiceStatus.ApproveTransfer || tSM.TextServiceCommand == TextServiceStatus.Waiting))
                {
                    dispayModel.MessageDisplayType = MessageDisplayType.System;
                }
            }
            else if (esMessageType == ESMessageType.Image)
            {
                dispayModel.MessageDisplayType = MessageDisplayType.Image;
            }
            else if (!ChatConst.CurrentUser.IsCNArea && esMessageType == ESMessageType.Chat && message.ChatSource == ChatSourceType.ROBOT_TEXT)
            {
                dispayModel.MessageDisplayType = MessageDisplayType.RobotText;
            }
            else
            {
                dispayModel.MessageDisplayType = MessageDisplayType.PlainText;
            }

            dispayModel.ESMessageType = esMessageType;
            ShowMessageCore(chat, dispayModel);
        }

        /// <summary>
        /// 消息过滤逻辑
        /// </summary>
        /// <param name="message">消息</param>
        /// <returns></returns>
        private bool FilterMessage(MessageBase message)
        {
            // Returns true to hide a message; foreign chat sources are hidden first. CN-area
            // users, a missing session and staff see everything else. Non-CN customers see only
            // messages from their staff: the context staff record's ToUserId, or the first chat
            // record when there is none. Example: with staff s1, a message from s2 gets FilterRead
            // written back, a log line, and true.
            if (FilterChatSourceMessage(message))
            {
                return true;
            }
            //判断是不是工程师
            UserSession user = _userSession;
            //中国区
            if (user == null || user.IsCNArea)
            {
                return false;
            }
            //过滤非工程师
            if (ChatConst.CurrentUserIsStaff)
            {
                return false;
            }
            //判断是工程师的消息的情况
            //消息的来客户端情况
            string fromUserId = message.FromUserId;
            //判断是工程师的情况
            UserChatRecord staffRecord = _staffChatRecord;
            string staffUserId = staffRecord == null ? string.Empty : staffRecord.ToUserId;
            //判断本地工程师是否存在
            if (staffUserId == "")
            {
                // GetFirstCurrentChatRecord takes whichever record the dictionary enumerates
                // first. With no staff record and no chats at all, every message is hidden and no
                // status is written back.
                UserChatRecord record = GetFirstCurrentChatRecord();
                if (record == null)
                {
                    return true;
                }
                else
                {
                    staffUserId = record.ToUserId;
                }
            }
            //如果消息不是发给工程师的消息，则不显示
            if (fromUserId != staffUserId)
            {
                // The FilterRead status is written back, so the server stops treating the hidden
                // message as unread for this user.
                WriteMessageStatus(message, MessageStatus.FilterRead);
                StringBuilder sbLog = new StringBuilder("current staffUserId is:");
                sbLog.Append(staffUserId);
                sbLog.Append(" message from userId is:");
                sbLog.Append(fromUserId);
                sbLog.Append(" not same filter message id:");
                sbLog.Append(message.MessageId);
                LogHelper.OperationLog("FilteredMessage", sbLog.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// 过滤来源消息
        /// </summary>
        private bool FilterChatSourceMessage(MessageBase message)
        {
            // Hides a message only when it carries a ChatSourceId and its ChatSource is not
            // EXCLUSIVE_TEXT; a blank source id passes whatever the source. Example: ROBOT_TEXT
            // with a source id is logged, marked FilterRead and hidden, while ROBOT_TEXT without
            // one passes.
            string sourceId = message.ChatSourceId;
            var chatSource = message.ChatSource;
            var currentChatSource = ChatSourceType.EXCLUSIVE_TEXT;
            //判断来源是不是会话来源消息
            if (!string.IsNullOrWhiteSpace(sourceId) && chatSource != currentChatSource)
            {
                StringBuilder sbLog = new StringBuilder("Ignore in message chatSourceId:");
                sbLog.Append(sourceId);
                sbLog.Append(" chatSource:");
                sbLog.Append(chatSource.ToString());
                sbLog.Append(" currentChatSource:");
                sbLog.AppendLine(currentChatSource.ToString());
                LogHelper.OperationLog("FilteredMessage", sbLog.ToString());
                WriteMessageStatus(message, MessageStatus.FilterRead);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 写入指定消息的读取状态
        /// </summary>
        private void WriteMessageStatus(MessageBase sendData, MessageStatus writeStatus, bool isForceWrite = false)
        {
            // Writes a read status back only for messages that need a receipt and, unless forced,
            // are still Unread, so each message is reported at most once. The send runs on a
            // background task. The local status changes only after the send succeeds, and a
            // faulted task is logged by the OnlyOnFaulted continuation.
            if (sendData == null)
            {
                return;
            }
            //将状态信息写回服务器
            if (!sendData.IsNeedReceipt)
            {
                return;
            }
            //不需要强制刷新
            if (!isForceWrite)
            {
                if (sendData.MessageStatus != MessageStatus.Unread)
                {
                    return;
                }
            }
            //任务
            Task.Factory.StartNew(() =>
            {
                if (!SendMessageStatus(sendData, writeStatus))
                {
                    return;
                }
                sendData.MessageStatus = writeStatus;
            })
            //任务异常
            .ContinueWith(task =>
            {
                LogHelper.ExceptionLog("Chat", TryFindResource("SendReadStatusError") as string, task.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// 发送指定消息的状态
        /// </summary>
        private bool SendMessageStatus(MessageBase message, MessageStatus status)
        {
            // Runs on a background thread and may block it. While offline it connects and sleeps 5
            // seconds, up to three times (about 15 seconds), then sends the receipt whatever the
            // connection state. Trace when never online: attempts 1, 2 and 3 run, loginCount
            // reaches 3, the loop breaks, and the send happens anyway. Returns the send result and
            // logs a failure.
            int loginCount = 0;
            var user = ChatConst.CurrentUser;
            string userId = user.UserId;
            var msgCenter = MessageCenterService;
            ChatLogInfo log = new ChatLogInfo()
            {
                ApplyId = message.SessionId,
                UserId = userId,
                IsCustomer = !ChatConst.CurrentUserIsStaff
            };
            while (!msgCenter.IsOnline)
            {
                msgCenter.Connect(user, "ChatWindow", 10, log);
                Thread.Sleep(5000);
                loginCount++;
                if (loginCount >= 3)
                {
                    break;
                }
            }

            StatusMessage msg = new StatusMessage();
            msg.FromUserJid = message.FromUserJid;
            msg.ToUserJid = message.ToUserJid;
            msg.MessageId = message.MessageId;
            msg.MessageStatus = status;
            msg.ChangedUser = userId;
            msg.ChangedTime = EsCloudDateTimeService.Instence().Now;
            bool isSendSuccess = msgCenter.SendStatusReceipt(msg);
            if (!isSendSuccess)
            {
                LogHelper.OperationLog("Chat", "Can't send read status message id:" + msg.MessageId);
            }
            return isSendSuccess;
        }

        /// <summary>
        /// 创建库相关的UserChatRecord
        /// </summary>
        /// <param name="fromUserId">发出人</param>
        /// <param name="toUserId">对象</param>
        /// <param name="applyId">会话ID</param>
        /// <returns></returns>
        private UserChatRecord CreateOrGetChatRecord(string fromUserId, string toUserId, string applyId, bool needChangeApplyId = true, bool needCreateListItem = true)
        {
            // Returns the record for toUserId, adding one if absent. GetOrAdd evaluates new
            // UserChatRecord on every call, and the extra object is dropped when a record already
            // exists. ApplyId is overwritten when requested. ChatSource is rewritten on every
            // call, so the latest caller decides: EXCLUSIVE_TEXT with a list item, or NONE.
            UserChatRecord chat = null;
            chat = _currentUserChatList.GetOrAdd(toUserId, new UserChatRecord(fromUserId, toUserId));
            if (needChangeApplyId)
            {
                chat.ApplyId = applyId;
            }
            if (needCreateListItem)
            {
                CreateChatListItem(chat, false);
                chat.ChatSource = ChatSourceType.EXCLUSIVE_TEXT;
            }
            else
            {
                chat.ChatSource = ChatSourceType.NONE;
            }
            return chat;
        }

        /// <summary>
        /// Re-keys a record after it reports DataChanged, moving it from OldToUserId to ToUserId.
        /// Whatever was stored under the old key is removed, and disposed if it is a different
        /// object. TryAdd does nothing if the new key is already taken. IsCreateListItem is set
        /// because the record's list item remains in DataSource.
        /// </summary>
        private void Record_DataChanged(object sender, EventArgs e)
        {
            UserChatRecord record = sender as UserChatRecord;
            UserChatRecord chat;
            //变更键值chat.OldToUserId->chat.ToUserId
            _currentUserChatList.TryRemove(record.OldToUserId, out chat);
            if (chat != null && chat != record)
            {
                chat.Dispose();
            }
            record.IsCreateListItem = true;
            _currentUserChatList.TryAdd(record.ToUserId, record);
        }

        /// <summary>
        /// 创建聊天列表对象
        /// </summary>
        /// <param name="record">聊天对象</param>
        /// <param name="isSelect">是否选择</param>
        public void CreateChatListItem(UserChatRecord record, bool isSelect)
        {
            // Adds a chat to the top of the list, or moves its existing item there. A null record
            // throws, and a blank ToUserId shows DataError and adds nothing. All list edits run
            // under the static lock. The search text is cleared first because the full list is
            // about to be shown.
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }

            string jid = record.ToUserId;
            if (string.IsNullOrEmpty(jid))
            {
                ScpMessageBox.Show(TryFindResource("DataError") as string, MessageBoxImage.Error);
                return;
            }
            lock (obj)
            {
                //挂起原来选中的项
                object oldSelect = chatListBox.SelectedItem;
                //聊天列表数据源
                ClearSearchText();
                var dataSource = DataSource;
                // If a record for this id already exists, the passed record's staff flags, issue
                // and product fields are copied onto it. When both are the same object, the copies
                // change nothing.
                UserChatRecord chat = _currentUserChatList.GetOrAdd(jid, record);

                chat.IsChatByStaff = record.IsChatByStaff;
                chat.IsChatingExclusiveStaff = record.IsChatingExclusiveStaff;
                chat.IssueId = record.IssueId;
                chat.ProductCode = record.ProductCode;
                chat.ProductCategory = record.ProductCategory;
                // First appearance: the record is marked, subscribed to DataChanged for re-keying,
                // wrapped in a new item, inserted at index 0 and optionally selected.
                if (!chat.IsCreateListItem)
                {
                    chat.IsCreateListItem = true;
                    //数据改变事件
                    chat.DataChanged += Record_DataChanged;
                    var control = AddUserRecordControl(chat);
                    dataSource.Insert(0, control);

                    if (isSelect)
                    {
                        chatListBox.SelectedItem = control;
                    }
                }
                else
                {
                    //以前的自己的位置
                    ListBoxItem lbItem = null;
                    // Existing item: found by ToUserId. The selection is cleared before the move
                    // and restored afterwards, so the same item stays selected. An item already at
                    // index 0 is left in place. Example: an item at index 3 moves to 0 and the
                    // items above it shift down by one.
                    int index = -1;
                    for (int i = 0; i < dataSource.Count; i++)
                    {
                        var item = dataSource[i];
                        UserRecordControl urCtrol = item.Content as UserRecordControl;
                        if (urCtrol != null)
                        {
                            var toUserRecord = urCtrol.ToUserRecord;
                            if (toUserRecord != null && toUserRecord.ToUserId == jid)
                            {
                                lbItem = item;
                                index = i;
                                break;
                            }
                        }
                    }
                    //挪动
                    if (lbItem != null && index > 0)
                    {
                        chatListBox.SelectedItem = null;
                        dataSource.Remove(lbItem);
                        dataSource.Insert(0, lbItem);
                    }
                    //重置选中照
                    if (oldSelect != null)
                    {
                        chatListBox.SelectedItem = oldSelect;
                    }
                    // isSelect selects index 0, which is this chat whenever its item was found.
                    if (isSelect)
                    {
                        chatListBox.SelectedIndex = 0;
                    }
                }
                // Reassigned because a search result or placeholder list may have been showing.
                chatListBox.ItemsSource = dataSource;
                // Customers see the list pane once there are at least two chats.
                if (!ChatConst.CurrentUserIsStaff && chatListBox.ItemsSource != null && chatListBox.Items.Count > 1)
                {
                    ListBorder.Visibility = System.Windows.Visibility.Visible;
                    ListGridSplitter.Visibility = System.Windows.Visibility.Visible;
                }
               
            }
        }

        /// <summary>
        /// Builds the list item for a record. A real account without ReceiverInfo gets it from a
        /// blocking user-info call, up to 3 seconds on the calling thread. On failure an empty
        /// UserInfo is stored and the control is told the info is missing. The account is then
        /// passed to CheckAndCreateUser. Staff get a context menu; for customers, list-pane
        /// visibility is updated.
        /// </summary>
        private ListBoxItem AddUserRecordControl(UserChatRecord record)
        {
            ListBoxItem lbItem = new ListBoxItem() { FocusVisualStyle = null };
            //左键按下
            lbItem.PreviewMouseLeftButtonDown += BoxItem_PreviewMouseLeftButtonDown;
            bool isNullUserInfo = false;
            if (!record.IsVirtualAccount)
            {
                string jid = record.ToUserId;
                UserInfo info = null;
                if (record.ReceiverInfo == null)
                {
                    //荷兰获取用户信息
                    if (!TryGetUserInfo(jid, out info))
                    {
                        isNullUserInfo = true;
                        info = new UserInfo();
                    }
                    record.ReceiverInfo = info;
                }
                UserEntity ue = new UserEntity();
                ue.Username = jid;
                // info stays null when ReceiverInfo was already set, so the entity then carries
                // only the fields filled from the user id.
                if (info != null)
                {
                    ue.Name = info.UserName;
                    ue.Email = info.Email;
                }
                ue.Password = jid;
                MessageCenterService.CheckAndCreateUser(ue);
            }


            UserRecordControl control = new UserRecordControl(record, isNullUserInfo);
            lbItem.Content = control;

            // Staff items get Delete, and CN-area staff also get Edit note name. Each menu item's
            // Tag holds the ListBoxItem so the click handler can find its chat.
            if (ChatConst.CurrentUserIsStaff)
            {
                lbItem.ContextMenu = new ContextMenu();
                MenuItem deleteMUI = new MenuItem();
                //item样式
                deleteMUI.Height = 25;
                deleteMUI.Header = TryFindResource("Delete") as string;
                //item单击事件
                deleteMUI.Click += ScMenu_Click;
                //传递参数,菜单列表对象
                deleteMUI.Tag = lbItem;
                lbItem.ContextMenu.Items.Add(deleteMUI);
                if (_userSession.IsCNArea)
                {
                    MenuItem noteMUI = new MenuItem();
                    //item样式
                    noteMUI.Height = 25;
                    noteMUI.Header = TryFindResource("NoteNameEdit") as string;
                    //item单击事件
                    noteMUI.Click += NoteMenu_Click;
                    //传递参数,菜单列表对象
                    noteMUI.Tag = lbItem;
                    lbItem.ContextMenu.Items.Add(noteMUI);
                }
            } else
            {
                // The new item is inserted into DataSource only after this method returns, so the
                // count checked here excludes it. With the new robot service, the pane stays
                // hidden until the list already holds more than one item.
                if (ChatConst.IsShowRobot)
                {
                    if (ChatConst.isNewRobotService)
                    {
                        ListBorder.Visibility = System.Windows.Visibility.Collapsed;
                        ListGridSplitter.Visibility = System.Windows.Visibility.Collapsed;
                        if (chatListBox.ItemsSource != null && chatListBox.Items.Count > 1)
                        {
                            ListBorder.Visibility = System.Windows.Visibility.Visible;
                            ListGridSplitter.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        ListBorder.Visibility = System.Windows.Visibility.Visible;
                        ListGridSplitter.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    ListBorder.Visibility = System.Windows.Visibility.Visible;
                    ListGridSplitter.Visibility = System.Windows.Visibility.Visible;
                }
            }
            return lbItem;
        }

        /// <summary>
        /// item左键按下的事件
        /// </summary>
        private void BoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // SelectionChanged does not fire when the already selected item is clicked. This
            // handler reopens that chat, but only when no chat is shown, for example after a
            // search with no hits cleared the panel.
            if (this.chatListBox.SelectedItem != sender)
            {
                return;
            }
            if (_currentChatControl != null)
            {
                return;
            }

            ListBoxItem lbItem = sender as ListBoxItem;
            if (lbItem == null)
            {
                return;
            }
            UserRecordControl control = lbItem.Content as UserRecordControl;
            if (control == null)
            {
                return;
            }
            _selectedChatListItem = lbItem;
            SelectSingleChatCore(control);
        }

        /// <summary>
        /// 删除数据的方法
        /// </summary>
        private void ScMenu_Click(object sender, RoutedEventArgs e)
        {
            // Staff-only delete. If the chat was opened, a warning is built, and outside the CN
            // area the user must confirm with OK. The remote session, transmissions and pane
            // events are then stopped. The record and control leave both dictionaries and both
            // lists, RequestProcessed is raised, the panel is cleared, and the item now at the
            // same index is selected.
            ListBoxItem item = (sender as MenuItem).Tag as ListBoxItem;

            if (item != null)
            {
                UserRecordControl control = item.Content as UserRecordControl;
                var msgCenter = MessageCenterService;
                var record = control.ToUserRecord;
                string userId = record.ToUserId;

                SingleChatControl sControl;

                //从聊天窗口中移除
                if (_cacheSingleChatCol.TryGetValue(userId, out sControl))
                {
                    StringBuilder sb = new StringBuilder();
                    var user = ChatConst.CurrentUser;
                    // The no-ticket note applies outside the CN area when the record has no
                    // submitted case and the server reports no ticket. The && order means the
                    // blocking CheckHasIssue call (up to 5 seconds) runs only after the first two
                    // tests pass.
                    if (!user.IsCNArea && !record.IsSubmittedCase && !CheckHasIssue(sControl.UserChatRecord.ApplyId))
                    {
                        sb.AppendLine(TryFindResource("NoSubmittedCase") as string);
                    }
                    sb.Append(TryFindResource("CloseChatWarning") as string);
                    //非中国区
                    if (!user.IsCNArea)
                    {
                        if (ScpMessageBox.Show(sControl.GetCloseWindowTipMessage(sb.ToString()), TryFindResource("wraning") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Information, null, true) != MessageBoxResult.OK)
                        {
                            return;
                        }
                    }
                    msgCenter.RemoteDisConnect(userId);
                    sControl.StopTransmission();
                    sControl.ListBorderShowEvent -= Control_ListBorderShowEvent;
                    sControl.ListBorderDisableEvent -= Control_ListBorderDisableEvent;


                }
                //从聊天列表中移除
                record.DataChanged -= Record_DataChanged;
                _currentUserChatList.TryRemove(userId, out record);
                record.Dispose();
                control.DisposeEvents();
                //从缓存中移除
                _cacheSingleChatCol.TryRemove(userId, out sControl);
                if (RequestProcessed != null)
                {
                    RequestProcessed(this, new WaitingTakeOverArgs(record));
                }
                //数据列表移除数据
                var dataSource = DataSource;
                // While search results are shown, ItemsSource is a separate collection, so the
                // item is removed from it too.
                var shownSource = chatListBox.ItemsSource as ICollection<ListBoxItem>;
                if (dataSource != shownSource)
                {
                    shownSource.Remove(item);
                }
                //聊天列表移除数据
                int indexRemove = dataSource.IndexOf(item);
                dataSource.Remove(item);

                //清空聊天面板
                chatPanel.Children.Clear();

                CheckNoRecordItem(indexRemove);
            }

        }
        /// <summary>
        /// 修改备注姓名的方法
        /// </summary>
        private void SaveNoteName(string toUserId, string noteName)
        {
            // Posts a note-name change with a spinner. Success here means Code equal to
            // Constants.STR_ZERO, not STR_200 as in the takeover and list requests. Failures are
            // only logged, and exceptions while building the request are caught and logged.
            try
            {
                //更新昵称
                IUserService userSrv = new UserService();

                Spinner spinner = new Spinner();
                spinner.Owner = ParentWindow;

                new AsyncRequestExecuter<SimpleResponse>()
                                    .UseSpinner(spinner)
                                    .ConfigureRequest(userSrv.UpdateNoteName(_userSession.AccessToken, toUserId, noteName))
                                    .UseResponseHander(res =>
                                    {
                                        if (res == null)
                                        {
                                            LogHelper.ExceptionLog("Chat", toUserId + " save note name fail, response is empty.", new StackTrace().ToString());
                                            return;
                                        }
                                        //状态码比对
                                        string code = res.Code;
                                        if (code != Constants.STR_ZERO)
                                        {
                                            LogHelper.ExceptionLog("Chat", toUserId + " save note name fail, code is " + code, res.ErrMsg);
                                            return;
                                        }
                                    })
                                    .Error(response =>
                                    {
                                        StringBuilder sbLog = new StringBuilder();
                                        var ex = response.ErrorException;
                                        if (ex != null)
                                        {
                                            sbLog.AppendLine(ex.ToString());
                                        }
                                        sbLog.Append(response.Content);
                                        LogHelper.ExceptionLog("Chat", toUserId + " save note name error.", sbLog.ToString());
                                    })
                                    .Execute();
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Chat", toUserId + " save note name exception.", ex);
            }

        }

        /// <summary>
        /// 菜单备注名修改的方法
        /// </summary>
        private void NoteMenu_Click(object sender, RoutedEventArgs e)
        {
            // Edits a partner's note name in a modal dialog prefilled with the current note. The
            // label shows the new text at once. When the server answers STR_ZERO, the label and
            // tooltip show the note, or the real name if the note is blank, and ReceiverInfo keeps
            // it. Errors are logged and shown on the UI thread.
            ListBoxItem item = (sender as MenuItem).Tag as ListBoxItem;

            if (item != null)
            {
                UserRecordControl control = item.Content as UserRecordControl;
                var record = control.ToUserRecord;
                string userId = record.ToUserId;

                // ReceiverInfo must be non-null here; AddUserRecordControl sets it for real
                // accounts.
                NoteNameEditWindow noteEdit = new NoteNameEditWindow(record.ReceiverInfo.NoteName);
                noteEdit.ShowDialog();

                if (noteEdit.DialogResult == true)
                {
                    try
                    {
                        //更新昵称
                        string noteName = noteEdit.tbxNoteName.Text;
                        control.userName.Text = noteName;
                        IUserService userSrv = new UserService();

                        Spinner spinner = new Spinner();
                        spinner.Owner = ParentWindow;

                        new AsyncRequestExecuter<SimpleResponse>()
                                            .UseSpinner(spinner)
                                            .ConfigureRequest(userSrv.UpdateNoteName(_userSession.AccessToken, userId, noteName))
                                            .UseResponseHander(res =>
                                            {
                                                if (res == null)
                                                {
                                                    LogHelper.ExceptionLog("Chat", userId + " update note name fail, response is empty", new StackTrace().ToString());
                                                    return;
                                                }
                                                //状态码比对
                                                string code = res.Code;
                                                if (code != Constants.STR_ZERO)
                                                {
                                                    LogHelper.ExceptionLog("Chat", userId + " update note name fail, code is " + code, res.ErrMsg);
                                                    return;
                                                }
                                                this.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    // A blank note falls back to the real name; for
                                                    // example, a note of only spaces shows
                                                    // ReceiverInfo.Name.
                                                    control.userName.Text = string.IsNullOrWhiteSpace(noteName) ? record.ReceiverInfo.Name : noteName;
                                                    control.userName.ToolTip = string.IsNullOrWhiteSpace(noteName) ? record.ReceiverInfo.Name : noteName;
                                                    record.ReceiverInfo.NoteName = noteName;
                                                }));
                                            })
                                            .Error(response =>
                                            {
                                                StringBuilder sbLog = new StringBuilder();
                                                var ex = response.ErrorException;
                                                if (ex != null)
                                                {
                                                    sbLog.AppendLine(ex.ToString());
                                                }
                                                sbLog.Append(response.Content);
                                                LogHelper.ExceptionLog("Chat", userId + " update note name error.", sbLog.ToString());
                                                this.Dispatcher.Invoke(new Action(() =>
                                                {
                                                    string errMsg;
                                                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, TryFindResource("NoteNameEdit") as string))
                                                    {
                                                        errMsg = TryFindResource("NoteNameEditConnectError") as string;
                                                    }
                                                    ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                                                }));
                                            })
                                            .Execute();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog("Chat", " update note name exception.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Blocking check, up to 5 seconds, for whether a ticket exists for the apply id. Every
        /// failure path returns false after logging: timeout, empty response or data, or a code
        /// other than STR_200. Data that is null or FALSE in any letter case gives false; any other
        /// text, such as TRUE, gives true.
        /// </summary>
        private bool CheckHasIssue(string applyId)
        {
            Task<IRestResponse<SimpleResponse>> task = TextCustomerSrv.CheckHasIssue(applyId);
            //同步
            task.Wait(5000);
            if (task.Status != TaskStatus.RanToCompletion)
            {
                LogHelper.OperationLog("Chat", applyId + " get check has issue not completed.");
                return false;
            }
            //结果
            IRestResponse<SimpleResponse> response = task.Result;
            if (response == null)
            {
                LogHelper.OperationLog("Chat", applyId + " get check has issue result is empty.");
                return false;
            }
            //接收数据
            SimpleResponse res = response.Data;
            if (res == null)
            {
                LogHelper.OperationLog("Chat", applyId + " get check has issue data is empty.");
                return false;
            }
            //状态码比对
            string code = res.Code;
            if (code != Constants.STR_200)
            {
                StringBuilder sbLog = new StringBuilder(applyId);
                sbLog.Append(" get check has issue code:");
                sbLog.AppendLine(code);
                sbLog.Append("error:");
                sbLog.Append(res.ErrMsg);
                LogHelper.OperationLog("Chat", sbLog.ToString());
                return false;
            }
            //消息处理
            string data = res.Data;
            if (data == null || data.Equals("FALSE", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 初始化userRecord数据
        /// </summary>
        private void InitUserRecord()
        {
            // CN-area staff: loads recent chat partners. Records with a blank sender or receiver
            // are skipped. Each usable record becomes a list item inserted at the top, so the last
            // one returned ends up first. The finally handler selects index 0, or shows the empty
            // placeholder, whether the request succeeded or failed.
            string userId = _userSession.UserId;
            string accessToken = _userSession.AccessToken;

            new AsyncRequestExecuter<MessageRecordsResponse>()
                                .ConfigureRequest(MessageRecordSrv.GetTopUserRecords(userId, accessToken))
                                .UseResponseHander(res =>
                                {
                                    if (res == null)
                                    {
                                        LogHelper.ExceptionLog("Chat", userId + " init user record fail, response is empty", new StackTrace().ToString());
                                        return;
                                    }
                                    //状态码比对
                                    string code = res.Code;
                                    if (code != Constants.STR_200)
                                    {
                                        LogHelper.ExceptionLog("Chat", userId + " init user record fail, code is " + code, res.ErrMsg);
                                        return;
                                    }

                                    //最近有聊天记录的人员
                                    List<MessageRecord> recordList = res.RecordList;
                                    if (recordList == null)
                                    {
                                        LogHelper.OperationLog("Chat", userId + " init unread message record list is empty");
                                        return;
                                    }
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        foreach (var uRecord in recordList)
                                        {
                                            string rev = uRecord.Receiver;
                                            string send = uRecord.Sender;
                                            if (string.IsNullOrWhiteSpace(rev) || string.IsNullOrWhiteSpace(send))
                                            {
                                                continue;
                                            }
                                            string objUserId;
                                            // The partner is the other side of the record.
                                            // Example: Sender equal to userId with Receiver u2
                                            // gives u2, while Sender u3 gives u3.
                                            if (send == userId)
                                            {
                                                objUserId = rev;
                                            }
                                            else
                                            {
                                                objUserId = send;
                                            }
                                            var record = CreateOrGetChatRecord(userId, objUserId, uRecord.SessionId);
                                            // The numeric Id is formatted with the invariant
                                            // culture, so no culture-specific digit grouping or
                                            // symbols appear.
                                            record.ImRecordId = uRecord.Id.ToString(CultureInfo.InvariantCulture);
                                        }
                                    }));
                                })
                                .Error(response =>
                                {
                                    StringBuilder sbLog = new StringBuilder();
                                    var ex = response.ErrorException;
                                    if (ex != null)
                                    {
                                        sbLog.AppendLine(ex.ToString());
                                    }
                                    sbLog.Append(response.Content);
                                    LogHelper.ExceptionLog("Chat", userId + " init user record error.", sbLog.ToString());
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        string errMsg;
                                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, TryFindResource("GetRecentRecord") as string))
                                        {
                                            errMsg = TryFindResource("GetRecentRecordConnectError") as string;
                                        }
                                        ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                                    }));
                                })
                                .SetFinallyHandler(() => this.Dispatcher.Invoke(new Action(() =>
                                {
                                    CheckNoRecordItem(0);
                                })))
                                .Execute();
        }

        /// <summary>
        /// 检查空记录显示项
        /// </summary>
        private void CheckNoRecordItem(int trySelecetIndex = 0)
        {
            // Keeps the list consistent after loads and removals. With no chats it shows the empty
            // or not-found placeholder, depending on the search text, and clears both selections.
            // A negative index leaves the selection alone. Otherwise an index at or past count
            // moves back by one. The selection is cleared first so re-selecting the same item
            // still raises SelectionChanged and opens its chat.
            var dataSource = DataSource;
            int count = dataSource.Count;
            if (count == 0)
            {
                IList<ListBoxItem> emptySource;
                if (string.IsNullOrWhiteSpace(txtSearch.Text))
                {
                    emptySource = EmptyDataSource;
                }
                else
                {
                    emptySource = NoFoundDataSource;
                }
                chatListBox.ItemsSource = emptySource;
                chatListBox.SelectedItem = null;
                _selectedChatListItem = null;
                return;
            }

            //不调整指针位置
            if (trySelecetIndex < 0)
            {
                return;
            }

            //最后一项项
            if (trySelecetIndex >= count)
            {
                trySelecetIndex--;
            }
            chatListBox.SelectedItem = null;
            chatListBox.SelectedItem = dataSource[trySelecetIndex];
        }

        /// <summary>
        /// 初始化Staff待接管聊天对象数据
        /// </summary>
        private void GetHoldCustomer()
        {
            //清除原来的会话列表
            DataSource.Clear();

            // Non-CN staff: loads held customers from one JSON payload with three lists: done,
            // taking over and waiting. RemoveDuplicateRecord merges them into one entry per
            // customer. Entries without a customer or staff id are skipped. Each other entry
            // creates or updates a record keyed by the customer, with the staff id as sender. The
            // finally handler passes -1, so nothing is auto-selected.
            string userId = _userSession.UserId;
            string accessToken = _userSession.AccessToken;

            new AsyncRequestExecuter<SimpleResponse>()
                                .ConfigureRequest(TextCustomerSrv.GetExclusiveHoldCustomer(userId, accessToken))
                                .UseResponseHander(res =>
                                {
                                    if (res == null)
                                    {
                                        LogHelper.ExceptionLog("Chat", userId + " get exclusive hold customer fail, response is empty.", new StackTrace().ToString());
                                        return;
                                    }
                                    //状态码比对
                                    string code = res.Code;
                                    if (code != Constants.STR_200)
                                    {
                                        LogHelper.ExceptionLog("Chat", userId + " get exclusive hold customer fail, code is " + code, res.ToString());
                                        return;
                                    }

                                    //最近有聊天记录的人员
                                    List<ImOperationRecord> recordList = null;
                                    string data = res.Data;
                                    if (!string.IsNullOrEmpty(data))
                                    {
                                        // The payload is JSON text in Data. An empty string or a
                                        // null deserialization result leaves recordList null,
                                        // which is logged and ends the handler.
                                        HoldCustomersDetail detail = JsonHelper.DeserializeJsonToObject<HoldCustomersDetail>(data, false);
                                        if (detail != null)
                                        {
                                            recordList = new List<ImOperationRecord>();
                                            foreach (var record in detail.TakeOverDoneList)
                                            {
                                                RemoveDuplicateRecord(recordList, record);
                                            }

                                            foreach (var record in detail.TakingOverList)
                                            {
                                                RemoveDuplicateRecord(recordList, record);
                                            }

                                            foreach (var record in detail.WaitOfTakeOverQtyList)
                                            {
                                                RemoveDuplicateRecord(recordList, record);
                                            }
                                        }
                                    }
                                    if (recordList == null)
                                    {
                                        LogHelper.OperationLog("Chat", userId + " get exclusive hold customer list is empty");
                                        return;
                                    }
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {

                                        foreach (var uRecord in recordList)
                                        {
                                            string jid = uRecord.UserId;
                                            string serviceEngineer = uRecord.StaffId;
                                            if (string.IsNullOrEmpty(jid) || string.IsNullOrEmpty(serviceEngineer))
                                            {
                                                continue;
                                            }
                                            UserChatRecord chat = CreateOrGetChatRecord(serviceEngineer, jid, uRecord.ApplyId);
                                            chat.ProductCode = uRecord.ProductCode;
                                            chat.ImRecordId = uRecord.Id;
                                            chat.ChatStatus = GetRecordStatusByName(uRecord.Status);
                                            chat.ServiceRegion = uRecord.ServiceRegion;
                                            chat.MachineRegion = uRecord.MachineRegion;
                                            // IssueId is read later to send the TakeOverIssue
                                            // message when a staff-started takeover arrives.
                                            chat.IssueId = uRecord.RelatedIssue;
                                        }
                                    }));
                                })
                                .Error(response =>
                                {
                                    StringBuilder sbLog = new StringBuilder();
                                    var ex = response.ErrorException;
                                    if (ex != null)
                                    {
                                        sbLog.AppendLine(ex.ToString());
                                    }
                                    sbLog.Append(response.Content);
                                    LogHelper.ExceptionLog("Chat", userId + " get exclusive hold customer error.", sbLog.ToString());
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        string errMsg;
                                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, TryFindResource("GetRecentRecord") as string))
                                        {
                                            errMsg = TryFindResource("GetRecentRecordConnectError") as string;
                                        }
                                        ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                                    }));
                                })
                                .SetFinallyHandler(() => this.Dispatcher.Invoke(new Action(() =>
                                {
                                CheckNoRecordItem(-1);
                                })))
                                .Execute();
        }

        /// <summary>
        /// Only "E_TAKING_OVER" maps to Takeover. Any other name, including null, means waiting
        /// (Apply).
        /// </summary>
        private TextServiceStatus GetRecordStatusByName(string name)
        {
            switch (name)
            {
                case "E_TAKING_OVER":
                    return TextServiceStatus.Takeover;
                default:
                    return TextServiceStatus.Apply;
            }
        }

        /// <summary>
        /// Keeps one entry per UserId. A later entry replaces the kept one only when both ApplyDate
        /// texts parse (invariant culture, surrounding spaces allowed) and the new date is strictly
        /// later. The replacement moves to the end of the list. Unparsable or equal dates keep the
        /// first entry. Example: a waiting-list entry dated after the done-list entry for the same
        /// customer wins.
        /// </summary>
        private void RemoveDuplicateRecord(List<ImOperationRecord> list, ImOperationRecord record)
        {
            var rec = list.FirstOrDefault(p => p.UserId == record.UserId);
            if (rec == null)
            {
                list.Add(record);
                return;
            }
            DateTime recDate;
            DateTime recordDate;
            if (DateTime.TryParse(rec.ApplyDate, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out recDate)
                && DateTime.TryParse(record.ApplyDate, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out recordDate)
                && recordDate > recDate)
            {
                list.Remove(rec);
                list.Add(record);
            }
        }

        /// <summary>
        /// 初始化未读消息
        /// </summary>
        private void InitUnreadMessage()
        {
            // Fetches unread messages, retrying up to three times. Each record's content is passed
            // to MessageCenterService.HandleMessageRecord with its parsed type; records whose
            // MessageType does not parse as ESMessageType are skipped. SelectionChanged is
            // detached during the loop so list changes made while handling do not open chats.
            // Errors are only logged.
            string userId = _userSession.UserId;
            string token = _userSession.AccessToken;
            new AsyncRequestExecuter<MessageRecordsResponse>()
                       .ConfigureRequest(MessageRecordSrv.GetUnreadMessage(userId, token))
                       .UseResponseHander(res =>
                       {
                           if (res == null)
                           {
                               LogHelper.ExceptionLog("Chat", userId + " init unread message fail, response is empty", new StackTrace().ToString());
                               return;
                           }
                           //状态码比对
                           string code = res.Code;
                           if (code != Constants.STR_200)
                           {
                               LogHelper.ExceptionLog("Chat", userId + " init unread message fail, code is " + code, res.ErrMsg);
                               return;
                           }

                           List<MessageRecord> unReads = res.RecordList;
                           if (unReads == null)
                           {
                               LogHelper.OperationLog("Chat", userId + " init unread message record list is empty");
                               return;
                           }
                           chatListBox.SelectionChanged -= ChatListBox_SelectionChanged;
                           foreach (var uRecord in unReads)
                           {
                               ESMessageType esType;
                               if (Enum.TryParse<ESMessageType>(uRecord.MessageType, out esType))
                               {
                                   MessageCenterService.HandleMessageRecord(uRecord.Content, esType);
                               }
                           }
                           chatListBox.SelectionChanged += ChatListBox_SelectionChanged;
                       })
                       .Error(response =>
                       {
                           StringBuilder sbLog = new StringBuilder();
                           var ex = response.ErrorException;
                           if (ex != null)
                           {
                               sbLog.AppendLine(ex.ToString());
                           }
                           sbLog.Append(response.Content);
                           this.Dispatcher.Invoke(new Action(() =>
                           {
                               string errMsg;
                               if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, userId + " init unread message"))
                               {
                                   errMsg = userId + " init unread message error.";
                               }
                               LogHelper.ExceptionLog("Chat", errMsg, sbLog.ToString());
                           }));
                       })
                       .SetRetryHandler(3, () =>
                       {
                           return MessageRecordSrv.GetUnreadMessage(userId, token);
                       })
                       .Execute();
        }

        /// <summary>
        /// 创建默认选择的聊天对象
        /// </summary>
        private void CreateDefaultChat()
        {
            // The staff record from the context is listed and selected first. A SelectUserId chat
            // is added only once per context, guarded by HasInit. Because it is inserted second,
            // it ends up on top and selected.
            if (_staffChatRecord != null)
            {
                CreateChatListItem(_staffChatRecord, true);
            }

            if (_paramsContext != null && !_paramsContext.HasInit)
            {
                string userId = _paramsContext.SelectUserId;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    _paramsContext.HasInit = true;
                    UserChatRecord record = new UserChatRecord(_userSession.UserId, userId);
                    CreateChatListItem(record, true);
                }
            }
        }

        /// <summary>
        /// 更换工程师对象
        /// </summary>
        public void ChangeStaffChat(UserChatRecord record)
        {
            // Customer-only switch to a new staff partner. It needs a first chat record whose
            // status is neither Robot nor End, then informs the user. In Takeover, an open chat
            // with the old staff is stopped and pointed at the new id; otherwise the first record
            // goes back to Apply. Passing these checks replaces _staffChatRecord, which changes
            // whose messages FilterMessage accepts.
            if (record == null)
            {
                return;
            }
            //只有用户主动放弃在触发(非工程师)
            if (ChatConst.CurrentUserIsStaff)
            {
                return;
            }
            //验证是否真是客户主动放弃
            UserChatRecord firstRecord = GetFirstCurrentChatRecord();
            if (firstRecord == null)
            {
                return;
            }
            //不是发送chat命令的情况
            var cs = firstRecord.ChatStatus;
            if (cs == TextServiceStatus.Robot || cs == TextServiceStatus.End)
            {
                return;
            }
            ScpMessageBox.Show(TryFindResource("OwnerServiceStaffChangeTip") as string, MessageBoxImage.Information);
            //重置要转移的对象
            string fromUserId = record.ToUserId;
            //告知本地的服务工程师，更换不需要重新请求对象
            if (cs == TextServiceStatus.Takeover || cs == TextServiceStatus.Takeover)
            {
                SingleChatControl cacheControl;
                UserChatRecord staffRecord = _staffChatRecord;
                if (staffRecord != null
                    && _cacheSingleChatCol.TryGetValue(staffRecord.ToUserId, out cacheControl))
                {
                    cacheControl.StopChat();
                    cacheControl.ChangeChatUser(fromUserId, false);
                }
                else
                {
                    firstRecord.ChatStatus = TextServiceStatus.Apply;
                }

            }
            //重置工程师对象
            _staffChatRecord = record;
        }
        /// <summary>
        /// Customers only: returns the first record the dictionary enumerates. Returns null for
        /// staff or when there are no chats.
        /// </summary>
        private UserChatRecord GetFirstCurrentChatRecord()
        {
            if (ChatConst.CurrentUserIsStaff)
            {
                return null;
            }
            if (_currentUserChatList.Count > 0)
            {
                return _currentUserChatList.FirstOrDefault().Value;
            }
            return null;
        }

        /// <summary>
        /// Blocks the calling thread for up to 3 seconds; AddUserRecordControl calls it from the UI
        /// thread when building a list item. Returns false on timeout, an empty response or empty
        /// data.
        /// </summary>
        private bool TryGetUserInfo(string userId, out UserInfo info)
        {
            info = null;
            var task = UserSrv.GetUserInfo(_userSession.AccessToken, userId);
            //同步
            task.Wait(3000);
            if (task.Status != TaskStatus.RanToCompletion)
            {
                LogHelper.OperationLog("Chat", userId + " get user info not completed.");
                return false;
            }
            //结果
            var response = task.Result;
            if (response == null)
            {
                LogHelper.OperationLog("Chat", userId + " get user info result is empty.");
                return false;
            }
            //接收数据
            if (response.Data == null)
            {
                LogHelper.OperationLog("Chat", userId + " get user info data is empty.");
                return false;
            }
            //消息处理
            info = response.Data;
            return true;
        }

        /// <summary>
        /// 聊天列表的选择事件
        /// </summary>
        private void ChatListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //判断是否是点击了默认会话
            var dts = chatListBox.ItemsSource;
            // Placeholder lists hold TextBlock items, not chats, so selecting them does nothing.
            // Otherwise the partner's online status is checked in the background, the item is
            // remembered for ResetSearch, and its chat is opened.
            if (dts == EmptyDataSource || dts == NoFoundDataSource)
            {
                return;
            }

            ListBoxItem lbItem = chatListBox.SelectedItem as ListBoxItem;
            if (lbItem == null)
            {
                return;
            }
            UserRecordControl userControl = lbItem.Content as UserRecordControl;
            if (userControl == null)
            {
                return;
            }
            Task.Factory.StartNew(() => { userControl.ToUserRecord.CheckUserStatusCore(); });
            //数据备份
            _selectedChatListItem = lbItem;
            SelectSingleChatCore(userControl);
        }

        private void SelectSingleChatCore(UserRecordControl userControl)
        {
            // While the context is set, contact-client mode overrides the staff flag, apply id and
            // product code of whichever chat is opened.
            if (_paramsContext != null && _paramsContext.IsContactClient)
            {
                var chat = userControl.ToUserRecord;
                chat.IsChatByStaff = true;
                chat.ApplyId = _paramsContext.ApplyId;
                chat.ProductCode = _paramsContext.ProductCode;
            }

            //判断该控件是否已经存在
            SingleChatControl singleChat = GetSingleChat(userControl.ToUserRecord);
            // Queued unread and status messages are handed to the control as the chat opens.
            var record = userControl.ToUserRecord;
            //加载未读消息
            singleChat.ShowMessage(record.OutUnreadMessage(), record.OutStatusMessage());

            //双击文档快显送和文件秒传，自动发送文件
            if (_paramsContext != null && _paramsContext.isHas(record.ToUserId))
            {
                // One-shot actions: a pending document for this partner is shown and the context
                // dropped, or an audio invite is shown and the context dropped. A robot question
                // is shown and then blanked. Dropping the context also skips the later branches
                // and ends the contact-client overrides.
                singleChat.ShowDocFile(_paramsContext.FileName,_paramsContext.MD5,_paramsContext.Length);
                _paramsContext = null;
            }

            //展示邀请乡音帮的消息
            if (_paramsContext != null && _paramsContext.IsAudio)
            {
                singleChat.ShowAudio(_paramsContext.RoomId, _paramsContext.AudioId);
                _paramsContext = null;
            }

            //展示客户点击AI机器人呼转人工传过来的问题
            if (_paramsContext != null && !string.IsNullOrEmpty(_paramsContext.QuestionDescription))
            {
                singleChat.ShowRobotChatfile(_paramsContext.QuestionDescription);
                _paramsContext.QuestionDescription = "";
            }

            //调整区域
            singleChat.VerticalAlignment = VerticalAlignment.Stretch;
            singleChat.HorizontalAlignment = HorizontalAlignment.Stretch;

            //清空chatPanel数据，添加新的聊天窗体

            chatPanel.Children.Clear();
            chatPanel.Children.Add(singleChat);
            // From here, ShowMessageCore sends this record's messages straight to the control
            // instead of the unread queue. RequestProcessed then tells listeners the chat was
            // opened.
            _currentChatControl = singleChat;
            //发送定时器通知
            if (RequestProcessed != null)
            {
                RequestProcessed(this, new WaitingTakeOverArgs(userControl.ToUserRecord));
            }
        }

        /// <summary>
        /// 从工单中转换为聊天控制器
        /// </summary>
        /// <param name="record"></param>
        public void ChatApplyByStaffFromIssue(UserChatRecord record)
        {
            // Creates and caches the chat control if needed and starts the staff application,
            // without showing the control in the panel.
            var sc = GetSingleChat(record);
            sc.StaffApply();
        }

        /// <summary>
        /// 获取聊天控件
        /// </summary>
        private SingleChatControl GetSingleChat(UserChatRecord record)
        {
            // Cache lookup by partner id. The pane-visibility events are subscribed only when a
            // control is first created, and ScMenu_Click detaches them.
            if (!_cacheSingleChatCol.ContainsKey(record.ToUserId))
            {
                SingleChatControl ssc = new SingleChatControl(MessageCenterService, record, ParentWindow);
                ssc.ListBorderShowEvent += Control_ListBorderShowEvent;
                ssc.ListBorderDisableEvent += Control_ListBorderDisableEvent;
                _cacheSingleChatCol.TryAdd(record.ToUserId, ssc);
                return ssc;
            }
            return _cacheSingleChatCol[record.ToUserId];
        }
        private void Control_ListBorderShowEvent(object sender, EventArgs e)
        {
            ListBorder.Visibility = System.Windows.Visibility.Visible;
            ListGridSplitter.Visibility = System.Windows.Visibility.Visible;
        }

        private void Control_ListBorderDisableEvent(object sender, EventArgs e)
        {
            // Shows the pane, then hides it again only for customers with the robot shown and the
            // new robot service, while the list holds at most one item.
            ListBorder.Visibility = System.Windows.Visibility.Visible;
            ListGridSplitter.Visibility = System.Windows.Visibility.Visible;
            if (!ChatConst.CurrentUserIsStaff)
            {
                if (ChatConst.IsShowRobot)
                {
                    if (ChatConst.isNewRobotService)
                    {
                        ListBorder.Visibility = System.Windows.Visibility.Collapsed;
                        ListGridSplitter.Visibility = System.Windows.Visibility.Collapsed;
                        if (chatListBox.ItemsSource != null && chatListBox.Items.Count > 1)
                        {
                            ListBorder.Visibility = System.Windows.Visibility.Visible;
                            ListGridSplitter.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
            }
           
        }

        /// <summary>
        /// Each keystroke only restarts the debounce; the filter itself runs in SearchTimer_Tick.
        /// </summary>
        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            StartSearchTimer();
        }
        private DispatcherTimer _searchTimer;

        private void StartSearchTimer()
        {
            var timer = _searchTimer;
            if (timer == null)
            {
                // Background priority lets pending input and rendering run before the tick. While
                // a timer exists, typing again reuses it with the 300 ms interval. StopSearchTimer
                // discards it after each run, so the next keystroke builds a new one.
                timer = new DispatcherTimer(
                    TimeSpan.FromMilliseconds(300),
                    DispatcherPriority.Background,
                    SearchTimer_Tick,
                    this.Dispatcher
                );
                _searchTimer = timer;
            }
            else
            {
                timer.Interval = TimeSpan.FromMilliseconds(300);
            }
            timer.Start();
        }

        /// <summary>
        /// Blank text restores the full list. Otherwise, items whose SearchContent contains the
        /// text (ordinal, case-sensitive) go into a new collection; for example, key u1 matches u12
        /// but not u21. With no hits, the chat panel is closed, the selection remembered and the
        /// not-found placeholder shown. With hits, the filtered list is shown and the previous
        /// selection reapplied.
        /// </summary>
        private void SearchTimer_Tick(object sender, EventArgs e)
        {
            //中间件存在delay，重新获取界面显示
            string key = txtSearch.Text;
            var ds = DataSource;
            if (string.IsNullOrWhiteSpace(key))
            {
                ResetSearch(false);
            }
            else
            {
                // A new collection on every search, so ScMenu_Click sees it differs from
                // DataSource and removes deleted items from it too.
                ICollection<ListBoxItem> foundRecord = new ObservableCollection<ListBoxItem>();
                for (int i = 0; i < ds.Count; i++)
                {
                    var lbi = ds[i];
                    UserRecordControl urc = lbi.Content as UserRecordControl;
                    if (urc != null)
                    {
                        string content = urc.SearchContent;
                        if (!string.IsNullOrWhiteSpace(content)
                            && content.Contains(key))
                        {
                            foundRecord.Add(lbi);
                        }
                    }
                }
                if (foundRecord.Count == 0)
                {
                    foundRecord = NoFoundDataSource;
                    _currentChatControl = null;
                    chatPanel.Children.Clear();
                    _selectedChatListItem = chatListBox.SelectedItem;
                    chatListBox.SelectedItem = null;
                    chatListBox.ItemsSource = foundRecord;
                    chatListBox.SelectedItem = null;
                }
                else
                {
                    var oldSel = chatListBox.SelectedItem;
                    chatListBox.SelectedItem = null;
                    chatListBox.ItemsSource = foundRecord;
                    if (oldSel != null)
                    {
                        chatListBox.SelectedItem = oldSel;
                    }
                }
            }
            StopSearchTimer();
        }

        /// <summary>
        /// Clears the field and unhooks the tick before stopping, so the discarded timer cannot
        /// call SearchTimer_Tick again.
        /// </summary>
        private void StopSearchTimer()
        {
            DispatcherTimer timer = _searchTimer;
            if (timer != null)
            {
                _searchTimer = null;
                timer.Tick -= SearchTimer_Tick;
                timer.Stop();
            }
        }

        /// <summary>
        /// Refreshes the online status of every chat synchronously on the UI thread.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //预留刷新会话状态
            foreach (var chat in _currentUserChatList.Values)
            {
                chat.CheckUserStatusCore();
            }
        }

        /// <summary>
        /// 获取关闭窗口需要的提示添加
        /// </summary>
        /// <returns>返回提示信息</returns>
        public string GetCloseWindowTipMessage()
        {
            //工程师
            if (ChatConst.CurrentUserIsStaff)
            {
                // Staff only: joins the close warnings of every opened chat control. Customers get
                // an empty string.
                StringBuilder sb = new StringBuilder();
                foreach (var item in _cacheSingleChatCol)
                {
                    string tmp = item.Value.GetCloseWindowTipMessage(string.Empty);
                    if (!string.IsNullOrWhiteSpace(tmp))
                    {
                        sb.Append(tmp);
                    }
                }
                return sb.ToString();
            }
            return string.Empty;
        }

        public void PrintScreen()
        {
            // Screenshots go to the open chat only; with no chat shown, nothing happens.
            var cControl = _currentChatControl;
            if (cControl != null)
            {
                cControl.CallScreenShot();
            }
        }

        /// <summary>
        /// 展现主窗体的消息待办界面
        /// </summary>
        /// <param name="e"></param>
        public void ShowMainWindowMessage(MessageDisplayedEventArgs e)
        {
            //消息起始第一条不是工程师发的消息
            //通过消息切换到对应会话
            if (!e.Message.IsChatStartFromStaff && !TrySelectedChatByApplyId(e.Message.SessionId))
            {
                // A message not started by staff needs a chat whose ApplyId equals its SessionId,
                // and selecting that chat opens it. Staff-started messages skip this lookup and
                // use the current selection.
                LogHelper.OperationLog("FilteredMessage", "show main window message not found chat record."
                    + JsonHelper.SerializeObject(e, true));
                return;
            }
            UserChatRecord record;
            //获取chattedRecord
            if (!TryGetCurrentUserChatRecord(out record))
            {
                LogHelper.OperationLog("FilteredMessage", "show main window message not found chat record2."
                    + JsonHelper.SerializeObject(e, true));
                return;
            }
            //客户初次对话的情况
            TextServiceStatus curSt = record.ChatStatus;
            // Only chats in Takeover continue, with one exception: a staff-started message while
            // the selected chat is still with the robot. Then the record is re-pointed at the
            // staff sender, the robot is stopped, and the robot controls in the open chat are
            // hidden. Any other status is logged and the message dropped.
            if (curSt != TextServiceStatus.Takeover)
            {
                if (e.Message.IsChatStartFromStaff
                    && curSt == TextServiceStatus.Robot)
                {
                    UserInfo info;
                    string token = ChatConst.CurrentUser.AccessToken;
                    if (!TryGetToUserInfo(e.Message.FromUserId, token, out info))
                    {
                        info = new UserInfo();
                    }
                    record.ChangeToUserId(e.Message.FromUserId);
                    record.ReceiverInfo = info;
                    // A global flag, so later list and pane logic treats the robot as gone for all
                    // chats.
                    ChatConst.IsShowRobot = false;
                    TextCustomerSrv.StopRobotService(record.RobotSessionId, token, "");
                    record.HasStopChatWithRobot = true;

                    //关闭机器人
                    SingleChatControl sc = (SingleChatControl)chatPanel.Children[0];

                    // Assumes the panel's first child is the selected chat's control, as
                    // SelectSingleChatCore leaves it; the robot menu, guide row and change border
                    // are hidden.
                    sc.spRotobQuaidMemu.Visibility = System.Windows.Visibility.Collapsed;

                    sc.rdRobotQuideChatFunction.Height = new GridLength(0, GridUnitType.Pixel);

                    sc.changeBor.Visibility = Visibility.Collapsed;
                }
                else
                {
                    StringBuilder sbLog = new StringBuilder("show main window message chat status is:");
                    sbLog.Append(curSt);
                    sbLog.Append(" not takeover.");
                    LogHelper.OperationLog("FilteredMessage", sbLog.ToString());
                    return;
                }
            }
            //发送读到回执
            if (e.IsReceipt)
            {
                // With the state settled, the message goes through the same handler a live event
                // of its kind would use, including that handler's filters.
                this._messageCenterService_ReceiptMessageDisplayed(this._messageCenterService, e);
            }
            else
            {
                //消息内容显示
                if (e.ESMessageType == ESMessageType.TextService)
                {
                    this._messageCenterService_TextServiceMessageDisplayed(this._messageCenterService, e);
                }
                else
                {
                    this._messageCenterService_MessageDisplayed(this._messageCenterService, e);
                }
            }
        }

        /// <summary>
        /// Same as TryGetUserInfo, but with an explicit token and a 5-second wait.
        /// </summary>
        private bool TryGetToUserInfo(string toUserId, string accessToken, out UserInfo info)
        {
            info = null;
            var task = UserSrv.GetUserInfo(accessToken, toUserId);
            task.Wait(5000);
            if (task.Status != TaskStatus.RanToCompletion)
            {
                LogHelper.OperationLog("Chat", toUserId + " get user info not completed.");
                return false;
            }
            //结果
            var response = task.Result;
            if (response == null)
            {
                LogHelper.OperationLog("Chat", toUserId + " get user info result is empty.");
                return false;
            }
            //接收数据
            if (response.Data == null)
            {
                LogHelper.OperationLog("Chat", toUserId + " get user info data is empty.");
                return false;
            }
            //消息处理
            info = response.Data;
            return true;
        }
        #region 外部调用接口供上层具体会话查找

        /// <summary>
        /// 尝试通过工程师申请ID查找会话以修改错误
        /// </summary>
        /// <param name="applyId">工程师申请ID</param>
        /// <returns>选择返回会话否</returns>
        public bool TrySelectedChatByApplyId(string applyId)
        {
            //聊天列表数据源
            var dataSource = DataSource;
            // Searches by ApplyId after clearing the search and selects the first match. A null
            // applyId matches a record whose ApplyId is null.
            if (dataSource.Count == 0)
            {
                return false;
            }
            //清空搜索内容
            ResetSearch();
            for (int i = 0; i < dataSource.Count; i++)
            {
                //聊天列表对象
                var item = dataSource[i];
                //聊天对象控件
                UserRecordControl urCtrol = item.Content as UserRecordControl;
                if (urCtrol != null)
                {
                    //聊天对象模型
                    var record = urCtrol.ToUserRecord;
                    if (record != null && record.ApplyId == applyId)
                    {
                        chatListBox.SelectedItem = item;
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// 更改多语言
        /// </summary>
        public void ReloadMultiLanguage()
        {
            // The placeholder lists are rebuilt in the new language. When one is showing,
            // ItemsSource is set to null and then to the rebuilt instance so the new text appears.
            // Each list item control and each cached chat control then reloads its own text.
            var ds = chatListBox.ItemsSource;
            //刷新NoRecord提示搜索
            var emptySrc = _emptyDataSource;
            if (emptySrc != null)
            {
                bool sameInstance = (ds == emptySrc);
                if (sameInstance)
                {
                    chatListBox.ItemsSource = null;
                }
                _emptyDataSource = null;
                if (sameInstance)
                {
                    chatListBox.ItemsSource = EmptyDataSource;
                }
            }
            //刷新NoFoundRecord搜索
            var nfoundSrc = _noFoundDataSource;
            if (nfoundSrc != null)
            {
                bool sameInstance = (ds == nfoundSrc);
                if (sameInstance)
                {
                    chatListBox.ItemsSource = null;
                }
                _noFoundDataSource = null;
                if (sameInstance)
                {
                    chatListBox.ItemsSource = NoFoundDataSource;
                }
            }

            //刷新左侧聊天记录
            var dSrc = DataSource;
            // DataSource never returns null, so only the count check matters.
            if (dSrc != null && dSrc.Count > 0)
            {
                foreach (ListBoxItem lbi in dSrc)
                {
                    UserRecordControl uRC = lbi.Content as UserRecordControl;
                    if (uRC != null)
                    {
                        uRC.ReloadMultiLanguage();
                    }
                }
            }

            //刷新聊天详情
            var ccSrc = _cacheSingleChatCol;
            if (ccSrc != null)
            {
                foreach (var sControl in ccSrc.Values)
                {
                    sControl.ReloadMultiLanguage();
                }
            }
        }

        /// <summary>
        /// 粘贴员工平台订阅分享给客户内容
        /// </summary>
        /// <param name="kBShareLink"></param>
        public void PasteKBShareLink(string kBShareLink)
        {
            // Inserts the link into the input box of the chat in the panel, cast from its first
            // child. Nothing happens when no chat is shown.
            if (chatPanel.Children.Count > 0)
            {
                SingleChatControl sc = (SingleChatControl)chatPanel.Children[0];
                sc.richTextInput.InsertText(kBShareLink);
                //清空剪切板，防止回复客户带上文档URL
                Clipboard.Clear();
            }
        }
        private void checkNewRobotService()
        {
            // Called last by the constructor. It shows the pane by default and hides it for
            // customers with the robot shown and the new robot service, whatever the list holds.
            // CreateChatListItem shows it again once there are two chats.
            ListBorder.Visibility = System.Windows.Visibility.Visible;
            ListGridSplitter.Visibility = System.Windows.Visibility.Visible;
            if (!ChatConst.CurrentUserIsStaff)
            {
                if (ChatConst.IsShowRobot)
                {
                    if (ChatConst.isNewRobotService)
                    {
                        ListBorder.Visibility = System.Windows.Visibility.Collapsed;
                        ListGridSplitter.Visibility = System.Windows.Visibility.Collapsed;
                       
                    }
                }
            }
        }


    }
}
