/*
 * Shows an image chat message with an avatar, a delivery or read status label and a withdraw
 * action. The public constructor fixes the send time, taken from the message's send data or, when
 * that is missing, from the current service time. InitData then picks the avatar by whether the
 * current user is staff, subscribes to status changes and queues the model handoff to the inner
 * image element. Later status changes rewrite the label on the UI thread. Send events from the
 * inner image are re-raised with this control as sender, and a withdraw is refused once two
 * minutes have passed since sending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.WPF.Utility;
using MediaColor = System.Windows.Media.Color;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary> 
    /// ImageMessageControlR.xaml 的交互逻辑
    /// </summary>
    public partial class ImageMessageControlR : UserControl, ISupportDisplay, ISupportSendTime
    {
        /// <summary>
        /// May be null; in that case no status subscription is made and no initial label is set.
        /// </summary>
        private DisplayMessageModel _messageEntity;
        /// <summary>
        /// Set once in the constructor and only read afterwards through CurrentSendTime.
        /// </summary>
        private DateTime _sendTime;

        public DateTime CurrentSendTime
        {
            get { return _sendTime; }
        }

        /// <summary>
        /// Private, so every instance passes through the public constructor. The forwarding handler
        /// is attached before any message data exists.
        /// </summary>
        private ImageMessageControlR()
        {
            InitializeComponent();

            this.image.MessageSended += new EventHandler<MessageSendedEventArgs>(Image_MessageSended);
        }

        /// <summary>
        /// Re-raises the event with this control as sender, so listeners get the message row rather
        /// than the inner image.
        /// </summary>
        void Image_MessageSended(object sender, MessageSendedEventArgs e)
        {
            if (this.MessageSended != null)
            {
                this.MessageSended(this, e);
            }
        }

        /// <summary>
        /// Example: a model whose SendData carries a send time uses that time, while a null model
        /// or null SendData takes the current time from the date-time service.
        /// </summary>
        public ImageMessageControlR(DisplayMessageModel model, bool isSend,UserChatRecord userChat):this()
        {
            _messageEntity = model;
            if (model == null || model.SendData == null)
            {
                _sendTime = EsCloudDateTimeService.Instence().Now;
            }
            else
            {
                _sendTime = model.SendData.SendTime;
            }
            this.InitData(isSend,userChat);
        }


        public event EventHandler<WithdrawedEventArgs> Withdrawed;

        public event EventHandler<MessageSendedEventArgs> MessageSended;

        public event EventHandler<AiSearchEventArgs> AiSearch;

        private void InitData(bool isSend,UserChatRecord userChat)
        {
            if (ChatConst.CurrentUserIsStaff)
            {
                this.loadHeaderImg(userChat);
                this.atorS.Visibility = Visibility.Visible;
                this.atorC.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.atorS.Visibility = Visibility.Collapsed;
                this.atorC.Visibility = Visibility.Visible;
            }

            if (this._messageEntity != null && this._messageEntity.SendData != null)
                this._messageEntity.SendData.MessageStatusChanged += _esMessageEntity_MessageStatusChanged;
            // BeginInvoke queues the image setup on the dispatcher, so it runs after the
            // constructor has returned.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.image.MessageModel = _messageEntity;
                this.image.IsSend = isSend;
                this.image.InitData();
            }));
            // This sets only the initial label; later changes arrive through the status handler.
            if (_messageEntity != null && _messageEntity.SendData != null)
                this.statusRight.Text = GetStatusDisplay(_messageEntity.SendData.MessageStatus);
        }


        /// <summary>
        /// A non-empty avatar string is loaded through the helper; a null or empty one falls back
        /// to the bundled default header image.
        /// </summary>
        private void loadHeaderImg(UserChatRecord userChat)
        {
            if (userChat.ServiceAtatar != null && userChat.ServiceAtatar != "")
            {
                LoadUIImageHelper.LoadImageByMemory(this.atorS, userChat.ServiceAtatar, Dispatcher, "TextMessageControl");
            }
            else
            {
                this.atorS.Source = new BitmapImage(new Uri(@"/LANTAVO.Desktop.Components.IM;component/Resources/header.png", UriKind.Relative));
            }
        }


        /// <summary>
        /// Invoke runs the update on the UI thread and blocks the caller until it finishes, so the
        /// handler works when the status changes off that thread.
        /// </summary>
        private void _esMessageEntity_MessageStatusChanged(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(()=>{
                this.statusRight.Text = GetStatusDisplay(_messageEntity.SendData.MessageStatus);

                // The context menu is hidden only while the message is undelivered and shown again
                // for any other status.
                if (_messageEntity.SendData.MessageStatus == MessageStatus.Unarrive)
                {
                    this.contextMenu.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.contextMenu.Visibility = System.Windows.Visibility.Visible;
                }
            });
        }

        /// <summary>
        /// Besides returning text, this sets the label colour: red for Unread and grey for Read,
        /// both only for CN-area or staff users, who otherwise get an empty string. The default
        /// branch returns the Unread text for CN-area users without setting any colour. A missing
        /// resource key yields null.
        /// </summary>
        private string GetStatusDisplay(MessageStatus status)
        {
            UserSession u = ChatConst.CurrentUser;
            switch (status)
            {
                case MessageStatus.Unread:
                    if (u.IsCNArea || ChatConst.CurrentUserIsStaff)
                    {
                        MediaColor c_ = (MediaColor)ColorConverter.ConvertFromString("#FF3333");
                        statusRight.Foreground = new System.Windows.Media.SolidColorBrush(c_);
                        return this.TryFindResource("Unread") as string;
                    }
                    else
                    {
                        return "";
                    }
                case MessageStatus.Readed:
                    if (u.IsCNArea || ChatConst.CurrentUserIsStaff)
                    {
                        MediaColor c = (MediaColor)ColorConverter.ConvertFromString("#A1A1A1");
                        statusRight.Foreground = new System.Windows.Media.SolidColorBrush(c);
                        return this.TryFindResource("Read") as string;
                    }
                    else
                    {
                        return "";
                    }
                case MessageStatus.Withdraw:
                    return this.TryFindResource("Withdraw") as string;
                case MessageStatus.Unarrive:
                    return this.TryFindResource("Undelivered") as string;
                case MessageStatus.Arrived:
                    return this.TryFindResource("Delivered") as string;
                default:
                    if(u.IsCNArea)
                    {
                        return this.TryFindResource("Unread") as string;
                    }
                    else
                    {
                        return "";
                    }
            }
        }

        /// <summary>
        /// Example: sent at 10:00 and now 10:03, so 10:02 is earlier than now, the comparison is
        /// negative and a warning is shown. At 10:01:30 the withdraw goes ahead.
        /// </summary>
        private void Withdraw_Click(object sender, RoutedEventArgs e)
        {
            DateTime sendTime = _messageEntity.SendData.SendTime;
            if (sendTime.AddMinutes(2).CompareTo(EsCloudDateTimeService.Instence().LocalNow) < 0)
            {
                String text = this.TryFindResource("WithdrawFail") as string;
                System.Windows.MessageBoxImage buttons = System.Windows.MessageBoxImage.Exclamation;
                ScpMessageBox.Show(text, buttons);
                return;
            }
            // The content grid is swapped for the system notice before the event is raised with
            // the message's send data.
            this.textGrid.Visibility = Visibility.Collapsed;
            this.sysBor.Visibility = Visibility.Visible;
            if(Withdrawed!=null)
                Withdrawed(this, new WithdrawedEventArgs() { 
                     MessageData=this._messageEntity.SendData
                });
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                // Keeps the border 15 units shorter than the control whenever the height changes.
                bor.Height = e.NewSize.Height - 15;
            }
        }

        private void dpContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
    }
}
