/*
 * Lets the user choose between being asked every time and allowing for the rest of today, stored
 * as the RemoteAcceptDeadline date in the local shell config. On load it reads that date and
 * checks the allow option if it is today. With IsAutoSave set, each radio change is written at
 * once. Otherwise the choice is written as the host window closes with a true DialogResult, and a
 * saved date of today makes that window accept itself at once.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// VNCAutoConnectControl.xaml 的交互逻辑
    /// </summary>
    public partial class VNCAutoConnectControl : UserControl
    {
        LANTAVO.Desktop.Core.Services.Folder.IFolderService _folderSrv;
        /// <summary>
        /// Created on first use by ShellConfigSrv and then kept, so reads and writes share one
        /// instance.
        /// </summary>
        private LANTAVO.Desktop.Core.Configuration.IShellConfigService _shellConfigSrv;

        /// <summary>
        /// Defaults to false, so the choice is saved on close unless the host sets it.
        /// </summary>
        public static readonly DependencyProperty IsAutoSaveProperty = DependencyProperty.Register("IsAutoSave", typeof(Boolean), typeof(VNCAutoConnectControl), new PropertyMetadata(false));
        public static readonly DependencyProperty IsShowTipProperty = DependencyProperty.Register("IsShowTip", typeof(Boolean), typeof(VNCAutoConnectControl), new PropertyMetadata(true));

        public VNCAutoConnectControl()
        {
            InitializeComponent();
        }

        #region "--服务端--"
        private LANTAVO.Desktop.Core.Services.Folder.IFolderService FolderSrv
        {
            get
            {
                if (_folderSrv == null)
                {
                    _folderSrv = new LANTAVO.Desktop.Core.Services.Folder.FolderService();
                }

                return _folderSrv;
            }
        }

        /// <summary>
        /// 是否自动保存
        /// true:自动保存（关闭窗体即保存）
        /// false:非自动保存（按钮点击事件手动保存）
        /// </summary>
        public bool IsAutoSave
        {
            get { return (bool)GetValue(IsAutoSaveProperty); }
            set { SetValue(IsAutoSaveProperty, value); }
        }
        /// <summary>
        /// 是否显示提示语
        /// </summary>
        public bool IsShowTip
        {
            get { return (bool)GetValue(IsShowTipProperty); }
            set { SetValue(IsShowTipProperty, value); }
        }

        private LANTAVO.Desktop.Core.Configuration.IShellConfigService ShellConfigSrv
        {
            get
            {
                if (_shellConfigSrv == null)
                    _shellConfigSrv = new LANTAVO.Desktop.Core.Configuration.ShellConfigService();
                return _shellConfigSrv;
            }
        }
        #endregion

        #region 视图事件

        private void VNCAutoConnectControl_Loaded(object sender, RoutedEventArgs e)
        {
            DateTime today = DateTime.Today;

            // Shown in fixed year-month-day form whatever the user's culture.
            string todayString = today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

            txtDate.Text = todayString;

            // Hidden rather than Collapsed, so the tip keeps its space in the layout.
            txtTip.Visibility = IsShowTip ? Visibility.Visible : Visibility.Hidden;

            bool isEnable = true;

            // A missing, blank or unparseable stored date reads as DateTime.MinValue, which never
            // equals today, so the always-ask option is checked.
            if (ReadSetting() == today)
            {
                rbTodayAllow.IsChecked = true;
                isEnable = false;
            }
            else
            {
                rbAlwaysAsk.IsChecked = isEnable;
            }
             
            Window parentWindow = Window.GetWindow(this);

            // Handlers are attached only after the initial IsChecked values are set, so loading
            // does not write the setting back. The return also skips the resize below.
            if (IsAutoSave)
            {
                rbAlwaysAsk.Checked += new RoutedEventHandler(rbAlwaysAsk_Checked);
                rbTodayAllow.Checked += new RoutedEventHandler(rbTodayAllow_Checked);
                return;
            }
            else
            {
                // Writes only when no other Closing handler cancelled and the dialog ended with
                // DialogResult true; closing any other way leaves the stored date as it was. today
                // is the date captured at load, not at closing.
                parentWindow.Closing += new CancelEventHandler((ss, ee) =>
                {
                    if (!ee.Cancel)
                    {
                        if(parentWindow.DialogResult!=null&&parentWindow.DialogResult.Value)
                        {
                            if (rbTodayAllow.IsChecked != null && rbTodayAllow.IsChecked.Value)
                            {
                                WriteSetting(today);
                            }
                            else
                            {
                                WriteSetting(DateTime.MinValue);
                            }
                        }
                    }
                });

                if (!isEnable)
                {
                    // For a window shown with ShowDialog, setting DialogResult closes it, and the
                    // Closing handler above then writes today's date again.
                    parentWindow.DialogResult = true;
                }
            }

            parentWindow.SizeToContent = SizeToContent.Height;
        }

        private void rbAlwaysAsk_Checked(object sender, RoutedEventArgs e)
        {
            // Auto-save mode only: written as soon as the option is checked.
            WriteSetting(DateTime.MinValue);
        }

        private void rbTodayAllow_Checked(object sender, RoutedEventArgs e)
        {
            // Uses the date at the moment of the click.
            WriteSetting(DateTime.Today);
        }
        #endregion

        #region 方法
        /// <summary>
        /// Parses with the invariant culture. A null config, a blank value or a failed parse all
        /// give DateTime.MinValue, since TryParse sets result to MinValue on failure.
        /// </summary>
        private DateTime ReadSetting()
        {
            DateTime result = DateTime.MinValue;

            LANTAVO.Desktop.Core.Configuration.ShellConfig config = ShellConfigSrv.ReadLocal();
            string dateString = string.Empty;

            if (config != null)
            {
                if (!string.IsNullOrWhiteSpace(dateString = config.RemoteAcceptDeadline))
                {
                    DateTime.TryParse(dateString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out result);
                }
            }

            return result;
        }

        /// <summary>
        /// 写配置文件
        /// </summary>
        /// <param name="value">DateTime.Today:今天一直允许 DateTime.MinValue:每次询问</param>
        private void WriteSetting(DateTime value)
        {
            var shellConfigService = ShellConfigSrv;

            LANTAVO.Desktop.Core.Configuration.ShellConfig config = shellConfigService.ReadLocal();

            if (config != null)
            {
                // MinValue is stored as an empty string, which ReadSetting reads back as MinValue.
                // A date is stored as yyyy-MM-dd, which parses back to midnight of that day and so
                // can equal DateTime.Today.
                config.RemoteAcceptDeadline = value == DateTime.MinValue ? string.Empty : value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                shellConfigService.WriteLocal(config);
            }
        } 
        #endregion
    }

}
