/*
 * Lists one issue's authorization-install records in a grid and lets the user act on each row:
 * update an authorization file, restart its control program, register or re-query serials with the
 * SFT platform, apply, or confirm activation. GetAuthInstallInfo loads and filters the rows and
 * turns their status codes into display text. The row buttons go either to UpdateAuthFile or
 * ReStartController, which pass a quoted argument string to the ServiceCloudAdapter, or to
 * CallSFT_API and showAgreeWindow, which build an IssueSelfUpdateInfo record. SaveResult posts
 * that record, reports the outcome, reloads the grid and may chain into the agree dialog. Later
 * steps read fields set earlier: the constructor sets the ids, token and client mode,
 * showAgreeWindow sets _authDesc and _customerName, and downloadSFT_CMSIntegrate sets downloadSFT,
 * so those calls must come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Integration;
using LANTAVO.Desktop.RestfulService.External;
using System.IO;
using System.Net;
using Microsoft.Win32;
using LANTAVO.Desktop.RestfulService.External.Model;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService.Account;


namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// IssueAuthInstallListWindow.xaml 的互動邏輯
    /// </summary>
    public partial class IssueAuthInstallListWindow : LANTAVO.Desktop.Components.Core.WindowBase
    {
        /// <summary>
        /// Session values passed in by the constructor and reused by every request and argument
        /// string; _accessToken is masked by HideAccessToken before any argument string is logged.
        /// </summary>
        private string _userId = "";
        private string _accessToken = "";
        private string _crmId = "";
        /// <summary>
        /// Copied onto every loaded row as issueStatus so each grid row can read it; taken from
        /// Issue.issueStatus when an Issue was given, else from IssueInfo.State.
        /// </summary>
        private string _issueStatus = "";
        private string _issueId = "";
        private string _issueProductCode = "";
        private string _issueDescription = "";
        /// <summary>
        /// _authDesc and _customerName are filled only by showAgreeWindow and read by
        /// ProgressDescription's agree branch, so they hold the values from the most recent agree
        /// dialog.
        /// </summary>
        private string _authDesc = "";
        private string _customerName = "";

        private const string LOG_NAME = "IssueUpdateFileListWindow";
        private const string SHELL_EXE = "LANTAVO.Desktop.Shell.exe";
        /// <summary>
        /// Combined with the application folder and passed to the connector as the viewer path
        /// argument in both UpdateAuthFile and ReStartController.
        /// </summary>
        private const string ISSUE_VIEWER_EXE = "LANTAVO.Desktop.Client.IssueView.exe";
        private const string INTEGRATE_FOLDER_NAME = "integrate";
        /// <summary>
        /// Together with INTEGRATE_FOLDER_NAME and DOWNLOAD these form the relative path under
        /// SCPPath where UpdateAuthFile looks for an already downloaded authorization file.
        /// </summary>
        private const string RUNTIME_FOLDER_NAME = "Runtime";
        private const string DOWNLOAD = "download";
        private const string SERVICECLOUDADAPTER_EXE = "ServiceCloudAdapter.exe";

        /// <summary>
        /// One adapter instance serves the whole window: it downloads the authorization file,
        /// launches the external connector and saves the launch-failure log.
        /// </summary>
        ServiceCloudAdapter serviceCloudAdapter = new ServiceCloudAdapter();

        private IssueInfo _issueInfo;
        private Issue _issue;
        /// <summary>
        /// True when the window was opened without an IssueInfo; it selects the column layout in
        /// InitialView, enables the read receipt in ClientRead and is sent with the list request
        /// and to the detail dialog.
        /// </summary>
        private bool _isClient = false;
        private IIssueService _issueService;
        private ISftService _sftService;
        /// <summary>
        /// Outcome of the last downloadSFT_CMSIntegrate run; ProgressDescription adds a
        /// download-failure note whenever it is false. It starts true, but every CallSFT_API resets
        /// it before any text is built.
        /// </summary>
        private bool downloadSFT = true;

        /// <summary>
        /// Reads the local install configuration; only SCPPath is used, to find an existing copy of
        /// the authorization file.
        /// </summary>
        private LANTAVO.Desktop.Core.Configuration.IInstallConfigService icSrv = new LANTAVO.Desktop.Core.Configuration.InstallConfigService();

        private string _SFTInstallPath;
        /// <summary>
        /// HKLM subkey holding the SFT install data, computed once and cached in _SFTInstallPath.
        /// On a 64-bit OS the WOW6432Node branch is used, which is the registry branch where keys
        /// of 32-bit programs appear.
        /// </summary>
        private string SFTInstallPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_SFTInstallPath))
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        _SFTInstallPath = @"SOFTWARE\WOW6432Node\MELVATIA\SFT";
                    }
                    else
                    {
                        _SFTInstallPath = @"SOFTWARE\MELVATIA\SFT";
                    }
                }
                return _SFTInstallPath;
            }
        }

        /// <summary>
        /// Merges the issue style dictionary before InitializeComponent so resources referenced
        /// from the XAML can be found, then creates the REST services used by every request in this
        /// window.
        /// </summary>
        public IssueAuthInstallListWindow()
        {
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/LANTAVO.Desktop.Components.IM;component/IssueStyles.xaml", UriKind.Relative) });
            InitializeComponent();
            _issueService = new IssueService();
            _sftService = new SftService();
        }

        /// <summary>
        /// Precondition: at least one of issueInfo and issue is non-null. Each value is taken from
        /// issue when present, else from issueInfo, and a null issueInfo means client mode. The
        /// list request is started before InitialView and ClientRead, but it is asynchronous, so
        /// its rows arrive after the layout has been set.
        /// </summary>
        public IssueAuthInstallListWindow(IssueInfo issueInfo, Issue issue, string accessToken, string userId)
            : this()
        {        
            _issueInfo = issueInfo;
            _issue = issue;
            if (_issueInfo == null)
            {
                _isClient = true;
            }
            // _crmId, _issueStatus, _issueId and the other values are stored as strings whichever
            // source supplied them; the enum state and the numeric ids are converted with
            // ToString.
            _crmId = _issue == null ? _issueInfo.CrmId : _issue.crmId;
            _issueStatus = _issue == null ? _issueInfo.State.ToString() : _issue.issueStatus;      
            _accessToken = accessToken;
            _userId = userId;
            _issueId = _issue == null ? _issueInfo.IssueId.ToString() : _issue.issueId.ToString();
            _issueDescription = _issue == null ? _issueInfo.Issuedescription.ToString() : _issue.issueDescription.ToString();
            _issueProductCode = _issue == null ? _issueInfo.ProductCode : _issue.productCode;
            GetAuthInstallInfo(_issueId);
            InitialView();
            ClientRead();
        }
      
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Public refresh entry that repeats the filtered load for the stored issue id; SaveResult
        /// calls it after a successful save.
        /// </summary>
        public void ReloadAuthInstallInfo()
        {
            GetAuthInstallInfo(_issueId);
        }

        /// <summary>
        /// Clears the grid first, so it stays empty while the request runs and stays empty when no
        /// matching rows come back. It then sends the list request with the client flag, and the
        /// two handlers below receive the result.
        /// </summary>
        private void GetAuthInstallInfo(string issueId)
        {
            dgIssueAuthInstall.ItemsSource = null;
            new AsyncRequestExecuter<IssueSelfUpdateSystemFileBaseResponse>()
                .ConfigureRequest(_issueService.GetIssueUpdateFileInfo(issueId, _accessToken, _isClient))
                .UseResponseHander(UpdateAuthFileResponseHandler)
                .Error(UpdateAuthFileRequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// Keeps only rows whose updateType is AUTHINSTALL, SFT_AUTHINSTALL or SFT_RE_AUTHINSTALL,
        /// case-insensitive, stamps each row with the issue status and turns its status code into
        /// display text; any code not listed shows as an empty string. The rows are changed before
        /// the Dispatcher call, so only the grid binding runs on the UI thread.
        /// </summary>
        private void UpdateAuthFileResponseHandler(IssueSelfUpdateSystemFileBaseResponse response)
        {
            // A non-200 status is only logged, and the grid stays cleared.
            if (response.status == 200)
            {
                List<IssueSelfUpdateSystemFile> systemFileList = response.response;
                // ToString("G") yields the enum member name, so the filter compares updateType
                // against those names without regard to case.
                systemFileList = systemFileList.FindAll(x => IssueSelfUpdateSystemUpdateType.AUTHINSTALL.ToString("G").Equals(x.updateType, StringComparison.InvariantCultureIgnoreCase)
                                                          || IssueSelfUpdateSystemUpdateType.SFT_AUTHINSTALL.ToString("G").Equals(x.updateType, StringComparison.InvariantCultureIgnoreCase)
                                                          || IssueSelfUpdateSystemUpdateType.SFT_RE_AUTHINSTALL.ToString("G").Equals(x.updateType, StringComparison.InvariantCultureIgnoreCase));
                systemFileList.ForEach(row =>
                {
                    row.issueStatus = _issueStatus;
                    if (IssueSelfUpdateSystemUpdateType.AUTHINSTALL.ToString("G").Equals(row.updateType, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // AUTHINSTALL rows map S, F, R and A to separate texts. R is what
                        // SetIssueSelfUpdateInfo writes after a successful file update, while the
                        // restart is still to do, and A is what it writes after a successful
                        // restart, while agree is still to do.
                        row.operationStatusDisplay = row.operationStatus == "S" ? TryFindResource("OperationStatusDisplay_success05") as string
                                                   : row.operationStatus == "F" ? TryFindResource("OperationStatusDisplay_fail03") as string
                                                   : row.operationStatus == "R" ? TryFindResource("OperationStatusDisplay_success04") as string
                                                   : row.operationStatus == "A" ? TryFindResource("OperationStatusDisplay_success03") as string : "";
                    }
                    else if (IssueSelfUpdateSystemUpdateType.SFT_AUTHINSTALL.ToString("G").Equals(row.updateType, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // SFT_AUTHINSTALL rows know only S, F and A; A is the state a clean serial
                        // registration leaves, awaiting agree.
                        row.operationStatusDisplay = row.operationStatus == "S" ? TryFindResource("Update_Agree_Success02") as string
                                                   : row.operationStatus == "F" ? TryFindResource("OperationStatusDisplay_fail03") as string
                                                   : row.operationStatus == "A" ? TryFindResource("Update_Success_Must_Agree") as string : "";
                    }
                    else if (IssueSelfUpdateSystemUpdateType.SFT_RE_AUTHINSTALL.ToString("G").Equals(row.updateType, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // SFT_RE_AUTHINSTALL rows also carry apply-cycle codes. CHECKING and
                        // APPLY_FAIL come from SetIssueSelfUpdateInfo's apply branch, and PASS and
                        // REJECT are not produced anywhere in this window.
                        switch (row.operationStatus)
                        {
                            case "S":
                                row.operationStatusDisplay = TryFindResource("Update_Agree_Success02") as string;
                                break;
                            case "F":
                                row.operationStatusDisplay = TryFindResource("OperationStatusDisplay_fail03") as string;
                                break;
                            case "A":
                                row.operationStatusDisplay = TryFindResource("Update_Success_Must_Agree") as string;
                                break;
                            case "CHECKING":
                                row.operationStatusDisplay = TryFindResource("SFT_Checking") as string;
                                break;
                            case "APPLY_FAIL":
                                row.operationStatusDisplay = TryFindResource("SFT_Apply_Fail") as string;
                                break;
                            case "PASS":
                                row.operationStatusDisplay = TryFindResource("SFT_Check_Pass02") as string;
                                break;
                            case "REJECT":
                                row.operationStatusDisplay = TryFindResource("SFT_Check_Reject") as string;
                                break;
                            default:
                                row.operationStatusDisplay = "";
                                break;
                        }
                    }
                });
                // The grid is bound through the Dispatcher, so it is touched on its own thread
                // whatever thread runs the handler.
                this.Dispatcher.Invoke(new Action(
                             () =>
                             {
                                 if (systemFileList != null && systemFileList.Count > 0)
                                 {
                                     dgIssueAuthInstall.ItemsSource = systemFileList;
                                     // The file-name column is shown or hidden by the first row
                                     // alone. If that row is an SFT type, the column collapses for
                                     // the whole grid; for example, rows [SFT_RE_AUTHINSTALL,
                                     // AUTHINSTALL] hide the file names of both.
                                     if (IssueSelfUpdateSystemUpdateType.SFT_AUTHINSTALL.ToString("G").Equals(systemFileList[0].updateType, StringComparison.InvariantCultureIgnoreCase)
                                        || IssueSelfUpdateSystemUpdateType.SFT_RE_AUTHINSTALL.ToString("G").Equals(systemFileList[0].updateType, StringComparison.InvariantCultureIgnoreCase))
                                     {
                                         dgAuthFileName.Visibility = Visibility.Collapsed;
                                     }
                                     else
                                     {
                                         dgAuthFileName.Visibility = Visibility.Visible;
                                     }

                                 }
                             }));
            }
            else
            {
                LogHelper.ExceptionLog(LOG_NAME, "get AuthFile fail", response.statusDescription);
            }
        }

        /// <summary>
        /// Transport-level failures only log the exception, and the grid stays empty.
        /// </summary>
        private void UpdateAuthFileRequestErrorHandler(RestSharp.IRestResponse<IssueSelfUpdateSystemFileBaseResponse> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, "get AuthFile fail", response.ErrorException);
        }

        /// <summary>
        /// Sends the read receipt only in client mode, using _issue's id. In that mode _issueInfo
        /// is null, so _issue must be set. Success and failure are only logged.
        /// </summary>
        private void ClientRead()
        {
            if (!_isClient)
            {
                return;
            }
            new AsyncRequestExecuter<BaseResponseV2>()
                .ConfigureRequest(_issueService.UpdateFileRead(_issue.issueId.ToString(), _userId, _accessToken))
                .UseResponseHander(BaseResponseHandler)
                .Error(BaseRequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// A 200 status logs success; any other status logs the server's description.
        /// </summary>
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

        private void BaseRequestErrorHandler(RestSharp.IRestResponse<BaseResponseV2> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, " ClientRead fail", response.ErrorException);
        }

        /// <summary>
        /// Lays the window out for one of two audiences and sets the CRM id title in both. Client
        /// mode gives the description row a height of 54 and shows the description, renames the
        /// result column, hides the two timing columns and switches to the client action column.
        /// Otherwise the description row is 0 tall, the creator column is hidden and the staff
        /// action column is used.
        /// </summary>
        private void InitialView()
        {
            txtTitleCrmId.Text = (TryFindResource("CrmId") as string) + _crmId;
            if (_isClient)
            {
                this.Title = TryFindResource("IssueAuthInstallListWindow02") as string;
                gdrow.Height = new GridLength(54);
                spDesc.Visibility = Visibility.Visible;
                // Reads _issue directly, because client mode has no IssueInfo to fall back on.
                txtDesc.Text = _issue.issueDescription;
                dgOperationResult.Header = TryFindResource("OperationResult02") as string;
                dgUpdateFileReadTime.Visibility = Visibility.Collapsed;
                dgUpdateAuthFileTime.Visibility = Visibility.Collapsed;
                dgCreaterUser.Visibility = Visibility.Visible;
                dgOperation.Visibility = Visibility.Collapsed;
                dgOperation_client.Visibility = Visibility.Visible;
            }
            else
            {
                this.Title = TryFindResource("IssueAuthInstallListWindow") as string;
                gdrow.Height = new GridLength(0);
                spDesc.Visibility = Visibility.Collapsed;
                dgCreaterUser.Visibility = Visibility.Collapsed;
                dgOperation.Visibility = Visibility.Visible;
                dgOperation_client.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Opens the detail dialog modally for one row id, owned by the window that hosts this one;
        /// the client flag is passed through.
        /// </summary>
        private void ViewDetail(string isusfId)
        {
            Window win = new IssueAuthInstallDetailWindow(_crmId, isusfId, _accessToken, _isClient);
            win.Owner = Window.GetWindow(this);
            win.ShowDialog();
        }        

        /// <summary>
        /// Starts an authorization-file update for one row and returns at once when no Issue was
        /// supplied. It downloads the file through the adapter, prefers an existing copy under
        /// SCPPath\Runtime\integrate\download\&lt;fileName&gt; when the config names one, then
        /// launches the connector with a quoted argument list whose first value "1" selects this
        /// action.
        /// </summary>
        private void UpdateAuthFile(string isusfId, string fileName, string fileUrl)
        {
            if (_issue == null)
            {
                return;
            }
            string result = "";
            // The parent of the application folder is the download target here and also the launch
            // folder used by OpenServiceCloudAdapter.
            string exeFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..");
            // On download failure the adapter's out text is logged and the user sees an error;
            // nothing is launched or saved.
            if (!serviceCloudAdapter.DownloadFile(fileUrl, exeFolderPath, fileName, out result))
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("SFTFileDownload_fail") as string, result);
                ScpMessageBox.Show(TryFindResource("SFTFileDownload_fail") as string, MessageBoxImage.Error);
                return;
            }

            string authDownloadFolderPath = "";
            var installConfig = icSrv.ReadLocal();
            // A missing config, an empty SCPPath or a missing file leaves authDownloadFolderPath
            // empty, and the adapter's out text from the download is passed on instead.
            if (installConfig != null && !string.IsNullOrEmpty(installConfig.SCPPath))
            {
                authDownloadFolderPath = Path.Combine(installConfig.SCPPath, RUNTIME_FOLDER_NAME, INTEGRATE_FOLDER_NAME, DOWNLOAD, fileName);
                if (!File.Exists(authDownloadFolderPath))
                {
                    authDownloadFolderPath = "";
                }
            }
            
            // Every argument is wrapped in double quotes and followed by a space, in this fixed
            // order: action "1", file, CRM id, service code, issue id, row id, token, user id and
            // viewer path. For example the list starts "1" "D:\a.lic" "C1" "S1" "42" "7" and ends
            // with a trailing space. ReStartController uses action "4" and no file, so the
            // positions differ between the two actions.
            StringBuilder param = new StringBuilder();
            param.Append("\"");
            param.Append("1");
            param.Append("\" \"");
            // An empty authDownloadFolderPath is the signal to fall back to the adapter's out
            // text.
            param.Append(("" != authDownloadFolderPath) ? authDownloadFolderPath : result);
            param.Append("\" \"");
            param.Append(_issue.crmId);
            param.Append("\" \"");
            param.Append(_issue.serviceCode);
            param.Append("\" \"");
            param.Append(_issue.issueId);
            param.Append("\" \"");
            param.Append(isusfId);
            param.Append("\" \"");
            param.Append(_accessToken);
            param.Append("\" \"");
            param.Append(_userId);
            param.Append("\" \"");
            // The last argument is the full path of the issue viewer executable in the application
            // folder.
            string scp = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ISSUE_VIEWER_EXE);
            param.Append(scp);
            param.Append("\" ");
          
            // typeId 4 is the same type SetIssueSelfUpdateInfo records for authinstall; here it is
            // used only for the failure log if the launch fails.
            int typeId = 4; //授權檔更新
            LogHelper.OperationLog(LOG_NAME, "UpdateAuthFile param:" + HideAccessToken(param.ToString()));

            OpenServiceCloudAdapter(param.ToString(), isusfId, typeId);
            
        }

        /// <summary>
        /// Replaces every occurrence of the current access token with "***". The empty-token guard
        /// is needed because string.Replace throws on an empty search value; null or empty text is
        /// returned as it is.
        /// </summary>
        private string HideAccessToken(string text)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(_accessToken))
            {
                return text;
            }
            return text.Replace(_accessToken, "***");
        }

        /// <summary>
        /// Chooses the SFT request type from the row: "2" for SFT_AUTHINSTALL rows and "3" for
        /// every other row, which from the update button means SFT_RE_AUTHINSTALL.
        /// </summary>
        private void UpdateSFTAuth(string updateType, IssueSelfUpdateSystemFile issue)
        {  
            CallSFT_API(updateType,
                       IssueSelfUpdateSystemUpdateType.SFT_AUTHINSTALL.ToString("G").Equals(issue.updateType, StringComparison.InvariantCultureIgnoreCase) ? "2" : "3",
                       issue);
        }

        /// <summary>
        /// Builds one SFT platform request, posts it with a 30-second timeout, a spinner and a
        /// retry handler, and saves the outcome. code, description, machineCode and serialList are
        /// locals shared by the closures: the response or error handler fills them, and the finally
        /// handler turns them into an IssueSelfUpdateInfo and calls SaveResult with the message box
        /// on. SFTtype "1" is saved as runType "APPLY" and anything else as "authinstall".
        /// </summary>
        private void CallSFT_API(string updateType, string SFTtype, IssueSelfUpdateSystemFile issue)
        {
            int ExceptionRetryTime = 2;
            string ip = "";
            string lang = "";
            string code = "";
            string description = "";
            string machineCode = "";
            List<Serial> serialList = new List<Serial>();
            StdData std_data = new StdData();
            // The type values used in this window are "1" from SFTApply and "2" or "3" from
            // UpdateSFTAuth.
            std_data.parameter.Type = SFTtype;
            // Runs first and synchronously, so downloadSFT is current when ProgressDescription
            // later reads it. A failed download shows an error but does not stop the request.
            downloadSFT_CMSIntegrate();

            // For SFT_AUTHINSTALL with type "2", only serials whose status is null or not "Y" are
            // sent; for example [A:Y, B:null, C:N] sends B and C, and with no serials Serialdata
            // is not set. For SFT_RE_AUTHINSTALL, type "1" sends the CRM id as Issue_no, type "3"
            // sets ReQuery to "Y", and type "2" adds nothing.
            if (IssueSelfUpdateSystemUpdateType.SFT_AUTHINSTALL.ToString("G").Equals(issue.updateType, StringComparison.InvariantCultureIgnoreCase))
            {
                //授權檔(序號)
                if ("2".Equals(SFTtype))
                {
                    if (issue.serial != null && issue.serial.Count > 0)
                    {
                        List<StdSerialdata> serialdataList = new List<StdSerialdata>();
                        issue.serial.ForEach(x =>
                        {
                            if (x.status == null || x.status != "Y")
                            {
                                serialdataList.Add(new StdSerialdata() { Serial_id = x.serial });
                            }
                        });
                        std_data.parameter.Serialdata = serialdataList;
                    }
                }
            }
            else if (IssueSelfUpdateSystemUpdateType.SFT_RE_AUTHINSTALL.ToString("G").Equals(issue.updateType, StringComparison.InvariantCultureIgnoreCase))
            {
                //SFT授權檔
                if ("1".Equals(SFTtype))
                {
                    //授權申請
                    std_data.parameter.Issue_no = issue.crmId;
                }
                else if ("3".Equals(SFTtype))
                {
                    //授權查詢
                    std_data.parameter.ReQuery = "Y";
                }
            }
            
            // The local IP and the session language go with the request. Hyphens in the language
            // become underscores, so "zh-TW" becomes "zh_TW", and the language stays empty when
            // the session has none.
            ip = IPAddressHelper.GetLocalIp();
            if (!string.IsNullOrWhiteSpace(UserSession.Current.Language))
            {
                lang = UserSession.Current.Language.Replace("-", "_");
            }

            Sft sft = new Sft();
            sft.std_data = std_data;

            Spinner spinner = new Spinner();
            spinner.Owner = this;
            // The retry handler is given ExceptionRetryTime (2) and a factory that rebuilds the
            // request with the same ip, language and payload.
            new AsyncRequestExecuter<Sft>()
            .SetRequestTimeOut(30000)
            .UseSpinner(spinner)
            .ConfigureRequest(_sftService.PostSFTPlatform(ip, lang, sft))
            .UseResponseHander(res =>
            {
                // The outputs are reset on each response, so a retried call does not keep values
                // from an earlier attempt.
                code = "";
                description = "";
                machineCode = "";
                // With no response body, code stays empty and description holds the
                // SFT_API_NO_RESPONSE name, which GetOperationResultDes later turns into display
                // text.
                if (res == null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, IssueSelfUpdateSystemUpdateOperationResultDes.SFT_API_NO_RESPONSE.ToString("G"), "");
                    description = IssueSelfUpdateSystemUpdateOperationResultDes.SFT_API_NO_RESPONSE.ToString("G");
                    return;
                }
                // machineCode is taken from the execution on both success and failure and is later
                // shown in the progress text.
                StdDataExecution execution = res.std_data.execution;
                code = execution.code;
                machineCode = execution.MachineCode;
                // Code "0" means success. Serial results are taken only if the returned Type is 1,
                // 2 or 3, equals the type sent, and Authorizedata is present; otherwise serialList
                // stays empty, and SetIssueSelfUpdateInfo reads an empty list as having no failed
                // serials.
                if ("0".Equals(execution.code))
                {
                    if (("1".Equals(execution.Type) || "2".Equals(execution.Type) || "3".Equals(execution.Type))
                        && SFTtype.Equals(execution.Type)
                        && execution.Authorizedata != null)
                    {
                        // With known serials, each one is matched by id to an Authorizedata entry
                        // and keeps its shipmentSid and sid, and serials without a match are left
                        // out. Without known serials the platform's list is used as it is, so
                        // those two ids stay unset.
                        if (issue.serial != null && issue.serial.Count > 0)
                        {
                            issue.serial.ForEach(x =>
                            {
                                // The match uses string.Equals, which is ordinal, so the ids must
                                // agree in case.
                                StdAuthorizedata authorizedata = execution.Authorizedata.Find(r => x.serial.Equals(r.Serial_id));
                                if (authorizedata != null)
                                {
                                    Serial serial = new Serial();
                                    serial.shipmentSid = x.shipmentSid;
                                    serial.sid = x.sid;
                                    serial.serial = x.serial;
                                    serial.status = authorizedata.Regist_result;
                                    serial.remark = authorizedata.Message;
                                    serialList.Add(serial);
                                }
                            });
                        }
                        else
                        {
                            execution.Authorizedata.ForEach(x =>
                            {
                                Serial serial = new Serial();
                                serial.serial = x.Serial_id;
                                serial.status = x.Regist_result;
                                serial.remark = x.Message;
                                serialList.Add(serial);
                            });
                        }
                    }
                }
                else
                {
                    // Any other code passes the platform's description on as the error text for
                    // SaveResult.
                    description = execution.description;
                    machineCode = execution.MachineCode;
                }
            })
            .Error(response =>
            {
                // The one exact connection-failure message text maps to SFT_API_NO_RESPONSE. Every
                // other transport error is described with the address-not-exist resource, followed
                // by the local service address in parentheses.
                LogHelper.ExceptionLog(LOG_NAME, "SFT Platform Error ", response.ErrorException);
                if ("無法連接至遠端伺服器".Equals(response.ErrorMessage))
                {
                    description = IssueSelfUpdateSystemUpdateOperationResultDes.SFT_API_NO_RESPONSE.ToString("G");
                    return;
                }
                string address = "http://127.0.0.1:8100/SFT_CMSIntegrate/Restful/SerialNumberRegist";
                description = ((TryFindResource("SFT_Address_Not_Exist") as string) + "(" + address + ")");
            })
            .SetRetryHandler(ExceptionRetryTime, () => _sftService.PostSFTPlatform(ip, lang, sft))
            .SetFinallyHandler(() =>
            {
                // Saves whatever the handlers left. runType follows SFTtype, serviceCode is null
                // when no Issue was given, and the row's shipmentSid, authStatus, checkerWorkNo
                // and the new serial list are copied onto the file record before saving with the
                // message box on.
                IssueSelfUpdateInfo info = SetIssueSelfUpdateInfo(updateType, "1".Equals(SFTtype) ? "APPLY" : "authinstall", _crmId, _issue == null ? null : _issue.serviceCode, _issueId, "", _accessToken, _userId,
                                           code, description, serialList, machineCode);
                info.issueSelfUpdateSystemFile.shipmentSid = issue.shipmentSid;
                info.issueSelfUpdateSystemFile.authStatus = issue.authStatus;
                info.issueSelfUpdateSystemFile.checkerWorkNo = issue.checkerWorkNo;
                info.issueSelfUpdateSystemFile.serial = serialList;
                SaveResult(updateType, _accessToken, _userId,
                            _issueId, issue.id.ToString(), info, "1".Equals(SFTtype) ? "APPLY" : "authinstall", code, description, serialList, true);            
            })            
            .Execute();
        }


        /// <summary>
        /// Tries to place the SFT integration .war file in the JBoss deploy folder of the SFT
        /// install. downloadSFT is set to false first and back to true only after a successful
        /// download, so an install path that is missing, lacks a trailing backslash or has no
        /// deploy folder also counts as failed. For example, InstallPath "D:\SFT\" gives
        /// "D:\SFT\JBoss\server\default\deploy".
        /// </summary>
        private void downloadSFT_CMSIntegrate()
        {
            string SFT_CMSIntegrate_url = "https://downloads.example/toolboxservice/tools/SFT/SFT_CMSIntegrate.war";
            string SFT_CMSIntegrate_name = "SFT_CMSIntegrate.war";
            // Empty when the registry value is absent or cannot be read, and then the download is
            // skipped.
            string installPath = GetInstallInfo("InstallPath");
            string result = "";
           
            downloadSFT = false;
            if (!string.IsNullOrEmpty(installPath) && installPath.EndsWith(@"\"))
            {
                installPath = installPath.Substring(0, installPath.Length - 1) + @"\JBoss\server\default\deploy";
                if (Directory.Exists(installPath))
                {
                    string SFT_CMSIntegrate_path = Path.Combine(installPath, SFT_CMSIntegrate_name);

                    if (!downloadFile(SFT_CMSIntegrate_url, SFT_CMSIntegrate_path, out result))
                    {
                        // The resource text is used as a format string, with the deploy path as
                        // its argument.
                        LogHelper.ExceptionLog(LOG_NAME, string.Format(TryFindResource("SFTFileDownload_fail") as string, installPath), result);
                        ScpMessageBox.Show(string.Format(TryFindResource("SFTFileDownload_fail") as string, installPath), MessageBoxImage.Error);
                        return;
                    }

                    downloadSFT = true;
                }
            }
        }
        /// <summary>
        /// Downloads to filePath with WebClient, which replaces any existing file there. On success
        /// result holds the file path; on any exception result holds a fixed failure text, the
        /// exception is logged and false is returned.
        /// </summary>
        private bool downloadFile(string fileUrl, string filePath, out string result)
        {
            result = "";
            try
            {
                WebClient wc = new WebClient();
                wc.DownloadFile(new Uri(fileUrl), filePath);
                wc.Dispose();
                result = filePath;
                return true;
            }
            catch (Exception ex)
            {
                result = "file download fail";
                LogHelper.ExceptionLog(LOG_NAME, result, ex);
                return false;
            }
        }

        /// <summary>
        /// Reads one value, read-only, from the SFT key under HKLM and returns it as a string, or
        /// an empty string when the value is absent. Any exception also yields an empty string, so
        /// callers cannot tell a read failure from a missing value.
        /// </summary>
        private string GetInstallInfo(string key)
        {
            try
            {
                string value = "";
                RegistryKey root32 = Registry.LocalMachine;// 定位到HKLM根键
                RegistryKey SFTInstall32 = root32.OpenSubKey(SFTInstallPath, false);
                if (SFTInstall32 != null && SFTInstall32.GetValue(key) != null)
                {
                    value = SFTInstall32.GetValue(key).ToString();
                }
                SFTInstall32.Close();
                root32.Close();
                return value;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Asks the connector to restart the authorization control program for one row, and returns
        /// at once when no Issue was supplied. The arguments are quoted like UpdateAuthFile's, but
        /// start with action "4", leave out the file, and end with the issue's product code after
        /// the viewer path. typeId 5 matches the restart entry in SetIssueSelfUpdateInfo.
        /// </summary>
        private void ReStartController(string isusfId)
        {
            if (_issue == null)
            {
                return;
            }
            StringBuilder param = new StringBuilder();
            param.Append("\"");
            param.Append("4");
            param.Append("\" \"");
            param.Append(_issue.crmId);
            param.Append("\" \"");
            param.Append(_issue.serviceCode);
            param.Append("\" \"");
            param.Append(_issue.issueId);
            param.Append("\" \"");
            param.Append(isusfId);
            param.Append("\" \"");
            param.Append(_accessToken);
            param.Append("\" \"");
            param.Append(_userId);
            param.Append("\" \"");           
            string scp = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ISSUE_VIEWER_EXE);
            param.Append(scp);
            param.Append("\" \"");
            param.Append(_issue.productCode);
            param.Append("\" ");

            int typeId = 5; 
            LogHelper.OperationLog(LOG_NAME, "ReStartController param:" + HideAccessToken(param.ToString()));
            OpenServiceCloudAdapter(param.ToString(), isusfId, typeId);
        }
        

        /// <summary>
        /// Launches the external connector for the issue's product from the parent of the
        /// application folder with the prepared arguments. Only a failed launch is handled here:
        /// the adapter's "exe not exist" message gets its own error text, other failures get a
        /// generic text with masked arguments in the log, and a failure entry is saved through the
        /// adapter.
        /// </summary>
        private void OpenServiceCloudAdapter(string param, string isusfId, int typeId)
        {
            if (_issue == null)
            {
                return;
            }
            string msg = "";
            if (!serviceCloudAdapter.OpenProductCenterConnectorExe(_issueProductCode, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."), param.ToString(), out msg))
            {
                if ("exe not exist".Equals(msg))
                {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("OpenServiceCloudAdapter_fail03") as string, msg);
                    ScpMessageBox.Show(TryFindResource("OpenServiceCloudAdapter_fail03") as string, MessageBoxImage.Error);
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("OpenServiceCloudAdapter_fail04") as string + " param:" + HideAccessToken(param), msg);
                    ScpMessageBox.Show(TryFindResource("OpenServiceCloudAdapter_fail04") as string, MessageBoxImage.Error);
                }
                UserSession userSession = UserSession.Current;
                long lIsusfId = 0;
                // A non-numeric row id is logged, and the failure log is then saved with isusfId
                // 0.
                if (!long.TryParse(isusfId, out lIsusfId))
                {
                    LogHelper.ExceptionLog(LOG_NAME, "OpenServiceCloudAdapter error, isusfid is not long type", isusfId);
                }
                // The failure log is saved with OPEN_EXE_FAIL, status F and the caller's typeId,
                // and uses the current session's user, device and token rather than the _userId
                // and _accessToken passed to the window.
                IssueSelfUpdateSystemLog systemLog = SetSelfUpdateSystemLog(_issue.crmId, _issue.issueId, typeId, userSession.UserId, userSession.UserNickName,
                                                                            IssueSelfUpdateSystemUpdateOperationResultDes.OPEN_EXE_FAIL.ToString("G"), userSession.DeviceId,
                                                                            IssueSelfUpdateSystemOperationStatus.F.ToString("G"), lIsusfId);
                serviceCloudAdapter.SaveLog(systemLog, _issue.issueId.ToString(), userSession.UserId, userSession.AccessToken);

            }
        }

        /// <summary>
        /// Assembles one system log entry; operationTime is the service clock's current time in the
        /// "yyyy-MM-dd HH:mm:ss" form, with hours from 00 to 23.
        /// </summary>
        private IssueSelfUpdateSystemLog SetSelfUpdateSystemLog(string crmId, int issueId, int typeId, string operationUserId, string operationUser,
                                                                   string operationResultDes, string deviceName, string operationStatus, long isusfId)
        {
            return new IssueSelfUpdateSystemLog()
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
        }

        /// <summary>
        /// Row update button. The row's IssueSelfUpdateSystemFile is the DataContext of the
        /// Border's parent StackPanel, and a sender that is not a Border is ignored. SFT rows go to
        /// the SFT request; every other row goes to the file download and the connector launch.
        /// </summary>
        private void btnUpdate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border))
            {
                return;
            }
            IssueSelfUpdateSystemFile systemFile = new IssueSelfUpdateSystemFile();
            systemFile = (((((Border)sender).Parent as StackPanel).DataContext)) as IssueSelfUpdateSystemFile;
            if (IssueSelfUpdateSystemUpdateType.SFT_AUTHINSTALL.ToString("G").Equals(systemFile.updateType, StringComparison.InvariantCultureIgnoreCase)
                || IssueSelfUpdateSystemUpdateType.SFT_RE_AUTHINSTALL.ToString("G").Equals(systemFile.updateType, StringComparison.InvariantCultureIgnoreCase))
            {
                //授權檔or SFT授權檔 更新序號檢查
                UpdateSFTAuth(systemFile.updateType, systemFile);
            }
            else
            {
                // The row id travels to the connector as text and comes back as isusfId in the
                // failure log.
                string isusfId = systemFile.id.ToString();
                string fileName = systemFile.fileName;
                string fileUrl = systemFile.fileUrl;
                //授權檔更新
                UpdateAuthFile(isusfId, fileName, fileUrl);
            }
        }

        /// <summary>
        /// Row restart button; it finds the row the same way and asks for confirmation before
        /// ReStartController runs.
        /// </summary>
        private void btnReStart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border))
            {
                return;
            }
            IssueSelfUpdateSystemFile systemFile = new IssueSelfUpdateSystemFile();
            systemFile = (((((Border)sender).Parent as StackPanel).DataContext)) as IssueSelfUpdateSystemFile;
            string isusfId = systemFile.id.ToString();
            showReStartWindow(isusfId);
        }

        //开启重启确认弹窗
        public void showReStartWindow(string isusfId)
        {
            // Modal confirmation owned by the hosting window. Only an explicit true result starts
            // the restart, so closing or cancelling the dialog does nothing.
            Window Issue_ReStart = new IssueAuthInstallRestartWindow();
            Issue_ReStart.Owner = Window.GetWindow(this);
            if (Issue_ReStart.ShowDialog() == true)
            {
                ReStartController(isusfId);
            }
        }

        /// <summary>
        /// Detail icon. Here the sender must be an Image, and the DataContext of its parent
        /// StackPanel is the row.
        /// </summary>
        private void btnViewDetail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Image))
            {
                return;
            }
            IssueSelfUpdateSystemFile systemFile = new IssueSelfUpdateSystemFile();
            systemFile = (((((Image)sender).Parent as StackPanel).DataContext)) as IssueSelfUpdateSystemFile;
            string isusfId = systemFile.id.ToString();
            ViewDetail(isusfId);
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Agree button; it passes the row's updateType and id to the activation confirmation.
        /// </summary>
        private void btnAgree_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border))
            {
                return;
            }
            IssueSelfUpdateSystemFile systemFile = new IssueSelfUpdateSystemFile();
            systemFile = (((((Border)sender).Parent as StackPanel).DataContext)) as IssueSelfUpdateSystemFile;
            string isusfId = systemFile.id.ToString();
            showAgreeWindow(systemFile.updateType, isusfId);
        }

        //开启启动前确认弹窗
        public void showAgreeWindow(string updateType, string isusfId)
        {
            // Extracts the authorization text for the dialog from the issue description: the part
            // after the first marker, cut at the second marker when that split gives more than one
            // piece. For example "x<m1>y<m2>z" gives "y", "x<m1>y" gives "y", and no first marker
            // gives the whole description. Empty pieces are dropped, so a description that starts
            // with the first marker yields only one piece and the whole description is used.
            string[] arr = _issueDescription.Split(new string[] { "出貨單號：" }, StringSplitOptions.RemoveEmptyEntries);
            _authDesc = arr.Length > 1 ? (arr[1].Split(new string[] { "注意事項" }, StringSplitOptions.RemoveEmptyEntries).Length>1 ? arr[1].Split(new string[] { "注意事項" }, StringSplitOptions.RemoveEmptyEntries)[0].ToString() : arr[1] ): _issueDescription;
            // The customer name is fetched synchronously so it is ready for the dialog. Both
            // values stay in fields for ProgressDescription.
            _customerName = GetCustomerName();
            Window Issue_Agree = new IssueAuthInstallAgreeWindow(_customerName, _authDesc);
            Issue_Agree.Owner = Window.GetWindow(this);

            // On confirmation the agree record is built with result "1" and no serials and saved
            // without a message box, and the grid reloads if the save succeeds. This step reads
            // _issue.serviceCode, so an Issue must be present.
            if (Issue_Agree.ShowDialog() == true)
            {
                string runType = "agree";
                IssueSelfUpdateInfo info = SetIssueSelfUpdateInfo(updateType, runType, _crmId, _issue.serviceCode, _issueId, isusfId, _accessToken, _userId, "1", "", null, null);
                SaveResult(updateType, _accessToken, _userId,
                           _issueId, isusfId, info, runType, "1", "", null);
            }
        }

        /// <summary>
        /// Runs the customer-info request synchronously and returns its CustomerName. A non-200
        /// status, a null body, a request error and an exception all return an empty string; every
        /// case except the null body is logged.
        /// </summary>
        private string GetCustomerName()
        {
            string customerName = "";
            try
            {
                new AsyncRequestExecuter<BaseResponse<CustomerServiceInfo>>()
                .ConfigureRequest(_issueService.GetIssueCustomerInfo(_issueId, _accessToken))
                .UseResponseHander(res =>
                {
                    if (res.status != 200)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get file name error", res.statusDescription);
                    }
                    else
                    {                        
                        if (res.response == null)
                        {
                            return;
                        }
                        CustomerServiceInfo customer = res.response;
                        customerName = customer.CustomerName;
                    }
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog(LOG_NAME, "get issue customerName error", response.ErrorMessage);
                })
                .ExecuteSynch(false);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "get issue customerName error", ex);
            }
            return customerName;
        }

        //设置对象
        private IssueSelfUpdateInfo SetIssueSelfUpdateInfo(string updateType, string runType, string crmId, string serviceCode, 
                                                           string issueId, string isusfId, string token, 
                                                           string userId, string result, string errMsg, List<Serial> serialList, string machineCode)
        {
            // Builds the three records that are saved together: the row's file record, a system
            // log entry and an issue progress entry. They share the CRM id, issue id, one
            // timestamp and the session user. In this window it is called from CallSFT_API and
            // showAgreeWindow. Success is result "1" for UPDATESERVICE and AUTHINSTALL, but "0",
            // the SFT platform code, for the SFT types.
            var info = new IssueSelfUpdateInfo();
            var systemFile = new IssueSelfUpdateSystemFile();
            var systemLog = new IssueSelfUpdateSystemLog();
            var progress = new IssueProgress();

            // A non-numeric issue id is logged and recorded as 0 in the file and log records,
            // while the progress entry keeps the original string.
            long lIssueId = 0;
            if (!long.TryParse(issueId, out lIssueId))
            {
                LogHelper.ExceptionLog(LOG_NAME, "SetIssueSelfUpdateInfo error, issueId is not long type", issueId);
            }

            systemFile.issueId = systemLog.issueId = lIssueId;
            progress.issueId = issueId;
            systemFile.crmId = systemLog.crmId = progress.crmId = crmId;
            // One timestamp is computed once and reused, and it is also passed to
            // ProgressDescription, so all three records and the progress text show the same time.
            systemFile.operationTime = systemLog.operationTime = progress.processTime = EsCloudDateTimeService.Instence().Now.ToString("yyyy-MM-dd HH:mm:ss");
            UserSession userSession = UserSession.Current;
            systemFile.operationUser = systemLog.operationUser = userSession.UserNickName;
            systemLog.operationUserId = userSession.UserId;
            systemLog.deviceName = userSession.DeviceId;
            progress.processor = userId;
            // Progress entries always start as reply type Q with sync status P; processType and
            // currentStatus are set only inside a matched branch.
            progress.replyType = IssueReplyType.Q.ToString("G");
            progress.syncStatus = "P";
            progress.description = ProgressDescription(updateType, runType, crmId, issueId, isusfId, token, userId, systemFile.operationTime,
                                                        result, errMsg, serialList, machineCode);
            // UPDATESERVICE also needs runType "updateservice" and uses typeId 2. On failure the
            // file record keeps UPDATE_FAIL, while errMsg, when given, replaces it in the log.
            if ("updateservice".Equals(runType, StringComparison.InvariantCultureIgnoreCase)
                && IssueSelfUpdateSystemUpdateType.UPDATESERVICE.ToString("G").Equals(updateType, StringComparison.InvariantCultureIgnoreCase))//系統更新(L0/L1)
            {
                systemFile.updateType = IssueSelfUpdateSystemUpdateType.UPDATESERVICE.ToString("G");
                systemLog.typeId = 2;
                progress.processType = IssueProcessType.Process.ToString("G");
                progress.currentStatus = IssueStatus.C.ToString("G");
                if ("1".Equals(result))//成功
                {
                    systemFile.operationStatus = systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.S.ToString("G");
                    systemFile.operationResultDes = systemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.SUCCESS.ToString("G");
                }
                else//失败
                {
                    systemFile.operationStatus = systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                    systemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G");
                    systemLog.operationResultDes = string.IsNullOrWhiteSpace(errMsg) ? IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G") : errMsg;
                }
            }
            else if (IssueSelfUpdateSystemUpdateType.AUTHINSTALL.ToString("G").Equals(updateType, StringComparison.InvariantCultureIgnoreCase))//授權檔更新(L2)
            {
                systemFile.updateType = IssueSelfUpdateSystemUpdateType.AUTHINSTALL.ToString("G");
                // AUTHINSTALL branches. authinstall (typeId 4) succeeds as file R and log S, with
                // the restart still to do. restart (typeId 5) succeeds as file A and log S, and a
                // failed restart leaves the file at R. agree (typeId 7) always records success and
                // sets the progress status to Y.
                if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//授權檔更新
                {
                    systemLog.typeId = 4;
                    progress.processType = IssueProcessType.Process.ToString("G");
                    progress.currentStatus = IssueStatus.C.ToString("G");
                    if ("1".Equals(result))//成功
                    {
                        systemFile.operationStatus = IssueSelfUpdateSystemOperationStatus.R.ToString("G");
                        systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.S.ToString("G");
                        systemFile.operationResultDes = systemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_SUCCESS_MUST_RESTART.ToString("G");
                    }
                    else
                    {
                        systemFile.operationStatus = systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                        systemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G");
                        systemLog.operationResultDes = string.IsNullOrWhiteSpace(errMsg) ? IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G") : errMsg;
                    }
                }
                else if ("restart".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//授權檔-重新啓動授權文件控管程式
                {
                    systemLog.typeId = 5;
                    if ("1".Equals(result))//成功
                    {
                        progress.processType = IssueProcessType.Process.ToString("G");
                        progress.currentStatus = IssueStatus.C.ToString("G");
                        systemFile.operationStatus = IssueSelfUpdateSystemOperationStatus.A.ToString("G");
                        systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.S.ToString("G");
                        systemFile.operationResultDes = systemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.RESTART_SUCCESS_MUST_AGREE.ToString("G");
                    }
                    else
                    {
                        progress.processType = IssueProcessType.Process.ToString("G");
                        progress.currentStatus = IssueStatus.C.ToString("G");
                        systemFile.operationStatus = IssueSelfUpdateSystemOperationStatus.R.ToString("G");
                        systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                        systemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.RESTART_FAIL.ToString("G");
                        systemLog.operationResultDes = string.IsNullOrWhiteSpace(errMsg) ? IssueSelfUpdateSystemUpdateOperationResultDes.RESTART_FAIL.ToString("G") : errMsg;
                    }
                }
                else if ("agree".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//授權-啓用
                {
                    systemLog.typeId = 7;
                    progress.processType = IssueProcessType.Process.ToString("G");
                    progress.currentStatus = IssueStatus.Y.ToString("G");
                    systemFile.operationStatus = systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.S.ToString("G");
                    systemFile.operationResultDes = systemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.SUCCESS.ToString("G");
                }
            }
            else if (IssueSelfUpdateSystemUpdateType.SFT_AUTHINSTALL.ToString("G").Equals(updateType, StringComparison.InvariantCultureIgnoreCase))//授權檔(序號)
            {
                // For SFT_AUTHINSTALL only the authinstall and agree runTypes are handled.
                systemFile.updateType = IssueSelfUpdateSystemUpdateType.SFT_AUTHINSTALL.ToString("G");
                if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//授權檔更新
                {
                    systemLog.typeId = 4;
                    progress.processType = IssueProcessType.Process.ToString("G");
                    progress.currentStatus = IssueStatus.C.ToString("G");
                    // With code "0", a null serialList is a failure, and any serial with status
                    // "N" is a failure with the serial summary in the log; otherwise the file goes
                    // to A, awaiting agree, with log S. For example statuses [Y, N] fail, while
                    // [Y, Y] and an empty list succeed.
                    if ("0".Equals(result))//成功
                    {
                        if (serialList != null)
                        {
                            if (serialList.Find(x => "N".Equals(x.status)) != null)
                            {
                                systemFile.operationStatus = systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                                systemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G");
                                // The log text joins the update-fail resource and
                                // CombineSerialInfo's summary with a full-width colon.
                                systemLog.operationResultDes = TryFindResource("Update_AuthFile_Fail") as string + "：" + CombineSerialInfo(serialList);
                            }
                            else
                            {
                                systemFile.operationStatus = IssueSelfUpdateSystemOperationStatus.A.ToString("G");
                                systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.S.ToString("G");
                                systemFile.operationResultDes = systemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_SUCCESS_MUST_AGREE.ToString("G");
                            }
                        }
                        else
                        {
                            systemFile.operationStatus = systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                            systemFile.operationResultDes = systemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G");
                        }
                    }
                    else
                    {
                        systemFile.operationStatus = systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                        systemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G");
                        systemLog.operationResultDes = string.IsNullOrWhiteSpace(errMsg) ? IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G") : errMsg;
                    }
                }
                else if ("agree".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//授權-啓用
                {
                    systemLog.typeId = 7;
                    progress.processType = IssueProcessType.Process.ToString("G");
                    progress.currentStatus = IssueStatus.Y.ToString("G");
                    systemFile.operationStatus = systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.S.ToString("G");
                    systemFile.operationResultDes = systemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.SUCCESS.ToString("G");
                }
            }
            else if (IssueSelfUpdateSystemUpdateType.SFT_RE_AUTHINSTALL.ToString("G").Equals(updateType, StringComparison.InvariantCultureIgnoreCase))//SFT授權檔
            {
                // SFT_RE_AUTHINSTALL repeats the authinstall and agree rules and adds apply,
                // recorded as typeId 11.
                systemFile.updateType = IssueSelfUpdateSystemUpdateType.SFT_RE_AUTHINSTALL.ToString("G");
                if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//授權檔更新
                {
                    systemLog.typeId = 4;
                    progress.processType = IssueProcessType.Process.ToString("G");
                    progress.currentStatus = IssueStatus.C.ToString("G");
                    if ("0".Equals(result))//成功
                    {
                        if (serialList != null)
                        {
                            if (serialList.Find(x => "N".Equals(x.status)) != null)
                            {
                                systemFile.operationStatus = systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                                systemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G");
                                systemLog.operationResultDes = TryFindResource("Update_AuthFile_Fail") as string + "：" + CombineSerialInfo(serialList);
                            }
                            else
                            {
                                systemFile.operationStatus = IssueSelfUpdateSystemOperationStatus.A.ToString("G");
                                systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.S.ToString("G");
                                systemFile.operationResultDes = systemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_SUCCESS_MUST_AGREE.ToString("G");
                            }
                        }
                        else
                        {
                            systemFile.operationStatus = systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                            systemFile.operationResultDes = systemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G");
                        }
                    }
                    else
                    {
                        systemFile.operationStatus = systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                        systemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G");
                        systemLog.operationResultDes = string.IsNullOrWhiteSpace(errMsg) ? IssueSelfUpdateSystemUpdateOperationResultDes.UPDATE_FAIL.ToString("G") : errMsg;
                    }
                }
                else if ("apply".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
                {
                    systemLog.typeId = 11;
                    progress.processType = IssueProcessType.Process.ToString("G");
                    progress.currentStatus = IssueStatus.C.ToString("G");
                    // Apply with code "0" starts as CHECKING with log S and drops to APPLY_FAIL
                    // with log F if any serial reports "N"; a null serialList stays CHECKING. A
                    // non-zero code gives APPLY_FAIL, with errMsg in the log when given.
                    if ("0".Equals(result))
                    {
                        systemFile.operationStatus = IssueSelfUpdateSystemOperationStatus.CHECKING.ToString("G");
                        systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.S.ToString("G");
                        systemFile.operationResultDes = systemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.SFT_CHECKING.ToString("G");
                        if (serialList != null)
                        {
                            if (serialList.Find(x => "N".Equals(x.status)) != null)//添加序號信息失敗
                            {
                                systemFile.operationStatus = IssueSelfUpdateSystemOperationStatus.APPLY_FAIL.ToString("G");
                                systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                                systemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.SFT_APPLY_FAIL.ToString("G");
                                systemLog.operationResultDes = string.IsNullOrWhiteSpace(errMsg) ? IssueSelfUpdateSystemUpdateOperationResultDes.SFT_APPLY_FAIL.ToString("G") : errMsg;
                            }
                        }
                    }
                    else
                    {
                        systemFile.operationStatus = IssueSelfUpdateSystemOperationStatus.APPLY_FAIL.ToString("G");
                        systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.F.ToString("G");
                        systemFile.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.SFT_APPLY_FAIL.ToString("G");
                        systemLog.operationResultDes = string.IsNullOrWhiteSpace(errMsg) ? IssueSelfUpdateSystemUpdateOperationResultDes.SFT_APPLY_FAIL.ToString("G") : errMsg;
                    }                    
                }
                else if ("agree".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//授權-啓用
                {
                    systemLog.typeId = 7;
                    progress.processType = IssueProcessType.Process.ToString("G");
                    progress.currentStatus = IssueStatus.Y.ToString("G");
                    systemFile.operationStatus = systemLog.operationStatus = IssueSelfUpdateSystemOperationStatus.S.ToString("G");
                    systemFile.operationResultDes = systemLog.operationResultDes = IssueSelfUpdateSystemUpdateOperationResultDes.SUCCESS.ToString("G");
                }
            }
            // The records are returned without being sent; SaveResult posts them.
            info.issueSelfUpdateSystemFile = systemFile;
            info.issueSelfUpdateSystemLog = systemLog;
            info.issueProgress = progress;
            return info;
        }
        //進度說明
        private string ProgressDescription(string updateType, string runType, string crmId, string issueId, string isusfId, string token, string userId,
                                           string operationTime, string result, string errMsg, List<Serial> serialList, string machineCode)
        {
            // Builds the localized progress note from resource strings. Only the agree, apply and
            // authinstall runTypes, in any case, produce text, and other runTypes return an empty
            // string. Resources fetched without "as string" are appended as objects, so a missing
            // one adds nothing.
            UserSession userSession = UserSession.Current;
            StringBuilder sb = new StringBuilder();
            // Agree lists the update, finish, restart-finished (AUTHINSTALL only) and
            // activation-finished parts, then the time, device and account, then the activation
            // wording with the customer name and authorization text stored by showAgreeWindow.
            if ("agree".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
            {
                sb.Append(TryFindResource("ProgressUpdateAuthFileTitle") as string);
                sb.Append(TryFindResource("ProgressUpdateAuthFileResult") as string);
                sb.Append(TryFindResource("ProgressFinish") as string);
                if (IssueSelfUpdateSystemUpdateType.AUTHINSTALL.ToString("G").Equals(updateType, StringComparison.InvariantCultureIgnoreCase))
                {
                    //完成重啟
                    sb.Append(TryFindResource("ProgressRestartFinish") as string);
                }
                //完成啟用
                sb.Append(TryFindResource("ProgressAgreeFinish") as string);
                sb.Append(",");
                sb.Append(TryFindResource("AgreeTime") as string);
                sb.Append(operationTime);
                sb.Append(",");
                sb.Append(TryFindResource("ProgressDevice"));
                sb.Append(userSession.DeviceId);
                sb.Append(",");
                sb.Append(TryFindResource("ProgressAccount"));
                sb.AppendLine(userSession.UserName);
                sb.Append(TryFindResource("AgreeActivate"));
                sb.AppendLine(TryFindResource("AgreeActivateContent01") as string  );
                sb.Append(TryFindResource("AgreeActivateContent02") as string);
                sb.AppendLine(_customerName);
                sb.Append(TryFindResource("AgreeActivateContent03") as string);
                sb.AppendLine(_authDesc);
            }            
            else if ("apply".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
            {                
                // Apply writes a success or failure heading. Failures add the serial summary and
                // machine code, or the mapped error text, plus a download-failure note whenever
                // downloadSFT is false, followed by the execution time, device and account. A null
                // serialList with code "0" reads as success here.
                sb.Append(TryFindResource("OperationStatusDisplay_Apply02") as string);
                sb.Append(TryFindResource("OperationStatusDisplay_Apply") as string);
                if ("0".Equals(result))//授權檔/SFT授權檔 更新成功
                {
                    if (serialList != null)
                    {
                        if (serialList.Find(x=> "N".Equals(x.status)) != null)//添加序號信息失敗
                        {
                            sb.Append(TryFindResource("OperationStatusDisplay_fail02") as string);
                            sb.Append(",");
                            if (!downloadSFT)
                            {
                                sb.Append(TryFindResource("SFTwarFileDownloadFail") as string);
                                sb.Append(",");
                            }
                            sb.Append(CombineSerialInfo(serialList));
                            sb.Append(",");
                            sb.Append(TryFindResource("APmachineCode"));
                            sb.Append(string.IsNullOrEmpty(machineCode) ? "" : machineCode);
                        }
                        else
                        {
                            sb.Append(TryFindResource("OperationStatusDisplay_success02") as string);
                            if ("0".Equals(result))
                            {
                                if (!downloadSFT)
                                {
                                    sb.Append(",");
                                    sb.Append(TryFindResource("SFTwarFileDownloadFail") as string);
                                }
                            }
                        }
                    } 
                    else
                    {
                        sb.Append(TryFindResource("OperationStatusDisplay_success02") as string);
                        if ("0".Equals(result))
                        {
                            if (!downloadSFT)
                            {
                                sb.Append(",");
                                sb.Append(TryFindResource("SFTwarFileDownloadFail") as string);
                            }
                        }
                    }                                       
                }
                else //失敗
                {
                    sb.Append(TryFindResource("OperationStatusDisplay_fail02") as string );
                    sb.Append(",");
                    if (!downloadSFT)
                    {
                        sb.Append(TryFindResource("SFTwarFileDownloadFail") as string);
                        sb.Append(",");
                    }
                    sb.Append(TryFindResource("FailReason") as string);
                    sb.Append(GetOperationResultDes(updateType, errMsg));
                }
                sb.Append(",");
                sb.Append(TryFindResource("ExecutionTime") as string);
                sb.Append(operationTime);
                sb.Append(",");
                sb.Append(TryFindResource("ProgressDevice"));
                sb.Append(userSession.DeviceId);
                sb.Append(",");
                sb.Append(TryFindResource("ProgressAccount"));
                sb.AppendLine(userSession.UserName);
            }
            else if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase))
            {
                // Authinstall uses the same layout as apply, with update headings. Code "0" with
                // no "N" serial gives finished-but-not-yet-activated text, while a null serialList
                // reads as failure, as it does in SetIssueSelfUpdateInfo.
                sb.Append(TryFindResource("ProgressUpdateAuthFileTitle") as string);
                sb.Append(TryFindResource("ProgressUpdateAuthFileResult") as string);
                if ("0".Equals(result))//授權檔/SFT授權檔 更新成功
                {
                    if (serialList != null)
                    {
                        if (serialList.Find(x => "N".Equals(x.status)) != null)//失敗
                        {
                            sb.Append(TryFindResource("OperationStatusDisplay_fail06") as string);
                            sb.Append(",");
                            if (!downloadSFT)
                            {
                                sb.Append(TryFindResource("SFTwarFileDownloadFail") as string);
                                sb.Append(",");
                            }
                            sb.Append(CombineSerialInfo(serialList));
                            sb.Append(",");
                            sb.Append(TryFindResource("APmachineCode"));
                            sb.Append(string.IsNullOrEmpty(machineCode) ? "" : machineCode);
                        }
                        else
                        {
                            sb.Append(TryFindResource("ProgressFinish") as string);
                            sb.Append(TryFindResource("ProgressAgreeFail") as string);//啟用前
                        }
                    }
                    else
                    {
                        sb.Append(TryFindResource("OperationStatusDisplay_fail06") as string);
                        if (!downloadSFT)
                        {
                            sb.Append(",");
                            sb.Append(TryFindResource("SFTwarFileDownloadFail") as string);
                        }
                    }
                }
                else //失敗
                {
                    sb.Append(TryFindResource("OperationStatusDisplay_fail06") as string);
                    sb.Append(",");
                    if (!downloadSFT)
                    {
                        sb.Append(TryFindResource("SFTwarFileDownloadFail") as string);
                        sb.Append(",");
                    }
                    sb.Append(GetOperationResultDes(updateType, errMsg));
                }
                sb.Append(",");
                sb.Append(TryFindResource("ProgressUpdateTime"));
                sb.Append(operationTime);
                sb.Append(",");
                sb.Append(TryFindResource("ProgressDevice"));
                sb.Append(userSession.DeviceId);
                sb.Append(",");
                sb.Append(TryFindResource("ProgressAccount"));
                sb.AppendLine(userSession.UserName);
            }          
            return sb.ToString();
        }

        //保存結果
        private void SaveResult(string updateType, string token, string userId, 
                                string issueId, string isusfId, IssueSelfUpdateInfo serviceCloudAdapterInfo, 
                                string runType, string result, string errMsg, List<Serial> serialList, bool showMessage = false)
        {
            // Posts the records for one row and then, on the UI thread, shows a summary and
            // refreshes. isSuccess is set only by a 200 response and gates the reload. isShowAgree
            // is set only for an SFT authinstall whose serials all passed, and it opens the agree
            // dialog, which calls SaveResult again with runType agree.
            bool isSuccess = false;
            bool isShowAgree = false;
            new AsyncRequestExecuter<BaseResponseV2>()
            .ConfigureRequest(_issueService.SaveIssueUpdateFileInfo(serviceCloudAdapterInfo, issueId, isusfId, userId, token))
            .UseResponseHander(res =>
            {
                // A non-200 status is logged and leaves isSuccess false, so no reload happens,
                // though the message box can still appear.
                if (res.status == 200)
                {
                    LogHelper.OperationLog(LOG_NAME, "Save ServiceCloudAdapter Result success");
                    isSuccess = true;
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, "Save ServiceCloudAdapter Result fail", res.statusDescription);
                }
            })
            .Error(response =>
            {
                LogHelper.ExceptionLog(LOG_NAME, "Save ServiceCloudAdapter Result error", response.ErrorException);
            })
            .SetFinallyHandler(
                () =>
             {
                 // Runs through the Dispatcher because it shows message boxes, reloads the grid
                 // and may open a dialog.
                 this.Dispatcher.Invoke(new Action(
                                () =>
                                 {
                                     // 訊息顯示成功失敗，刷新
                                     StringBuilder sb = new StringBuilder();
                                     // For SFT types the report header comes first, then text
                                     // chosen by runType. The codes here are the SFT platform's,
                                     // so "0" is success, and a non-empty failing code is shown as
                                     // "code：<code>" before the mapped description. Other
                                     // runTypes, such as agree, add nothing after the header.
                                     if (IssueSelfUpdateSystemUpdateType.SFT_AUTHINSTALL.ToString("G").Equals(updateType, StringComparison.InvariantCultureIgnoreCase)
                                        || IssueSelfUpdateSystemUpdateType.SFT_RE_AUTHINSTALL.ToString("G").Equals(updateType, StringComparison.InvariantCultureIgnoreCase))
                                     {
                                         sb.Append(TryFindResource("ResultReport") as string); //【處理結果報告】
                                         if ("APPLY".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//授權申請
                                         {
                                             if ("0".Equals(result))//成功
                                             {
                                                 if (serialList != null)
                                                 {
                                                     if (serialList.Find(x => "N".Equals(x.status)) != null)//序號登記-失敗
                                                     {
                                                         sb.Append(TryFindResource("OperationStatusDisplay_Apply") as string);
                                                         sb.Append(TryFindResource("OperationStatusDisplay_fail06") as string);
                                                     }
                                                     else//序號登記-成功
                                                     {
                                                         sb.Append(TryFindResource("SFT_Checking02") as string);
                                                     }
                                                 }
                                                 else
                                                 {
                                                     sb.Append(TryFindResource("SFT_Checking02") as string);
                                                 }
                                             }
                                             else//失敗
                                             {
                                                 sb.Append(TryFindResource("OperationStatusDisplay_Apply") as string);
                                                 sb.Append(TryFindResource("OperationStatusDisplay_fail06") as string);                                                 
                                                 if (!"".Equals(result))
                                                 {
                                                     sb.Append(",");
                                                     sb.Append("code：" + result);
                                                 }
                                                 sb.Append(",");
                                                 sb.Append(GetOperationResultDes(updateType, errMsg));
                                             }
                                         } 
                                         else if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//授權檔更新
                                         {
                                             if ("0".Equals(result))//成功
                                             {
                                                 if (serialList != null)
                                                 {
                                                     if (serialList.Find(x => "N".Equals(x.status)) != null)//序號登記-失敗
                                                     {
                                                         sb.Append(TryFindResource("UpdateAuthTitle") as string);
                                                         sb.Append(TryFindResource("OperationStatusDisplay_fail06") as string);
                                                         sb.Append(",");
                                                         sb.Append(CombineSerialInfo(serialList));
                                                     }
                                                     else//序號登記-成功
                                                     {
                                                         sb.Append(TryFindResource("SerialActivate") as string);
                                                         sb.Append(",");
                                                         sb.Append(TryFindResource("CheckAuthContent") as string);
                                                         // Only this path sets isShowAgree, so the agree
                                                         // dialog follows only a serial registration in which
                                                         // every serial passed.
                                                         isShowAgree = true;
                                                     }
                                                 }
                                                 else
                                                 {
                                                     sb.Append(TryFindResource("UpdateAuthTitle") as string);
                                                     sb.Append(TryFindResource("OperationStatusDisplay_fail06") as string);
                                                 }
                                             }
                                             else//失敗
                                             {
                                                 sb.Append(TryFindResource("UpdateAuthTitle") as string);
                                                 sb.Append(TryFindResource("OperationStatusDisplay_fail06") as string);
                                                 if (!"".Equals(result))
                                                 {
                                                     sb.Append(",");
                                                     sb.Append("code：" + result);
                                                 }
                                                 sb.Append(",");
                                                 sb.Append(GetOperationResultDes(updateType, errMsg));                                                
                                             }                                            
                                         }
                                     }
                                     else
                                     {
                                         // For non-SFT types an action title is chosen by runType,
                                         // then success when result is "1" and failure otherwise.
                                         if ("authinstall".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//授權檔更新
                                         {
                                             sb.Append(TryFindResource("SaveResult_update_authInstall") as string);
                                         }
                                         else if ("restart".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//授權檔-重新啓動授權文件控管程式
                                         {
                                             sb.Append(TryFindResource("SaveResult_update_restart") as string);
                                         }
                                         else if ("updateservice".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//系統更新(L0/L1)
                                         {
                                             sb.Append(TryFindResource("SaveResult_update_systemUpdate") as string);
                                         }
                                         else if ("agree".Equals(runType, StringComparison.InvariantCultureIgnoreCase))//授權-啓用
                                         {
                                             sb.Append(TryFindResource("SaveResult_update_agree") as string);
                                         }
                                         if ("1".Equals(result))
                                         {
                                             sb.Append(TryFindResource("SaveResult_update_success") as string);
                                         }
                                         else
                                         {
                                             sb.Append(TryFindResource("SaveResult_update_fail") as string);
                                         }
                                     }
                                     // The box appears only when the caller asks for it:
                                     // CallSFT_API does, showAgreeWindow does not.
                                     if (showMessage)
                                     {
                                         ScpMessageBox.Show(sb.ToString(), MessageBoxImage.Information);
                                     }
                                     if (isSuccess)
                                     {
                                         ReloadAuthInstallInfo();
                                     }
                                     // The reload request is started before the agree dialog
                                     // opens, and the dialog is modal.
                                     if (isShowAgree)
                                     {
                                         showAgreeWindow(updateType, isusfId);
                                     }
                                 }));
             })
            .Execute();
        }

        /// <summary>
        /// Joins the serial results into one line: the serial id, then a success or failure text,
        /// with failures followed by a comma and the remark, and entries separated by ";". For
        /// example [A:Y, B:N "used"] gives "A&lt;ok&gt;;B&lt;fail&gt;,used", and an empty list
        /// gives "". The separator is skipped for any entry whose id equals the last entry's id, so
        /// a repeated id also loses its separator.
        /// </summary>
        private string CombineSerialInfo(List<Serial> serialList)
        {
            string serialResult = "";
            serialList.ForEach(x =>
            {
                serialResult += x.serial;
                serialResult +=  "Y".Equals(x.status) 
                                          ? TryFindResource("RegisterSuccess") as string 
                                          : TryFindResource("RegisterFail") as string;
                if (!"Y".Equals(x.status))
                {
                    serialResult += ",";
                    serialResult += x.remark;
                }
                if (!x.serial.Equals(serialList.Last().serial))
                {
                    serialResult += ";";
                }
            });
            return serialResult;
        }

        /// <summary>
        /// Apply button; it always sends SFT type "1", whatever the row's updateType.
        /// </summary>
        private void btnApply_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border))
            {
                return;
            }
            IssueSelfUpdateSystemFile systemFile = new IssueSelfUpdateSystemFile();
            systemFile = (((((Border)sender).Parent as StackPanel).DataContext)) as IssueSelfUpdateSystemFile;
            SFTApply(systemFile.updateType, systemFile);
        }

        private void SFTApply(string updateType, IssueSelfUpdateSystemFile issue)
        {
            CallSFT_API(updateType, "1", issue);
        }

        /// <summary>
        /// Turns a stored result code into display text. Empty input gives an empty string, and
        /// SUCCESS reads differently for SFT and non-SFT types. Any text not listed, such as an SFT
        /// platform message saved as errMsg, is returned unchanged.
        /// </summary>
        private string GetOperationResultDes(string updateType, string operationResultDes)
        {
            if (string.IsNullOrEmpty(operationResultDes))
            {
                return "";
            }
            string resultHander = "";
            switch (operationResultDes)
            {
                case "OPEN_EXE_FAIL":
                    resultHander = TryFindResource("Open_exe_Fail") as string;
                    break;
                case "AUTHFILE_DOWNLOAD_FAIL":
                    resultHander = TryFindResource("AuthFile_download_Fail") as string;
                    break;
                case "UPDATE_FAIL":
                    resultHander = TryFindResource("Update_AuthFile_Fail") as string;
                    break;
                case "SUCCESS":
                    resultHander = IssueSelfUpdateSystemUpdateType.SFT_AUTHINSTALL.ToString("G").Equals(updateType, StringComparison.InvariantCultureIgnoreCase)
                                   || IssueSelfUpdateSystemUpdateType.SFT_RE_AUTHINSTALL.ToString("G").Equals(updateType, StringComparison.InvariantCultureIgnoreCase)
                                      ? TryFindResource("Update_Agree_Success02") as string
                                      : TryFindResource("Update_Agree_Success") as string;
                    break;
                case "UPDATE_SUCCESS_MUST_RESTART":
                    resultHander = TryFindResource("Update_AuthFile_Success") as string;
                    break;
                case "RESTART_SUCCESS_MUST_AGREE":
                    resultHander = TryFindResource("Update_Restart_Success") as string;
                    break;
                case "RESTART_FAIL":
                    resultHander = TryFindResource("Update_Restart_Fail") as string;
                    break;
                case "INVALID":
                    resultHander = TryFindResource("StatusDisplay_invalid") as string;
                    break;
                case "UPDATE_SUCCESS_MUST_AGREE":
                    resultHander = TryFindResource("Update_Success_Must_Agree") as string;
                    break;
                case "SFT_ADDRESS_NOT_EXIST":
                    resultHander = TryFindResource("SFT_Address_Not_Exist") as string;
                    break;
                case "SFT_API_NO_RESPONSE":
                    resultHander = TryFindResource("SFT_Api_No_Response") as string;
                    break;
                case "SFT_CHECKING":
                    resultHander = TryFindResource("SFT_Checking") as string;
                    break;
                case "SFT_CHECK_PASS":
                    resultHander = TryFindResource("SFT_Check_Pass") as string;
                    break;
                case "SFT_CHECK_REJECT":
                    resultHander = TryFindResource("SFT_Check_Reject") as string;
                    break;
                case "SFT_APPLY_FAIL":
                    resultHander = TryFindResource("SFT_Apply_Fail") as string;
                    break;
                default:
                    resultHander = operationResultDes;
                    break;
            }
            return resultHander;
        }


    }
}
