/*
 * A window that edits the service code saved in the shell configuration file. On initialization it
 * fills the text box from the stored config. The focus handlers swap a resource-defined
 * placeholder text in and out. The confirm handler rejects blank or placeholder text, writes the
 * trimmed code back with a read-modify-write of the whole config, and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;


using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService.Authentication.Model;
using LANTAVO.Desktop.RestfulService.Authentication.Implement;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Core;

namespace LANTAVO.Desktop.Shell.Account
{
    /// <summary>
    /// 输入服务编码界面
    /// </summary>
    public partial class ServiceCodeInputWindow : WindowBase
    {
        #region 构造函数

        public ServiceCodeInputWindow()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// The text box already exists here because InitializeComponent ran in the constructor, so
        /// it can be prefilled before the base initialization runs.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            // 填写缓存中的服务编码
            IConfigFileService<ShellConfig> configSrv = new ShellConfigService();
            ShellConfig shellConfig = configSrv.Read();
            if (!string.IsNullOrWhiteSpace(shellConfig.ServiceCode))
            {
                tbxServiceCode.Text = shellConfig.ServiceCode;
            }

            base.OnInitialized(e);
        }

        private void tbxServiceCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box gets the "EnterServiceCode" resource text as a placeholder.
            if (tbxServiceCode.Text.Trim() == "")
            {
                tbxServiceCode.Text = this.TryFindResource(@"EnterServiceCode") as string;
            }
        }

        private void tbxServiceCode_GotFocus(object sender, RoutedEventArgs e)
        {
            // The comparison uses the "EnterServiceCodeTrim" key, which differs from the key used
            // when setting the placeholder; on a match the text becomes a single space, which
            // still trims to empty.
            if (tbxServiceCode.Text.Trim() == this.TryFindResource(@"EnterServiceCodeTrim") as string)
            {
                tbxServiceCode.Text = " ";
            }
        }

        /// <summary>
        /// 服务编码点击确定保存。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Blank text and the placeholder text both count as no input.
            if (tbxServiceCode.Text.Trim() == "" || tbxServiceCode.Text.Trim() == this.TryFindResource(@"EnterServiceCodeTrim") as string)
            {
                ScpMessageBox.Show(this.TryFindResource(@"ServiceCodeNotNull") as string, System.Windows.MessageBoxImage.Hand);
                return;
            }

            IConfigFileService<ShellConfig> configSrv = new ShellConfigService();

            // 保存配置文件
            ShellConfig shellConfig = configSrv.Read();
            // The full config is read first and only ServiceCode is changed, so the other settings
            // are written back as they were.
            shellConfig.ServiceCode = tbxServiceCode.Text.Trim();
            configSrv.Write(shellConfig);
            
            // Closes without setting DialogResult, so callers learn of the change only through the
            // saved config.
            this.Close();
        }   
    }
}
