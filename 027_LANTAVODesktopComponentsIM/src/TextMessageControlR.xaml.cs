/*
 * Shows one chat message as a WPF bubble and handles the actions offered on it. The public
 * constructor records the message and its send time, then InitData picks one renderer by testing
 * the content in a fixed order: shared item, link (non-CN area users only), take-over issue, or
 * else plain text split on "[br]" into text boxes and face images. InitData also subscribes to the
 * message's status changes, which are marshalled onto the UI thread to refresh the status label
 * and context menu. Staff users get the service avatar and a star button that raises the star
 * events; other users get the other avatar and no star. Context-menu handlers withdraw the message
 * within two minutes, run a knowledge search that falls back to launching a separate search
 * program, or raise AiSearch with the focused text.
 */
using LANTAVO.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Drawing;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.Components.Core.KnowledgeSearch;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.IM.Chat.MessageControls;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Services.Process;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// TextMessageControlR.xaml 的交互逻辑
    /// </summary>
    public partial class TextMessageControlR : UserControl, ISupportDisplay, ISupportStarRecord, ISupportSendTime
    {
        private string _content = "";
        /// <summary>
        /// Set by InitData to true when the content holds nothing but face markers and "[br]"; a
        /// true value collapses the star button and stops the mouse-over handler from showing it.
        /// </summary>
        private bool IsOnlyFaceImage = false;
        /// <summary>
        /// Red brush that GetStatusDisplay applies to statusRight for any status it does not name
        /// explicitly.
        /// </summary>
        private SolidColorBrush _unreadBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 51, 51));
        /// <summary>
        /// Grey brush that GetStatusDisplay applies to statusRight for MessageStatus.Readed.
        /// </summary>
        private SolidColorBrush _readBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(161, 161, 161));
        // 是否启用搜索功能
        private bool _isShowAiSearch = false;
        /// <summary>
        /// The message shown by this control; InitData, the status handler, Withdraw_Click, the
        /// star handlers and miAiSearch_Click all read its SendData.
        /// </summary>
        private DisplayMessageModel _messageEntity;//数据实体

        // 共享目录
        const string SHARED_FOLDER_NAME = "Shared";
        // 子程序
        const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";

        // 子进程服务
        private ISubProcessService _subProcessSrv;

        /// <summary>
        /// Returned unchanged by CurrentSendTime; it is fixed in the constructor and never updated
        /// afterwards.
        /// </summary>
        private DateTime _sendTime;

        /// <summary>
        /// Loads the XAML so that msgGrid, msgTextRight, btnStar and the other named elements exist
        /// before the public constructor calls InitData.
        /// </summary>
        private TextMessageControlR()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 创建右侧说话窗口
        /// </summary>
        /// <param name="model">消息数据</param>
        /// <param name="userChat">会话记录</param>
        /// <param name="isShowAiSearch">是否显示AI搜索</param>
        public TextMessageControlR(DisplayMessageModel model, UserChatRecord userChat, bool isShowAiSearch = false)
            : this()
        {
            // The entity must be stored before InitData, which reads it straight from the field
            // rather than from a parameter.
            _messageEntity = model;
            if (model != null && model.SendData != null)
            {
                _sendTime = model.SendData.SendTime;
            }
            else
            {
                // Without send data the display time falls back to the current service time, and
                // InitData neither follows nor shows a status.
                _sendTime = EsCloudDateTimeService.Instence().Now;
            }
            // Must be set before InitData, because InitData reads it to decide whether the AI
            // search menu item is shown.
            _isShowAiSearch = isShowAiSearch;
           
            InitData(userChat);
        }

        /// <summary>
        /// Builds the visible message. The content tests run in order and only the first match
        /// applies, so content that is both a share code and a link is shown as a shared item. The
        /// face-only flag, status text and avatar/star setup then run whatever renderer was chosen.
        /// </summary>
        private void InitData(UserChatRecord userChat)
        {
            // Once subscribed, every status change raised by SendData reaches
            // _esMessageEntity_MessageStatusChanged for the lifetime of that object.
            if (_messageEntity.SendData != null)
                _messageEntity.SendData.MessageStatusChanged += new EventHandler(_esMessageEntity_MessageStatusChanged);
            string content = _messageEntity.Content;

            // Clears whatever msgGrid currently holds and puts a SharedMessageControl in its
            // place; miAiSearch visibility is not touched on this path.
            if (SharedMessageControl.IsShareCode(content))
            {
                var controls = msgGrid.Children;
                controls.Clear();
                controls.Add(new SharedMessageControl(content)
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    Margin = new Thickness(5, 0, 18, 0),
                    Padding = new Thickness(8, 0, 0, 5)
                });
            }
            else if (!ChatConst.CurrentUser.IsCNArea && LinkMessageControl.HasLink(content))
            {
                var controls = msgGrid.Children;
                msgTextRight.Visibility = System.Windows.Visibility.Collapsed;
                wrapPanel.Visibility = System.Windows.Visibility.Collapsed;
                LinkMessageControl ctr = new LinkMessageControl(content, this)
                {
                    Margin = new Thickness(5, 0, 18, 0),
                    Padding = new Thickness(8, 0, 0, 5),
                };
                // Passing this control's menu to the link text gives a right-click on the link the
                // same withdraw and search actions.
                ctr.msgTextContent.ContextMenu = this.contextMsgMenu;
                controls.Add(ctr);
                if (this._isShowAiSearch)
                {
                    miAiSearch.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    miAiSearch.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else if (IssueMessageControl.IsTakeOverIssue(content))
            {
                var controls = msgGrid.Children;
                controls.Clear();
                controls.Add(new IssueMessageControl(content)
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                    Margin = new Thickness(5, 0, 18, 0),
                    Padding = new Thickness(8, 0, 0, 5)
                });
            }
            else
            {
                // Plain path: GetContent fills msgTextRight or wrapPanel depending on whether the
                // content contains "[br]".
                GetContent(content);
                if (this._isShowAiSearch)
                {
                    miAiSearch.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    miAiSearch.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            // Tested on the raw content for every renderer. For example "<img>:1.gif[br]" reduces
            // to an empty string, so the message counts as face-only, while "hi[br]<img>:1.gif"
            // reduces to "hi" and does not.
            if (string.IsNullOrWhiteSpace(RemoveFaceImage(content)))
            {
                IsOnlyFaceImage = true;
            }
            else
            {
                IsOnlyFaceImage = false;
            }
            // Sets the initial status text; later changes arrive through the MessageStatusChanged
            // handler.
            if (_messageEntity.SendData != null)
                statusRight.Text = GetStatusDisplay(_messageEntity.SendData.MessageStatus);

            // For staff, the service avatar is shown and the star starts Hidden so it keeps its
            // layout space while the mouse handlers toggle it.
            if (ChatConst.CurrentUserIsStaff)
            {
                loadHeaderImg(userChat);
                atorS.Visibility = Visibility.Visible;
                atorC.Visibility = Visibility.Collapsed;

                btnStar.Visibility = Visibility.Hidden;
                // A message already marked starts with its star checked and visible.
                if (_messageEntity.Mark)
                {
                    this.btnStar.IsChecked = true;
                    this.btnStar.Visibility = Visibility.Visible;
                }
                // Face-only messages never show the star, even when already marked.
                if (IsOnlyFaceImage)
                {
                    btnStar.Visibility = Visibility.Collapsed;
                }
                // A non-null FromAtatar replaces whatever loadHeaderImg assigned to atorS.
                if (userChat.FromAtatar != null)
                {
                    atorS.Source = userChat.FromAtatar;
                }

            }
            else
            {
                // Non-staff users see the other avatar and never get the star button.
                atorS.Visibility = Visibility.Collapsed;
                atorC.Visibility = Visibility.Visible;
                btnStar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Loads the service avatar from userChat.ServiceAtatar through LoadUIImageHelper when it
        /// is non-empty, otherwise falls back to the packaged header.png.
        /// </summary>
        private void loadHeaderImg(UserChatRecord userChat)
        {
            if (userChat.ServiceAtatar != null && !userChat.ServiceAtatar.Equals(""))
            {
                LoadUIImageHelper.LoadImageByMemory(this.atorS, userChat.ServiceAtatar, this.Dispatcher, "TextMessageControl");//加载图片
            }
            else
            {
                this.atorS.Source = new BitmapImage(new Uri("/LANTAVO.Desktop.Components.IM;component/Resources/header.png", UriKind.Relative));
            }
        }
        /// <summary>
        /// 去除表情图片标记和换行标记
        /// </summary>
        private string RemoveFaceImage(string str)
        {
            List<int> listStart = new List<int>();
            string start = "<img>:";
            string end = ".gif";
            int indexStart = 0;
            // Records the start index of every "<img>:" marker, searching again just past each
            // match so that the loop moves forward and ends once IndexOf returns -1.
            while (true)
            {
                indexStart = str.IndexOf(start, indexStart);

                if (indexStart == -1)
                {
                    break;
                }
                listStart.Add(indexStart);
                indexStart = indexStart + start.Length;
            }
            // Spans are removed from the last marker backwards so the recorded indexes of earlier
            // markers stay valid after each removal. Each "<img>:" is paired with the first
            // ".gif" after it, and a start with no matching end is left in place. For example,
            // "a<img>:x.gif[br]b" becomes "ab".
            for (int i = listStart.Count - 1; i >= 0; i--)
            {
                int faceEnd = str.IndexOf(end, listStart[i] + start.Length);
                if (faceEnd != -1)
                {
                    str = str.Remove(listStart[i], faceEnd - listStart[i] + end.Length);
                }
            }
            // Line-break markers are removed only after the face spans, so a "[br]" inside a span
            // goes with that span.
            str = str.Replace("[br]", "");

            return str;
        }
        /// <summary>
        /// 处理消息
        /// </summary>
        /// <param name="content">消息内容</param>
        public void GetContent(string content)
        {
            // Three outcomes: blank content shows an empty text block; content without "[br]" is
            // shown verbatim in msgTextRight, face markers included; otherwise each segment
            // becomes its own child of wrapPanel.
            if (string.IsNullOrWhiteSpace(content))
            {
                msgTextRight.Visibility = System.Windows.Visibility.Visible;
                msgTextRight.Text = "";
                return;
            }

            if (!content.Contains("[br]"))
            {
                msgTextRight.Visibility = System.Windows.Visibility.Visible;
                msgTextRight.Text = content;
                return;
            }

            msgTextRight.Visibility = System.Windows.Visibility.Collapsed;
            // RemoveEmptyEntries drops empty segments, so "hi[br][br]<img>:1.gif" yields just "hi"
            // and "<img>:1.gif".
            string[] msg = content.Split(new string[] { "[br]" }, StringSplitOptions.RemoveEmptyEntries);

            string start = "<img>:";
            int indexStart = -1;
            int lenStart = start.Length;

            UIElementCollection wpcchildren = this.wrapPanel.Children;
            foreach (string str in msg)
            {
                // A segment containing "<img>:" anywhere is treated as a face: any text before the
                // marker is dropped, and everything after it becomes the resource name, so
                // "<img>:1.gif" loads "sysface/1.gif" from this assembly.
                if ((indexStart = str.IndexOf(start)) >= 0)
                {
                    string faceName = str.Substring(indexStart + lenStart);
                    ImageExpender imgCtrl = new ImageExpender();
                    imgCtrl.Stretch = Stretch.None;
                    imgCtrl.Visibility = System.Windows.Visibility.Visible;
                    imgCtrl.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    Bitmap faceImage;
                    try
                    {
                        faceImage = new Bitmap(
                                    Application.GetResourceStream
                                        (new Uri("/LANTAVO.Desktop.Components.IM;component/sysface/" + faceName
                                            , UriKind.Relative)).Stream);
                    }
                    catch (IOException)
                    {
                        // A face this assembly does not carry is left out of the bubble.
                        continue;
                    }
                    imgCtrl.Image = faceImage;
                    // Location keeps the resource path alongside the decoded bitmap held in Image.
                    imgCtrl.Location = "/LANTAVO.Desktop.Components.IM;component/sysface/" + faceName;
                    wpcchildren.Add(imgCtrl);
                }
                else
                {
                    // Each text segment becomes a read-only, borderless TextBox copying
                    // msgTextRight's wrapping, font and colours. Because it can take keyboard
                    // focus and a selection, SearchKb_Click and miAiSearch_Click can read its text
                    // through Keyboard.FocusedElement.
                    TextBox text = new TextBox();
                    text.Text = str;
                    text.TextWrapping = this.msgTextRight.TextWrapping;
                    text.FontSize = this.msgTextRight.FontSize;
                    text.BorderThickness = new System.Windows.Thickness(0);
                    text.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    text.IsReadOnly = true;
                    // 设置样式
                    text.Foreground = this.msgTextRight.Foreground;
                    text.Background = this.msgTextRight.Background;
                    text.FontFamily = this.msgTextRight.FontFamily;
                    // 设置右键菜单
                    text.ContextMenu = this.contextMsgMenu;
                    wpcchildren.Add(text);
                }
            }
        }

        /// <summary>
        /// Raised by Withdraw_Click after the local view has switched to the withdrawn notice.
        /// </summary>
        public event EventHandler<WithdrawedEventArgs> Withdrawed;
        public event EventHandler<MessageSendedEventArgs> MessageSended;

        /// <summary>
        /// AI问答
        /// </summary>
        public event EventHandler<AiSearchEventArgs> AiSearch;

        /// <summary>
        /// Reads the new status on whichever thread raised the event, then uses a synchronous
        /// Dispatcher.Invoke to update the label and menu on the UI thread. An undelivered message
        /// has its contextMenu element collapsed, and any other status makes it visible again.
        /// </summary>
        private void _esMessageEntity_MessageStatusChanged(object sender, EventArgs e)
        {
            MessageStatus messageStatus = _messageEntity.SendData.MessageStatus;
            this.Dispatcher.Invoke(new Action(
                () =>
                {
                    statusRight.Text = GetStatusDisplay(messageStatus);
                    if (messageStatus == MessageStatus.Unarrive)
                    {
                        contextMenu.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        contextMenu.Visibility = System.Windows.Visibility.Visible;
                    }
                }));

        }

        /// <summary>
        /// Maps a status to a resource string and, as a side effect, recolours statusRight: grey
        /// for Readed, red for the default case. Withdraw, Unarrive and Arrived keep whatever brush
        /// was set before. Read and unread text is shown only to CN area users; others get an empty
        /// string. A missing resource key gives null through the "as string" cast.
        /// </summary>
        private string GetStatusDisplay(MessageStatus status)
        {
            bool _isCN = ChatConst.CurrentUser.IsCNArea;
            switch (status)
            {
                case MessageStatus.Readed:
                    statusRight.Foreground = _readBrush;
                    return _isCN == true ? this.TryFindResource(@"IMMessageRead") as string : "";
                case MessageStatus.Withdraw:
                    return this.TryFindResource(@"Withdraw") as string;
                case MessageStatus.Unarrive:
                    return this.TryFindResource(@"Undelivered") as string;
                case MessageStatus.Arrived:
                    return this.TryFindResource(@"Delivered") as string;
                default:
                    statusRight.Foreground = _unreadBrush;
                    return _isCN == true ? this.TryFindResource(@"IMMessageUnread") as string : "";
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps bor 15 units shorter than the control, so a height of 80 gives 65.
            if (e.HeightChanged)
            {
                bor.Height = e.NewSize.Height - 15;
            }
        }

        /// <summary>
        /// Withdrawal is allowed only until two minutes after SendTime, measured against LocalNow.
        /// For a send at 10:00:00, a click at 10:02:30 compares 10:02:00 with 10:02:30 and fails,
        /// while a click at exactly 10:02:00 compares equal and is allowed. This path needs
        /// SendData to be non-null.
        /// </summary>
        private void Withdraw_Click(object sender, RoutedEventArgs e)
        {
            DateTime sendTime = _messageEntity.SendData.SendTime;
            if (sendTime.AddMinutes(2).CompareTo(EsCloudDateTimeService.Instence().LocalNow) < 0)
            {
                ScpMessageBox.Show(this.TryFindResource(@"WithdrawFail") as string, MessageBoxImage.Exclamation);
                return;
            }
            // The bubble is swapped for the system notice and the margin is reset before the event
            // is raised, so the local view changes even when nothing has subscribed.
            textGrid.Visibility = System.Windows.Visibility.Collapsed;
            sysBor.Visibility = System.Windows.Visibility.Visible;
            this.Margin = new Thickness(0, 0, 0, 10);
            if (Withdrawed != null)
            {
                Withdrawed(this, new WithdrawedEventArgs { MessageData = _messageEntity.SendData });
            }
        }

        private void dpContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                // Caps the bubble 40 units narrower than dpContent, clamped at zero, so a width of
                // 300 gives 260 and a width of 30 gives 0.
                double max = e.NewSize.Width - 40;
                this.bdrContent.MaxWidth = max < 0 ? 0 : max;
            }
        }

        /// <summary>
        /// Fetches SubProcessService.Instance on first use and reuses the cached reference
        /// afterwards.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }

        /// <summary>
        /// Satisfies ISupportSendTime with the time chosen in the constructor.
        /// </summary>
        public DateTime CurrentSendTime
        {
            get
            {
                return _sendTime;
            }
        }

        /// <summary>
        /// Walks up the visual tree from obj, checking obj itself first, and returns the first
        /// RichTextBox found, or null once the root is passed.
        /// </summary>
        private RichTextBox GetParentRichTextBox(DependencyObject obj)
        {
            while (obj != null)
            {
                if (obj is System.Windows.Controls.RichTextBox)
                {
                    return obj as System.Windows.Controls.RichTextBox;
                }
                obj = VisualTreeHelper.GetParent(obj);
            }
            return null;
        }

        /// <summary>
        /// Chooses the search text from the focused element, tries the embedded knowledge search,
        /// and only when core.Run returns false launches the search program with command-line
        /// arguments. An empty search string is passed when focus is on neither a TextBox nor
        /// anything inside a RichTextBox.
        /// </summary>
        private void SearchKb_Click(object sender, RoutedEventArgs e)
        {
            KnowledgeSearchCore core = new KnowledgeSearchCore();
            UserInfoParameter userInfoParameter;
            SetUserInfoParameter(out userInfoParameter);
            object focusEle = Keyboard.FocusedElement;

            string searchString = string.Empty;
            // Selected text wins over the whole text; for example, selecting "error 42" in a
            // bubble searches just that phrase.
            if (focusEle is System.Windows.Controls.TextBox)
            {
                System.Windows.Controls.TextBox textBox = focusEle as System.Windows.Controls.TextBox;
                if (!string.IsNullOrEmpty(textBox.SelectedText))
                {
                    searchString = textBox.SelectedText;
                }
                else
                {
                    searchString = textBox.Text;
                }
            }
            // A TextBox is also a DependencyObject, so this check runs as well; when a RichTextBox
            // encloses the focused element, its selection or whole document overrides the TextBox
            // result.
            if (focusEle is DependencyObject)
            {
                RichTextBox richtextBox = GetParentRichTextBox(focusEle as DependencyObject);
                if (richtextBox != null)
                {
                    TextSelection sl = richtextBox.Selection;
                    if (sl != null && !sl.IsEmpty && !string.IsNullOrWhiteSpace(sl.Text))
                    {
                        searchString = sl.Text;
                    }
                    else
                    {
                        TextRange tr = new TextRange(richtextBox.Document.ContentStart, richtextBox.Document.ContentEnd);
                        searchString = tr.Text;
                    }
                }
            }

            // 获取知识库嵌入环境
            if (!core.Run(LANTAVO.Desktop.Components.Core.KnowledgeSourceType.SCP,
                ModuleType.kb,
                ChatConst.CurrentUser.AccessToken,
                OpenType.kbsearch,
                "",
                "",
                "",
                searchString,
                userInfoParameter,
                ChatConst.CurrentUser.ServiceRegion == "CN" ? "CN" : "TW",
                "scp_session")
                )
            {
                string st = string.Empty;
                // The search text goes through Base64Helper with UTF-8 so that spaces and other
                // characters travel as a single "-st" argument.
                if (searchString != string.Empty)
                {
                    //获取关键字符号
                    st = Base64Helper.EncodeBase64(Encoding.UTF8, searchString);
                }
                // The arguments always start with "-showdetail N", and each later flag is appended
                // only when its value is non-blank. For example, user "u1" with token "t" and no
                // nickname, search text or product yields "-showdetail N -u u1 -at t".
                StringBuilder argStr = new StringBuilder(@"-showdetail N");
                UserSession user = ChatConst.CurrentUser;
                // 用户主键
                string userId = user.UserId;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    argStr.Append(" -u ");
                    argStr.Append(userId);
                }

                //名称
                string userNameBase64 = Base64Helper.EncodeBase64(Encoding.UTF8, user.UserNickName);
                if (!string.IsNullOrWhiteSpace(userNameBase64))
                {
                    argStr.Append(" -username ");
                    argStr.Append(userNameBase64);
                }

                // accessToken
                string accessToken = user.AccessToken;
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    argStr.Append(" -at ");
                    argStr.Append(accessToken);
                }
                //关键字符
                if (!string.IsNullOrWhiteSpace(st))
                {
                    argStr.Append(" -st ");
                    argStr.Append(st);
                }

                // 产品
                ProductInfo productInfo = user.CustomerBasicInfo.ProductInfo;
                // 产品编号
                string productCode = productInfo.ProductCode;
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    argStr.Append(" -product ");
                    argStr.Append(productCode);
                }
                // 产品类别
                string productCategory = productInfo.ProductCategory;
                if (!string.IsNullOrWhiteSpace(productCategory))
                {
                    argStr.Append(" -ProductCategory ");
                    argStr.Append(productCategory);
                }

                // 启动搜索程序
                string path = AppDomain.CurrentDomain.BaseDirectory;
                string sr = null;
                if (!SubProcessSrv.OpenWithParams(
                     System.IO.Path.Combine(path, SEARCH_EXE),
                     argStr.ToString(), out sr)
                 )
                {
                    ScpMessageBox.Show(sr, MessageBoxImage.Warning);
                }
            }
        }
        /// <summary>
        /// Fills a new UserInfoParameter from the current session. Product info, customer info and
        /// user info are placed in newly built objects whose fields are copied from the session,
        /// rather than being assigned the session's own objects.
        /// </summary>
        private void SetUserInfoParameter(out UserInfoParameter userInfoParameter)
        {
            userInfoParameter = new UserInfoParameter();
            userInfoParameter.userId = ChatConst.CurrentUser.UserId;
            userInfoParameter.accessToken = ChatConst.CurrentUser.AccessToken;
            userInfoParameter.userName = ChatConst.CurrentUser.UserName;
            userInfoParameter.userNickName = ChatConst.CurrentUser.UserNickName;
            userInfoParameter.isServiceProviderStaff = ChatConst.CurrentUserIsStaff;
            userInfoParameter.sid = ChatConst.CurrentUser.Sid.ToString();
            userInfoParameter.eid = ChatConst.CurrentUser.Eid.ToString();
            userInfoParameter.serviceCode = ChatConst.CurrentUser.ServiceCode;
            userInfoParameter.language = ChatConst.CurrentUser.Language;
            userInfoParameter.connectArea = ChatConst.CurrentUser.ConnectArea;
            userInfoParameter.serviceRegion = ChatConst.CurrentUser.ServiceRegion;
            userInfoParameter.machineRegion = ChatConst.CurrentUser.MachineRegion;
            ProductInfo tmpProductInfo = new ProductInfo();
            tmpProductInfo.ProductCode = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCode;
            tmpProductInfo.ProductCategory = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCategory;
            userInfoParameter.currentProductInfo = tmpProductInfo;
            // LoginId is set only when an Application exists and its Properties hold "loginLog"; a
            // stored null gives an empty string, and otherwise LoginId is left at its default.
            Application app = Application.Current;
            if (app != null)
            {
                var appProperties = app.Properties;
                LoginLog loginLog = null;
                if (appProperties.Contains("loginLog"))
                {
                    loginLog = (LoginLog)appProperties["loginLog"];
                    userInfoParameter.LoginId = loginLog == null ? "" : loginLog.LoginId;
                }
            }
            CustomerBasicInfo de = new CustomerBasicInfo();
            de.CustomerServiceCode = ChatConst.CurrentUser.CustomerBasicInfo.CustomerServiceCode;
            de.ServiceStaffWorkNo = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffWorkNo;
            de.ServiceStaffName = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffName;
            de.ServiceStaffId = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffId;
            de.ExprityDate = ChatConst.CurrentUser.CustomerBasicInfo.ExprityDate;
            de.ContractState = ChatConst.CurrentUser.CustomerBasicInfo.ContractState;
            userInfoParameter.customerBasicInfo = de;

            UserBasicInfo en = new UserBasicInfo();
            en.NickName = ChatConst.CurrentUser.UserNickName;
            en.UserId = ChatConst.CurrentUser.UserId;
            en.UserName = ChatConst.CurrentUser.UserName;
            en.Cellphone = ChatConst.CurrentUser.UserCellPhone;
            en.Mail = ChatConst.CurrentUser.UserMail;
            userInfoParameter.userBasicInfo = en;

        }

        /// <summary>
        /// 收藏
        /// </summary>
        public event EventHandler<MessageStarRecordEventArgs> StarCheckEvent;
        /// <summary>
        /// 取消收藏
        /// </summary>
        public event EventHandler<MessageStarRecordEventArgs> StarUnCheckEvent;

        /// <summary>
        /// Forwards a check of the star to StarCheckEvent subscribers, carrying the message's
        /// SendData.
        /// </summary>
        private void btnStar_Checked(object sender, RoutedEventArgs e)
        {
            if (StarCheckEvent != null)
            {
                StarCheckEvent(this, new MessageStarRecordEventArgs() { MessageData = _messageEntity.SendData });
            }
        }
        /// <summary>
        /// Forwards an uncheck of the star to StarUnCheckEvent subscribers, carrying the message's
        /// SendData.
        /// </summary>
        private void btnStar_Unchecked(object sender, RoutedEventArgs e)
        {
            if (StarUnCheckEvent != null)
            {
                StarUnCheckEvent(this, new MessageStarRecordEventArgs() { MessageData = _messageEntity.SendData });
            }
        }

        /// <summary>
        /// IsChecked is a nullable bool: "!" on null gives null and "true == null" is false, so the
        /// hover shows the star only when it is explicitly unchecked and the message is not
        /// face-only.
        /// </summary>
        private void dpContent_MouseMove(object sender, MouseEventArgs e)
        {
            if (ChatConst.CurrentUserIsStaff)
            {
                if (true == !btnStar.IsChecked && !IsOnlyFaceImage)
                {
                    btnStar.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Only an explicitly unchecked star is hidden on leave; a checked star stays visible.
        /// Hidden keeps its layout space so the bubble does not shift.
        /// </summary>
        private void dpContent_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ChatConst.CurrentUserIsStaff)
            {
                if (false == btnStar.IsChecked)
                {
                    btnStar.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// 启动AI搜索
        /// </summary>
        private void miAiSearch_Click(object sender, RoutedEventArgs e)
        {
            // Picks the text the same way as SearchKb_Click, with a TextBox selection or its whole
            // text first and an enclosing RichTextBox overriding it, but instead of searching it
            // hands the text to AiSearch subscribers.
            string st = string.Empty;
            object focusEle = Keyboard.FocusedElement;
            if (focusEle is System.Windows.Controls.TextBox)
            {
                System.Windows.Controls.TextBox textBox = focusEle as System.Windows.Controls.TextBox;
                if (!string.IsNullOrEmpty(textBox.SelectedText))
                {
                    st = textBox.SelectedText;
                }
                else
                {
                    st = textBox.Text;
                }
            }
            if (focusEle is DependencyObject)
            {
                RichTextBox richtextBox = GetParentRichTextBox(focusEle as DependencyObject);
                if (richtextBox != null)
                {
                    TextSelection sl = richtextBox.Selection;
                    if (sl != null && !sl.IsEmpty && !string.IsNullOrWhiteSpace(sl.Text))
                    {
                        st = sl.Text;
                    }
                    else
                    {
                        TextRange tr = new TextRange(richtextBox.Document.ContentStart, richtextBox.Document.ContentEnd);
                        st = tr.Text;
                    }
                }
            }

            // Without a subscriber the click does nothing; otherwise the event carries SendData
            // and the chosen text, which is empty when focus is on neither kind of text box.
            if (AiSearch != null)
            {
                AiSearch(this, new AiSearchEventArgs { MessageData = _messageEntity.SendData, SearchText = st });
            }
        }
    }
}
