/*
 * Shows a work order referenced in a chat message, taking its ID from the text after the first
 * colon of the message content. When the control is loaded it fetches the order's progress
 * synchronously, then fills the ID, submit time and description fields, or switches to a not-found
 * view. After a successful fetch it requests the attachment list asynchronously and renders it as
 * numbered hyperlinks. Clicking a link opens a download URL built from the link's Tag. The Loaded
 * handler must set _issue before GetIssueAttachments runs, because that method reads
 * _issue.issueId.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Components.IM.Chat.MessageControls
{
    using RestfulService;
    using RestfulService.Issue;
    using WPF.Utility;

    /// <summary>
    /// IssueMessageControl.xaml 的交互逻辑
    /// </summary>
    public partial class IssueMessageControl : UserControl
    {
        #region Attribute

        /// <summary>
        /// 工单ID
        /// </summary>
        private string _content;
        /// <summary>
        /// 日志文件LogName
        /// </summary>
        private const string LOG_NAME = "IssueMessageControl";
        /// <summary>
        /// 声明工单接口
        /// </summary>
        private IIssueService _issueService;

        /// <summary>
        /// AccessToken
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// UserId
        /// </summary>
        private string _userId;
        /// <summary>
        /// 当前显示的工单
        /// </summary>
        private Issue _issue = new Issue();

        /// <summary>
        /// 构造函数
        /// </summary>
        private IssueMessageControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="content">issue</param>
        public IssueMessageControl(string content)
            : this()
        {
            // Only the second colon-separated segment is kept: "TakeOverIssue:123" gives "123",
            // "a:b:c" gives "b", and text with no colon gives an empty ID.
            _content = content.Split(':').Length > 1 ? content.Split(':')[1] : string.Empty;
            _issueService = new IssueService();
            // The fetch is deferred to Loaded rather than run in the constructor, and it runs
            // again each time Loaded is raised.
            this.Loaded += IssueMessageControl_Loaded;
        }

        /// <summary>
        /// 加载工单失败时初始化数据
        /// </summary>
        private void InitData()
        {
            txbFooterId.Text = string.Empty;
            txbFooterTime.Text = string.Empty;
            txbDescription.Text = string.Empty;
            txbAttachment.Text = string.Empty;
            spNotFoundIssue.Visibility = System.Windows.Visibility.Hidden;
            GridDescription.Visibility = System.Windows.Visibility.Visible;
            GridFooter.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Loaded事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IssueMessageControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // This call blocks until the service answers, because GetIssueProgress waits on the
            // request; it returns null on any error or empty payload.
            _issue = this.GetIssueProgress(_content);
            if (_issue != null)
            {
                // The attachment request is started before the fields are filled, and its results
                // reach txbAttachment later through the dispatcher.
                this.GetIssueAttachments();
                txbFooterId.Text = _issue.crmId;
                txbFooterTime.Text = _issue.submitTime;
                txbDescription.Text = _issue.issueDescription;
                spNotFoundIssue.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                // The localized "NotFoundIssue" text fills every field; if the resource is missing
                // or is not a string, nf is null and the fields show nothing.
                var nf = this.TryFindResource("NotFoundIssue") as string;
                txbFooterId.Text = nf;
                txbFooterTime.Text = nf;
                txbDescription.Text = nf;
                txbAttachment.Text = nf;
                spNotFoundIssue.Visibility = System.Windows.Visibility.Visible;
                GridDescription.Visibility = System.Windows.Visibility.Collapsed;
                GridFooter.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// AccessToken
        /// </summary>
        private string AccessToken
        {
            get
            {
                // The token is resolved once and cached; the application context token is
                // preferred, and ChatConst.CurrentUser is used only when that token is null.
                if (string.IsNullOrWhiteSpace(_accessToken))
                {
                    _accessToken = LANTAVO.Desktop.Core.ApplicationContext.Current.AccessToken == null
                                       ? ChatConst.CurrentUser.AccessToken
                                       : LANTAVO.Desktop.Core.ApplicationContext.Current.AccessToken;
                }
                return _accessToken;
            }
        }
        /// <summary>
        /// UserId
        /// </summary>
        private string UserId
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_userId))
                {
                    // Cached like AccessToken, so later changes to the application context are not
                    // seen while _userId holds a non-blank value.
                    _userId = LANTAVO.Desktop.Core.ApplicationContext.Current.UserId;
                }
                return _userId;
            }
        }
        #endregion

        #region Method

        /// <summary>
        /// 是否工单转接
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        internal static bool IsTakeOverIssue(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return false;
            }

            try
            {
                // Once the prefix matches, the split always yields at least two parts, so
                // "TakeOverIssue:" with an empty ID still returns true.
                if (content.StartsWith("TakeOverIssue:")
                    && content.Split(':').Length > 1)
                {
                    return true;
                }
            }
            catch
            {
                //转换出错,返回false
            }
            return false;
        }

        /// <summary>
        /// 获取工单进展信息
        /// </summary>
        /// <param name="issueId">工单ID</param>
        /// <returns>Issue</returns>
        private Issue GetIssueProgress(string issueId)
        {
            // Every failure path returns null, so the caller can show the not-found view.
            Issue issue = null;

            try
            {
                // The user ID and token come from the lazily cached properties above.
                var req = _issueService.GetIssueProgress(issueId, this.UserId, this.AccessToken);
                // Any exception thrown by the call or by the wait is handled by the catch below,
                // which logs it and leaves issue null.
                req.Wait();
                if (req.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME,
                             this.TryFindResource("GetIssueProgressERROR") as string, req.Result.ErrorException);
                    return issue;
                }
                else
                {
                    // A response without Data or without Issue is treated like a failure: nothing
                    // is logged and null is returned.
                    if (req.Result.Data != null
                        && req.Result.Data.Issue != null)
                    {
                        issue = req.Result.Data.Issue;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME,
                            this.TryFindResource("GetIssueProgressERROR") as string, ex);
            }

            return issue;
        }

        /// <summary>
        /// 获取工单附件信息
        /// </summary>
        private void GetIssueAttachments()
        {
            IIssueService issueService = new IssueService();
            // The request is configured first; then the success and error handlers are attached,
            // and Execute starts it.
            new AsyncRequestExecuter<IssueAttachmentsGetResponse>().ConfigureRequest(
                issueService.GetIssueAttachments(_issue.issueId.ToString(), this.AccessToken)
            )
            .UseResponseHander(res =>
            {
                // The handler is marshalled to the UI thread because WPF elements such as
                // txbAttachment can only be changed from their owning thread.
                this.Dispatcher.Invoke(new Action(() =>
                        {
                            // A Code of "0" means success; any other code, or a null response, is
                            // logged with ErrMsg when it is available.
                            if (res == null || res.Code != "0")
                            {
                                LogHelper.ExceptionLog(LOG_NAME,
                                    this.TryFindResource("GetIssueAttachmentERROR") as string, res != null ? res.ErrMsg : string.Empty);
                            }
                            else
                            {
                                if (res.IssueAttachmentFiles != null
                                    && res.IssueAttachmentFiles.Count > 0)
                                {
                                    //先清除现有信息
                                    txbAttachment.Inlines.Clear();

                                    // The index is 1-based and labels each link, so three files
                                    // render as label1 | label2 | label3.
                                    int index = 1;
                                    foreach (var issuem in res.IssueAttachmentFiles.Select((value, i) => new { value, i }))
                                    {
                                        // A separator is created on every pass but added only when
                                        // the current link is not the last, so no trailing bar
                                        // appears.
                                        TextBlock txbLine = new TextBlock { Text = @" | ", IsEnabled = false };
                                        Hyperlink link = new Hyperlink();
                                        link.Click += HylAttachment_Click;
                                        // The resource is concatenated as an object, so a missing
                                        // "lblAttachment2" leaves just the number as the link
                                        // text.
                                        link.Inlines.Add(this.TryFindResource("lblAttachment2") + index.ToString());
                                        // The file ID is stored as a string in Tag, and
                                        // HylAttachment_Click reads it back to build the download
                                        // URL.
                                        link.Tag = issuem.value.FileId.ToString();
                                        txbAttachment.Inlines.Add(link);
                                        if (res.IssueAttachmentFiles.Count != index)
                                        {
                                            txbAttachment.Inlines.Add(txbLine);
                                        }
                                        index++;
                                    }
                                }
                                else
                                {
                                    // With no attachment files, the attachment row is hidden by
                                    // setting its height to zero.
                                    RowAttachment.Height = new System.Windows.GridLength(0);
                                }
                            }
                        }));
            })
            .Error(response =>
            {
                // Transport-level failures are only logged when an exception is attached; the view
                // is left unchanged.
                if (response.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME,
                        this.TryFindResource("GetIssueAttachmentERROR") as string, response.ErrorException);
                }
            })
            .Execute();
        }
        /// <summary>
        /// 点击链接事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void HylAttachment_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            if (link == null)
            {
                return;
            }
            var attachedId = link.Tag;

            // For a file ID of 42 this builds EsCloudIssueApi + "/api/issues/attach/42/download".
            var url = new StringBuilder(ApplicationParameter.EsCloudIssueApi);
            url.Append("/api/issues/attach/");
            url.Append(attachedId);
            url.Append("/download");

            string webAddress = url.ToString();
            // Shell execution with the "open" verb hands the URL to the system's default handler
            // for that address.
            ProcessStartInfo psi = new ProcessStartInfo(webAddress)
                                       {
                                           UseShellExecute = true,
                                           Verb = "open"
                                       };
            try
            {
                Process.Start(psi);
            }
            catch (Win32Exception exception)
            {
                LogHelper.ExceptionLog(LOG_NAME, "start issue attach error." + attachedId, exception);
                // When the shell launch fails with a Win32Exception, the URL is passed to
                // explorer.exe instead; this second launch is outside the try block.
                Process.Start("explorer.exe", webAddress);
            }
        }
        #endregion
    }
}
