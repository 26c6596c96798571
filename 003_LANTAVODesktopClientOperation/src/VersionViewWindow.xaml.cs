/*
 * A WPF window that shows the latest patch and release history for one program and lets the user
 * ignore it, request it, or confirm it. The command line sets the product code, program code,
 * versions, operation type and issue id. On load, one asynchronous request fetches the latest
 * patch and fills the list and labels, and the operation type and issue status decide which
 * buttons show. The stored patch response and the parsed arguments are the state that the button
 * handlers later send back through the patch and issue services. Each response or error callback
 * moves its UI work onto the window's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.ErpPatch;
using LANTAVO.Desktop.RestfulService.ErpPatch.Implement;
using LANTAVO.Desktop.RestfulService.ErpPatch.Model;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Common.Command;
using static LANTAVO.Common.NativeMethods.User32;
using LANTAVO.Desktop.Core.Session;
using System.Diagnostics;
using System.Xml;
using System.Windows.Threading;
using Model = LANTAVO.Desktop.RestfulService.Issue.Model;

namespace LANTAVO.Desktop.Client.Operation
{
    /// <summary>
    /// VersionViewWindow.xaml 的互動邏輯
    /// </summary>
    public partial class VersionViewWindow : WindowBase
    {
        #region 變數宣告
        /// <summary>
        /// erp修補服務Client
        /// </summary>
        private IErpPatchService _erpPatchService;

        /// <summary>
        /// Issue id and issue status from the command line, defaulting to empty; the status is
        /// compared against "T" on load to choose the Confirm-mode buttons.
        /// </summary>
        private string _updateIssueId = "";
        private string _issueStatus = "";

        /// <summary>
        /// Issue service client, used to send back or confirm an existing update-request issue
        /// identified by _updateIssueId.
        /// </summary>
        private IIssueService _issueService;

        /// <summary>
        /// 當前客戶關於這個"程式"資訊
        /// </summary>
        private string _productCode;
        /// <summary>
        /// Filled from command-line arguments, the parameterized constructor or a WM_COPYDATA
        /// message, and passed unchanged to the latest-patch request and the built issue.
        /// </summary>
        private string _programCode;
        private string _productVersion;
        private string _programVersion;

        /// <summary>
        /// 取得的最新修補檔信息
        /// </summary>
        private LatestPatchGetResponse _latestPatch;

        /// <summary>
        /// 頁面操作類型，查看或者是驗收
        /// </summary>
        private VersionOperationType _versionOperationType;

        /// <summary>
        /// Shell configuration read once in the constructor; only its ProductFolder is used, to
        /// find the local install directory.
        /// </summary>
        private ShellConfig _shellConfig;

        private IShellConfigService _shellconfigService;

        #endregion

        #region VersionViewWindow()

        /// <summary>
        /// 預設建構式
        /// </summary>
        public VersionViewWindow()
        {
            // Loads the current session language's resources for each listed assembly before
            // InitializeComponent, so resource lookups such as TryFindResource can resolve the
            // strings the window uses.
            LoadLanguageHelper.TryLoadCurrentLanguage(UserSession.Current.Language,
                "LANTAVO.Desktop.RestfulService",
                "LANTAVO.Desktop.WPF.Utility",
                "LANTAVO.Desktop.Core",
                "LANTAVO.Desktop.Components.Core",
                "LANTAVO.Desktop.Client.Operation");
            this.InitializeComponent();

            //設置啟動參數
            if (App.My_CommandArg.ArgPairs.ContainsKey("p"))
            {
                // The "p" argument wins over the session's product code; the one special-cased
                // value is rewritten to "37" and any other value is kept as given.
                this._productCode = App.My_CommandArg.ArgPairs["p"];
                switch(_productCode)
                {
                    case "E10":
                        _productCode = "37";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Without a "p" argument, the product code comes from the logged-in customer's
                // profile, so UserSession.Current must already be populated.
                this._productCode = UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode;
            }
            if (App.My_CommandArg.ArgPairs.ContainsKey("tk"))
                this._programCode = App.My_CommandArg.ArgPairs["tk"];
            if (App.My_CommandArg.ArgPairs.ContainsKey("pv"))
                this._productVersion = App.My_CommandArg.ArgPairs["pv"];
            if (App.My_CommandArg.ArgPairs.ContainsKey("vs"))
                this._programVersion = App.My_CommandArg.ArgPairs["vs"];
            if (App.My_CommandArg.ArgPairs.ContainsKey("type"))
            {
                // Only "View" and "Confirm" are recognised, and any other text falls back to View;
                // if "type" is absent the field keeps its default enum value.
                string str = App.My_CommandArg.ArgPairs["type"];
                switch (str)
                {
                    case "View":
                        this._versionOperationType = VersionOperationType.View;
                        break;
                    case "Confirm":
                        this._versionOperationType = VersionOperationType.Confirm;
                        break;
                    default:
                        this._versionOperationType = VersionOperationType.View;
                        break;
                }
            }
            // The issue id is passed as-is to the send-back and confirm calls; without it those
            // calls receive an empty string.
            if (App.My_CommandArg.ArgPairs.ContainsKey("issueId"))
                this._updateIssueId = App.My_CommandArg.ArgPairs["issueId"];
            if (App.My_CommandArg.ArgPairs.ContainsKey("issuestatus"))
                this._issueStatus = App.My_CommandArg.ArgPairs["issuestatus"];

            // Service clients are created per window; the shell config is read here so
            // GetE10Directory can use it later without another read.
            this._erpPatchService = new ErpPatchService();
            this._issueService = new IssueService();
            this._shellconfigService = new ShellConfigService();
            this._shellConfig = _shellconfigService.Read();
        }

        /// <summary>
        /// 帶參構造
        /// </summary>
        /// <param name="programCode">待修補程式代碼</param>
        /// <param name="productVersion">客戶端產品版本</param>
        /// <param name="programVersion">待修補程式的版本</param>
        public VersionViewWindow(string programCode, string productVersion, string programVersion)
            : this()
        {
            // The default constructor runs first, so these explicit values override anything
            // parsed from the command line, including overwriting them with null if null is
            // passed.
            this._programCode = programCode;
            this._productVersion = productVersion;
            this._programVersion = programVersion;
        }
        #endregion

        #region VersionViewWindow
        /// <summary>
        /// Runs once the window is loaded: it starts the asynchronous patch query and then sets
        /// button visibility right away, without waiting for the response.
        /// </summary>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers this window as the application's main window.
            App.MainWindow = this;
            //获取更新信息
            LoadProgramPatchInfo();
            #region 刷新页面数据

            // Button matrix: View shows Submit and Ignore; Confirm with status "T" shows Confirm
            // and Ignore; Confirm with any other status hides all three.
            if (_versionOperationType == VersionOperationType.Confirm)
            {
                if (_issueStatus == "T")
                {
                    btnSubmitUpdate.Visibility = Visibility.Collapsed;
                    btnConfirmUpdate.Visibility = Visibility.Visible;
                    btnIgnore.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSubmitUpdate.Visibility = Visibility.Collapsed;
                    btnConfirmUpdate.Visibility = Visibility.Collapsed;
                    btnIgnore.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                btnSubmitUpdate.Visibility = Visibility.Visible;
                btnConfirmUpdate.Visibility = Visibility.Collapsed;
                btnIgnore.Visibility = Visibility.Visible;
            }
            #endregion
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {

        }

        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
        }
        #endregion

        #region 加載修補檔信息

        /// <summary>
        /// 加載檔更新資訊
        /// </summary>
        private void LoadProgramPatchInfo()
        {
            // Clears earlier release items so a reload does not append duplicates to the list.
            this.listVersion.Items.Clear();
            // Resets the stored patch to an empty response so the ignore handler has an object to
            // read even before this request returns or if it fails.
            _latestPatch = new LatestPatchGetResponse();
            // The spinner is owned by this window and is handed to the executer, which shows it
            // while the request runs.
            Spinner spinner = new Spinner();
            spinner.Owner = Window.GetWindow(this);
            // The request is built from the current fields at call time; the success callback goes
            // to LatestPatchGetResponseHandler and transport failures go to RequestErrorHandler.
            new AsyncRequestExecuter<LatestPatchGetResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(this._erpPatchService.GetLatestPatch(UserSession.Current.AccessToken, this._productCode, this._programCode, this._productVersion, this._programVersion))
                .UseResponseHander(this.LatestPatchGetResponseHandler)
                .Error(this.RequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// 處理最近修補檔回調
        /// </summary>
        /// <param name="response"></param>
        private void LatestPatchGetResponseHandler(LatestPatchGetResponse response)
        {
            // Controls may only be touched on the UI thread, so the whole update runs through
            // Dispatcher.Invoke.
            Dispatcher.Invoke(new Action(() =>
            {
                // Code "3" is treated as a failure and only logged with the server message; every
                // other code is rendered.
                if (response.Code != "3")
                {
                    //顯示修補數據
                    try
                    {
                        // Code "2" shows the no-newer-version text instead of the has-version
                        // text, and only code "1" shows the base version panel; for example code
                        // "1" shows both the has-version text and the base version.
                        this.txtHasLatestVersion.Visibility = response.Code == "2" ? Visibility.Collapsed : Visibility.Visible;
                        this.txtNoLatestVersion.Visibility = response.Code == "2" ? Visibility.Visible : Visibility.Collapsed;
                        this.spBaseVersion.Visibility = response.Code == "1" ? Visibility.Visible : Visibility.Collapsed;
                        this.txtBaseVersion.Text = response.BaseVersion;
                        this.txtUpdateNum.Text = response.UpdateNum.ToString();
                        // When the server sends no program name, the name is looked up in the
                        // local install's program catalogue by program code, falling back to the
                        // code itself.
                        this.txtProgramName.Text = string.IsNullOrWhiteSpace(response.ProgramName) ? GetProductNameFromLocalDir(response.ProgramCode) : response.ProgramName;
                        // Stored only after the labels are set, so if a step above throws,
                        // _latestPatch stays the empty object created by LoadProgramPatchInfo.
                        this._latestPatch = response;
                        // A null release list leaves the list empty and leaves both the more and
                        // no-more panels as they were.
                        if (response.ReleaseRecords != null)
                        {
                            this.ShowReleaseRecords(response.ReleaseRecords);
                        }
                    }
                    catch (Exception err)
                    {
                        // Any exception while rendering, including an XML load failure or a
                        // non-numeric patch id, is logged under resource "0001" and not shown to
                        // the user.
                        LoggerUtils.ExceptionLog("Operation", TryFindResource("0001") as string, err);
                    }
                }
                else
                {
                    LoggerUtils.ExceptionLog("Operation", TryFindResource("0002") as string, new Exception(response.ErrMsg));
                }

            }));
        }

        /// <summary>
        /// Transport-level failure of the latest-patch request: logs the raw error, then tries to
        /// extract a general server error message before falling back to the RestSharp error text.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<LatestPatchGetResponse> response)
        {
            LoggerUtils.ExceptionLog("Operation", response.ErrorMessage, response.ErrorException);
            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }
            // The message box is shown on the UI thread because this callback is not guaranteed to
            // run there.
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }
        #endregion

        #region 顯示更新履歷信息

        /// <summary>
        /// Adds one expanded item per record, in the order the server returned them.
        /// </summary>
        private void ShowReleaseRecords(List<ReleaseRecord> releaseRecords)
        {
            for (int i = 0; i < releaseRecords.Count; i++)
            {
                this.listVersion.Items.Add(CreateErpPatchListItem(releaseRecords[i], true));
            }
            // Five or more records show the "more" panel and fewer show "no more"; for example 5
            // records show spMore and 4 records show spNoMore.
            this.spMore.Visibility = releaseRecords.Count >= 5 ? Visibility.Visible : Visibility.Collapsed;
            this.spNoMore.Visibility = releaseRecords.Count < 5 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 構造更新履歷展示清單項目
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        private ErpPatchDetailItem CreateErpPatchListItem(ReleaseRecord record, bool isExpand)
        {
            // Builds a display item from one release record; program-specific fields are left
            // empty and the check box is hidden.
            ErpPatchDetailItem item = new ErpPatchDetailItem();
            // Issue sort 4 or higher marks the item as a fatal bug; for example 4 gives true and 3
            // gives false.
            item.IsFatalBug = record.IssueSort >= 4;
            item.IsCheckedVisibility = Visibility.Collapsed;
            item.ProgramCode = "";
            // The patch id is converted through its text form, so a value that is not a valid long
            // throws a FormatException here.
            item.PatchId = long.Parse(record.PatchId.ToString());
            item.ReleaseVersion = record.ReleaseVersion;
            item.ReleaseDesc = record.ReleaseDescription;
            item.ReleaseTime = record.ReleaseTime;
            item.RelateProgram = "";
            item.IsExpand = isExpand;
            item.Margin = new Thickness(30, 0, 0, 10);
            // Width is set only when the list has been laid out; for a list 600 wide the item
            // becomes 550 wide, and at width 0 the item keeps its default width.
            if (listVersion.ActualWidth > 0)
                item.Width = listVersion.ActualWidth - 50;
            // Parses the fixed hex ARGB colour into a brush for the item's flag.
            item.FlagColor = (Brush)new BrushConverter().ConvertFromString("#FF3E4360");
            // Clicking an item toggles its expanded state through the handler below.
            item.MouseLeftButtonDown += Item_MouseLeftButtonDown;
            return item;
        }

        /// <summary>
        /// The sender is always an ErpPatchDetailItem, because this handler is attached only in
        /// CreateErpPatchListItem.
        /// </summary>
        private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as ErpPatchDetailItem).SetExpand();
        }
        #endregion

        #region 反饋不要更新
        /// <summary>
        /// In Confirm mode, "ignore" sends the existing issue back through the issue service; in
        /// View mode it tells the patch service to ignore the latest patch id for the current user
        /// and service code.
        /// </summary>
        private void btnIgnore_Click(object sender, RoutedEventArgs e)
        {
            Spinner spinner = new Spinner();
            spinner.Owner = this;

            if (_versionOperationType == VersionOperationType.Confirm)
            {
                // Both branches share the same response and error handlers, so the user sees the
                // same messages whichever service is called.
                new AsyncRequestExecuter<SimpleResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(_issueService.SendBackUpdateRequestIssue(this._updateIssueId.ToString(), UserSession.Current.AccessToken, ""))
                    .UseResponseHander(this.IgnorePatchResponseHandler)
                    .Error(this.IgnorePatchRequestErrorHandler)
                    .Execute();
            }
            else
            {
                //调用服务
                new AsyncRequestExecuter<SimpleResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(this._erpPatchService.IgnorePatchs(UserSession.Current.AccessToken, UserSession.Current.UserId, this._latestPatch.LatestPatchId.ToString(), UserSession.Current.ServiceCode))
                    .UseResponseHander(this.IgnorePatchResponseHandler)
                    .Error(this.IgnorePatchRequestErrorHandler)
                    .Execute();
            }
        }

        /// <summary>
        /// Code "0" is success and shows the localized "Ignored" message; any other code shows the
        /// server's error text and logs it.
        /// </summary>
        private void IgnorePatchResponseHandler(SimpleResponse response)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (response.Code == "0")
                {
                    ScpMessageBox.Show(this, TryFindResource("Ignored") as string, MessageBoxImage.Information);
                }
                else
                {
                    ScpMessageBox.Show(this, response.ErrMsg, MessageBoxImage.Error);
                    LoggerUtils.ExceptionLog("Operation", TryFindResource("0003") as string, new Exception(response.ErrMsg));
                }
            }));
        }

        /// <summary>
        /// Same error flow as RequestErrorHandler: log raw details, prefer the analysed general
        /// error, otherwise use the transport error message.
        /// </summary>
        private void IgnorePatchRequestErrorHandler(IRestResponse<SimpleResponse> response)
        {
            LoggerUtils.ExceptionLog("Operation", response.ErrorMessage, response.ErrorException);
            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }
        #endregion

        #region 反饋要更新
        /// <summary>
        /// Builds the update-request issue from the current fields and hands it to the appointment
        /// dialog, which is shown modally.
        /// </summary>
        private void btnSubmitUpdate_Click(object sender, RoutedEventArgs e)
        {
            //构造issue
            Issue issue = GetIssue();

            AppointmentOptionWindow window = new AppointmentOptionWindow();
            window._issue = issue;//经验证需要提交ERP补丁更新问题时，此issue数据会带到AppointmentOptionWindow窗体返回添加预约后再提交
            window.ShowDialog();
        }
        #endregion

        #region 提交issue请求执行

        /// <summary>
        /// 提交issue数据请求
        /// </summary>
        /// <param name="response"></param>
        /// 修改说明：2019-07-30 issue862
        private static void RequestErrorHandler(IRestResponse<SubmitResponse> response)
        {
            // Logs the transport error and shows it as an information box; this version does not
            // go through Dispatcher, so it must be called on the UI thread.
            LoggerUtils.ExceptionLog("Operation", response.ErrorMessage, response.ErrorException);
            ScpMessageBox.Show(response.ErrorMessage, MessageBoxImage.Information);
        }

        /// <summary>
        /// On code "0" shows the localized submission message; otherwise shows a generic failure
        /// message and logs the server's error text.
        /// </summary>
        private void SubmitResponseHandler(SubmitResponse response)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // The try only guards the message box itself; a failure there is logged under
                // "0007".
                if (response.Code == "0")
                {
                    try
                    {
                        ScpMessageBox.Show(this, TryFindResource("Submission") as string, MessageBoxImage.Information);
                    }
                    catch (Exception err)
                    {
                        LoggerUtils.ExceptionLog("Operation", TryFindResource("0007") as string, err);
                    }
                }
                else
                {
                    ScpMessageBox.Show(this, TryFindResource("SubmitError") as string, MessageBoxImage.Error);
                    LoggerUtils.ExceptionLog("Operation", TryFindResource("0008") as string, new Exception(response.ErrMsg));
                }
            })); ;
        }
        #endregion

        #region 驗收通過構造issue
        /// <summary>
        /// 創建issue數據
        /// </summary>
        /// <returns></returns>
        private Issue GetIssue()
        {
            // Builds an update-type issue ("U") with status "C" and sync status "Z", tying it to
            // the latest patch id and the current program code and versions.
            Issue issue = new Issue()
            {
                serviceCode = UserSession.Current.ServiceCode,
                productCode = this._productCode,
                productVersion = this._productVersion,
                submitTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                userContact =
                {
                    userId = UserSession.Current.UserId,
                    name = UserSession.Current.UserNickName,
                    phone01 = UserSession.Current.UserCellPhone,
                    phone02 = "",
                    email = UserSession.Current.UserMail,
                    qq = ""
                },
                issueDescription = txtProgramName.Text + this.TryFindResource("Update"),
                issueStack = "",
                userId = UserSession.Current.UserId,
                submitWay = "SCP_" + VersionHelper.GetVersion(),
                issueStatus = "C",
                issueAttachments = new List<IssueAttachment>(),
                requestPatchId = this._latestPatch.LatestPatchId,
                programCode = this._programCode,
                programVersion = this._programVersion,
                issueType = "U",
                syncStatus = "Z"
            };
            return issue;
        }

        #endregion

        #region more
        /// <summary>
        /// 加載更多
        /// </summary>
        private void spMore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
        #endregion

        #region 驗收完成

        /// <summary>
        /// Confirms the issue given by the "issueId" argument through the issue service, with a
        /// spinner shown while the call runs.
        /// </summary>
        private void btnConfirmUpdate_Click(object sender, RoutedEventArgs e)
        {
            Spinner spinner = new Spinner();
            spinner.Owner = this;

            //调用服务
            new AsyncRequestExecuter<Model.IssuePutResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(_issueService.ConfirmUpdateRequestIssue(this._updateIssueId.ToString(), UserSession.Current.AccessToken, ""))
                .UseResponseHander(this.ConfirmResponseHandler)
                .Error(this.ConfirmRequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// Transport failures of the confirm call follow the same log, analyse, then show pattern
        /// as the other error handlers.
        /// </summary>
        private void ConfirmRequestErrorHandler(IRestResponse<Model.IssuePutResponse> response)
        {
            LoggerUtils.ExceptionLog("Operation", response.ErrorMessage, response.ErrorException);
            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// Success is code "0"; any other code shows and logs the localized ConfirmFailed text,
        /// with the server message only in the logged exception.
        /// </summary>
        private void ConfirmResponseHandler(Model.IssuePutResponse response)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (response.Code == "0")
                {
                    try
                    {
                        ScpMessageBox.Show(this, TryFindResource("ConfirmSuccess") as string, MessageBoxImage.Information);
                    }
                    catch (Exception err)
                    {
                        LoggerUtils.ExceptionLog("Operation", TryFindResource("0007") as string, err);
                    }
                }
                else
                {
                    ScpMessageBox.Show(this, TryFindResource("ConfirmFailed") as string, MessageBoxImage.Error);
                    LoggerUtils.ExceptionLog("Operation", TryFindResource("ConfirmFailed") as string, new Exception(response.ErrMsg));
                }
            }));
        }
        #endregion

        #region 读取本地目录获取对应的产品名称
        /// <summary>
        /// 获取本地安装路径下的产品名称---2019-04-02 issue:690
        /// </summary>
        /// <param name="programeCode"></param>
        /// <returns></returns>
        private string GetProductNameFromLocalDir(string programeCode)
        {
            // If GetE10Directory returns "", Path.Combine yields a relative path, so the catalogue
            // file is then looked for under the process's current directory.
            string programInfoContainerFilePath = Path.Combine(GetE10Directory(), @"BusinessObjects\ProgramInfoContainerElement", @"ProgramInfoContainer.dcxml");
            if (File.Exists(programInfoContainerFilePath))
            {
                var xmlDoc = new XmlDocument();
                // Clearing the resolver stops the XML loader from resolving external DTDs or
                // entities while reading the local file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(programInfoContainerFilePath);
                // Scans each ProgramInfo node and returns the DisplayName of the first node whose
                // TypeKey text equals the code exactly; a match without a DisplayName is skipped
                // and the scan continues.
                System.Xml.XmlNodeList infoNodes = xmlDoc.SelectNodes("ProgramInfoContainer/ProgramInfos/ProgramInfo");
                foreach (System.Xml.XmlNode infoNode in infoNodes)
                {
                    var typeKeyNode = infoNode.SelectSingleNode("TypeKey");
                    if (typeKeyNode != null && typeKeyNode.InnerText == programeCode)
                    {
                        var displayNode = infoNode.SelectSingleNode("DisplayName");
                        if (displayNode != null)
                            return displayNode.InnerText;
                    }
                }
            }
            // With no file or no usable match, the program code itself is returned, so the caller
            // always gets a non-null label when the code is non-null.
            return programeCode;
        }
        /// <summary>
        /// 获取E10安装目录
        /// </summary>
        /// <returns></returns>
        private string GetE10Directory()
        {
            // Any exception, such as a null ProductFolder in Path.Combine or access denied on a
            // process's MainModule, is logged and the method returns "".
            try
            {
                // A folder counts as the install directory only if it contains Default.dcc; the
                // configured folder is checked before any running process.
                String productPath = _shellConfig.ProductFolder;
                if (File.Exists(Path.Combine(productPath, @"Default.dcc")))
                {
                    return productPath;
                }
                // Falls back to running processes with this fixed name and uses the folder of the
                // first one whose executable sits next to Default.dcc.
                Process[] localByName = Process.GetProcessesByName("Zentelix.Client.Start");
                for (int i = 0; i < localByName.Length; i++)
                {
                    productPath = new FileInfo(localByName[i].MainModule.FileName).DirectoryName;
                    if (File.Exists(Path.Combine(productPath, @"Default.dcc")))
                    {
                        return productPath;
                    }
                }
            }
            catch (Exception err)
            {
                LoggerUtils.ExceptionLog("Operation", TryFindResource("GetE10DirectoryError") as string, err);
            }
            return "";
        }
        #endregion

        #region

        /// <summary>
        /// 视图重新加载
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="msg"></param>
        /// <param name="wideParam"></param>
        /// <param name="longParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wideParam, IntPtr longParam, ref bool handled)
        {
            IntPtr rt = IntPtr.Zero;
            switch (msg)
            {
                // Handles WM_COPYDATA: the sender's text is split on single spaces and parsed like
                // a command line, so an argument value containing a space is split apart.
                case WM_COPYDATA:
                    // Copies the COPYDATASTRUCT that lParam points to into a managed structure so
                    // its text can be read.
                    var cds = (CopyDataStruc)Marshal.PtrToStructure(longParam, typeof(CopyDataStruc));
                    // An empty payload leaves all fields unchanged.
                    if (cds.lpData != "")
                    {
                        //设置启动参数                        
                        var commandArg = CommandLine.Parse(cds.lpData.Split(' '));
                        // Unlike the constructor, any value other than the special-cased one is
                        // rewritten to "08" here instead of being kept.
                        if (commandArg.ArgPairs.ContainsKey("p"))
                        {
                            this._productCode = commandArg.ArgPairs["p"];
                            switch (_productCode)
                            {
                                case "E10":
                                    _productCode = "37";
                                    break;
                                default:
                                    _productCode = "08";
                                    break;
                            }

                        }
                        else
                        {
                            // Without "p" the product code is reset from the session, so a message
                            // that omits it discards the earlier command-line value.
                            this._productCode = UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode;
                        }

                        if (commandArg.ArgPairs.ContainsKey("tk"))
                            this._programCode = commandArg.ArgPairs["tk"];
                        if (commandArg.ArgPairs.ContainsKey("pv"))
                            this._productVersion = commandArg.ArgPairs["pv"];
                        if (commandArg.ArgPairs.ContainsKey("vs"))
                            this._programVersion = commandArg.ArgPairs["vs"];
                        if (commandArg.ArgPairs.ContainsKey("type"))
                        {
                            string str = commandArg.ArgPairs["type"];
                            switch (str)
                            {
                                case "View":
                                    this._versionOperationType = VersionOperationType.View;
                                    break;
                                case "Confirm":
                                    this._versionOperationType = VersionOperationType.Confirm;
                                    break;
                                default:
                                    this._versionOperationType = VersionOperationType.View;
                                    break;
                            }
                        }
                        // Only the listed arguments are read here; "issuestatus" is not, so
                        // _issueStatus keeps its startup value, and nothing is reloaded from this
                        // method.
                        if (commandArg.ArgPairs.ContainsKey("issueId"))
                            this._updateIssueId = commandArg.ArgPairs["issueId"];
                    }
                    break;
            }
            // Always returns zero and never sets handled, so the message still reaches any other
            // handler in the chain.
            return rt;
        }
        #endregion
    }
}
