/*
 * Shows one knowledge-base answer, up to three related entries and buttons for helpfulness
 * feedback. The constructor stores the answer and the list, then fills the view. The button
 * handlers set isHelpful and close the window by setting DialogResult. Some feedback paths take
 * two steps: the first step reveals the references and a submit button. Clicks on a reference are
 * forwarded through ChatfileReferenceTextClick, and clicks on the title through
 * TextMouseLeftButtonDownEvent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.RestfulService.Client;
using LANTAVO.Desktop.Core;

namespace LANTAVO.Desktop.Client.Issue
{
    /// <summary>
    /// TopKBWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TopKBWindow : WindowBase
    {
        private const String LOG_NAME = "Issue";

        public KbInfo _kbInfo;
        public List<KbInfo> _kbList;
        /// <summary>
        /// Starts as "N" and becomes "Y", "N" or "S" on a button click. It is public, so the value
        /// can still be read after the window closes.
        /// </summary>
        public string isHelpful = "N";
        public TopKBWindow(KbInfo kbInfo, List<KbInfo> kbList)
        {
            this.InitializeComponent();
            this._kbInfo = kbInfo;
            this._kbList = kbList;
            // showAnswer must run after both fields are set, since it reads them; a null kbInfo
            // throws there.
            this.showAnswer();
        }

        private void showAnswer()
        {
            this.txtTitle.Text = this._kbInfo.title;
            this.txtTitle.ToolTip = this._kbInfo.title;
            this.txtContext.Text = this._kbInfo.contentNoHtml;
            this.txtContext.ToolTip = this._kbInfo.contentNoHtml;
            // count caps the reference entries at three. The lambda captures it, so each increment
            // carries over to the next item.
            int count = 0;
            this.spReference.Visibility = Visibility.Collapsed;
            this.btnYHelp1.Visibility = Visibility.Collapsed;
            this.btnSubmit.Visibility = Visibility.Collapsed;
            if (this._kbList != null && this._kbList.Count > 0)
            {
                this._kbList.ForEach(x =>
                {
                    // Entries with an empty title are skipped and not counted. With titles "",
                    // "A", "B", "C", "D", the entries built are A, B and C.
                    if (!string.IsNullOrEmpty(x.title) && count < 3)
                    {
                        ChatfileReferenceControlText ChatfileReferenceControlText = new ChatfileReferenceControlText(x.title, x.id.ToString(), x.category);
                        ChatfileReferenceControlText.ChatfileReferenceTextClick += Contnet_ChatfileReferenceTextClick;
                        this.spchatfileReferenceContent.Children.Add(ChatfileReferenceControlText);
                        count++;
                    }
                });
                // With a non-empty list, the first-step buttons show so the user can reveal
                // references before submitting. Without one, the one-click submit buttons show
                // instead.
                this.btnNHelp.Visibility = Visibility.Visible;
                this.btnSHelp.Visibility = Visibility.Visible;
                this.btnNHelpSubmit.Visibility = Visibility.Collapsed;
                this.btnSHelpSubmit.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.btnNHelp.Visibility = Visibility.Collapsed;
                this.btnSHelp.Visibility = Visibility.Collapsed;
                this.btnNHelpSubmit.Visibility = Visibility.Visible;
                this.btnSHelpSubmit.Visibility = Visibility.Visible;
            }
        }

        private void txtTitle_MouseLeave(object sender, MouseEventArgs e)
        {
            this.txtTitle.TextDecorations = null;
        }

        private void txtTitle_MouseMove(object sender, MouseEventArgs e)
        {
            // The underline appears while the pointer moves over the title; MouseLeave removes it
            // again.
            this.txtTitle.TextDecorations = TextDecorations.Underline;
        }

        private void txtContext_MouseLeave(object sender, MouseEventArgs e)
        {
            this.txtContext.TextDecorations = null;
        }

        private void txtContext_MouseMove(object sender, MouseEventArgs e)
        {
            this.txtContext.TextDecorations = TextDecorations.Underline;
        }
        public event EventHandler TextMouseLeftButtonDownEvent;

        private void txtTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.TextMouseLeftButtonDownEvent(this, e);
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            isHelpful = "Y";
            // A "Y" answer closes with DialogResult false, while every submit path closes with
            // true. The dialog result alone therefore does not identify the choice.
            this.DialogResult = false;
        }
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        private void btnNHelp_Click(object sender, RoutedEventArgs e)
        {
            isHelpful = "N";
            // The references panel appears only if showAnswer added at least one entry. A list
            // whose titles are all empty therefore reveals nothing.
            if (spchatfileReferenceContent.Children.Count > 0)
            {
                this.spReference.Visibility = Visibility.Visible;
            }
            // Switches to the second step. isHelpful is already recorded, so btnSubmit_Click only
            // needs to set DialogResult.
            this.btnSubmit.Visibility = Visibility.Visible;
            this.btnYHelp1.Visibility = Visibility.Visible;
            this.btnNHelp.Visibility = Visibility.Collapsed;
            this.btnSHelp.Visibility = Visibility.Collapsed;
            this.btnYHelp.Visibility = Visibility.Collapsed;
        }
        private void btnSHelp_Click(object sender, RoutedEventArgs e)
        {
            // Same second-step switch as btnNHelp_Click, but it records "S".
            isHelpful = "S";
            if (spchatfileReferenceContent.Children.Count > 0)
            {
                this.spReference.Visibility = Visibility.Visible;
            }
            this.btnSubmit.Visibility = Visibility.Visible;
            this.btnYHelp1.Visibility = Visibility.Visible;
            this.btnNHelp.Visibility = Visibility.Collapsed;
            this.btnSHelp.Visibility = Visibility.Collapsed;
            this.btnYHelp.Visibility = Visibility.Collapsed;
        }

        private void btnNHelpSubmit_Click(object sender, RoutedEventArgs e)
        {
            // One-click path shown when there is no list: it records the choice and closes the
            // window at once.
            isHelpful = "N";
            this.DialogResult = true;
        }
        private void btnSHelpSubmit_Click(object sender, RoutedEventArgs e)
        {
            isHelpful = "S";
            this.DialogResult = true;
        }

        public event EventHandler ChatfileReferenceTextClick;
        /// <summary>
        /// Forwards the original sender, the ChatfileReferenceControlText, so subscribers can read
        /// its kbId and kbType.
        /// </summary>
        private void Contnet_ChatfileReferenceTextClick(object sender, EventArgs e)
        {
            if (this.ChatfileReferenceTextClick != null)
            {
                this.ChatfileReferenceTextClick(sender, e);
            }
        }
    }
}
