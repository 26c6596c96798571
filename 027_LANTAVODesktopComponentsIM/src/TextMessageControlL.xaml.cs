/*
 * Renders one chat message bubble as a WPF control and wires its star, withdraw, knowledge-search
 * and AI-search behaviour. The public constructor records the send time and calls InitData.
 * InitData picks how the content is shown: a shared-code control, a link control, an issue
 * control, or plain text that GetContent splits on "[br]" into text boxes and emoticon images. It
 * also sets the avatar and star button from the chat's role. Later the message's status event, the
 * star toggles, hover, resizing and the two context-menu searches act on the state InitData left
 * behind. Both searches read the text from whichever text element has keyboard focus.
 */
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Domain.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Components.Core.Control;
using System.Drawing;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.KnowledgeSearch;
using LANTAVO.Desktop.Components.IM.Chat.MessageControls;
using LANTAVO.Desktop.MessageCenter;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Interaction logic for TextMessageControlL.xaml
    /// </summary>
    public partial class TextMessageControlL : UserControl, ISupportDisplay, ISupportStarRecord, ISupportSendTime
    {
        //是否只有图片
        private bool IsOnlyFaceImage;

        /// <summary>
        /// Decides whether the AI search menu item is shown; the constructor sets it before
        /// InitData reads it.
        /// </summary>
        private bool _isShowAiSearch = false;

        /// <summary>
        /// The message this bubble displays; InitData, the status handler, the star handlers and
        /// the AI search all read its SendData.
        /// </summary>
        private DisplayMessageModel _messageEntity;

#pragma warning disable CS0169 // 从不使用字段“TextMessageControlL._content”
        private string _content = "";
#pragma warning restore CS0169 // 从不使用字段“TextMessageControlL._content”

        private const string SHARED_FOLDER_NAME = "Shared";
        /// <summary>
        /// File name of the stand-alone search program; the knowledge-search fallback resolves it
        /// against the application's base directory.
        /// </summary>
        private const string SEARCH_EXE = "LANTAVO.Desktop.Client.Search.exe";

        private TextMessageControlL()
        {
            InitializeComponent();
        }

        private ISubProcessService _subProcessSrv;
        /// <summary>
        /// Resolved lazily on first use, so the singleton is only fetched when the knowledge-search
        /// fallback actually launches a process.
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

        private DateTime _sendTime;

        /// <summary>
        /// 用户撤回消息的时候需要
        /// </summary>
        public event EventHandler<WithdrawedEventArgs> Withdrawed;

        /// <summary>
        /// 用户发送消息的时候需要这个
        /// </summary>
        public event EventHandler<MessageSendedEventArgs> MessageSended;

        /// <summary>
        /// Returns the send time fixed in the constructor: the message's own SendTime, or the
        /// service clock's time when no send data was given.
        /// </summary>
        public DateTime CurrentSendTime
        {
            get { return this._sendTime; }
        }

        /// <summary>
        /// Order matters: the private constructor loads the XAML first, so the named elements exist
        /// before InitData touches them. _isShowAiSearch is also assigned before InitData, which
        /// reads it to set the AI search menu item.
        /// </summary>
        public TextMessageControlL(DisplayMessageModel model, UserChatRecord userChat, bool isShowAiSearch = false)
            : this()
        {
            this._messageEntity = model;
            if (model == null || model.SendData == null)
            {
                // Without send data, the time falls back to the current time from
                // EsCloudDateTimeService.
                _sendTime = EsCloudDateTimeService.Instence().Now;
            }
            else
            {
                _sendTime = model.SendData.SendTime;
            }
            this._isShowAiSearch = isShowAiSearch;
            // The userChat argument decides the avatar and star layout; its ToUserRole is read
            // there.
            InitData(userChat);

        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Keeps the border 15 units shorter than the control whenever the control's height
                // changes; width changes are ignored here.
                this.bor.Height = e.NewSize.Height - 15;
            }
        }

        private void InitData(UserChatRecord userChat)
        {
            // Subscribing here lets a later status change on this message, such as a withdrawal,
            // update the bubble after it has been shown.
            if (_messageEntity.SendData != null)
                _messageEntity.SendData.MessageStatusChanged += new EventHandler(_esMessageEntity_MessageStatusChanged);
            var content = _messageEntity.Content;

            // The branches are tested in this order, so content that matches more than one kind is
            // shown as the first match. The link branch only applies when the current user is
            // outside the CN area.
            if (SharedMessageControl.IsShareCode(content))
            {
                var currentControls = this.msgGrid.Children;
                // Clearing removes whatever the XAML placed in msgGrid, so the shared-code control
                // is the only thing left in the bubble.
                currentControls.Clear();
                currentControls.Add(new SharedMessageControl(content)
                {
                    Margin = new Thickness(18, 0, 5, 0),
                    Padding = new Thickness(0, 0, 8, 5)
                });               
            }
            else if (!ChatConst.CurrentUser.IsCNArea && LANTAVO.Desktop.Components.IM.LinkMessageControl.HasLink(content))
            {
                var currentControls = this.msgGrid.Children;
                // The link branch does not clear msgGrid; it hides the plain-text block and the
                // emoticon panel and adds the link control beside them.
                this.msgTextLeft.Visibility = System.Windows.Visibility.Collapsed;
                this.wrapPanel.Visibility = System.Windows.Visibility.Collapsed;
                var linkControl = new LANTAVO.Desktop.Components.IM.LinkMessageControl(content, this)
                {
                    Margin = new Thickness(5, 0, 18, 0),
                    Padding = new Thickness(8, 0, 0, 5)
                };
                // Sharing the bubble's context menu lets the search items work on text inside the
                // link control as well.
                linkControl.msgTextContent.ContextMenu = contextMsgMenu;
                currentControls.Add(linkControl);

                // The AI search item's visibility is set only in the link and plain-text branches;
                // the shared-code and issue branches leave it as the XAML set it.
                if (_isShowAiSearch)
                {
                    this.miAiSearch.Visibility = Visibility.Visible;
                }
                else
                {
                    this.miAiSearch.Visibility = Visibility.Collapsed;
                }
            }
            else if (IssueMessageControl.IsTakeOverIssue(content))
            {
                var currentControls = this.msgGrid.Children;
                currentControls.Clear();
                currentControls.Add(new IssueMessageControl(content)
                {
                    Margin = new Thickness(18, 0, 5, 0),
                    Padding = new Thickness(0, 0, 8, 5)
                });
            }
            else
            {
                // Plain text, with or without "[br]" breaks and emoticon markers, is laid out by
                // GetContent.
                GetContent(content);

                if (_isShowAiSearch)
                {
                    this.miAiSearch.Visibility = Visibility.Visible;
                }
                else
                {
                    this.miAiSearch.Visibility = Visibility.Collapsed;
                }
            }


            // Content made only of emoticons and line breaks counts as "only face images". For
            // example, "<img>:1.gif[br]" reduces to an empty string, so the star button is hidden
            // for it.
            if (string.IsNullOrWhiteSpace(RemoveFaceImage(content)))
            {
                IsOnlyFaceImage = true;
            }
            else
            {
                IsOnlyFaceImage = false;
            }

            // When the chat's target role is staff, the service avatar is shown and the star is
            // collapsed. Otherwise the customer avatar is shown. The star starts Hidden, which
            // keeps its layout space so hovering can reveal it without shifting the bubble; it is
            // shown checked when the message is already marked.
            if (RolesUtils.CheckIsStaff(userChat.ToUserRole))
            {
                //加载头像
                loadHeaderImg(userChat);

                atorS.Visibility = System.Windows.Visibility.Visible;
                atorC.Visibility = System.Windows.Visibility.Collapsed;
                btnStar.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                atorS.Visibility = System.Windows.Visibility.Collapsed;
                atorC.Visibility = System.Windows.Visibility.Visible;
                btnStar.Visibility = System.Windows.Visibility.Hidden;

                if (this._messageEntity.Mark)
                {
                    // If btnStar_Checked is attached to this button, it runs here. No handler can
                    // be on StarCheckEvent while the constructor is still running, so no event
                    // goes out.
                    btnStar.IsChecked = true;
                    btnStar.Visibility = System.Windows.Visibility.Visible;
                }

                // Checked last so that an emoticon-only message never shows the star, even if it
                // is marked.
                if (IsOnlyFaceImage)
                {
                    btnStar.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private void loadHeaderImg(UserChatRecord userChat)
        {
            // Uses the service avatar from the chat record when it is a non-empty string, loaded
            // through the dispatcher. Otherwise it shows the header.png bundled in this assembly.
            if (userChat.ServiceAtatar != null && userChat.ServiceAtatar != "")
            {
                LoadUIImageHelper.LoadImageByMemory(atorS, userChat.ServiceAtatar, this.Dispatcher, "TextMessageControl");
            }
            else
            {
                atorS.Source = (new BitmapImage(new Uri("/LANTAVO.Desktop.Components.IM;component/Resources/header.png", UriKind.Relative)));
            }
        }

        /// <summary>
        /// 去掉显示格式但保持原意
        /// </summary>
        /// <returns></returns>
        private string RemoveFaceImage(string str)
        {
            // First pass records where each "<img>:" marker starts; the removal itself is done
            // afterwards, working backwards.
            List<int> starts = new List<int>();
            string startTag = "<img>:";
            string endTag = ".gif";
            int start = 0;
            while (true)
            {
                start = str.IndexOf(startTag, start);
                if (start == -1)
                {
                    break;
                }
                starts.Add(start);
                // Skipping past the tag lets the next IndexOf find the following marker instead of
                // the same one.
                start += startTag.Length;
            }
            // Removal runs from the last marker backwards so that cutting one span never shifts
            // the indexes still waiting to be used. Each "<img>:" is paired with the first
            // ".gif" after it; a marker without a counterpart after it is left in place.
            for (int j = starts.Count - 1; j >= 0; j--)
            {
                // Worked example: in "hi<img>:a.gif[br]" the marker is at 2 and ".gif" at 9.
                // Removing 9 - 2 + 4 = 11 characters leaves "hi[br]", and stripping "[br]" then
                // gives "hi".
                int faceEnd = str.IndexOf(endTag, starts[j] + startTag.Length);
                if (faceEnd != -1)
                    str = str.Remove(starts[j], faceEnd - starts[j] + endTag.Length);
            }
            str = str.Replace("[br]", "");
            return str;
        }

        /// <summary>
        /// 文本消息，逻辑处理并存入wrapPanel
        /// </summary>
        /// <param name="content"></param>
        public void GetContent(string content)
        {
            // Empty or whitespace content still shows the plain-text block, but blank.
            if (string.IsNullOrWhiteSpace(content))
            {
                msgTextLeft.Visibility = System.Windows.Visibility.Visible;
                msgTextLeft.Text = "";
                return;
            }            
            // Without a "[br]" the whole string goes into the single text block as is, so an
            // emoticon marker in it shows as raw text.
            if (!content.Contains("[br]"))//不包含‘[br]’
            {
                msgTextLeft.Visibility = System.Windows.Visibility.Visible;
                msgTextLeft.Text = content;
                return;
            }

            msgTextLeft.Visibility = System.Windows.Visibility.Collapsed;
            
            
            // RemoveEmptyEntries drops the empty pieces between adjacent breaks, so "a[br][br]b"
            // yields just "a" and "b".
            string[] strs = content.Split(new string[] { "[br]" }, StringSplitOptions.RemoveEmptyEntries);
            string startTag = "<img>:";
            int i = -1;
            int startTagLength = startTag.Length;
            UIElementCollection children = wrapPanel.Children;
            foreach (var segment in strs)
            {
                // A segment containing the marker is treated as one emoticon: everything after
                // "<img>:" is taken as the resource file name, and any text before the marker in
                // that segment is not shown.
                if ((i = segment.IndexOf(startTag)) >= 0)
                {
                    //表情文件名
                    string path = segment.Substring(i + startTagLength);
                   
                     ImageExpender ie = new ImageExpender();
                     ie.Stretch = Stretch.None;
                     ie.Visibility = Visibility.Visible;
                     ie.VerticalAlignment = VerticalAlignment.Bottom;
                     // The file name must match an emoticon resource embedded under sysface in
                     // this assembly; a name it does not carry is left out of the bubble.
                     Bitmap bitmap;
                     try
                     {
                         bitmap = new Bitmap(Application.GetResourceStream(new Uri("/LANTAVO.Desktop.Components.IM;component/sysface/" + path, UriKind.Relative)).Stream);
                     }
                     catch (IOException)
                     {
                         continue;
                     }
                     ie.Image = bitmap;
                     // Keeps the pack URI of the emoticon on the element next to the decoded
                     // bitmap.
                     ie.Location = "/LANTAVO.Desktop.Components.IM;component/sysface/" + path;
                     children.Add(ie);
                }
                else
                {
                    // Each text piece is a read-only, borderless TextBox that copies the plain
                    // block's wrapping, font and colours, so it looks the same. Being a TextBox,
                    // it can be selected, and it carries the bubble's context menu, so the
                    // searches can read its SelectedText.
                    TextBox text = new TextBox();
                    text.Text = segment;
                    text.TextWrapping = msgTextLeft.TextWrapping;
                    text.FontSize = msgTextLeft.FontSize;
                    text.BorderThickness =new Thickness(0);
                    text.VerticalAlignment = VerticalAlignment.Bottom;
                    text.IsReadOnly = true;
                    text.Foreground = msgTextLeft.Foreground;
                    text.Background = msgTextLeft.Background;
                    text.FontFamily = msgTextLeft.FontFamily;
                    text.ContextMenu = contextMsgMenu;
                    children.Add(text);
                }
            }
        }

        private void _esMessageEntity_MessageStatusChanged(object sender, EventArgs e)
        {
            // UI elements may only be touched on the dispatcher thread, so the status change is
            // marshalled there. Only Withdraw is handled, and nothing here restores the bubble
            // afterwards.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Only Withdraw changes anything: the message grid is collapsed, the margin is
                // reset to a 10-unit bottom gap, and sysBor is shown in its place.
                if (this._messageEntity.SendData.MessageStatus == MessageStatus.Withdraw)
                {
                    this.textGrid.Visibility = Visibility.Collapsed;
                    this.Margin = new Thickness(0, 00, 0, 10);
                    this.sysBor.Visibility = Visibility.Visible;
                }
            }));
        }

        /// <summary>
        /// Walks up the visual tree from the focused element and returns the first RichTextBox, the
        /// element itself included, or null when none is found.
        /// </summary>
        private System.Windows.Controls.RichTextBox GetParentRichTextBox(DependencyObject obj)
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

        //搜索知识库
        private void SearchKb_Click(object sender, RoutedEventArgs e)
        {
            // The query text comes from the focused element. A TextBox gives its selection, or its
            // full text when nothing is selected. If the focus is in or under a RichTextBox, that
            // box's selection, or its whole document when the selection is empty or blank,
            // overrides the TextBox value.
            var kb = new KnowledgeSearchCore();
            UserInfoParameter userInfoParameter;
            SetUserInfoParameter(out userInfoParameter);
            IInputElement focusedControl = Keyboard.FocusedElement;
            string selText = "";
            if (focusedControl is TextBox)
            {
                var curControl = focusedControl as TextBox;
                if (!string.IsNullOrEmpty(curControl.SelectedText))
                {
                    selText = curControl.SelectedText;
                }
                else
                {
                    selText = curControl.Text;
                }
            }

            if (focusedControl is DependencyObject)
            {
                RichTextBox richTextBox = GetParentRichTextBox(focusedControl as DependencyObject);
                if (richTextBox != null)
                {
                    TextSelection text = richTextBox.Selection;

                    if (!text.IsEmpty && !string.IsNullOrWhiteSpace(text.Text))
                    {
                        selText = text.Text;
                    }
                    else
                    {
                        TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                        selText = textRange.Text;
                    }
                }
            }

            // Tries the in-process knowledge search first, passing "CN" when the user's service
            // region is CN and "TW" for every other region.
            var isSuccess = kb.Run(KnowledgeSourceType.SCP, LANTAVO.Desktop.Components.Core.KnowledgeSearch.ModuleType.kb,
                ChatConst.CurrentUser.AccessToken, OpenType.kbsearch, "", "", "", selText, 
                userInfoParameter,
                ChatConst.CurrentUser.ServiceRegion == "CN" ? "CN" : "TW", "scp_session");

            // When the in-process search reports failure, the stand-alone search program is
            // launched with command-line options instead.
            if (!isSuccess)
            {
                string keyword = string.Empty;
                if (selText != "")
                {
                    // The keyword is sent Base64-encoded in UTF-8, so spaces or quotes in the
                    // selected text cannot split it into separate arguments. The nickname below is
                    // encoded the same way.
                    keyword = Base64Helper.EncodeBase64(Encoding.UTF8, selText);
                }

                // Each option is appended only when its value is non-blank, giving for example
                // "-showdetail N -u 42 -at abc -st aGk=" for user 42 with token abc and keyword
                // "hi".
                StringBuilder paramstrs = new StringBuilder("-showdetail N");

                var user = ChatConst.CurrentUser;

                var userId = user.UserId;
                if (!string.IsNullOrWhiteSpace(userId))
                {
                    paramstrs.Append(" -u ");
                    paramstrs.Append(userId);
                }

                var userNickname = Base64Helper.EncodeBase64(Encoding.UTF8, user.UserNickName);
                if (!string.IsNullOrWhiteSpace(userNickname))
                {
                    paramstrs.Append(" -username ");
                    paramstrs.Append(userNickname);
                }

                var accessToken = user.AccessToken;
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    paramstrs.Append(" -at ");
                    paramstrs.Append(accessToken);
                }

                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    paramstrs.Append(" -st ");
                    paramstrs.Append(keyword);
                }

                var productInfo = user.CustomerBasicInfo.ProductInfo;

                var productCode = productInfo.ProductCode;
                if (!string.IsNullOrWhiteSpace(productCode))
                {
                    paramstrs.Append(" -product ");
                    paramstrs.Append(productCode);
                }

                var productCategory = productInfo.ProductCategory;
                if (!string.IsNullOrWhiteSpace(productCategory))
                {
                    paramstrs.Append(" -ProductCategory ");
                    paramstrs.Append(productCategory);
                }

                string curPath = AppDomain.CurrentDomain.BaseDirectory;

                string message;
                // OpenWithParams reports failure through its return value and an out message,
                // which is then shown in an error box.
                if (!this.SubProcessSrv.OpenWithParams(Path.Combine(curPath, SEARCH_EXE),
                                                      paramstrs.ToString(), out message))
                {
                    ScpMessageBox.Show(message, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Builds a fresh parameter object from the current user's session. The product, customer
        /// and user details are copied field by field into new model instances rather than passed
        /// by reference.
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

            ProductInfo productInfo = new ProductInfo();
            productInfo.ProductCode = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCode;
            productInfo.ProductCategory = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCategory;
            userInfoParameter.currentProductInfo = productInfo;

            // LoginId is filled only when an application object exists and its properties hold a
            // "loginLog" entry; a null entry gives an empty string, and otherwise the field keeps
            // its default.
            if (Application.Current != null)
            {
                var curPros = Application.Current.Properties;
                LoginLog loginLog = null;
                if (curPros.Contains("loginLog"))
                {
                    loginLog = (LoginLog)curPros["loginLog"];
                    userInfoParameter.LoginId = loginLog == null ? "" : loginLog.LoginId;
                }

            }

            CustomerBasicInfo serviceModel = new CustomerBasicInfo();
            serviceModel.CustomerServiceCode = ChatConst.CurrentUser.CustomerBasicInfo.CustomerServiceCode;
            serviceModel.ServiceStaffWorkNo = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffWorkNo;
            serviceModel.ServiceStaffName = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffName;
            serviceModel.ServiceStaffId = ChatConst.CurrentUser.CustomerBasicInfo.ServiceStaffId;
            serviceModel.ExprityDate = ChatConst.CurrentUser.CustomerBasicInfo.ExprityDate;
            serviceModel.ContractState = ChatConst.CurrentUser.CustomerBasicInfo.ContractState;

            userInfoParameter.customerBasicInfo = serviceModel;

            UserBasicInfo userModel = new UserBasicInfo();
            userModel.NickName = ChatConst.CurrentUser.UserNickName;
            userModel.UserId = ChatConst.CurrentUser.UserId;
            userModel.UserName = ChatConst.CurrentUser.UserName;
            userModel.Cellphone = ChatConst.CurrentUser.UserCellPhone;
            userModel.Mail = ChatConst.CurrentUser.UserMail;

            userInfoParameter.userBasicInfo = userModel;
        }

        public event EventHandler<MessageStarRecordEventArgs> StarCheckEvent;

        public event EventHandler<MessageStarRecordEventArgs> StarUnCheckEvent;

        /// <summary>
        /// Both star handlers forward the message's SendData to listeners; this control stores
        /// nothing about the mark itself.
        /// </summary>
        private void btnStar_Checked(object sender, RoutedEventArgs e)
        {
            if (this.StarCheckEvent != null)
            {
                this.StarCheckEvent(this, new MessageStarRecordEventArgs()
                {
                    MessageData = this._messageEntity.SendData
                });
            }
        }

        private void btnStar_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.StarUnCheckEvent != null)
            {
                this.StarUnCheckEvent(this, new MessageStarRecordEventArgs()
                {
                    MessageData = this._messageEntity.SendData
                });
            }
        }

        private void dpContent_MouseMove(object sender, MouseEventArgs e)
        {
            // The hover check uses whether the signed-in user is staff, not the chat role that
            // InitData checked.
            if (ChatConst.CurrentUserIsStaff)
            {
                // IsChecked is a nullable bool, so this test is true only when it is exactly
                // false; a checked or null state leaves the star as it is.
                if (!btnStar.IsChecked == true && !IsOnlyFaceImage)
                {
                    btnStar.Visibility = System.Windows.Visibility.Visible;
                }
            }

        }

        private void dpContent_MouseLeave(object sender, MouseEventArgs e)
        {
            if (ChatConst.CurrentUserIsStaff)
            {
                // On leave, an unchecked star goes back to Hidden rather than Collapsed, so the
                // bubble keeps its layout.
                if (btnStar.IsChecked==false)
                {
                    btnStar.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        private void dpContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                // The content border is capped at 40 units less than the panel's new width, never
                // below zero: a width of 300 gives 260, and a width of 30 gives 0.
                double width = e.NewSize.Width - 40;

                this.bdrContent.MaxWidth = width < 0 ? 0 : width;
            }
        }

        private void miAiSearch_Click(object sender, RoutedEventArgs e)
        {
            // Reads the query text from the focused element with the same TextBox-then-RichTextBox
            // precedence as the knowledge search.
            var selText = string.Empty;
            IInputElement focusedControl = Keyboard.FocusedElement;
            if (focusedControl is TextBox)
            {
                var curControl = focusedControl as TextBox;
                if (!string.IsNullOrEmpty(curControl.SelectedText))
                {
                    selText = curControl.SelectedText;
                }
                else
                {
                    selText = curControl.Text;
                }
            }

            if (focusedControl is DependencyObject)
            {
                RichTextBox richTextBox = GetParentRichTextBox(focusedControl as DependencyObject);
                if (richTextBox != null)
                {
                    TextSelection text = richTextBox.Selection;

                    if (!text.IsEmpty && !string.IsNullOrWhiteSpace(text.Text))
                    {
                        selText = text.Text;
                    }
                    else
                    {
                        TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                        selText = textRange.Text;
                    }
                }
            }

            // This control does no AI search itself; it only raises AiSearch with the message data
            // and the text it gathered, and nothing happens if no handler is attached.
            if (this.AiSearch != null)
            {
                this.AiSearch(this, new AiSearchEventArgs() {
                    MessageData = this._messageEntity.SendData, SearchText = selText
                });
            }
        }

        /// <summary>
        /// Ai搜索事件
        /// </summary>
        public event EventHandler<AiSearchEventArgs> AiSearch;

    }
}
