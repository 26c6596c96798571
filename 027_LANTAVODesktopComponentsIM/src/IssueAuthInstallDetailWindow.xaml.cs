/*
 * Window showing the install-progress log for one CRM record. The four-argument constructor stores
 * the ids and token, then starts an asynchronous log request built by the issue service. The
 * response handler keeps only the log types this window can describe and rewrites each row's
 * status and result into localized text. It then binds the rows to the grid through the
 * dispatcher. The error handler only logs, so on failure the grid stays cleared.
 */
using System;
using System.Windows;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;
using System.Windows.Controls;
using System.Windows.Forms;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class IssueAuthInstallDetailWindow : WindowBase
    {
        private const string LOG_NAME = "IssueUpdateAuthFileDetailWindow";
        private IIssueService _issueService;

        public IssueAuthInstallDetailWindow()
        {
            InitializeComponent();
            // Builds the log request sent in GetAuthInstallProgress.
            _issueService = new IssueService();
        }

        /// <summary>
        /// The fields must be set before the two calls that follow. GetAuthInstallProgress sends
        /// _isusfId, _accessToken and _isClient, and InitialView reads _crmId.
        /// </summary>
        public IssueAuthInstallDetailWindow(string crmId, string isusfId, string accessToken, bool isClient)
            : this()
        {
            _accessToken = accessToken;
            _isClient = isClient;
            _crmId = crmId;
            _isusfId = isusfId;
            GetAuthInstallProgress();
            InitialView();
        }

        private string _accessToken = "";

        private string _crmId = "";

        private string _isusfId = "";

        private bool _isClient = true;

        private void GetAuthInstallProgress()
        {
            // Only an exactly empty id skips the request, leaving the grid as it was. A null id is
            // not equal to "" and still goes ahead.
            if ("".Equals(_isusfId))
            {
                return;
            }

            // The grid is cleared before the request, so it stays empty unless a successful
            // response returns at least one matching row.
            this.dgIssueUpdateAuthFileDetail.ItemsSource = null;

            // The issue service builds the request, the success and error handlers are attached,
            // and Execute starts it.
            new AsyncRequestExecuter<IssueSelfUpdateSystemLogBaseResponse>().
                ConfigureRequest(_issueService.GetIssueUpdateFileLog(_isusfId, _accessToken, _isClient)).
                UseResponseHander(UpdateAuthFileLogResponseHandler).
                Error(UpdateAuthFileLogRequestErrorHandler).Execute();
        }

        private void UpdateAuthFileLogResponseHandler(IssueSelfUpdateSystemLogBaseResponse response)
        {
            // Success is judged by the status field in the response body, not the HTTP layer. Any
            // other value is logged with statusDescription and nothing is bound.
            if (response.status == 200)
            {
                LogHelper.OperationLog(LOG_NAME, "get AuthFileLog success");

                var systemFileLogList = response.response;

                // Keeps only type ids 4, 5, 7, 10 and 11, the ones GetOperationStatusDes has
                // labels for. Rows of other types never reach the grid.
                systemFileLogList = systemFileLogList.FindAll(x => x.typeId == 4 || x.typeId == 5 || x.typeId == 7 || x.typeId == 10 || x.typeId == 11);

                // Each row is changed in place. The raw result code in operationResultDes is
                // replaced by its description.
                systemFileLogList.ForEach(row =>
                {
                    row.operationStatusDisplay = GetOperationStatusDes(row.typeId, row.operationStatus);
                    row.operationResultDes = GetOperationResultDes(row.typeId, row.operationResultDes);
                });

                // ItemsSource is set through Dispatcher.Invoke because it belongs to a UI control.
                // An empty filtered list leaves the null source set earlier.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (systemFileLogList != null && systemFileLogList.Count > 0)
                    {
                        this.dgIssueUpdateAuthFileDetail.ItemsSource = systemFileLogList;
                    }
                }));
            }
            else
            {
                LogHelper.ExceptionLog(LOG_NAME, "get AuthFileLog fail", response.statusDescription);
            }
        }

        /// <summary>
        /// Joins a label for the type with a label for the status. For example, type 11 with "S"
        /// gives the Apply text plus success06, and type 4 with "F" gives the UpdateAuth text plus
        /// fail02. An unknown type 3 with status "X" gives "3X", and an empty status gives "".
        /// </summary>
        private string GetOperationStatusDes(int typeId, string operationStatus)
        {
            if (string.IsNullOrEmpty(operationStatus))
            {
                return "";
            }

            string operationStatusDesc = "";
            switch (typeId)
            {
                case 4:
                    operationStatusDesc = this.TryFindResource("OperationStatusDisplay_UpdateAuth") as string;
                    break;
                case 5:
                    operationStatusDesc = this.TryFindResource("OperationStatusDisplay_Restart") as string;
                    break;
                case 7:
                    operationStatusDesc = this.TryFindResource("OperationStatusDisplay_Agree") as string;
                    break;
                case 10:
                    operationStatusDesc = this.TryFindResource("OperationStatusDisplay_Checking") as string;
                    break;
                case 11:
                    operationStatusDesc = this.TryFindResource("OperationStatusDisplay_Apply") as string;
                    break;
                default:
                    operationStatusDesc = typeId.ToString();
                    break;
            }
            switch (operationStatus)
            {
                case "S":
                case "SUCCESS":
                    // Type 11 uses the 06 variants of the success and fail text, and every other
                    // type uses the 02 variants.
                    operationStatusDesc = operationStatusDesc + (typeId == 11 ? this.TryFindResource("OperationStatusDisplay_success06") as string : this.TryFindResource("OperationStatusDisplay_success02") as string);
                    break;
                case "F":
                    operationStatusDesc = operationStatusDesc + (typeId == 11 ? this.TryFindResource("OperationStatusDisplay_fail06") as string : this.TryFindResource("OperationStatusDisplay_fail02") as string);
                    break;
                case "I":
                    // The object from TryFindResource is appended through string concatenation, so
                    // a missing resource adds nothing.
                    operationStatusDesc = operationStatusDesc + this.TryFindResource("StatusDisplay_invalid");
                    break;
                case "PASS":
                    operationStatusDesc = operationStatusDesc + this.TryFindResource("OperationStatusDisplay_pass");
                    break;
                case "REJECT":
                    operationStatusDesc = operationStatusDesc + this.TryFindResource("OperationStatusDisplay_reject");
                    break;
                default:
                    operationStatusDesc = operationStatusDesc + operationStatus;
                    break;
            }
            return operationStatusDesc;
        }

        /// <summary>
        /// Turns a result code into localized text, and an unlisted code is returned unchanged. A
        /// null or empty code gives "".
        /// </summary>
        private string GetOperationResultDes(int typeId, string operationResultDes)
        {
            if (string.IsNullOrEmpty(operationResultDes))
            {
                return "";
            }
            string operationResultDesc = "";
            switch (operationResultDes)
            {
                case "OPEN_EXE_FAIL":
                    operationResultDesc = this.TryFindResource("Open_exe_Fail") as string;
                    break;
                case "AUTHFILE_DOWNLOAD_FAIL":
                    operationResultDesc = this.TryFindResource("AuthFile_download_Fail") as string;
                    break;
                case "UPDATE_FAIL":
                    operationResultDesc = this.TryFindResource("Update_AuthFile_Fail") as string;
                    break;
                case "SUCCESS":
                    // "SUCCESS" has its own wording for types 10 and 11, and a shared wording for
                    // all other types.
                    operationResultDesc = (typeId == 10 || typeId == 11) ? this.TryFindResource("Update_Agree_Success02") as string : this.TryFindResource("Update_Agree_Success") as string;
                    break;
                case "UPDATE_SUCCESS_MUST_RESTART":
                    operationResultDesc = this.TryFindResource("Update_AuthFile_Success") as string;
                    break;
                case "RESTART_SUCCESS_MUST_AGREE":
                    operationResultDesc = this.TryFindResource("Update_Restart_Success") as string;
                    break;
                case "RESTART_FAIL":
                    operationResultDesc = this.TryFindResource("Update_Restart_Fail") as string;
                    break;
                case "INVALID":
                    operationResultDesc = this.TryFindResource("StatusDisplay_invalid") as string;
                    break;
                case "UPDATE_SUCCESS_MUST_AGREE":
                    operationResultDesc = this.TryFindResource("Update_Success_Must_Agree") as string;
                    break;
                case "SFT_ADDRESS_NOT_EXIST":
                    operationResultDesc = this.TryFindResource("SFT_Address_Not_Exist") as string;
                    break;
                case "SFT_API_NO_RESPONSE":
                    operationResultDesc = this.TryFindResource("SFT_Api_No_Response") as string;
                    break;
                case "SFT_CHECKING":
                    operationResultDesc = this.TryFindResource("SFT_Checking") as string;
                    break;
                case "SFT_CHECK_PASS":
                    operationResultDesc = this.TryFindResource("SFT_Check_Pass") as string;
                    break;
                case "SFT_CHECK_REJECT":
                    operationResultDesc = this.TryFindResource("SFT_Check_Reject") as string;
                    break;
                case "SFT_APPLY_FAIL":
                    operationResultDesc = this.TryFindResource("SFT_Apply_Fail") as string;
                    break;
                default:
                    operationResultDesc = operationResultDes;
                    break;
            }
            return operationResultDesc;
        }

        /// <summary>
        /// Handles failures reported by the executor, such as transport errors, by logging the
        /// attached exception. The grid is not touched.
        /// </summary>
        private void UpdateAuthFileLogRequestErrorHandler(IRestResponse<IssueSelfUpdateSystemLogBaseResponse> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, "get AuthFileLog fail", response.ErrorException);
        }

        private void InitialView()
        {
            // The title is the localized CrmId label followed by the id passed to the constructor.
            txtTitleCrmId.Text = (TryFindResource("CrmId") as string) + _crmId;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
