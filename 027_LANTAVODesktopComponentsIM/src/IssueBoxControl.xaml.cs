/*
 * User control that shows one issue as a list entry. The IssueInfo constructor copies the issue's
 * fields into named text boxes, picks a status icon from embedded resources, colors the submit
 * date by age for some states and shows a marker while the additional explanation is unread.
 * ReadAdditionalExplanation hides that marker and asks the issue service to mark it as read,
 * logging the outcome and showing an error box on failure. Focusing any of the four text fields
 * raises ChangeItem carrying BoxItem, which has to be set by the owner for the event to fire.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// IssueBoxControl.xaml 的交互逻辑
    /// </summary>
    public partial class IssueBoxControl : UserControl
    {
        /// <summary>
        /// Leaves IssueInfo null and the fields empty; InitData is only called by the other
        /// constructor.
        /// </summary>
        public IssueBoxControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent has created the named
        /// elements before InitData fills them; issueInfo must not be null, since InitData reads it
        /// directly.
        /// </summary>
        public IssueBoxControl(IssueInfo issueInfo) : this()
        {
            IssueInfo = issueInfo;
            InitData();
        }

        public IssueInfo IssueInfo { get; set; }

        /// <summary>
        /// List entry this control stands for; tb_GotFocus does nothing while it is null.
        /// </summary>
        public ListBoxItem BoxItem { get; set; }

        /// <summary>
        /// Raised from tb_GotFocus with BoxItem as the item.
        /// </summary>
        public event EventHandler<ChangeItemArgs> ChangeItem;

        private void InitData()
        {
            issueCode.Text = IssueInfo.CrmId;
            submitUser.Text = IssueInfo.Contactname;
            submitUser.ToolTip = IssueInfo.Contactname;
            // Creatdatetime is parsed by Convert.ToDateTime with the current culture before
            // DateUtils.GetIssueTime formats it.
            this.submitDate.Text = DateUtils.GetIssueTime(Convert.ToDateTime(IssueInfo.Creatdatetime));
            this.submitDate.Foreground = System.Windows.Media.Brushes.Black;
            this.customerName.Text = IssueInfo.CustomerName;
            // Customer level is shown only for CN area users; an empty or whitespace level
            // displays the CustLevelNull resource instead.
            if (ChatConst.CurrentUser.IsCNArea)
            {
                custLevel.Text = string.IsNullOrWhiteSpace(IssueInfo.Custlevel)
                    ? this.TryFindResource("CustLevelNull") as string : IssueInfo.Custlevel;
                custLevel.Visibility = Visibility.Visible;
            }
            else
            {
                custLevel.Visibility = Visibility.Collapsed;
            }

            // Each handler is removed before it is added, so a repeated InitData call still leaves
            // exactly one subscription per field.
            issueCode.GotFocus -= tb_GotFocus;
            issueCode.GotFocus += tb_GotFocus;
            submitUser.GotFocus -= tb_GotFocus;
            submitUser.GotFocus += tb_GotFocus;
            customerName.GotFocus -= tb_GotFocus;
            customerName.GotFocus += tb_GotFocus;
            custLevel.GotFocus -= tb_GotFocus;
            custLevel.GotFocus += tb_GotFocus;

            // Marker for an unread additional explanation; ReadAdditionalExplanation hides it
            // again.
            if (!IssueInfo.isRead)
            {
                additionalExplanationView.Visibility = Visibility.Visible;
            }
            else
            {
                additionalExplanationView.Visibility = Visibility.Collapsed;
            }

            BitmapImage logo = null;
            // A state with no case here leaves logo null, which clears the icon.
            switch (IssueInfo.State)
            {
                case IssueStatus.I:
                    logo = IssueUtils.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.IM.Resources.incomplete.png");
                    break;
                case IssueStatus.C:
                    logo = IssueUtils.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.IM.Resources.submited.png");
                    break;
                case IssueStatus.T:
                    logo = IssueUtils.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.IM.Resources.confirming.png");
                    break;
                case IssueStatus.N:
                    logo = IssueUtils.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.IM.Resources.processing.png");
                    break;
                case IssueStatus.Y:
                    logo = IssueUtils.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.IM.Resources.closed.png");
                    break;
                case IssueStatus.D:
                    logo = IssueUtils.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.IM.Resources.returned.png");
                    break;
                case IssueStatus.P:
                    logo = IssueUtils.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.IM.Resources.evaluated.png");
                    break;
                case IssueStatus.V:
                    logo = IssueUtils.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.IM.Resources.superseded.png");
                    break;
            }
            issueStatus.Source = logo;
        
            // Only states N and C get the age color; other states keep the default submit date
            // background.
            if (IssueInfo.State == IssueStatus.N|| IssueInfo.State == IssueStatus.C)
            {
                SetColor();
            }
        }

        /// <summary>
        /// Does nothing once IssueInfo.isRead is true; otherwise hides the marker at once, before
        /// the server answers, then sends the read update with the given token.
        /// </summary>
        public void ReadAdditionalExplanation(string AccessToken)
        {
            //判断该工单补充说明是否读取过
            if (!IssueInfo.isRead)
            {
                additionalExplanationView.Visibility = Visibility.Collapsed;
                IIssueService serv = new IssueService();
                new AsyncRequestExecuter<SimpleResponse>()
                        .ConfigureRequest(serv.UpdateAdditionalExplanationReadType(IssueInfo.IssueId, AccessToken))
                        .UseResponseHander(res =>
                        {
                            // The result is handled through Dispatcher.Invoke so the work runs on
                            // the control's dispatcher thread.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                // Code "0" counts as success; a null response or any other code is
                                // logged with its ErrMsg, which is null when the response itself
                                // is null.
                                if (res != null && res.Code == "0")
                                {
                                    //修改成功
                                    LogHelper.OperationLog("IssueBoxControl", $@"IssueId{IssueInfo.IssueId} Update Additional Explanation ReadType success.");
                                }
                                else
                                {
                                    LogHelper.ExceptionLog("IssueBoxControl", "Update Additional Explanation ReadType error", res?.ErrMsg);
                                }
                            }));
                        })
                        .Error(response =>
                        {
                            // The transport exception is logged when present, and the raw response
                            // content is logged in every case.
                            if (response.ErrorException != null)
                            {
                                LogHelper.ExceptionLog("IssueBoxControl", "Update Additional Explanation ReadType error", response.ErrorException);
                            }
                            LogHelper.ExceptionLog("IssueBoxControl", "Update Additional Explanation ReadType error", response.Content);

                            Dispatcher.Invoke(new Action(() =>
                            {
                                string errMsg;
                                // Uses the server's general error text when it can be parsed from
                                // the response, otherwise the ConnectError resource, and shows it
                                // in an error box.
                                if (!ResponseErrorHelper.TryAnalysisGeneralError<SimpleResponse>(response, out errMsg))
                                {
                                    errMsg = this.TryFindResource("ConnectError") as string;
                                }

                                ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                            }));
                        })
                        .Execute();
            }
        }

        /// <summary>
        /// Colors the submit date by age since Creatdatetime: up to 1 day no background, over 1 up
        /// to 5 days orange #fa9d25, over 5 days red #fc2424. For example, an issue created 3.5
        /// days ago gives TotalDays 3.5 and orange; a creation time in the future gives a negative
        /// span and no background.
        /// </summary>
        private void SetColor()
        {

            DateTime dtBegin = Convert.ToDateTime(IssueInfo.Creatdatetime);
            DateTime dtEnd = DateTime.Now;
            TimeSpan s = dtEnd.Subtract(dtBegin);
            if (s.TotalDays <= 1)
            {
                this.submitDate.Background = null;
            }
            else if (s.TotalDays > 1 && s.TotalDays <= 5)
            {
                System.Windows.Media.BrushConverter convert = new System.Windows.Media.BrushConverter();
                this.submitDate.Background = (System.Windows.Media.Brush)convert.ConvertFromString("#fa9d25");
            }
            else if (s.TotalDays > 5)
            {
                System.Windows.Media.BrushConverter convert = new System.Windows.Media.BrushConverter();
                this.submitDate.Background = (System.Windows.Media.Brush)convert.ConvertFromString("#fc2424");
            }
        }

        /// <summary>
        /// Shared focus handler for the four text fields; it reports this control's BoxItem and not
        /// the focused field.
        /// </summary>
        void tb_GotFocus(object sender, RoutedEventArgs e)
        {
            if (BoxItem == null) return;
            this.ChangeItem?.Invoke(this, new ChangeItemArgs { Item = BoxItem });
        }
    }
}
