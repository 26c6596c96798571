/*
 * Shows the history of one issue. The parameterized constructor fetches the issue from the cloud
 * API with a blocking GET. LoadIssueProgress then fills the version, issuer email and description
 * fields, and writes each progress entry as a time paragraph followed by an indented description
 * paragraph. It also builds a ProgressDisplayControl whose step count, current step and completion
 * times come from the issue's status code, while GetProgressDesc supplies the matching step
 * labels. The user id and access token must be stored before the fetch because the request URL
 * carries them, and a failed fetch leaves an empty Issue to display.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Client.IssueView.Model;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Documents;


namespace LANTAVO.Desktop.Client.IssueView
{
    /// <summary>
    /// IssueDetailWindowHistory.xaml 的交互逻辑
    /// </summary>
    public partial class IssueDetailWindowHistory : WindowBase
    {
        private const string LOG_NAME = "IssueDetailWindowHistory";

        private IIssueService _issueService;

        /// <summary>
        /// Starts as an empty Issue so the window always has an object to read; the parameterized
        /// constructor replaces it with the fetched issue, or with another empty one if the fetch
        /// fails.
        /// </summary>
        Model.Issue _issue = new Model.Issue();
        private String _userId = "";
        private String _accessToken = "";
        /// <summary>
        /// The other constructor chains to this one, so InitializeComponent runs before
        /// LoadIssueProgress reads the named controls.
        /// </summary>
        public IssueDetailWindowHistory()
        {
            InitializeComponent();
            _issueService = new IssueService();
        }
        public IssueDetailWindowHistory(String issueId, String userId, String accessToken)
            : this()
        {
            // These two fields are set before GetIssueProgress runs, because it passes them on to
            // GetIssueProgressTask.
            this._userId = userId;
            this._accessToken = accessToken;
            _issue = GetIssueProgress(issueId);
            LoadIssueProgress();
        }

        private static readonly Object writeLock = new object();
        /// <summary>
        /// Copies the fetched issue into the controls and prepares the step data by status. Each
        /// completion-time entry lines up with one step label, so every case adds times in step
        /// order. A date left at DateTime.MinValue or DateTime.MaxValue counts as unset and becomes
        /// an empty string, which keeps later times in their positions.
        /// </summary>
        private void LoadIssueProgress()
        {
            this.txtProductVersion.Text = this._issue.productVersion;
            this.txtIssuerEmail.Text = this._issue.issuerEmail;
            // Appends to whatever the box already holds rather than replacing it.
            this.txtIssueDesc.AppendText(this._issue.description);
            // Clears the existing blocks so the document holds only the paragraphs added in the
            // loop below.
            this.txtIssueProcessDesc.Document.Blocks.Clear();
            // A null progress list is treated as empty, so no paragraphs are added.
            foreach (Model.IssueProgress ipr in this._issue.issueProgresses ?? new List<Model.IssueProgress>())
            {
                Paragraph timeParagraph = new Paragraph();
                // The format gives a 24-hour time with seconds, so each entry reads as a bullet
                // followed by the date and time.
                Run timeRun = new Run("● " + ipr.progressDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                timeParagraph.Inlines.Add(timeRun);
                this.txtIssueProcessDesc.Document.Blocks.Add(timeParagraph);


                Paragraph descriptionParagraph = new Paragraph();
                Run descriptionRun = new Run(ipr.description);
                descriptionParagraph.Inlines.Add(descriptionRun);
                // Indents the description 15 units from the left, with 5 above and 10 below, so it
                // sits under its time line and stays apart from the next entry.
                descriptionParagraph.Margin = new System.Windows.Thickness(15, 5, 0, 10);
                this.txtIssueProcessDesc.Document.Blocks.Add(descriptionParagraph);

            }
            // The width follows the window's width at this point, less 20; the height is fixed at
            // 100.
            ProgressDisplayControl pro = new ProgressDisplayControl() { Width = this.Width - 20, Height = 100 };
            switch (this._issue.status)
            {
                // Unrecognized status codes share this branch with "C", so they show as step 1
                // with only the creation time.
                case "C":
                default:
                    pro.StepCount = (this._issue.isNeedApprove ? 4 : 3);
                    pro.CurrentStepNum = 1;
                    pro.ProgressStepDesc = this.GetProgressDesc(this._issue.isNeedApprove,false);
                      
                    if (!this._issue.createDateTime.Equals(DateTime.MinValue) && !this._issue.createDateTime.Equals(DateTime.MaxValue))
                        pro.ProgressStepCompletionTime.Add( this._issue.createDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    else
                        pro.ProgressStepCompletionTime.Add("");
                    break;
                // Adds the creation and approval times whether or not isNeedApprove is set; the
                // current step is 2 in both cases.
                case "T":
                    pro.StepCount = (this._issue.isNeedApprove ? 4 : 3);
                    pro.CurrentStepNum = 2;
                    pro.ProgressStepDesc = this.GetProgressDesc(this._issue.isNeedApprove, false);
                    if (!this._issue.createDateTime.Equals(DateTime.MinValue) && !this._issue.createDateTime.Equals(DateTime.MaxValue))
                        pro.ProgressStepCompletionTime.Add(this._issue.createDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    else
                        pro.ProgressStepCompletionTime.Add("");
                    //approvetime
                    if (!this._issue.approvetime.Equals(DateTime.MinValue) && !this._issue.approvetime.Equals(DateTime.MaxValue))
                        pro.ProgressStepCompletionTime.Add(this._issue.approvetime.ToString("yyyy-MM-dd HH:mm:ss"));
                    else
                        pro.ProgressStepCompletionTime.Add("");


                    break;
                // Example: with approval there are 4 steps, the current step is 3 and the approval
                // time follows the creation time. Without approval there are 3 steps, the current
                // step is 2 and only the creation time comes first.
                case "N":
                    pro.StepCount = (this._issue.isNeedApprove ? 4 : 3);
                    pro.CurrentStepNum = (this._issue.isNeedApprove ? 3 : 2);
                    pro.ProgressStepDesc = this.GetProgressDesc(this._issue.isNeedApprove, false);
                    if (!this._issue.createDateTime.Equals(DateTime.MinValue) && !this._issue.createDateTime.Equals(DateTime.MaxValue))
                        pro.ProgressStepCompletionTime.Add(this._issue.createDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    else
                        pro.ProgressStepCompletionTime.Add("");
                    //approvetime
                    if (this._issue.isNeedApprove)
                    {
                        if (!this._issue.approvetime.Equals(DateTime.MinValue) && !this._issue.approvetime.Equals(DateTime.MaxValue))
                            pro.ProgressStepCompletionTime.Add(this._issue.approvetime.ToString("yyyy-MM-dd HH:mm:ss"));
                        else
                            pro.ProgressStepCompletionTime.Add("");
                    }

                    // The acceptance time is added only when more than one progress entry exists;
                    // with a single entry the list stops before it.
                    if (this._issue.issueProgresses.Count > 1)
                    {
                        if (!this._issue.accepttime.Equals(DateTime.MinValue) && !this._issue.accepttime.Equals(DateTime.MaxValue))
                            pro.ProgressStepCompletionTime.Add(this._issue.accepttime.ToString("yyyy-MM-dd HH:mm:ss"));
                        else
                            pro.ProgressStepCompletionTime.Add("");
                    }
                    break;
                // The last step is current. With approval, 4 steps get creation, approval,
                // acceptance and closing times; without approval, 3 steps get creation, acceptance
                // and closing times.
                case "Y":
                    pro.StepCount = (this._issue.isNeedApprove ? 4 : 3);
                    pro.CurrentStepNum = (this._issue.isNeedApprove ? 4 : 3);
                    pro.ProgressStepDesc = this.GetProgressDesc(this._issue.isNeedApprove, false);
                    if (!this._issue.createDateTime.Equals(DateTime.MinValue) && !this._issue.createDateTime.Equals(DateTime.MaxValue))
                        pro.ProgressStepCompletionTime.Add(this._issue.createDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    else
                        pro.ProgressStepCompletionTime.Add("");
                    //approvetime
                    if (this._issue.isNeedApprove)
                    {
                        if (!this._issue.approvetime.Equals(DateTime.MinValue) && !this._issue.approvetime.Equals(DateTime.MaxValue))
                            pro.ProgressStepCompletionTime.Add(this._issue.approvetime.ToString("yyyy-MM-dd HH:mm:ss"));
                        else
                            pro.ProgressStepCompletionTime.Add("");
                    }
                    if (!this._issue.accepttime.Equals(DateTime.MinValue) && !this._issue.accepttime.Equals(DateTime.MaxValue))
                        pro.ProgressStepCompletionTime.Add(this._issue.accepttime.ToString("yyyy-MM-dd HH:mm:ss"));
                    else
                        pro.ProgressStepCompletionTime.Add("");
                    //closstime
                    if (!this._issue.closstime.Equals(DateTime.MinValue) && !this._issue.closstime.Equals(DateTime.MaxValue))
                        pro.ProgressStepCompletionTime.Add(this._issue.closstime.ToString("yyyy-MM-dd HH:mm:ss"));
                    else
                        pro.ProgressStepCompletionTime.Add("");

                    break;
                // A fixed 2-step path from creation to return, whatever isNeedApprove is; its
                // labels come from the returned branch of GetProgressDesc.
                case "D":
                    pro.StepCount = 2;
                    pro.CurrentStepNum =2;
                    pro.ProgressStepDesc = this.GetProgressDesc(this._issue.isNeedApprove, true);
                    if (!this._issue.createDateTime.Equals(DateTime.MinValue) && !this._issue.createDateTime.Equals(DateTime.MaxValue))
                        pro.ProgressStepCompletionTime.Add(this._issue.createDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    else
                        pro.ProgressStepCompletionTime.Add("");
                    //returntime
                    if (!this._issue.returntime.Equals(DateTime.MinValue) && !this._issue.returntime.Equals(DateTime.MaxValue))
                        pro.ProgressStepCompletionTime.Add(this._issue.returntime.ToString("yyyy-MM-dd HH:mm:ss"));
                    else
                        pro.ProgressStepCompletionTime.Add("");
                    break;
            }
            // The control is placed in the grid and given all its step data before LoadProgress is
            // called.
            this.gridProgress.Children.Add(pro);
            pro.LoadProgress();
        }
        /// <summary>
        /// Builds the step labels from IssueProgressStep descriptions: C and D when the issue was
        /// returned, C, T, N and Y when approval is needed, and otherwise C, N and Y. The label
        /// count matches the StepCount set in each case of LoadIssueProgress.
        /// </summary>
        private List<String> GetProgressDesc(bool isNeedApprove,bool isReturned)
        {
            List<String> descs = new List<string>();
            if (isReturned)
            {
                // Parsing the member's own name gives back that same member, so each line adds the
                // description of the step it names.
                descs.Add(LANTAVO.Common.Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), IssueProgressStep.C.ToString())));
                descs.Add(LANTAVO.Common.Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), IssueProgressStep.D.ToString())));
            }
            else
            if (isNeedApprove)
            {
                descs.Add(LANTAVO.Common.Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), IssueProgressStep.C.ToString())));
                descs.Add(LANTAVO.Common.Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), IssueProgressStep.T.ToString())));
                descs.Add(LANTAVO.Common.Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), IssueProgressStep.N.ToString())));
                descs.Add(LANTAVO.Common.Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), IssueProgressStep.Y.ToString())));
            }
            else
            {
                descs.Add(LANTAVO.Common.Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), IssueProgressStep.C.ToString())));
                descs.Add(LANTAVO.Common.Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), IssueProgressStep.N.ToString())));
                descs.Add(LANTAVO.Common.Utils.GetEnumDescription((IssueProgressStep)Enum.Parse(typeof(IssueProgressStep), IssueProgressStep.Y.ToString())));
            }
            return descs;
        }
        /// <summary>
        /// Blocks on the request and returns the fetched issue. On a reported error or an exception
        /// it logs the "GetIssueProgressERROR" resource text and returns an empty Issue, so the
        /// caller never receives null.
        /// </summary>
        private Model.Issue GetIssueProgress(String issueId)
        {
            Model.Issue item = new Model.Issue();
            try
            {

                Task<IRestResponse<Model.Issue>> restResponse = this.GetIssueProgressTask(issueId, this._userId, this._accessToken);
                // Wait blocks the calling thread, here the window's constructor, until the
                // response arrives; a faulted task throws out of Wait into the catch below.
                restResponse.Wait();
                if (restResponse.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetIssueProgressERROR") as String, restResponse.Result.ErrorException);
                    return item;
                }

                // The returned value replaces the empty default only when no ErrorException was
                // reported and data was returned.
                item = restResponse.Result.Data ?? item;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetIssueProgressERROR") as String, ex);


            }
            return item;
        }
        /// <summary>
        /// Builds the GET URL from ApplicationParameter.EsCloudApi plus the issue-progress path,
        /// with issueId, userId and accessToken concatenated into the query string. It returns the
        /// executer's task for the caller to wait on.
        /// </summary>
        public Task<IRestResponse<Model.Issue>> GetIssueProgressTask(String issueId, String userId, String accessToken)
        {
            RestAsyncExecuter<Model.Issue> reAsyncExecuter = new RestAsyncExecuter<Model.Issue>(ApplicationParameter.EsCloudApi + "/scp/Issue/issue-progress?issueId=" + issueId + "&userId=" + userId + "&accessToken=" + accessToken);
            return reAsyncExecuter.ExecuteGetTask();
        }
    }
}
