using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using LANTAVO.Desktop.Components.Core;
using System.IO;
using Zentelix.Mars.AutoUpdate;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Components.Common.VersionNotes;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Client.IM
{
    /// <summary>
    /// AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : WindowBase
    {
        private LANTAVO.Desktop.Core.Configuration.IShellConfigService _shellConfigService;
        private LANTAVO.Desktop.Core.Configuration.ShellConfig _config;
        public AboutWindow()
        {
            InitializeComponent();
        }
        #region 私有方法
        private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.SubTitle = "";
            // Path.Combine with one argument returns it unchanged, so this tests the relative name
            // against the current working directory.
            if (File.Exists(System.IO.Path.Combine("VersionManifest.xml")))
            {//避免在设计器显示报错。
                var versionManifest = AutoUpdateUtils.Deserialize<VersionManifest>(File.ReadAllText("VersionManifest.xml"));
                // TryFindResource returns null for a missing key, and string concatenation treats
                // null as empty, so the label then shows only the version.
                this.TextVersion.Text = (this.TryFindResource("Version") as string) + versionManifest.LastVersion;
            }
            else
            {
                this.TextVersion.Text = (this.TryFindResource("Version") as string) + "V3.0";
            }
            this._shellConfigService = new ShellConfigService();
            this._config = this._shellConfigService.Read();
            // Only "CN" and "TW" set the area text; any other non-empty value leaves TextArea as
            // the XAML defines it.
            if (!string.IsNullOrEmpty(this._config.ConnectArea))
            {
                if (this._config.ConnectArea == "CN")
                {
                    // The second resource is concatenated as an object, so its ToString result is
                    // appended.
                    this.TextArea.Text = (this.TryFindResource("Area") as string) + this.TryFindResource("ConnectAreaItem1");
                }
                if (this._config.ConnectArea == "TW")
                {
                    this.TextArea.Text = (this.TryFindResource("Area") as string) + this.TryFindResource("ConnectAreaItem2");
                }
            }
            ApplicationContext applicationContext = ApplicationContext.Current;
            if (applicationContext != null && applicationContext.ServiceRegion != null)
            {
                if (applicationContext.ServiceRegion == "TW")
                {
                    this.tbCopyright.Text = this.TryFindResource("Copyright2_TW") as string;
                    if (applicationContext.Language == "zh-TW")
                    {
                        this.tbCopyright.Text = this.TryFindResource("Copyright2") as string;
                    }
                    else
                    {
                        if (applicationContext.Language != "zh-CN")
                        {
                            this.Width = 800.0;
                        }
                    }
                }
                else
                {
                    this.tbCopyright.Text = this.TryFindResource("Copyright2_CN") as string;
                    if (applicationContext.ServiceRegion == "CN" && applicationContext.Language == "zh-CN")
                    {
                        this.tbCopyright.Text = this.TryFindResource("Copyright2") as string;
                    }
                }
            }
        }
        #endregion
        private void txtVersionNotes_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The click is logged under the current session's user id before the notes window
            // opens.
            RecordLogWriteHelper.AddOperationLogV2("Click SIM View VersionNotes", "VersionNotes_Sim_O", "Click View VersionNotes", "SIM_About", UserSession.Current.UserId, true, true);
            VersionNotesWindow versionNotes = new VersionNotesWindow(false);
            // ShowDialog blocks until the notes window closes.
            versionNotes.ShowDialog();
        }
    }
}
