/*
 * Loads the customer-facing parts of the profile page and fills them in: the assigned service
 * staff panel, the user's name and greeting, open and to-be-rated issue counts, the current vote
 * activity and the unread announcement count. Most methods send a request through
 * AsyncRequestExecuter and apply the reply to controls on the dispatcher thread;
 * GetCustomerUserPersonalInfo and GetProcessingIssueCount instead block on the task.
 * GetProductSetting writes _isMergeSmartIssue, and CheckCustomerServiceVisible writes
 * _isShowRobot. Both flags are read when the staff reply decides whether bgIssueSubmit is shown.
 * So the product-setting callback has to land before the staff reply for its value to count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.FluidKit;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.Announcement;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Module.Profile
{
    /// <summary>
    /// ProfilePage.xaml 的交互逻辑
    /// </summary>
    public partial class ProfilePage : Page
    {
        /// <summary>
        /// The four arguments go straight into the staff-info request. The product checks inside
        /// the handler read the _product field, not productCode, so the two must agree for the
        /// displayed name to match the requested staff.
        /// </summary>
        private void CheckCustomerServiceVisible(string toUserId, string accessToken, string productCode, string serviceRegion)
        {
            var userService = new UserService();
            // The handler wraps its work in Dispatcher.BeginInvoke, so control updates are queued
            // on the UI thread and the callback returns without waiting for them.
            new AsyncRequestExecuter<ServiceStaffGetResponse>()
                .ConfigureRequest(
                    userService.GetServiceStaffInfo(accessToken, toUserId, productCode, serviceRegion))
                .UseResponseHander(res => Dispatcher.BeginInvoke(new Action(() =>
                {


                    if (res != null)
                    {
                        // Stored before any branch can return early, so the robot flag is kept
                        // even when a missing staff record skips the issue-submit logic at the
                        // end.
                        this._isShowRobot = res.HasRobotTextService;
                        var reqTextServices = res.HasTextService;
                        var reqHasOwnerServices = res.HasOwnerService;
                        var staffInfo = res.StaffUserInfo;
                        // Owner service wins over text service: when both flags are true, only
                        // this branch runs and the text-service label and team-name handling are
                        // never applied.
                        if (reqHasOwnerServices)
                        {
                            // Owner service is on but no staff record came back. The page shows
                            // the resource error, hides the whole panel and returns, so
                            // bgIssueSubmit keeps whatever visibility it had.
                            if (staffInfo == null)
                            {
                                ScpMessageBox.Show(TryFindResource("OwnerStaffSettingError") as string, MessageBoxImage.Asterisk);
                                DisableTextServiceControl();
                                return;
                            }

                            var staffName = staffInfo.FullName;

                            // In the CN area, for the three listed product codes, the original
                            // staff member's name replaces the current staff name. In every other
                            // case the name stays staffInfo.FullName.
                            if (res.OriginalStaffUserInfo != null && UserSession.Current.IsCNArea)
                            {
                                if (_product == "37"
                                    || _product == "08"
                                    || _product == "41"
                                    )
                                {
                                    staffName = res.OriginalStaffUserInfo.FullName;
                                }
                            }

                            this.txtCustomerServiceName.Text = staffName;

                            var shortTermService = res.ShortTermServiceInfo;
                            // The short-term line is only built outside the CN area. It reads as
                            // the ShortServiceTitle text followed by "(start~end)", with both
                            // dates in yyyy/MM/dd form.
                            if (!UserSession.Current.IsCNArea &&
                                shortTermService != null && shortTermService.hasShortTermService)
                            {
                                var sbShortTime = new StringBuilder(TryFindResource("ShortServiceTitle") as string);
                                sbShortTime.Append("(");
                                // In a .NET custom date format '/' is the culture's date
                                // separator, so the output follows the current culture instead of
                                // always using a slash.
                                sbShortTime.Append(shortTermService.StartTime.ToString("yyyy/MM/dd"));
                                sbShortTime.Append("~");
                                sbShortTime.Append(shortTermService.EndTime.ToString("yyyy/MM/dd"));
                                sbShortTime.Append(")");
                                txbShortTermServiceTime.Text = sbShortTime.ToString();
                                txbShortTermServiceTime.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                txbShortTermServiceTime.Visibility = Visibility.Collapsed;
                            }

                            // The chained assignment gives the label and the name the same
                            // tooltip. Together with the hand cursors and isShowStaff = true, this
                            // marks the staff name as a contact point.
                            txtCustomerServiceName.ToolTip = lblCustomerServiceName.ToolTip = TryFindResource("Contactcustomerservice") as string;
                            txtCustomerServiceName.Cursor = Cursors.Hand;
                            lblCustomerServiceName.Cursor = Cursors.Hand;
                            this.isShowStaff = true;
                            bgSmartService.Visibility = Visibility.Visible;
                            this.customerStackPanel.Visibility = Visibility.Visible;
                        }
                        else if (reqTextServices)
                        {
                            // Text-service branch: the label switches to the CCUserTitle resource,
                            // and the name depends on area and product code below.
                            this.lblCustomerServiceName.Text = TryFindResource("CCUserTitle") as string;

                            if (UserSession.Current.IsCNArea)
                            {
                                // This list also includes "165", which the owner branch does not.
                                // Listed codes in the CN area show an individual's name. Other
                                // codes, and all non-CN areas, show the team name with no tooltip,
                                // an arrow cursor and isShowStaff = false.
                                if (_product == "37"
                                    || _product == "08"
                                    || _product == "41"
                                    || _product == "165"
                                    )
                                {

                                    // The original staff member is preferred. staffInfo is only
                                    // checked when there is none, and only when both are null does
                                    // the page show the error, hide the panel and return.
                                    if (res.OriginalStaffUserInfo != null)
                                    {
                                        this.txtCustomerServiceName.Text = res.OriginalStaffUserInfo.FullName;
                                    }
                                    else
                                    {
                                        if (staffInfo == null)
                                        {
                                            ScpMessageBox.Show(TryFindResource("OwnerStaffSettingError") as string, MessageBoxImage.Asterisk);
                                            DisableTextServiceControl();
                                            return;
                                        }

                                        this.txtCustomerServiceName.Text = staffInfo.FullName;
                                    }

                                    this.lblCustomerServiceName.ToolTip = txtCustomerServiceName.ToolTip = TryFindResource("Contactcustomerservice") as string;
                                    txtCustomerServiceName.Cursor = Cursors.Hand;
                                    lblCustomerServiceName.Cursor = Cursors.Hand;
                                    this.isShowStaff = true;

                                }
                                else
                                {
                                    this.txtCustomerServiceName.Text = TryFindResource("CustomerServiceTeam") as string;
                                    this.lblCustomerServiceName.ToolTip = txtCustomerServiceName.ToolTip = null;
                                    txtCustomerServiceName.Cursor = Cursors.Arrow;
                                    lblCustomerServiceName.Cursor = Cursors.Arrow;
                                    this.isShowStaff = false;
                                }
                            }
                            else
                            {
                                this.txtCustomerServiceName.Text = TryFindResource("CustomerServiceTeam") as string;
                                this.lblCustomerServiceName.ToolTip = txtCustomerServiceName.ToolTip = null;
                                txtCustomerServiceName.Cursor = Cursors.Arrow;
                                lblCustomerServiceName.Cursor = Cursors.Arrow;
                                this.isShowStaff = false;
                            }

                            bgSmartService.Visibility = Visibility.Visible;
                            this.customerStackPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            // Neither owner nor text service is offered, so the panel and its
                            // backgrounds are hidden.
                            DisableTextServiceControl();
                        }

                        // The owner-service branch sets the short-term date line itself; in the
                        // other cases it is collapsed here.
                        if (!reqHasOwnerServices)
                        {
                            this.txbShortTermServiceTime.Visibility = Visibility.Collapsed;
                        }

                        // Hides the issue-submit button when smart issues are merged, the robot is
                        // available, the user is not in call-me mode and is in contract. In the CN
                        // area merge plus robot alone is enough. Example: merge true, robot true,
                        // _isCallMe true. The first test fails; in the CN area the second hides
                        // the button, elsewhere it is shown.
                        if (_isMergeSmartIssue && _isShowRobot && !_isCallMe && _isInContract)
                        {
                            bgIssueSubmit.Visibility = Visibility.Collapsed;
                            return;
                        }
                        if (UserSession.Current.IsCNArea && _isMergeSmartIssue && _isShowRobot)
                        {
                            bgIssueSubmit.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            bgIssueSubmit.Visibility = Visibility.Visible;
                        }

                    }
                    else
                    {
                        DisableTextServiceControl();
                    }
                })))
                .Error(response =>
                {
                    // Failure path: the exception (when present), the error message and the raw
                    // content are logged as three separate entries before any text is shown to the
                    // user.
                    string errorMsg;
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "Error getting user information", response.ErrorException);
                    }
                    LogHelper.ExceptionLog(LOG_NAME, "Error getting user information", new Exception(response.ErrorMessage));
                    LogHelper.ExceptionLog(LOG_NAME, "Error getting user information", new Exception(response.Content));
                    // A general server error is turned into readable text when possible; otherwise
                    // the ConnectServerFailed resource is shown. The message box call blocks this
                    // error callback until the UI thread has run it.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                    {
                        errorMsg = TryFindResource("ConnectServerFailed") as string;
                    }

                    Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(errorMsg, MessageBoxImage.Hand)));
                }).Execute();
        }

        /// <summary>
        /// The flag is reset to false synchronously before the request, so until the callback runs,
        /// and also when the list is null or empty, smart-issue merging counts as off.
        /// </summary>
        private void GetProductSetting()
        {

            this._isMergeSmartIssue = false;
            string sid = ApplicationContext.Current.Sid.ToString();
            string accessToken = _accessToken;
            string serviceregion = this._serviceRegion;
            ProductSettingHelper.GetProductSetting(sid, serviceregion, accessToken, (productSettingList) =>
            {
                if (productSettingList == null)
                {
                    return;
                }

                if (productSettingList.Count > 0)
                {
                    // The flag is written on the UI thread, the same thread on which
                    // CheckCustomerServiceVisible's dispatched handler reads it.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // List.Find returns the first setting whose productCode equals the current
                        // _product. No match leaves the flag false.
                        ProductSettingInfo infoItem = productSettingList.Find(x => x.productCode.Equals(_product));
                        if (infoItem != null)
                        {
                            // Comparing with true maps any value other than true to false.
                            this._isMergeSmartIssue = infoItem.isMergeSmartIssue == true ? true : false;
                        }
                        else
                        {
                            this._isMergeSmartIssue = false;
                        }
                    }));
                }
            });

        }

        /// <summary>
        /// Blocking variant: task.Wait holds the calling thread until the reply arrives, so the UI
        /// freezes for that time if this runs on the UI thread. Only the nickname is updated, and
        /// it is persisted only when Data is non-null.
        /// </summary>
        private void GetCustomerUserPersonalInfo()
        {
            try
            {
                var task = this._userService.GetUserPersonalInfo(this._accessToken, this._userId);
                task.Wait();
                // A transport error is logged, but Data is still checked afterwards, so a reply
                // can be both logged as an error and applied.
                if (task.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, "显示用户异常", task.Result.ErrorException);
                }

                if (task.Result.Data != null)
                {
                    ApplicationContext.Current.UserBasicInfo.NickName = task.Result.Data.Name;
                    ApplicationContext.Current.PersistUserSession();
                }
            }
            catch (Exception ex)
            {
                // Also catches exceptions raised through Wait, so a failed request never escapes
                // this method.
                LogHelper.ExceptionLog(LOG_NAME, "显示用户异常", ex);
            }
        }

        /// <summary>
        /// Asynchronous variant. It stores the phone numbers and job-select time, persists the
        /// session, then updates the nickname only when it differs. In that case the session is
        /// persisted a second time. The handler is not marshalled, so UI writes go through
        /// SetUserName.
        /// </summary>
        private void GetCustomerUserPersonalInfoAsync()
        {
            // The context is captured when the call is made, so the reply updates this context
            // object even if the handler runs later.
            var current = ApplicationContext.Current;

            new AsyncRequestExecuter<UserPersonalInfo>()
                .ConfigureRequest(this._userService.GetUserPersonalInfo(this._accessToken, this._userId))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        // A null reply leaves the session and the displayed name as they were;
                        // only a log entry with the current stack trace is written.
                        LogHelper.ExceptionLog(LOG_NAME, string.Format("{0} get customer user personal info fail, response is empty.", this._userId), new StackTrace().ToString());
                        return;
                    }

                    var name = res.Name;

                    current.UserBasicInfo.Cellphone = res.TelePhone;

                    current.UserBasicInfo.CellphoneTw = res.CellPhone;

                    current.UserBasicInfo.JobSelectTime = res.JobSelectTime;

                    current.PersistUserSession();

                    // An unchanged nickname still refreshes the display, but skips the second
                    // persist and records an operation log instead.
                    if (name == current.UserBasicInfo.NickName)
                    {
                        SetUserName(name);
                        LogHelper.OperationLog(LOG_NAME, string.Format("{0} get customer user personal info same nickname {1}", this._userId, name));
                        return;
                    }
                    current.UserBasicInfo.NickName = name;

                    current.PersistUserSession();

                    SetUserName(name);

                }).Error(response =>
                {
                    var sb = new StringBuilder();
                    var ex = response.ErrorException;
                    if (ex != null)
                    {
                        sb.AppendLine(ex.ToString());
                    }
                    sb.Append(response.Content);
                    // Failures are logged under "Chat", not LOG_NAME, and nothing on screen
                    // changes.
                    LogHelper.ExceptionLog("Chat",
                        string.Format("{0} get customer user personal info error.", this._userId), sb.ToString());
                }).Execute();
        }

        /// <summary>
        /// Runs synchronously on the UI thread, so it can be called from any thread. A non-blank
        /// name puts a full-width comma before the HelloMSG text; a blank name shows HelloMSG
        /// alone. The name fills both the text and the tooltip.
        /// </summary>
        private void SetUserName(string name)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // String concatenation with the object resource means a missing HelloMSG key
                    // leaves just the comma rather than throwing.
                    this.txtWelecome.Text = "，" + TryFindResource("HelloMSG");
                }
                else
                {
                    this.txtWelecome.Text = TryFindResource("HelloMSG") as string;
                }

                this.txtUserName.ToolTip = this.txtUserName.Text = name;
            }));
        }

        /// <summary>
        /// Only collapses the four elements. The staff name text, the tooltips and isShowStaff are
        /// left as they were, so callers that show the panel again must set them.
        /// </summary>
        private void DisableTextServiceControl()
        {
            this.bgTextService.Visibility = Visibility.Collapsed;
            this.bgSmartService.Visibility = Visibility.Collapsed;
            this.customerStackPanel.Visibility = Visibility.Collapsed;
            this.txbShortTermServiceTime.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The local hour is split into four six-hour blocks. Example: hour 5 gives index 0
        /// (Hello1), 6 gives 1 (Hello2), 14 gives 2 (Hello3) and 23 gives 3 (Hello4). The final
        /// Hello return covers any other index.
        /// </summary>
        private string GetHelloStr()
        {
            var nHour = this._esCloudDateTimeSrv.LocalNow.Hour;
            var index = nHour / 6;
            if (index == 0)
            {
                return TryFindResource("Hello1") as string;
            }
            else if (index == 1)
            {
                return TryFindResource("Hello2") as string;
            }
            else if (index == 2)
            {
                return TryFindResource("Hello3") as string;
            }
            else if (index == 3)
            {
                return TryFindResource("Hello4") as string;
            }

            return TryFindResource("Hello") as string;
        }

        /// <summary>
        /// Blocking variant that returns the count as text: processing plus waiting issues, e.g. 2
        /// + 3 gives "5". An empty user id, an error, missing data or an exception all yield "0".
        /// Unlike the async variant, it sends the product code and service region.
        /// </summary>
        private string GetProcessingIssueCount()
        {
            if (string.IsNullOrEmpty(this._userId))
            {
                return "0";
            }
            try
            {
                IssueCount issueCount = new IssueCount();
                var task = this._issueService.GetIssueCount(this._userId, this._accessToken, ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode, "P", this._serviceRegion, ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode, "");
                task.Wait();
                if (task.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetIssueCountError") as string, task.Result.ErrorException);
                    return "0";
                }
                if (task.Result.Data != null)
                {
                    issueCount = task.Result.Data.IssueCount;
                    if (issueCount != null)
                    {
                        return (issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount).ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetIssueCountError") as string, ex);
            }
            return "0";
        }

        /// <summary>
        /// The counters are zeroed before the request so stale values never show while waiting. The
        /// resource strings are read once here and captured for the handler. The product code and
        /// region are sent as empty strings.
        /// </summary>
        private void GetProcessingIssueCountAsync()
        {
            var issueCountMsg = this.TryFindResource("IssueCountMsg") as string;
            var issueScoreCountMsg = this.TryFindResource("IssueScoreCountMsg") as string;
            SetZeroCount(issueCountMsg, issueScoreCountMsg);

            // With no user id the request is skipped, and the zeroed display set above remains.
            if (string.IsNullOrEmpty(this._userId))
            {
                return;
            }

            new AsyncRequestExecuter<IssueCountGetResponse>()
                .ConfigureRequest(this._issueService.GetIssueCount(this._userId, this._accessToken, string.Empty, "P",
                    string.Empty, ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode, ""))
                .UseResponseHander(res =>
                {
                    // The count is read before the null check through the conditional, so a null
                    // reply does not throw here.
                    var issueCount = res != null ? res.IssueCount : null;
                    if (res == null)
                    {
                        SetZeroCount(issueCountMsg, issueScoreCountMsg);
                        LogHelper.ExceptionLog(LOG_NAME, "get issue count fail, response is empty", new StackTrace().ToString());
                        return;
                    }

                    var code = res.Code;
                    // Only code "0" counts as success. Any other code resets the counters and logs
                    // the server's ErrMsg.
                    if (code != "0")
                    {
                        SetZeroCount(issueCountMsg, issueScoreCountMsg);
                        LogHelper.ExceptionLog(LOG_NAME, string.Format("get issue count fail, code is {0}", code), res.ErrMsg);
                        return;
                    }

                    if (issueCount == null)
                    {
                        SetZeroCount(issueCountMsg, issueScoreCountMsg);
                        return;
                    }

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Example: 2 processing and 3 waiting with the IssueCountMsg suffix show
                        // "5 " followed by the suffix.
                        this.txtIssueCount.Text = (issueCount.ProcessingIssuesCount + issueCount.WaitingIssuesCount) + " " + issueCountMsg;
                        this.txtIssueScoreCount.Text = issueCount.WaitingEvaluatedIssuesCount + " " + issueScoreCountMsg;

                        // The three action buttons are only ever made visible here, never
                        // collapsed. They rely on SetZeroCount at the start having hidden them.
                        // Their count text joins number and Piece with no space, e.g. 4 gives "4"
                        // plus Piece, unlike the "0 " form in SetZeroCount.
                        if (issueCount.ServicecontactCount > 0)
                        {
                            this.btnLeaveMessage.Visibility = Visibility.Visible;
                            this.txtLeaveMessageCount.Text = issueCount.ServicecontactCount + (this.TryFindResource("Piece") as string);
                            this.txtLeaveMessageCount.ToolTip = issueCount.ServicecontactCount + (this.TryFindResource("UnReadLeaveMessageCount") as string);
                        }
                        if (issueCount.ProjectupdateCount > 0)
                        {
                            this.btnUpdateSystemFile.Visibility = Visibility.Visible;
                            this.txtUpdateSystemFileCount.Text = issueCount.ProjectupdateCount + (this.TryFindResource("Piece") as string);
                            this.txtUpdateSystemFileCount.ToolTip = issueCount.ProjectupdateCount + (this.TryFindResource("ReadyUploadSystemFileCount") as string);
                        }
                        if (issueCount.SerialnumberupdateCount > 0)
                        {
                            this.btnUpdateAuthFile.Visibility = Visibility.Visible;
                            this.txtUpdateAuthFileCount.Text = issueCount.SerialnumberupdateCount + (this.TryFindResource("Piece") as string);
                            this.txtUpdateAuthFileCount.ToolTip = issueCount.SerialnumberupdateCount + (this.TryFindResource("ReadyUpdateAuthInstallCount") as string);
                        }
                    }));
                }).Error(response =>
                {
                    var sb = new StringBuilder();
                    var ex = response.ErrorException;
                    if (ex != null)
                    {
                        sb.AppendLine(ex.ToString());
                    }
                    sb.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "get issue count error.", sb.ToString());
                    // On failure the error is logged and the counters are zeroed again, with the
                    // action buttons hidden.
                    SetZeroCount(issueCountMsg, issueScoreCountMsg);
                }).Execute();
        }

        /// <summary>
        /// The button is cleared and hidden first, so it only appears again if the reply carries an
        /// active vote. The request asks for "effective" votes in the session's region for the
        /// current product.
        /// </summary>
        private void GetVoteActivity()
        {
            InitialVoteBtn();

            new AsyncRequestExecuter<ResponseBaseV2<IList<VoteInfo>>>()
                .ConfigureRequest(_evaluationService.VoteInfo(UserSession.Current.ServiceRegion, ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode, _accessToken, "effective"))
                .UseResponseHander(VoteInfoResponseHandler)
                .Error(res =>
                {
                    // A failed request clears _voteInfo. The error text is only logged here,
                    // unlike CheckVoteActivity, which shows it to the user.
                    _voteInfo = null;
                    string errorMsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                    {
                        errorMsg = res.ErrorMessage;
                    }
                    var sb = new StringBuilder();
                    sb.Append(errorMsg ?? res.ErrorMessage);
                    LogHelper.ExceptionLog(LOG_NAME, "get vote activity error.", sb.ToString());
                }).Execute();
        }

        /// <summary>
        /// Only the first vote in the list is used. A null reply or a code other than "0" leaves
        /// _voteInfo unchanged. An empty or null list clears it, and the button stays hidden from
        /// InitialVoteBtn.
        /// </summary>
        private void VoteInfoResponseHandler(ResponseBaseV2<IList<VoteInfo>> response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (response != null && response.Code == "0")
                {
                    if (response.Data != null)
                    {
                        var list = response.Data;
                        if (list != null && list.Count > 0)
                        {
                            this._voteInfo =  list[0];
                            this.bgVote.ToolTip = this._voteInfo.coverTitleHint;
                            this.tbVote.Text = this._voteInfo.coverTitle;
                            // A cover image URL is loaded into imgVote through LoadImageByMemory;
                            // without one the packaged default vote image is shown.
                            if (_voteInfo.coverImgUrl != null)
                            {
                                LoadUIImageHelper.LoadImageByMemory(this.imgVote, _voteInfo.coverImgUrl, Dispatcher, LOG_NAME);
                            }
                            else
                            {
                                this.imgVote.Source = new BitmapImage(new Uri("/LANTAVO.Desktop.Resource;component/Images/vote_user.png", UriKind.Relative));
                            }
                            this.bgVote.Visibility = Visibility.Visible;
                            // The vote id is kept in the button's Tag, so the shown button carries
                            // the id of the vote it stands for.
                            this.bgVote.Tag = _voteInfo.id;
                        }
                        else
                        {
                            this._voteInfo = null;
                        }
                    }
                    else
                    {
                        this._voteInfo = null;
                    }
                }
            }));
        }

        /// <summary>
        /// Requests the details of one vote for the current user. On failure it clears _voteInfo
        /// and shows the error text in a message box. A readable general error is preferred over
        /// the raw ErrorMessage.
        /// </summary>
        private void CheckVoteActivity(string vbId)
        {
            new AsyncRequestExecuter<ResponseBaseV2<IList<VoteInfo>>>()
                .ConfigureRequest(_evaluationService.VoteDetailInfo(UserSession.Current.ServiceRegion, ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode, vbId, _userId, _accessToken, "effective"))
                .UseResponseHander(VoteDetailInfoResponseHandler)
                .Error(res =>
                {
                    _voteInfo = null;
                    string errorMsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                    {
                        errorMsg = res.ErrorMessage;
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Hand);
                    }));
                }).Execute();
        }

        /// <summary>
        /// The reply is handled by VoteDetailReply.Handle (ProfilePage.VoteReply.cs) on the UI thread.
        /// </summary>
        private void VoteDetailInfoResponseHandler(ResponseBaseV2<IList<VoteInfo>> response)
        {
            this.Dispatcher.Invoke(new Action(new VoteDetailReply { page = this, response = response }.Handle));
        }

        /// <summary>
        /// Runs synchronously on the UI thread. It hides the vote button, blanks its tag, tooltip
        /// and title, and restores the default image, so a reply with no vote leaves nothing stale.
        /// </summary>
        private void InitialVoteBtn()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.bgVote.Visibility = Visibility.Collapsed;
                this.bgVote.Tag = "";
                this.bgVote.ToolTip = "";
                this.tbVote.Text = "";
                this.imgVote.Source = new BitmapImage(new Uri("/LANTAVO.Desktop.Resource;component/Images/vote_user.png", UriKind.Relative));
            }));
        }

        /// <summary>
        /// Invoke blocks the caller until the UI thread has applied the reset. All five count texts
        /// become "0 " plus their suffix, and the three action buttons are collapsed.
        /// </summary>
        private void SetZeroCount(string suffix, string scoreCountSuffix)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.txtIssueCount.Text = "0 " + suffix;
                this.txtIssueScoreCount.Text = "0 " + scoreCountSuffix;
                var piece = this.TryFindResource("Piece") as string;
                this.txtLeaveMessageCount.Text = "0 " + piece;
                this.txtUpdateSystemFileCount.Text = "0 " + piece;
                this.txtUpdateAuthFileCount.Text = "0 " + piece;
                this.btnLeaveMessage.Visibility = Visibility.Collapsed;
                this.btnUpdateSystemFile.Visibility = Visibility.Collapsed;
                this.btnUpdateAuthFile.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Always returns "0" right away, whatever the server holds. The real unread count only
        /// reaches the screen later through AnnCountResponseHandler writing txtAnnouncementCount.
        /// An empty user id skips the request entirely.
        /// </summary>
        public string GetProcessingAnnouncementCount()
        {
            if (string.IsNullOrEmpty(this._userId))
            {
                return "0";
            }

            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(_announcementService.GetAnnUnReadCount(_accessToken, ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode, this._userId, ApplicationContext.Current.DeviceId, UserSession.Current.ServiceRegion, UserSession.Current.ServiceCode))
                .UseResponseHander(AnnCountResponseHandler)
                .Error(res =>
                {
                    // Failures are only logged, so the announcement text keeps whatever it showed
                    // before.
                    var sb = new StringBuilder();
                    string errorMsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(res, out errorMsg))
                    {
                        errorMsg = res.ErrorMessage;
                    }
                    sb.AppendLine(errorMsg ?? res.ErrorMessage);
                    LogHelper.ExceptionLog(LOG_NAME, "get Ann unread count error.", sb.ToString());
                }).Execute();

            return "0";
        }

        private void AnnCountResponseHandler(SimpleResponse response)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The zero text is written first and overwritten only on code "0". Example: Data 7
                // gives "7 " followed by the AnnouncementCount2 text; a null reply or any other
                // code leaves the zero text.
                this.txtAnnouncementCount.Text = "0 " + this.TryFindResource("AnnouncementCount2");
                if (response != null && response.Code == "0")
                {
                    this.txtAnnouncementCount.Text = response.Data + " " + this.TryFindResource("AnnouncementCount2");
                }
            }));
        }

        #region 鼠标移动背景色
        private void CButton_Click(object sender, RoutedEventArgs e)
        { }
        /// <summary>
        /// The cast assumes the handler is attached to a Border. Leaving sets the background to
        /// null, so any background the border had before the hover is not restored.
        /// </summary>
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            ((Border)sender).Background = new ImageBrush(borderImage);
        }
        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Border)sender).Background = null;
        }
        private void imgQrcode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
        #endregion
    }
}
