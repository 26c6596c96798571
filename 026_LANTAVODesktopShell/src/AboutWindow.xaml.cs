using System;
using System.Text;
using System.Windows;

namespace LANTAVO.Desktop.Shell
{
    using LANTAVO.Desktop.Components.Core;
    using LANTAVO.Desktop.Components.Core.Control;
    using LANTAVO.Desktop.Components.Common.VersionNotes;
    using LANTAVO.Desktop.Core.Configuration;
    using LANTAVO.Common;
    using LANTAVO.Desktop.Core.Services.File;
    using LANTAVO.Desktop.Core;
    using System.Windows.Controls;
    using LANTAVO.Desktop.RestfulService.Record;
    using LANTAVO.Desktop.Core.Session;

    /// <summary>
    /// AboutWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AboutWindow : WindowBase
    {
        /// <summary>
        /// Backing field for OpenBrowser; stays null until a link is first clicked.
        /// </summary>
        private OpenBrowser _openBrowser;

        /// <summary>
        /// Lazily creates one OpenBrowser helper on first use and reuses it for every later link in
        /// this window.
        /// </summary>
        private OpenBrowser OpenBrowser
        {
            get
            {
                if (_openBrowser == null)
                    _openBrowser = new OpenBrowser();

                return _openBrowser;
            }
        }

        private IShellConfigService _shellConfigService;

        /// <summary>
        /// Set in AboutWindow_Loaded; mergeUrl reads its ConnectArea when there is no service
        /// region, so that path needs Loaded to have run first.
        /// </summary>
        private ShellConfig _config;

        /// <summary>
        /// Becomes "zh-TW" only when the region is TW and the language is zh-TW; otherwise it stays
        /// empty, and the ISO link opens the English PDF.
        /// </summary>
        private string language = "";

        #region 建構式

        public AboutWindow()
        {
            this.InitializeComponent();
        }

        #endregion 建構式

        #region WindowBase 事件

        private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            #region 取得符合多語系的Window寬度

            // Default width, kept unless a branch below widens the window to 800 for longer
            // non-Chinese labels.
            var width = 500;

            this.Width = width;

            // The "Version" resource prefix is joined with the version string; if the resource is
            // missing, the as-cast gives null and only the version shows.
            this.TextVersion.Text = (this.TryFindResource("Version") as string) + VersionHelper.GetVersion(null);

            // 根據 "ConnectArea" 切換連線區域。
            _shellConfigService = new ShellConfigService();
            _config = _shellConfigService.Read();

            // Only "CN" and "TW" change TextArea; any other non-empty area leaves the text as it
            // is in the XAML.
            if (!string.IsNullOrEmpty(_config.ConnectArea))
            {
                if (_config.ConnectArea == "CN")
                {
                    this.TextArea.Text = (this.TryFindResource("Area") as string) + this.TryFindResource("ConnectAreaItem1");
                    
                    #region "CN": 安全單連結刪除
                    // In the CN area the safety-sheet link is hidden, whatever the service region.
                    this.txtSaftySheet.Visibility = Visibility.Collapsed;
                    #endregion
                }

                if (_config.ConnectArea == "TW")
                {
                    this.TextArea.Text = (this.TryFindResource("Area") as string) + this.TryFindResource("ConnectAreaItem2");
                }
            }

            //==================================================
            // 依照不同的Country地區，取消顯示特定按鈕。
            //==================================================
            var applicationContext = ApplicationContext.Current;

            // With no context or no region, only the ISO link is hidden, and the width stays 500.
            if (applicationContext != null && applicationContext.ServiceRegion != null)
            {
                if (applicationContext.ServiceRegion == "TW")
                {
                    this.txtIso2007.Visibility = Visibility.Visible;
                    this.tbCopyright.Text = (this.TryFindResource("Copyright2_TW") as string);
                    #region 依語系調整用戶協議、隱私政策倆按鈕間距
                    if (applicationContext.Language == "zh-TW")
                    {
                        language = "zh-TW";
                        this.tbCopyright.Text = (this.TryFindResource("Copyright2") as string);
                    }
                    else if (applicationContext.Language != "zh-CN")
                    {
                        this.Width = 800;
                        // Stacking the agreement and privacy links vertically, with top margins,
                        // keeps longer translated labels from crowding each other.
                        this.sp.Orientation = System.Windows.Controls.Orientation.Vertical;
                        this.sp.Margin = new Thickness(0, 20, 0, 0);
                        this.txtPrivatePolicy.Margin = new Thickness(0, 10, 0, 0);
                    }

                    #endregion
                }
                else
                {
                    // Every region other than TW hides the ISO 27001 link.
                    this.txtIso2007.Visibility = Visibility.Collapsed;
                    this.tbCopyright.Text = (this.TryFindResource("Copyright2_CN") as string);

                    if (applicationContext.ServiceRegion == "CN" && applicationContext.Language == "zh-CN")
                    {
                        this.tbCopyright.Text = (this.TryFindResource("Copyright2") as string);
                    }

                    #region 依語系調整用戶協議、隱私政策及安全單按鈕間距
                    if (applicationContext.Language != "zh-CN" && applicationContext.Language != "zh-TW")
                    {
                        this.Width = 800;
                        this.sp.Orientation = System.Windows.Controls.Orientation.Vertical;
                        this.sp.Margin = new Thickness(0, 20, 0, 0);
                        this.txtPrivatePolicy.Margin = new Thickness(0, 10, 0, 0);
                        // Unlike the TW branch, this one also spaces the safety-sheet link, which
                        // may still be visible here.
                        this.txtSaftySheet.Margin = new Thickness(0, 10, 0, 0);
                    }
                    else
                    {
                        this.Width = width;
                    }

                    #endregion
                }
            }
            else
            {
                this.txtIso2007.Visibility = Visibility.Collapsed;
            }

            #endregion 取得符合多語系的Window寬度
        }

