/*
 * Holds the state of one text-service chat and the helpers its other parts call. Incoming messages
 * go through ShowMessage: a service command moves the chat to a new state, a document or remote
 * command opens or closes a side panel, and then the message is shown and its receipt written
 * back. Robot answers from the platform robot, the knowledge-center robot, the chat-file robot and
 * the instruction list are all turned into received robot bubbles, and unanswered ones are counted
 * to decide when to offer a person. Applying for a person runs the ticket and requirement calls on
 * a background task, and a CancellationTokenSource can abandon that task. The TextServiceCommand
 * setter is the hub: it stores the state on the shared TextChatRecord, turns sending on or off,
 * and refreshes the buttons on the UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration.ServiceLanguage;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.Remote;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.ChatFile;
using LANTAVO.Desktop.RestfulService.ChatFile.Model;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using LANTAVO.Desktop.RestfulService.DmpPlan;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;
using LANTAVO.Desktop.RestfulService.IndepthAi.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.Robot.Model;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// The part of the text-service chat that the other pieces call: its fields, constructor,
    /// properties, services and the message helpers (robot replies, system lines, apply for and
    /// stop the manual service), written after WebServiceChatControl, its staff-side sibling.
    /// </summary>
    public partial class TextServiceChatControl
    {
        private const string ISSUE_EXE = "LANTAVO.Desktop.Client.Issue.exe";
        private const string ISSUE_VIEWER_EXE = "LANTAVO.Desktop.Client.IssueView.exe";
        private const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";
        private const string SHARED_FOLDER_NAME = "Shared";
        private const string RUNTIME_FOLDER_NAME = "Runtime";
        private const string DMPPLAN_FOLDER_NAME = "DmpPlan";

        // The cloud chatbot of the CN robot: its region, and its access keys and bot instances,
        // which the source does not hold (left empty, the chatbot refuses the request).
        private const string REGION_CN_SH = "cn-shanghai";
        private const string AK = "";
        private const string AKS = "";
        private const string CHATBOT_E10 = "";
        private const string CHATBOT_YIZHU = "";

        /// <summary>
        /// Idle time before the "continue the chat?" prompt (15 minutes).
        /// </summary>
        private readonly double _closeChatTime = TimeSpan.FromMinutes(15).TotalMilliseconds;

        /// <summary>
        /// Looked up by message id when a batch of status receipts arrives, so a message found here
        /// gets its status updated in place; ids that are not here are ignored. DisposeEvents
        /// empties it.
        /// </summary>
        private readonly ConcurrentDictionary<string, MessageBase> _cacheAllMessage = new ConcurrentDictionary<string, MessageBase>();
        /// <summary>
        /// Side panels by tab key ("Document", "History", "Phrase", "AdInfo", "Introduction"). A
        /// panel is created the first time its tab is shown and reused when the tab is opened
        /// again. tabManager_TabItemClosing asks the cached panel whether it may close.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISupportTabContent> _cacheControl = new ConcurrentDictionary<string, ISupportTabContent>();
        /// <summary>
        /// Remote sessions by receiver id. For staff, GetEndTipMessage checks this to add the
        /// remote-session warning to the close prompt.
        /// </summary>
        private readonly ConcurrentDictionary<string, IRemoteService> _cacheVNCRemoteService = new ConcurrentDictionary<string, IRemoteService>();
        /// <summary>
        /// Robot bubbles currently in the view; RemoveRobotLoadingMessage scans this list to find
        /// the loading bubble.
        /// </summary>
        private readonly List<RobotTextMessageControl> _robotControls = new List<RobotTextMessageControl>();
        /// <summary>
        /// Ids of robot messages that had no usable answer. Its count, compared with
        /// ChatConst.turnChatServiceCount in SetRobotTurnChatService, decides when a person is
        /// offered.
        /// </summary>
        private readonly List<string> robotNoAnserList = new List<string>();
        private readonly KnowledgeSearchCore knowledgeSearchCore = new KnowledgeSearchCore();
        private readonly SnowId _snowId = new SnowId();

        private readonly ImageSource _mouseOverScreentPrintImgBrush = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/printScreenMouseOver.png"));
        private readonly ImageSource _mouseLeaveScreentPrintImgBrush = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/printScreen.png"));
        private readonly SolidColorBrush waitTimeForeground1 = new SolidColorBrush(Colors.Gray);
        private readonly SolidColorBrush waitTimeForeground2 = new SolidColorBrush(Colors.DarkOrange);
        private readonly SolidColorBrush waitTimeForeground3 = new SolidColorBrush(Colors.Red);

        private TextChatRecord _textChatRecord;
        private IMessageCenterService _messageCenterService;
        private TextServiceStatus _textServiceStatus;
        private string _currentUserNickname;
        private bool _tabControlIsShow;
        private bool canSendMessage;
        private DateTime _latetMsgTime;
        private string _imgPath;
        /// <summary>
        /// Works as a one-shot timer: _timer_Tick stops it before showing the robot's guide menu,
        /// and StopTimer stops it as well.
        /// </summary>
        private DispatcherTimer _timer;
        private DispatcherTimer _printScreenContentMenuTimer;
        private DispatcherTimer _printScreenContentMenuCloseTimer;
        private bool _printScreenMenuIsOpen;
        private bool _isScreenShot;
        /// <summary>
        /// The idle timer for customers, created on first use by StartCloseChatTimer. It fires once
        /// (AutoReset false), and as a System.Timers.Timer it raises Elapsed on a thread-pool
        /// thread, not on the UI thread.
        /// </summary>
        private System.Timers.Timer _closeChatTimer;
        private CountdownControl _countdownControl;
        /// <summary>
        /// Cancellation for the apply attempt in progress. Each applyTextService call replaces it,
        /// and CancelTryApplyChatWorker cancels it and clears it.
        /// </summary>
        private CancellationTokenSource _tryApplyChatCts;
        /// <summary>
        /// Set by RemoteMessage commands in ShowMessage: true on RequestAccepted, false on
        /// RequestDisconnect.
        /// </summary>
        private bool _vncIsConnected;
        private bool _parentWindowsIsClosed;
        private bool forceStopFlag;
        private bool hasRobotEvaluation;
        private bool isContact;
        private bool isRobotLoadingMessage;
        private bool isSendRobotDescription;
        /// <summary>
        /// Starts as true for staff and false for customers.
        /// </summary>
        private bool isShowAiSearch = ChatConst.CurrentUserIsStaff;
        private bool _instructionReplyToRobot = true;
        /// <summary>
        /// Set by an instruction link just before its text is sent, so the send path can tell that
        /// the text came from a link.
        /// </summary>
        private bool _isSearchInstruction;
        private int _RobotTip;
        private int _NoRobotAndELNTip;
        private string _headerImgUrl = "";
        private string _descriptionInput = "";
        private string _keyword = "";
        private string _classificationNo = "";
        private string _chatServiceType = "";
        private string _imSource;
        private string _oldApplyId;
        private string askSessionId = "";
        /// <summary>
        /// Comma-separated list that aIsearchOrderList splits on every read.
        /// </summary>
        private string textServcieAIsearchOrder = "";
        private bool checkInvalidKnowledgeNo;
        /// <summary>
        /// Value kept for staff; the customer branch of the constructor replaces it with
        /// GetShowLimitTime().
        /// </summary>
        private double smartQuestionWaitTime = 0.084;
        private KnowledgeCenterRobotReponse _kcReponse;
        private ChatFileReponse _cfReponse;
        private IndepthAiInfo _aiReponse;
        /// <summary>
        /// The last robot message that offered to turn to a person; SetRobotTurnChatService stores
        /// it once the unanswered count reaches the limit.
        /// </summary>
        private DisplayMessageModel _turnChatserviceByQ;
        /// <summary>
        /// Instruction list that GetInstructionReply searches by number or key word; while it is
        /// null, no reply is matched.
        /// </summary>
        private RobotInstructionInfo _instruction;
        private List<RobotQuestionQuideInfo> _smartQuestionQuideList;
        private List<Greeting> listGreeting = new List<Greeting>();
        private List<IssueAttributes> listAttributes = new List<IssueAttributes>();
        private List<ProductSettingInfo> productSettingInfoList;
        /// <summary>
        /// Set by GetChatFileImage: null when the response is null or its code is not "0". A
        /// transport error leaves the earlier value in place. It is passed to the ad panel.
        /// </summary>
        private ChatFileImage _chatFileImage;
        private List<string> _contractStateList;
        private List<string> _productCodeList;
        private KnowledgeBaseService _knowledgeBaseSrv;
        /// <summary>
        /// Backing fields for the services below; each is created on first use and then kept.
        /// </summary>
        private ITextCustomerService _textCustomerSrv;
        private ICustomerService _customerSrv;
        private IChatPhraseService _chatphraseSrv;
        private IAnnouncementService _announcementSrv;
        private ISubProcessService _subProcessSrv;
        private IDmpPlanService _dmpPlanSrv;

        /// <summary>
        /// Only builds the XAML parts; the public constructor chains to it so that tabManager,
        /// btnEnter and the other parts exist before any handler or setter touches them.
        /// </summary>
        private TextServiceChatControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Order matters here: the record is set before TextServiceCommand, because the setter
        /// writes the state back to the record. The state is set last in both branches, so the
        /// buttons show the record's stored state (for example Apply when a waiting chat is opened
        /// again).
        /// </summary>
        public TextServiceChatControl(IMessageCenterService messageCenterService, TextChatRecord textChatRecord, Window parentWindow) : this()
        {
            ParentWindow = parentWindow;
            // DisposeEvents removes these three handlers; until then, the window's event lists
            // keep a reference to this control.
            ParentWindow.SizeChanged += ParentWindow_SizeChanged;
            ParentWindow.Closed += ParentWindow_Closed;
            ParentWindow.Closing += ParentWindow_Closing;
            // The tab manager is this control's own child, so these two handlers live as long as
            // the control does.
            this.tabManager.TabItemClosing += tabManager_TabItemClosing;
            this.tabManager.TabControlClosing += TabManager_TabControlClosing;
            this.MessageCenterService = messageCenterService;
            this.TextChatRecord = textChatRecord;
            InitHeaderImg();
            // Staff get the greeting list and the customer introduction panel. Customers get the
            // wait limit, the product settings and the ad panel.
            if (ChatConst.CurrentUserIsStaff)
            {
                GetGreetingList();
                ShowIntroduction();
                this.TextServiceCommand = textChatRecord.ChatStatus;
            }
            else
            {
                smartQuestionWaitTime = GetShowLimitTime();
                GetProductSetting();
                ShowAdInfo();
                this.TextServiceCommand = textChatRecord.ChatStatus;
            }
        }

        /// <summary>
        /// The staff member has shown the customer the greeting, so messages may be sent.
        /// </summary>
        public bool IsShowGreeting { get; private set; }

        public Window ParentWindow { get; set; }

        /// <summary>
        /// The chat state: it follows the commands of the service and decides the buttons.
        /// </summary>
        public TextServiceStatus TextServiceCommand
        {
            get
            {
                return _textServiceStatus;
            }
            set
            {
                // The record carries the state as well; a new control for the same record reads it
                // back from there in the constructor.
                _textServiceStatus = value;
                this.TextChatRecord.ChatStatus = value;
                // The robot answers in the robot state; a person answers once the chat is taken
                // over. Every other state waits.
                CanSendMessage = value == TextServiceStatus.Robot || value == TextServiceStatus.Takeover;
                // Invoke is synchronous, so the buttons, the status bar and the input watermark
                // match the new state before the setter returns, even when the setter is called
                // from a dispatcher callback.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    CheckButtonVisible(value);
                    CheckStatusBorVisible(value);
                    setChatRichTextBoxWatermark();
                }));
            }
        }

        /// <summary>
        /// Also enables or disables the send button, so the button can only be used in the Robot
        /// and Takeover states.
        /// </summary>
        private bool CanSendMessage
        {
            get
            {
                return canSendMessage;
            }
            set
            {
                canSendMessage = value;
                this.btnEnter.IsEnabled = value;
            }
        }

        /// <summary>
        /// Shows or hides the side panel column.
        /// </summary>
        private bool TabControlIsShow
        {
            get
            {
                return _tabControlIsShow;
            }
            set
            {
                // Returning when the value is unchanged keeps a width the user has dragged;
                // without this check, every ShowDoc or ShowHistory call would reset the column to
                // 300 pixels.
                if (_tabControlIsShow == value)
                {
                    return;
                }
                _tabControlIsShow = value;
                if (_tabControlIsShow)
                {
                    this.tabPanel.Visibility = Visibility.Visible;
                    this.tabColumn.Width = new GridLength(300, GridUnitType.Pixel);
                    this.tabColumn.MinWidth = 100;
                    return;
                }
                // Hiding collapses the column to 0 width with no minimum;
                // TabManager_TabControlClosing does this when the last tab has been closed.
                this.tabPanel.Visibility = Visibility.Hidden;
                this.tabColumn.Width = new GridLength(0, GridUnitType.Pixel);
                this.tabColumn.MinWidth = 0;
            }
        }

        private string CurrentUserNickname
        {
            get
            {
                // Computed once and then cached, so a later change to the record's product
                // category does not change the name.
                if (string.IsNullOrWhiteSpace(_currentUserNickname))
                {
                    if (ChatConst.CurrentUserIsStaff)
                    {
                        // For staff, this is the product category followed directly by the
                        // resource text, with no separator; without a record, it is the resource
                        // text alone.
                        _currentUserNickname = this.TextChatRecord == null
                            ? this.TryFindResource("ZentelixService") as string
                            : this.TextChatRecord.ProductCategory + this.TryFindResource("ZentelixService");
                    }
                    else
                    {
                        _currentUserNickname = ChatConst.CurrentUser.UserNickName;
                    }
                }
                return _currentUserNickname;
            }
        }

        public IMessageCenterService MessageCenterService
        {
            get
            {
                return _messageCenterService;
            }
            set
            {
                _messageCenterService = value;
            }
        }

        private ITextCustomerService TextCustomerSrv
        {
            // Created on first use and kept for the life of the control.
            get { return _textCustomerSrv ?? (_textCustomerSrv = new TextCustomerService()); }
        }

        private ICustomerService CustomerSrv
        {
            get { return _customerSrv ?? (_customerSrv = new CustomerService()); }
        }

        private IChatPhraseService ChatphraseSrv
        {
            get { return _chatphraseSrv ?? (_chatphraseSrv = new ChatPhraseService()); }
        }

        private IAnnouncementService AnnouncementSrv
        {
            get { return _announcementSrv ?? (_announcementSrv = new AnnouncementService()); }
        }

        private ISubProcessService SubProcessSrv
        {
            // Uses the shared SubProcessService instance instead of creating a new one.
            get { return _subProcessSrv ?? (_subProcessSrv = SubProcessService.Instance); }
        }

        private IDmpPlanService DmpPlanSrv
        {
            get { return _dmpPlanSrv ?? (_dmpPlanSrv = new DmpPlanService()); }
        }

        private ServiceLanguageManager ServiceLanguageMgr
        {
            get { return ServiceLanguageManager.Instance; }
        }

        /// <summary>
        /// Contract states whose customers are not offered call-me.
        /// </summary>
        private List<string> ContractStateList
        {
            // Built on first read; later reads return the same list.
            get { return _contractStateList ?? (_contractStateList = new List<string>() { "A", "B", "C", "M" }); }
        }

        /// <summary>
        /// Products (ERP assistants) whose customers are offered call-me.
        /// </summary>
        private List<string> ProductCodeList
        {
            // Built on first read; later reads return the same list.
            get { return _productCodeList ?? (_productCodeList = new List<string>() { "02", "10", "61", "POS" }); }
        }

        /// <summary>
        /// The order of the AI search sources from the product setting ("1,2").
        /// </summary>
        private List<string> aIsearchOrderList
        {
            // Rebuilt on every read. For example, " 2, 1,," gives ["2", "1"]: empty entries are
            // dropped and each entry is trimmed.
            get { return textServcieAIsearchOrder.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList(); }
        }

        #region 消息

        /// <summary>
        /// A message the list control received for this chat. A service command moves the chat
        /// to its state; a file or remote command opens its panel; then the message is shown and
        /// its receipt sent.
        /// </summary>
        public void ShowMessage(DisplayMessageModel model)
        {
            // A null model is ignored; nothing is shown and no receipt is written.
            if (model == null)
            {
                return;
            }
            TextServiceMessage command = model.SendData as TextServiceMessage;
            // Info commands only carry text, so they are shown without changing the state.
            if (command != null && command.TextServiceCommand != TextServiceStatus.Info)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // On takeover, the idle timer is restarted from a full interval, and the apply
                    // id of the chat being taken over is kept in _oldApplyId. StartCloseChatTimer
                    // does nothing for staff.
                    if (command.TextServiceCommand == TextServiceStatus.Takeover)
                    {
                        StopCloseChatTimer();
                        _oldApplyId = this.TextChatRecord.ApplyId;
                        StartCloseChatTimer();
                    }
                    // Runs inside the same Invoke, so the state change and its button updates
                    // happen on the UI thread.
                    this.TextServiceCommand = command.TextServiceCommand;
                }));
            }
            DocMessage docMessage = model.SendData as DocMessage;
            if (model.ESMessageType == ESMessageType.Document && docMessage != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // An upload opens the Document tab first; ShowDoc also puts the
                    // TransmissionPanel into _cacheControl, which the next lines index into.
                    if (docMessage.DocMessageType == DocMessageType.Upload && docMessage.DataSource != null)
                    {
                        ShowDoc();
                        // DataSource holds the file's metadata as JSON text, which is deserialized
                        // here to start the download.
                        CloudFileMetadata fileMetadata = JsonHelper.DeserializeJsonToObject<CloudFileMetadata>(docMessage.DataSource.ToString());
                        (_cacheControl["Document"] as TransmissionPanel).DownloadFile(fileMetadata);
                    }
                    else if (docMessage.DocMessageType == DocMessageType.SendCancel && _cacheControl.ContainsKey("Document"))
                    {
                        (_cacheControl["Document"] as TransmissionPanel).CancelFile(docMessage.Identify, model.DisplayType == DisplayType.Sended);
                    }
                }));
            }
            RemoteMessage remoteMessage = model.SendData as RemoteMessage;
            if (model.ESMessageType == ESMessageType.Remote && remoteMessage != null)
            {
                // A disconnect closes the Remote tab on the UI thread; an accepted request only
                // sets the flag.
                if (remoteMessage.RemoteCommand == RemoteCommand.RequestDisconnect)
                {
                    _vncIsConnected = false;
                    this.Dispatcher.Invoke(new Action(() => this.tabManager.RemoveTabItem("Remote")));
                }
                else if (remoteMessage.RemoteCommand == RemoteCommand.RequestAccepted)
                {
                    _vncIsConnected = true;
                }
            }
            // Every non-null message is shown here, commands included. The Arrived receipt goes
            // out only when the message wants a receipt and is still Unread (see
            // WriteMessageStatus).
            DisplayMessage(model);
            WriteMessageStatus(model.SendData, MessageStatus.Arrived);
        }

        /// <summary>
        /// Queued with BeginInvoke, so this returns before anything is shown. The messages are
        /// shown first, and then the statuses are applied to messages found in _cacheAllMessage.
        /// </summary>
        public void ShowMessage(List<DisplayMessageModel> models, List<StatusMessage> list)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (models != null)
                {
                    foreach (var item in models)
                    {
                        ShowMessage(item);
                    }
                }
                if (list != null)
                {
                    foreach (var msg in list)
                    {
                        MessageBase desMessage;
                        if (_cacheAllMessage.TryGetValue(msg.MessageId, out desMessage))
                        {
                            desMessage.MessageStatus = msg.MessageStatus;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Sends a status receipt for a message, for example Arrived or Withdraw.
        /// </summary>
        private void WriteMessageStatus(MessageBase sendData, MessageStatus writeStatus, bool isForceWrite = false)
        {
            // Messages without IsNeedReceipt, such as robot messages from CreateRobotMessageBase,
            // never get a receipt.
            if (sendData == null || !sendData.IsNeedReceipt)
            {
                return;
            }
            // Without force, only Unread messages are written. For example, an Unread message is
            // sent Arrived once; after that its status is Arrived, so it is skipped. Withdraw
            // passes force so that it always goes out.
            if (!isForceWrite && sendData.MessageStatus != MessageStatus.Unread)
            {
                return;
            }
            // Sent on a background task. The local status changes only when SendStatusReceipt
            // returns true; an exception is logged by the OnlyOnFaulted continuation and leaves
            // the status as it was.
            Task.Factory.StartNew(() =>
            {
                StatusMessage msg = new StatusMessage();
                msg.FromUserJid = this.TextChatRecord.FromUserJid;
                msg.ToUserJid = this.TextChatRecord.ToUserJid;
                msg.MessageId = sendData.MessageId;
                msg.MessageStatus = writeStatus;
                msg.ChangedUser = ChatConst.CurrentUser.UserId;
                msg.ChangedTime = EsCloudDateTimeService.Instence().Now;
                if (this.MessageCenterService.SendStatusReceipt(msg))
                {
                    sendData.MessageStatus = writeStatus;
                }
            }).ContinueWith(task =>
            {
                LogHelper.ExceptionLog("Chat", this.TryFindResource("SendReadStatusError") as string, task.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Uses Invoke so it can be called from background tasks; each call adds a line and scrolls
        /// the view to the end.
        /// </summary>
        private void DisplaySystemMessage(string content)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                tbChatView.Items.Add(new SystemMessageControl(content));
                scrollViewer.ScrollToEnd();
            }));
        }

        private void ImageMessageSended(object sender, MessageSendedEventArgs e)
        {
            // Forwards an image that its control has finished preparing to the message center as
            // an Image message.
            this.MessageCenterService.SendMessage(e.MessageSendData, ESMessageType.Image, RequestType.Message, true, false);
        }

        private void MessageControl_Withdrawed(object sender, WithdrawedEventArgs e)
        {
            // Forces the Withdraw receipt even when the message is no longer Unread.
            WriteMessageStatus(e.MessageData, MessageStatus.Withdraw, true);
        }

        private void MessageStarRecord(object sender, MessageStarRecordEventArgs e)
        {
            // Stars the message under this chat's record id; unstarring removes the mark by
            // message id alone.
            TextCustomerSrv.SaveMarkRecord(e.MessageData.MessageId, this.TextChatRecord.ImRecordId);
        }

        private void MessageUnStarRecord(object sender, MessageStarRecordEventArgs e)
        {
            TextCustomerSrv.RemoveMarkRecord(e.MessageData.MessageId);
        }

        #endregion

        #region 机器人消息

        /// <summary>
        /// A robot message: from the robot (the receiver of the record) to the current user, in
        /// the robot session.
        /// </summary>
        private MessageBase CreateRobotMessageBase(string content)
        {
            // The robot is the record's receiver, so sender and receiver are the reverse of the
            // record's. The message belongs to the robot session and wants no receipt, so
            // WriteMessageStatus skips it.
            MessageBase mes = new MessageBase(TextChatRecord.RobotSessionId);
            mes.Content = content;
            mes.FromUserJid = TextChatRecord.ToUserJid;
            mes.ToUserJid = TextChatRecord.FromUserJid;
            mes.ToUserName = ChatConst.CurrentUser.UserNickName;
            mes.FromUserName = TextChatRecord.ReceiverInfo == null ? null : TextChatRecord.ReceiverInfo.Name;
            mes.ChatSource = ChatSourceType.ROBOT_TEXT;
            mes.SourceType = SourceType.LANTAVO;
            mes.IsNeedReceipt = false;
            return mes;
        }

        /// <summary>
        /// The robot offers a person (and an issue) once it has not answered turnChatServiceCount
        /// times, or when the answer is the unclear one; the Q key then turns to a person.
        /// </summary>
        private void SetRobotTurnChatService(DisplayMessageModel messageReal, bool notAnswered)
        {
            // For example, with turnChatServiceCount 3, the third unanswered message makes the
            // count 3 >= 3, sets the offer to Y and stores this message as _turnChatserviceByQ. A
            // limit of 0 or less never offers a person.
            messageReal.RobotNoAnswerCount = robotNoAnserList.Count;
            if (notAnswered)
            {
                // Only an unanswered reply sets the issue offer; for an answered reply the field
                // keeps its default.
                messageReal.isShowCreateIssue = RobotIssueType.Y.ToString();
            }
            if (ChatConst.turnChatServiceCount > 0 && robotNoAnserList.Count >= ChatConst.turnChatServiceCount)
            {
                messageReal.isShowTurnChatSerivce = RobotIssueType.Y.ToString();
                _turnChatserviceByQ = messageReal;
            }
            else
            {
                messageReal.isShowTurnChatSerivce = RobotIssueType.N.ToString();
            }
        }

        /// <summary>
        /// Shows a robot answer, saves it (outside the CN area) and logs it for the new robot
        /// service. searchSource is "kc", "chatFile" or the robot's own source.
        /// </summary>
        private void CreateRobotMessage(string message, string knowledgeBaseId, string inputContent, string knowledgeSubject, string searchSource)
        {
            MessageBase mes = CreateRobotMessageBase(RobotAnswerUtils.HandleContent(message));
            DisplayMessageModel messageReal = new DisplayMessageModel(false, 0);
            // Blank text and the NotClearAnswer resource text both count as not answered;
            // GetRobotMessage passes NotClearAnswer when the robot gave nothing.
            bool notAnswered = string.IsNullOrWhiteSpace(message) || (TryFindResource("NotClearAnswer") as string) == message;
            // An id is recorded only once, so the count cannot grow twice for the same message.
            if (notAnswered && robotNoAnserList.FindIndex(x => x == mes.MessageId) < 0)
            {
                robotNoAnserList.Add(mes.MessageId);
            }
            SetRobotTurnChatService(messageReal, notAnswered);
            // For example, input "reset password" with subject "Login" gives "reset
            // password_Login"; an empty subject leaves the input alone.
            messageReal.RobotInputQuestion = inputContent + (string.IsNullOrEmpty(knowledgeSubject) ? "" : "_" + knowledgeSubject);
            messageReal.KnowledgeBaseId = knowledgeBaseId;
            // The model keeps the raw text, while the sent message carries the text after
            // RobotAnswerUtils.HandleContent.
            messageReal.Content = message;
            messageReal.DisplayType = DisplayType.Received;
            messageReal.ESMessageType = ESMessageType.TextService;
            messageReal.MessageDisplayType = MessageDisplayType.RobotText;
            messageReal.IsKnowledgeCenterRobot = searchSource == "kc";
            messageReal.IsChatFileRobot = searchSource == "chatFile";
            messageReal.SendData = mes;
            DisplayMessage(messageReal);
            SaveRobotAnswer(messageReal, searchSource);
        }

        /// <summary>
        /// Outside the CN area the answer is saved as a chat message. In the CN and TW areas, with
        /// the new robot service, it is also logged as an ask. So TW saves and logs, CN only logs,
        /// and other areas only save.
        /// </summary>
        private void SaveRobotAnswer(DisplayMessageModel messageReal, string searchSource)
        {
            if (!ChatConst.CurrentUser.IsCNArea)
            {
                SaveMessage(messageReal.SendData);
            }
            if ((ChatConst.CurrentUser.IsCNArea || ChatConst.CurrentUser.IsTWArea) && ChatConst.isNewRobotService)
            {
                RobotChatRecordUtil.SaveRobotLogMessage(messageReal, RobotMessageLogType.ask.ToString(), null, "", "", searchSource, ParentWindow);
            }
        }

        /// <summary>
        /// The knowledge-center robot's answer (null when it gave none); isTurnToSearch marks a
        /// reply the chat-file robot handed over.
        /// </summary>
        private void CreateKnowledgeCenterRobotMessage(KnowledgeCenterRobotReponse kcRobotRes, string content, bool isTurnToSearch)
        {
            // A null response is treated like a blank answer, so it counts toward the unanswered
            // tally.
            MessageBase mes = CreateRobotMessageBase(RobotAnswerUtils.HandleContent(kcRobotRes == null ? null : kcRobotRes.answer));
            bool notAnswered = kcRobotRes == null || string.IsNullOrWhiteSpace(kcRobotRes.answer);
            if (kcRobotRes != null)
            {
                // The message id and the question are stamped onto the response object that the
                // bubble keeps, which links that response to this message.
                kcRobotRes.MessageId = mes.MessageId;
                kcRobotRes.query_content = content;
            }
            if (notAnswered && robotNoAnserList.FindIndex(x => x == mes.MessageId) < 0)
            {
                robotNoAnserList.Add(mes.MessageId);
            }
            DisplayMessageModel messageReal = new DisplayMessageModel(false, 0);
            SetRobotTurnChatService(messageReal, notAnswered);
            messageReal.RobotInputQuestion = content;
            messageReal.Content = mes.Content;
            messageReal.DisplayType = DisplayType.Received;
            messageReal.ESMessageType = ESMessageType.TextService;
            messageReal.MessageDisplayType = MessageDisplayType.RobotText;
            messageReal.IsKnowledgeCenterRobot = true;
            messageReal.knowledgeCenterRobotReponse = kcRobotRes;
            // Y marks a reply that the chat-file robot handed over to the knowledge search.
            messageReal.isTurnToKnowledgeCenterSearch = isTurnToSearch ? RobotIssueType.Y.ToString() : RobotIssueType.N.ToString();
            messageReal.SendData = mes;
            DisplayMessage(messageReal);
            SaveRobotAnswer(messageReal, "kc");
        }

        /// <summary>
        /// The chat-file robot's answer (null when it gave none).
        /// </summary>
        private void CreateChatFileRobotMessage(ChatFileReponse cfRobotRes, string content, bool isTurnToSearch)
        {
            // Same flow as the knowledge-center message, but the response gets only the message
            // id, not the question.
            MessageBase mes = CreateRobotMessageBase(RobotAnswerUtils.HandleContent(cfRobotRes == null ? null : cfRobotRes.answer));
            bool notAnswered = cfRobotRes == null || string.IsNullOrWhiteSpace(cfRobotRes.answer);
            if (cfRobotRes != null)
            {
                cfRobotRes.MessageId = mes.MessageId;
            }
            if (notAnswered && robotNoAnserList.FindIndex(x => x == mes.MessageId) < 0)
            {
                robotNoAnserList.Add(mes.MessageId);
            }
            DisplayMessageModel messageReal = new DisplayMessageModel(false, 0);
            SetRobotTurnChatService(messageReal, notAnswered);
            messageReal.RobotInputQuestion = content;
            messageReal.Content = mes.Content;
            messageReal.DisplayType = DisplayType.Received;
            messageReal.ESMessageType = ESMessageType.TextService;
            messageReal.MessageDisplayType = MessageDisplayType.RobotText;
            messageReal.IsChatFileRobot = true;
            messageReal.chatFileRobotReponse = cfRobotRes;
            messageReal.isTurnToChatFileSearch = isTurnToSearch ? RobotIssueType.Y.ToString() : RobotIssueType.N.ToString();
            messageReal.SendData = mes;
            DisplayMessage(messageReal);
            SaveRobotAnswer(messageReal, "chatFile");
        }

        /// <summary>
        /// The robot answers of the in-depth AI, one message each.
        /// </summary>
        private void ShowResult(List<RobotText> messageList, string turnKey, string robotLevel, RobotType robotType, string answersType, string searchSource,
            string knowledgeBaseId, string knowledgeSubject, string inputContent, bool isTurnToSearch, bool isCNArea = false)
        {
            // Each text becomes its own message, so each one counts on its own toward the
            // unanswered tally and is saved separately.
            foreach (RobotText robotText in messageList)
            {
                CreateRobotMessage(robotText.Value, knowledgeBaseId, inputContent, knowledgeSubject, searchSource);
            }
        }

        /// <summary>
        /// The robot session of this record has been rated already: no rating prompt is added
        /// to the answers.
        /// </summary>
        private bool CreateRobotEvaluationMessage(EvaluationGrade robotEvaluation, ref RobotType robotType)
        {
            return false;
        }

        /// <summary>
        /// The robot's "thinking" bubble; isRobotLoadingMessage holds the input back until the
        /// answer replaces it.
        /// </summary>
        private void DisplayRobotLoadingMessage()
        {
            // The flag is raised before the bubble is added; RemoveRobotLoadingMessage clears it
            // when the answer or the error line arrives.
            isRobotLoadingMessage = true;
            DisplayMessageModel model = new DisplayMessageModel(false, 0);
            model.IsRobotLoading = true;
            model.DisplayType = DisplayType.Received;
            model.ESMessageType = ESMessageType.TextService;
            model.MessageDisplayType = MessageDisplayType.RobotText;
            // An empty robot message, so the bubble has its own message id, like any other robot
            // reply.
            model.SendData = CreateRobotMessageBase("");
            DisplayMessage(model);
        }

        private void RemoveRobotLoadingMessage()
        {
            isRobotLoadingMessage = false;
            // The bubble is added by a queued dispatcher call, so it is looked for once that ran.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // ToList takes a copy first, because the same loop removes items from
                // _robotControls; every loading bubble found is removed from both the list and the
                // view.
                foreach (RobotTextMessageControl loading in _robotControls.Where(c => c.MessageEntity.IsRobotLoading).ToList())
                {
                    _robotControls.Remove(loading);
                    tbChatView.Items.Remove(loading);
                }
            }));
        }

        private void CreateRobotMessageError()
        {
            DisplaySystemMessage(TransferMethodMessage());
        }

        /// <summary>
        /// What the robot says when it cannot answer: how to reach a person.
        /// </summary>
        private string TransferMethodMessage()
        {
            // Null when the resource is missing, since TryFindResource returns null and the cast
            // uses as.
            return this.TryFindResource("TransferMethodMessage") as string;
        }

        /// <summary>
        /// The robot of the service platform (outside the CN area): the answer of the robot
        /// session, or the unclear answer.
        /// </summary>
        private void GetRobotMessage(string content)
        {
            // The question is kept for a later turn to a person, and the loading bubble shows at
            // once.
            _descriptionInput = content;
            DisplayRobotLoadingMessage();
            // The session id is read on the UI thread before the task starts, so the request uses
            // the session that was current when the question was asked.
            string sessionId = TextChatRecord.RobotSessionId;
            Task.Factory.StartNew(() =>
            {
                var response = TextCustomerSrv.GetRobotChat(content, sessionId, ChatConst.GetScope());
                RobotReponse robotReponse = null;
                // A non-OK status, an empty body, an unparsable body or a blank answer all lead to
                // the NotClearAnswer text below, which counts as unanswered.
                if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK && !string.IsNullOrWhiteSpace(response.Content))
                {
                    robotReponse = JsonHelper.DeserializeJsonToObject<RobotReponse>(response.Content, false);
                }
                string answer = robotReponse == null || string.IsNullOrWhiteSpace(robotReponse.answer)
                    ? null : robotReponse.answer;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    RemoveRobotLoadingMessage();
                    // Shown as a "robot" source answer, with no knowledge base id or subject.
                    CreateRobotMessage(answer ?? (this.TryFindResource("NotClearAnswer") as string), "", content, "", "robot");
                }));
            }).ContinueWith(task =>
            {
                // Only exceptions reach here; the loading bubble is removed and the
                // how-to-reach-a-person line is shown instead of an answer.
                LogHelper.ExceptionLog("Chat", "get robot answer error", task.Exception);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    RemoveRobotLoadingMessage();
                    CreateRobotMessageError();
                }));
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Keeps what the customer asked the CN robot, for the knowledge search that may follow.
        /// </summary>
        private void GetKnowledgeBase(string content)
        {
            // No request is made here; only the question is stored.
            _descriptionInput = content;
        }

        /// <summary>
        /// A reply that names an instruction (its number or key word) gets the instruction's
        /// answer.
        /// </summary>
        private bool GetInstructionReply(string content)
        {
            // Returning false lets the caller handle the text as an ordinary question.
            if (_instruction == null || _instruction.list == null || string.IsNullOrWhiteSpace(content))
            {
                return false;
            }
            // The match ignores surrounding spaces and letter case. For example, " 2 " matches num
            // "2", and "PRINT" matches keyWord "print".
            string text = content.Trim();
            RobotInstructionDetail instruction = _instruction.list.Find(x => string.Equals(x.num, text, StringComparison.OrdinalIgnoreCase)
                || string.Equals(x.keyWord, text, StringComparison.OrdinalIgnoreCase));
            if (instruction == null)
            {
                return false;
            }
            // The instruction's lead word serves as the subject, so RobotInputQuestion becomes the
            // content, an underscore and the lead word, and the source is logged as "instruction".
            CreateRobotMessage(instruction.reply, "", content, instruction.leadWord, "instruction");
            return true;
        }

        private void RobotTextMessageControl_InstructionLinkClick(object sender, EventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link == null || link.Tag == null)
            {
                return;
            }
            // The flag is set before SendMessage runs, so the send path sees that the text came
            // from an instruction link.
            _isSearchInstruction = true;
            SendMessage(link.Tag.ToString());
        }

        private void RobotTextMessageControl_ReferenceLinkClick(object sender, EventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            if (link == null)
            {
                return;
            }
            // The link's TargetName is the question when it is set; otherwise the link's visible
            // text, trimmed, is used. A blank result sends nothing.
            string question = string.IsNullOrWhiteSpace(link.TargetName)
                ? new TextRange(link.ContentStart, link.ContentEnd).Text.Trim()
                : link.TargetName;
            if (!string.IsNullOrWhiteSpace(question))
            {
                SendMessage(question);
            }
        }

        private void RobotTextMessageControl_KnowledgeBaseLinkClick(object sender, EventArgs e)
        {
            FrameworkElement border = sender as FrameworkElement;
            if (border == null || border.Tag == null)
            {
                return;
            }
            // The element's DataContext (or "" when it is not a string) and its Tag are passed to
            // ShowResultCore.
            ShowResultCore(border.DataContext as string ?? "", border.Tag.ToString());
        }

        #endregion

        #region 人工服务

        /// <summary>
        /// Turning to a person is possible on a working day only (a failed lookup counts as not).
        /// </summary>
        private bool checkWorkDay()
        {
            UserSession current = ChatConst.CurrentUser;
            // Comparing with == true makes any result other than true count as not a working day.
            return WorkingTimeUtils.IsWorkingDay(current.CustomerBasicInfo.ProductInfo.ProductCode, current.AccessToken, current.ServiceRegion) == true;
        }

        /// <summary>
        /// The customer picks the kind of service (and the issue classification) for the turn to
        /// a person: _chatServiceType stays empty when the choice is cancelled.
        /// </summary>
        private void LoadIssueAttributesV2(string productCode)
        {
            UserSession current = ChatConst.CurrentUser;
            // Emptied first, so a failed or null response leaves an empty list and the dialog
            // still opens, just without classifications.
            listAttributes = new List<IssueAttributes>();
            new AsyncRequestExecuter<List<IssueAttributes>>()
                .ConfigureRequest(new IssueService().GetIssueAttributes(current.ServiceRegion, current.CustomerBasicInfo.CustomerServiceCode, productCode, current.AccessToken))
                .UseResponseHander(res =>
                {
                    if (res != null)
                    {
                        listAttributes = res;
                    }
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog("Chat", "get issueAttributes error", response.ErrorException == null ? response.Content : response.ErrorException.ToString());
                })
                .SetRequestTimeOut(5000)
                .ExecuteSynch(true);
            // The dialog is built from listAttributes right after the request, so the request has
            // to have finished by this point.
            ChatServiceChooseWindow window = new ChatServiceChooseWindow(listAttributes);
            window.Owner = ParentWindow;
            // Only a confirmed dialog changes the choice; null values from the window become "".
            if (window.ShowDialog() == true)
            {
                _chatServiceType = window._chatServiceType ?? "";
                _classificationNo = window._classificationNo ?? "";
            }
        }

        /// <summary>
        /// Applies for the manual text service of this product: the ticket, then the requirement;
        /// the chat waits for the service (Apply) until a staff member takes it over.
        /// </summary>
        private void applyTextService(string productCode)
        {
            UserSession current = ChatConst.CurrentUser;
            TextChatRecord record = this.TextChatRecord;
            // The robot session is stopped at most once per record; HasStopChatWithRobot keeps a
            // second apply from stopping it again.
            if (record.HasChatWithRobot && !record.HasStopChatWithRobot)
            {
                record.HasStopChatWithRobot = true;
                TextCustomerSrv.StopRobotService(record.RobotSessionId, current.AccessToken, "b_changePCTalker");
            }
            // A fresh id for each attempt, 32 hex digits without hyphens ("N" format); it is
            // stored on the record before the request.
            string applyId = Guid.NewGuid().ToString("N");
            record.ApplyId = applyId;
            // When no service language is configured for the region and product, the user's own
            // language is sent.
            string serviceLanguage = ServiceLanguageMgr.GetServiceLanguage(current.ServiceRegion, productCode, true);
            // Copied into locals before the task starts, so ResetFilterInfo or a new dialog choice
            // cannot change what this attempt sends.
            string keyword = _keyword;
            string classificationNo = _classificationNo;
            string imSource = _imSource;
            // Any earlier attempt is cancelled before the new one is registered.
            CancelTryApplyChatWorker();
            CancellationTokenSource cts = _tryApplyChatCts = new CancellationTokenSource();
            // Set on the calling thread before the requests start. On success the chat stays in
            // Apply until a Takeover command arrives in ShowMessage.
            this.TextServiceCommand = TextServiceStatus.Apply;
            Task.Factory.StartNew(() =>
            {
                // .Result blocks the worker thread, not the UI thread, while each call completes.
                var ticket = TextCustomerSrv.ApplyCustomerServiceTicket(current.UserId, applyId, productCode, current.AccessToken, System.Environment.MachineName,
                    typeof(TextServiceChatControl).Assembly.GetName().Version.ToString(), current.ServiceRegion, current.MachineRegion,
                    string.IsNullOrEmpty(serviceLanguage) ? current.Language : serviceLanguage, classificationNo, keyword ?? "", imSource).Result;
                // Cancellation is checked after the ticket call. If the token was already
                // cancelled before the task started, the task ends cancelled, which the
                // OnlyOnFaulted continuation ignores.
                if (cts.IsCancellationRequested)
                {
                    return;
                }
                // Any code other than "200" throws, so the continuation below treats it like a
                // transport failure.
                if (ticket == null || ticket.Data == null || ticket.Data.Code != "200")
                {
                    throw new InvalidOperationException(ticket == null || ticket.Data == null ? "apply ticket failed." : ticket.Data.ErrMsg);
                }
                var require = TextCustomerSrv.RequireCustomerService(applyId, current.AccessToken).Result;
                if (require == null || require.Data == null || require.Data.Code != "200")
                {
                    throw new InvalidOperationException(require == null || require.Data == null ? "require service failed." : require.Data.ErrMsg);
                }
            }, cts.Token).ContinueWith(task =>
            {
                // On failure the change buttons are enabled again, the chat goes back to Robot and
                // a system line tells the user.
                LogHelper.ExceptionLog("Chat", "apply text service error", task.Exception);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    forceStopFlag = false;
                    changeBor.IsEnabled = true;
                    changeBor_knowledge.IsEnabled = true;
                    this.TextServiceCommand = TextServiceStatus.Robot;
                    DisplaySystemMessage(this.TryFindResource("ApplyTextServiceError") as string);
                }));
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// The education (e-learning) service is applied for under its own product, ELN.
        /// </summary>
        private void applyKnowledgeTextService()
        {
            // Shares the full apply flow, only with the product code fixed.
            applyTextService("ELN");
        }

        private void CancelTryApplyChatWorker()
        {
            // The field is cleared before Cancel, so a second call finds null and does nothing.
            CancellationTokenSource cts = _tryApplyChatCts;
            _tryApplyChatCts = null;
            if (cts != null)
            {
                cts.Cancel();
            }
        }

        /// <summary>
        /// The end of the chat as a service command; false when it could not be sent.
        /// </summary>
        private bool CreateStopMessage(bool isTimeout = false)
        {
            TextChatRecord t = this.TextChatRecord;
            TextServiceMessage msg = new TextServiceMessage(t.ApplyId);
            // The text joins resource strings with no separators. For example, a customer who
            // timed out gets "Customer", then "IdleTimeout", then "EndChat".
            if (ChatConst.CurrentUserIsStaff)
            {
                msg.Content = (this.TryFindResource("ZentelixStaff") as string) + this.TryFindResource("EndChat");
            }
            else if (isTimeout)
            {
                msg.Content = (this.TryFindResource("Customer") as string) + this.TryFindResource("IdleTimeout") + this.TryFindResource("EndChat");
            }
            else
            {
                msg.Content = (this.TryFindResource("Customer") as string) + this.TryFindResource("EndChat");
            }
            msg.ApplyId = t.ApplyId;
            msg.ImRecordId = t.ImRecordId;
            msg.FromUserJid = t.FromUserJid;
            msg.ToUserJid = t.ToUserJid;
            msg.ToUserName = t.ReceiverInfo == null ? null : t.ReceiverInfo.Name;
            msg.FromUserName = this.CurrentUserNickname;
            msg.IsNeedReceipt = true;
            msg.TextServiceCommand = TextServiceStatus.End;
            msg.SourceType = SourceType.LANTAVO;
            msg.ChatSource = ChatSourceType.GROUP_TEXT;
            // Without a sender or receiver id, the message is marked Unarrive and not sent, and
            // the caller gets false.
            if (string.IsNullOrEmpty(msg.FromUserId) || string.IsNullOrEmpty(msg.ToUserId))
            {
                msg.MessageStatus = MessageStatus.Unarrive;
                return false;
            }
            return this.MessageCenterService.SendMessage(msg, ESMessageType.TextService, RequestType.Message, true, false);
        }

        /// <summary>
        /// Stops the chat on the service; isSuccessSendMsg tells whether the stop command reached
        /// the other side.
        /// </summary>
        private void UpdateVirtualState(string virtualId, bool isSuccessSendMsg)
        {
            // The result is only logged; a failed stop leaves the chat's state unchanged.
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(TextCustomerSrv.StopChat(virtualId, this.TextChatRecord.ImRecordId, this.TextChatRecord.FromUserId, isSuccessSendMsg, ChatConst.CurrentUser.AccessToken))
                .UseResponseHander(res =>
                {
                    if (res == null || res.Code != "200")
                    {
                        LogHelper.ExceptionLog("Chat", "stop chat error", res == null ? "response is empty." : res.ErrMsg);
                    }
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog("Chat", "stop chat error", response.ErrorException == null ? response.Content : response.ErrorException.ToString());
                })
                .Execute();
        }

        /// <summary>
        /// The apply data of the ended chat are dropped, so a new turn to a person starts clean.
        /// </summary>
        private void ResetFilterInfo()
        {
            _keyword = "";
            _classificationNo = "";
            _chatServiceType = "";
            _descriptionInput = "";
            // Cleared as well, so the customer's description is sent again in the next apply.
            isSendRobotDescription = false;
        }

        private void StartCloseChatTimer()
        {
            // Staff never get the idle prompt, and a non-positive interval turns it off.
            if (ChatConst.CurrentUserIsStaff || _closeChatTime <= 0)
            {
                return;
            }
            if (_closeChatTimer == null)
            {
                _closeChatTimer = new System.Timers.Timer(_closeChatTime);
                _closeChatTimer.AutoReset = false;
                _closeChatTimer.Elapsed += TimerUp;
            }
            // Stopping and then starting restarts the full 15 minutes (900,000 ms), so each call
            // pushes the prompt back.
            _closeChatTimer.Stop();
            _closeChatTimer.Start();
        }

        private void StopCloseChatTimer()
        {
            if (_closeChatTimer != null)
            {
                _closeChatTimer.Stop();
            }
        }

        private void StopTimer()
        {
            StopCloseChatTimer();
            if (_timer != null)
            {
                _timer.Stop();
            }
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Stopped first, so the guide menu appears once for each start of the timer.
            _timer.Stop();
            ShowRotobQuaidMemu();
        }

        internal void StopTransmission()
        {
            ISupportTabContent panel;
            if (this._cacheControl.TryGetValue("Document", out panel))
            {
                TransmissionPanel transPanel = panel as TransmissionPanel;
                if (transPanel != null)
                {
                    // Closes the Document panel without asking the user; it does nothing if that
                    // panel was never created.
                    transPanel.CloseWithoutTip(true);
                }
            }
        }

        /// <summary>
        /// The staff member takes the chat over: the greeting is sent and messages may follow.
        /// </summary>
        public void StartTakeOver()
        {
            // The record's own timer stops, and the Takeover state enables sending before the
            // greeting goes out.
            this.TextChatRecord.StopTimer();
            this.TextServiceCommand = TextServiceStatus.Takeover;
            TextChatRecord t = this.TextChatRecord;
            string content = GetGreeting(t.ProductCode);
            TextServiceMessage msg = new TextServiceMessage(t.ApplyId);
            msg.ApplyId = t.ApplyId;
            msg.ImRecordId = t.ImRecordId;
            msg.Content = content;
            msg.FromUserJid = t.FromUserJid;
            msg.ToUserJid = t.ToUserJid;
            msg.ToUserName = t.ReceiverInfo == null ? null : t.ReceiverInfo.Name;
            msg.FromUserName = CurrentUserNickname;
            msg.IsNeedReceipt = true;
            msg.TextServiceCommand = TextServiceStatus.Takeover;
            msg.SourceType = SourceType.LANTAVO;
            msg.ChatSource = ChatSourceType.GROUP_TEXT;
            DisplayMessageModel model = new DisplayMessageModel(false, 0);
            model.Content = content;
            model.DisplayType = DisplayType.Sended;
            model.ESMessageType = ESMessageType.TextService;
            model.MessageDisplayType = MessageDisplayType.PlainText;
            model.SendData = msg;
            // The greeting is shown as sent even when it could not be sent; it is then marked
            // Unarrive.
            if (string.IsNullOrEmpty(msg.FromUserId) || string.IsNullOrEmpty(msg.ToUserId))
            {
                msg.MessageStatus = MessageStatus.Unarrive;
            }
            else
            {
                this.MessageCenterService.SendMessage(msg, ESMessageType.TextService, RequestType.Message, true, false);
            }
            // Set whether or not the send succeeded.
            IsShowGreeting = true;
            DisplayMessage(model);
        }

        internal string GetCloseWindowTipMessage(string lastMsg = "")
        {
            // Empty when nothing is running and lastMsg is blank, so the caller can skip the
            // prompt for this chat.
            string tip = GetEndTipMessage(lastMsg);
            if (string.IsNullOrWhiteSpace(tip))
            {
                return string.Empty;
            }
            UserInfo receiver = this.TextChatRecord.ReceiverInfo;
            // The receiver's name (or nothing) on the first line, then the warnings and lastMsg.
            return (receiver == null ? "" : receiver.Name) + System.Environment.NewLine + tip;
        }

        /// <summary>
        /// The end prompt, preceded by warnings for a running file transfer and remote session.
        /// </summary>
        private string GetEndTipMessage(string lastMsg)
        {
            StringBuilder sb = new StringBuilder();
            ISupportTabContent panel;
            // The transfer warning needs the Document tab to be open and its panel to be cached; a
            // panel whose tab was closed adds nothing.
            if (tabManager.IsExist("Document") && this._cacheControl.TryGetValue("Document", out panel))
            {
                sb.AppendLine(this.TryFindResource("DocTransmissionEndTip") as string);
            }
            IRemoteService remote;
            // Only staff get the remote warning, and only when the remote session for this
            // receiver reports true from TopToFront.
            if (ChatConst.CurrentUserIsStaff && _cacheVNCRemoteService.TryGetValue(this.TextChatRecord.ToUserId, out remote) && remote.TopToFront())
            {
                sb.AppendLine(this.TryFindResource("RemoteEndTip") as string);
            }
            sb.Append(lastMsg);
            return sb.ToString();
        }

        public void DisposeEvents()
        {
            // Stops both timers and abandons a pending apply, then unhooks the window events added
            // in the constructor.
            StopTimer();
            CancelTryApplyChatWorker();
            Window win = ParentWindow;
            if (win != null)
            {
                win.Closing -= ParentWindow_Closing;
                win.Closed -= ParentWindow_Closed;
                win.SizeChanged -= ParentWindow_SizeChanged;
            }
            _cacheAllMessage.Clear();
        }

        /// <summary>
        /// Without a product the issue tool has nothing to file the issue under.
        /// </summary>
        private bool CheckCurrentProductCanSubmitIssue()
        {
            // Reads the product from ApplicationContext, not from ChatConst.CurrentUser; a missing
            // product shows the notice and returns false.
            ProductInfo productInfo = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
            if (productInfo == null || string.IsNullOrWhiteSpace(productInfo.ProductCode))
            {
                ScpMessageBox.Show(this.TryFindResource("NoProductToSubmitIssue") as string, MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }

        #endregion

        #region 页签

        private void SetCustomerInfo(UserInfo receiverInfo)
        {
            ISupportTabContent panel;
            // Does nothing until the Introduction panel has been created, or when the panel cannot
            // refresh.
            if (_cacheControl.TryGetValue("Introduction", out panel))
            {
                ISupportRefreshContent refresh = panel as ISupportRefreshContent;
                if (refresh != null)
                {
                    refresh.Refresh(receiverInfo);
                }
            }
        }

        private void TabManager_TabControlClosing(object sender, EventArgs e)
        {
            // Runs when the last tab has been closed, and collapses the side column.
            TabControlIsShow = false;
        }

        private void tabManager_TabItemClosing(object sender, ClosingEventArgs e)
        {
            // A tab whose panel refuses CloseControl stays open; tabs without a cached panel close
            // without being asked.
            if (_cacheControl.ContainsKey(e.Key))
            {
                e.Cancel = !_cacheControl[e.Key].CloseControl();
            }
        }

        private void Content_ControlClosing(object sender, ClosingEventArgs e)
        {
            // Called when a panel asks to close itself. RemoveTabItem does not raise
            // TabItemClosing, so the panel is not asked again.
            this.tabManager.RemoveTabItem(e.Key);
        }

        private void ShowDoc()
        {
            TabControlIsShow = true;
            // Shows the column first, so an already open Document tab is still shown.
            if (tabManager.IsExist("Document"))
            {
                return;
            }
            ISupportTabContent content;
            // The panel and its two handlers are created and attached only once; reopening reuses
            // the same panel with its transfers.
            if (!_cacheControl.TryGetValue("Document", out content))
            {
                TransmissionPanel panel = new TransmissionPanel(this.TextChatRecord);
                panel.ControlClosing += Content_ControlClosing;
                panel.TransmissionChanged += TransmissionPanel_TransmissionChanged;
                content = panel;
                _cacheControl.TryAdd("Document", content);
            }
            tabManager.AddTabItem("TransferFile", "Document", content);
        }

        private void TransmissionPanel_TransmissionChanged(object sender, TransmissionChangedEventArgs e)
        {
            // The change is shown locally as a system line before it is sent.
            DisplayMessageModel model = new DisplayMessageModel(false, 0);
            model.Content = e.DocMessage.Content;
            model.SendData = e.DocMessage;
            model.DisplayType = DisplayType.Sended;
            model.ESMessageType = ESMessageType.Document;
            model.MessageDisplayType = MessageDisplayType.System;
            DisplayMessage(model);
            // The session id is set to the apply id just before sending.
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
            if (!_cacheControl.TryGetValue("History", out content))
            {
                // Created once; later calls add the cached history control back as a tab.
                content = new ChatHistoryControl(this.TextChatRecord);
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
            if (!_cacheControl.TryGetValue("Phrase", out content))
            {
                QuickPhrasePanel panel = new QuickPhrasePanel(this.TextChatRecord, this.richTextInput);
                // A double-click on a phrase inserts its content into the chat input; a null
                // phrase is ignored.
                panel.DoubleClicked += (s, e) =>
                {
                    if (e.QuickPhrase != null)
                    {
                        this.richTextInput.InsertText(e.QuickPhrase.Content);
                    }
                };
                content = panel;
                content.IsTextService = true;
                content.ControlClosing += Content_ControlClosing;
                _cacheControl.TryAdd("Phrase", content);
            }
            this.tabManager.AddTabItem("QuickPhrase", "Phrase", content);
        }

        private void DisposePrintScreenContentMenuTimer()
        {
            // The field is cleared before Stop, so a call made during Stop finds null and does
            // nothing.
            var timer = _printScreenContentMenuTimer;
            if (timer != null)
            {
                _printScreenContentMenuTimer = null;
                timer.Stop();
            }
        }

        /// <summary>
        /// The chat-file robot's picture of the customer's product, shown in the ad panel.
        /// </summary>
        private void GetChatFileImage()
        {
            UserSession session = ChatConst.CurrentUser;
            new AsyncRequestExecuter<ResponseBaseV2<ChatFileImage>>()
                .SetRequestTimeOut(5000)
                .ConfigureRequest(new ChatFileService().GetChatFileImageMsg(session.AccessToken, session.CustomerBasicInfo.ProductInfo.ProductCode, session.ServiceRegion))
                .UseResponseHander(res =>
                {
                    // Code "0" means success; any other result stores null, so the ad panel gets
                    // no picture.
                    _chatFileImage = res != null && res.Code == "0" ? res.Data : null;
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog("Chat", "get chat file image error.", response.ErrorException == null ? response.Content : response.ErrorException.ToString());
                })
                .ExecuteSynch(true);
        }

        private void GetAdsPublishedInfo()
        {
            UserSession session = UserSession.Current;
            string serviceRegion = session.ServiceRegion;
            new AsyncRequestExecuter<AdsPublishedGetResponse>()
                .SetRequestTimeOut(5000)
                .ConfigureRequest(this.AnnouncementSrv.GetEscloudAds(serviceRegion, AdLaunchArea.SimCustomer.ToString(), session.AccessToken, session.UserId, session.ServiceCode))
                .UseResponseHander(res =>
                {
                    // A missing or empty ad list is logged and adds no tab.
                    if (res == null || res.Code != "0" || res.Ads == null || res.Ads.Count == 0)
                    {
                        LogHelper.OperationLog("Chat", serviceRegion + " get ad info is empty.");
                        return;
                    }
                    List<Ad> ads = res.Ads;
                    // The panel work is done through Dispatcher.Invoke. The first call creates the
                    // ad panel, and later calls refresh it with the new ads and picture.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        TabControlIsShow = true;
                        ISupportTabContent content;
                        if (!_cacheControl.TryGetValue("AdInfo", out content))
                        {
                            content = new AdInfoPanel(this.TextChatRecord, ads, _chatFileImage, ChatConst.isChatFileRobot);
                            content.IsTextService = true;
                            _cacheControl.TryAdd("AdInfo", content);
                        }
                        else
                        {
                            ISupportRefreshContent adInfo = content as ISupportRefreshContent;
                            if (adInfo != null)
                            {
                                adInfo.Refresh(ads, _chatFileImage);
                            }
                        }
                        if (!tabManager.IsExist("AdInfo"))
                        {
                            // Added with canClose false, so the ad tab has no close button.
                            tabManager.AddTabItem("AdTextServiceInfo", "AdInfo", content, false);
                        }
                    }));
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog("Chat", serviceRegion + " get ad info error.", response.ErrorException == null ? response.Content : response.ErrorException.ToString());
                })
                .Execute();
        }

        #endregion

        /// <summary>
        /// Ids for the audio calls: time in milliseconds with a sequence for calls in the same
        /// millisecond.
        /// </summary>
        private class SnowId
        {
            private long _last;

            public long nextId()
            {
                // The division binds tighter than the shift, so this is (milliseconds since year
                // 1) << 12, which leaves the low 12 bits free for a sequence.
                long now = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond << 12;
                long last;
                long next;
                do
                {
                    last = Interlocked.Read(ref _last);
                    // Two calls in the same millisecond with now = M<<12 return M<<12 and then
                    // (M<<12)+1. The result always exceeds the last one, even past 4096 calls in
                    // one millisecond.
                    next = Math.Max(now, last + 1);
                }
                while (Interlocked.CompareExchange(ref _last, next, last) != last);
                return next;
            }
        }
    }
}
