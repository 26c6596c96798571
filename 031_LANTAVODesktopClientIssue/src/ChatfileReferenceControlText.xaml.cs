/*
 * Shows one clickable reference entry: a knowledge-base title with one icon picked by its type
 * code. Clicking the text raises ChatfileReferenceTextClick with this control as sender, so
 * handlers can read kbTitle, kbId and kbType from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// ChatfileReferenceControlText.xaml 的交互逻辑
    /// </summary>
    public partial class ChatfileReferenceControlText : UserControl
    {
        /// <summary>
        /// The fields start as empty strings, so the parameterless constructor leaves them
        /// non-null.
        /// </summary>
        public string kbTitle = "";
        public string kbId = "";
        public string kbType = "";
        public ChatfileReferenceControlText()
        {
            InitializeComponent();
        }

        public ChatfileReferenceControlText(string title, string id, string kbType)
        {
            InitializeComponent();
            this.kbTitle = title;
            this.kbId = id;
            this.kbType = kbType;
            this.tbContent.Text = kbTitle;

            // Each branch sets all three icons, so at most one is visible. "0" shows imgQA, "1"
            // shows imgTW and "3" shows imgVideo. Any other code, for example "2" or null, hides
            // all three.
            if (kbType == "0")
            {
                this.imgQA.Visibility = Visibility.Visible;
                this.imgTW.Visibility = Visibility.Collapsed;
                this.imgVideo.Visibility = Visibility.Collapsed;
            }
            else if(kbType == "1")
            {
                this.imgQA.Visibility = Visibility.Collapsed;
                this.imgTW.Visibility = Visibility.Visible;
                this.imgVideo.Visibility = Visibility.Collapsed;
            }
            else if(kbType == "3")
            {
                this.imgQA.Visibility = Visibility.Collapsed;
                this.imgTW.Visibility = Visibility.Collapsed;
                this.imgVideo.Visibility = Visibility.Visible;
            }
            else
            {
                this.imgQA.Visibility = Visibility.Collapsed;
                this.imgTW.Visibility = Visibility.Collapsed;
                this.imgVideo.Visibility = Visibility.Collapsed;
            }
        }

        public event EventHandler ChatfileReferenceTextClick;

        private void tbContent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ChatfileReferenceTextClick != null)
            {
                // The sender is this control rather than the clicked TextBlock, so subscribers get
                // the entry's kbId and kbType.
                this.ChatfileReferenceTextClick.Invoke(this, e);
            }
        }
    }
}
