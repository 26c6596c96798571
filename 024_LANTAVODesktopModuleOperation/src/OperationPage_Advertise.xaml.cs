/*
 * Shows a WPF advertisement page whose transition container moves between panels, with three
 * indicator images showing which panel is current. It also has a button that opens an external web
 * address carrying the session's token, account and service code, and an install button that only
 * logs and raises an event. The constructor copies session values into fields once, so later
 * session changes don't reach this page. Indicator clicks and completed transitions both end in
 * SetImageCheckedState, which matches indicators by Name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.Integration;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Module.Operation
{
    /// <summary>
    /// OperationPage_Advertise.xaml 的互動邏輯
    /// </summary>
    public partial class OperationPage_Advertise : Page
    {
        private const string SHARED_FOLDER_NAME = "Shared";

        /// <summary>
        /// 操作日誌名稱
        /// </summary>
        private const string LOG_NAME = "OperationPage";

        #region property
        /// <summary>
        /// Backing fields for the lazily created services below; a null field only means the
        /// service hasn't been read yet.
        /// </summary>
        ISubProcessService _subProcessSrv;
        List<string> _roles;
        public event EventHandler ITInstall;

        /// <summary>
        /// Fetched from SubProcessService.Instance on first read and cached afterwards.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }

        IDetectInstallConfigService _detectInstallConfigSrv;

        /// <summary>
        /// Created on first read and reused; in the code here it is read once, from the constructor
        /// through CheckQuickInstallButtonVisible.
        /// </summary>
        private IDetectInstallConfigService DetectInstallConfigSrv
        {
            get
            {
                if (_detectInstallConfigSrv == null)
                {
                    _detectInstallConfigSrv = new DetectInstallConfigService();
                }
                return _detectInstallConfigSrv;
            }
        }
        #endregion
        private static readonly object writeLock = new object();

        /// <summary>
        /// Start as empty strings; the constructor overwrites them with whatever the current
        /// context holds.
        /// </summary>
        private string _serviceCode = "";
        private string _userId = "";
        private string _accessToken = "";
        private string _userName = "";
        private string _product = "";
        private string _account = "";
        private string _custmoteraccessToken = "";
        /// <summary>
        /// If UserBasicInfo is null, _userName stays "" and _roles stays null. _product is set only
        /// when both CustomerBasicInfo and its ProductInfo exist.
        /// </summary>
        public OperationPage_Advertise()
        {
            InitializeComponent();

            _userId = ApplicationContext.Current.UserId;
            _accessToken = ApplicationContext.Current.AccessToken;
            _serviceCode = UserSession.Current.ServiceCode;
            _account = UserSession.Current.UserName;

            if (ApplicationContext.Current.UserBasicInfo != null)
            {
                _userName = ApplicationContext.Current.UserBasicInfo.NickName;
                _roles = ApplicationContext.Current.UserBasicInfo.Roles;
            }
            if (ApplicationContext.Current.CustomerBasicInfo != null && ApplicationContext.Current.CustomerBasicInfo.ProductInfo != null)
            {
                _product = ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode;
            }

            // After each transition, the indicator whose Name equals the incoming child's Tag is
            // highlighted. A Tag that matches no indicator leaves all three unchecked.
            _transContainer.TransitionCompleted += delegate(object e, EventArgs i)
            {
                if (_transContainer.NextChild != null)
                {
                    SetImageCheckedState(_transContainer.NextChild.Tag.ToString());
                }
            };

            // Visibility is decided only here, so logging in or changing the install config later
            // doesn't show the button again.
            if (!CheckQuickInstallButtonVisible())
            {
                this.btnInstall.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true only when logged in and the EsClient entry in the detect-install config has
        /// status Matched; a missing entry hides the button.
        /// </summary>
        private bool CheckQuickInstallButtonVisible()
        {
            if (!ApplicationContext.Current.IsLogin)
            {
                return false;
            }
            // The config is read fresh on each call. Items are matched by ordinal, case-sensitive
            // comparison of ProgramType with the enum's name, and the status is compared in its
            // string form.
            DetectInstallConfig detectInstallConfig = this.DetectInstallConfigSrv.Read();
            string progrmTypeKey = InstallProgramType.EsClient.ToString();
            DetectInstallItem item = detectInstallConfig.DetectInstallItems.FirstOrDefault(x => progrmTypeKey.Equals(x.ProgramType));
            if (item == null)
            {
                return false;
            }
            return item.InstallDetectStatus == InstallDetectStatus.Matched.ToString();
        }

        private void imgoo01_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image image = sender as Image;
            if (_transContainer == null || image == null)
            {
                return;
            }

            // The clicked image is highlighted at once. TransitionCompleted highlights again by
            // the child's Tag once the transition finishes.
            SetImageCheckedState(image.Name);

            // The image's Tag names the transition, and the name of the container's current next
            // child ("" if none) is passed with it.
            string transitionName = image.Tag.ToString();
            string name = _transContainer.NextChild == null ? "" : _transContainer.NextChild.Name;
            _transContainer.ApplyTransition(name, transitionName);
        }

        /// <summary>
        /// Each image is set checked only if its Name equals checkedName. For example, "imgoo02"
        /// checks image 2 and unchecks 1 and 3. TryFindResource gives null for a missing key, which
        /// leaves Source null.
        /// </summary>
        private void SetImageCheckedState(string checkedName)
        {
            this.imgoo01.Source = this.imgoo01.Name == checkedName ?
                this.TryFindResource("ImageChecked") as ImageSource : this.TryFindResource("ImageUnChecked") as ImageSource;
            this.imgoo02.Source = this.imgoo02.Name == checkedName ?
                this.TryFindResource("ImageChecked") as ImageSource : this.TryFindResource("ImageUnChecked") as ImageSource;
            this.imgoo03.Source = this.imgoo03.Name == checkedName ?
                this.TryFindResource("ImageChecked") as ImageSource : this.TryFindResource("ImageUnChecked") as ImageSource;
        }

        private void SwitchImage(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            StringBuilder s = new StringBuilder(ApplicationParameter.ITOperationURL);
            // An empty or whitespace message lets the link open. Any other text is shown as a
            // warning and nothing is launched or logged.
            string message = ApplicationContext.Current.CheckCustomerState(false);
            if (string.IsNullOrWhiteSpace(message))
            {
                // Gives ITOperationURL + "/#/redirect?token=…&eserviceUserName=…&serviceCode=…"
                // built from the values captured in the constructor.
                s.Append("/#/redirect?token=");
                s.Append(_accessToken);
                s.Append("&eserviceUserName=");
                s.Append(_account);
                s.Append("&serviceCode=");
                s.Append(_serviceCode);
            }
            else
            {
                ScpMessageBox.Show(message, MessageBoxImage.Exclamation);
                return;
            }
            string logMessage = "ZentelixCloud ITOperation From WFERP " + ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode;
            // The operation log is written only after Process.Start returns, so a failed launch
            // records nothing.
            Process.Start(s.ToString());
            RecordLogWriteHelper.AddOperationLog(logMessage, OperateType.ItmsClick.ToString(), LOG_NAME, null, true);
        }

        private void btnInstall_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // Only logs and raises ITInstall. Any install work is left to subscribers, and with
            // none attached, the click just writes the log.
            RecordLogWriteHelper.AddOperationLog(ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode 
                + "-EsClient Auto Adv ITInstall ", "EsClient Auto Install Result", LOG_NAME);
            ITInstall?.Invoke(this, EventArgs.Empty);
        }
    }

}
