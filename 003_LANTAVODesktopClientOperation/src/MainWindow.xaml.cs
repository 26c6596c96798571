/*
 * Drives a two-page version check inside detectionCtrl's frame: a start page where modules are
 * chosen, and a checking page that runs the check and reports progress. A check is started from
 * the start page in three ways: by the page's own event or the left header button, both using the
 * selected modules, or by the right header button, using all modules. Each way stores the list in
 * _modules, marks the control as started and navigates to the checking page. Each navigation to
 * the checking page subscribes to its progress event and then passes _modules to CheckERPPatch, so
 * _modules must be set before that navigation. On the checking page, the left button submits the
 * update request once the check has completed, and the right button cancels the check while it is
 * still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using LANTAVO.Common;
using LANTAVO.Common.Command;
using System.Windows.Threading;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;


namespace LANTAVO.Desktop.Client.Operation
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        /// <summary>
        /// Modules handed to the checking page; replaced on each start and read when the checking
        /// page is navigated to.
        /// </summary>
        private List<string> _modules = new List<string>();

        public MainWindow()
        {
            InitializeComponent();
            // Loads resource strings for the session's language across these five assemblies, so
            // the TryFindResource calls in this window can resolve.
            LoadLanguageHelper.TryLoadCurrentLanguage(LANTAVO.Desktop.Core.Session.UserSession.Current.Language, new string[]
            {
                "LANTAVO.Desktop.RestfulService", 
                "LANTAVO.Desktop.WPF.Utility",  
                "LANTAVO.Desktop.Core",  
                "LANTAVO.Desktop.Components.Core",  
                "LANTAVO.Desktop.Client.Operation",  
            });
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Publishes this window as App.MainWindow, the owner used by the App's
            // unhandled-exception dialogs.
            App.MainWindow = this;
        }

        private void WindowBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
            InitNavigationFrame();

            // The header title and the two button labels come from the loaded language resources.
            detectionCtrl.HeaderTitle = TryFindResource("Msg") as string;
            detectionCtrl.HeaderButton_01 = TryFindResource("Start") as string;
            detectionCtrl.HeaderButton_02 = TryFindResource("All") as string;

            base.OnInitialized(e);
        }

        #region 导航栏管理
        /// <summary>
        /// 导航栏初始化赋值
        /// </summary>
        private void InitNavigationFrame()
        {
            // The handler is attached before NavPageSource is set, so it is in place for the first
            // navigation to the start page.
            detectionCtrl.FrameNavigatedEvent += new EventHandler<NavigationEventArgs>(DetectionCtrl_FrameNavigatedEvent);
            detectionCtrl.NavPages = new System.Collections.Generic.List<string>()
            {
                "LANTAVO.Desktop.Client.Operation;component/Detection/VersionCheckStartPage.xaml",
                "LANTAVO.Desktop.Client.Operation;component/Detection/VersionCheckingPage.xaml",
            };
            detectionCtrl.NavPageSource = new Uri("pack://application:,,,/LANTAVO.Desktop.Client.Operation;component/Detection/VersionCheckStartPage.xaml", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// 导航栏跳转事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DetectionCtrl_FrameNavigatedEvent(object sender, NavigationEventArgs e)
        {
            // Hides the no-update notice on every navigation, whichever page is shown.
            txtNoUpdate.Visibility = Visibility.Hidden;
            if (e.Content is VersionCheckStartPage)
            {
                VersionCheckStartPage frame = e.Content as VersionCheckStartPage;
                // Subscribed each time the start page is navigated to; starting a check this way
                // follows the same steps as the left header button.
                frame.ERPPatchCheckStarted += (o, ex) =>
                {
                    //检测ERP版本号控件started并触发
                    
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        txtNoUpdate.Visibility = Visibility.Hidden;
                    }));

                    // With no module selected, the user is told so and the check does not start.
                    if (frame.ModuleSelectedList.Count <= 0)
                    {
                        ScpMessageBox.Show(this, TryFindResource("ModuleSelected") as string, MessageBoxImage.Information);
                        return;                        
                    }


                    _modules.Clear();
                    _modules = frame.ModuleSelectedList;

                    // Puts the control into its started state and shows the localized start
                    // message before navigating.
                    detectionCtrl.CheckStated();
                    detectionCtrl.ProgressMsg = TryFindResource("CheckStated") as string;

                    detectionCtrl.DetectionFram.Navigate(new Uri("pack://application:,,,/LANTAVO.Desktop.Client.Operation;component/Detection/VersionCheckingPage.xaml", UriKind.RelativeOrAbsolute));
                };
            }
            else if (e.Content is VersionCheckingPage)
            {
                VersionCheckingPage page = e.Content as VersionCheckingPage;
                // Each progress report sets the message colour (red on error, white otherwise),
                // its text and the percent; cancel or completion then switches the control's
                // state.
                page.ERPPatchChecking += new EventHandler<CheckingEventArgs>((o, ce) =>
                    {
                        //ERP版本控件检测正在运行            
                        
                        if (ce.HasError)
                        {
                            detectionCtrl.ProgressMsgForeground = Brushes.Red;
                        }
                        else
                        {
                            detectionCtrl.ProgressMsgForeground = Brushes.White;
                        }
                        detectionCtrl.ProgressMsg = ce.Message;
                        detectionCtrl.ProgressPercent = ce.Percent;
                        // Canceled is checked before Compeleted, so a report carrying both flags
                        // is handled as a cancel.
                        if (ce.Canceled)
                        {
                            detectionCtrl.CheckCancel();
                        }
                        else if (ce.Compeleted)
                        {
                            detectionCtrl.CheckCompeleted();
                            int res = 0;
                            // CheckResult is parsed as a count, and null or non-numeric text gives
                            // 0. For example, "3" collapses the notice, while "0" or "abc" shows
                            // txtNoUpdate.
                            res = int.TryParse(ce.CheckResult, out res) == true ? res : 0;
                            this.Dispatcher.Invoke(new Action(() => txtNoUpdate.Visibility = res <= 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed));
                        }
                    });

                // The progress handler is attached first, so reports raised during this call
                // already reach it.
                page.CheckERPPatch(_modules);
            }
        }
        #endregion

        /// <summary>
        /// 左边按钮事件 开始 下一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void detectionCtrl_HeaderButton_01_Clicked(object sender, EventArgs e)
        {
            txtNoUpdate.Visibility = Visibility.Hidden;

            // On the start page, this button starts a check with the selected modules.
            if (detectionCtrl.DetectionFram.Content is VersionCheckStartPage)
            {
                VersionCheckStartPage frame = detectionCtrl.DetectionFram.Content as VersionCheckStartPage;

                if (frame.ModuleSelectedList.Count <= 0)
                {
                    ScpMessageBox.Show(this, TryFindResource("ModuleSelected") as string, MessageBoxImage.Information);
                    return;
                }


                _modules.Clear();
                _modules = frame.ModuleSelectedList;

                detectionCtrl.CheckStated();
                detectionCtrl.ProgressMsg = TryFindResource("CheckStated") as string;

                detectionCtrl.DetectionFram.Navigate(new Uri("pack://application:,,,/LANTAVO.Desktop.Client.Operation;component/Detection/VersionCheckingPage.xaml", UriKind.RelativeOrAbsolute));
            }
            else if (detectionCtrl.DetectionFram.Content is VersionCheckingPage && detectionCtrl.DetectionStatus == DetectionStatus.Compeleted)
            {
                VersionCheckingPage page = detectionCtrl.DetectionFram.Content as VersionCheckingPage;
                page.SubmitSelectedUpdateRequest();
            }
        }

        /// <summary>
        /// 右边按钮事件 全部 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void detectionCtrl_HeaderButton_02_Clicked(object sender, EventArgs e)
        {
            txtNoUpdate.Visibility = Visibility.Hidden;

            // Unlike the left button, this path takes every module and does not check for an empty
            // list.
            if (detectionCtrl.DetectionFram.Content is VersionCheckStartPage)
            {
            
                VersionCheckStartPage frame = detectionCtrl.DetectionFram.Content as VersionCheckStartPage;//全部


                _modules.Clear();
                _modules = frame.ModuleAllList ;

                detectionCtrl.CheckStated();
                detectionCtrl.ProgressMsg = TryFindResource("CheckStated") as string;

                detectionCtrl.DetectionFram.Navigate(new Uri("pack://application:,,,/LANTAVO.Desktop.Client.Operation;component/Detection/VersionCheckingPage.xaml", UriKind.RelativeOrAbsolute));
            }
            else if (detectionCtrl.DetectionFram.Content is VersionCheckingPage && detectionCtrl.DetectionStatus == DetectionStatus.Checking)
            {
                VersionCheckingPage page = detectionCtrl.DetectionFram.Content as VersionCheckingPage;
                page.CancelCheck();
            }

        }
    }
}
