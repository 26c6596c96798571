/*
 * Shows an image message with an avatar chosen by the chat partner's role, and exposes the send
 * time through ISupportSendTime. The public constructor stores the model and takes its send time,
 * or the service's current time when the model or SendData is missing, then calls InitData.
 * InitData picks the avatar and subscribes to the message's status change, so a filtered message
 * swaps the image area for sysBor. It also queues filling the embedded image element on the
 * dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// ImageMessageControlL.xaml 的交互逻辑
    /// </summary>
    public partial class ImageMessageControlL : UserControl, ISupportSendTime
    {
        private DisplayMessageModel _messageEntity;
        private DateTime _sendTime;

        /// <summary>
        /// This constructor is private, so instances come only from the model constructor, which
        /// runs InitializeComponent first through this().
        /// </summary>
        private ImageMessageControlL()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 显示发送的图片
        /// </summary>
        public ImageMessageControlL(DisplayMessageModel model, UserChatRecord userChat)
            : this()
        {
            _messageEntity = model;
            // Missing send data falls back to the current time; InitData then skips status tracking.
            if (model == null || model.SendData == null)
            {
                this._sendTime = EsCloudDateTimeService.Instence().Now;
            }
            else
            {
                this._sendTime = model.SendData.SendTime;
            }
            this.InitData(userChat);
        }

        //重绘聊天对话框
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the border 15 units shorter than the control, so a new height of 115 gives the
            // border a height of 100; width changes are ignored.
            if (e.HeightChanged)
            {
                this.bor.Height = e.NewSize.Height - 15;
            }
        }

        public DateTime CurrentSendTime
        {
            get { return this._sendTime; }
        }

        private void InitData(UserChatRecord userChat)
        {
            // userChat must be non-null. Staff partners get the loaded avatar in atorS; everyone
            // else gets only the atorC image. In each case the other element is collapsed.
            if (RolesUtils.CheckIsStaff(userChat.ToUserRole))
            {
                this.loadHeaderImg(userChat);
                this.atorS.Visibility = System.Windows.Visibility.Visible;
                this.atorC.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.atorS.Visibility = System.Windows.Visibility.Collapsed;
                this.atorC.Visibility = System.Windows.Visibility.Visible;
            }

            if (this._messageEntity != null && this._messageEntity.SendData != null)
            {
                this._messageEntity.SendData.MessageStatusChanged += _esMessageEntity_MessageStatusChanged;
            }
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.image.MessageModel = this._messageEntity;
                this.image.IsSend = false;
                this.image.InitData();
            }));

        }
      
        private void loadHeaderImg(UserChatRecord userChat)
        {
            // A null or empty ServiceAtatar falls back to the header.png packed in this assembly.
            if (userChat.ServiceAtatar != null && userChat.ServiceAtatar != "")
            {//判断是否有自定义头像，若有则加载自定义
                LoadUIImageHelper.LoadImageByMemory(atorS, userChat.ServiceAtatar, this.Dispatcher, "TextMessageControl");
            }
            else
            {//没有自定义头像，使用客户端使用的头像
                atorS.Source = new BitmapImage(new Uri("/LANTAVO.Desktop.Components.IM;component/Resources/header.png", System.UriKind.Relative));
            }
        }

        private void _esMessageEntity_MessageStatusChanged(object sender, EventArgs e)
        {
            // Invoke runs the check on this control's dispatcher thread, which WPF requires before
            // textGrid and sysBor can be touched.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Only FilterRead (filtered) changes the view, hiding the image area and showing
                // sysBor. Other statuses leave the view as it is, and nothing here switches it
                // back.
                if (_messageEntity.SendData.MessageStatus == MessageStatus.FilterRead)
                {
                    this.textGrid.Visibility = System.Windows.Visibility.Collapsed;
                    this.sysBor.Visibility = System.Windows.Visibility.Visible;
                }
            }));
        }
    }
}
