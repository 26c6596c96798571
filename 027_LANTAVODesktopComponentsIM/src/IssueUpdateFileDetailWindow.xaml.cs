/*
 * Shows the log entries recorded for one update file, identified by the isusf id passed in,
 * together with a CRM id in the title. The full constructor stores its arguments, starts the
 * asynchronous log request and then sets the title and time column header. The response handler
 * keeps only rows of one type, replaces status and result codes with localized text and binds the
 * rows to the grid. Failed requests are only logged.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Windows;
namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// Interaction logic for IssueUpdateFileDetailWindow.xaml
    /// </summary>
    public partial class IssueUpdateFileDetailWindow : LANTAVO.Desktop.Components.Core.WindowBase
    {

        private const string LOG_NAME = "IssueUpdateFileDetailWindow";

        /// <summary>
        /// Created in the parameterless constructor, which the full constructor chains to, so it
        /// exists before the first request.
        /// </summary>
        private IIssueService _issueService;

        private string _accessToken = "";

        private string _crmId = "";

        /// <summary>
        /// Id of the log to load; while it stays empty GetSystemUpdateProgress sends no request.
        /// </summary>
        private string _isusfId = "";

        /// <summary>
        /// Passed to the log request and also selects which of two column headers InitialView uses.
        /// </summary>
        private bool _isClient = true;

        public IssueUpdateFileDetailWindow()
        {
            InitializeComponent();
            _issueService = new IssueService();
        }

        public IssueUpdateFileDetailWindow(string crmId, string isusfId, string accessToken, bool isClient)
            : this()
        {
            _accessToken = accessToken;
            _isClient = isClient;
            _crmId = crmId;
            _isusfId = isusfId;
            // The request starts before the title and header are set.
            GetSystemUpdateProgress();
            InitialView();
        }

        /// <summary>
        /// 获取系统文件的更新日志
        /// </summary>
        private void GetSystemUpdateProgress()
        {

            if ("".Equals(_isusfId)) return;
            // Clears the grid before requesting, so a failed or empty result leaves it empty.
            this.dgIssueUpdateFileDetail.ItemsSource = null;
            new AsyncRequestExecuter<IssueSelfUpdateSystemLogBaseResponse>().ConfigureRequest(
                    _issueService.GetIssueUpdateFileLog(_isusfId, _accessToken, _isClient)
            ).UseResponseHander(UpdateAuthFileLogResponseHandler).Error(UpdateAuthFileLogRequestErrorHandler).Execute();

        }

        /// <summary>
        /// 获取系统文件的更新日志返回
        /// </summary>
        /// <param name="response"></param>
        private void UpdateAuthFileLogResponseHandler(IssueSelfUpdateSystemLogBaseResponse response)
        {
            // Only status 200 fills the grid; any other status only logs its description.
            if (response.status == 200)
            {
                LogHelper.OperationLog(LOG_NAME, "get SystemFileLog success");
                // A null list is replaced by an empty one so the filtering below still runs.
                List<IssueSelfUpdateSystemLog> systemFileList = response.response ?? new List<IssueSelfUpdateSystemLog>();
                // Keeps only rows whose typeId is the integer 2.
                systemFileList = systemFileList.FindAll(x => 2.Equals(x.typeId));
                systemFileList.ForEach(row =>
                {
                    // "S" or "SUCCESS" in any case gives the success text, "I" gives the invalid
                    // text, and anything else, null included, gives the failure text; for example
                    // "success" maps to success.
                    row.operationStatusDisplay = "S".Equals(row.operationStatus, StringComparison.InvariantCultureIgnoreCase) || "SUCCESS".Equals(row.operationStatus, StringComparison.InvariantCultureIgnoreCase) ? this.TryFindResource("OperationStatusDisplay_success02") as string : "I".Equals(row.operationStatus, StringComparison.InvariantCultureIgnoreCase) ? this.TryFindResource("StatusDisplay_Staff_invalid") as string : this.TryFindResource("OperationStatusDisplay_fail02") as string;
                    row.operationResultDes = GetOperationResultDes(row.operationResultDes);
                });
                // Rows are changed on the calling thread and only the binding runs on the UI
                // thread; an empty result leaves the grid unbound.
                this.Dispatcher.Invoke(() =>
                {
                    if (systemFileList != null && systemFileList.Count > 0)
                    {
                        this.dgIssueUpdateFileDetail.ItemsSource = systemFileList;
                    }
                });
            }
            else
            {
                //记录日志
                LogHelper.ExceptionLog(LOG_NAME, "get SystemFileLog fail", response.statusDescription);
            }
        }
        /// <summary>
        /// 转换操作结果状态描述,因为是很多种接口共用，需要状态码 国际化
        /// </summary>
        /// <param name="operationResultDes">状态码</param>
        /// <returns>状态码转码为状态</returns>
        private string GetOperationResultDes(string operationResultDes)
        {
            // Null or empty codes return an empty string. Known codes map to localized resources
            // and unknown ones are returned unchanged, so "UPDATE_FAIL" yields the
            // Update_SystemFile_Fail text while "X" stays "X"; a missing resource gives null
            // because TryFindResource returns null.
            if (string.IsNullOrEmpty(operationResultDes))
            {
                return "";
            }
            string operationResultDis = "";
            switch (operationResultDes)
            {
                case "OPEN_EXE_FAIL":
                    operationResultDis = this.TryFindResource("Open_exe_Fail") as string;
                    break;
                case "AUTHFILE_DOWNLOAD_FAIL":
                    operationResultDis = this.TryFindResource("AuthFile_download_Fail") as string;
                    break;
                case "UPDATE_FAIL":
                    operationResultDis = this.TryFindResource("Update_SystemFile_Fail") as string;
                    break;
                case "SUCCESS":
                    operationResultDis = this.TryFindResource("Update_SystemFile_Success") as string;
                    break;
                case "UPDATE_SUCCESS_MUST_RESTART":
                    operationResultDis = this.TryFindResource("Update_AuthFile_Success") as string;
                    break;
                case "RESTART_SUCCESS_MUST_AGREE":
                    operationResultDis = this.TryFindResource("Update_Restart_Success") as string;
                    break;
                case "RESTART_FAIL":
                    operationResultDis = this.TryFindResource("Update_Restart_Fail") as string;
                    break;
                case "INVALID":
                    operationResultDis = this.TryFindResource("StatusDisplay_invalid") as string;
                    break;
                default:
                    operationResultDis = operationResultDes;
                    break;
            }
            return operationResultDis;
        }
        /// <summary>
        /// 获取系统文件的更新日志异常返回
        /// </summary>
        /// <param name="response">响应数据</param>
        private void UpdateAuthFileLogRequestErrorHandler(IRestResponse<IssueSelfUpdateSystemLogBaseResponse> response)
        {
            //记录日志
            LogHelper.ExceptionLog(LOG_NAME, "get SystemFileLog fail", response.ErrorException);

        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        private void InitialView()
        {
            // The title is the CrmId resource text followed directly by the id, with no separator
            // added.
            this.txtTitleCrmId.Text = (this.TryFindResource("CrmId") as string) + _crmId;


            if (_isClient)
            {
                this.dgUpdateFileTime.Header = this.TryFindResource("UpdateFileTime03") as string;
            }
            else
            {
                this.dgUpdateFileTime.Header = this.TryFindResource("UpdateFileTime02") as string;
            }

        }
    }
}
