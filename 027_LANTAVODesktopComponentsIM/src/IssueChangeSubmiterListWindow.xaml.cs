/*
 * Fetches and shows the list of people who submitted changes to one issue. The issue-taking
 * constructor first runs the parameterless one, which reads the user id and access token from the
 * current session and creates the issue service. It then asks for the submitter list of that
 * issue's id. A successful response with at least one entry fills the grid on the window's
 * dispatcher. Any other status, and any failed request, is only logged.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RestSharp;
using Zentelix.EsClient.Appilication;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Core.Configuration;
using System.Windows.Threading;

using LANTAVO.Desktop.RestfulService.Issue;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// IssueChangeSubmiterListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IssueChangeSubmiterListWindow : LANTAVO.Desktop.Components.Core.WindowBase
    {
        private const string LOG_NAME = "IssueChangeSubmiterListWindow";

        private string _userId = "";
        private string _accessToken = "";
        private string _crmId = "";
        private string _issueId = "";
        private IssueInfo _issue;
        private IIssueService _issueService;


        /// <summary>
        /// Reads the session values before anything else, because GetIssueChangeSubmiter sends
        /// _accessToken with its request.
        /// </summary>
        public IssueChangeSubmiterListWindow()
        {
            this.InitializeComponent();
            _userId = UserSession.Current.UserId;
            _accessToken = UserSession.Current.AccessToken;

            _issueService = new IssueService();
        }

        /// <summary>
        /// The chained this() has to run first so the token and service exist; issue must not be
        /// null, since its CrmId is read at once.
        /// </summary>
        public IssueChangeSubmiterListWindow(IssueInfo issue)
            : this()
        {
            _issue = issue;
            _crmId = this._issue.CrmId;
            _issueId = _issue.IssueId;
            // The request starts during construction, so the window is already waiting for data
            // when it is shown.
            this.GetIssueChangeSubmiter(_issueId);

        }

        /// <summary>
        /// 获取Issue变更人列表
        /// </summary>
        /// <param name="issueId"></param>
        private void GetIssueChangeSubmiter(string issueId)
        {
            // The grid is cleared first, so it stays empty unless a successful, non-empty answer
            // arrives.
            this.dgIssueChangeSubmiter.ItemsSource = null;

            new AsyncRequestExecuter<BaseResponse<List<IssueChangeSubmitterInfo>>>()
                .ConfigureRequest(_issueService.GetIssueChangeSubmiterList(issueId, _accessToken))
                .UseResponseHander(IssueChangeSubmiterListResponseHandler)
                .Error(IssueChangeSubmiterListRequestErrorHandler)
                .Execute();
        }

        private void IssueChangeSubmiterListResponseHandler(BaseResponse<List<IssueChangeSubmitterInfo>> response)
        {
            // Invoke runs the grid update on the window's dispatcher thread, which is the only
            // thread allowed to touch WPF controls, and the caller waits until it is done.
            this.Dispatcher.Invoke(new Action(
                () =>
                {
                    if (response.status == 200)
                    {
                        LogHelper.OperationLog(LOG_NAME, " get changeSubmitterList success");
                        List<IssueChangeSubmitterInfo> changeSubmitterList = response.response;

                        // A null or empty list leaves the grid empty, as it was cleared before the
                        // request.
                        if (changeSubmitterList != null && changeSubmitterList.Count > 0)
                        {
                            this.dgIssueChangeSubmiter.ItemsSource = changeSubmitterList;

                        }

                    }
                    else
                    {
                        // Any status other than 200 logs the status description and leaves the
                        // grid empty.
                        LogHelper.ExceptionLog(LOG_NAME, " get changeSubmitterList fail", response.statusDescription);
                    }

                }));

        }

        /// <summary>
        /// Handles a request that failed at the REST level, not one that got a response. It logs
        /// only the exception and leaves the grid empty.
        /// </summary>
        private void IssueChangeSubmiterListRequestErrorHandler(IRestResponse<BaseResponse<List<IssueChangeSubmitterInfo>>> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, " Client Read changeSubmitterList fail", response.ErrorException);
        }

    }
}