        #endregion WindowBase 事件

        #region 安全單連結

        /// <summary>
        /// 安全單點擊連結
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var url = ApplicationParameter.EsCloudApi_V2 + ":5080/#!/protocol";
            // The address is built from the API base plus a port and route, then its scheme is
            // rewritten from https to http before opening.
            url = url.Replace("https://", "http://");
            this.OpenUrl(url);
        }
        #endregion

        #region 隱私政策
        private void txtPrivatePolicy_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var url = ApplicationParameter.EsYgjZentelixcloud + "/policy/";

            // Adds a region code, so a base of ".../policy/" under region MY becomes
            // ".../policy/my".
            url = this.mergeUrl(url);

            var buildSupportLanguageHelper = ApplicationContext.Current;
            this.OpenUrl(url);
        }
        #endregion

        #region 用戶協議
        private void txtUserAgreement_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var url = ApplicationParameter.EsYgjZentelixcloud + "/policy/user/";

            url = this.mergeUrl(url);

            var buildSupportLanguageHelper = ApplicationContext.Current;

            this.OpenUrl(url);
        }
        #endregion

        #region ISO27001

        private void txtIso2007_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var url = ApplicationParameter.TinyAppServiceApi + "/tools/ISO27001/";

            // The choice depends on the language field set during Loaded, not on the current
            // context language.
            if (this.language == "zh-TW")
            {
                url += "IAS_27001-2022_TW_CHT.pdf";
            }
            else
            {
                url += "IAS_27001-2022_TW_ENG.pdf";
            }
            this.OpenUrl(url);
        }
        #endregion

        /// <summary>
        /// Appends a lowercase region code to url. The ApplicationContext region takes precedence,
        /// and an unknown region such as "JP" falls back to "cn". Without a region, the configured
        /// ConnectArea decides, and an empty area also falls back to "cn".
        /// </summary>
        private string mergeUrl(string url)
        {
            var applicationContext = ApplicationContext.Current;

            if (applicationContext != null && applicationContext.ServiceRegion != null)
            {
                switch (applicationContext.ServiceRegion)
                {
                    case "CN":
                        url += "cn";
                        break;
                    case "TW":
                        url += "tw";
                        break;
                    case "MY":
                        url += "my";
                        break;
                    case "TH":
                        url += "th";
                        break;
                    case "VN":
                        url += "vn";
                        break;
                    default:
                        url += "cn";
                        break;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(_config.ConnectArea))
                {
                    if (_config.ConnectArea == "CN")
                    {
                        url += "cn";
                    }
                    // A non-empty ConnectArea other than CN or TW appends nothing, leaving the URL
                    // without a suffix.
                    if (_config.ConnectArea == "TW")
                    {
                        url += "tw";
                    }
                }
                else
                {
                    url += "cn";
                }
            }

            return url;
        }


        /// <summary>
        /// 開啟網址
        /// </summary>
        /// <param name="url">網址</param>
        private void OpenUrl(string url)
        {
            // OpenLinkByBrowser fills UrlName through the out parameter, and only the failure
            // message uses it.
            string UrlName = "";

            if (!OpenBrowser.OpenLinkByBrowser(url, out UrlName))
            {
                // The message is built as resource fragment 1, then UrlName, then fragment 2, and
                // it appears only when the browser launch reports failure.
                var msgTemplate = new StringBuilder(this.TryFindResource("NotInstallSupportBorwser1") as string);               
                msgTemplate.Append(UrlName);
                msgTemplate.Append(this.TryFindResource("NotInstallSupportBorwser2") as string);

                ScpMessageBox.Show(msgTemplate.ToString(), MessageBoxImage.Information);
            }
        }


        #region 版本說明

        private void txtVersionNotes_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The click is logged under the current session's user before the notes dialog opens,
            // so UserSession.Current must be set.
            RecordLogWriteHelper.AddOperationLogV2("Click SCP View VersionNotes", "VersionNotes_Scp", "Click View VersionNotes", "SCP_About", UserSession.Current.UserId);
            VersionNotesWindow versionNotesWindow = new VersionNotesWindow(true);
            // ShowDialog blocks until the notes window is closed.
            versionNotesWindow.ShowDialog();
        }

        #endregion
    }
}
