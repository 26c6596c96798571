/*
 * Shows one staff member as a card with work number, name and online state, and passes a click on
 * the card on to whoever subscribes. The caller sets the string properties before the control
 * loads. On Loaded those values are copied into the text blocks, the state starts as offline, and
 * a state request for the user id is sent through the lazily created text customer service. The
 * response handler then sets the text and colors to online or offline on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Components.IM.Chat
{
    /// <summary>
    /// 标签工作人员卡片
    /// </summary>
    public partial class TextServiceStaffControl : UserControl
    {
        /// <summary>
        /// 工位
        /// </summary>
        private string _userid;

        /// <summary>
        /// Passed to GetUserState when the control loads. Set it before Loaded, since changing it
        /// later sends no new request.
        /// </summary>
        public string Userid
        {
            get { return _userid; }
            set { _userid = value; }
        }

        /// <summary>
        /// 姓名
        /// </summary>
        private string _username;

        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        /// <summary>
        /// 工号
        /// </summary>
        private string _workno;

        /// <summary>
        /// Read only once, in UserControl_Loaded, so changes after loading do not update tbWorkNo.
        /// </summary>
        public string Workno
        {
            get { return _workno; }
            set { _workno = value; }
        }

        /// <summary>
        /// 状态
        /// </summary>
        private string _state;

        public string State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// 文本客服服务
        /// </summary>
        private ITextCustomerService textCustomerService;

        /// <summary>
        /// rest请求服务
        /// </summary>
        public ITextCustomerService TextCustomerService
        {
            get
            {
                // Created on first read and reused afterwards, with no lock around the null check.
                if (textCustomerService == null)
                {
                    textCustomerService = new TextCustomerService();
                }
                return textCustomerService;
            }
        }

        public TextServiceStaffControl()
        {
            InitializeComponent();
        }

        public event EventHandler ListBoxMouseLeftButtonDownEvent;
        /// <summary>
        /// 初始化后触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbWorkNo.Text = _workno;
            tbName.Text = _username;

            // Shows offline until the request answers, so an unanswered request leaves the card
            // offline. TryFindResource gives null for a missing key, and the as cast also yields
            // null for a resource that is not a string.
            tbState.Text = TryFindResource("Offline") as string;

            getUserState();
        }

        private void getUserState()
        {
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(TextCustomerService.GetUserState(_userid))
                .UseResponseHander(delegate(SimpleResponse res)
                {
                    // Only a non-null response whose Code is "200" counts as online. Any other
                    // code, or a null response, takes the offline branch.
                    if (res != null && res.Code == "200")
                    {
                        // Dispatcher.Invoke runs the text and brush changes on the control's own
                        // thread, which WPF requires for touching its elements, and waits until
                        // they finish.
                        this.Dispatcher.Invoke(new Action(()=>{
                            tbState.Text = TryFindResource("Online") as string;

                            // All three text blocks get the darker gray, while the offline branch
                            // below uses a lighter gray.
                            tbWorkNo.Foreground = (Brush)(new BrushConverter()).ConvertFromString("#FF333333");
                            tbName.Foreground = (Brush)(new BrushConverter()).ConvertFromString("#FF333333");
                            tbState.Foreground = (Brush)(new BrushConverter()).ConvertFromString("#FF333333");
                        }));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(()=>
                            {
                                tbState.Text = TryFindResource("Offline") as string;

                                tbWorkNo.Foreground = (Brush)(new BrushConverter()).ConvertFromString("#FF8D8D8D");
                                tbName.Foreground = (Brush)(new BrushConverter()).ConvertFromString("#FF8D8D8D");
                                tbState.Foreground = (Brush)(new BrushConverter()).ConvertFromString("#FF8D8D8D");
                            }));
                    }
                }).Execute();
        }

        /// <summary>
        /// 鼠标按下创建会话框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The event is null when nobody has subscribed, and invoking it then would throw.
            if (ListBoxMouseLeftButtonDownEvent != null)
            {
                ListBoxMouseLeftButtonDownEvent(this,e);
            }
        }
    }
}
