/*
 * Shows a system notice line in the chat and exposes its time through ISupportSendTime. One
 * constructor builds the text from a message model and prefixes file notices with localized
 * wording. The other turns the special off-hours notices into a longer localized explanation with
 * a second line and an issue link. Clicking that link raises SystemMsgOpenIssueClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using System.IO;
using LANTAVO.Desktop.Core;
using Microsoft.Win32;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// SystemMessageControl.xaml 的交互逻辑
    /// </summary>
    public partial class SystemMessageControl : UserControl, ISupportSendTime
    {
        public event EventHandler SystemMsgOpenIssueClick;

        private DateTime _sendTime;

        public SystemMessageControl()
        {
            this.InitializeComponent();
        }

        public SystemMessageControl(DisplayMessageModel model)
            : this()
        {
            if (model == null || model.SendData == null)
            {
                this._sendTime = EsCloudDateTimeService.Instence().Now;
            }
            else
            {
                this._sendTime = model.SendData.SendTime;
            }
            // A null model keeps only the fallback time, and the text stays as the XAML defines
            // it.
            if (model == null)
            {
                return;
            }
            // For file notices, the "You" text prefixes the content when DisplayType is Sended;
            // otherwise the "Other" text is used.
            if (model.ESMessageType == ESMessageType.Document)
            {
                if(model.DisplayType== DisplayType.Sended)
                {
                    msgText.Text = TryFindResource("You") as string + model.Content;
                }
                else
                {
                    // Content from the other side that contains a backslash, such as a local file
                    // path, is not shown; the fixed Downloaded2 text appears instead.
                    if (model.Content.IndexOf('\\') > -1)
                    {
                        msgText.Text = TryFindResource("Other") as string + TryFindResource("Downloaded2");
                    }
                    else
                    {
                        msgText.Text = TryFindResource("Other") as string + model.Content;
                    }
                  
                }

            }
            else
            {
                msgText.Text = model.Content;
            }
        }

        public SystemMessageControl(string content)
            : this()
        {
            // Matching is by exact equality against the localized NotWorkDay and
            // NotWorkDayAndNotRobot texts, so the caller must pass those resource strings
            // unchanged. Any other text is shown as is, with the link and the second line
            // collapsed.
            if (TryFindResource("NotWorkDay") as string == content
                || TryFindResource("NotWorkDayAndNotRobot") as string == content)
            {
                msgText.Text = TryFindResource("NotWorkDay02") as string;
                msgText.Text += TryFindResource("NotWorkDay03");

                tbcreateIssue.Visibility = System.Windows.Visibility.Visible;

                if (TryFindResource("NotWorkDay") as string == content)
                {
                    msgText2.Text = TryFindResource("NotWorkDay04") as string;
                }
                else
                {
                    msgText2.Text = TryFindResource("NotWorkDay05") as string;
                }
                msgText2.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                msgText.Text = content;
                tbcreateIssue.Visibility = System.Windows.Visibility.Collapsed;
                msgText2.Visibility = System.Windows.Visibility.Collapsed;
            }
            // The send time comes from the service clock at construction, not from any message.
            _sendTime = EsCloudDateTimeService.Instence().Now;
        }
        public DateTime CurrentSendTime
        {
            get { return this._sendTime; }
        }

        private void lkOpenIssue_Click(object sender, RoutedEventArgs e)
        {
            if (this.SystemMsgOpenIssueClick != null)
            {
                // Forwards the clicked element as sender, not this control.
                this.SystemMsgOpenIssueClick(sender, EventArgs.Empty);
            }
        }
    }
}
