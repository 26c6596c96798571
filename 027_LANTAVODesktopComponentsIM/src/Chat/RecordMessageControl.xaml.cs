/*
 * Shows one chat-history record: the sender name, the formatted send time, a star when the message
 * is marked, and the content in a text box that writes every edit straight back into the model's
 * Content. Only the constructor that takes a model fills the fields; with the parameterless one,
 * TextChanged finds no model and does nothing. Row background alternates by MessageIndex, and the
 * focus handlers put back the earlier text if the user clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Components.IM.Chat
{
    /// <summary>
    /// RecordMessageControl.xaml 的交互逻辑
    /// </summary>
    public partial class RecordMessageControl : System.Windows.Controls.UserControl
    {
        private DisplayMessageModel _messageEntity;
        private bool _isCanEdit = false;
        /// <summary>
        /// Widths at or below this value are ignored by SizeChange.
        /// </summary>
        private int recordMessageMinWidth = 445;

        public RecordMessageControl()
        {
            InitializeComponent();
        }

        public DisplayMessageModel DisplayMessageModel
        {
            get { return _messageEntity; }
        }

        public RecordMessageControl(DisplayMessageModel model)
            : this()
        {
            this._messageEntity = model;
            this.dateText.Text = DateUtils.GetHistoryTime(model.SendData.SendTime);
            userText.Text = model.SendData.FromUserName;
            HistoryDis(model.MessageIndex);
        }

        /// <summary>
        /// 窗体变化时信息模板横向变化
        /// </summary>
        /// <param name="widthSize"></param>
        public void SizeChange(int widthSize)
        {
            // Example: 600 sets Width to 600 and the text MaxWidth to 543 (600 - 57); 445 or less
            // changes nothing, so a narrower window keeps the last accepted width.
            if (widthSize > recordMessageMinWidth)
            {
                this.Width = widthSize;
                this.msgTextLeft.MaxWidth = widthSize - 57;
            }
        }

        private void HistoryDis(int messindex)
        {
            // Index 0 keeps the default background; even and odd indexes get two different brushes
            // so neighbouring rows alternate.
            if (messindex != 0)
            {
                if (messindex % 2 == 0)
                {
                    this.Background = (Brush)(new BrushConverter().ConvertFromString("#FFe2f2fa"));
                }
                else
                {
                    this.Background = (Brush)(new BrushConverter().ConvertFromString("#FFf5fafc"));
                }
            }
            if (_messageEntity.Mark)
            {
                ImgStar.Visibility = Visibility.Visible;
            }
            else {
                ImgStar.Visibility = Visibility.Collapsed;
            }

            this.userText.HorizontalAlignment = HorizontalAlignment.Left;
            // Setting Text raises TextChanged, which copies the same text back into Content
            // because _messageEntity is already set.
            this.msgTextLeft.Text = _messageEntity.Content;
        }

        public bool IsCanEdit
        {
            get { return _isCanEdit; }

            set
            {
                // Only false reaches the text box; setting true later does not clear IsReadOnly.
                if (!value)
                {
                    msgTextLeft.IsReadOnly = true;
                }
                _isCanEdit = value;
            }
        }

        /// <summary>
        /// 消息选中事件
        /// </summary>
        public event EventHandler MessageCheckEvent;

        /// <summary>
        /// 消息未选中事件
        /// </summary>
        public event EventHandler MessageUnCheckEvent;

        private void btnCheck_Checked(object sender, RoutedEventArgs e)
        {
            this.MessageCheckEvent(this, e);
        }
        private void btnCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            this.MessageUnCheckEvent(this, e);
        }
        private string tempContent = "";

        private void MsgTextLeft_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.msgTextLeft.Text))
            {
                //内容不能未空
                Core.Control.ScpMessageBox.Show(TryFindResource("MessageContentIsEmpty") as string, MessageBoxImage.Asterisk);
                // Puts back the text saved in msgTextLeft_GotFocus, so an edit that leaves the box
                // blank reverts to the content from before editing began.
                this.msgTextLeft.Text = tempContent;
                
            }
            //undo不允许撤回上次操作的历史记录
            this.msgTextLeft.IsUndoEnabled = false;
            // Turning undo off clears the text box's undo stack and turning it on starts a new
            // one, so Ctrl+Z cannot step back past this focus change.
            this.msgTextLeft.IsUndoEnabled = true;
        }

        private void MsgTextLeft_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Covers the parameterless-constructor case, where there is no model to update.
            if (_messageEntity == null)
            {
                return;
            }

            _messageEntity.Content = this.msgTextLeft.Text;
        }

        private void msgTextLeft_GotFocus(object sender, RoutedEventArgs e)
        {
            //编辑时获取focus时保存聊天记录，后面焦点丢失时内容为空则恢复
            tempContent = this.msgTextLeft.Text;
        }
    }
}
