/*
 * Edits the service code kept in the shell configuration. On initialization, a stored non-blank
 * code is copied into the text box. Focus handlers swap a localized hint text in and out when the
 * box is blank. The confirm click validates the input, rereads the configuration, replaces only
 * ServiceCode and writes it back; the other click closes without saving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Configuration;

namespace LANTAVO.Desktop.Client.Announcement
{
    /// <summary>
    /// ServiceCodeInputWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceCodeInputWindow : LANTAVO.Desktop.Components.Core.WindowBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ServiceCodeInputWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            var shellConfig = new ShellConfigService().Read();
            if (!string.IsNullOrWhiteSpace(shellConfig.ServiceCode))
            {
                tbxServiceCode.Text = shellConfig.ServiceCode;
            }
            // The base call comes after the box is filled, so the stored code is already in place
            // when the Initialized event is raised.
            base.OnInitialized(e);
        }

        private void tbxServiceCode_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tbxServiceCode.Text.Trim() == "")
            {
                tbxServiceCode.Text = this.TryFindResource("EnterServiceCode") as string;
            }
        }

        private void tbxServiceCode_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbxServiceCode.Text.Trim() == this.TryFindResource("EnterServiceCodeTrim") as string)
            {
                // The box is left holding one space, which Trim turns back into blank for the
                // checks in this window.
                tbxServiceCode.Text = " ";
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both blank input and text equal to the hint resource are rejected. If the resource
            // is missing, TryFindResource returns null and that comparison is false.
            if (tbxServiceCode.Text.Trim() == "" || tbxServiceCode.Text.Trim() == this.TryFindResource("EnterServiceCodeTrim") as string)
            {
                ScpMessageBox.Show(this.TryFindResource("ServiceCodeNotNull") as string, MessageBoxImage.Error);
                return;
            }
            var shellConfigService = new ShellConfigService();
            // Reading the configuration again just before writing keeps every other setting it
            // holds as read.
            var shellConfig = shellConfigService.Read();
            shellConfig.ServiceCode = tbxServiceCode.Text.Trim();
            shellConfigService.Write(shellConfig);
            this.Close();
        }

        private void Border_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }


    }
}
