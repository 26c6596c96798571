/*
 * A message box window whose button captions are held in a ScpMessageButtonContext, filled from
 * resource strings and used as the DataContext. MB_TYPE picks the captions; for ContinueExit it
 * also reads MB_ContinueFlag. MB_MESSAGE formats the text using the type and flag current at that
 * moment. So MB_ContinueFlag must be set before MB_TYPE, and MB_TYPE before MB_MESSAGE. Each
 * button ends the window through DialogResult when shown as a dialog, or through Close otherwise,
 * stops any countdown, and raises BtnPressed with true for the first button and false for the
 * second. SetContorlTimer counts down on the second button's caption and presses it at zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// ScpMessageBoxWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ScpMessageBoxWindow : WindowBase
    {
        /// <summary>
        /// Assigned as the DataContext in the constructor. MB_TYPE and the countdown change the
        /// button captions only through its Btn_01 and Btn_02.
        /// </summary>
        private ScpMessageButtonContext _ScpMessageButtonContext = new ScpMessageButtonContext();
        /// <summary>
        /// Defaults to true. It must be set to false when the window is opened with Show, because
        /// setting DialogResult on a window not shown with ShowDialog throws
        /// InvalidOperationException.
        /// </summary>
        private bool _isShowDialog = true;
        private string _title;
        /// <summary>
        /// 窗口标题
        /// </summary>
        public string MB_Title
        {
            set
            {
                _title = value;
                // Sets the Window's own Title; this property has no getter.
                this.Title = _title;
            }
        }

        public bool IsShowDialog
        {
            set
            {
                _isShowDialog =value;
            }
        }

        /// <summary>
        /// 显示信息
        /// </summary>
        private string _message;
        public string MB_MESSAGE
        {
            set
            {
                _message = value;
                // The switch reads _mb_Type and _continueFlag as they are now. Setting the message
                // before MB_TYPE formats it as the default Ok type with flag "0".
                switch (_mb_Type)
                {
                    case ScpMessageButtonType.ContinueExit:
                        // With flag "0", a message of "-1" is replaced by the ScpMessageBoxMsg
                        // resource text. Any other value, for example "3", goes to txtNum and
                        // leaves txtMessage untouched.
                        if (_continueFlag.Equals("0"))//0、验证服务器是否有新的更新包
                        {
                            if (_message == "-1")//服务器错误
                            {
                                txtMessage.Document.Blocks.Clear();
                                Paragraph line = new Paragraph();
                                Run runline = new Run(this.TryFindResource("ScpMessageBoxMsg")as string);
                                line.Inlines.Add(runline);
                                txtMessage.Document.Blocks.Add(line);
                            }
                            else
                            {
                                txtNum.Text = _message;
                            }
                        }
                        else//1、自动更新提示或者2.禁止升级提示
                        {
                            txtMessage.Document.Blocks.Clear();
                            Paragraph paragraph = new Paragraph();
                            Run run = new Run(_message);
                            paragraph.Inlines.Add(run);
                            txtMessage.Document.Blocks.Add(paragraph);
                        }
                        break;
                    case ScpMessageButtonType.Ok:
                    case ScpMessageButtonType.OkCancel:
                    case ScpMessageButtonType.YesNo:
                    case ScpMessageButtonType.AgreeRefuse:
                    // Every type other than ContinueExit, listed or not, replaces the message box
                    // text with one plain paragraph.
                    default:
                        txtMessage.Document.Blocks.Clear();
                        Paragraph p = new Paragraph();
                        Run r = new Run(_message);
                        p.Inlines.Add(r);
                        txtMessage.Document.Blocks.Add(p);
                        break;
                }
            }
        }
        /// <summary>
        /// 按钮距离右边距
        /// </summary>
        private double _MB_BtnMargin;
        public double MB_BtnMargin
        {
            set
            {
                _MB_BtnMargin = value;
                // The value is added to each button's existing right margin, and the left, top and
                // bottom margins are reset to 0. Setting it twice adds it twice: a right margin of
                // 10 set with 5 twice becomes 20.
                btn01.Margin = new Thickness(0, 0, btn01.Margin.Right + _MB_BtnMargin, 0);
                btn02.Margin = new Thickness(0, 0, btn02.Margin.Right + _MB_BtnMargin, 0);
            }
        }
        /// <summary>
        /// 消息类按钮显示模式
        /// </summary>
        private ScpMessageButtonType _mb_Type=ScpMessageButtonType.Ok;
        public ScpMessageButtonType MB_TYPE
        {
            set
            {
                _mb_Type =value;
                switch (_mb_Type)
                {
                    case ScpMessageButtonType.ContinueExit:
                        // Flag "1" gives the continue caption and "2" the download caption. Any
                        // other value, including "0", gives the upgrade caption. The second button
                        // always reads Exit.
                        if (_continueFlag.Equals("1"))//继续使用|退出
                        {
                            _ScpMessageButtonContext.Btn_01 = this.TryFindResource("SubmitKeepOn1") as string;
                        }
                        else if (_continueFlag.Equals("2"))//下载EsClient
                        {
                            _ScpMessageButtonContext.Btn_01 = this.TryFindResource("DownloadEsClient") as string;
                        }
                        else//立即升级|退出
                        {
                            _ScpMessageButtonContext.Btn_01 = this.TryFindResource("SubmitKeepOn") as string;
                        }
                        _ScpMessageButtonContext.Btn_02 = this.TryFindResource("Exit") as string;
                        break;
                    case ScpMessageButtonType.OkCancel:
                        _ScpMessageButtonContext.Btn_01 = this.TryFindResource("Confirm") as string;
                        _ScpMessageButtonContext.Btn_02 = this.TryFindResource("Cancel") as string;
                        break;
                    case ScpMessageButtonType.YesNo:
                        _ScpMessageButtonContext.Btn_01 = this.TryFindResource("Yes") as string;
                        _ScpMessageButtonContext.Btn_02 = this.TryFindResource("No") as string;
                        break;
                    case ScpMessageButtonType.Ok:
                        // Only the second button stays visible, showing Confirm. Confirming
                        // therefore sets DialogResult to false and raises BtnPressed with false.
                        btn01.Visibility = Visibility.Collapsed;
                        _ScpMessageButtonContext.Btn_02 = this.TryFindResource("Confirm") as string;
                        break;
                    case ScpMessageButtonType.AgreeRefuse:
                        _ScpMessageButtonContext.Btn_01 = this.TryFindResource("Agree") as string;
                        _ScpMessageButtonContext.Btn_02 = this.TryFindResource("Refuse") as string;
                        break;
                    default:
                        // Any type not listed above behaves like Ok: one Confirm button, which is
                        // the second button.
                        btn01.Visibility = Visibility.Collapsed;
                        _ScpMessageButtonContext.Btn_02 = this.TryFindResource("Confirm") as string;
                        break;
                }
            }
        }
        /// <summary>
        /// 图片类型
        /// </summary>
        private MessageBoxImage _MB_Image;
        public MessageBoxImage MB_Image
        {
            set
            {
                _MB_Image = value;
                switch (_MB_Image)
                {
                    case MessageBoxImage.None:
                        imgMessage.Visibility = Visibility.Collapsed;
                        break;
                    case MessageBoxImage.Asterisk:
                        imgMessage.Visibility = Visibility.Visible;
                        // MessageBoxImage.Information shares the value of Asterisk, Warning shares
                        // Exclamation, and Error and Stop share Hand. Those names therefore pick
                        // the same images, which are loaded as pack URIs from this assembly's
                        // Resources folder.
                        imgMessage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.Core;component/Resources/success.png", UriKind.Absolute));
                        break;
                    case MessageBoxImage.Exclamation:
                        imgMessage.Visibility = Visibility.Visible;
                        imgMessage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.Core;component/Resources/Exclamation.png", UriKind.Absolute));
                        break;
                    case MessageBoxImage.Question:
                        imgMessage.Visibility = Visibility.Visible;
                        imgMessage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.Core;component/Resources/question.png", UriKind.Absolute));
                        break;
                    case MessageBoxImage.Hand:
                        imgMessage.Visibility = Visibility.Visible;
                        imgMessage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.Core;component/Resources/error.png", UriKind.Absolute));
                        break;
                    default:
                        imgMessage.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }
        /// <summary>
        /// 控件
        /// </summary>
        private UIElement _MB_UserControl;
        public UIElement MB_UserControl
        {
            set
            {
                _MB_UserControl = value;
                // A null value is ignored. Each non-null set adds another child without removing
                // earlier ones, and all of them are placed in row 0, column 0.
                if (_MB_UserControl != null)
                {
                    gridUserControl.Visibility = Visibility.Visible;
                    gridUserControl.Children.Add(_MB_UserControl);
                    Grid.SetColumn(_MB_UserControl, 0);
                    Grid.SetRow(_MB_UserControl, 0);
                }
            }
        }

        /// <summary>
        /// Compared against "0", "1" and "2" by calling Equals on it, so it must not be set to null
        /// before MB_TYPE or MB_MESSAGE is set.
        /// </summary>
        private string _continueFlag = "0";
        public string MB_ContinueFlag
        {
            get
            {
                return _continueFlag;
            }
            set
            {
                _continueFlag = value;
            }
        }

        public ScpMessageBoxWindow()
        {
            InitializeComponent();

            this.DataContext = _ScpMessageButtonContext;
        }

        #region Timer
        /// <summary>
        /// 开始倒数时间
        /// </summary>
        /// <param name="time"></param>
        /// <param name="interval"></param>
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// The interval is in whole seconds. With time 3, the ticks show Cancel(3), Cancel(2) and
        /// Cancel(1); the fourth tick restores the caption and presses the second button. The
        /// window therefore ends after (time + 1) × interval seconds, always with the false result.
        /// </summary>
        public void SetContorlTimer(int time, int interval = 1)
        {
            int nTime = time;
            string sText = this.TryFindResource("Cancel") as string;
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += (sender, e) =>
            {
                if (nTime > 0)
                {
                    // The post-decrement shows the current count and then lowers it for the next
                    // tick.
                    _ScpMessageButtonContext.Btn_02 = string.Format("{0}({1})", sText, nTime--);
                }
                else
                {
                    _ScpMessageButtonContext.Btn_02 = sText;
                    //执行退出
                    btn02_Click(null, null);
                }
            };
            dispatcherTimer.Interval = new TimeSpan(0, 0, interval);
            // Stops the countdown when the window closes some other way, so no later tick tries to
            // press a button on a closed window.
            this.Closed += (s, args) =>
            {
                if (dispatcherTimer != null)
                {
                    dispatcherTimer.Stop();
                    dispatcherTimer = null;
                }
            };
            dispatcherTimer.Start();
        }
        #endregion      

        /// <summary>
        /// 继续执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn01_Click(object sender, RoutedEventArgs e)
        {
            // In a dialog, setting DialogResult also closes the window.
            if (_isShowDialog)
                DialogResult = true;
            else
                this.Close();
            //arg0表示为true|false
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }
            // Raised after the window is told to close; the sender argument carries the choice as
            // a boxed bool, true for this button.
            if (BtnPressed != null)
                BtnPressed(true, new EventArgs());
        }
        /// <summary>
        /// 停止执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn02_Click(object sender, RoutedEventArgs e)
        {
            // This handler is also called by the countdown with null arguments, which it never
            // reads.
            if (_isShowDialog)
                DialogResult = false;
            else
                this.Close();
            //arg0表示为true|false
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }
            // Raised with false, the result for the second button, whether it was clicked or
            // pressed by the timer.
            if (BtnPressed != null)
                BtnPressed(false, new EventArgs());
        }
        #region 自定义按钮方法
        /// <summary>
        /// A public delegate field rather than an event. Subscribers attach with += and receive the
        /// choice as the sender argument.
        /// </summary>
        public System.EventHandler<EventArgs> BtnPressed;
        #endregion
    }
}
