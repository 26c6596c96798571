using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.IM;
using System;
using System.Windows;

namespace LANTAVO.Desktop.Client.IM
{
    /// <summary>
    /// Which list a chat notice comes from; with the receiver id it keys the notices the main
    /// window keeps ("InBound-{toUserId}").
    /// </summary>
    public enum ChatNotifyWindowType
    {
        /// <summary>The exclusive chat list.</summary>
        InBound,
        /// <summary>The text service list.</summary>
        TextService,
        /// <summary>The web service list.</summary>
        WebService
    }

    /// <summary>
    /// Notice of an unread chat message above the taskbar: who wrote, and a button that raises
    /// ShowChatClicked, whose handler opens that chat (ToUserId).
    /// </summary>
    public partial class ChatTextNotifyWindow : WindowBase
    {
        public event EventHandler ShowChatClicked;

        public ChatTextNotifyWindow(UserChatRecord chatRecord, int number)
        {
            InitializeComponent();
            ToUserId = chatRecord.ToUserId;
            var receiver = chatRecord.ReceiverInfo;
            tbName.Text = receiver == null || string.IsNullOrWhiteSpace(receiver.Name) ? chatRecord.ToUserId : receiver.Name;
            // The notices of a list are numbered; each one stands a place higher than the one
            // before, four places over the taskbar, so that they do not cover each other.
            int place = number % 4;
            this.Left = SystemParameters.WorkArea.Right - this.Width;
            this.SizeChanged += (s, e) => this.Top = SystemParameters.WorkArea.Bottom - (this.ActualHeight + 10) * (place + 1);
        }

        /// <summary>
        /// The receiver of the chat the notice is about.
        /// </summary>
        public string ToUserId { get; private set; }

        private void btnShowChat_Click(object sender, RoutedEventArgs e)
        {
            if (ShowChatClicked != null)
                ShowChatClicked(this, EventArgs.Empty);
        }
    }
}
