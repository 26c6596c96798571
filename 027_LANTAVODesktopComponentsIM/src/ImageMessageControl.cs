/*
 * Renders one image message from the chat history. The constructor fills the date and the sender
 * name from the model's SendData. HistoryDis colours the name blue for messages this side sent and
 * green otherwise, and passes the model to the embedded image element on a queued dispatcher call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LANTAVO.Desktop.MessageCenter;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// ImageMessageControl.xaml 的交互逻辑
    /// </summary>
    public partial class ImageMessageControl : UserControl
    {
        private DisplayMessageModel _messageEntity;

        public ImageMessageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both model and model.SendData must be non-null, because they are read before any check.
        /// </summary>
        public ImageMessageControl(DisplayMessageModel model)
            : this()
        {
            _messageEntity = model;
            dateText.Text = DateUtils.GetTime(model.SendData.SendTime);
            userText.Text = model.SendData.FromUserName;
            HistoryDis();
        }

        /// <summary>
        /// 历史记录显示
        /// </summary>
        private void HistoryDis()
        {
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

            // BeginInvoke queues this setup, so the image element is filled only after this
            // constructor has returned.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                image.MessageModel = _messageEntity;
                image.IsSend = false;
                image.InitData();

            }));
        }


    }
}
