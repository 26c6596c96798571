/*
 * Asks for a positive sort number and reports through IsOK whether it was accepted. Input is
 * limited at the keyboard and on paste, and the submit handler checks it again. IsOK is false from
 * construction and on cancel. It becomes true only when the text is non-blank and parses to a
 * number above zero, or fails to parse and is replaced.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Core;

namespace LANTAVO.Desktop.Components.IM.Phrase
{
    /// <summary>
    /// PhraseMoveToWin.xaml 的交互逻辑
    /// </summary>
    public partial class PhraseMoveToWin : WindowBase
    {
        public PhraseMoveToWin()
        {
            InitializeComponent();
            IsOK = false;
            this.SubTitle = "";
            this.Title = (this.TryFindResource("prompt")) as string;
            this.CaptionHeight = 37;
        }

        /// <summary>
        /// Remains false whenever the window is closed by anything other than a successful submit.
        /// </summary>
        public bool IsOK ;

        private void btncanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsOK = false;
            this.Close();


        }

        private void btnSubmit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.texSortno.Text.Trim() == "")
            {
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show2((this.TryFindResource("deleteprompt")) as string, (this.TryFindResource("prompt")) as string, ScpMessageButtonType.Ok, 350, 90, MessageBoxImage.Asterisk);
                return;
            }
            long number = 1;
            try
            {
                // Int64.Parse throws on text it cannot read, such as a value beyond the Int64
                // range or one with spaces inside, which paste allows.
                number = Int64.Parse(texSortno.Text);
            }
            catch
            {
                // The failed text is replaced by "99999" in the box while the number becomes
                // 9999999, and this positive value passes the next check.
                texSortno.Text = "99999";
                number =9999999;
            }
            // Catches values such as "0" or "000" that the digit-only input still allows.
            if(number <= 0)
            {
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show2((this.TryFindResource("moveprompt")) as string, (this.TryFindResource("prompt")) as string, ScpMessageButtonType.Ok, 350, 90, MessageBoxImage.Asterisk);
                return;

            }
            IsOK = true;
            this.Close();

          
        }
        #region 序号事件

        private void txtSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Allows keypad digits, top-row digits unless the modifier state is exactly Shift, and
            // Enter, and marks every other key as handled.
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {

                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9
                && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
            {

                e.Handled = false;
            }
            else if (e.Key == Key.Return) //回车
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void txtSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        private static readonly Regex _regex = new Regex("^[0-9 ]+$"); //regex that matches allowed text
        /// <summary>
        /// Cancels any paste that is not string data or does not match the pattern.
        /// </summary>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                var text = (String)e.DataObject.GetData(typeof(String));
                if (IsTextAllowed(text))
                {
                    return;
                }
            }

            e.CancelCommand();
        }
        private static bool IsTextAllowed(string text)
        {
            // The pattern allows only digits and spaces and requires at least one character, so an
            // empty string is rejected.
            return _regex.IsMatch(text);
        }
        #endregion
    }
}
