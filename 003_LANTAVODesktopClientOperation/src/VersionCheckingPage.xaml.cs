/*
 * Finds released patches that the customer's servers still lack and lets the user request or
 * ignore each one. CheckERPPatch sends one asynchronous query per selected module. For each server
 * role, the results are compared with the installed versions reported by the AP server, whose
 * address is read from Default.dcc. Newer patches appear in three expanders grouped by IssueSort,
 * and progress goes out through the ERPPatchChecking event. Check progress lives in static fields
 * shared by every page instance. CheckERPPatch must run first because it creates the services that
 * the submit, ignore and module paths use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.IO;
using System.Xml;

using Zentelix.EsClient.Appilication;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.Core.Services;
using LANTAVO.Desktop.RestfulService.ErpPatch;
using LANTAVO.Desktop.RestfulService.ErpPatch.Implement;
using LANTAVO.Desktop.RestfulService.ErpPatch.Model;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core.Session;
using System.Threading.Tasks;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Configuration;

namespace LANTAVO.Desktop.Client.Operation
{
    /// <summary>
    /// VersionCheckingPage.xaml 的交互逻辑
    /// </summary>
    public partial class VersionCheckingPage : CNavPage
    {
        //ERP缺陷检测 完成后处理 
        public EventHandler<CheckingEventArgs> ERPPatchChecking;
        /// <summary>
        /// These services are created in InitializaCheckState, so they stay null until
        /// CheckERPPatch has run at least once.
        /// </summary>
        private IErpPatchService _erpPatchService;
        private IIssueService _issueService;
        private IShellConfigService _shellconfigService;

        /// <summary>
        /// Holds the patches already shown during the current check; it prevents duplicates, and
        /// its count is reported as the number of needed updates.
        /// </summary>
        private List<ReleasedPatch> _needUpdatePatchList = new List<ReleasedPatch>();
        /// <summary>
        /// This field and the ones below are static, so every instance of the page shares one check
        /// state; a second page starting or cancelling a check changes what the first one sees.
        /// </summary>
        private static int _checkPercent = 0;
        /// <summary>
        /// Set only after all module requests are issued, and the completion test in
        /// CheckModulePatchHandler requires it to be true.
        /// </summary>
        private static bool _isChecking = false;
        /// <summary>
        /// Holds the list passed to CheckERPPatch itself, not a copy, so clearing it at completion
        /// also empties the caller's list.
        /// </summary>
        private static List<string> _checkingModuleList = new List<string>();
        /// <summary>
        /// Module codes whose request has finished, successfully or not; their distinct count is
        /// compared with the checking list to detect completion.
        /// </summary>
        private static List<string> _checkedModuleList = new List<string>();
        /// <summary>
        /// Set by CancelCheck and read by the loop and the handlers; it is reset to false once the
        /// cancellation has been reported.
        /// </summary>
        private static bool _isCancel = false;
        /// <summary>
        /// The product code comes from the session and the version from the AP server; both are
        /// sent with patch queries and copied into submitted issues.
        /// </summary>
        private string _productCode;
        private string _productVersion;
        /// <summary>
        /// Read in InitializaCheckState; its ProductFolder is the first place searched for
        /// Default.dcc.
        /// </summary>
        private ShellConfig _shellConfig;
        public VersionCheckingPage()
        {
            InitializeComponent();
            // Headers come from resource keys, so a missing key leaves the header null instead of
            // throwing.
            this.exFatalBug.HeaderTitle = TryFindResource("FatalBug") as string;
            this.exABug.HeaderTitle = TryFindResource("ABug") as string;
            this.exNomalBug.HeaderTitle = TryFindResource("NomalBug") as string;
        }


        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);          
        } 

        private void CNavPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 检测用户版本
        /// </summary>
        public void CheckERPPatch(List<string> moduleSelectedList)
        {
            // ERPPatchChecking is invoked without a null check, so a handler must be attached
            // before checking starts or a NullReferenceException is thrown.
            ERPPatchChecking(this, new CheckingEventArgs(10, TryFindResource("Check") as string, "", false));
            //检查之前初始化
            InitializaCheckState();
            //获取产品代号和版本
            GetProductVersion();
            // Assigned before any request is sent, so the completion count knows how many modules
            // to wait for.
            _checkingModuleList = moduleSelectedList;
            for (int i = 0; i < moduleSelectedList.Count; i++)
            {
                // Cancelling only stops further requests from being issued; requests already sent
                // still complete and reach the handlers, which test the flag themselves.
                if (_isCancel == true)
                {
                    break;
                }

                string module = moduleSelectedList[i];

                // Responses go to CheckModulePatchHandler, which may run before this loop has
                // finished.
                new AsyncRequestExecuter<ReleasedPatchGetResponse>()
                    .ConfigureRequest(_erpPatchService.GetReleasedPatchs(UserSession.Current.AccessToken,
                        _productCode, _productVersion, module))
                    .UseResponseHander(CheckModulePatchHandler)
                    .Error(errorResponse =>
                    {
                        // On failure the module is still marked as checked and the handler gets
                        // null, so the cancel and completion checks still run for this module.
                        RequestErrorHandler(errorResponse);
                        _checkedModuleList.Add(module);
                        CheckModulePatchHandler(null);
                    })
                    .Execute();
            }

            // Because this is set after the loop, a handler that runs before this line does not
            // report completion; only later ones can.
            _isChecking = true;

            // If the loop broke on cancellation, the cancelled state is reported here and both
            // flags are reset for the next check.
            if (_isCancel == true)
            {
                ERPPatchChecking(this, new CheckingEventArgs(_checkPercent, TryFindResource("Cancelled") as string, true));
                _isChecking = false;
                _isCancel = false;
            }
        }

        /// <summary>
        /// Resets the shared progress state and recreates the services before each check.
        /// </summary>
        private void InitializaCheckState()
        {
            exFatalBug.Visibility = Visibility.Collapsed;
            exABug.Visibility = Visibility.Collapsed;
            exNomalBug.Visibility = Visibility.Collapsed;
            _checkPercent = 0;
            _checkingModuleList.Clear();
            _checkedModuleList.Clear();
            _needUpdatePatchList.Clear();
            _isChecking = false;
            _erpPatchService = new ErpPatchService();
            _issueService = new IssueService();

            _shellconfigService = new ShellConfigService();
            // Reading the config on every check picks up a changed product folder.
            _shellConfig = _shellconfigService.Read();
            // Assumes the session already holds the customer's product info.
            _productCode = UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode;
        }

        /// <summary>
        /// 取消检测
        /// </summary>
        public void CancelCheck()
        {
            // Only raises the flag and reports an in-progress message; the Cancelled report comes
            // from CheckERPPatch or from the next handler that runs.
            _isCancel = true;
            ERPPatchChecking(this, new CheckingEventArgs(_checkPercent, TryFindResource("BeingCancelled") as string, "", false));
        }

        /// <summary>
        /// 提交升级更新请求
        /// </summary>
        public void SubmitSelectedUpdateRequest()
        {
            // Walks the three expanders in turn and sends one update request per ticked item;
            // items are removed later, by the response handler, only when the server accepts them.
            foreach (ErpPatchListItem item in exFatalBug.CExpanderContent.Items)
            {
                if (item.IsChecked)
                {
                    SubmitSelectedUpdateRequest(exFatalBug.CExpanderContent, item);
                }
            }

            foreach (ErpPatchListItem item in exABug.CExpanderContent.Items)
            {
                if (item.IsChecked)
                {
                    SubmitSelectedUpdateRequest(exABug.CExpanderContent, item);
                }
            }

            foreach (ErpPatchListItem item in exNomalBug.CExpanderContent.Items)
            {
                if (item.IsChecked)
                {
                    SubmitSelectedUpdateRequest(exNomalBug.CExpanderContent, item);
                }
            }
        }

        /// <summary>
        /// Sends the same request as the per-item submit button, but on success the item is removed
        /// from its list instead of a message being shown.
        /// </summary>
        private void SubmitSelectedUpdateRequest(ListBox content, ErpPatchListItem item)
        {
            Issue issue = GetIssue(item);

            var spinner = new Spinner();
            spinner.Owner = Window.GetWindow(this);
            new AsyncRequestExecuter<SubmitResponse>()
                .ConfigureRequest(_issueService.SubmitUpdateRequestIssue(issue, UserSession.Current.UserId, UserSession.Current.AccessToken))
                .UseResponseHander(SubmitSelectedResponseHandler(content, item))
                .Error(SubmitSelectedErrorHandler)
                .Execute();
        }
        /// <summary>
        /// Returns a closure that captures the list and the item, so each response removes exactly
        /// the item it was sent for.
        /// </summary>
        private Action<SubmitResponse> SubmitSelectedResponseHandler(ListBox content, ErpPatchListItem item)
        {
            return (response) =>
            {
                // Runs on the page's dispatcher because ListBox items must be changed on the
                // thread that owns them.
                this.Dispatcher.Invoke(() =>
                {
                    // Code "0" is treated as success by every response handler here; any other
                    // code is logged with the server's ErrMsg.
                    if (response.Code == "0")
                    {
                        try
                        {
                            content.Items.Remove(item);
                        }
                        catch (Exception e)
                        {
                            LoggerUtils.ExceptionLog("Operation", this.TryFindResource("0007") as string, e);
                        }
                    }
                    else
                    {
                        LoggerUtils.ExceptionLog("Operation", this.TryFindResource("0008") as string, new Exception(response.ErrMsg));
                    }
                });
            };
        }
        /// <summary>
        /// Static, so the message is looked up in application resources rather than the page's.
        /// </summary>
        private static void SubmitSelectedErrorHandler(RestSharp.IRestResponse<SubmitResponse> response)
        {
            LoggerUtils.ExceptionLog("Operation", Application.Current.TryFindResource("0008") as string, new Exception(response.ErrorMessage));
        }

        /// <summary>
        /// 模块的补丁查询结果处理
        /// </summary>
        /// <param name="response"></param>
        private void CheckModulePatchHandler(ReleasedPatchGetResponse response)
        {
            // A null response means the request failed and the error callback already recorded the
            // module, so only the cancel and completion checks below run.
            if (response != null)
            {
                // Patches in a response that arrives after cancellation are ignored, but the
                // module still counts as checked.
                if (response.Code == "0" && _isCancel == false)
                {

                    List<ReleasedPatch> patchs = response.ReleasedPatchs;
                    if (patchs != null)
                    {
                        // The same patch list is checked against each of the three server roles; a
                        // patch flagged for more than one role is shown once because of the
                        // duplicate test in ShowCheckResItem.
                        CheckServer("APSERVER", patchs);
                        CheckServer("DEPLOYSERVER", patchs);
                        CheckServer("WEBSERVER", patchs);
                    }
                }
                // Relies on the response carrying the module code it was requested for, since that
                // code is what the completion count compares.
                _checkedModuleList.Add(response.ModuleCode);
            }

            // The handler that sees the flag reports Cancelled and clears it, so only the first
            // handler after cancelling sends that report.
            if (_isCancel == true)
            {
                ERPPatchChecking(this, new CheckingEventArgs(_checkPercent, TryFindResource("Cancelled") as string, true));
                _isChecking = false;
                _isCancel = false;
            }


            // Distinct counts make repeated codes harmless: with modules A, A, B selected,
            // completion needs two distinct checked codes, not three.
            if (_isChecking && _checkedModuleList.Distinct().ToList().Count >= (_checkingModuleList.Distinct().ToList().Count))
            {
                // The third argument is the number of patches needing an update, sent as text with
                // a fixed 100 percent.
                ERPPatchChecking(this, new CheckingEventArgs(100, TryFindResource("Checked") as string, this._needUpdatePatchList.Count.ToString(), true));
                _checkingModuleList.Clear();
                _checkedModuleList.Clear();
                _isChecking = false;
            }
        }

        /// <summary>
        /// Handles patch-query failures by logging only, since the caller then marks the module as
        /// checked.
        /// </summary>
        private static void RequestErrorHandler(RestSharp.IRestResponse<ReleasedPatchGetResponse> response)
        {
            LoggerUtils.ExceptionLog("Operation", response.ErrorMessage, response.ErrorException);
        }

        /// <summary>
        /// 服务器补丁检测
        /// </summary>
        /// <param name="serverRole"></param>
        /// <param name="patchs"></param>
        private void CheckServer(string serverRole, List<ReleasedPatch> patchs)
        {
            // Checked again because a cancellation can arrive between the server roles of one
            // response.
            if (_isCancel == true)
            {
                return;
            }
            // Asks the AP server for the installed versions of these patches' programs under this
            // role; failures give an empty list, not null.
            List<PatchVersion> currentVersions = GetCurrentVersion(serverRole, patchs);
            if (currentVersions != null)
            {
                CheckPatchs(patchs, currentVersions);
            }
        }

        /// <summary>
        /// 所有补丁检查
        /// </summary>
        /// <param name="patchs">发布的补丁</param>
        /// <param name="currentVersions">查出来的 目标服务器上所有补丁信息</param>
        private void CheckPatchs(List<ReleasedPatch> patchs, List<PatchVersion> currentVersions)
        {
            // The progress text is updated for each patch using the last stored percentage; only
            // ShowCheckResItem computes a new one.
            foreach (ReleasedPatch patch in patchs)
            {
                if (_isCancel == true)
                {
                    return;
                }
                ERPPatchChecking(this, new CheckingEventArgs(_checkPercent, TryFindResource("Checking") as string + patch.ProgramName + " ... ...", "", false));

                // Matches by program code; a patch whose program the server does not report is
                // listed as missing, so an empty version list lists every patch.
                PatchVersion current = currentVersions.Find(o => o.ProgramCode == patch.ProgramCode);
                if (current != null)
                {
                    // Only a strictly newer release is listed; equal versions compare as 0 and are
                    // skipped.
                    if (CompareVersion(patch.ProgramVersion, current.ProgramVersion) > 0)
                    {
                        ShowCheckResItem(patch);
                    }
                }
                else
                {
                    ShowCheckResItem(patch);
                }
            }
        }

        private void ShowCheckResItem(ReleasedPatch patch)
        {
            // Dispatcher.Invoke runs this body on the UI thread one call at a time, so the
            // duplicate test and the add cannot interleave with another result.
            this.Dispatcher.Invoke((System.Action)(() =>
            {
                // The three role checks pass the same list objects, so a repeated patch is the
                // same instance and is skipped here.
                if (_needUpdatePatchList.Contains(patch))
                {
                    return;
                }
                int checkPercent = _checkPercent;
                // IssueSort 4 goes to exFatalBug, 3 to exABug, and 2 or any other value to
                // exNomalBug.
                switch (patch.IssueSort)
                {
                    case 4:
                        this.exFatalBug.Visibility = Visibility.Visible;
                        this.exFatalBug.CExpanderContent.Items.Add(CreateErpPatchListItem(patch));
                        break;
                    case 3:
                        this.exABug.Visibility = Visibility.Visible;
                        this.exABug.CExpanderContent.Items.Add(CreateErpPatchListItem(patch));
                        break;
                    case 2:
                        this.exNomalBug.Visibility = Visibility.Visible;
                        this.exNomalBug.CExpanderContent.Items.Add(CreateErpPatchListItem(patch));
                        break;
                    default:
                        this.exNomalBug.Visibility = Visibility.Visible;
                        this.exNomalBug.CExpanderContent.Items.Add(CreateErpPatchListItem(patch));
                        break;
                }
                _needUpdatePatchList.Add(patch);//保存表示此文件需要升级，升级操作需要
                // This guard avoids dividing by zero; with no modules, the reported percentage
                // stays at the stored value.
                if (_checkingModuleList.Distinct().ToList().Count != 0)
                {
                    // Uses decimal division and then rounds up: 1 of 3 modules checked gives 33.33
                    // and reports 34, while 3 of 4 gives exactly 75.
                    checkPercent = int.Parse((Math.Ceiling((decimal)_checkedModuleList.Distinct().ToList().Count / _checkingModuleList.Distinct().ToList().Count * 100)).ToString());
                }
                ERPPatchChecking(this, new CheckingEventArgs(checkPercent, TryFindResource("Checking") as string + patch.ProgramName + " ... ...", _needUpdatePatchList.Count.ToString(), false));
            }));
        }

        /// <summary>
        /// 创建显示Erp补丁信息列表
        /// </summary>
        /// <param name="patch"></param>
        /// <returns></returns>
        private ErpPatchListItem CreateErpPatchListItem(ReleasedPatch patch)
        {
            // New items start ticked, so the bulk submit includes every listed patch unless the
            // user unticks it.
            ErpPatchListItem item = new ErpPatchListItem();
            item.IsChecked = true;
            item.IsCheckedVisibility = Visibility.Visible; //项背后的选中checkbox
            item.IsExpand = true;
            item.ProgramCode = patch.ProgramCode;
            // The later int.Parse in GetIssue expects the id to fit in an int.
            // A larger value throws an overflow exception when the issue is built.
            item.PatchId = patch.PatchId;
            item.ReleaseProgram = patch.ProgramName;
            item.ReleaseDesc = patch.LatestReleaseDesc;
            item.ReleaseTime = patch.ReleaseTime;
            item.RelateProgram = "";
            item.Margin = new Thickness(30, 0, 0, 10);
            // ActualWidth is 0 before layout, and 0 - 120 would be an invalid negative width.
            if (this.ActualWidth > 0)
            {
                item.Width = this.ActualWidth - 120;
            }
            switch (patch.IssueSort)
            {
                case 4:
                    item.FlagColor = new BrushConverter().ConvertFromString("#FF3E4360") as Brush;
                    break;
                case 3:
                    item.FlagColor = new BrushConverter().ConvertFromString("#FF3E4360") as Brush;
                    break;
                case 2:
                    item.FlagColor = new BrushConverter().ConvertFromString("#FF3E4360") as Brush;
                    break;
                default:
                    item.FlagColor = new BrushConverter().ConvertFromString("#FF3E4360") as Brush;
                    break;
            }
            // Each item's own buttons route to the single-item submit and ignore handlers.
            item.btnSubmit_Clicked += Item_btnSubmit_Clicked;
            item.btnIgnore_Clicked += Item_btnIgnore_Clicked;
            return item;
        }
        /// <summary>
        /// 忽略补丁事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_btnIgnore_Clicked(object sender, EventArgs e)
        {
            // A sender that is not a list item is ignored.
            ErpPatchListItem item = sender as ErpPatchListItem;
            if (item != null)
            {
                var spinner = new Spinner();
                spinner.Owner = Window.GetWindow(this);

                // Sends the item's PatchId as text; the item stays in its list whatever the
                // outcome.
                new AsyncRequestExecuter<SimpleResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(_erpPatchService.IgnorePatchs(UserSession.Current.AccessToken,
                        UserSession.Current.UserId, item.PatchId.ToString(), UserSession.Current.ServiceCode))
                    .UseResponseHander(IgnorePatchResponseHandler)
                    .Error(IgnorePatchRequestErrorHandler)
                    .Execute();
            }
        }

        /// <summary>
        /// Shows the user either the success message or the server's error message; failures are
        /// also logged.
        /// </summary>
        private void IgnorePatchResponseHandler(SimpleResponse response)
        {
            this.Dispatcher.Invoke(() =>
                {
                    if (response.Code == "0")
                    {
                        ScpMessageBox.Show(Window.GetWindow(this), TryFindResource("Ignored") as string, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        ScpMessageBox.Show(Window.GetWindow(this), response.ErrMsg, MessageBoxImage.Error);
                        LoggerUtils.ExceptionLog("Operation", TryFindResource("0003") as string, new Exception(response.ErrMsg));
                    }
                });
        }

        /// <summary>
        /// Handles transport-level failure: logs the raw error, then shows the message extracted by
        /// ResponseErrorHelper, or ErrorMessage if none is found.
        /// </summary>
        private void IgnorePatchRequestErrorHandler(RestSharp.IRestResponse<SimpleResponse> response)
        {
            LoggerUtils.ExceptionLog("Operation", response.ErrorMessage, response.ErrorException);
            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }

            this.Dispatcher.Invoke(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            });
        }

        private void Item_btnSubmit_Clicked(object sender, EventArgs e)
        {
            ErpPatchListItem item = sender as ErpPatchListItem;

            // The item supplies the program code and patch id for the issue.
            Issue issue = GetIssue(item);

            var spinner = new Spinner();
            spinner.Owner = Window.GetWindow(this);
            // Success only shows a confirmation; unlike the bulk submit, the item is not removed
            // from its list.
            new AsyncRequestExecuter<SubmitResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(_issueService.SubmitUpdateRequestIssue(issue, UserSession.Current.UserId, UserSession.Current.AccessToken))
                .UseResponseHander(SubmitResponseHandler)
                .Error(RequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// One overload exists per response type, and the generic type of the Error callback
        /// decides which one runs.
        /// </summary>
        private void RequestErrorHandler(RestSharp.IRestResponse<SubmitResponse> response)
        {
            LoggerUtils.ExceptionLog("Operation", response.ErrorMessage, response.ErrorException);
            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }

            this.Dispatcher.Invoke(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            });
        }

        /// <summary>
        /// Code "0" shows a confirmation; any other code shows a generic error to the user and logs
        /// the server's ErrMsg.
        /// </summary>
        private void SubmitResponseHandler(SubmitResponse response)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (response.Code == "0")
                {
                    try
                    {
                        ScpMessageBox.Show(Window.GetWindow(this), TryFindResource("Submission") as string, MessageBoxImage.Asterisk);
                    }
                    catch (Exception e)
                    {
                        LoggerUtils.ExceptionLog("Operation", this.TryFindResource("0007") as string, e);
                    }
                }
                else
                {
                    ScpMessageBox.Show(Window.GetWindow(this), TryFindResource("SubmitError") as string, MessageBoxImage.Error);
                    LoggerUtils.ExceptionLog("Operation", this.TryFindResource("0008") as string, new Exception(response.ErrMsg));
                }
            });
        }

        /// <summary>
        /// 获取Issue
        /// </summary>
        /// <returns></returns>
        private Issue GetIssue(ErpPatchListItem item)
        {
            // Combines session user data with the product fields from the last check;
            // _productVersion is whatever GetProductVersion left, which can be null if it never
            // set one. The nested userContact initializer fills the object Issue already holds
            // instead of creating one, so Issue must construct it itself.
            return new Issue
            {
                serviceCode = UserSession.Current.ServiceCode,
                productCode = _productCode,//产品代号
                productVersion = _productVersion,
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
                issueDescription = item.ProgramCode + TryFindResource("Update"),
                issueStack = "",
                userId = UserSession.Current.UserId,
                submitWay = "SCP_" + VersionHelper.GetVersion(),
                issueStatus = "C",
                issueAttachments = new List<IssueAttachment>(),
                requestPatchId = int.Parse(item.PatchId.ToString()),
                programCode = item.ProgramCode,
                programVersion = "",
                issueType = "U",
                syncStatus = "Z"
            };
        }

        /// <summary>
        /// 比较版本（带5个整数段的版本号）
        /// </summary>
        /// <param name="latestVersion"></param>
        /// <param name="currentVersion"></param>
        /// <returns></returns>
        private int CompareVersion(string latestVersion, string currentVersion)
        {
            int[] latestNumberArray = VersionAnalysis(latestVersion);
            int[] currentNumberArray = VersionAnalysis(currentVersion);
            //首先匹配第一段数字
            if (latestNumberArray[0] > currentNumberArray[0])
            {
                return 1;
            }
            if (latestNumberArray[0] < currentNumberArray[0])
            {
                return -1;
            }
            // System.Version rejects negative components, so a negative segment throws
            // ArgumentOutOfRangeException here.
            Version latest = new Version(latestNumberArray[1] + "." + latestNumberArray[2] + "." + latestNumberArray[3] + "." + latestNumberArray[4]);
            Version current = new Version(currentNumberArray[1] + "." + currentNumberArray[2] + "." + currentNumberArray[3] + "." + currentNumberArray[4]);

            if (latest > current)
            {
                return 1;
            }

            if (latest < current)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// 分析带5个阶段整数的版本号
        /// </summary>
        /// <param name="fullVersion"></param>
        /// <returns></returns>
        private int[] VersionAnalysis(string fullVersion)
        {
            // Always returns five entries; missing or non-numeric segments become 0.
            int[] numberArray = new int[5];

            // The count limit of 5 keeps extra parts in the last element: 1.2.3.4.5.6 yields a
            // fifth part 5.6, which fails to parse and becomes 0. A null input throws here,
            // outside the try.
            string[] versionArray = fullVersion.Split(new char[] { '.' }, 5);
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    if (versionArray.Length > i)
                    {
                        numberArray[i] = int.Parse(versionArray[i]);
                    }
                    else
                    {
                        numberArray[i] = 0;
                    }
                }
                catch (Exception)
                {
                    numberArray[i] = 0;
                }
            }
            return numberArray;
        }

        /// <summary>
        /// 获取环境文件版本
        /// </summary>
        /// <param name="serverRole"></param>
        /// <param name="patchs"></param>
        /// <returns></returns>
        private Task<List<PatchVersion>> GetCurrentVersion_task(string serverRole, List<ReleasedPatch> patchs)
        {
            // Returns an unstarted Task, so a caller must call Start before awaiting it; any
            // failure inside yields an empty list.
            return new Task<List<PatchVersion>>(() =>
            {
                List<PatchVersion> currentVersions = new List<PatchVersion>();
                try
                {
                    object result = NetworkUtils.DoFunctionEsClientERPVersionCheckService(GetApServerIp(GetE10Directory()), null, "GetFileVersionByMoudle",
                                          serverRole, JsonHelper.SerializeObject(patchs));
                    if (result != null)
                    {
                        return JsonHelper.DeserializeJsonToList<PatchVersion>(result.ToString());
                    }
                    else
                    {
                        return currentVersions;
                    }
                }
                catch (Exception)
                {
                    return currentVersions;
                }
            });
        }

        /// <summary>
        /// 获取产品版本号【四位带整数段的】
        /// </summary>
        /// <returns></returns>
        private void GetProductVersion()
        {
            // If no AP server address is found, the version is left unchanged; only an exception
            // sets the fallback.
            try
            {
                string sIP = GetApServerIp(GetE10Directory());
                if (string.IsNullOrWhiteSpace(sIP)) {
                    // Reports the missing address through the progress event, but CheckERPPatch
                    // still goes on to query patches.
                    ERPPatchChecking(this, new CheckingEventArgs(_checkPercent, TryFindResource("GetApServerIpError") as string, "", true, true));
                    return;
                }

                object result = NetworkUtils.DoFunctionEsClientERPVersionCheckService(sIP, null,
                       "GetProductVersion", _productCode);
                if (result != null)
                {
                    _productVersion = result.ToString();
                }
            }
            catch (Exception)
            {
                // Five-segment zero fallback that is sent with the patch queries when the AP
                // server call throws.
                _productVersion = "0.0.0.0.0";
            }
        }

        /// <summary>
        /// 获取环境文件版本
        /// </summary>
        /// <param name="serverRole"></param>
        /// <param name="patchs"></param>
        /// <returns></returns>
        private List<PatchVersion> GetCurrentVersion(string serverRole, List<ReleasedPatch> patchs)
        {
            // Every failure path returns this empty list, which CheckPatchs treats as nothing
            // installed.
            List<PatchVersion> currentVersions = new List<PatchVersion>();
            try
            {
                string sIP = GetApServerIp(GetE10Directory());
                if (string.IsNullOrWhiteSpace(sIP))
                {
                    ERPPatchChecking(this, new CheckingEventArgs(_checkPercent, TryFindResource("GetApServerIpError") as string, "", true,true));
                    return currentVersions;
                }
                // The patch list is sent as JSON, and the reply is parsed as a JSON list of
                // PatchVersion.
                object result = NetworkUtils.DoFunctionEsClientERPVersionCheckService(sIP, null,
                        "GetFileVersionByMoudle", serverRole, JsonHelper.SerializeObject(patchs));
                if (result != null)
                {
                    return JsonHelper.DeserializeJsonToList<PatchVersion>(result.ToString());
                }
                else
                {
                    return currentVersions;
                }
            }
            catch (Exception)
            {
                return currentVersions;
            }
        }

        /// <summary>
        /// Requests the module list for the session's product; results go to
        /// ModulesGetResponseHandler and failures to the module overload of RequestErrorHandler.
        /// </summary>
        private void LoadErpModules()
        {
            var spinner = new Spinner();
            spinner.Owner = Window.GetWindow(this);

            new AsyncRequestExecuter<ModulesGetResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(_erpPatchService.GetErpModules(UserSession.Current.AccessToken,
                    UserSession.Current.CustomerBasicInfo.ProductInfo.ProductCode))
                .UseResponseHander(ModulesGetResponseHandler)
                .Error(RequestErrorHandler)
                .Execute();
        }

        private void ModulesGetResponseHandler(ModulesGetResponse response)
        {
            this.Dispatcher.Invoke(() =>
            {
                // On code "0" the modules go to ShowModules; an exception there or a non-zero code
                // is only logged.
                if (response.Code == "0")
                {
                    try
                    {
                        if (response != null)
                        {
                            ShowModules(response.Modules);
                        }
                    }
                    catch (Exception e)
                    {
                        LoggerUtils.ExceptionLog("Operation", this.TryFindResource("0001") as string, e);
                    }
                }
                else {
                    LoggerUtils.ExceptionLog("Operation", this.TryFindResource("0002") as string, new Exception(response.ErrMsg));
                }
            });
        }

        private void ShowModules(List<ModuleInfo> moduleInfos)
        {
            // Builds, for each module, a grid with a 60-wide column and a zero-width column.
            foreach (ModuleInfo item in moduleInfos)
            {
                Grid grid = new Grid();
                grid.Margin = new Thickness(50, 5, 50, 0);

                InitGridColumn(grid, 60);
                InitGridColumn(grid, 0);
            }
        }

        private void InitGridColumn(Grid grid, double width)
        {
            // GridLength(width) sets a fixed pixel width, so 0 gives a column with no width.
            ColumnDefinition column = new ColumnDefinition();
            column.Width = new GridLength(width);
            grid.ColumnDefinitions.Add(column);
        }

        private void RequestErrorHandler(RestSharp.IRestResponse<ModulesGetResponse> response)
        {
            LoggerUtils.ExceptionLog("Operation", response.ErrorMessage, response.ErrorException);
            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }

            this.Dispatcher.Invoke(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            });
        }

        /// <summary>
        /// 获取E10安装目录
        /// </summary>
        /// <returns></returns>
        private string GetE10Directory()
        {
            // Searches the configured product folder first, then the folders of running processes
            // with the name below. Returns an empty string if neither holds Default.dcc or if
            // anything throws, for example a null ProductFolder or a process whose MainModule
            // cannot be read.
            try
            {
                string path = _shellConfig.ProductFolder;
                if (File.Exists(Path.Combine(path, "Default.dcc")))
                {
                    return path;
                }

                // Matching processes are tried in order, and the first whose folder holds
                // Default.dcc wins.
                Process[] processes = Process.GetProcessesByName("Zentelix.Client.Start");
                for (int i = 0; i < processes.Length; i++)
                {
                    path = new FileInfo(processes[i].MainModule.FileName).DirectoryName;

                    if (File.Exists(Path.Combine(path, "Default.dcc")))
                    {
                        return path;
                    }

                }
            }
            catch (Exception e)
            {
                LoggerUtils.ExceptionLog("Operation", TryFindResource("GetE10DirectoryError") as string, e);
            }
            return "";
        }

        /// <summary>
        /// 获取AP服务器IP
        /// </summary>
        /// <returns></returns>
        private string GetApServerIp(string dir)
        {
            string dcpPath = Path.Combine(dir, "Default.dcc");
            if (File.Exists(dcpPath))
            {
                XmlDocument document = new XmlDocument();
                // With a null resolver, no external resources such as DTDs are fetched while
                // loading.
                document.XmlResolver = null;
                try
                {
                    document.Load(dcpPath);
                    string apServerUrl = document.SelectSingleNode("LogOnConfiguration").SelectSingleNode("ServerUrl").InnerText;
                    return apServerUrl.Split(new string[] { "//", ":" }, StringSplitOptions.None)[2];
                }
                catch (Exception e)
                {
                    LoggerUtils.ExceptionLog("Operation", TryFindResource("GetApServerIp") as string, e);
                    // Any failure, including a missing element or a URL without a scheme, returns
                    // an empty string, which callers treat as having no address.
                    return "";
                }
            }
            else
            {
                // A missing config file is logged with its path and also yields an empty string.
                LoggerUtils.ExceptionLog("Operation", TryFindResource("GetApServerIp") as string + dcpPath + TryFindResource("Non-existent"), new Exception(TryFindResource("GetApServerIp") as string + dcpPath + TryFindResource("Non-existent")));
                return "";
            }
        }
    }
}
