/*
 * Lets the user view or edit a quick phrase's text and reports through IsOk whether it was
 * confirmed. The two-argument constructor fills the text box from the given phrase. Submit rejects
 * blank text. When status is "edit", it writes the text into quickPhrase, sends it to
 * ChatPhraseService with the current user's access token, and then closes.
 */
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using System;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Components.IM.Phrase
{
    /// <summary>
    /// phrasewindows.xaml 的交互逻辑
    /// </summary>
    public partial class phrasewindows : WindowBase
    {
        public bool IsOk = false;
        public QuickPhrase quickPhrase = null;
        public string status;

        public phrasewindows()
        {
            InitializeComponent();
            texphrasee.Text = quickPhrase != null ? quickPhrase.Content : "";
            IsOk = false;
            this.SubTitle = "";
        }

        public phrasewindows(string title,QuickPhrase quickPhrase)
        {
            InitializeComponent();
            this.Title = title;
            this.quickPhrase = quickPhrase;
            // quickPhrase must not be null here, because its Content is read straight away.
            texphrasee.Text = quickPhrase.Content;
            IsOk = false;
            this.SubTitle = "";
            TextBlock.SetLineHeight(texphrasee, 32); 
         
        }

        /// <summary>
        /// 取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btncanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsOk = false;
            this.Close();
         
        }

        /// <summary>
        /// 确定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSubmit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (texphrasee.Text.Trim() == "")
            {
                ScpMessageBox.Show(this.TryFindResource("wraningprompt2") as string,MessageBoxImage.Asterisk);
                return;
            }
            IsOk = true;
            // With any other status, including null, IsOk is set but quickPhrase is left unchanged
            // and nothing is sent.
            if (status == "edit")
            {
                this.Dispatcher.Invoke(new Action(() => {
                    quickPhrase.Content = texphrasee.Text;
                }));
                IChatPhraseService client = new ChatPhraseService();
                // Waits at most one second for the update; if it takes longer, the window still
                // closes without knowing the outcome.
                client.updateById(quickPhrase.Id,ChatConst.CurrentUser.AccessToken,quickPhrase.Content).Wait(1000);
            }
            
            this.Close();
        }
    }
}
