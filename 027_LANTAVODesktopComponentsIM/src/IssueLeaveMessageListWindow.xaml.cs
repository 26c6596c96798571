/*
 * Fetches and shows the leave messages of one issue. The issue-taking constructor runs the
 * parameterless one, which reads the session's user id and access token and creates the issue
 * service. It then requests the messages with the issue id, user id and token, and adjusts the
 * layout for viewing. A successful response with at least one message fills the grid on the
 * window's dispatcher. Any other status, and any failed request, is only logged.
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
    /// IssueLeaveMessageListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IssueLeaveMessageListWindow : LANTAVO.Desktop.Components.Core.WindowBase
    {
        private const string LOG_NAME = "IssueLeaveMessageListWindow";  

        private string _userId = "";
        private string _accessToken = "";
        private string _crmId = "";
        private string _issueId = "";
        private IssueInfo _issue;
        private IIssueService _issueService;


        public IssueLeaveMessageListWindow()
        {
            this.InitializeComponent();
            // Both session values are sent with the request, so they must be read before
            // GetIssueLeaveMessage runs.
            _userId = UserSession.Current.UserId;
            _accessToken = UserSession.Current.AccessToken;

            _issueService = new IssueService();
        }

        /// <summary>
        /// issue must not be null, because its CrmId and IssueId are read at once and its CrmId is
        /// read again for the title.
        /// </summary>
        public IssueLeaveMessageListWindow(IssueInfo issue)
            : this()
        {
            _issue = issue;
            _crmId = this._issue.CrmId;
            _issueId = _issue.IssueId;
            // The request is started before InitialView. The two touch different controls, so a
            // response that arrives early does not conflict with the layout changes.
            this.GetIssueLeaveMessage(_issueId);
            InitialView();


        }

        /// <summary>
        /// 显示需要改变的元素：查看留言列表元素
        /// </summary>
        private void InitialView()
        {
            // For this viewing mode the issue-close button is hidden and the row2title grid row is
            // collapsed to zero height.
            this.btnIssueClose.Visibility = System.Windows.Visibility.Collapsed;
            this.row2title.Height = new GridLength(0);

            this.dgIssueLeaveMessageReadTime.Visibility = System.Windows.Visibility.Visible;
            // The title is the text of the CrmId resource followed by the issue's own CrmId.
            this.txtTitleCrmId.Text = this.TryFindResource("CrmId") as string + this._issue.CrmId;
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close() ;
        }


        /// <summary>
        /// 获取Issue备注
        /// </summary>
        /// <param name="issueId"></param>
        private void GetIssueLeaveMessage(string issueId)
        {
            // Cleared first, so the grid stays empty unless a successful, non-empty answer
            // arrives.
            this.dgIssueLeaveMessage.ItemsSource = null;

            new AsyncRequestExecuter<IssueLeaveMessageBaseResponse>()
                .ConfigureRequest(_issueService.GetIssueLeaveMessage(issueId, _userId, _accessToken))
                .UseResponseHander(LeaveMessageResponseHandler)
                .Error(LeaveMessageRequestErrorHandler)
                .Execute();
        }

        private void LeaveMessageResponseHandler(IssueLeaveMessageBaseResponse response)
        {
            // Invoke runs the update on the window's dispatcher thread, where WPF controls may be
            // changed.
            this.Dispatcher.Invoke(new Action(
                () =>
                {
                    if (response.status == 200)
                    {
                        LogHelper.OperationLog(LOG_NAME, " get LeaveMessage success");
                        List<IssueLeaveMessageInfo> LeaveMessage = response.response;

                        // A null or empty message list leaves the grid empty.
                        if (LeaveMessage != null && LeaveMessage.Count > 0)
                        {
                            this.dgIssueLeaveMessage.ItemsSource = LeaveMessage;
                            

                        }

                    }
                    else
                    {
                        // Any status other than 200 logs the status description, and the grid
                        // stays empty.
                        LogHelper.ExceptionLog(LOG_NAME, " get LeaveMessage fail", response.statusDescription);
                    }

                }));

        }

        private void LeaveMessageRequestErrorHandler(IRestResponse<IssueLeaveMessageBaseResponse> response)
        {
            // Handles a request that failed at the REST level. Only the exception is logged, and
            // the grid stays empty.
            LogHelper.ExceptionLog(LOG_NAME, " Client Read LeaveMessage fail", response.ErrorException);
        }

    }
}
