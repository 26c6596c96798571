/*
 * Collects a remote code for a chat record: OK validates the text box and, only if validation
 * passes, writes the text to the record's RemoteCode and closes, while Cancel writes an empty
 * string and closes. The text box shows the EnterRemoteCode resource string as a placeholder. That
 * placeholder is cleared on focus and restored when focus leaves a blank box, so validation must
 * treat it as no input.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// RemoteCode.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteCode : WindowBase
    {
        /// <summary>
        /// 當前的UserChatRecord
        /// </summary>
        public UserChatRecord userChatRecord { get; set; }

        /// <summary>
        /// The window's result is written into this record rather than returned.
        /// </summary>
        public RemoteCode(UserChatRecord record)
        {
            InitializeComponent();
            this.userChatRecord = record;
        }

        /// <summary>
        /// 确定按钮，保存远控码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string sRemoteCode = this.tbCode.Text;
            // On failure the window stays open so the user can correct the entry.
            if (this.CheckCode(sRemoteCode))
            {
                this.userChatRecord.RemoteCode = sRemoteCode;
                this.Close();
            }
        }

        /// <summary>
        /// 验证code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private bool CheckCode(string code)
        {
            // Each failed check appends its localized message and sets result to false, so several
            // messages can appear in one box; for input "abc" only the length check fails and the
            // RemoteCodeThen4 text is shown.
            StringBuilder message = new StringBuilder();
            bool result = true;
            // Placeholder text still in the box means nothing was typed, so it is reported with
            // the same message as empty input.
            if (code == this.TryFindResource("EnterRemoteCode") as string)
            {
                message.Append(this.TryFindResource("RemoteCodeIsNull") as string);
                result = false;
            }
            if (string.IsNullOrWhiteSpace(code))
            {
                message.Append(this.TryFindResource("RemoteCodeIsNull") as string);
                result = false;
            }
            // Whitespace counts toward the length: "   " fails here, while "    " passes this
            // check but fails the blank check above.
            if (code.Length < 4)
            {
                message.Append(this.TryFindResource("RemoteCodeThen4") as string);
                result = false;
            }
            if (!result)
            {
                ScpMessageBox.Show(message.ToString(), MessageBoxImage.Asterisk);
            }
            return result;
        }

        /// <summary>
        /// 取消按钮，清空远控码并关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling leaves the record with an empty code rather than any earlier value.
            this.userChatRecord.RemoteCode = "";
            this.Close();
        }

        private void code_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trim lets the placeholder match even with surrounding spaces.
            if (this.tbCode.Text.Trim() == (this.TryFindResource("EnterRemoteCode") as string))
            {
                this.tbCode.Text = "";
            }
        }

        private void code_LostFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder is put back only when the box is blank, so typed text is kept.
            if (this.tbCode.Text.Trim() == "")
            {
                this.tbCode.Text = this.TryFindResource("EnterRemoteCode") as string;
            }
        }
    }
}
