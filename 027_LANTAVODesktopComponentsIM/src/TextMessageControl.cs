/*
 * Renders one text message from the chat history: the sender's name, its time, and a body that may
 * mix text runs and built-in face images. The model constructor sets the header, then HistoryDis
 * colours the name and hands the content to GetContent. GetContent rewrites issue takeover notices
 * through GetIssueProgress and splits multi-part content into controls in wrapPanel. When
 * IsCanEdit is set, double-clicking msgTextLeft makes it editable, and each text change is copied
 * back into the model's Content until focus leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using LANTAVO.Desktop.MessageCenter;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Web;
using System.IO;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using RestSharp;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Common;
using SCP.Encryption;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// TextMessageControl.xaml 的交互逻辑
    /// </summary>
    public partial class TextMessageControl : UserControl
    {
        #region 私有变量
        private const string LOG_NAME = "TextMessageControl";
        /// <summary>
        /// Created in the parameterless constructor, which the model constructor calls first, so it
        /// is ready before GetContent runs.
        /// </summary>
        private IIssueService _issueService;

        private DisplayMessageModel _messageEntity;
        /// <summary>
        /// Starts as an empty Issue and is replaced only when the content begins with the takeover
        /// prefix and has a part after the colon.
        /// </summary>
        Issue _issue = new Issue();

        #endregion

        #region 构造函数
        public TextMessageControl()
        {
            InitializeComponent();
            _issueService = new IssueService();
        }

        public DisplayMessageModel DisplayMessageModel => _messageEntity;


        public TextMessageControl(DisplayMessageModel model)
            : this()
        {
            // model and SendData must be non-null. A robot-text message whose FromUserJid does not
            // start with smartrobot@ is labelled with the SmartService resource instead of the
            // sender's name.
            _messageEntity = model;
            //显示时间
            dateText.Text = DateUtils.GetHistoryTime(model.SendData.SendTime);

            //显示用户名称
            if (model.SendData.ChatSource == ChatSourceType.ROBOT_TEXT && !model.SendData.FromUserJid.StartsWith("smartrobot@"))
            {
                //用户来自智能机器人对话
                userText.Text = TryFindResource("SmartService") as string; ;
            }
            else
            {
                //非智能机坐席或用户
                userText.Text = model.SendData.FromUserName;
            }

            //记录类消息显示
            HistoryDis();
        }
        #endregion

        #region 历史记录消息处理

        /// <summary>
        /// 历史记录显示
        /// </summary>
        private void HistoryDis()
        {
            #region 用户信息
            if (_messageEntity.DisplayType == DisplayType.Sended)
            {
                //用户姓名字体颜色
                userText.Foreground = Brushes.Blue;
            }
            else
            {
                //用户姓名字体颜色
                userText.Foreground = Brushes.Green;
            }

            userText.HorizontalAlignment = HorizontalAlignment.Left;
            #endregion

            //信息
            GetContent(_messageEntity.Content);
        }

        /// <summary>
        /// This method is public, so it can be called again with new content; parts are appended to
        /// wrapPanel and nothing is removed first.
        /// </summary>
        public void GetContent(string content)
        {
            if (!string.IsNullOrWhiteSpace(content))
            {
                //TakeOverIssue:I202002256
                if (content.StartsWith("TakeOverIssue:"))
                {
                    // Example: "TakeOverIssue:I100" gives the id I100 and the issue is fetched. If
                    // its crmId is non-empty, say C7, the text becomes "TakeOverIssue:C7" before
                    // the prefix word is swapped for the localized TakeOverIssue text. Only the
                    // second colon-separated part is used as the id.
                    string issueId = "";
                    if (content.Split(':').Length > 1)
                    {
                        issueId = content.Split(':')[1].Trim();
                        //加载关联issue信息
                        _issue = GetIssueProgress(issueId);
                    }
                    if (issueId != "" && _issue.crmId != null && _issue.crmId != "")
                    {
                        content = content.Replace(issueId, _issue.crmId);
                    }
                    content = content.Replace("TakeOverIssue", TryFindResource("TakeOverIssue").ToString());
                }
                //消息列表
                if (content.ToString().Contains("[br]"))
                {
                    // RemoveEmptyEntries drops empty parts, so "a[br][br]b" yields two boxes, a
                    // and b, and content made only of separators yields none.
                    List<string> list = new List<string>(content.Split(new string[] { "[br]" }, StringSplitOptions.RemoveEmptyEntries));
                    //处理消息
                    foreach (string s in list)
                    {
                        // A part containing "<img>:" is a built-in face, and the rest of the part
                        // is a file name looked up under the sysface resource folder.
                        if (s.ToString().Contains("<img>:"))
                        {
                            //图片
                            string name = s.ToString().Replace("<img>:", "").Trim();
                            // Stretch None shows the face at its own size, bottom-aligned with the
                            // neighbouring text.
                            ImageExpender image = new ImageExpender();
                            image.Stretch = System.Windows.Media.Stretch.None;
                            image.Visibility = System.Windows.Visibility.Visible;
                            image.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                            System.Drawing.Bitmap bitmap;
                            try
                            {
                                bitmap = new System.Drawing.Bitmap(Application.GetResourceStream(
                                    new Uri("/LANTAVO.Desktop.Components.IM;component/sysface/" + name, UriKind.Relative)).Stream);
                            }
                            catch (IOException)
                            {
                                // A face this assembly does not carry is left out of the record.
                                continue;
                            }
                            image.Image = bitmap;
                            // Location keeps the pack URI of the face alongside the decoded
                            // bitmap.
                            image.Location = "/LANTAVO.Desktop.Components.IM;component/sysface/" + name;
                            this.wrapPanel.Children.Add(image);
                        }
                        else
                        {
                            // Each text part gets its own borderless, read-only box on a
                            // transparent background, so it reads as plain text but can still be
                            // selected.
                            var tb = new TextBox();
                            tb.Text = s.ToString();
                            tb.TextWrapping = TextWrapping.Wrap;
                            tb.FontSize = 14;
                            tb.BorderThickness = new Thickness(0);
                            tb.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                            tb.IsReadOnly = true;
                            tb.Foreground = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
                            tb.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                            tb.FontFamily = new FontFamily("Microsoft JhengHei");
                            tb.MouseDoubleClick += msgTextLeft_MouseDoubleClick;
                            this.wrapPanel.Children.Add(tb);
                        }
                    }
                }
                else
                {
                    // Single-part content goes to msgTextLeft instead of wrapPanel, and
                    // msgTextLeft is the box the edit handlers below act on.
                    msgTextLeft.Visibility = System.Windows.Visibility.Visible;
                    msgTextLeft.Text = content;
                }
            }
            else
            {
                //避免记录无内容报错
                msgTextLeft.Visibility = System.Windows.Visibility.Visible;
                msgTextLeft.Text = "";
            }
        }

        /// <summary>
        /// Blocks the calling thread with Wait until the service answers. Any failure, whether an
        /// error in the response or a thrown exception, is logged and yields an empty Issue, so the
        /// caller's crmId check simply skips the replacement.
        /// </summary>
        Issue GetIssueProgress(string issueId)
        {
            Issue issue = new Issue();
            try
            {
                var user = ChatConst.CurrentUser;
                var task = _issueService.GetIssueProgress(issueId, user.UserId, user.AccessToken);
                task.Wait();
                if (task.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueProgressERROR") as string, task.Result.ErrorException);
                    return issue;
                }

                if (task.Result.Data != null && task.Result.Data.Issue != null)
                {
                    issue = task.Result.Data.Issue;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueProgressERROR") as string, ex);
            }
            return issue;


        }
        #endregion

        #region 串半角输入法
        /// <summary>
        /// False unless the host sets it, which keeps double-click editing off.
        /// </summary>
        public bool IsCanEdit { get; set; }
        private void msgTextLeft_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.IsCanEdit)
            {
                this.msgTextLeft.IsReadOnly = false;
                this.msgTextLeft.BorderThickness = new Thickness(1);
                this.msgTextLeft.MinWidth = 200;
                this.msgTextLeft.TextChanged += msgTextLeft_TextChanged;
                this.msgTextLeft.LostFocus += MsgTextLeft_LostFocus; 
            }
        }

        private void MsgTextLeft_LostFocus(object sender, RoutedEventArgs e)
        {
            // Restores the read-only look; changes already written to the model's Content stay.
            this.msgTextLeft.IsReadOnly = true;
            this.msgTextLeft.BorderThickness = new Thickness(0);
            this.msgTextLeft.MinWidth = 50;
        }

        void msgTextLeft_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writes straight into the shared model, so anything else holding the same
            // DisplayMessageModel sees the edited text.
            this._messageEntity.Content = msgTextLeft.Text;
        }
        #endregion
    }
}
