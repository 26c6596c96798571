/*
 * Runs one web text customer-service chat inside a parent window, for either a staff member or a
 * customer depending on ChatConst.CurrentUserIsStaff. The public constructors wire window and
 * input events, set the message center and record, then InitData picks the layout and the starting
 * TextServiceStatus. Setting TextServiceCommand is the central state switch: it writes the status
 * back to the record, enables or disables sending, and redraws the toolbar and action bars.
 * Incoming messages pass through ShowMessage, which can open document or remote views, then
 * DisplayMessage, which drops repeated message ids. Side panels are built once, cached in
 * _cacheControl under a string key, and reused whenever their tab is reopened.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.IM.Chat;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.Remote;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using LANTAVO.Desktop.WPF.Utility;
using Forms = System.Windows.Forms;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// WebServiceChatControl.xaml 的交互逻辑
    /// </summary>
    public partial class WebServiceChatControl : UserControl
    {
        /// <summary>
        /// 聊天界面上当前显示的所有MessageBase
        /// </summary>
        private ConcurrentDictionary<string, MessageBase> _cacheAllMessage;

        /// <summary>
        /// 远程服务利用ConcurrentDictionary经行现场安全操作
        /// </summary>
        private ConcurrentDictionary<string, ISupportTabContent> _cacheControl = new ConcurrentDictionary<string, ISupportTabContent>();

        /// <summary>
        /// Remote services keyed by the other party's id (TextChatRecord.ToUserId). ShowRemote
        /// fills it only outside the CN area. imgRequest and GetEndTipMessage call TopToFront on an
        /// entry to learn whether a session is still live, and ParentWindow_Closed stops each entry
        /// when a staff member closes the window.
        /// </summary>
        private ConcurrentDictionary<string, IRemoteService> _cacheVNCRemoteService = new ConcurrentDictionary<string, IRemoteService>();

        private IAnnouncementService _IAnnouncementSrv;
        /// <summary>
        /// 当前用户的昵称
        /// </summary>
        private string _currentUserNickname;

        /// <summary>
        /// Holds the trimmed path of the most recent successful screenshot, written by
        /// CallScreenShot on a pool thread before the image is inserted into the input box.
        /// </summary>
        private string _imgPath;

        /// <summary>
        /// Transfer countdown timer. StartCountdown creates it, and it is cleared by StopCountdown
        /// or by Timer_Tick once the timeout is reached.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// Number of one-second ticks since the last transfer request. Timer_Tick treats the value
        /// 30 as the transfer timeout and then resets it to 0.
        /// </summary>
        private int coundownSecond = 0;

        /// <summary>
        /// 标签页控件是否显示
        /// </summary>
        private bool _tabControlIsShow;

        /// <summary>
        /// 是否能够发送消息
        /// </summary>
        private bool canSendMessage;

        /// <summary>
        /// Backing value of TextServiceCommand. Writing it through that setter keeps
        /// TextChatRecord.ChatStatus, the send buttons and the action bars consistent with it.
        /// </summary>
        private TextServiceStatus _textServiceStatus;

        /// <summary>
        /// 表示是否第一次进入网页客服聊天界面
        /// </summary>
        private bool isFirst = true;

        private IMessageRecordService _messageRecordSrv;

        /// <summary>
        /// Lazily created by AnnouncementSrv; it serves both the ad request and the header image
        /// request.
        /// </summary>
        private IAnnouncementService _announcementSrv;

        /// <summary>
        /// The chat session record. Jids, user ids, apply and record ids and names for every
        /// outgoing message are read from it, so it must be assigned before InitData runs, as both
        /// public constructors do.
        /// </summary>
        private TextChatRecord _textChatRecord;

        /// <summary>
        /// Backing field of MessageCenterService; the setter adds the remote-confirm handler each
        /// time a service is assigned.
        /// </summary>
        private IMessageCenterService _messageCenterService;

        /// <summary>
        /// Time of the last time separator placed in the chat view. Both TryGetTimeDisControl
        /// overloads overwrite it, and InitTopMessageRecord seeds its walk from it and may move it
        /// forward.
        /// </summary>
        private DateTime _latetMsgTime;

        /// <summary>
        /// Hover colour and icon pair for the screenshot button; the mouse-leave pair below
        /// restores the normal look. The menu-tracking code swaps between the two pairs depending
        /// on where the pointer is.
        /// </summary>
        private SolidColorBrush _mouseOverFontBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x28, 0xB4, 0x86));

        private ImageSource _mouseOverScreentPrintImgBrush = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/printScreenMouseOver.png"));

        private ImageSource _mouseLeaveScreentPrintImgBrush = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/printScreen.png"));

        private SolidColorBrush _mouseLeaveFontBrush = new SolidColorBrush(System.Windows.Media.Colors.Black);

        /// <summary>
        /// 500 ms hover delay before the screenshot options menu opens. It is null whenever
        /// DisposePrintScreenContentMenuTimer has run, so the next hover builds a fresh timer.
        /// </summary>
        private DispatcherTimer _printScreenContentMenuTimer;

        /// <summary>
        /// 打开顶部菜单设置截屏选项
        /// </summary>
        private bool _printScreenMenuIsOpen;

        /// <summary>
        /// 200 ms delay used to re-check the pointer before closing the screenshot menu, so a brief
        /// pass across the gap between button and menu does not close it.
        /// </summary>
        private DispatcherTimer _printScreenContentMenuCloseTimer;

        /// <summary>
        /// 已经执行截屏
        /// </summary>
        private bool _isScreenShot;

        /// <summary>
        /// true: enter, false: ctrl+enter
        /// </summary>
        private bool mEnter = true;

        /// <summary>
        /// Backing list for ImgExtensions, built on first read.
        /// </summary>
        private List<string> _imgExtensions;

        /// <summary>
        /// Backing field for TextCustomerService, created on first use.
        /// </summary>
        ITextCustomerService textCustomerService;

        /// <summary>
        /// Only loads the XAML; the public constructors reach it through the window overload.
        /// </summary>
        private WebServiceChatControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Shared setup for both public constructors. The three window handlers attached here are
        /// removed again by DisposeEvents. InitHeaderImg starts its request before TextChatRecord
        /// is assigned, so the image URL reaches the record later through getHeaderImg on the
        /// dispatcher.
        /// </summary>
        private WebServiceChatControl(Window parentWindow) : this()
        {
            ParentWindow = parentWindow;
            ParentWindow.SizeChanged += ParentWindow_SizeChanged;
            ParentWindow.Closed += ParentWindow_Closed;
            ParentWindow.Closing += ParentWindow_Closing;

            this.tabManager.TabItemClosing += tabManager_TabItemClosing;
            this.tabManager.TabControlClosing += this.TabManager_TabControlClosing;
            //右键呼出发送菜单
            this.cmd.Click += (obj, args) =>
            {
                this.menu.IsOpen = true;
            };
            // Cache of every message shown, keyed by MessageId; DisplayMessage and
            // DisplayRecordMessage use TryAdd on it to show a given id at most once.
            _cacheAllMessage = new ConcurrentDictionary<string, MessageBase>();
            this.richTextInput.PreviewKeyDown += this.RichTextInput_PreviewKeyDown;
            this.richTextInput.PasteClick += new EventHandler<RoutedEventArgs>(tbInput_PasteClick);
            this.Loaded += WebServiceChatControl_Loaded;
            InitHeaderImg();
        }

        /// <summary>
        /// Uses a message center supplied by the caller. Dispatcher.Invoke runs getHeaderImg and
        /// InitData synchronously on the UI thread before InitButton. Because InitButton runs last,
        /// ignoreBor ends up collapsed even when InitData set WaitApply, the status that makes
        /// CheckStatusBorVisible show it.
        /// </summary>
        public WebServiceChatControl(IMessageCenterService messageCenterService, TextChatRecord textChatRecord, Window parentWindow) : this(parentWindow)
        {
            this.MessageCenterService = messageCenterService;
            this.TextChatRecord = textChatRecord;

            this.Dispatcher.Invoke(new Action(() =>
            {
                getHeaderImg();
                InitData();
            }));
            InitButton();
        }

        public WebServiceChatControl(TextChatRecord textChatRecord, Window parentWindow) : this(parentWindow)
        {
            // Builds its own message center from ChatConst.SessionKey instead of taking one in;
            // otherwise this constructor follows the same order as the one above.
            this.MessageCenterService = new MessageCenterServiceBase(ChatConst.SessionKey);
            this.TextChatRecord = textChatRecord;

            this.Dispatcher.Invoke(new Action(() =>
            {
                getHeaderImg();
                InitData();
            }));
            InitButton();
        }

        /// <summary>
        /// Message center used only by CreateTransferMessage to send the transfer request to
        /// another staff member. It must be assigned before a transfer is confirmed.
        /// </summary>
        public IMessageCenterService StaffOwnMessageCenterService { get; set; }

        public event EventHandler<WaitingTakeOverArgs> UnreadMessage;
        /// <summary>
        /// Raised with the current record when a staff member clicks ignore or accept, before the
        /// server call is made.
        /// </summary>
        public event EventHandler<WaitingTakeOverArgs> RequestProcessed;
        /// <summary>
        /// 客服头像
        /// </summary>
        public string _headerImgUrl { get; set; }

        /// <summary>
        /// Built once and then cached. For staff it is the record's ProductCategory followed by the
        /// text of the service resource, or that resource text alone without a record. For
        /// customers it is the logged-in user's nickname. Example: category "A" and resource text
        /// "Service" give "AService".
        /// </summary>
        private string CurrentUserNickname
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_currentUserNickname))
                {
                    if (ChatConst.CurrentUserIsStaff)
                    {
                        if (this.TextChatRecord != null)
                        {
                            _currentUserNickname = this.TextChatRecord.ProductCategory + this.TryFindResource("ZentelixService");
                        }
                        else
                        {
                            _currentUserNickname = this.TryFindResource("ZentelixService") as string;
                        }
                    }
                    else
                    {
                        _currentUserNickname = ChatConst.CurrentUser.UserNickName;
                    }
                }
                return _currentUserNickname;
            }
        }

        public Window ParentWindow { get; set; }

        /// <summary>
        /// 页签是否显示 true：显示；false:隐藏
        /// </summary>
        private bool TabControlIsShow
        {
            get
            {
                return _tabControlIsShow;
            }
            set
            {
                // Returns early when the value is unchanged, so repeated show calls do not keep
                // resizing the parent window.
                if (_tabControlIsShow == value)
                {
                    return;
                }
                _tabControlIsShow = value;
                if (_tabControlIsShow)
                {
                    // Showing the tabs widens the window to at least 1150 and gives the tab column
                    // 250 px. Hiding them sets the width to 1100 whatever it was before. Example:
                    // a 1000-wide window grows to 1150 on show and ends at 1100 on hide.
                    if (ParentWindow != null && ParentWindow.ActualWidth < 1150)
                    {
                        ParentWindow.Width = 1150;
                    }
                    this.tabPanel.Visibility = Visibility.Visible;
                    this.tabColumn.Width = new GridLength(250, GridUnitType.Pixel);
                    this.tabColumn.MinWidth = 100;
                    return;
                }
                if (ParentWindow != null)
                {
                    ParentWindow.Width = 1100;
                }
                this.tabPanel.Visibility = Visibility.Hidden;
                this.tabColumn.Width = new GridLength(0, GridUnitType.Pixel);
                this.tabColumn.MinWidth = 0;
            }
        }

        /// <summary>
        /// 是否能够发送消息 true：能；false：不能
        /// </summary>
        private bool CanSendMessage
        {
            get
            {
                return canSendMessage;
            }
            set
            {
                // Unchanged values return early; otherwise the Send button and the send-mode menu
                // button are enabled or disabled together.
                if (canSendMessage == value)
                {
                    return;
                }
                canSendMessage = value;

                this.btnEnter.IsEnabled = value;
                cmd.IsEnabled = value;
            }
        }

        /// <summary>
        /// 网页客服的聊天状态
        /// </summary>
        public TextServiceStatus TextServiceCommand
        {
            get
            {
                return _textServiceStatus;
            }
            set
            {
                // The field is set before anything else, so when CheckStatusBorVisible later reads
                // TextServiceCommand on the customer path it already sees the new value. There is
                // no equality check, so assigning the current status again still re-runs the
                // visibility logic.
                _textServiceStatus = value;
                this.TextChatRecord.ChatStatus = value;
                // Only Robot, Takeover and Transfer allow sending. Example: WaitApply, Apply,
                // Waiting, End and ApproveTransfer all disable the Send button, and btnEnter_Click
                // then shows a reason instead of sending.
                if (_textServiceStatus == TextServiceStatus.Robot || _textServiceStatus == TextServiceStatus.Takeover || _textServiceStatus == TextServiceStatus.Transfer)
                {
                    CanSendMessage = true;
                }
                else
                {
                    CanSendMessage = false;
                }

                // Invoke blocks the calling thread until the UI has been updated, so the setter
                // can be used from response handlers that run off the UI thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    CheckButtonVisible(value);
                    CheckStatusBorVisible(value);
                }));
            }
        }

        private IMessageRecordService MessageRecordSrv
        {
            get
            {
                // Lazily created on first read and reused afterwards.
                if (_messageRecordSrv == null)
                {
                    _messageRecordSrv = new MessageRecordService();
                }
                return _messageRecordSrv;
            }
        }

        private IAnnouncementService AnnouncementSrv
        {
            get
            {
                // Created on first read and shared by GetAdsPublishedInfo and InitHeaderImg.
                if (_announcementSrv == null)
                {
                    _announcementSrv = new AnnouncementService();
                }
                return _announcementSrv;
            }
        }

        private void InitButton()
        {
            // Runs after InitData in both public constructors, so the ignore bar starts out hidden
            // whatever status InitData chose.
            ignoreBor.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 检测输入框下面按钮是否可见
        /// </summary>
        /// <param name="status"></param>
        private void CheckButtonVisible(TextServiceStatus status)
        {
            // In Started, staff get the remote request button only in the CN area, as in InitData.
            // For customers it keeps the visibility set elsewhere.
            if (status == TextServiceStatus.Takeover)
            {
                if (ChatConst.CurrentUserIsStaff)
                {
                    requestButton.Visibility = ChatConst.CurrentUser.IsCNArea ? Visibility.Visible : Visibility.Collapsed;
                }
                printScreenButton.Visibility = Visibility.Visible;
                imageButton.Visibility = Visibility.Visible;
                fileButton.Visibility = Visibility.Visible;
            }
            else
            {
                // Every status other than Takeover collapses all four input-area buttons,
                // including the request button that InitData may have shown for CN-area staff.
                requestButton.Visibility = Visibility.Collapsed;
                printScreenButton.Visibility = Visibility.Collapsed;
                imageButton.Visibility = Visibility.Collapsed;
                fileButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 检测操作状态栏是否可见
        /// </summary>
        /// <param name="status"></param>
        private void CheckStatusBorVisible(TextServiceStatus status)
        {
            // Staff see four action bars. Robot, Waiting, Apply, Info, Error and unlisted statuses
            // leave them as they were. WaitApply shows ignore and accept, Takeover shows transfer
            // and stop, and End, Transfer and ApproveTransfer hide all four.
            if (ChatConst.CurrentUserIsStaff)
            {
                switch (status)
                {
                    case TextServiceStatus.Robot:
                    case TextServiceStatus.Waiting:
                    case TextServiceStatus.Apply:
                    case TextServiceStatus.Info:
                    case TextServiceStatus.Error:
                        break;
                    case TextServiceStatus.WaitApply:
                        ignoreBor.Visibility = Visibility.Visible;
                        acceptBor.Visibility = Visibility.Visible;
                        transferBor.Visibility = Visibility.Collapsed;
                        stopBor.Visibility = Visibility.Collapsed;
                        break;
                    case TextServiceStatus.Takeover:
                        ignoreBor.Visibility = Visibility.Collapsed;
                        acceptBor.Visibility = Visibility.Collapsed;
                        transferBor.Visibility = Visibility.Visible;
                        stopBor.Visibility = Visibility.Visible;
                        break;
                    case TextServiceStatus.End:
                        ignoreBor.Visibility = Visibility.Collapsed;
                        acceptBor.Visibility = Visibility.Collapsed;
                        transferBor.Visibility = Visibility.Collapsed;
                        stopBor.Visibility = Visibility.Collapsed;
                        break;
                    case TextServiceStatus.Transfer:
                    case TextServiceStatus.ApproveTransfer:
                        ignoreBor.Visibility = Visibility.Collapsed;
                        acceptBor.Visibility = Visibility.Collapsed;
                        transferBor.Visibility = Visibility.Collapsed;
                        stopBor.Visibility = Visibility.Collapsed;
                        break;
                    // After a refused transfer, accept and transfer are shown and stop is hidden;
                    // CancelTransfer itself sets Takeover, which reshows transfer and stop.
                    case TextServiceStatus.CancelTransfer:
                        ignoreBor.Visibility = Visibility.Collapsed;
                        acceptBor.Visibility = Visibility.Visible;
                        transferBor.Visibility = Visibility.Visible;
                        stopBor.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Customers only have the stop bar. It is visible in Takeover and hidden in Robot,
                // Waiting, Apply, WaitApply and End; the transfer-related statuses, Info and Error
                // leave it unchanged.
                switch (this.TextServiceCommand)
                {
                    case TextServiceStatus.Robot:
                        stopBor.Visibility = Visibility.Collapsed;
                        break;
                    case TextServiceStatus.Waiting:
                        stopBor.Visibility = Visibility.Collapsed;
                        break;
                    case TextServiceStatus.Apply:
                        stopBor.Visibility = Visibility.Collapsed;
                        break;
                    case TextServiceStatus.WaitApply:
                        stopBor.Visibility = Visibility.Collapsed;
                        break;
                    case TextServiceStatus.Takeover:
                        stopBor.Visibility = Visibility.Visible;
                        break;
                    case TextServiceStatus.End:
                        stopBor.Visibility = Visibility.Collapsed;
                        break;
                    case TextServiceStatus.Info:
                    case TextServiceStatus.Transfer:
                    case TextServiceStatus.ApproveTransfer:
                    case TextServiceStatus.CancelTransfer:
                    case TextServiceStatus.Error:
                        break;
                    default:
                        break;
                }
            }
        }

        public TextChatRecord TextChatRecord
        {
            get
            {
                return _textChatRecord;
            }
            set
            {
                // Reference comparison: assigning the same record again does nothing.
                if (_textChatRecord == value)
                {
                    return;
                }
                _textChatRecord = value;
            }
        }

        public bool IsNotTipClose { get; set; }

        private void ParentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// 父窗体关闭事件
        /// </summary>
        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            // In the CN area every cached panel is closed without a prompt, whether its tab is
            // open or not. Elsewhere only a staff user stops the cached remote services, and a
            // customer's close leaves them running.
            if (UserSession.Current.IsCNArea)
            {
                foreach (KeyValuePair<string, ISupportTabContent> kv in this._cacheControl)
                {
                    kv.Value.CloseWithoutTip(true);
                }
            }
            else
            {
                if (!ChatConst.CurrentUserIsStaff) return;
                foreach (var item in _cacheVNCRemoteService.Values)
                {
                    item.Stop();
                }
            }
        }

        public void CloseStaffChat()
        {
            // Only staff do anything here. A pending request (WaitApply) is ignored on the server
            // with a fresh request id. A live chat (Takeover) is ended through StopChat and the
            // remote session is dropped. Then the calling thread waits one second before the
            // message center disconnects.
            if (ChatConst.CurrentUserIsStaff)
            {

                if (TextServiceCommand == TextServiceStatus.WaitApply)
                {
                    string requestId = Guid.NewGuid().ToString("N");
                    TextCustomerService.IgnoreChat(this.TextChatRecord.ToUserId, this.TextChatRecord.ProductCode, this.TextChatRecord.FromUserId, this.TextChatRecord.ImRecordId, requestId, ChatConst.CurrentUser.AccessToken);
                }
                else if (TextServiceCommand == TextServiceStatus.Takeover)
                {
                    this.StopChat(this.TextChatRecord.FromUserId);

                    this.MessageCenterService.RemoteDisConnect(this.TextChatRecord.ToUserId);
                }
                System.Threading.Thread.Sleep(1000);
                this.MessageCenterService.DisConnect();
            }
        }

        private void StopChat(string virtualId, bool isTimeout = false)
        {
            // Sends the End service message, posts the stop to the server for virtualId and closes
            // file transfers. Unlike the parameterless StopChat it neither sets status End nor
            // drops the remote session.
            this.CreateStopMessage(isTimeout);

            this.UpdateVirtualState(virtualId);

            StopTransmission();
        }

        private void ParentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the message list 250 px shorter than the window, never below zero. Example: a
            // 700 px window gives 450; a 200 px window gives 0.
            if (e.HeightChanged)
            {
                double height = e.NewSize.Height - 250;
                scrollViewer.Height = height > 0 ? height : 0;
            }
        }

        public IMessageCenterService MessageCenterService
        {
            get
            {
                return this._messageCenterService;
            }
            set
            {
                this._messageCenterService = value;
                // A new handler is added on each assignment, so assigning the same service twice
                // attaches two prompts. The handler runs synchronously on the UI thread through
                // Invoke, so Confirmed is set before the raising code continues.
                this._messageCenterService.RemoteConfirmRequest += (oo, ee) =>
                {
                    this.Dispatcher.Invoke(new Action<ConfirmRequestEventArgs>((ev) =>
                    {
                        // The dispatcher and parent window are attached to the arguments even when
                        // IsShow is false and no prompt appears.
                        ee.Dispatcher = this.Dispatcher;
                        ee.ParentWindow = ParentWindow;
                        if (!ee.IsShow)
                        {
                            return;
                        }
                        if (ScpMessageBox.Show(ParentWindow, ev.Message, ev.Title, ScpMessageButtonType.YesOrNO, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            ee.Confirmed = true;
                        }
                        else
                        {
                            ee.Confirmed = false;
                        }
                    }), ee);
                };
            }
        }

        #region 初始化数据

        private void WebServiceChatControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ShowIntroduction()
        {
            // The tab area is shown before the existence check, so calling this again also reopens
            // a hidden tab area. The panel is reused from the cache if it exists and is created
            // and cached otherwise; ShowRemote, ShowDoc, ShowHistory and ShowPhrase follow the
            // same pattern.
            TabControlIsShow = true;
            if (tabManager.IsExist("Introduction"))
            {
                return;
            }
            ISupportTabContent content;
            if (_cacheControl.ContainsKey("Introduction"))
            {
                content = _cacheControl["Introduction"] as CustomerInfoPanel;
            }
            else
            {
                content = new CustomerInfoPanel(this.TextChatRecord);
                _cacheControl.TryAdd("Introduction", content);
            }
            tabManager.AddTabItem("CustomerInfo", "Introduction", content, false);
        }

        private void ShowAdInfo()
        {
            // Ads are requested only for customers; staff never get the ad tab.
            if (ChatConst.CurrentUserIsStaff)
            {
                return;
            }
            this.GetAdsPublishedInfo();
        }
        private void GetAdsPublishedInfo()
        {
            ISupportTabContent content;
            bool isSuccess = false;
            // The cache reference and session are captured up front so the response handlers,
            // which run later and possibly off the UI thread, work with these same objects.
            ConcurrentDictionary<string, ISupportTabContent> cacheControl = _cacheControl;
            UserSession session = UserSession.Current;
            string serviceRegion = session.ServiceRegion;
            // Request with a 5 second timeout. It counts as a success only when the response
            // exists, its Code is "0" and the ad list is non-empty. In that case the ad panel is
            // created or refreshed and its tab added; in every other case the finally handler
            // removes any existing ad tab.
            new AsyncRequestExecuter<AdsPublishedGetResponse>().
                    SetRequestTimeOut(5000).
                   ConfigureRequest(this.AnnouncementSrv.GetEscloudAds(serviceRegion, "SimCustomer", session.AccessToken, session.UserId, session.ServiceCode))
               .UseResponseHander(res =>
               {
                   if (res == null)
                   {
                       LogHelper.ExceptionLog("Chat", serviceRegion + " get ad info fail, response is empty.", new StackTrace().ToString());
                       return;
                   }
                   string code = res.Code;
                   if (code != "0")
                   {
                       LogHelper.ExceptionLog("Chat", serviceRegion + " get ad info fail, code is " + code, res.ErrMsg);
                       return;
                   }
                   List<Ad> ads = res.Ads;
                   if (ads == null || ads.Count == 0)
                   {
                       LogHelper.OperationLog("Chat", serviceRegion + " get ad info ads is empty or count is zero.");
                       return;
                   }
                   // Set before the UI work is queued; the finally handler reads it to decide
                   // whether a stale ad tab should be removed.
                   isSuccess = true;
                   this.Dispatcher.Invoke(new Action(() =>
                   {
                       TabControlIsShow = true;
                       // The first success builds and caches the panel. Later successes pass the
                       // new ad list to the cached panel through ISupportRefreshContent, so the
                       // existing tab shows fresh ads without being rebuilt.
                       if (!cacheControl.TryGetValue("AdInfo", out content))
                       {
                           content = new AdInfoPanel(this.TextChatRecord, ads);
                           content.IsTextService = false;
                           cacheControl.TryAdd("AdInfo", content);
                       }
                       else
                       {
                           ISupportRefreshContent adInfo = content as ISupportRefreshContent;
                           if (adInfo != null)
                           {
                               adInfo.Refresh(ads);
                           }
                       }
                       if (tabManager.IsExist("AdInfo"))
                       {
                           return;
                       }
                       tabManager.AddTabItem("AdTextServiceInfo", "AdInfo", content, false);
                   }));
               })
               .Error(response =>
               {

                   Exception ex = response.ErrorException;

                   StringBuilder errSb = new StringBuilder();
                   if (ex != null)
                   {
                       errSb.AppendLine(ex.ToString());
                   }
                   errSb.Append(response.Content);

                   string msg;
                   // A recognised general error gives its own text; otherwise a fixed "get ad info
                   // error." message is logged. Nothing is shown to the user.
                   if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out msg, serviceRegion + " get ad info"))
                   {
                       msg = serviceRegion + " get ad info error.";
                   }
                   LogHelper.ExceptionLog("Chat", msg, errSb.ToString());
               })
               .SetFinallyHandler(() =>
               {
                   if (isSuccess)
                   {
                       return;
                   }
                   this.Dispatcher.Invoke(new Action(() =>
                   {
                       if (tabManager.IsExist("AdInfo"))
                       {
                           tabManager.RemoveTabItem("AdInfo");
                       }
                   }));
               })
               .Execute();
        }

        private void InitData()
        {
            // Loads the send-key and screenshot settings first, so menu check marks and tooltips
            // are right before any status is set.
            ReadIMPersionSetting();

            lbMsg.Text = string.Empty;

            #region 右边联系人信息

            TextChatRecord textRecord = this.TextChatRecord;
            UserInfo userInfo = textRecord.ReceiverInfo;
            // Without receiver info both name labels stay empty. A staff receiver clears only the
            // service label; a non-staff receiver fills both labels through SetCustomerInfo.
            if (userInfo == null)
            {
                lbName.Text = string.Empty;
                lbName.ToolTip = null;
            }
            else
            {
                bool isStaff = RolesUtils.CheckIsStaff(textRecord.ToUserRole);//当前用户的角色是否是员工
                if (!isStaff)
                {
                    //可能是网站新权限体系的账号，服务端返回的CustomerServiceCode不为null,但是CustomerName为空或空字符串
                    string serviceCode = userInfo.CustomerServiceCode;
                    if (!string.IsNullOrWhiteSpace(serviceCode) && string.IsNullOrWhiteSpace(userInfo.CustomerName))
                    {
                        // GetCustomer blocks the UI thread for up to three seconds. A null result
                        // leaves CustomerName null, and SetCustomerInfo then shows only the
                        // service code.
                        userInfo.CustomerName = GetCustomer(serviceCode)?.CustomerName;
                    }
                    SetCustomerInfo(userInfo);
                }
                else
                {
                    this.lblServiceStaffName.Text = string.Empty;
                    this.lblServiceStaffName.ToolTip = null;
                }
            }
            #endregion

            #region 执行方案

            // Staff get the phrase and issue panels, the remote request button only in the CN
            // area, and the customer introduction tab. A record that arrives already in Transfer
            // is taken over at once with a greeting; any other stored status is applied unchanged.
            if (ChatConst.CurrentUserIsStaff)
            {
                this.phrasePanel.Visibility = Visibility.Visible;
                this.issuePanel.Visibility = Visibility.Visible;
                if (ChatConst.CurrentUser.IsCNArea)
                {
                    this.requestButton.Visibility = Visibility.Visible;
                }
                else
                {
                    this.requestButton.Visibility = Visibility.Collapsed;
                }

                this.imgRequest.IsEnabled = true;
                this.lblRequest.IsEnabled = true;
                ShowIntroduction();
                if (this.TextChatRecord.ChatStatus == TextServiceStatus.Transfer)
                {
                    this.StartTakeOver();
                }
                else
                {
                    this.TextServiceCommand = textRecord.ChatStatus;
                }
            }
            else
            {
                // Customers cannot request remote control. They get the ad tab and start in Robot
                // when the robot is enabled, otherwise in Waiting.
                this.imgRequest.IsEnabled = false;
                this.lblRequest.IsEnabled = false;

                this.requestButton.Visibility = Visibility.Collapsed;
                ShowAdInfo();

                this.phrasePanel.Visibility = Visibility.Collapsed;
                this.issuePanel.Visibility = Visibility.Collapsed;
                if (ChatConst.IsShowRobot)
                {
                    this.TextServiceCommand = TextServiceStatus.Robot;
                }
                else
                {
                    this.TextServiceCommand = TextServiceStatus.Waiting;
                }
            }
            #endregion
        }

        /// <summary>
        /// 右边顶部联系人信息(客户姓名+客户服务编码)
        /// </summary>
        /// <param name="receiverInfo"></param>
        private void SetCustomerInfo(UserInfo receiverInfo)
        {
            if (receiverInfo == null)
            {
                // The name label falls back from NoteName to Name to the "Unknown" resource, and
                // its tooltip always matches the text.
                this.lbName.ToolTip = (this.lbName.Text = this.TryFindResource("Unknown") as string);
                this.lblServiceStaffName.ToolTip = null;
                this.lblServiceStaffName.Text = string.Empty;
                return;
            }
            string tip;
            if (string.IsNullOrWhiteSpace(tip = receiverInfo.NoteName))
            {
                if (string.IsNullOrWhiteSpace(tip = receiverInfo.Name))
                {
                    tip = (this.TryFindResource("Unknown") as string);
                }
            }
            this.lbName.ToolTip = (this.lbName.Text = tip);

            string customerName = receiverInfo.CustomerName;
            string serviceCode = receiverInfo.CustomerServiceCode;
            // The service label shows "name(code)" when a customer name exists, the code alone
            // when only the code exists, and nothing when both are empty. Example: "N" and "C1"
            // give "N(C1)"; a missing name with code "C1" gives "C1".
            if (string.IsNullOrEmpty(customerName))
            {
                if (string.IsNullOrEmpty(serviceCode))
                {
                    this.lblServiceStaffName.ToolTip = null;
                    this.lblServiceStaffName.Text = string.Empty;
                    return;
                }

                this.lblServiceStaffName.ToolTip = (this.lblServiceStaffName.Text = serviceCode);
                return;
            }
            this.lblServiceStaffName.ToolTip = (this.lblServiceStaffName.Text = string.Format("{0}({1})", customerName, serviceCode));
        }

        /// <summary>
        /// 读取个人设置
        /// </summary>
        private void ReadIMPersionSetting()
        {
            IMSettingConfig config = IMSettingHelper.IMSettingConfig;
            // With no stored config the defaults stay: Enter sends and the menu keeps its current
            // items and width.
            if (config != null)
            {
                mEnter = !config.IsCtrlEnter;
                if (config.IsCtrlEnter)
                {
                    this.menuItem1.IsChecked = false;
                    this.menuItem2.IsChecked = true;
                    this.menuItem1.Tag = this.TryFindResource("Enter1") as string;
                    this.menuItem2.Tag = this.TryFindResource("CtrlEnter1") as string;
                    this.btnEnter.ToolTip = this.TryFindResource("ToolTip2") as string;
                }
                else
                {
                    this.menuItem1.IsChecked = true;
                    this.menuItem2.IsChecked = false;
                    this.menuItem1.Tag = this.TryFindResource("Enter") as string;
                    this.menuItem2.Tag = this.TryFindResource("CtrlEnter") as string;
                    this.btnEnter.ToolTip = this.TryFindResource("ToolTip1") as string;
                }
                // A missing value counts as true. The menu then uses the "PrintScreen2" label and
                // is 175 wide; false uses "PrintScreen1" and 155, sized to the different label.
                bool isPrintScreenHiddenOwnerWindow = config.PrintScreenHiddenOwnerWindow ?? true;//点击截屏和呼出截屏设置前的窗口都被隐藏
                if (isPrintScreenHiddenOwnerWindow)
                {
                    printScreenItem.Tag = this.TryFindResource("PrintScreen2") as string;//截屏和呼出截屏设置前的窗口都被隐藏
                    printScreenMenu.Width = 175;
                }
                else
                {
                    printScreenItem.Tag = this.TryFindResource("PrintScreen1") as string;//截屏开始前的窗口被隐藏
                    printScreenMenu.Width = 155;
                }
            }
        }

        private void InitTopMessageRecord(Action action)
        {
            // Staff load history for the customer (ToUserId), and a customer loads it for itself
            // (FromUserId).
            string userId = this.TextChatRecord.FromUserId;
            if (ChatConst.CurrentUserIsStaff)
            {
                userId = this.TextChatRecord.ToUserId;
            }
            IMessageRecordService service = new MessageRecordService();
            new AsyncRequestExecuter<MessageRecordsResponse>()
                .ConfigureRequest(service.GetTextServiceTopMessageRecords(userId, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog("Chat", this.TryFindResource("GetTopMessageRecordsError") as string, "response is empty.");
                        return;
                    }
                    string code = res.Code;
                    // Only Code "200" with a non-empty RecordList is shown; other codes and empty
                    // lists are only logged.
                    if (code != "200")
                    {
                        LogHelper.ExceptionLog("Chat", userId + " get web top message record fail, code is " + code, res.ErrMsg);
                        return;
                    }
                    var list = res.RecordList;
                    if (list == null || list.Count == 0)
                    {
                        LogHelper.OperationLog("Chat", userId + " get web top message record list is empty");
                        return;
                    }
                    // Records are walked newest first and each is inserted at index 0, so after
                    // the loop the oldest record sits at the top and the newest just above the
                    // live messages.
                    List<MessageRecord> result = list.OrderByDescending(p => p.CreateDate).ToList();
                    // This local shadows the field of the same name and only marks the first
                    // record that is not a TextService message.
                    bool isFirst = true;//标记第一条要推送时间的消息
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        DateTime lastSendTime = _latetMsgTime;
                        DateTime sendTime = DateTime.MinValue;
                        foreach (var item in result)
                        {
                            DisplayMessageModel model = HistoryDisplayManager.Display(item, userId, false);
                            MessageBase msg = model.SendData;
                            if (msg != null)
                            {
                                sendTime = msg.SendTime;
                            }

                            ESMessageType mesType = model.ESMessageType;
                            // The first non-TextService record fixes the starting time. If it is
                            // newer than the last separator, that separator time moves up to it.
                            // Otherwise the record's time is replaced by the old separator time,
                            // so the comparisons below start from there.
                            if (isFirst && mesType != ESMessageType.TextService)
                            {
                                isFirst = false;
                                if (lastSendTime < sendTime)//比当前时间早的，将会插入一个提示的时间角标
                                {
                                    _latetMsgTime = lastSendTime = sendTime;
                                }
                                else
                                {
                                    sendTime = lastSendTime;
                                }
                            }

                            // lastSendTime still holds the time of the newer record handled before
                            // this one, so the separator test compares each older record with its
                            // newer neighbour. TextService records do not advance lastSendTime.
                            DisplayRecordMessage(model, lastSendTime);
                            if (mesType != ESMessageType.TextService)
                            {
                                lastSendTime = sendTime;
                            }

                            // History the other side sent is marked Arrived; WriteMessageStatus
                            // skips messages that do not need a receipt or are no longer Unread.
                            if (model.DisplayType == DisplayType.Received)
                            {
                                WriteMessageStatus(msg, MessageStatus.Arrived);
                            }
                        }
                        // A final separator for the oldest shown time is placed at the very top,
                        // unless no time was ever recorded.
                        if(lastSendTime != default(DateTime))
                        {
                            TimeDisControl timeDis = new TimeDisControl(DateUtils.GetTime(lastSendTime));
                            tbChatView.Items.Insert(0, timeDis);
                        }
                    }));
                })
                .Error(response =>
                {
                    StringBuilder errSb = new StringBuilder();
                    Exception ex = response.ErrorException;
                    if (ex != null)
                    {
                        errSb.AppendLine(ex.ToString());
                    }
                    errSb.Append(response.Content);

                    LogHelper.ExceptionLog("Chat", userId + " get web top message record error.", errSb.ToString());
                    // Errors are logged and also shown in a message box, unlike the ad request,
                    // which only logs.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        string msg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out msg, this.TryFindResource("GetTopMessage") as string))
                        {
                            msg = this.TryFindResource("GetTopMessageConnectError") as string;
                        }
                        ScpMessageBox.Show(msg, MessageBoxImage.Error);
                    }));
                })
                .SetFinallyHandler(() =>
                {
                    // The action runs in the finally handler, on the UI thread, whether the
                    // history load succeeded or failed. ShowMessage relies on this to show live
                    // messages after the history step.
                    if (action != null)
                    {
                        this.Dispatcher.Invoke(action);
                    }
                })
                .ExecuteSynch(true);
        }

        /// <summary>
        /// 根据服务编码查询服务对象，服务编码也称客户编号
        /// </summary>
        /// <param name="serviceCode"></param>
        /// <returns></returns>
        private Customer GetCustomer(string serviceCode)
        {
            // Waits up to three seconds and then reads the result. When there is no result or no
            // Data, content and exception are logged, the error message is shown, and null is
            // returned.
            Customer customer = null;
            ICustomerService customerSrv = new CustomerService();
            var task = customerSrv.GetCustomer(serviceCode, ChatConst.CurrentUser.AccessToken);
            task.Wait(3000);
            if (task.Result != null && task.Result.Data != null)
            {
                customer = task.Result.Data;
            }
            else
            {
                LogHelper.ExceptionLog("Chat", "Error getting customer information", task.Result?.Content);
                LogHelper.ExceptionLog("Chat", "Error getting customer information", task.Result?.ErrorException);
                ScpMessageBox.Show(task.Result?.ErrorMessage, MessageBoxImage.Asterisk);
            }
            return customer;
        }

        #endregion

        #region 显示消息记录

        private bool TryGetTimeDisControl(DateTime msgTime, out UserControl control)
        {
            DateTime retValue;
            // DateUtils.CheckIsDisplayTime decides whether msgTime is far enough from the last
            // separator. When it is, the returned time becomes the new _latetMsgTime and a
            // separator control is built for it.
            if (!DateUtils.CheckIsDisplayTime(_latetMsgTime, msgTime, out retValue))
            {
                control = null;
                return false;
            }

            _latetMsgTime = retValue;
            control = new TimeDisControl(DateUtils.GetTime(retValue));
            return true;
        }

        private bool TryGetTimeDisControl(DateTime msgTime, DateTime lastTime, out UserControl control, bool isDesc = false)
        {
            DateTime retValue;
            // Overload for history, where the reference time is passed in and isDesc tells
            // DateUtils that times are being walked newest first. It also overwrites
            // _latetMsgTime, so the time used for the next live message follows the last history
            // separator built.
            if (!DateUtils.CheckIsDisplayTime(lastTime, msgTime, out retValue, isDesc))
            {
                control = null;
                return false;
            }

            _latetMsgTime = retValue;
            control = new TimeDisControl(DateUtils.GetTime(retValue));
            return true;
        }

        /// <summary>
        /// 显示一条正常的消息
        /// </summary>
        private void DisplayMessage(DisplayMessageModel model)
        {
            MessageBase message = model.SendData;
            string id = message.MessageId;
            // A second message with an already shown id is logged with its serialized model and
            // skipped. This guards against the same message arriving twice, for example once as
            // history and once live.
            if (!this._cacheAllMessage.TryAdd(id, message))
            {
                StringBuilder sb = new StringBuilder("web filter displayed message:");
                sb.AppendLine(id);
                sb.Append(JsonHelper.SerializeObject(model, true));
                LogHelper.OperationLog("Chat", sb.ToString());
                return;
            }

            // UI work is queued with BeginInvoke, so this can be called from message threads
            // without blocking. Errors while building the control are logged and the message is
            // then missing from the view while its id stays cached.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    UserControl control = MessageDisplayProvider.GetControl(model, true, this.TextChatRecord);
                    ISupportDisplay display = control as ISupportDisplay;
                    if (display != null)
                    {
                        // Live controls report withdrawals and finished image uploads back here;
                        // ImageMessageSended performs the actual image send.
                        display.Withdrawed += MessageControl_Withdrawed;
                        display.MessageSended += ImageMessageSended;
                    }
                    AddMessageToChatView(control, model);
                }
                catch (Exception ex)
                {
                    LogHelper.ExceptionLog("Chat", "display message error：", ex);
                }
            }));
        }

        private void AddMessageToChatView(UserControl control, DisplayMessageModel model)
        {
            var items = this.tbChatView.Items;

            MessageBase msg = model.SendData;
            // A message without data gets DateTime.MaxValue as its time. System-type messages
            // never receive a time separator.
            DateTime msgTime = msg == null ? DateTime.MaxValue : msg.SendTime;

            UserControl timeDis;
            if (model.MessageDisplayType != MessageDisplayType.System && TryGetTimeDisControl(msgTime, out timeDis))
            {
                items.Add(timeDis);
            }
            items.Add(control);
            this.scrollViewer.ScrollToEnd();
        }

        /// <summary>
        /// 显示消息记录
        /// </summary>
        private void DisplayRecordMessage(DisplayMessageModel model, DateTime lastSendTime)
        {
            MessageBase message = model.SendData;
            string id = message.MessageId;
            // Duplicate ids are dropped silently here, without the log entry DisplayMessage
            // writes.
            if (!this._cacheAllMessage.TryAdd(id, message))
            {
                return;
            }
            UserControl control = MessageDisplayProvider.GetControl(model, false, this.TextChatRecord);
            ISupportDisplay display = control as ISupportDisplay;
            if (display != null)
            {
                display.Withdrawed += MessageControl_Withdrawed;
            }

            UserControl timeDis;
            var items = this.tbChatView.Items;
            // Both inserts go to index 0: the separator first, then the message, so the message
            // ends above its separator and the separator sits between it and the newer content
            // below.
            if (model.MessageDisplayType != MessageDisplayType.System && TryGetTimeDisControl(message.SendTime, lastSendTime, out timeDis, true))
            {
                items.Insert(0, timeDis);
            }
            items.Insert(0, control);
            this.scrollViewer.ScrollToEnd();
        }

        private void ImageMessageSended(object sender, MessageSendedEventArgs e)
        {
            // Raised by an image control once its upload finished; the image message then goes out
            // through the message center.
            this.MessageCenterService.SendMessage(e.MessageSendData, ESMessageType.Image, RequestType.None, true, false);
        }

        private void MessageControl_Withdrawed(object sender, WithdrawedEventArgs e)
        {
            // Forced, so the Withdraw receipt is sent even when the message is no longer Unread.
            WriteMessageStatus(e.MessageData, MessageStatus.Withdraw, true);
        }

        /// <summary>
        /// 显示一条纯文本系统消息
        /// </summary>
        /// <param name="content"></param>
        private void DisplaySystemMessage(string content)
        {
            // Runs synchronously through Invoke. System texts get no time separator and are not
            // cached, so the same text can appear many times.
            this.Dispatcher.Invoke(new Action(() =>
            {
                UserControl control = new SystemMessageControl(content);
                tbChatView.Items.Add(control);
                scrollViewer.ScrollToEnd();
            }));
        }

        /// <summary>
        /// 批量显示状态消息
        /// </summary>
        /// <param name="list"></param>
        private void HandleStatusMessage(List<StatusMessage> list)
        {
            // Applies each status in list order through the single-message overload.
            foreach (StatusMessage msg in list)
            {
                HandleStatusMessage(msg);
            }
        }

        /// <summary>
        /// 显示状态消息
        /// </summary>
        /// <param name="msg"></param>
        public void HandleStatusMessage(StatusMessage msg)
        {
            MessageBase desMesage;
            // Only messages already shown are updated; statuses for unknown ids are dropped.
            if (_cacheAllMessage.TryGetValue(msg.MessageId, out desMesage))
            {
                desMesage.MessageStatus = msg.MessageStatus; //不需要修改界面，如果界面更新，会导致时间标签地混乱
            }
        }

        public void ShowMessage(List<DisplayMessageModel> model, List<StatusMessage> list)
        {
            // The first batch, when the robot is off, waits for the history load and is shown from
            // its completion action. isFirst is cleared right after that call returns. Later
            // batches, and all batches when the robot is on, are queued straight to the UI thread.
            if (this.isFirst && !ChatConst.IsShowRobot)
            {
                this.InitTopMessageRecord(() =>
                {
                    if (model != null)
                    {
                        foreach (var item in model)
                        {
                            this.ShowMessage(item);
                        }
                    }
                    HandleStatusMessage(list);
                });
                this.isFirst = false;
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (model != null)
                    {
                        foreach (var item in model)
                        {
                            this.ShowMessage(item);
                        }
                    }
                    HandleStatusMessage(list);
                }));
            }
        }

        private void StartUpload(string md5)
        {
            // ShowDoc makes sure the "Document" panel exists in the cache before the indexer reads
            // it; the two methods below rely on the same order.
            this.ShowDoc();
            TransmissionPanel panel = _cacheControl["Document"] as TransmissionPanel;
            panel.StartUpload(md5);
        }

        private void DownloadFile(CloudFileMetadata fileMetadata)
        {
            this.ShowDoc();
            TransmissionPanel panel = _cacheControl["Document"] as TransmissionPanel;
            panel.StartDownload(fileMetadata);
        }

        public void ShowDocFile(string fileName, string md5, long length)
        {
            this.ShowDoc();
            TransmissionPanel panel = _cacheControl["Document"] as TransmissionPanel;
            panel.DownloadFile(fileName, md5, length);
        }

        public void ShowMessage(DisplayMessageModel model)
        {
            if (model == null)
            {
                return;
            }
            // The switch only handles side effects for document and remote messages. Every
            // non-null model, whatever its type, is then displayed and marked Arrived after the
            // switch.
            switch (model.ESMessageType)
            {
                case ESMessageType.Chat:
                    break;
                case ESMessageType.Document:
                    MessageBase msg = model.SendData;
                    DocMessage docMes = msg as DocMessage;
                    DocMessageType operType = docMes.DocMessageType;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Upload means the other side offers a file: its metadata is read from
                        // DataSource and handed to the panel for download. RequestAccepted means
                        // the other side accepted our offer, and Identify, the MD5 set by
                        // TransmissionFile, is passed to StartUpload.
                        if (operType == DocMessageType.Upload)//接收
                        {
                            this.ShowDoc();
                            CloudFileMetadata fileMetadata = JsonHelper.DeserializeJsonToObject<CloudFileMetadata>(docMes.DataSource.ToString());
                            TransmissionPanel docTestPanel = _cacheControl["Document"] as TransmissionPanel;
                            docTestPanel.DownloadFile(fileMetadata);
                        }
                        else if (operType == DocMessageType.RequestAccepted)//发送
                        {
                            this.ShowDoc();
                            //开始上传
                            this.StartUpload(docMes.Identify);
                        }
                        else if (operType == DocMessageType.ReceiveReply)
                        {
                            if (docMes.DataSource != null)
                            {
                                this.ShowDoc();
                                CloudFileMetadata fileMetadata = JsonHelper.DeserializeJsonToObject<CloudFileMetadata>(docMes.DataSource.ToString());
                                this.DownloadFile(fileMetadata);
                            }
                        }
                        else if (operType == DocMessageType.SendSuccess)
                        {
                            // Finish and cancel notices only touch an existing transfer panel; the
                            // second argument tells it whether this side sent the file.
                            if (_cacheControl.ContainsKey("Document"))
                            {
                                TransmissionPanel docTestPanel = _cacheControl["Document"] as TransmissionPanel;
                                docTestPanel.CloselFile(docMes.Identify, model.DisplayType == DisplayType.Sended);
                            }
                        }
                        else if (operType == DocMessageType.SendCancel)
                        {
                            if (_cacheControl.ContainsKey("Document"))
                            {
                                TransmissionPanel docTestPanel = _cacheControl["Document"] as TransmissionPanel;
                                docTestPanel.CancelFile(docMes.Identify, model.DisplayType == DisplayType.Sended);
                            }
                        }
                    }));
                    break;
                case ESMessageType.Image:
                    break;
                case ESMessageType.Remote:
                    MessageBase message = model.SendData;
                    RemoteMessage rMsg = message as RemoteMessage;
                    if (rMsg != null)
                    {
                        // A disconnect removes the Remote tab; an accepted request opens the
                        // remote view through ShowRemote.
                        RemoteCommand remoteCommand = rMsg.RemoteCommand;
                        if (remoteCommand == RemoteCommand.RequestDisconnect || remoteCommand == RemoteCommand.RequestDisconnect)//对方断开死连接
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.tabManager.RemoveTabItem("Remote");
                            }));
                        }
                        else if (remoteCommand == RemoteCommand.RequestAccepted)
                        {
                            this.ShowRemote();
                        }
                    }
                    break;
                case ESMessageType.TextService:
                    break;
                default:
                    break;
            }
            this.DisplayMessage(model);
            this.WriteMessageStatus(model.SendData, MessageStatus.Arrived);
        }

        private void WriteMessageStatus(MessageBase sendData, MessageStatus writeStatus,bool isForceWrite=false)
        {
            // Only messages that need a receipt and are still Unread are reported. Example: a
            // message already Arrived sends no second receipt, unless isForceWrite is set as it is
            // for withdrawals.
            if (sendData == null)
            {
                return;
            }
            if (!sendData.IsNeedReceipt)
            {
                return;
            }
            if (!isForceWrite && sendData.MessageStatus != MessageStatus.Unread)//不强制写且发送状态不是Send，则return
            {
                return;
            }

            // The receipt is sent on a pool thread. The cached message's local status is changed
            // only when SendStatusReceipt returns true. A failure in either step reaches the
            // OnlyOnFaulted continuation and is logged, not rethrown.
            Task.Factory.StartNew(() =>
            {
                bool retValue = this.SendMessageStatus(sendData.MessageId, writeStatus);
                if (!retValue)
                {
                    return;
                }
                sendData.MessageStatus = writeStatus;
            })
            .ContinueWith(task =>
            {
                LogHelper.ExceptionLog("Chat", this.TryFindResource("SendReadStatusError") as string, task.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }


        /// <summary>
        /// 发送消息状态
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        private bool SendMessageStatus(string messageId, MessageStatus status)
        {
            // The receipt reuses the session's jids, is stamped with the current user and the time
            // from EsCloudDateTimeService, and returns the message center's result for
            // SendStatusReceipt.
            StatusMessage msg = new StatusMessage();
            msg.FromUserJid = this.TextChatRecord.FromUserJid;
            msg.ToUserJid = this.TextChatRecord.ToUserJid;
            msg.MessageId = messageId;
            msg.MessageStatus = status;
            msg.ChangedUser = ChatConst.CurrentUser.UserId;
            msg.ChangedTime = EsCloudDateTimeService.Instence().Now;
            return this.MessageCenterService.SendStatusReceipt(msg);
        }

        #endregion

        private void TabManager_TabControlClosing(object sender, EventArgs e)
        {
            // Closing the whole tab control only hides the tab column; cached panels stay in
            // _cacheControl.
            TabControlIsShow = false;
        }

        private void tabManager_TabItemClosing(object sender, ClosingEventArgs e)
        {
            // A cached panel decides through CloseControl whether its tab may close; keys not in
            // the cache leave e.Cancel as the tab manager set it.
            if (_cacheControl.ContainsKey(e.Key))
            {
                if (_cacheControl[e.Key].CloseControl())
                {
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// 显示远程页签
        /// </summary>
        private void ShowRemote()
        {
            // All work runs through Invoke so this can be called from message threads.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Outside the CN area no tab is used. A remote service for the other party is
                // fetched, told whether the current user is staff, and cached once per user id.
                if (!UserSession.Current.IsCNArea)
                {
                    IRemoteService remoteService;
                    string otherUserId = this.TextChatRecord.ToUserId;
                    if (!this._cacheVNCRemoteService.TryGetValue(otherUserId, out remoteService))
                    {
                        remoteService = RemoteServiceManager.GetInstance().GetRemoteService(otherUserId);
                        remoteService.CurrentUserIsStaff = ChatConst.CurrentUserIsStaff;
                        this._cacheVNCRemoteService.TryAdd(otherUserId, remoteService);
                    }
                    return;
                }

                TabControlIsShow = true;
                if (!this.tabManager.IsExist("Remote"))
                {
                    ISupportTabContent content;
                    if (_cacheControl.ContainsKey("Remote"))
                    {
                        content = _cacheControl["Remote"] as RemoteManagerControl;
                    }
                    else
                    {
                        content = new RemoteManagerControl(this.TextChatRecord);
                        content.ControlClosing += Content_ControlClosing;
                        _cacheControl.TryAdd("Remote", content);
                    }
                    // In the CN area a RemoteManagerControl tab is shown and reused. Its
                    // ControlClosing event removes the tab while the control stays cached.
                    this.tabManager.AddTabItem("RemoteControl", "Remote", content);
                }
            }));
        }

        private void ShowDoc()
        {
            TabControlIsShow = true;
            if (tabManager.IsExist("Document"))
            {
                return;
            }
            ISupportTabContent content;
            if (_cacheControl.ContainsKey("Document"))
            {
                content = _cacheControl["Document"] as TransmissionPanel;
            }
            else
            {
                content = new TransmissionPanel(this.TextChatRecord);
                content.ControlClosing += Content_ControlClosing;
                TransmissionPanel panel = content as TransmissionPanel;
                // The TransmissionChanged handler is attached only when the panel is created, so
                // reopening the tab does not attach it again.
                panel.TransmissionChanged += this.SingleChatControl_TransmissionChanged;
                _cacheControl.TryAdd("Document", content);
            }
            tabManager.AddTabItem("TransferFile", "Document", content);
        }

        private void SingleChatControl_TransmissionChanged(object sender, TransmissionChangedEventArgs e)
        {
            // A transfer step is shown as a System message (no time separator), then stamped with
            // the session's ApplyId and sent through the message center.
            DisplayMessageModel model = new DisplayMessageModel(false, 0);
            model.Content = e.DocMessage.Content;
            model.SendData = e.DocMessage;
            model.DisplayType = DisplayType.Sended;
            model.ESMessageType = ESMessageType.Document;
            model.MessageDisplayType = MessageDisplayType.System;
            DisplayMessage(model);

            e.DocMessage.SessionId = this.TextChatRecord.ApplyId;
            this.MessageCenterService.SendMessage(e.DocMessage, ESMessageType.Document, e.RequestType, true, false);
        }

        private void ShowHistory()
        {
            TabControlIsShow = true;
            if (this.tabManager.IsExist("History"))
            {
                return;
            }
            ISupportTabContent content;
            if (_cacheControl.ContainsKey("History"))
            {
                content = _cacheControl["History"] as ChatHistoryControl;
            }
            else
            {
                content = new ChatHistoryControl(this.TextChatRecord);
                // History and quick phrases are flagged as text-service content for their panels.
                content.IsTextService = true;
                content.ControlClosing += Content_ControlClosing;
                _cacheControl.TryAdd("History", content);
            }
            this.tabManager.AddTabItem("History", "History", content);
        }

        private void ShowPhrase()
        {
            TabControlIsShow = true;
            if (this.tabManager.IsExist("Phrase"))
            {
                return;
            }
            ISupportTabContent content;
            if (_cacheControl.ContainsKey("Phrase"))
            {
                content = _cacheControl["Phrase"] as QuickPhrasePanel;
            }
            else
            {
                // The phrase panel receives the input box; double-clicking a phrase inserts its
                // Content at the caret.
                content = new QuickPhrasePanel(this.TextChatRecord, this.richTextInput);
                (content as QuickPhrasePanel).DoubleClicked += QuickPhrase_DoubleClicked;
                content.IsTextService = true;
                content.ControlClosing += Content_ControlClosing;
                _cacheControl.TryAdd("Phrase", content);
            }
            this.tabManager.AddTabItem("QuickPhrase", "Phrase", content);
        }

        private void QuickPhrase_DoubleClicked(object sender, QuickPhraseEventArgs e)
        {
            if (e.QuickPhrase != null)
            {
                this.richTextInput.InsertText(e.QuickPhrase.Content);
            }
        }

        private void Content_ControlClosing(object sender, ClosingEventArgs e)
        {
            // Panels close their own tab by key; the panel object stays in the cache and is reused
            // by the next Show call.
            this.tabManager.RemoveTabItem(e.Key);
        }

        private void imgRequest_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IRemoteService oldRemoteService;
            // A remote session that can still be brought to front, or a Remote tab that is already
            // open, stops a second request.
            if (_cacheVNCRemoteService.TryGetValue(this.TextChatRecord.ToUserId, out oldRemoteService) && oldRemoteService.TopToFront())
            {
                return;
            }
            if (this.TabControlIsShow && tabManager.IsExist("Remote"))
            {
                return;
            }

            // The request is only sent while the other party is online. It carries a fresh
            // RsessionId, shows a "request sent" note and opens the remote view at once.
            if (this.TextChatRecord.ToUserStatus)
            {
                RemoteMessage msg = new RemoteMessage(this.TextChatRecord.ApplyId);
                msg.FromUserJid = this.TextChatRecord.FromUserJid;
                msg.ToUserJid = this.TextChatRecord.ToUserJid;
                string userName = this.CurrentUserNickname;
                msg.Content = userName + this.TryFindResource("RequestControl");
                msg.SourceType = SourceType.SIM;
                msg.ToUserName = this.TextChatRecord.ReceiverInfo.Name;
                msg.FromUserName = userName;
                msg.RemoteCommand = RemoteCommand.ControlRequest;
                msg.RsessionId = Guid.NewGuid().ToString("N");
                this.MessageCenterService.SendMessage(msg, ESMessageType.Remote, RequestType.Message, true, false);
                DisplaySystemMessage(this.TryFindResource("RequestSent") as string);
                ShowRemote();
            }
            else
            {
                ScpMessageBox.Show(this.TryFindResource("OtherOffline") as string, MessageBoxImage.Warning);
            }
        }

        private void printScreenButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering starts the 500 ms delay before the options menu opens and highlights the
            // button right away.
            StartPrintScreenContentMenuTimer();

            lblPrintScreen.Foreground = _mouseOverFontBrush;
            imgPrintScreen.Source = _mouseOverScreentPrintImgBrush;
        }

        private void StartPrintScreenContentMenuTimer()
        {
            var timer = _printScreenContentMenuTimer;

            if (timer == null)
            {
                // This DispatcherTimer constructor starts the timer immediately; later calls
                // restart the timer that already exists.
                timer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, ShowPrintScreenContentMenu, Dispatcher);
                _printScreenContentMenuTimer = timer;
            }
            else
            {
                timer.Interval = TimeSpan.FromMilliseconds(500);
                timer.Start();
            }
        }

        private void ShowPrintScreenContentMenu(object sener, EventArgs e)
        {
            // Settings are re-read each time the menu opens, so its label and width match the last
            // saved choice.
            ReadIMPersionSetting();

            this.printScreenMenu.Placement = PlacementMode.Top;
            this.printScreenMenu.HorizontalOffset = -30d;
            this.printScreenMenu.PlacementTarget = this.printScreenButton;

            this.printScreenMenu.Visibility = Visibility.Visible;
            this.printScreenMenu.IsOpen = true;
            _printScreenMenuIsOpen = true;
        }
        private void printScreenButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the button cancels the pending open. The highlight is kept while the menu is
            // open, because the pointer may be moving into the menu.
            DisposePrintScreenContentMenuTimer();

            if (!this.printScreenMenu.IsOpen)
            {
                lblPrintScreen.Foreground = _mouseLeaveFontBrush;
                imgPrintScreen.Source = _mouseLeaveScreentPrintImgBrush;
            }
        }

        private void DisposePrintScreenContentMenuTimer()
        {
            var timer = _printScreenContentMenuTimer;
            if (timer != null)
            {
                _printScreenContentMenuTimer = null;
                timer.Stop();
            }
        }

        private void printScreenMenu_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The close delay is only started when the pointer is outside both the menu and the
            // button.
            if (CanClosePrintScreenContentMenu())
            {
                StartPrintScreenContentMenuCloseTimer();
            }
        }

        private bool CanClosePrintScreenContentMenu()
        {
            // Pointer coordinates relative to the menu. As a side effect, the button highlight
            // follows whether the pointer is over the button.
            Point point = Mouse.GetPosition(this.printScreenMenu);
            double dx = point.X;
            double dy = point.Y;

            bool outOfButton = OutOfPrintScreenButton();
            if (outOfButton)
            {
                lblPrintScreen.Foreground = _mouseLeaveFontBrush;
                imgPrintScreen.Source = _mouseLeaveScreentPrintImgBrush;
            }
            else
            {
                lblPrintScreen.Foreground = _mouseOverFontBrush;
                imgPrintScreen.Source = _mouseOverScreentPrintImgBrush;
            }

            // True only when the pointer is outside the menu's rectangle and outside the button.
            // Example: at (-5, 10) relative to the menu and away from the button, the menu may
            // close.
            return ((dx < 0 || dy < 0 || dx > this.printScreenMenu.ActualWidth || dy > this.printScreenMenu.ActualHeight) && outOfButton);
        }

        private bool OutOfPrintScreenButton()
        {
            Point point = Mouse.GetPosition(this.printScreenButton);
            double dx = point.X;
            double dy = point.Y;

            return (dx < 0 || dy < 0 || dx > this.printScreenButton.ActualWidth || dy > this.printScreenButton.ActualHeight);
        }

        private void StartPrintScreenContentMenuCloseTimer()
        {
            var timer = _printScreenContentMenuCloseTimer;
            if (timer == null)
            {
                // Started immediately by this constructor, like the open timer above.
                timer = new DispatcherTimer(TimeSpan.FromMilliseconds(200), DispatcherPriority.Normal, ClosePrintScreenContentMenu, Dispatcher);
                _printScreenContentMenuCloseTimer = timer;
            }
            else
            {
                timer.Interval = TimeSpan.FromMilliseconds(200);
                timer.Start();
            }
        }

        private void ClosePrintScreenContentMenu(object sener, EventArgs e)
        {
            // The timer is disposed first, so each close attempt fires once; the pointer is
            // checked again because it may have come back during the 200 ms.
            DisposePrintScreenContentMenuCloseTimer();
            if (CanClosePrintScreenContentMenu())
            {
                this.printScreenMenu.IsOpen = false;
            }
        }

        private void DisposePrintScreenContentMenuCloseTimer()
        {
            var timer = _printScreenContentMenuCloseTimer;
            if (timer != null)
            {
                _printScreenContentMenuCloseTimer = null;
                // The Tick handler is removed as well as the timer stopped, so a dropped timer
                // cannot close the menu later.
                timer.Tick -= this.ClosePrintScreenContentMenu;
                timer.Stop();
            }
        }

        private void printScreenMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Whatever closed the menu, the close timer is dropped, the open flag cleared and the
            // button restored to its normal look.
            DisposePrintScreenContentMenuCloseTimer();
            _printScreenMenuIsOpen = false;
            lblPrintScreen.Foreground = _mouseLeaveFontBrush;
            imgPrintScreen.Source = _mouseLeaveScreentPrintImgBrush;
        }

        private void printScreenItem_Click(object sender, RoutedEventArgs e)
        {
            DisposePrintScreenContentMenuTimer();
            DisposePrintScreenContentMenuCloseTimer();
            // The screenshot is taken only after the menu has really closed. Removing before
            // adding keeps the one-shot handler attached once even after repeated clicks.
            this.printScreenMenu.IsOpen = false;

            this.printScreenMenu.Closed -= PrintScreenMenu_Closed;
            this.printScreenMenu.Closed += PrintScreenMenu_Closed;
        }

        private void printScreenHiddenOwnerWindowSetting_Click(object sender, RoutedEventArgs e)
        {
            // The menu is hidden and closed first; the toggle runs later at Background priority.
            this.printScreenMenu.Visibility = Visibility.Hidden;
            this.printScreenMenu.IsOpen = false;
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                bool isPrintScreenHiddenOwnerWindow = printScreenHiddenOwnerWindow.IsChecked;

                IMSettingConfig config = IMSettingHelper.IMSettingConfig;

                // The check mark is flipped by hand, the label is switched to match, and the new
                // value is written to the saved settings.
                if (isPrintScreenHiddenOwnerWindow)
                {
                    printScreenHiddenOwnerWindow.IsChecked = false;
                    config.PrintScreenHiddenOwnerWindow = false;
                    printScreenItem.Tag = this.TryFindResource("PrintScreen1") as string;//截屏开始前的窗口被隐藏
                }
                else
                {
                    printScreenHiddenOwnerWindow.IsChecked = true;
                    config.PrintScreenHiddenOwnerWindow = true;
                    printScreenItem.Tag = this.TryFindResource("PrintScreen2") as string;//截屏和呼出截屏设置前的窗口都被隐藏
                }

                //保存用户配置信息
                IMSettingHelper.Write(config);
            }));
        }

        private void imgPrintScreen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The icon is disabled during the click to block re-entry. CallScreenShot returns as
            // soon as its task is started, so it is _isScreenShot that blocks a second capture
            // while one is running.
            if (!imgPrintScreen.IsEnabled)
            {
                return;
            }

            imgPrintScreen.IsEnabled = false;
            try
            {
                DisposePrintScreenContentMenuTimer();
                DisposePrintScreenContentMenuCloseTimer();

                // With the menu open, the capture is deferred until the menu has closed, so the
                // menu does not appear in the screenshot.
                if (this._printScreenMenuIsOpen)
                {
                    this.printScreenMenu.IsOpen = false;
                    this.printScreenMenu.Closed -= PrintScreenMenu_Closed;
                    this.printScreenMenu.Closed += PrintScreenMenu_Closed;
                    return;
                }
                CallScreenShot();
            }
            finally
            {
                imgPrintScreen.IsEnabled = true;
            }
        }

        private void PrintScreenMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Detaches itself first, so one menu close triggers one capture.
            this.printScreenMenu.Closed -= PrintScreenMenu_Closed;
            CallScreenShot();
        }

        internal void CallScreenShot()
        {
            // Captures are only allowed while the screenshot button is visible, which
            // CheckButtonVisible limits to Takeover, and while no other capture is running.
            if (printScreenButton.Visibility != Visibility.Visible || this._isScreenShot)
            {
                return;
            }
            this._isScreenShot = true;
            bool isPrintScreenHiddenOwnerWindow = IMSettingHelper.IMSettingConfig.PrintScreenHiddenOwnerWindow ?? true;//点击截屏和呼出截屏设置前的窗口都被隐藏

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // When the setting is on (a missing value counts as on) the parent window is
                    // hidden and the UI thread sleeps 300 ms inside the Invoke before capturing
                    // starts.
                    if (isPrintScreenHiddenOwnerWindow)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.ParentWindow.Hide();
                            System.Threading.Thread.Sleep(300);
                        }));
                    }
                    string returnMsg;
                    if (!ScreenshotManager.StartScreenshot(out returnMsg, ChatConst.SessionKey, "IM", null, null, null, SaveImageWay.File))
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(returnMsg.Trim(), MessageBoxImage.Asterisk);
                        }));
                    }
                    else
                    {
                        // A successful capture returns the saved image path, which is trimmed and
                        // inserted into the input box; an empty path inserts nothing.
                        if (!string.IsNullOrEmpty(returnMsg = returnMsg.Trim()))
                        {
                            _imgPath = returnMsg;
                            string imagePath = returnMsg;

                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.richTextInput.InsertImage(imagePath);
                            }));
                        }
                    }
                }
                finally
                {
                    // The window is shown again in every case, including when it was never hidden.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.ParentWindow.Show();
                    }));
                }
            })
            .ContinueWith(t =>
            {
                // The flag is cleared by the continuation, whether the task succeeded or failed,
                // and faults are logged.
                this._isScreenShot = false;
                if (t.IsFaulted)
                {
                    LogHelper.ExceptionLog("Chat", "Screenshot", t.Exception);
                }
            });
        }

        #region 发送文件和图片

        private void imgSendImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string imgFileName = "";
            Forms.OpenFileDialog imgDialog = new Forms.OpenFileDialog();
            imgDialog.Filter = this.TryFindResource("ImageFormat") as string;//"图片|*.jpg;*.jpeg;*.gif;*.bmp;*.png;*.ico"
            if (imgDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                imgFileName = imgDialog.FileName;
                if (!string.IsNullOrEmpty(imgFileName))
                {
                    // The chosen image is only placed in the input box; it is sent with the next
                    // Send.
                    this.richTextInput.InsertImage(imgFileName);
                }
            }
        }

        private void imgSendFiles_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Files are only offered while the other party is online.
            if (this.TextChatRecord.ToUserStatus)
            {
                Forms.OpenFileDialog imgDialog = new Forms.OpenFileDialog();
                imgDialog.Filter = "All(*.*)|*.*";
                imgDialog.Multiselect = false;
                if (imgDialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    string file = imgDialog.FileName;
                    List<string> extType = new List<string> { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
                    string extName = Path.GetExtension(imgDialog.FileName);//文件类型
                    // The extension match is case-sensitive, so a file ending in ".JPG" is
                    // transferred as FileType.File.
                    if (extType.Contains(extName))
                    {
                        this.TransmissionFile(file, FileType.Image);
                    }
                    else
                    {
                        this.TransmissionFile(file, FileType.File);
                    }
                }
            }
            else
            {
                ScpMessageBox.Show(this.TryFindResource("OtherOffline") as string, MessageBoxImage.Warning);
            }
        }

        private void TransmissionFile(string file, FileType fileType)
        {
            try
            {
                // ShowDoc runs synchronously, so the deferred work below finds the "Document"
                // panel in the cache. The outer try covers ShowDoc and the inner try covers the
                // queued upload.
                this.ShowDoc();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                  try
                  {
                    TransmissionPanel panel = _cacheControl["Document"] as TransmissionPanel;
                    var fileMetadata = panel.UploadFile(file, this.TextChatRecord.ToUserId, fileType);
                    // A null result from UploadFile closes the panel and reports the file as
                    // empty.
                    if (fileMetadata == null)
                    {
                        panel.CloseControl();
                        ScpMessageBox.Show(this.TryFindResource("FileContentEmpty") as string, MessageBoxImage.Error);
                        return;
                    }

                    DocMessage msg = new DocMessage(this.TextChatRecord.ApplyId);
                    msg.FromUserJid = this.TextChatRecord.FromUserJid;
                    msg.ToUserJid = this.TextChatRecord.ToUserJid;
                    msg.FileName = Path.GetFileName(file);
                    // Identify carries the file's MD5; when the other side accepts, ShowMessage
                    // passes it back to StartUpload to start this upload.
                    msg.Identify = fileMetadata.Md5;
                    msg.DataSource = fileMetadata;
                    msg.ToUserName = this.TextChatRecord.ReceiverInfo.Name;
                    msg.FromUserName = this.CurrentUserNickname;
                    msg.SourceType = SourceType.SIM;
                    msg.DocMessageType = DocMessageType.Upload;
                    msg.Content = (this.TryFindResource("RequestSendFile") as string) + msg.FileName;
                    this.MessageCenterService.SendMessage(msg, ESMessageType.Document, RequestType.Message, true, false);
                  }
                  catch (Exception ex)
                  {
                    ScpMessageBox.Show(ex.Message, MessageBoxImage.Error);
                    LogHelper.ExceptionLog("Chat", this.TryFindResource("TransferFileError") as string, ex);
                  }
                }));
            }
            catch (Exception ex)
            {
                ScpMessageBox.Show(ex.Message, MessageBoxImage.Error);
                LogHelper.ExceptionLog("Chat", this.TryFindResource("TransferFileError") as string, ex);
            }
        }

        #endregion

        private void imgHistory_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Both buttons toggle: a visible tab is closed, otherwise the tab is shown or created.
            if (this.TabControlIsShow && tabManager.IsExist("History"))
            {
                this.tabManager.RemoveTabItem("History");
            }
            else
            {
                ShowHistory();
            }
        }

        private void imgPhrase_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.TabControlIsShow && tabManager.IsExist("Phrase"))
            {
                this.tabManager.RemoveTabItem("Phrase");
            }
            else
            {
                ShowPhrase();
            }
        }

        #region 发送信息

        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            // When sending is not allowed, a reason is shown in the chat and the input is kept:
            // one text for a pending request (WaitApply or Apply) and role-specific "not
            // connected" texts otherwise.
            if (!CanSendMessage)
            {
                if (this.TextServiceCommand == TextServiceStatus.WaitApply || this.TextServiceCommand == TextServiceStatus.Apply)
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
                        DisplaySystemMessage(this.TryFindResource("NotConnection") as string);
                    }
                }
                return;
            }
            // Images are collected before the text is read and the input cleared. Whitespace-only
            // text is not sent, and images are handled after the text.
            List<Image> imgList = this.richTextInput.GetRtbImages();//发送富文本

            string text = this.richTextInput.GetText();//发送文字
            this.richTextInput.ClearText();
            if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(text.Trim()))
            {
                this.SendMessage(text);
            }
            this.SendImageMessage(imgList);
        }

        /// <summary>
        /// 发送文本消息
        /// </summary>
        /// <param name="content"></param>
        private void SendMessage(string content)
        {
            TextChatRecord t = this.TextChatRecord;
            MessageBase msg = new MessageBase(t.ApplyId);
            msg.Content = content;
            msg.FromUserJid = t.FromUserJid;
            msg.ToUserJid = t.ToUserJid;
            msg.ToUserName = t.ReceiverInfo.Name;
            msg.FromUserName = CurrentUserNickname;
            msg.SourceType = SourceType.SIM;
            msg.ChatSourceId = this.TextChatRecord.ChatSourceId;
            msg.ChatSource = ChatSourceType.WEB_TEXT;

            DisplayMessageModel model = new DisplayMessageModel(false, 0);
            model.Content = content;
            model.DisplayType = DisplayType.Sended;
            model.ESMessageType = ESMessageType.Chat;
            model.MessageDisplayType = MessageDisplayType.PlainText;
            model.SendData = msg;
            // The message is shown before the sender and receiver ids are checked, so an
            // unsendable message still appears, marked Unarrive.
            this.DisplayMessage(model);

            if (string.IsNullOrEmpty(msg.FromUserId) || string.IsNullOrEmpty(msg.ToUserId))//初始化的时候，把消息发送者和接收者都置空，故在发送的时候判断一下即可
            {
                msg.MessageStatus = MessageStatus.Unarrive;
                return;
            }

            // A valid message goes both through the message center and to the web endpoint via
            // SendWebMessage.
            this.MessageCenterService.SendMessage(msg, ESMessageType.Chat, RequestType.None, true, false);

            SendWebMessage(msg);
        }

        private void SendWebMessage(MessageBase mes)
        {
            IMessageRecordService service = new MessageRecordService();
            // Success is ignored; failures are logged and shown in a message box, using the
            // general error text when it can be recognised and ErrorMessage otherwise.
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(service.SendWebMessage(mes))
                .UseResponseHander(res => { })
                .Error(response =>
                {
                    string errorMsg;
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "send web message", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "send web message", response.Content);
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg, this.TryFindResource("SendWebMessage") as string))
                    {
                        errorMsg = response.ErrorMessage;
                    }

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }

        private void SendImageMessage(List<Image> imgList)
        {
            // In Robot status no image is sent if the input held any, and a note explains why; the
            // text part was already sent by btnEnter_Click.
            if (imgList.Count > 0 && TextServiceCommand == TextServiceStatus.Robot)
            {
                DisplaySystemMessage(this.TryFindResource("RobotCantReceiveImage") as string);
                return;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var img in imgList)
                {
                    // Images without a Tag carry no file path and are skipped. Image messages are
                    // only displayed here; the image control raises MessageSended once its upload
                    // is done, and ImageMessageSended then sends the message.
                    if (img.Tag != null)
                    {
                        string path = img.Tag.ToString();

                        TextChatRecord t = this.TextChatRecord;
                        ImageMessage msg = new ImageMessage(this.TextChatRecord.ApplyId);
                        msg.FromUserJid = t.FromUserJid;
                        msg.ToUserJid = t.ToUserJid;
                        msg.ToUserName = t.ReceiverInfo.Name;
                        msg.FromUserName = CurrentUserNickname;
                        msg.SourceType = SourceType.SIM;
                        msg.LocalFilePath = path;
                        DisplayMessageModel model = new DisplayMessageModel(false, 0);
                        model.DisplayType = DisplayType.Sended;
                        model.ESMessageType = ESMessageType.Image;
                        model.MessageDisplayType = MessageDisplayType.Image;
                        model.SendData = msg;
                        this.DisplayMessage(model);
                    }
                }
            }));
        }

        private void menuItem1_Click(object sender, RoutedEventArgs e)
        {
            // Enter sends; the choice is saved to the shared settings. menuItem2 below selects
            // Ctrl+Enter.
            mEnter = true;
            this.menuItem1.IsChecked = true;
            this.menuItem2.IsChecked = false;
            this.menuItem1.Tag = this.TryFindResource("Enter") as string;
            this.menuItem2.Tag = this.TryFindResource("CtrlEnter") as string;
            this.btnEnter.ToolTip = this.TryFindResource("ToolTip1") as string;
            IMSettingConfig config = IMSettingHelper.IMSettingConfig;
            config.IsCtrlEnter = false;
            IMSettingHelper.Write(config);
        }

        private void menuItem2_Click(object sender, RoutedEventArgs e)
        {
            mEnter = false;
            this.menuItem1.IsChecked = false;
            this.menuItem2.IsChecked = true;
            this.menuItem1.Tag = this.TryFindResource("Enter1") as string;
            this.menuItem2.Tag = this.TryFindResource("CtrlEnter1") as string;
            this.btnEnter.ToolTip = this.TryFindResource("ToolTip2") as string;
            IMSettingConfig config = IMSettingHelper.IMSettingConfig;
            config.IsCtrlEnter = true;
            IMSettingHelper.Write(config);
        }

        private void RichTextInput_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            tbInput_PreviewKeyDown(sender, e);
        }

        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers are compared for exact equality, so only plain Ctrl counts as Ctrl.
            // Example: in Enter mode, Ctrl+Shift+Enter falls through to the plain Enter branch and
            // sends.
            if (mEnter)
            {
                if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control && e.Key == Key.Return)
                {
                    this.richTextInput.RichTextBox.Focus();
                    // A paragraph break is inserted at the caret, and the key is marked handled so
                    // the box does not add a second one.
                    this.richTextInput.RichTextBox.CaretPosition = this.richTextInput.RichTextBox.CaretPosition.InsertParagraphBreak();
                    e.Handled = true;
                }
                else if (e.Key == Key.Return)
                {
                    btnEnter_Click(this, null);
                    e.Handled = true;
                }
            }
            else
            {
                if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control && e.Key == Key.Return)
                {
                    btnEnter_Click(this, null);
                    e.Handled = true;
                }
                else if (e.Key == Key.Return)
                {
                    this.richTextInput.RichTextBox.Focus();
                    this.richTextInput.RichTextBox.CaretPosition = this.richTextInput.RichTextBox.CaretPosition.InsertParagraphBreak();
                    e.Handled = true;
                }
            }
            // Ctrl+V is always routed to the custom paste so images and copied files are handled.
            if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control && e.Key == Key.V)
            {
                tbInput_PasteClick(this, null);
                e.Handled = true;
            }
        }

        private void Img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                // Double-clicking a pasted image opens the file stored in its Tag with the
                // system's default program.
                System.Diagnostics.Process.Start((sender as System.Windows.Controls.Image).Tag.ToString());
            }
            e.Handled = true;
        }

        private List<string> ImgExtensions
        {
            get
            {
                // The extensions are lowercase and List.Contains compares exactly, so ".PNG" does
                // not match.
                if (_imgExtensions == null)
                {
                    List<string> types = new List<string>();
                    types.Add(".jpg");
                    types.Add(".jpeg");
                    types.Add(".png");
                    types.Add(".bmp");
                    types.Add(".gif");
                    _imgExtensions = types;
                }
                return _imgExtensions;
            }
        }

        private void tbInput_PasteClick(object sender, RoutedEventArgs e)
        {
            try
            {
                IDataObject iData;
                iData = System.Windows.Clipboard.GetDataObject();
                // An empty clipboard does nothing.
                if (iData.GetFormats().Length == 0)
                {   /* 剪贴板内容为空 */
                    return;
                }
                // Copied files are filtered by extension; only image files are inserted as images
                // and the other files are ignored.
                if (System.Windows.Clipboard.ContainsFileDropList())
                {
                    StringCollection files = System.Windows.Clipboard.GetFileDropList();
                    List<string> types = ImgExtensions;
                    for (int i = 0; i < files.Count; i++)
                    {
                        string file = files[i];
                        string extName = Path.GetExtension(file);
                        if (types.Contains(extName))
                        {
                            richTextInput.InsertImage(file);
                        }
                    }
                }
                else if (iData.GetDataPresent(typeof(System.Drawing.Bitmap)))
                {
                    System.Drawing.Bitmap bm = (System.Drawing.Bitmap)iData.GetData(typeof(System.Drawing.Bitmap));
                    if (System.Windows.Clipboard.ContainsImage())
                    {
                        //获取临时文件夹
                        string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SCP", "CopyIMG");
                        if (!System.IO.Directory.Exists(path))
                        {
                            System.IO.Directory.CreateDirectory(path);
                        }
                        string logPath = System.IO.Path.Combine(path, "tmp" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".bmp");
                        bm.Save(logPath);

                        ImageExpender img = new ImageExpender();
                        if (!string.IsNullOrWhiteSpace(logPath))
                        {
                            img.MouseLeftButtonDown += Img_MouseLeftButtonDown;
                        }
                        img.IsEnabled = true;
                        img.Height = 60;
                        BitmapSource bms = System.Windows.Clipboard.GetImage();
                        img.Source = bms;
                        // Images are 60 high by default; above 100 in either dimension they are
                        // scaled to 20 percent. Example: 800x600 becomes 160x120, while 90x90
                        // stays at height 60.
                        if (bms.Height > 100 || bms.Width > 100)
                        {
                            img.Height = bms.Height * 0.2;
                            img.Width = bms.Width * 0.2;
                        }
                        img.Tag = logPath;
                        img.Stretch = Stretch.Uniform;
                        img.ImageType = "Image";
                        // This InlineUIContainer constructor inserts the image at the start of the
                        // current selection.
                        new InlineUIContainer(img, richTextInput.RichTextBox.Selection.Start);
                    }
                }
                else
                {
                    // Anything else is handed to the rich text box's normal paste.
                    this.richTextInput.RichTextBox.Paste();
                }

            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Chat", "get Clipboard image fail.", ex);
                /*剪贴板中数据无法以图片形式转换----...*/
            }
        }

        #endregion

        public ITextCustomerService TextCustomerService
        {
            get
            {
                // Created on first use and reused afterwards.
                if (textCustomerService == null)
                {
                    textCustomerService = new TextCustomerService();
                }
                return textCustomerService;
            }
        }

        /// <summary>
        /// 忽略
        /// </summary>
        private void ignoreBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Listeners are told first that the pending request was handled, then the chat is
            // ignored on the server.
            if (RequestProcessed!=null)
            {
                RequestProcessed.Invoke(this, new WaitingTakeOverArgs(TextChatRecord));
            }
            IgnoreChat();
        }

        /// <summary>
        /// 当客服忽略chat时
        /// </summary>
        public void IgnoreChat()
        {
            // The status becomes End before the request is sent, so the buttons hide at once; a
            // "404" reply or a request error puts it back to WaitApply.
            this.TextServiceCommand = TextServiceStatus.End;
            this.TextChatRecord.StopTimer();
            var spinner = new Spinner();
            spinner.Owner = this.ParentWindow;

            // Each ignore call uses a new request id.
            string requestId = Guid.NewGuid().ToString("N");
            new AsyncRequestExecuter<SimpleResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(this.TextCustomerService.IgnoreChat(this.TextChatRecord.ToUserId, this.TextChatRecord.ProductCode, this.TextChatRecord.FromUserId, this.TextChatRecord.ImRecordId, requestId, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander((res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog("Chat", "ignore chat error", "response is empty.");
                        return;
                    }
                    if (res.Code == "404")
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.DisplaySystemMessage(this.TryFindResource("IgnoreError") as string);
                            this.TextServiceCommand = TextServiceStatus.WaitApply;//此时顾客还是在等待接入状态，mongodb中的加入sessionid即assistuserid仍然在
                        }));
                        LogHelper.ExceptionLog("Chat", "ignore chat error", res.ErrMsg);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                        }));
                    }
                })
                .Error((response) =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "ignore chat error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "ignore chat error", response.Content);

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.TextServiceCommand = TextServiceStatus.WaitApply;
                        string msg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out msg, this.TryFindResource("Ignore") as string))
                        {
                            msg = this.TryFindResource("IgnoreChatConnectError") as string;
                        }
                        ScpMessageBox.Show(msg, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// 接受，转为进行时
        /// </summary>
        private void acceptBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Accepting stops the record's timer and asks the server to start the chat; only a
            // successful reply moves the chat to Takeover.
            if (RequestProcessed != null)
            {
                RequestProcessed.Invoke(this, new WaitingTakeOverArgs(TextChatRecord));
            }
            this.TextChatRecord.StopTimer();
            ModifyStartChat();
        }

        private void ModifyStartChat()
        {
            var spinner = new Spinner();
            spinner.Owner = this.ParentWindow;

            new AsyncRequestExecuter<SimpleResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(this.TextCustomerService.StartWebChat(this.TextChatRecord.FromUserId, this.TextChatRecord.ImRecordId, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander((res) =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog("Chat", "modify chat error", "response is empty.");
                        return;
                    }
                    string code = res.Code;
                    // "200" takes over the chat with a greeting. "201" shows that the other side
                    // already ended it and sets End. Other codes are only logged.
                    if (code == "200")
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.StartTakeOver();
                        }));
                    }
                    else if (code == "201")//已经断开聊天
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.DisplaySystemMessage(this.TryFindResource("OtherPartyCancelCommunication") as string);
                            this.TextServiceCommand = TextServiceStatus.End;
                        }));
                    }
                    else
                    {
                        LogHelper.ExceptionLog("Chat", "modify chat error", res.ErrMsg);
                    }
                })
                .Error((response) =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "modify chat error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "modify chat error", response.Content);

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        string msg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out msg, this.TryFindResource("TakeOver") as string))
                        {
                            msg = this.TryFindResource("StartChatConnectError") as string;
                        }
                        ScpMessageBox.Show(msg, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }

        public void StartTakeOver()
        {
            // The status is set first, so sending is enabled before the greeting goes out and is
            // shown.
            this.TextServiceCommand = TextServiceStatus.Takeover;
            this.CreateTakeOverMessage(this.TryFindResource("Greetings") as string);
        }

        /// <summary>
        /// 标记聊天结束
        /// </summary>
        private void stopBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Staff confirm first, with warnings about open transfers or remote sessions; a
            // customer's stop simply closes the parent window.
            if (ChatConst.CurrentUserIsStaff)
            {
                string tip = GetEndTipMessage(this.TryFindResource("EndCommunication") as string);
                if (ScpMessageBox.Show(this.ParentWindow, tip, this.TryFindResource("prompt") as string, ScpMessageButtonType.YesOrNO, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    ModifyStopChat();
                }
            }
            else
            {
                ParentWindow.Close();
            }
        }

        internal string GetCloseWindowTipMessage(string lastMsg = "")
        {
            // Returns an empty string when there is nothing to warn about. Example: no transfer
            // tab, no live remote session and an empty lastMsg give "".
            string tip = GetEndTipMessage(lastMsg);
            if (string.IsNullOrWhiteSpace(tip))
            {
                return string.Empty;
            }
            return this.lbName.Text + Environment.NewLine + tip;
        }

        private string GetEndTipMessage(string lastMsg)
        {
            StringBuilder sb = new StringBuilder();
            ISupportTabContent panel;
            // The transfer warning appears only while a Document tab is open and its panel cached.
            if (tabManager.IsExist("Document") && this._cacheControl.TryGetValue("Document", out panel))
            {
                sb.AppendLine(this.TryFindResource("DocTransmissionEndTip") as string);
            }
            IRemoteService remote;
            // For staff, a remote service that can still be brought to front adds the remote
            // warning; checking it also brings that window to the front.
            if (ChatConst.CurrentUserIsStaff && _cacheVNCRemoteService.TryGetValue(this.TextChatRecord.ToUserId, out remote) && remote.TopToFront())
            {
                sb.AppendLine(this.TryFindResource("RemoteEndTip") as string);
            }
            sb.Append(lastMsg);
            return sb.ToString();
        }

        internal void StopChat()
        {
            // Ends the chat locally and on the server: the remote session is dropped, the server
            // is told to stop, file transfers close and the status becomes End.
            string otherUserId = this.TextChatRecord.ToUserId;
            this.MessageCenterService.RemoteDisConnect(otherUserId);
            this.UpdateVirtualState(this.TextChatRecord.FromUserId);
            this.StopTransmission();
            this.TextServiceCommand = TextServiceStatus.End;
        }

        internal void StopTransmission()
        {
            ISupportTabContent panel;
            if (this._cacheControl.TryGetValue("Document", out panel))
            {
                TransmissionPanel transPanel = panel as TransmissionPanel;
                if (transPanel != null)
                {
                    // Closes the transfer panel without asking, whether or not its tab is open.
                    transPanel.CloseWithoutTip(true);
                }
            }
        }

        private void ModifyStopChat()
        {
            // The End message is sent and a local note shown before the chat is stopped.
            this.CreateStopMessage();
            this.DisplaySystemMessage(this.TryFindResource("EndChat") as string);

            this.StopChat();
        }

        private void UpdateVirtualState(string virtualId)
        {
            // Posts the stop for virtualId. A non-"200" code is only logged, while request errors
            // are also shown to the user.
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(this.TextCustomerService.StopWebChat(virtualId, this.TextChatRecord.ImRecordId, this.TextChatRecord.FromUserId, true, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog("Chat", "stop chat error", "response is empty.");
                        return;
                    }
                    if (res.Code != "200")
                    {
                        LogHelper.ExceptionLog("Chat", "stop chat error", res.ErrMsg);
                    }
                })
                .Error(response =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "stop chat error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "stop chat error", response.Content);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        string msg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out msg, this.TryFindResource("EndChat") as string))
                        {
                            msg = this.TryFindResource("StopChatConnectError") as string;
                        }
                        ScpMessageBox.Show(msg, MessageBoxImage.Error);
                    }));
                })
                .Execute();
        }


        private void CreateStopMessage(bool isTimeout = false)
        {
            TextChatRecord t = this.TextChatRecord;

            TextServiceMessage msg = new TextServiceMessage(t.ApplyId);
            // Staff send the staff end text; customers send the customer end text, with the
            // idle-timeout text inserted when isTimeout is set.
            if (ChatConst.CurrentUserIsStaff)
            {
                msg.Content = (this.TryFindResource("ZentelixStaff") as string) + this.TryFindResource("EndChat");
            }
            else
            {
                if (isTimeout)
                {
                    msg.Content = (this.TryFindResource("Customer") as string) + this.TryFindResource("IdleTimeout") + this.TryFindResource("EndChat");
                }
                else
                {
                    msg.Content = (this.TryFindResource("Customer") as string) + this.TryFindResource("EndChat");
                }
            }
            msg.FromUserJid = t.FromUserJid;
            msg.ToUserJid = t.ToUserJid;
            msg.ToUserName = t.ReceiverInfo.Name;
            msg.FromUserName = this.CurrentUserNickname;
            msg.IsNeedReceipt = true;
            msg.TextServiceCommand = TextServiceStatus.End;
            msg.SourceType = SourceType.SIM;
            msg.ChatSourceId = t.ChatSourceId;
            msg.ChatSource = ChatSourceType.WEB_TEXT;
            // An end message missing either user id is marked Unarrive and not sent. It is never
            // displayed locally here; ModifyStopChat shows its own note instead.
            if (string.IsNullOrEmpty(msg.FromUserId) || string.IsNullOrEmpty(msg.ToUserId))//初始化的时候，把消息发送者和接收者都置空，故在发送的时候判断一下即可
            {
                msg.MessageStatus = MessageStatus.Unarrive;
                return;
            }
            this.MessageCenterService.SendMessage(msg, ESMessageType.TextService, RequestType.None, true, false);

            SendWebMessage(msg);

        }

        private void CreateTakeOverMessage(string content)
        {
            TextChatRecord t = this.TextChatRecord;

            string tmpApplyId = t.ApplyId;
            TextServiceMessage msg = new TextServiceMessage(tmpApplyId);
            msg.ApplyId = tmpApplyId;
            msg.ImRecordId = t.ImRecordId;
            msg.Content = content;
            msg.FromUserJid = t.FromUserJid;
            msg.ToUserJid = t.ToUserJid;
            msg.ToUserName = t.ReceiverInfo.Name;
            msg.FromUserName = CurrentUserNickname;
            msg.IsNeedReceipt = true;
            msg.TextServiceCommand = TextServiceStatus.Takeover;
            msg.SourceType = SourceType.SIM;
            msg.ChatSourceId = this.TextChatRecord.ChatSourceId;
            msg.ChatSource = ChatSourceType.WEB_TEXT;
            DisplayMessageModel model = new DisplayMessageModel(false, 0);
            model.Content = content;
            model.DisplayType = DisplayType.Sended;
            model.ESMessageType = ESMessageType.TextService;
            model.MessageDisplayType = MessageDisplayType.PlainText;
            model.SendData = msg;
            // Unlike the end message, the takeover message is displayed in every case, even when
            // it was not sent and is marked Unarrive.
            if (string.IsNullOrEmpty(msg.FromUserId) || string.IsNullOrEmpty(msg.ToUserId))//初始化的时候，把消息发送者和接收者都置空，故在发送的时候判断一下即可
            {
                msg.MessageStatus = MessageStatus.Unarrive;
            }
            else
            {
                this.MessageCenterService.SendMessage(msg, ESMessageType.TextService, RequestType.None, true, false);
                SendWebMessage(msg);
            }
            this.DisplayMessage(model);
        }

        private void imgIssue_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The issue window is not modal, so the chat stays usable while it is open.
            AddIssueWindow win = new AddIssueWindow(this.TextChatRecord, this.ParentWindow);
            win.Show();
        }

        /// <summary>
        /// 转接
        /// </summary>
        private void transferBor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextChatRecord chatRecord = this.TextChatRecord;
            UserInfo userInfo = chatRecord.ReceiverInfo;
            // Without receiver info there is no customer service code to transfer with, so nothing
            // happens.
            if (userInfo == null)
            {
                return;
            }
            string tip = GetEndTipMessage(this.TryFindResource("TransferClosingWarning") as string);
            if (ScpMessageBox.Show(tip, this.TryFindResource("wraning") as string, ScpMessageButtonType.OK, MessageBoxImage.Information) != MessageBoxResult.OK)
            {
                return;
            }
            // The remote session and file transfers end before the staff list opens, so they stay
            // ended even if the dialog is cancelled.
            this.MessageCenterService.RemoteDisConnect(this.TextChatRecord.ToUserId);
            this.StopTransmission();

            StaffUserInfo staffInfo = new StaffUserInfo();
            TextServiceStaffListWindow transWin = new TextServiceStaffListWindow(staffInfo, userInfo.CustomerServiceCode, chatRecord.ProductCode, chatRecord.ServiceRegion);
            bool? ret = transWin.ShowDialog();
            // Only a confirmed choice sends the transfer request, sets Transfer (sending stays
            // allowed) and starts the 30-second countdown.
            if (true == ret)
            {
                string ToUserid = staffInfo.UserId;
                string TouserName = staffInfo.FullName;
                this.CreateTransferMessage(ToUserid, TouserName, transWin.ProductCode);
                this.TextServiceCommand = TextServiceStatus.Transfer;
                //倒计时
                StartCountdown();
            }
        }

        private void CreateTransferMessage(string ToUserid, string TouserName, string productCategory)
        {
            TextChatRecord t = this.TextChatRecord;
            TextServiceMessage msg = new TextServiceMessage(t.ApplyId);
            msg.Content = string.Format(this.TryFindResource("RequestTransferCustomer") as string, ChatConst.CurrentUser.UserNickName, this.TextChatRecord.ReceiverInfo.Name);
            // Jids are built as user id, "@", and the server domain. The request goes to the
            // chosen staff member, not to the customer, and carries the customer id, record ids,
            // product code, new category and the original staff id.
            msg.FromUserJid = ChatConst.CurrentUser.UserId + "@" + MessageConst.OpenfireServerInfo.Domain;
            msg.FromUserName = ChatConst.CurrentUser.UserNickName;
            msg.ToUserJid = ToUserid + "@" + MessageConst.OpenfireServerInfo.Domain;
            msg.ToUserName = TouserName;
            msg.IsNeedReceipt = true;
            msg.TextServiceCommand = TextServiceStatus.Transfer;
            msg.SourceType = SourceType.SIM;
            msg.ChatSourceId = this.TextChatRecord.ChatSourceId;
            msg.ChatSource = ChatSourceType.WEB_TEXT;

            msg.IsNeedReceipt = true;
            msg.CustomerUserId = t.ToUserId;
            msg.ImRecordId = t.ImRecordId;
            msg.ApplyId = t.ApplyId;
            msg.ProductCode = t.ProductCode;
            msg.ProductCategory = productCategory;//转接的客服的ProductCategory
            msg.StaffUserId = t.FromUserId;
            // Sent through the staff's own message center. The request is not displayed; only the
            // "transferring" note appears.
            this.StaffOwnMessageCenterService.SendMessage(msg, ESMessageType.TextService, RequestType.None, true, false);

            DisplaySystemMessage(this.TryFindResource("Transfering") as string);
        }

        /// <summary>
        /// 拒绝转接客户
        /// </summary>
        public void CancelTransfer()
        {
            // A refused transfer returns to Takeover and stops the countdown.
            this.TextServiceCommand = TextServiceStatus.Takeover;
            DisplaySystemMessage(this.TryFindResource("Transfermsg01") as string);
            StopCountdown();
        }

        /// <summary>
        /// 转接成功
        /// </summary>
        public void SuccessTransfer()
        {
            // ApproveTransfer disables sending and hides the staff action bars, leaving this chat
            // read-only.
            this.TextServiceCommand = TextServiceStatus.ApproveTransfer;
            DisplaySystemMessage(this.TryFindResource("Transfermsg02") as string);
            StopCountdown();
        }

        public void StartCountdown()
        {
            // The count restarts from zero and a new one-second timer is started.
            coundownSecond = 0;
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);//每秒读取1次
            _timer.Tick += Timer_Tick;
            _timer.Start(); //启动即临界点时间
        }

        private void StopCountdown()
        {
            if (null != _timer)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            coundownSecond++;
            // Reaches zero on the 30th tick. Example: ticks 1 to 29 do nothing; on tick 30 the
            // chat returns to Takeover, a timeout note is shown and the timer is dropped.
            if (30 - coundownSecond == 0)//转接超时
            {
                this.TextServiceCommand = TextServiceStatus.Takeover;
                DisplaySystemMessage(this.TryFindResource("Transfermsg03") as string);
                _timer.Stop();     //暂停倒计时 
                coundownSecond = 0;
                _timer = null;
            }
        }

        internal void DisposeEvents()
        {
            Window win = ParentWindow;
            if (win != null)
            {
                // Removes the window handlers added by the constructor, then clears the
                // shown-message cache, after which a repeated message id would be displayed again.
                win.Closing -= ParentWindow_Closing;
                win.Closed -= ParentWindow_Closed;
                win.SizeChanged -= ParentWindow_SizeChanged;
            }
            ConcurrentDictionary<string, MessageBase> chatMesList = _cacheAllMessage;

            if (chatMesList != null)
            {
                chatMesList.Clear();
            }
        }

        internal void ReloadMultiLanguage()
        {
            ConcurrentDictionary<string, ISupportTabContent> cache = _cacheControl;
            if (cache != null)
            {
                // Every cached panel is reloaded, including those whose tabs are closed, and then
                // the tab headers.
                foreach (ISupportTabContent item in cache.Values)
                {
                    item.ReloadMultiLanguage();
                }
            }
            this.tabManager.ReloadMultiLanguage();
        }



        private void getHeaderImg()
        {
            // The URL is only written when the record has no avatar yet and the URL is not empty,
            // so an existing avatar is never overwritten.
            if (this.TextChatRecord != null && this.TextChatRecord.ServiceAtatar == null && _headerImgUrl!="")
            {
                this.TextChatRecord.ServiceAtatar = _headerImgUrl;
            }
        }

        private void InitHeaderImg()
        {
            string serviceRegion = ChatConst.CurrentUser.ServiceRegion;
            if (string.IsNullOrEmpty(serviceRegion))
            {
                // An empty service region falls back to "CN".
                serviceRegion = "CN";
            }

            _headerImgUrl = "";
            new AsyncRequestExecuter<ImageSettingGetResponse>().ConfigureRequest(this.AnnouncementSrv.GetEscloudImage(serviceRegion, AdLaunchArea.SimService.ToString()))
              .UseResponseHander(res =>
              {
                  // The response is applied on the UI thread and then passed to the record through
                  // getHeaderImg; errors are only logged and leave the URL empty.
                  this.Dispatcher.BeginInvoke(new Action(() =>
                  {
                      if (res != null && res.imageSetting != null && res.imageSetting.ImgUrl != null)
                      {
                          _headerImgUrl = res.imageSetting.ImgUrl;
                      }
                      else
                      {
                          _headerImgUrl = "";
                      }
                      getHeaderImg();
                  }));
              })
              .Error(response =>
              {
                  if (response.ErrorException != null)
                  {
                      LogHelper.ExceptionLog("Chat", "Error getting image", response.ErrorException);
                  }
                  LogHelper.ExceptionLog("Chat", "Error getting image", new Exception(response.ErrorMessage));
                  LogHelper.ExceptionLog("Chat", "Error getting image", new Exception(response.Content));
              })
              .Execute();
        }

    }
}
