/*
 * Runs a three-page install wizard of settings, then download, then completion. All three pages
 * are stacked in one grid and only the current one is visible. Each page is created lazily by a
 * property that also wires its events, and those events drive the flow: they either call
 * GoToNextPage or set DialogResult and close the window. _currentCtrl holds the visible page and
 * is the only state GoToNextPage uses to choose the next step. On load, the settings page is
 * skipped when the local item is already marked configured and its config file exists on disk.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Integration;
using LANTAVO.Desktop.RestfulService.Record;

namespace LANTAVO.Desktop.Components.Core
{
    public partial class EsclientInstallWindow : WindowBase
    {
        /// <summary>
        /// Holds the install request. The settings page is built from it, and its
        /// MachineRoleInfoList is what the settings handlers save to the config.
        /// </summary>
        private InstallInfo _installInfo;

        /// <summary>
        /// 日志类别名称
        /// </summary>
        private const string LOG_NAME = "EsclientInstallWindow";

        /// <summary>
        /// 当前控件
        /// </summary>
        private UserControl _currentCtrl = null;

        /// <summary>
        /// _installPage_Complete
        /// </summary>
        private InstallPage_Complete _installPage_Complete = null;

        /// <summary>
        /// _installPage_Advertise
        /// </summary>
        private InstallPage_Advertise _installPage_Advertise = null;

        /// <summary>
        /// _installPage_Setting
        /// </summary>
        private InstallPage_Setting _installPage_Setting = null;

        /// <summary>
        /// ES Client路径
        /// </summary>
        private string _esClientPath;

        /// <summary>
        /// 安装信息
        /// </summary>
        public DetectInstallItem LocalInstallInfo { get; private set; }

        /// <summary>
        /// Gets the _installPage_Complete.
        /// </summary>
        /// <value>The _installPage_Complete.</value>
        private InstallPage_Complete InstallPage_Complete
        {
            // The completion page's ConfirmSuccess is the final step of the wizard: it logs,
            // returns true from ShowDialog and closes the window.
            get
            {
                if (null == _installPage_Complete)
                {
                    this._installPage_Complete = new InstallPage_Complete();
                    // The handler is attached only once, when the page is created, so it cannot
                    // fire twice per click.
                    this._installPage_Complete.ConfirmSuccess += (s, e) =>
                    {
                        this.writeLog("EsClient Auto Install Completed ");
                        this.DialogResult = true;
                        Close();
                    };
                }
                return _installPage_Complete;
            }
        }

        /// <summary>
        /// Gets the _installPage_Advertise.
        /// </summary>
        /// <value>The _installPage_Advertise.</value>
        private InstallPage_Advertise InstallPage_Advertise
        {
            get
            {
                if (null == _installPage_Advertise)
                {
                    this._installPage_Advertise = new InstallPage_Advertise();
                    // A successful download moves the wizard on to the completion page. A failed
                    // download ends the dialog with false.
                    this._installPage_Advertise.InstallSuccess += (s, e) => 
                    {
                        this.writeLog("EsClient Auto Download Success ");
                        this.GoToNextPage();
                    };
                    this._installPage_Advertise.InstallFail += (s, e) => 
                    {
                        this.writeLog("EsClient Auto Download Fail ");
                        this.DialogResult = false;
                        Close();
                    };
                }
                return this._installPage_Advertise;
            }
        }

        /// <summary>
        /// Gets the _installPage_Setting.
        /// </summary>
        /// <value>The _installPage_Setting.</value>
        private InstallPage_Setting InstallPage_Setting
        {
            get
            {
                if (null == this._installPage_Setting)
                {
                    // The page receives the same InstallInfo object whose role list is saved
                    // below.
                    this._installPage_Setting = new InstallPage_Setting(this._installInfo);
                    this._installPage_Setting.ConfirmSuccess += (s, e) =>
                    {
                        UserSession session = UserSession.Current;
                        var esClientPath = this.EsClientPath;
                        string warningMessage;

                        // If validation fails, the page's warning is shown and the wizard stays on
                        // the settings page without saving anything.
                        if(!this._installPage_Setting.ValidateAndSetting(out warningMessage))
                        {
                            this.writeLog("EsClient Auto Setting Confirm Validate Fail-" + warningMessage);
                            ScpMessageBox.Show(warningMessage, MessageBoxImage.Hand);
                            return;
                        }
                        // Confirm saves with the last argument true. Only a successful save marks
                        // LocalInstallInfo as configured. A failed save shows an error and stays
                        // on the page.
                        if (EsClientConfigHelper.SaveEsClientConfig(esClientPath, session.ServiceCode, this._installInfo.MachineRoleInfoList, null, session.Language, "", true))
                        {
                            this.writeLog("EsClient Auto Setting Confirm SaveConfigured Success");
                            this.LocalInstallInfo.IsConfigured = true;
                        }
                        else
                        {
                            this.writeLog("EsClient Auto Setting Confirm SaveConfigured Error");
                            ScpMessageBox.Show(TryFindResource("install_Msg2") as string, MessageBoxImage.Hand);
                            return;
                        }

                        this.GoToNextPage();
                    };

                    // The field is already assigned at this point, so the property returns the
                    // same page and does not create a second one.
                    this.InstallPage_Setting.Ignore += (s, e) =>
                    {
                        UserSession session = UserSession.Current;
                        var esClientPath = this.EsClientPath;
                        // Ignore passes null to SetMachineInfoProductCode before saving with the
                        // last argument false. IsConfigured is left unchanged on this path.
                        this.InstallPage_Setting.SetMachineInfoProductCode(this._installInfo, null);
                        this.writeLog("EsClient Auto Setting Ignore");
                        if (EsClientConfigHelper.SaveEsClientConfig(esClientPath, session.ServiceCode, this._installInfo.MachineRoleInfoList,null,session.Language,"",false) == false)
                        {
                            this.writeLog("EsClient Auto Setting Ignore SaveConfigured Error");
                            ScpMessageBox.Show(TryFindResource("install_Msg2") as string, MessageBoxImage.Hand);
                            return;
                        }
                        this.GoToNextPage();
                    }; ;
                }
                return this._installPage_Setting;
            }
        }

        /// <summary>
        /// Gets the EsClient path.
        /// </summary>
        private string EsClientPath
        {
            get
            {
                // The path is computed once and cached. A null, empty or whitespace value triggers
                // the computation.
                if (string.IsNullOrWhiteSpace(this._esClientPath))
                {
                    // The folder sits beside the startup directory: a startup path of C:\App\bin
                    // gives the fixed subfolder under C:\App.
                    var appDirectory = new DirectoryInfo(System.Windows.Forms.Application.StartupPath).Parent;
                    this._esClientPath = Path.Combine(appDirectory.FullName, "EsClient");
                }
                return this._esClientPath;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EsclientInstallWindow" /> class.
        /// </summary>
        /// <param name="installInfo">The install information.</param>
        /// <param name="localInstallInfo">The local installation information.</param>
        /// <param name="owner">The owner.</param>
        /// <exception cref="System.ArgumentNullException">
        /// installInfo
        /// or
        /// localInstallInfo
        /// </exception>
        public EsclientInstallWindow(InstallInfo installInfo, DetectInstallItem localInstallInfo, Window owner)
        {
            // Both arguments are checked before InitializeComponent, so a bad call throws before
            // the window is built.
            if (null == installInfo) { throw new ArgumentNullException("installInfo"); }
            if (null == localInstallInfo) { throw new ArgumentNullException("localInstallInfo"); }
            this.InitializeComponent();
            if (owner != null)
            {
                this.Owner = owner;
            }

            this.LocalInstallInfo = localInstallInfo;
            // _installInfo must be assigned before InitCtrl, because the settings page getter
            // passes it to the page's constructor.
            this._installInfo = installInfo;
            this.InitCtrl();
        }

        /// <summary>
        /// Inits the control.
        /// </summary>
        private void InitCtrl()
        {
            // Reading each property here also wires that page's event handlers. Only the settings
            // page starts out visible.
            var pages = this.gridMain.Children;

            UserControl settingPage = this.InstallPage_Setting;
            pages.Add(settingPage);

            UserControl advertisePage = this.InstallPage_Advertise;
            advertisePage.Visibility = Visibility.Collapsed;
            pages.Add(advertisePage);

            UserControl completePage = this.InstallPage_Complete;
            completePage.Visibility = Visibility.Collapsed;
            pages.Add(completePage);

            // GoToNextPage relies on _currentCtrl starting at the settings page.
            this._currentCtrl = settingPage;
        }

        /// <summary>
        /// 窗口载入时事件。判断磁盘中是否存在配置文件
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // When the item is already configured and its config file exists, the wizard jumps
            // straight to the download page and the download starts. Otherwise the settings page's
            // CheckAndPassStep decides what happens.
            if (this.LocalInstallInfo.IsConfigured && EsClientConfigHelper.CheckConfigExist(this.EsClientPath))
            {
                //若识别为已配置且配置文件存在。则直接跳过用户设定页进入下一步
                this.GoToNextPage();
                return;
            }

            // 设定页检测与跳过设定页
            this.InstallPage_Setting.CheckAndPassStep();
        }

        /// <summary>
        /// Goes to next page.
        /// </summary>
        private void GoToNextPage()
        {
            // Chooses the next step from the type of the visible page: settings leads to download
            // and starts it, and download leads to completion. On the completion page nothing
            // happens.
            UserControl currentPage = this._currentCtrl;
            if (currentPage is InstallPage_Setting)
            {
                UserControl nextPage = this.InstallPage_Advertise;
                this.GoToNextPageCore(currentPage, nextPage);

                // Invoking an empty delegate at Background priority lets pending higher-priority
                // dispatcher work, such as layout and rendering, finish first. This makes the
                // download page appear before DownloadEsclient runs.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate { });
                (nextPage as InstallPage_Advertise).DownloadEsclient();
            }
            else if (currentPage is InstallPage_Advertise)
            {
                // The field is used directly. InitCtrl has already created the completion page, so
                // it is not null here.
                this.GoToNextPageCore(currentPage, _installPage_Complete);
            }
        }

        /// <summary>
        /// Goes to next page.
        /// </summary>
        /// <param name="currentPage">The current page.</param>
        /// <param name="nextPage">The next page.</param>
        private void GoToNextPageCore(UserControl currentPage, UserControl nextPage)
        {
            // Pages are only hidden or shown and never leave the grid, so each one keeps its
            // state.
            currentPage.Visibility = Visibility.Collapsed;
            nextPage.Visibility = Visibility.Visible;
            this._currentCtrl = nextPage;
        }

        //--埋点--
        private void writeLog(string content)
        {
            // Uses the same "code-content" prefix and category scheme as the other install
            // windows.
            content = LANTAVO.Desktop.Core.ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode + "-" + content;
            RestfulService.Record.RecordLogWriteHelper.AddOperationLog(
                content,
                "EsClient Auto Install Result",
                LOG_NAME,
                null,
                true);
        }
    }
}
