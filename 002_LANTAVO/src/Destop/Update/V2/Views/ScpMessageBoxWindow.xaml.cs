/*
 * Code-behind of the custom message box. Its property setters write straight into the window when
 * assigned, so callers must set them in order. MB_TYPE picks the button captions and hides btn01
 * for one-button types, and MB_MESSAGE places text according to the type already set. MB_Image
 * loads an embedded icon, and MB_Countdown decides whether the Loaded handler starts a timer that
 * counts down on the first button and then presses it. Button clicks set DialogResult, which
 * closes the modal window, and invoke the BtnPressed delegate with the pressed button's meaning as
 * sender.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Update.V2.Command;
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Reflection;
using System.Xml.Serialization;
using LANTAVO.Common.NativeMethods;
using System.Windows.Media.Imaging;
using LANTAVO.Desktop.Components.Core;

namespace LANTAVO.Destop.Update.V2.Views
{
    /// <summary>
    /// Interaction logic for ScpMessageBoxWindow.xaml
    /// </summary>
    public partial class ScpMessageBoxWindow : WindowBase
    {
        /// <summary>
        /// Must be set before MB_TYPE to affect the YesNo caption, and before the window loads to
        /// start the timer.
        /// </summary>
        public bool MB_Countdown { get { return _countdown; } set { _countdown = value; } }
        public string MB_Title
        {
            set
            {
                _title = value;
                Title = _title;
            }
        }
        /// <summary>
        /// Reads _mb_Type, which defaults to Ok, so a message assigned before MB_TYPE is handled as
        /// an Ok-type message.
        /// </summary>
        public string MB_MESSAGE
        {
            set
            {
                _message = value;
                switch (_mb_Type)
                {
                    case ScpMessageButtonType.Ok:
                        {
                            // For the Ok type, the text -1 is replaced by the ScpMessageBoxMsg
                            // resource in the rich text box; any other text goes to txtNum and
                            // leaves txtMessage untouched.
                            if (_message == "-1")
                            {
                                txtMessage.Document.Blocks.Clear();
                                var para = new Paragraph();
                                Run run = new Run(TryFindResource("ScpMessageBoxMsg") as string);
                                para.Inlines.Add(run);
                                txtMessage.Document.Blocks.Add(para);
                            }
                            else
                            {
                                txtNum.Text = _message;
                            }
                            break;
                        }
                    default:
                        {
                            // Clearing first means a second assignment replaces the message
                            // instead of appending to it.
                            txtMessage.Document.Blocks.Clear();
                            var para = new Paragraph();
                            Run run = new Run(_message);

                            para.Inlines.Add(run);
                            txtMessage.Document.Blocks.Add(para);
                        }
                        break;
                }

            }
        }
        public ScpMessageBoxWindow()
        {
            this.InitializeComponent();
            // The context comes from its field initializer, which runs before this constructor
            // body, so it exists when assigned here; InitializeComponent runs first so the named
            // controls exist for the later setters.
            this.DataContext = _ScpMessageButtonContext;
        }

        ScpMessageButtonContext _ScpMessageButtonContext = new ScpMessageButtonContext();

        /// <summary>
        /// Default Ok, which MB_MESSAGE uses until MB_TYPE is assigned.
        /// </summary>
        private ScpMessageButtonType _mb_Type = ScpMessageButtonType.Ok;
        public ScpMessageButtonType MB_TYPE
        {
            set
            {
                _mb_Type = value;
                switch (_mb_Type)
                {
                    case ScpMessageButtonType.ContinueExit:
                        {
                            _ScpMessageButtonContext.Btn_01 = (TryFindResource("SubmitKeepOn") as string);
                            _ScpMessageButtonContext.Btn_02 = (TryFindResource("Exit") as string);
                        }
                        break;
                    case ScpMessageButtonType.OkCancel:
                        {
                            _ScpMessageButtonContext.Btn_01 = (TryFindResource("Confirm") as string);
                            _ScpMessageButtonContext.Btn_02 = (TryFindResource("Cancel") as string);
                        }
                        break;
                    case ScpMessageButtonType.YesNo:
                        {
                            _ScpMessageButtonContext.Btn_01 = (TryFindResource("Yes") as string);
                            // The count suffix is added only if MB_Countdown was already true,
                            // e.g. Yes(10) with the default countSecond.
                            if (MB_Countdown)
                            {
                                _ScpMessageButtonContext.Btn_01 = string.Format("{0}({1})", (TryFindResource("Yes") as string), countSecond);
                            }
                            _ScpMessageButtonContext.Btn_02 = (TryFindResource("No") as string);
                        }
                        break;
                    case ScpMessageButtonType.Ok:
                        {
                            // One-button types hide btn01 and use btn02 as the confirm button, so
                            // confirming sets DialogResult to false. Hidden keeps the button's
                            // layout space.
                            this.btn01.Visibility = Visibility.Hidden;
                            _ScpMessageButtonContext.Btn_02 = (TryFindResource("Confirm") as string);
                        }
                        break;
                    default:
                        {
                            this.btn01.Visibility = Visibility.Hidden;
                            _ScpMessageButtonContext.Btn_02 = (TryFindResource("Confirm") as string);
                        }
                        break;
                }

            }

        }



        /// <summary>
        /// Start value of the countdown, used for the initial caption and passed to SetContorlTimer
        /// on load.
        /// </summary>
        private int countSecond = 10;

        /// <summary>
        /// Each tick shows the remaining count on Btn_01 and lowers it. At zero, the caption
        /// returns to plain Yes, btn01_Click runs and the timer stops. With time 10 and interval 1,
        /// ticks 1 to 10 show Yes(10) down to Yes(1), and tick 11, about 11 seconds after start,
        /// presses the button.
        /// </summary>
        public void SetContorlTimer(int time, int interval = 1)
        {
            int nTime = time;
            // The Yes resource is used whatever MB_TYPE set, so on other types the countdown
            // replaces the first button's caption.
            var sText = (TryFindResource("Yes") as string);
            System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

            dispatcherTimer.Tick += new EventHandler((sender, e) =>
            {
                if (nTime > 0)
                {
                    _ScpMessageButtonContext.Btn_01 = string.Format("{0}({1})", sText, nTime);
                    nTime--;

                }
                else
                {
                    _ScpMessageButtonContext.Btn_01 = sText;
                    this.btn01_Click(null, null);
                    dispatcherTimer.Stop();
                    dispatcherTimer = null;
                }
            });
            dispatcherTimer.Interval = new TimeSpan(0, 0, interval);
            // The tick handler nulls the local variable, so the Closed handler keeps its own
            // reference and can still stop the timer if the user closes the window first.
            var closingTimer = dispatcherTimer;
            this.Closed += (s, args) => closingTimer.Stop();
            dispatcherTimer.Start();

        }

        private bool _countdown = false;

        private string _title;

        /// <summary>
        /// A public delegate field rather than an event; the sender passed is the boxed bool for
        /// the pressed button.
        /// </summary>
        public EventHandler<EventArgs> BtnPressed;

        private void btn01_Click(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, setting DialogResult closes it and becomes
            // ShowDialog's return value; the timer also calls this with null arguments.
            this.DialogResult = true;
            if (BtnPressed != null)
            {
                this.BtnPressed(true, new EventArgs());
            }
        }

        private void btn02_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            if (BtnPressed != null)
            {
                this.BtnPressed(false, new EventArgs());
            }
        }
        /// <summary>
        /// 嵌入的图片转成图片源
        /// </summary>
        /// <param name="embeddedResource">内嵌图片的路径（命名空间+资源名称）</param>
        /// <returns>返回BitmapImage</returns>
        public BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            // Any exception while loading yields null, and the image then shows nothing.
            BitmapImage result = null;
            try
            {
                result = new BitmapImage();
                result.BeginInit();
                result.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                result.EndInit();
            }
            catch
            {
                result = null;
            }
            return result;
        }
        private string _message;
        private MessageBoxImage _MB_Image;
        public MessageBoxImage MB_Image
        {
            set
            {
                _MB_Image = value;
                // None and unlisted values hide the image, keeping its layout space; the other
                // icons load by full resource name from the executing assembly.
                switch (_MB_Image)
                {
                    case MessageBoxImage.None:
                        {
                            this.imgMessage.Visibility = Visibility.Hidden;
                        }
                        break;
                    case MessageBoxImage.Information:
                        {
                            this.imgMessage.Visibility = Visibility.Visible;
                            this.imgMessage.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.success.png");
                        }
                        break;
                    case MessageBoxImage.Warning:
                        {
                            this.imgMessage.Visibility = Visibility.Visible;
                            this.imgMessage.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.Exclamation.png");
                        }
                        break;
                    case MessageBoxImage.Question:
                        {
                            this.imgMessage.Visibility = Visibility.Visible;
                            this.imgMessage.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.question.png");
                        }
                        break;
                    case MessageBoxImage.Error:
                        {
                            this.imgMessage.Visibility = Visibility.Visible;
                            this.imgMessage.Source = EmbeddedResourceToBitmapImage("SCP.Desktop.Update.V2.Resources.error.png");
                        }
                        break;
                    default:
                        {
                            this.imgMessage.Visibility = Visibility.Hidden;
                        }
                        break;
                }

            }
        }
        /// <summary>
        /// 窗体载入
        /// </summary>
        private void WindowBase_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The timer starts only here, so MB_Countdown has to be set before ShowDialog.
            if (MB_Countdown)
            {
                SetContorlTimer(countSecond);
            }
        }
    }
}
