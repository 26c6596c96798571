/*
 * Provides a dialog that turns a quick-guide template into a reply by asking the user for each
 * placeholder. The window's constructor collects the placeholder names written in braces, its
 * Loaded handler adds one labelled input control per name to spInput, and the OK handler
 * substitutes the entered values into the template. For example, "hint:Hi {Name}, order {No}"
 * yields two inputs, a window height of 265, and a reply such as "Hi Ann, order 42".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;

namespace LANTAVO.Desktop.Components.IM.Chat
{
    //添加输入框控件
    public partial class RobotQuideChatControl : UserControl
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, so the label and prompt then show
        /// only the resource text.
        /// </summary>
        string _title = null;

        public RobotQuideChatControl()
        {
            InitializeComponent();
        }

        public RobotQuideChatControl(string title) : this()
        {
            _title = title;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            tbkLabel.Text = _title;
            // The prompt is built when the control loads, so the title has to be set through the
            // constructor before that.
            lblSearch.Text = (this.TryFindResource("Entered") as string) + _title + this.TryFindResource("EnteredData");
        }
    }
   
    //机器人需要快速指引弹出添加控件窗口
    public partial class RobotQuideChatWindow : WindowBase
    {
        string _content = null;

        public string returnReplyContent = "";

        public RobotQuideChatWindow()
        {
            InitializeComponent();
        }

        public RobotQuideChatWindow(string content) : this()
        {
            _content = content;

            // Each piece after a '{' that contains a '}' gives the text up to that '}' as a name,
            // so "{Name}{Name}" gives two inputs with the same label.
            foreach (var item in _content.Split(leftBracket).ToList())
            {
                if (item.ToString().Contains(rightBracket))
                {
                    inputContentList.Add(item.Split(rightBracket)[0].ToString());
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        char leftBracket = '{';
        char rightBracket = '}';
        char colon = ':';

        List<string> inputContentList = new List<string>();

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only the text between the first and second colon is used, so "a:b:c" gives "b", and
            // content with no colon is used whole.
            returnReplyContent = _content.Split(colon).Length>1 ? _content.Split(colon)[1] : _content;

            foreach(var item in spInput.Children)
            {
                if(item is RobotQuideChatControl)
                {
                    RobotQuideChatControl rqInput = item as RobotQuideChatControl;

                    if(string.IsNullOrWhiteSpace(rqInput.tbContent.Text))
                    {
                        ScpMessageBox.Show(rqInput.tbkLabel.Text.ToString() + this.TryFindResource("NotEntered"), MessageBoxImage.Asterisk);
                        // Clears the partly substituted reply and returns without setting
                        // DialogResult, so the window stays open for the user to fill the field.
                        returnReplyContent = "";
                        return;
                    }
                    else
                    {
                        // Replace swaps every "{label}" at once, so for a duplicated name the
                        // first input's value fills all of them.
                        returnReplyContent = returnReplyContent.Replace(leftBracket.ToString() + rqInput.tbkLabel.Text.ToString() + rightBracket.ToString(), rqInput.tbContent.Text.ToString());
                    }
                }
            }

            this.DialogResult = true;
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            foreach(var item in inputContentList)
            {
                RobotQuideChatControl rqInput = new RobotQuideChatControl(item.ToString());
                spInput.Children.Add(rqInput);
            }

            // Each input adds 55 to a base height of 155.
            this.Height = 155 + 55 * inputContentList.Count;
        }
    }
}
