/*
 * Shows a loading window whose heading text is picked from a source name, and passes an "answer
 * found" signal on to whoever listens. The caller builds the window, with or without a source
 * name. It later calls Chatfile_FindAnswer to raise ChatfileFindAnswer for subscribers, or calls
 * CloseChatfileLoadingWindow to close it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// ChatfileLoading.xaml 的交互逻辑
    /// </summary>
    public partial class ChatfileLoadingWindow : WindowBase
    {
        public ChatfileLoadingWindow()
        {
            InitializeComponent();
        }

        public ChatfileLoadingWindow(string aiSource)
        {
            InitializeComponent();
            // The heading is set only after InitializeComponent, because aiTbx exists only once
            // the XAML tree is built.
            ChangeAiTitle(aiSource);
        }

        public void ChangeAiTitle(string aiSource)
        {
            // Matching is exact and case-sensitive. Any other value, null included, leaves the
            // XAML heading unchanged. If TryFindResource finds no string under the key, Text
            // receives null.
            switch (aiSource)
            {
                case "ChatFile":
                    this.aiTbx.Text = this.TryFindResource("chatfileLoadingTitle2") as string;
                    break;
                case "Indepth AI":
                    this.aiTbx.Text = this.TryFindResource("aiSearchLoadingTitle") as string;
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// Chatfile获得结果
        /// </summary>
        public void Chatfile_FindAnswer()
        {
            // Passes null EventArgs, so ChatfileFindAnswer handlers must not rely on e.
            ChatfileLoadingWindow_ChatfileFindAnswer(this, null);
        }

        /// <summary>
        /// 手动关闭窗口
        /// </summary>
        public void CloseChatfileLoadingWindow()
        {
            this.Close();
        }

        public event EventHandler ChatfileFindAnswer;
        public void ChatfileLoadingWindow_ChatfileFindAnswer(object sender, EventArgs e)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (this.ChatfileFindAnswer != null)
            {
                this.ChatfileFindAnswer(sender, e);
            }
        }

    }
}
