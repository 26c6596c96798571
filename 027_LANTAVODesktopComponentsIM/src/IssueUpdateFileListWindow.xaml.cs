/*
 * Shows the update files recorded for one issue in a data grid and lets the user act on each row.
 * The constructor sets customer mode when no IssueInfo is passed and service mode otherwise. It
 * starts an asynchronous fetch of the file list, adjusts the title and columns for the mode, and
 * in customer mode reports the list as read. Row buttons open the detail window, open the
 * invalidation window and then reload the list, or start the external viewer through
 * ServiceCloudAdapter and save a failure log if it cannot start. Two converters decide which row
 * controls are visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.RestfulService.Issue;
using RestSharp;
using LANTAVO.Desktop.Integration;
using Window = System.Windows.Window;
using MessageBox = LANTAVO.Desktop.Components.Core.Control.ScpMessageBox;
using System.IO;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// IssueUpdateFileListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IssueUpdateFileListWindow : WindowBase
    {
        private const string LOG_NAME = "IssueUpdateFileListWindow";
        private const string SHELL_EXE = "LANTAVO.Desktop.Shell.exe";
        private const string ISSUE_VIEWER_EXE = "LANTAVO.Desktop.Client.IssueView.exe";
        private const string INTEGRATE_FOLDER_NAME = "integrate";
        private const string SERVICECLOUDADAPTER_EXE = "ServiceCloudAdapter.exe";
        /// <summary>
        /// Null in customer mode; _isClient is derived from whether this is null.
        /// </summary>
        private IssueInfo _issueInfo = null;
        /// <summary>
        /// Preferred source for the CRM id, status and issue id; customer mode and
        /// OpenServiceCloudAdapter both read it.
        /// </summary>
        private Issue _issue = null;
        private bool _isClient = false; // 是否为客户 true:客户 false:服务
        private string _userId = "";
        private string _accessToken = "";
        private string _crmId = "";
        /// <summary>
        /// Copied onto every fetched row as its issueStatus.
        /// </summary>
        private string _issueStatus = "";
        private string _issueId = "";
        private IIssueService _issueService = null;

        public IssueUpdateFileListWindow()
        {
            InitializeComponent();
            _issueService = new IssueService();
        }

        /// <summary>
        /// Precondition: issueInfo and issue must not both be null, and in customer mode (issueInfo
        /// null) issue must be set, because InitialView and ClientRead read it. The fetch only
        /// sends a request, and the rows arrive later through UpdateSystemFileResponseHandler.
        /// </summary>
        public IssueUpdateFileListWindow(IssueInfo issueInfo, Issue issue, string accessToken, string userId)
            :this()
        {
            _issueInfo = issueInfo;
            _issue = issue;
            _isClient = _issueInfo == null;
            _crmId = _issue == null ? _issueInfo.CrmId : _issue.crmId;
            _issueStatus = _issue == null ? _issueInfo.State.ToString() : _issue.issueStatus;
            _accessToken = accessToken;
            _userId = userId;
            // When issue is set, _issueId is issue.issueId as text, and the same value is passed
            // to the first fetch below; otherwise both come from issueInfo.IssueId.
            _issueId = _issue == null ? _issueInfo.IssueId.ToString() : _issue.issueId.ToString();
            GetSystemUpdateInfo(_issue == null ? _issueInfo.IssueId.ToString() : _issue.issueId.ToString());
            InitialView();
            ClientRead(); // 标记为已读
        }

        /// <summary>
        /// 获取系统底层明细表信息
        /// </summary>
        /// <param name="issueId">problemid</param>
        private void GetSystemUpdateInfo(string issueId)
        {
            // Clears the grid first, so that if the new response fails or has no matching rows,
            // the old list does not stay on screen.
            dgIssueUpdateFile.ItemsSource = null;
            new AsyncRequestExecuter<IssueSelfUpdateSystemFileBaseResponse>()
                .ConfigureRequest(_issueService.GetIssueUpdateFileInfo(issueId, _accessToken, _isClient))
                .UseResponseHander(UpdateSystemFileResponseHandler)
                .Error(UpdateSystemFileRequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// 加载
        /// </summary>
        public void ReloadSystemUpdateInfo()
        {
            // Public entry for refreshing the list with the issue id fixed at construction.
            GetSystemUpdateInfo(_issueId);
        }

        /// <summary>
        /// 显示系统底层明细表信息
        /// </summary>
        /// <param name="response"></param>
        private void UpdateSystemFileResponseHandler(IssueSelfUpdateSystemFileBaseResponse response)
        {
            // A status of 200 in the response body counts as success; any other value is only
            // logged and the grid stays empty.
            if (response.status == 200)
            {
                LogHelper.OperationLog(LOG_NAME, "get SystemFile success");
                // The next step keeps only rows whose updateType equals the name of
                // IssueSelfUpdateSystemUpdateType.UPDATESERVICE, ignoring case, because
                // ToString("G") yields the member name; rows of any other type never reach the
                // grid.
                List<IssueSelfUpdateSystemFile> systemFileList = response.response;

                //只显示升级文件
                systemFileList = systemFileList.FindAll(x=> IssueSelfUpdateSystemUpdateType.UPDATESERVICE.ToString("G").Equals(x.updateType,StringComparison.InvariantCultureIgnoreCase));

                // Fills display fields on each row before binding: the status copy, a valid or
                // invalid label from invalidStatus, and an operation label where "S" and "F" (any
                // case) map to success or fail texts. Customer mode uses the plain resource keys
                // and service mode the "02" keys; any other code gives an empty label.
                systemFileList.ForEach(row =>
                {
                    row.issueStatus = _issueStatus;
                    row.invalidStatusDisplay = row.invalidStatus ? TryFindResource("StatusDisplay_invalid") as string : TryFindResource("StatusDisplay_efficient") as string;
                    if (_isClient)
                    {
                        row.operationStatusDisplay = "S".Equals(row.operationStatus, StringComparison.InvariantCultureIgnoreCase) ? TryFindResource("OperationStatusDisplay_success") as string : "F".Equals(row.operationStatus, StringComparison.InvariantCultureIgnoreCase) ? TryFindResource("OperationStatusDisplay_fail") as string : "";
                    }
                    else
                    {
                        row.operationStatusDisplay = "S".Equals(row.operationStatus, StringComparison.InvariantCultureIgnoreCase) ? TryFindResource("OperationStatusDisplay_success02") as string : "F".Equals(row.operationStatus, StringComparison.InvariantCultureIgnoreCase) ? TryFindResource("OperationStatusDisplay_fail02") as string : "";
                    }
                });

                // Only the grid assignment goes through the window's dispatcher, because the
                // response handler may run off the UI thread; an empty filtered list leaves
                // ItemsSource null.
                Dispatcher.Invoke(new Action( () => {
                    if (systemFileList != null && systemFileList.Count > 0)
                    {
                        dgIssueUpdateFile.ItemsSource = systemFileList;
                    }
                }));
            }
            else
            {
                LogHelper.ExceptionLog(LOG_NAME, "get SystemFile fail", response.statusDescription);
            }
        }

        /// <summary>
        /// Transport-level failure: only the exception is logged, and the grid stays cleared.
        /// </summary>
        private void UpdateSystemFileRequestErrorHandler(IRestResponse<IssueSelfUpdateSystemFileBaseResponse> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, "get SystemFile fail", response.ErrorException);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 初始状态
        /// </summary>
        private void InitialView()
        {
            //Crmid 
            txtTitleCrmId.Text = (TryFindResource("CrmId") as string) + _crmId;
            // Customer mode shows the description row and the customer result and operation
            // columns, and hides the status, time and service result columns. Service mode
            // collapses the description row to zero height and shows the status, result and
            // service operation columns. The creator column is 180 wide for customers and 85 for
            // service.
            if (_isClient)
            {
                Title = TryFindResource("IssueUpdateFileListWindow02") as string;
                gdrow.Height = new GridLength(54);
                spDesc.Visibility = Visibility.Visible;
                txtDesc.Text = _issue.issueDescription;
                dgStatus.Visibility = Visibility.Collapsed;
                dgUpdateFileReadTime.Visibility = Visibility.Collapsed;
                dgUpdateFileTime.Visibility = Visibility.Collapsed;
                dgOperationResult.Visibility = Visibility.Collapsed;
                dgClientOperationResult.Visibility = Visibility.Visible;
                dgCreaterUser.Width = new DataGridLength(180);
                dgOperation_Client.Visibility = Visibility.Visible;
                dgOperation.Visibility = Visibility.Collapsed;
            }
            else
            {
                // The window's log name also serves as the resource key for the service-mode
                // title.
                Title = TryFindResource(LOG_NAME) as string;
                gdrow.Height = new GridLength(0);
                dgStatus.Visibility = Visibility.Visible;
                spDesc.Visibility = Visibility.Collapsed;
                dgOperationResult.Visibility = Visibility.Visible;
                dgClientOperationResult.Visibility = Visibility.Collapsed;
                dgCreaterUser.Width = new DataGridLength(85);
                dgOperation_Client.Visibility = Visibility.Collapsed;
                dgOperation.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 读取
        /// </summary>
        private void ClientRead()
        {
            // Only customers mark the file list as read; service users return without sending a
            // request.
            if (!_isClient)
            {
                return;
            }
            // The result is only logged, and nothing in the window changes whether it succeeds or
            // fails.
            new AsyncRequestExecuter<BaseResponseV2>()
              .ConfigureRequest(_issueService.UpdateFileRead(_issue.issueId.ToString(), _userId, _accessToken))
              .UseResponseHander(BaseResponseHandler)
              .Error(BaseRequestErrorHandler)
              .Execute();
        }

        private void BaseResponseHandler(BaseResponseV2 response)
        {
            if (response.status == 200)
            {
                LogHelper.OperationLog(LOG_NAME, " ClientRead success");
            }
            else
            {
                LogHelper.ExceptionLog(LOG_NAME, " ClientRead fail", response.statusDescription);
            }
        }

        private void BaseRequestErrorHandler(IRestResponse<BaseResponseV2> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, " ClientRead fail", response.ErrorException);
        }

        /// <summary>
        /// 执行日志界面
        /// </summary>
        /// <param name="isusfId"></param>
        private void ViewDetail(string isusfId)
        {
            // Modal and owned by this window, so it stays in front and blocks input here until it
            // is closed.
            Window x = new IssueUpdateFileDetailWindow(_crmId, isusfId, _accessToken, _isClient);
            x.Owner = Window.GetWindow(this);
            x.ShowDialog();
        }

        /// <summary>
        /// 禁用
        /// </summary>
        /// <param name="response"></param>
        private void InvalidResponseHandler(BaseResponseV2 response)
        {
            if (response.status == 200)
            {
                LogHelper.OperationLog(LOG_NAME, " Invalid updateFile success");
                GetSystemUpdateInfo(_issueInfo.IssueId);
            }
            else
            {
                LogHelper.ExceptionLog(LOG_NAME, " Invalid updateFile fail", response.statusDescription);
            }
        }

        private void InvalidRequestErrorHandler(IRestResponse<BaseResponseV2> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, " Invalid updateFile fail", response.ErrorException);
        }


        /// <summary>
        /// 执行Issueview exe
        /// </summary>
        /// <param name="isusfId"></param>
        /// <param name="fileName"></param>
        private void OpenServiceCloudAdapter(string isusfId,string fileName)
        {
            // The argument line needs _issue, so a window built without one does nothing here.
            if (_issue == null)
            {
                return;
            }

            string reInfo = "";
            StringBuilder par = new StringBuilder();

            UserSession user = UserSession.Current;
            string pcUserId = user.UserId;

            // Builds the argument line as nine double-quoted values separated by spaces, in this
            // order: a fixed "3", the file name, CRM id, service code, issue id, isusfId, access
            // token, user id, and the full path of the issue viewer exe in the application folder.
            par.Append("\"");
            par.Append("3");
            par.Append("\" \"");
            par.Append(fileName);
            par.Append("\" \"");
            par.Append(_issue.crmId);
            par.Append("\" \"");
            par.Append(_issue.serviceCode);
            par.Append("\" \"");
            par.Append(_issue.issueId);
            par.Append("\" \"");
            par.Append(isusfId);
            par.Append("\" \"");
            par.Append(_accessToken);
            par.Append("\" \"");
            par.Append(_userId); // user id for get token and search
            par.Append("\" \"");

            string starExeName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ISSUE_VIEWER_EXE);
            par.Append(starExeName);
            par.Append("\" ");

            // The token is replaced by "***" before logging; the check is needed because
            // String.Replace throws when the old value is null or empty.
            string logParam = string.IsNullOrEmpty(_accessToken) ? par.ToString() : par.ToString().Replace(_accessToken, "***");
            LogHelper.OperationLog(LOG_NAME, "param:" + logParam);

            ServiceCloudAdapter sca = new ServiceCloudAdapter();//init adapter
            // The adapter receives the product code, the parent of the application folder and the
            // argument line; when it returns false, reInfo holds the reason.
            if (!sca.OpenProductCenterConnectorExe(_issue.productCode.ToString(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory,".."), par.ToString(), out reInfo))
            {
                // Only the exact reply "exe not exist" selects the missing-program message; any
                // other failure shows the general message and logs the masked arguments.
                if ("exe not exist" == reInfo)
                {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("OpenServiceCloudAdapter_fail01") as string, reInfo);
                    MessageBox.Show(TryFindResource("OpenServiceCloudAdapter_fail01") as string, MessageBoxImage.Error);
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("OpenServiceCloudAdapter_fail02") as string + " param:" + logParam, reInfo);
                    MessageBox.Show(TryFindResource("OpenServiceCloudAdapter_fail02") as string, MessageBoxImage.Error);
                }
                // A non-numeric isusfId is logged and recorded as 0, so the failure log below is
                // still saved.
                long isusfIdLong = 0;
                if (!long.TryParse(isusfId, out isusfIdLong))
                {
                    LogHelper.ExceptionLog(LOG_NAME, "OpenServiceCloudAdapter error. isusfid is not long type", isusfId);
                }
                // Records a START step that failed with OPEN_EXE_FAIL and status F, with _userId
                // as the operator; the save call then passes the session's own user id and token.
                IssueSelfUpdateSystemLog isuLog = SetSelfUpdateSystemLog(_issue.crmId, _issue.issueId, (int)UpdateDetailType.START, _userId, user.UserNickName, IssueSelfUpdateSystemUpdateOperationResultDes.OPEN_EXE_FAIL.ToString("G"), user.DeviceId, IssueSelfUpdateSystemOperationStatus.F.ToString("G"), isusfIdLong);
                sca.SaveLog(isuLog, _issue.issueId.ToString(), pcUserId, user.AccessToken);
            }
        }

        /// <summary>
        /// 生成IssueSelfUpdateSystemLog
        /// </summary>
        private IssueSelfUpdateSystemLog SetSelfUpdateSystemLog(string crmId, long issueId, int typeId, string operationUserId, string operationUser, string operationResultDes, string deviceName, string operationStatus, long isusfId)
        {
            // The operation time comes from EsCloudDateTimeService.Instence().Now and is formatted
            // with the same pattern as IssueFilterCondition.DATETIME_FORMAT.
            IssueSelfUpdateSystemLog isuLog = new IssueSelfUpdateSystemLog()
            {
                crmId = crmId,
                issueId = issueId,
                typeId = typeId,
                operationUserId = operationUserId,
                operationUser = operationUser,
                operationTime = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss"),
                operationStatus = operationStatus,
                operationResultDes = operationResultDes,
                deviceName = deviceName,
                isusfId = isusfId
            };
            return isuLog;
        }

        private void btnInvalid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The row object is the DataContext of the StackPanel that holds the clicked Border;
            // clicks from any other kind of sender are ignored.
            if (!(sender is Border))
                return;
            IssueSelfUpdateSystemFile systemFile = new IssueSelfUpdateSystemFile();
            systemFile = (((sender as Border).Parent as StackPanel)).DataContext as IssueSelfUpdateSystemFile;
            string isusfId = systemFile.id.ToString();
            Window x = new IssueUpdateFileInvalidWindow(_crmId, _issueId, isusfId, systemFile.fileName,_userId,_accessToken);
            x.Owner = Window.GetWindow(this);
            // ShowDialog blocks until the invalidation window closes, so the reload below always
            // runs afterwards, whether or not anything was changed.
            x.ShowDialog();
            GetSystemUpdateInfo(_issueId);
        }

        private void btnViewDetail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same lookup as the invalidate button, except that the clicked element must be an
            // Image inside the row's StackPanel.
            if (!(sender is Image))
                return;
            IssueSelfUpdateSystemFile systemFile = new IssueSelfUpdateSystemFile();
            systemFile = (((sender as Image).Parent as StackPanel)).DataContext as IssueSelfUpdateSystemFile;
            string isusfId = systemFile.id.ToString();
            ViewDetail(isusfId);
        }

        private void btnUpdate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked Border's parent StackPanel carries the row, which supplies the id and
            // file name for the viewer launch.
            if (!(sender is Border))
                return;
            IssueSelfUpdateSystemFile systemFile = new IssueSelfUpdateSystemFile();
            systemFile = (((sender as Border).Parent as StackPanel)).DataContext as IssueSelfUpdateSystemFile;
            string isusfId = systemFile.id.ToString();
            string fileName = systemFile.fileName;
            OpenServiceCloudAdapter(isusfId, fileName);
        }
    }

    /// <summary>
    /// Visible only when the first bound value is a null or empty string and the second is false;
    /// for example ("", false) gives Visible, while ("x", false) or ("", true) gives Collapsed. The
    /// casts require the first value to be a string or null and the second a bool.
    /// </summary>
    public class InvalidVisibilityDataConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!String.IsNullOrEmpty((string)value[0])){
                return Visibility.Collapsed;
            }
            if ((bool)value[1])
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // Conversion runs one way only; any binding that writes back gets
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
    public class UpdateSyetemFileVisibilityDataConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound string must be an exact IssueStatus member name, because Enum.Parse here
            // is case-sensitive and throws on null or unknown text; Y hides the control and any
            // other member shows it.
            return (IssueStatus)Enum.Parse(typeof(IssueStatus), (string)value) == IssueStatus.Y ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
