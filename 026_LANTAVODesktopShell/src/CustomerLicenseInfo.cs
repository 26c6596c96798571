/*
 * Checks the shell configuration for a service code, and if it is missing, opens the service-code
 * input window as a modal dialog. AssertServiceCodeExists reads the config and calls
 * ShowServiceCodeInputWindow only when ServiceCode is null, empty or whitespace. When an owner
 * window is given, the dialog is run through that window's Dispatcher; otherwise it is created on
 * the calling thread.
 */
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Shell.Account;
using System;
using System.Windows;
using System.Windows.Markup;

namespace LANTAVO.Desktop.Shell
{
    /// <summary>
    /// 客戶授權資訊集合
    /// </summary>
    internal class CustomerLicenseInfo
    {
        /// <summary>
        /// 取得或設定客戶代號
        /// </summary>
        public string CustomerCode
        { get; set; }

        public string ServiceCode
        { get; set; }

        /// <summary>
        /// ShellConfig.ServiceCode 為空即提示輸入
        /// </summary>
        public static void AssertServiceCodeExists(Window owner = null)
        {
            Desktop.Core.Services.File.IConfigFileService<ShellConfig> shellConfigService = new ShellConfigService();

            var shellConfig = shellConfigService.Read();

            // Whitespace-only codes count as missing, so "  " also triggers the prompt.
            if (string.IsNullOrWhiteSpace(shellConfig.ServiceCode))
            {
                CustomerLicenseInfo.ShowServiceCodeInputWindow(owner);
            }
        }


        public static void ShowServiceCodeInputWindow(Window owner = null)
        {
            var action = new Action(() =>
            {
                var serviceCodeInputWindow = new ServiceCodeInputWindow();
                serviceCodeInputWindow.ShowDialog();
            });

            if (owner != null)
            {
                // Dispatcher.Invoke runs the dialog on the owner's UI thread and returns only
                // after it closes; the owner is used only for its thread and is not set as the
                // dialog's Owner.
                owner.Dispatcher.Invoke(action);
            }
            else
            {
                // Without an owner, the window is created on the calling thread, which must be
                // able to host WPF windows.
                var serviceCodeInputWindow = new ServiceCodeInputWindow();
                serviceCodeInputWindow.ShowDialog();
            }
        }
    }
}
