/*
 * Turns a customer's chat history into a service issue, either a new one or new progress entries
 * on an existing issue. On load, GetRecordDate fetches the days that have chat records, and
 * SetSelectableDates blacks out every other day. Picking a day loads that day's incoming sessions
 * into a combo box. Picking a session sets the default create type and loads its messages through
 * GetHistory and ViewMessageRecord. Ticked messages collect in listModel, which the prompt banner
 * counts against a limit. The submit and close buttons validate through CheckDataIsComplete, then
 * SubmitIssue or SubmitRelateIssue turn each ticked message into a progress entry, and on success
 * OnIssueSubmitted links the messages and closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.IM.Chat;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Issue.Model;
using LANTAVO.Desktop.WPF.Utility;
using LogHelper = LANTAVO.Common.LogHelper;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// 根据聊天记录建立案件
    /// </summary>
    public partial class AddIssueWindow : WindowBase
    {
        private const string LOG_NAME = "AddIssueWindow";

        /// <summary>
        /// Budget measured by TextLengthHelper.GetBig5Length. It bounds both the issue description
        /// in IsSumitFormValid and each ticked message's content in CheckContentLengthValid, so
        /// changing it moves both checks.
        /// </summary>
        private const int MAXDESCRIPTIONBYTESLENGTH = 900;
        /// <summary>
        /// Used as the Big5 length limit for programCode and also, in IsSumitFormValid, as the
        /// maximum number of ticked messages, so changing it moves both limits at once.
        /// </summary>
        private const int PROGRAMCODELENGTH = 50;
        /// <summary>
        /// Message-selection limit shown in the prompt banner. IsMessageCountOverLimit enforces it
        /// only outside the CN area and only when a new issue is being created; btnAllCheck_Checked
        /// warns against it but does not block.
        /// </summary>
        private const int MESSAGECONTENTLENGTH = 45;
        private const string TIMESTRINGFORMAT = "HH:mm:ss";
        private const string DATETIMESTRINGFORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Last message list returned by GetHistory. ViewMessageRecord rebuilds the visible list
        /// from it, so toggling the star filter redraws without a new request.
        /// </summary>
        private List<MessageRecord> RecordList;
        /// <summary>
        /// Set when a single message is unticked, so that clearing btnAllCheck as a side effect
        /// makes btnAllCheck_Unchecked return early instead of unticking every other message.
        /// btnAllCheck_Checked resets it.
        /// </summary>
        private bool isSingleUnCheck;
        /// <summary>
        /// Date handed in by the opener; default(DateTime) means none was given. SetSelectableDates
        /// selects it when it is not blacked out, and SubmitIssue only writes submitTime when it is
        /// set.
        /// </summary>
        private DateTime _currentDate;
        private EsCloudDateTimeService _esCloudDateTimeService;
        /// <summary>
        /// False after the submit button, true after the close button. CheckDataIsComplete reads it
        /// to add the difficulty checks, CreateMessageProgress to choose the hours, and SubmitIssue
        /// to append a close entry and set status "Y".
        /// </summary>
        private bool isCaseClosed;

        /// <summary>
        /// Normal banner look. messageCountPromptView swaps these four values with the _overLimit
        /// set below whenever the selection crosses MESSAGECONTENTLENGTH.
        /// </summary>
        private Brush promptForeground;
        private Brush promptBorderBrush;
        private Brush promptBackground;
        private BitmapImage imgPromptSource;
        private Brush promptForeground_overLimit;
        private Brush promptBorderBrush_overLimit;
        private Brush promptBackground_overLimit;
        private BitmapImage imgPromptSource_overLimit;

        private IMessageRecordService _messageSrv;
        private Spinner _globalSpinner;
        private IIssueService _issueService;
        /// <summary>
        /// Issue under construction. The same object is handed to issueEditControl.IssueInfo, and
        /// after a successful submit it is replaced by a fresh one from GetCustomerIssue.
        /// </summary>
        private Issue _issueInfo;
        private StaffUserInfo _staffInfo;
        private ITextCustomerService textCustomerService;
        /// <summary>
        /// Messages currently ticked, in the order they were ticked. Both submit methods sort a
        /// copy by MessageIndex, so entries always follow display order.
        /// </summary>
        private List<DisplayMessageModel> listModel;

        /// <summary>
        /// Close-inform choice returned by IssueCloseInformChooseWindow. The submit button clears
        /// it, and SubmitIssue sends it as issueCloseInform only when closing.
        /// </summary>
        private string sendMailType = "";
        /// <summary>
        /// Hours booked on the last message's progress entry when closing. It keeps the dialog's
        /// last answer across attempts and is passed back as the dialog's starting value.
        /// </summary>
        private double processHour = 0.01;
        /// <summary>
        /// The three _incoming fields hold the issue id, status and related issue of the selected
        /// session. cmbRecordTimeRange_SelectionChanged writes them before
        /// CheckDefaultCreateIssueType reads them.
        /// </summary>
        private string _incomingIssueId = "";
        private string _incomingIssueStatus = "";
        private string _incomingRelatedIssueId = "";
        /// <summary>
        /// Result of the most recent GetIssueProgress lookup made while rendering a TakeOverIssue
        /// message.
        /// </summary>
        private Issue _issue = new Issue();

        /// <summary>
        /// Created on first access and then reused for every record, date and history request.
        /// </summary>
        private IMessageRecordService MessageSrv
        {
            get
            {
                if (_messageSrv == null)
                {
                    _messageSrv = new LANTAVO.Desktop.MessageCenter.Implement.MessageRecordService();
                }
                return _messageSrv;
            }
        }

        /// <summary>
        /// Created on first access with this window passed to its constructor, and shared by every
        /// request that calls UseSpinner.
        /// </summary>
        private Spinner GlobalSpinner
        {
            get
            {
                if (_globalSpinner == null)
                {
                    _globalSpinner = new Spinner(true, this, true);
                }
                return _globalSpinner;
            }
        }

        /// <summary>
        /// Sets up the services and the issue-type change hook, and builds both banner styles.
        /// BrushConverter and HexColorToBrush both turn 8-digit ARGB strings into brushes. The
        /// other constructors chain here through this().
        /// </summary>
        public AddIssueWindow()
        {
            InitializeComponent();
            listModel = new List<DisplayMessageModel>();
            _issueService = new IssueService();
            _esCloudDateTimeService = EsCloudDateTimeService.Instence();
            issueEditControl.ChangeCreateIssueType += IssueEditControl_ChangeCreateIssueType;

            BrushConverter converter = new BrushConverter();
            promptForeground = (Brush)converter.ConvertFromString("#FF3484E6");
            promptBorderBrush = (Brush)converter.ConvertFromString("#FFC4D9E9");
            promptBackground = HexColorToBrush("#FFDCEFFE");
            // Pack URI pointing at an image compiled into the assembly named in the path.
            imgPromptSource = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/prompt.png", UriKind.Absolute));
            promptForeground_overLimit = (Brush)converter.ConvertFromString("#FFE63445");
            promptBorderBrush_overLimit = (Brush)converter.ConvertFromString("#FFFDBDBD");
            promptBackground_overLimit = HexColorToBrush("#FFFEDCDC");
            imgPromptSource_overLimit = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/prompt_overlimit.png", UriKind.Absolute));
        }

        /// <summary>
        /// Main entry point from a chat window. It builds the issue from the chat record, closes
        /// together with the parent window, and restores the size and column width saved by
        /// Window_Closing. It then starts with the prompt banner collapsed.
        /// </summary>
        public AddIssueWindow(UserChatRecord record, Window parentWindow, DateTime currentDate = default(DateTime))
            : this()
        {
            ChatRecord = record;
            issueEditControl.ChatRecord = record;
            // GetCustomerIssue reads ChatRecord, so ChatRecord must be assigned first.
            _issueInfo = GetCustomerIssue();
            issueEditControl.ParentWindow = this;
            issueEditControl.IssueInfo = _issueInfo;
            ParentWindow = parentWindow;
            if (parentWindow != null)
            {
                // Removed again in OnClosed, so the parent's Closed event stops holding this
                // window once it is gone.
                parentWindow.Closed += ParentWindow_Closed;
            }

            IConfigFileService<ZentelixShellConfig> configService = new ZentelixShellConfigService();
            ZentelixShellConfig config = configService.Read();
            if (config.AddIssueWidth != null)
            {
                Width = Convert.ToDouble(config.AddIssueWidth);
            }
            if (config.AddIssueHeight != null)
            {
                Height = Convert.ToDouble(config.AddIssueHeight);
            }
            if (config.AddIssueSecondWidth != null)
            {
                SecondColumnWidth.Width = new GridLength(Convert.ToDouble(config.AddIssueSecondWidth), GridUnitType.Pixel);
            }

            // default(DateTime) is the "no date" sentinel that SetSelectableDates and SubmitIssue
            // test against.
            if (currentDate != default(DateTime))
            {
                _currentDate = currentDate;
            }

            // A 105-pixel first row fits the controls without the banner.
            // UpdateCreateIssueTypeView grows it to 145 when it shows the banner.
            grRightFirst.Height = new GridLength(105, GridUnitType.Pixel);
            dpPrompt.Visibility = Visibility.Collapsed;
            // Fills the banner text for zero ticked messages, since listModel is still empty.
            messageCountPromptView();
        }

        /// <summary>
        /// Variant that prefills the description. It sets no parent window, restores no saved size
        /// and leaves the banner layout to XAML, so _currentDate stays default and SubmitIssue will
        /// not set submitTime.
        /// </summary>
        public AddIssueWindow(UserChatRecord record, string description)
            : this()
        {
            ChatRecord = record;
            issueEditControl.ChatRecord = record;
            _issueInfo = GetCustomerIssue();
            _issueInfo.issueDescription = description;
            issueEditControl.ParentWindow = this;
            issueEditControl.IssueInfo = _issueInfo;
        }

        /// <summary>
        /// Parses an AARRGGBB hex string into a SolidColorBrush and returns null for any other
        /// length. For example, "#80FF0000" gives alpha 128, red 255, green 0, blue 0. A non-hex
        /// digit makes byte.Parse throw FormatException.
        /// </summary>
        public static Brush HexColorToBrush(string color)
        {
            // Replace drops every '#', not only a leading one, before the length check.
            color = color.Replace("#", "");
            if (color.Length != 8)
            {
                return null;
            }
            byte a = byte.Parse(color.Substring(0, 2), NumberStyles.HexNumber);
            byte r = byte.Parse(color.Substring(2, 2), NumberStyles.HexNumber);
            byte g = byte.Parse(color.Substring(4, 2), NumberStyles.HexNumber);
            byte b = byte.Parse(color.Substring(6, 2), NumberStyles.HexNumber);
            return new SolidColorBrush(Color.FromArgb(a, r, g, b));
        }

        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            Close();
        }

        private Window ParentWindow { get; set; }

        public UserChatRecord ChatRecord { get; set; }

        /// <summary>
        /// Builds a blank issue prefilled from the chat record and the staff member: issueType "P",
        /// syncStatus "N", empty crmId, and a status of "N" in the CN area or "C" elsewhere, the
        /// same rule SubmitIssue applies again. Reading StaffInfo may block on a request.
        /// </summary>
        private Issue GetCustomerIssue()
        {
            Issue issue = new Issue();
            issue.serviceCode = ChatRecord.ReceiverInfo.CustomerServiceCode;
            issue.issueType = "P";
            issue.syncStatus = "N";
            issue.crmId = "";
            // The submit channel tag is "SIM_" followed by the running version string.
            issue.submitWay = "SIM_" + VersionHelper.GetVersion(null, null);
            issue.issueStatus = ChatConst.CurrentUser.IsCNArea ? "N" : "C";
            issue.userId = ChatRecord.ToUserId;
            issue.serviceRegion = ChatRecord.ServiceRegion;
            issue.machineRegion = ChatRecord.MachineRegion;
            StaffUserInfo staff = StaffInfo;
            if (staff != null)
            {
                issue.department = staff.Department;
                issue.serviceStaff = staff.UserId;
            }
            return issue;
        }

        #region 聊天记录
        /// <summary>
        /// Chooses the dates endpoint by IsVirtualAccount and keeps the first column of each row
        /// that parses as a date. The finally handler always passes the list to SetSelectableDates,
        /// and any failure leaves it null, which blocks every day.
        /// </summary>
        private void GetRecordDate()
        {
            List<DateTime> dateList = null;
            UserSession session = ChatConst.CurrentUser;
            UserChatRecord record = ChatRecord;
            Task<IRestResponse<RecordDateResponse>> request = record.IsVirtualAccount
                ? MessageSrv.GetRecordsDate(record.ToUserId, session.UserId, session.AccessToken, record.ServiceRegion)
                : MessageSrv.GetExclusiveRecordsDate(record.ToUserId, session.UserId, session.AccessToken, record.ServiceRegion);

            new AsyncRequestExecuter<RecordDateResponse>()
                .UseSpinner(GlobalSpinner)
                .ConfigureRequest(request)
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get recorddate fail, response is empty.", new StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    if (code != "200")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get recorddate fail, data is empty.", res.ErrMsg);
                        return;
                    }
                    List<List<string>> data = res.Data;
                    if (data == null || data.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get recorddate fail, code is " + code, res.ErrMsg);
                        return;
                    }
                    // Only row[0] is read; rows whose value does not parse are skipped without a
                    // log entry.
                    dateList = new List<DateTime>(data.Count);
                    foreach (List<string> row in data)
                    {
                        DateTime date;
                        if (DateTime.TryParse(row[0], out date))
                        {
                            dateList.Add(date);
                        }
                    }
                })
                .Error(response =>
                {
                    StringBuilder error = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        error.AppendLine(response.ErrorException.ToString());
                    }
                    error.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "get recorddate error.", error.ToString());
                    // TryAnalysisGeneralError supplies a message from the response when it can;
                    // otherwise the generic "ConnectError" resource is shown.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        string message;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError<RecordDateResponse>(response, out message, TryFindResource("GetIssueChatHistory") as string))
                        {
                            message = TryFindResource("ConnectError") as string;
                        }
                        ScpMessageBox.Show(message, MessageBoxImage.Hand);
                    }));
                })
                .SetFinallyHandler(() =>
                {
                    // Runs on both success and failure, so the picker is always refreshed: either
                    // with the real dates or with every day blocked.
                    Dispatcher.Invoke(new Action(() => SetSelectableDates(dateList)));
                })
                .Execute();
        }

        /// <summary>
        /// Formats both bounds as invariant "yyyy-MM-dd HH:mm:ss" strings. The caller passes the
        /// selected day and the next midnight, plus the incoming id of the chosen session. On
        /// success the list replaces RecordList and is redrawn without the star filter. A null list
        /// is only logged, so the previous list stays on screen.
        /// </summary>
        private void GetHistory(DateTime startTime, DateTime endTime, string imId)
        {
            string start = startTime.ToString(DATETIMESTRINGFORMAT, CultureInfo.InvariantCulture);
            string end = endTime.ToString(DATETIMESTRINGFORMAT, CultureInfo.InvariantCulture);
            UserSession session = ChatConst.CurrentUser;
            Task<IRestResponse<MessageRecordsResponse>> request = MessageSrv.GetRecordsByTime(ChatRecord.FromUserId, ChatRecord.ToUserId, session.UserId, start, end, imId, session.AccessToken);

            new AsyncRequestExecuter<MessageRecordsResponse>()
                .UseSpinner(GlobalSpinner)
                .ConfigureRequest(request)
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get history fail, response is empty.", new StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    if (code != "200")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get history fail, code is " + code, res.ErrMsg);
                        return;
                    }
                    List<MessageRecord> recordList = res.RecordList;
                    if (recordList == null)
                    {
                        LogHelper.OperationLog(LOG_NAME, "get history record list is empty.");
                        return;
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        RecordList = recordList;
                        ViewMessageRecord(false);
                    }));
                })
                .Error(response =>
                {
                    StringBuilder error = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        error.AppendLine(response.ErrorException.ToString());
                    }
                    error.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "get history error.", error.ToString());
                    Dispatcher.Invoke(new Action(() =>
                    {
                        string message;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError<MessageRecordsResponse>(response, out message, TryFindResource("GetIssueChatHistory") as string))
                        {
                            message = TryFindResource("ConnectError") as string;
                        }
                        ScpMessageBox.Show(message, MessageBoxImage.Hand);
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// Rebuilds the visible list from RecordList. It keeps only plain and robot text, strips
        /// face images, rewrites TakeOverIssue markers and numbers the items. With the filter on,
        /// only records whose Mark is set are kept. Each rebuild also drops the current selection.
        /// </summary>
        private void ViewMessageRecord(bool OnlyShowMarkRecordMessage)
        {
            // Cleared because every control is recreated below; old models would no longer belong
            // to any visible item.
            listModel.Clear();
            btnAllCheck.IsChecked = false;
            List<MessageRecord> records = RecordList;
            if (records == null)
            {
                return;
            }

            ItemCollection items = messageRecordsList.Items;
            items.Clear();
            ListBoxItem takeOverItem = null;
            // Counts only displayed items, so skipped records leave no gaps. If record 2 is an
            // image, records 1 and 3 become items 1 and 2. This number becomes MessageIndex, which
            // orders progress entries and names messages in error text.
            int index = 1;
            messageRecordsList.BeginInit();
            foreach (MessageRecord record in records)
            {
                if (OnlyShowMarkRecordMessage && !record.Mark)
                {
                    continue;
                }
                DisplayMessageModel model = HistoryDisplayManager.Display(record, ChatRecord.ToUserId, false);
                if (model.MessageDisplayType != MessageDisplayType.PlainText && model.MessageDisplayType != MessageDisplayType.RobotText)
                {
                    continue;
                }

                // Messages that are nothing but face images become blank after stripping and are
                // dropped.
                if (model.Content.Contains("<img>:"))
                {
                    string content = RemoveFaceImage(model.Content);
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        continue;
                    }
                    model.Content = content;
                }

                // For content such as "TakeOverIssue:42", parts[1] gives "42". GetIssueProgress
                // blocks until that issue is fetched, and when it has a crmId such as "A7" the id
                // is swapped, giving "<localized TakeOverIssue>:A7". One blocking lookup runs per
                // marker while the list is built.
                if (model.Content.StartsWith("TakeOverIssue:"))
                {
                    string issueId = "";
                    string[] parts = model.Content.Split(':');
                    if (parts.Length > 1)
                    {
                        issueId = parts[1].Trim();
                        _issue = GetIssueProgress(issueId);
                    }
                    if (issueId != "" && !string.IsNullOrEmpty(_issue.crmId))
                    {
                        model.Content = model.Content.Replace(issueId, _issue.crmId);
                    }
                    model.Content = model.Content.Replace("TakeOverIssue", TryFindResource("TakeOverIssue").ToString());
                }

                string senderName = model.SendData.FromUserName;
                // Robot messages whose sender jid does not start with "smartrobot@" are shown
                // under the localized SmartService name instead of their own sender name.
                if (model.SendData.ChatSource == ChatSourceType.ROBOT_TEXT && !model.SendData.FromUserJid.StartsWith("smartrobot@"))
                {
                    senderName = TryFindResource("SmartService") as string;
                }
                string indexText = index.ToString(CultureInfo.InvariantCulture);
                // The label becomes "index-name", or just the index when there is no name.
                model.SendData.FromUserName = string.IsNullOrWhiteSpace(senderName) ? indexText : indexText + "-" + senderName;
                model.MessageIndex = index;

                RecordMessageControl control = new RecordMessageControl(model) { FocusVisualStyle = null };
                // The control width is the second column minus 6 pixels; StackPanel_SizeChanged
                // reapplies the same rule on resize.
                control.SizeChange((int)(SecondColumnWidth.Width.Value - 6));
                control.IsCanEdit = true;
                control.MessageCheckEvent += RecordMessageControl_MessageCheckEvent;
                control.MessageUnCheckEvent += RecordMessageControl_MessageUnCheckEvent;

                ListBoxItem item = new ListBoxItem();
                item.Content = control;
                items.Add(item);
                // Each matching record overwrites takeOverItem, so only the latest one outside the
                // CN area is kept.
                if (!ChatConst.CurrentUser.IsCNArea && record.RecentTakeOver)
                {
                    ListBoxItem splitItem = new ListBoxItem();
                    splitItem.Template = TryFindResource("splitlistboxitem") as ControlTemplate;
                    takeOverItem = splitItem;
                }
                index++;
            }

            if (takeOverItem != null && items.Count > 0)
            {
                messageRecordsList.ScrollIntoView(items[items.Count - 1]);
                messageRecordsList.ScrollIntoView(takeOverItem);
            }
            // Closes the BeginInit batch opened before the loop.
            messageRecordsList.EndInit();
            // Refreshes the banner because listModel was emptied at the start.
            messageCountPromptView();
        }

        /// <summary>
        /// Fetches one issue synchronously by waiting on the task. It returns an empty Issue, never
        /// null, when the response carries an exception, has no data, or the call throws, so
        /// callers can test crmId directly.
        /// </summary>
        private Issue GetIssueProgress(string issueId)
        {
            Issue issue = new Issue();
            try
            {
                UserSession session = ChatConst.CurrentUser;
                Task<IRestResponse<IssueProgressGetResponse>> task = _issueService.GetIssueProgress(issueId, session.UserId, session.AccessToken);
                task.Wait();
                if (task.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueProgressERROR") as string, task.Result.ErrorException);
                    return issue;
                }
                if (task.Result.Data != null && task.Result.Data.Issue != null)
                {
                    issue = task.Result.Data.Issue;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetIssueProgressERROR") as string, ex);
            }
            return issue;
        }

        /// <summary>
        /// Removes "&lt;img&gt;:...gif" face-image runs and "[br]" markers from message text. Start
        /// positions are all gathered before anything is removed.
        /// </summary>
        private string RemoveFaceImage(string str)
        {
            const string startTag = "<img>:";
            const string endTag = ".gif";
            List<int> starts = new List<int>();

            // Each search resumes just after the previous tag, so every occurrence is recorded
            // once, left to right.
            int position = str.IndexOf(startTag, 0);
            while (position != -1)
            {
                starts.Add(position);
                position = str.IndexOf(startTag, position + startTag.Length);
            }

            // Each "<img>:" is paired with the first ".gif" after it. Removal runs from the last pair
            // back to the first, so earlier indices stay valid while later text shifts. For
            // example, "a<img>:x.gifb" becomes "ab". Start tags with no matching end tag are left
            // in place.
            for (int i = starts.Count - 1; i >= 0; i--)
            {
                int end = str.IndexOf(endTag, starts[i] + startTag.Length);
                if (end != -1)
                {
                    str = str.Remove(starts[i], end - starts[i] + endTag.Length);
                }
            }
            // Dropping "[br]" last means a message made only of images and line breaks comes back
            // blank, and ViewMessageRecord then skips it.
            return str.Replace("[br]", "");
        }

        /// <summary>
        /// Requests the selected day's incoming sessions, choosing the endpoint by
        /// IsVirtualAccount. Each row needs nine columns in order: id, start, end, filing flag,
        /// issue id, crm id, status, related issue and related crm id; shorter rows are skipped.
        /// Times are shifted into the user's zone. The last entry is selected, which drives
        /// cmbRecordTimeRange_SelectionChanged.
        /// </summary>
        private void GetIncomingTimeRange(DateTime selectDate)
        {
            // Clearing first empties the list while the request runs, and
            // cmbRecordTimeRange_SelectionChanged ignores the resulting negative index.
            cmbRecordTimeRange.ItemsSource = null;
            UserSession currentUser = ChatConst.CurrentUser;
            UserChatRecord record = ChatRecord;
            Task<IRestResponse<RecordIncomingTimeResponse>> request = record.IsVirtualAccount
                ? MessageSrv.GetRecordIncomingTime(record.ToUserId, currentUser.UserId, currentUser.AccessToken, selectDate, record.ServiceRegion)
                : MessageSrv.GetExclusiveRecordIncomingTime(record.ToUserId, currentUser.UserId, currentUser.AccessToken, selectDate, record.ServiceRegion);

            // Set only when data is non-empty; the finally handler uses it to decide between
            // clearing the combo box and filling it.
            bool isSuccess = false;
            List<List<string>> timeRangeList = null;
            new AsyncRequestExecuter<RecordIncomingTimeResponse>()
                .UseSpinner(GlobalSpinner)
                .ConfigureRequest(request)
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get recordincomingtime fail, response is empty.", new StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    if (code != "200")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get recordincomingtime fail, code is " + code, res.ErrMsg);
                        return;
                    }
                    List<List<string>> data = res.Data;
                    if (data == null || data.Count == 0)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "get recordincomingtime fail, code is " + code, res.ErrMsg);
                        return;
                    }
                    timeRangeList = data;
                    isSuccess = true;
                })
                .Error(response =>
                {
                    StringBuilder error = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        error.AppendLine(response.ErrorException.ToString());
                    }
                    error.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, "get recordincomingtime error.", error.ToString());
                })
                .SetFinallyHandler(() =>
                {
                    if (!isSuccess)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            cmbRecordTimeRange.ItemsSource = null;
                            cmbRecordTimeRange.SelectedIndex = -1;
                        }));
                        return;
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        List<RecordIncomingTimeRange> ranges = new List<RecordIncomingTimeRange>();
                        // Fallback end time: a row with an empty or unparsable end shows the
                        // current local time instead.
                        DateTime localNow = _esCloudDateTimeService.LocalNow;
                        TimeSpan serverTimeZone = currentUser.ServerTimeZone;
                        // The local offset is taken for the current instant and applied to every
                        // row of the day.
                        TimeSpan localTimeZone = currentUser.TimeZone.GetUtcOffset(DateTime.UtcNow);
                        foreach (List<string> row in timeRangeList)
                        {
                            if (row.Count < 9)
                            {
                                continue;
                            }
                            RecordIncomingTimeRange range = new RecordIncomingTimeRange();
                            range.IncomingId = row[0];
                            string startTime = GetCurrentLocalTimeString(row[1], serverTimeZone, localTimeZone);
                            range.StartTime = startTime;
                            string endTime = GetCurrentLocalTimeString(row[2], serverTimeZone, localTimeZone, localNow);
                            range.EndTime = endTime;
                            range.TimeRange = startTime + "~" + endTime;
                            // Only row[3] equal to "Y", in any case, marks the session as filed.
                            // Exactly one of Filing and UnFiling gets localized text, padded with
                            // a space on the side facing the time range.
                            bool isFiling = "Y".Equals(row[3], StringComparison.InvariantCultureIgnoreCase);
                            range.IssueId = row[4];
                            range.IssueCrmId = row[5];
                            range.IssueStatus = row[6];
                            range.RelatedIssue = row[7];
                            range.RelatedIssueCrmId = row[8];
                            range.ShowIssueCrmId = CheckShowIssueCrmId(range.IssueCrmId, range.RelatedIssueCrmId);
                            range.Isfiling = isFiling;
                            if (isFiling)
                            {
                                range.UnFiling = "";
                                range.Filing = " " + TryFindResource("FilingType1").ToString();
                            }
                            else
                            {
                                range.UnFiling = TryFindResource("FilingType2").ToString() + " ";
                                range.Filing = "";
                            }
                            ranges.Add(range);
                        }
                        cmbRecordTimeRange.ItemsSource = ranges;
                        int count = cmbRecordTimeRange.Items.Count;
                        if (count > 0)
                        {
                            // Choosing the last session raises SelectionChanged, which loads that
                            // session's history.
                            cmbRecordTimeRange.SelectedIndex = count - 1;
                        }
                    }));
                })
                .Execute();
        }

        /// <summary>
        /// Picks the label shown beside a session. The session's own crm id wins, the related crm
        /// id is used only when the own id is empty, and both empty gives "". Only the empty string
        /// counts as missing; null does not.
        /// </summary>
        private string CheckShowIssueCrmId(string issueCrmId, string RelatedIssueCrmId)
        {
            bool noIssue = "".Equals(issueCrmId);
            bool noRelated = "".Equals(RelatedIssueCrmId);
            if (noIssue && noRelated)
            {
                return "";
            }
            if (noIssue)
            {
                return TryFindResource("RelatedIssueCrmId").ToString() + RelatedIssueCrmId;
            }
            return TryFindResource("CreateIssueCrmId").ToString() + issueCrmId;
        }

        /// <summary>
        /// Converts a server timestamp into the user's zone. A string that carries a zone is parsed
        /// as an offset; otherwise it is parsed as a plain time and tagged with the server offset.
        /// Then it is shifted to the local offset. For example, "10:00:00" with a server offset of
        /// +08:00 and a local offset of +09:00 gives "11:00:00" when TimeZoneHelper.IsContaintDate
        /// reports no date. On a failed parse it returns defaultValue as a time when one is given,
        /// otherwise the input unchanged.
        /// </summary>
        private string GetCurrentLocalTimeString(string dateTimeString, TimeSpan serverTimeZone, TimeSpan localTimeZone, DateTime defaultValue = default(DateTime))
        {
            DateTimeOffset value = DateTimeOffset.MinValue;
            if (!string.IsNullOrWhiteSpace(dateTimeString))
            {
                if (TimeZoneHelper.IsContaintTimeZone(dateTimeString))
                {
                    DateTimeOffset.TryParse(dateTimeString, out value);
                }
                else
                {
                    DateTime parsed;
                    if (DateTime.TryParse(dateTimeString, out parsed))
                    {
                        value = new DateTimeOffset(parsed, serverTimeZone);
                    }
                }
            }
            // DateTimeOffset.MinValue is both the starting value and what a failed TryParse leaves
            // behind, so it marks "nothing parsed".
            if (value == DateTimeOffset.MinValue)
            {
                if (defaultValue != default(DateTime))
                {
                    return defaultValue.ToString(TIMESTRINGFORMAT, CultureInfo.InvariantCulture);
                }
                return dateTimeString;
            }
            return value.ToOffset(localTimeZone).ToString(TimeZoneHelper.IsContaintDate(dateTimeString) ? DATETIMESTRINGFORMAT : TIMESTRINGFORMAT);
        }
        #endregion

        #region 建立方式
        /// <summary>
        /// Picks new or related mode from the selected session. With no session, or when the
        /// session has no issue and no related issue, the mode is new. When the session has no
        /// issue id, its related issue is used. When its issue status is "Y" (the status
        /// SubmitIssue writes on close) or empty, the mode is new. Otherwise the mode relates to
        /// the session's own issue: issue "15" with status "N" relates to 15.
        /// </summary>
        private void CheckDefaultCreateIssueType()
        {
            // Both options are cleared first, so exactly one ends up checked below.
            issueEditControl.rbtNewIssue.IsChecked = false;
            issueEditControl.rbtRelatedIssue.IsChecked = false;
            if (cmbRecordTimeRange.SelectedIndex == -1)
            {
                issueEditControl._selectRelateIssueId = "";
                // This branch returns before UpdateCreateIssueTypeView, so the buttons and banner
                // keep their current state.
                issueEditControl.rbtNewIssueCheck();
                issueEditControl.rbtNewIssue.IsChecked = true;
                return;
            }

            string relateIssueId;
            if (_incomingIssueId == "")
            {
                relateIssueId = _incomingRelatedIssueId;
            }
            else if ("Y".Equals(_incomingIssueStatus) || _incomingIssueStatus == "")
            {
                relateIssueId = "";
            }
            else
            {
                relateIssueId = _incomingIssueId;
            }

            issueEditControl._selectRelateIssueId = relateIssueId;
            if (relateIssueId == "")
            {
                issueEditControl.rbtNewIssueCheck();
                issueEditControl.rbtNewIssue.IsChecked = true;
            }
            else
            {
                issueEditControl.rbtRelatedIssueCheck();
                issueEditControl.rbtRelatedIssue.IsChecked = true;
            }
            UpdateCreateIssueTypeView();
        }

        private void IssueEditControl_ChangeCreateIssueType(object sender, EventArgs e)
        {
            UpdateCreateIssueTypeView();
        }

        /// <summary>
        /// Syncs buttons and banner with the create mode. New mode enables both buttons and,
        /// outside the CN area, shows the banner in a 145-pixel row. Related mode disables closing,
        /// and it also disables submit with a notice when the related issue's status is "Y". An
        /// exception here is logged and leaves submit enabled.
        /// </summary>
        private void UpdateCreateIssueTypeView()
        {
            grRightFirst.Height = new GridLength(105, GridUnitType.Pixel);
            dpPrompt.Visibility = Visibility.Collapsed;
            if (issueEditControl.rbtRelatedIssue.IsChecked != true)
            {
                btnCaseClosed.IsEnabled = true;
                btnSubmit.IsEnabled = true;
                if (!ChatConst.CurrentUser.IsCNArea)
                {
                    messageCountPromptView();
                    grRightFirst.Height = new GridLength(145, GridUnitType.Pixel);
                    dpPrompt.Visibility = Visibility.Visible;
                }
                return;
            }

            btnCaseClosed.IsEnabled = false;
            try
            {
                if (issueEditControl.RelateIssue != null && issueEditControl.RelateIssue.issueStatus == "Y")
                {
                    btnSubmit.IsEnabled = false;
                    ScpMessageBox.Show(TryFindResource("RelatedIssueIsEnd") as string, MessageBoxImage.Asterisk);
                }
                else
                {
                    btnSubmit.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "Change CreateIssueType error", ex);
                btnSubmit.IsEnabled = true;
            }
        }
        #endregion

        #region 勾选消息
        /// <summary>
        /// Removes the message from the selection and sets isSingleUnCheck before clearing
        /// btnAllCheck, so btnAllCheck_Unchecked does not untick the rest.
        /// </summary>
        private void RecordMessageControl_MessageUnCheckEvent(object sender, EventArgs e)
        {
            RecordMessageControl control = sender as RecordMessageControl;
            if (control != null)
            {
                listModel.Remove(control.DisplayMessageModel);
                isSingleUnCheck = true;
                btnAllCheck.IsChecked = false;
            }
            messageCountPromptView();
        }

        /// <summary>
        /// Rejects a blank or oversized message by unticking it with a notice. Otherwise it adds
        /// the model once, and ticks btnAllCheck when every listed item is ticked. Every list item
        /// is a ListBoxItem holding a RecordMessageControl, since ViewMessageRecord adds nothing
        /// else.
        /// </summary>
        private void RecordMessageControl_MessageCheckEvent(object sender, EventArgs e)
        {
            RecordMessageControl control = sender as RecordMessageControl;
            StringBuilder error = new StringBuilder();
            DisplayMessageModel model = control.DisplayMessageModel;
            if (!CheckContentLengthValid(model, model.Content, ref error))
            {
                ScpMessageBox.Show(error.ToString(), MessageBoxImage.Asterisk);
                control.btnCheck.IsChecked = false;
                return;
            }
            if (!listModel.Contains(model))
            {
                listModel.Add(control.DisplayMessageModel);
            }

            bool allChecked = true;
            foreach (object item in messageRecordsList.Items)
            {
                RecordMessageControl itemControl = ((ListBoxItem)item).Content as RecordMessageControl;
                if (itemControl.btnCheck.IsChecked != true)
                {
                    allChecked = false;
                    break;
                }
            }
            if (allChecked)
            {
                btnAllCheck.IsChecked = true;
            }
            messageCountPromptView();
        }

        /// <summary>
        /// Handler for a check box whose Tag holds a RecordMessageControl; unticking drops that
        /// control's model from the selection.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            RecordMessageControl control = (sender as CheckBox).Tag as RecordMessageControl;
            if (control != null)
            {
                listModel.Remove(control.DisplayMessageModel);
            }
        }

        /// <summary>
        /// Same length rule as RecordMessageControl_MessageCheckEvent for a check box whose Tag
        /// holds the control. A box without such a Tag is forced back to unticked.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            RecordMessageControl control = checkBox.Tag as RecordMessageControl;
            if (control == null)
            {
                checkBox.IsChecked = false;
                return;
            }
            StringBuilder error = new StringBuilder();
            DisplayMessageModel model = control.DisplayMessageModel;
            if (!CheckContentLengthValid(model, model.Content, ref error))
            {
                ScpMessageBox.Show(error.ToString(), MessageBoxImage.Asterisk);
                checkBox.IsChecked = false;
                return;
            }
            if (!listModel.Contains(model))
            {
                listModel.Add(control.DisplayMessageModel);
            }
        }

        /// <summary>
        /// Forces the indeterminate state back to unticked, so the box only has two states.
        /// </summary>
        private void CheckBox_Indeterminate(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                checkBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Warns when more items are listed than the limit allows in new-issue mode outside the CN
        /// area, yet still ticks every unticked item. It then refreshes the banner and clears
        /// isSingleUnCheck.
        /// </summary>
        private void btnAllCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (messageRecordsList.Items.Count != 0)
            {
                if (issueEditControl.rbtRelatedIssue.IsChecked != true && !ChatConst.CurrentUser.IsCNArea && messageRecordsList.Items.Count > MESSAGECONTENTLENGTH)
                {
                    ScpMessageBox.Show(string.Concat(TryFindResource("OverMessageSelectLimit") as string, MESSAGECONTENTLENGTH.ToString(), TryFindResource("OverMessageSelectLimit02")), MessageBoxImage.Asterisk);
                }
                foreach (object item in messageRecordsList.Items)
                {
                    RecordMessageControl control = ((ListBoxItem)item).Content as RecordMessageControl;
                    if (control.btnCheck.IsChecked != true)
                    {
                        control.btnCheck.IsChecked = true;
                    }
                }
                messageCountPromptView();
            }
            isSingleUnCheck = false;
        }

        /// <summary>
        /// Skips the mass untick when the box was cleared because a single item was unticked, or
        /// when the list is empty.
        /// </summary>
        private void btnAllCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isSingleUnCheck || messageRecordsList.Items.Count == 0)
            {
                return;
            }
            foreach (object item in messageRecordsList.Items)
            {
                RecordMessageControl control = ((ListBoxItem)item).Content as RecordMessageControl;
                if (control.btnCheck.IsChecked != false)
                {
                    control.btnCheck.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Redraws from RecordList with only marked records; unticking redraws everything. Both
        /// paths clear the selection.
        /// </summary>
        private void ViewStar_Checked(object sender, RoutedEventArgs e)
        {
            ViewMessageRecord(true);
        }

        private void ViewStar_Unchecked(object sender, RoutedEventArgs e)
        {
            ViewMessageRecord(false);
        }

        /// <summary>
        /// Shows either the excess or the remaining room against MESSAGECONTENTLENGTH. With 50
        /// ticked the banner reports 5 over and switches to the over-limit brushes and image; with
        /// 40 ticked it reports 5 left in the normal style.
        /// </summary>
        private void messageCountPromptView()
        {
            if (listModel.Count > MESSAGECONTENTLENGTH)
            {
                tbPrompt2.Text = string.Concat(new object[]
                {
                    TryFindResource("MessageSelectLimit01") as string,
                    MESSAGECONTENTLENGTH.ToString(),
                    TryFindResource("OverMessageSelectLimit03"),
                    (listModel.Count - MESSAGECONTENTLENGTH).ToString(),
                    TryFindResource("OverMessageSelectLimit02")
                });
                tbPrompt2.Foreground = promptForeground_overLimit;
                brPrompt.BorderBrush = promptBorderBrush_overLimit;
                brPrompt.Background = promptBackground_overLimit;
                imgPrompt.Source = imgPromptSource_overLimit;
                return;
            }
            tbPrompt2.Text = string.Concat(new object[]
            {
                TryFindResource("MessageSelectLimit01") as string,
                MESSAGECONTENTLENGTH.ToString(),
                TryFindResource("MessageSelectLimit02"),
                (MESSAGECONTENTLENGTH - listModel.Count).ToString(),
                TryFindResource("MessageSelectLimit03")
            });
            tbPrompt2.Foreground = promptForeground;
            brPrompt.BorderBrush = promptBorderBrush;
            brPrompt.Background = promptBackground;
            imgPrompt.Source = imgPromptSource;
        }
        #endregion

        /// <summary>
        /// Resolves the staff record in three tiers: this window's field, then the shared ChatConst
        /// copy when its UserId is non-blank, then a synchronous request with a timeout of 3000.
        /// Success stores the result in both places. Failure returns null, so the next access tries
        /// the request again.
        /// </summary>
        private StaffUserInfo StaffInfo
        {
            get
            {
                if (_staffInfo != null)
                {
                    return _staffInfo;
                }
                StaffUserInfo cached = ChatConst.StaffUserInfo;
                if (cached != null && !string.IsNullOrWhiteSpace(cached.UserId))
                {
                    _staffInfo = cached;
                    return _staffInfo;
                }

                IUserService userService = new LANTAVO.Desktop.RestfulService.Account.Implement.UserService();
                UserSession session = ChatConst.CurrentUser;
                string userId = session.UserId;
                new AsyncRequestExecuter<StaffUserInfo>()
                    .SetRequestTimeOut(3000)
                    .ConfigureRequest(userService.GetServiceStaffInfoByUserId(session.AccessToken, userId))
                    .UseResponseHander(res =>
                    {
                        if (res == null)
                        {
                            LogHelper.ExceptionLog(LOG_NAME, userId + " StaffInfo fail, response is empty.", new StackTrace().ToString());
                            return;
                        }
                        ChatConst.StaffUserInfo = res;
                        _staffInfo = res;
                    })
                    .Error(response =>
                    {
                        StringBuilder error = new StringBuilder();
                        if (response.ErrorException != null)
                        {
                            error.AppendLine(response.ErrorException.ToString());
                        }
                        error.Append(response.Content);
                        LogHelper.ExceptionLog(LOG_NAME, userId + " StaffInfo error.", error.ToString());
                    })
                    .ExecuteSynch(true);
                return _staffInfo;
            }
        }

        /// <summary>
        /// Loads the edit control's data and then the record dates; the day, session and history
        /// loads follow from the resulting selection events.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            issueEditControl.InitData();
            GetRecordDate();
        }

        /// <summary>
        /// Created on first access; used by OnIssueSubmitted and SaveIssueUseMessageId.
        /// </summary>
        public ITextCustomerService TextCustomerService
        {
            get
            {
                if (textCustomerService == null)
                {
                    textCustomerService = new LANTAVO.Desktop.MessageCenter.Implement.TextCustomerService();
                }
                return textCustomerService;
            }
        }

        /// <summary>
        /// Left-pads with zeros up to allLength, so "123" with 9 becomes "000000123". A value
        /// already at or over the length is returned unchanged.
        /// </summary>
        private string PadZeroToLeft(string oriValue, int allLength)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < allLength - oriValue.Length; i++)
            {
                builder.Append("0");
            }
            builder.Append(oriValue);
            return builder.ToString();
        }

        /// <summary>
        /// Sends the ticked message ids with the issue's userId. issueId only labels the log
        /// entries, and failures are logged without telling the user.
        /// </summary>
        private void SaveIssueUseMessageId(string issueId, string[] messageIds, string token)
        {
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(TextCustomerService.SaveIssueUseMessageId(_issueInfo.userId, messageIds, token))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, issueId + " Save issue use messageId fail, response is empty.", new StackTrace().ToString());
                        return;
                    }
                    string code = res.Code;
                    if (code != "200")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, issueId + " Save issue use messageId fail, code is " + code, res.ErrMsg);
                    }
                })
                .Error(response =>
                {
                    StringBuilder error = new StringBuilder();
                    if (response.ErrorException != null)
                    {
                        error.AppendLine(response.ErrorException.ToString());
                    }
                    error.Append(response.Content);
                    LogHelper.ExceptionLog(LOG_NAME, issueId + " Save issue use messageId error.", error.ToString());
                })
                .Execute();
        }

        #region 检查
        /// <summary>
        /// Final form checks, run in order; the first failure shows a message and returns false.
        /// Message content errors are gathered for all ticked messages into one notice. Each
        /// attachment is opened for reading, and any file that fails to open is listed.
        /// </summary>
        private bool IsSumitFormValid()
        {
            string description = _issueInfo.issueDescription;
            if (string.IsNullOrWhiteSpace(description))
            {
                ScpMessageBox.Show(this, TryFindResource("SumitFormValidMsg1") as string, MessageBoxImage.Hand);
                return false;
            }
            // Big5 length of the description is checked against 900; the notice reports the
            // current length and the limit.
            if (!TextLengthHelper.CheckBig5Length(description, MAXDESCRIPTIONBYTESLENGTH))
            {
                StringBuilder message = new StringBuilder();
                message.AppendLine(TryFindResource("SumitFormValidMsg3") as string);
                message.Append(TryFindResource("CurrentIssueDescriptionLength") as string);
                message.AppendLine(TextLengthHelper.GetBig5Length(description).ToString(CultureInfo.InvariantCulture));
                message.Append(TryFindResource("LimitIssueDescriptionLength") as string);
                message.Append(MAXDESCRIPTIONBYTESLENGTH);
                ScpMessageBox.Show(this, message.ToString(), MessageBoxImage.Exclamation);
                return false;
            }

            UserContact contact = _issueInfo.userContact;
            // userContact and issueCasedetail are read without null checks, so SetData or
            // SetRelateData must have filled them before this runs.
            if (string.IsNullOrWhiteSpace(contact.name) || string.IsNullOrWhiteSpace(contact.email))
            {
                ScpMessageBox.Show(this, TryFindResource("SumitFormValidMsg2") as string, MessageBoxImage.Hand);
                return false;
            }
            if (string.IsNullOrEmpty(_issueInfo.productCode))
            {
                ScpMessageBox.Show(TryFindResource("ProductCodeIsEmpty2") as string, MessageBoxImage.Hand);
                return false;
            }
            if (string.IsNullOrEmpty(_issueInfo.machineRegion))
            {
                ScpMessageBox.Show(TryFindResource("MachineRegionIsEmpty") as string, MessageBoxImage.Hand);
                return false;
            }

            IssueCasedetailSpec casedetail = _issueInfo.issueCasedetail;
            if (string.IsNullOrEmpty(casedetail.issueClassification))
            {
                ScpMessageBox.Show(TryFindResource("IssueClassificationIsEmpty") as string, MessageBoxImage.Hand);
                return false;
            }

            string programCode = casedetail.programCode;
            if (!TextLengthHelper.CheckBig5Length(programCode, PROGRAMCODELENGTH))
            {
                StringBuilder message = new StringBuilder();
                message.AppendLine(TryFindResource("ProgramCodeLength") as string);
                message.Append(TryFindResource("CurrentIssueDescriptionLength") as string);
                message.AppendLine(TextLengthHelper.GetBig5Length(programCode).ToString(CultureInfo.InvariantCulture));
                message.Append(TryFindResource("LimitIssueDescriptionLength") as string);
                message.Append(PROGRAMCODELENGTH);
                ScpMessageBox.Show(this, message.ToString(), MessageBoxImage.Exclamation);
                return false;
            }

            int count;
            if (listModel == null || (count = listModel.Count) == 0)
            {
                ScpMessageBox.Show(TryFindResource("IssueProgressIsEmpty") as string, MessageBoxImage.Hand);
                return false;
            }
            // The selection count is compared with PROGRAMCODELENGTH, so 51 ticked messages are
            // rejected here whatever the area or mode.
            if (count > PROGRAMCODELENGTH)
            {
                ScpMessageBox.Show(string.Format(CultureInfo.CurrentCulture, TryFindResource("IssueProgressTooMuch") as string, count), MessageBoxImage.Hand);
                return false;
            }

            StringBuilder contentError = new StringBuilder();
            foreach (DisplayMessageModel model in listModel)
            {
                CheckContentLengthValid(model, model.Content, ref contentError);
            }
            if (contentError.Length > 0)
            {
                ScpMessageBox.Show(contentError.ToString(), MessageBoxImage.Asterisk);
                return false;
            }

            StringBuilder occupiedMessage = new StringBuilder();
            bool hasOccupiedFile = false;
            occupiedMessage.AppendLine(TryFindResource("FileOccupation1") as string);
            foreach (string fileName in issueEditControl.AttachmentFileNames)
            {
                try
                {
                    // Opening and immediately disposing the stream only tests access; a file in
                    // use, missing or denied lands in the catch.
                    using (new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                    }
                }
                catch
                {
                    occupiedMessage.AppendLine(fileName);
                    hasOccupiedFile = true;
                }
            }
            if (hasOccupiedFile)
            {
                occupiedMessage.Append(TryFindResource("FileOccupation2") as string);
                ScpMessageBox.Show(this, occupiedMessage.ToString(), MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends one line to sbError for each failure, naming the message by its MessageIndex:
        /// blank content, or a Big5 length over 900 together with that length. Callers either show
        /// one message or gather errors across the whole selection.
        /// </summary>
        private bool CheckContentLengthValid(DisplayMessageModel message, string content, ref StringBuilder sbError)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                sbError.Append(TryFindResource("IssueProgressContentTooLong1") as string);
                sbError.Append(message.MessageIndex);
                sbError.AppendLine(TryFindResource("MessageContentIsEmpty") as string);
                return false;
            }
            int length = TextLengthHelper.GetBig5Length(content);
            if (length > MAXDESCRIPTIONBYTESLENGTH)
            {
                sbError.Append(TryFindResource("IssueProgressContentTooLong1") as string);
                sbError.Append(message.MessageIndex);
                sbError.Append(TryFindResource("IssueProgressContentTooLong2") as string);
                sbError.Append(length);
                sbError.AppendLine(TryFindResource("IssueProgressContentTooLong3") as string);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the form into _issueInfo with SetRelateData in related mode (which needs a
        /// selected id) or SetData in new mode. It clears combo text that matches no item. When
        /// closing with difficulty levels shown, it requires a coefficient with a level and a
        /// system code with an integer level. It fills a missing staff member and then runs
        /// IsSumitFormValid.
        /// </summary>
        private bool CheckDataIsComplete()
        {
            if (issueEditControl.rbtRelatedIssue.IsChecked == true)
            {
                if (issueEditControl._selectRelateIssueId == "")
                {
                    ScpMessageBox.Show(this, TryFindResource("NoRelatedIssue") as string, MessageBoxImage.Hand);
                    return false;
                }
                if (!issueEditControl.SetRelateData())
                {
                    return false;
                }
            }
            else if (!issueEditControl.SetData())
            {
                return false;
            }

            // Typed text that matches no list item is cleared, so only real selections count.
            if (issueEditControl.comBoProduct.SelectedIndex == -1)
            {
                issueEditControl.comBoProduct.Text = "";
            }
            if (issueEditControl.systemCodeComboBox.SelectedIndex == -1)
            {
                issueEditControl.systemCodeComboBox.Text = "";
            }
            if (issueEditControl.categoryComboBox.SelectedIndex == -1)
            {
                issueEditControl.categoryComboBox.Text = "";
            }

            if (isCaseClosed && issueEditControl.showIssueDifficultyLevel)
            {
                if (issueEditControl.coefficientComboBox.SelectedItem == null || issueEditControl.coefficientComboBox.SelectedIndex == -1)
                {
                    ScpMessageBox.Show(TryFindResource("coefficientRequire") as string, MessageBoxImage.Asterisk);
                    return false;
                }
                // Matches the selected coefficient by comparing ids as strings.
                ProductCoefficientInfo coefficient = issueEditControl._productCoefficientInfoList.Find(x => x.id.ToString() == issueEditControl.coefficientComboBox.SelectedValue.ToString());
                if (coefficient == null || !coefficient.level.HasValue)
                {
                    ScpMessageBox.Show(TryFindResource("coefficientError02") as string, MessageBoxImage.Asterisk);
                    return false;
                }
                // Index 0 counts as no system code, the same as no selection.
                if (issueEditControl.systemCodeComboBox.SelectedIndex == 0 || issueEditControl.systemCodeComboBox.SelectedIndex == -1 || issueEditControl.systemCodeComboBox.SelectedValue == null)
                {
                    ScpMessageBox.Show(TryFindResource("ErpSystemCodeIsEmpty") as string, MessageBoxImage.Asterisk);
                    return false;
                }
                ErpSystemCodeData systemCode = issueEditControl._erpSystemCodeInfoList.Find(x => x.ErpSystemCode == issueEditControl.systemCodeComboBox.SelectedValue.ToString());
                int level;
                if (systemCode == null || string.IsNullOrEmpty(systemCode.level) || !int.TryParse(systemCode.level, out level))
                {
                    ScpMessageBox.Show(TryFindResource("coefficientError01") as string, MessageBoxImage.Asterisk);
                    return false;
                }
            }

            // Only filled when the issue still lacks a staff member; GetCustomerIssue normally set
            // it already.
            if (string.IsNullOrWhiteSpace(_issueInfo.serviceStaff))
            {
                StaffUserInfo staff = StaffInfo;
                if (staff == null || string.IsNullOrWhiteSpace(staff.UserId))
                {
                    ScpMessageBox.Show(TryFindResource("GetStaffInfoError") as string, MessageBoxImage.Asterisk);
                    return false;
                }
                _issueInfo.serviceStaff = staff.UserId;
                _issueInfo.department = staff.Department;
            }

            return IsSumitFormValid();
        }
        #endregion

        #region 提交
        /// <summary>
        /// Close entry with zero hours and reply type "A". The processor and work number stay empty
        /// when no staff record can be obtained.
        /// </summary>
        private IssueProgress CreateCloseProgress()
        {
            IssueProgress progress = new IssueProgress();
            progress.description = "Close Issue";
            StaffUserInfo staff = StaffInfo;
            if (staff != null)
            {
                progress.processor = staff.UserId;
                progress.workno = staff.WorkNo;
            }
            progress.processType = "Close";
            progress.processHours = 0;
            progress.replyType = "A";
            return progress;
        }

        /// <summary>
        /// One progress entry per message. The hours are processHour only for the last message when
        /// closing, and 0.01 otherwise. Messages shown as sent by this side get reply type "A", all
        /// others "Q".
        /// </summary>
        private IssueProgress CreateMessageProgress(DisplayMessageModel message, DisplayMessageModel lastMessage)
        {
            IssueProgress progress = new IssueProgress();
            progress.description = message.Content;
            StaffUserInfo staff = StaffInfo;
            if (staff != null)
            {
                progress.processor = staff.UserId;
                progress.workno = staff.WorkNo;
            }
            progress.processType = "Process";
            progress.processHours = (isCaseClosed && message.Equals(lastMessage)) ? processHour : 0.01;
            progress.replyType = message.DisplayType == DisplayType.Sended ? "A" : "Q";
            return progress;
        }

        /// <summary>
        /// Submits a new issue. Messages are sorted by MessageIndex and numbered from 1, and
        /// closing appends a close entry at count plus one: three messages give 1, 2, 3 and close
        /// 4. It needs a non-empty selection, since Last throws on an empty list; IsSumitFormValid
        /// guarantees one. Success here means code "0", unlike the "200" of the record requests.
        /// </summary>
        private void SubmitIssue()
        {
            int count = listModel.Count;
            string[] messageIds = new string[count];
            List<IssueProgress> progresses = new List<IssueProgress>(count);
            DateTime lastSendTime = default(DateTime);
            int sequence = 0;
            List<DisplayMessageModel> orderedMessages = listModel.OrderBy(x => x.MessageIndex).ToList();
            DisplayMessageModel lastMessage = orderedMessages.Last();
            foreach (DisplayMessageModel message in orderedMessages)
            {
                IssueProgress progress = CreateMessageProgress(message, lastMessage);
                messageIds[sequence] = message.SendData.MessageId;
                sequence++;
                progress.sequeceNum = sequence;
                progress.syncStatus = "T";
                progresses.Add(progress);
                MessageBase sendData = message.SendData;
                // Compares time of day only; all messages come from the one selected day.
                if (sendData != null && sendData.SendTime.TimeOfDay > lastSendTime.TimeOfDay)
                {
                    lastSendTime = sendData.SendTime;
                }
            }
            if (isCaseClosed)
            {
                IssueProgress closeProgress = CreateCloseProgress();
                closeProgress.sequeceNum = listModel.Count + 1;
                closeProgress.syncStatus = "T";
                progresses.Add(closeProgress);
            }

            if (isCaseClosed)
            {
                _issueInfo.issueCloseInform = sendMailType;
                _issueInfo.issueStatus = "Y";
            }
            else
            {
                _issueInfo.issueCloseInform = "";
                _issueInfo.issueStatus = ChatConst.CurrentUser.IsCNArea ? "N" : "C";
            }
            _issueInfo.issueProgresses = progresses;

            DateTime now = _esCloudDateTimeService.Now;
            DateTime? selectedDate = dpkrRecordDate.SelectedDate;
            // submitTime is set only when a day is selected and the window was opened with a date.
            // The day is followed by the current time when the day is today or no send time was
            // found, otherwise by the latest send time: a past day whose last message was at
            // 16:20:05 gets that time.
            if (selectedDate.HasValue && _currentDate != default(DateTime))
            {
                StringBuilder submitTime = new StringBuilder();
                DateTime date = selectedDate.Value;
                submitTime.Append(date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                if (date.Date == now.Date || lastSendTime == default(DateTime))
                {
                    submitTime.Append(now.ToString(" HH:mm:ss"));
                }
                else
                {
                    submitTime.Append(lastSendTime.ToString(" HH:mm:ss"));
                }
                _issueInfo.submitTime = submitTime.ToString();
            }

            string token = ChatConst.CurrentUser.AccessToken;
            new AsyncRequestExecuter<SubmitResponse>()
                .UseSpinner(GlobalSpinner)
                .ConfigureRequest(_issueService.SubmitIssue(_issueInfo, ChatConst.CurrentUser.UserId, token))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "submit issue fail, response is empty.", new StackTrace().ToString());
                        Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(this, TryFindResource("SubmitERROR") as string, MessageBoxImage.Hand)));
                        return;
                    }
                    string code = res.Code;
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "submit issue fail, code is " + code, res.ErrMsg);
                        Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(this, TryFindResource("SubmitERROR") as string, MessageBoxImage.Hand)));
                        return;
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // A fresh issue is installed before closing, so the edit control no longer
                        // points at the submitted one.
                        _issueInfo = GetCustomerIssue();
                        issueEditControl.IssueInfo = _issueInfo;
                        issueEditControl.ClearData();
                        string issueId = res.Data;
                        // "-1" in the response data means no id came back; then the messages are
                        // not linked and the window stays open.
                        if (issueId != "-1")
                        {
                            OnIssueSubmitted(issueId, messageIds, token);
                        }
                    }));
                })
                .Error(response => OnSubmitError(response))
                .SetFinallyHandler(() => Dispatcher.Invoke(new Action(OnSubmitFinished)))
                .Execute();
        }

        /// <summary>
        /// Appends to an existing issue. Numbering continues after its current entries: with 4
        /// entries and 2 ticked messages the new ones get 5 and 6, and a close entry would get 7.
        /// Every entry shares one processTime, taken once before the loop, which also becomes
        /// submitTime. The target id comes from _selectRelateIssueId and the crm id from the
        /// related-issue text box.
        /// </summary>
        private void SubmitRelateIssue()
        {
            int count = listModel.Count;
            string[] messageIds = new string[count];
            List<IssueProgress> progresses = new List<IssueProgress>(count);
            DateTime lastSendTime = default(DateTime);
            int sequence = 0;
            int progressCount = issueEditControl.RelateIssue.issueProgresses.Count;
            int sequenceBase = progressCount > 0 ? progressCount : 0;
            List<DisplayMessageModel> orderedMessages = listModel.OrderBy(x => x.MessageIndex).ToList();
            DisplayMessageModel lastMessage = orderedMessages.Last();
            DateTime now = _esCloudDateTimeService.Now;
            string processTime = now.ToString(DATETIMESTRINGFORMAT, CultureInfo.InvariantCulture);
            foreach (DisplayMessageModel message in orderedMessages)
            {
                IssueProgress progress = CreateMessageProgress(message, lastMessage);
                messageIds[sequence] = message.SendData.MessageId;
                sequence++;
                progress.processTime = processTime;
                progress.sequeceNum = sequenceBase + sequence;
                progress.syncStatus = "T";
                progresses.Add(progress);
                MessageBase sendData = message.SendData;
                if (sendData != null && sendData.SendTime.TimeOfDay > lastSendTime.TimeOfDay)
                {
                    lastSendTime = sendData.SendTime;
                }
            }
            if (isCaseClosed)
            {
                IssueProgress closeProgress = CreateCloseProgress();
                closeProgress.processTime = processTime;
                closeProgress.sequeceNum = sequenceBase + listModel.Count + 1;
                closeProgress.syncStatus = "T";
                progresses.Add(closeProgress);
            }

            _issueInfo.issueProgresses = progresses;
            _issueInfo.submitTime = processTime;
            // An empty selection id sends -1; otherwise the id string must parse as an integer or
            // Convert.ToInt32 throws.
            _issueInfo.issueId = issueEditControl._selectRelateIssueId != "" ? Convert.ToInt32(issueEditControl._selectRelateIssueId) : -1;
            _issueInfo.crmId = issueEditControl.tbRelateIssueId.Text.ToString();

            string token = ChatConst.CurrentUser.AccessToken;
            new AsyncRequestExecuter<SubmitResponse>()
                .UseSpinner(GlobalSpinner)
                .ConfigureRequest(_issueService.SubmitRelateIssue(_issueInfo, ChatConst.CurrentUser.UserId, token))
                .UseResponseHander(res =>
                {
                    if (res == null)
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "submit relate issue fail, response is empty.", new StackTrace().ToString());
                        Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(this, TryFindResource("SubmitERROR") as string, MessageBoxImage.Hand)));
                        return;
                    }
                    string code = res.Code;
                    if (code != "0")
                    {
                        LogHelper.ExceptionLog(LOG_NAME, "submit relate issue fail, code is " + code, res.ErrMsg);
                        Dispatcher.Invoke(new Action(() => ScpMessageBox.Show(this, TryFindResource("SubmitERROR") as string, MessageBoxImage.Hand)));
                        return;
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        _issueInfo = GetCustomerIssue();
                        issueEditControl.IssueInfo = _issueInfo;
                        issueEditControl.ClearData();
                        // The id reported to the user is the selected related issue, not the
                        // response data.
                        string issueId = issueEditControl._selectRelateIssueId != "" ? issueEditControl._selectRelateIssueId : "-1";
                        if (issueId != "-1")
                        {
                            OnIssueSubmitted(issueId, messageIds, token);
                        }
                    }));
                })
                .Error(response => OnSubmitError(response))
                .SetFinallyHandler(() => Dispatcher.Invoke(new Action(OnSubmitFinished)))
                .Execute();
        }

        /// <summary>
        /// Links the chat application and selected session to the issue, records the message ids,
        /// and marks the chat record as submitted. It then shows the id padded to 9 digits and
        /// closes this window.
        /// </summary>
        private void OnIssueSubmitted(string issueId, string[] messageIds, string token)
        {
            string incomingId = "";
            if (cmbRecordTimeRange.SelectedIndex != -1)
            {
                incomingId = ((RecordIncomingTimeRange)cmbRecordTimeRange.SelectedItem).IncomingId;
            }
            TextCustomerService.UpdateIssueId(ChatRecord.ApplyId, issueId, incomingId, token);
            SaveIssueUseMessageId(issueId, messageIds, token);
            ChatRecord.IsSubmittedCase = true;
            ScpMessageBox.Show((TryFindResource("IssueSuss") as string) + PadZeroToLeft(issueId, 9), MessageBoxImage.Asterisk);
            Close();
        }

        /// <summary>
        /// Logs the exception and raw content, then shows either the message
        /// TryAnalysisGeneralError extracts or RestSharp's ErrorMessage.
        /// </summary>
        private void OnSubmitError(IRestResponse<SubmitResponse> response)
        {
            if (response.ErrorException != null)
            {
                LogHelper.ExceptionLog(LOG_NAME, "submit issue error", response.ErrorException);
            }
            LogHelper.ExceptionLog(LOG_NAME, "submit issue error", response.Content);
            Dispatcher.Invoke(new Action(() =>
            {
                string message;
                if (!ResponseErrorHelper.TryAnalysisGeneralError<SubmitResponse>(response, out message, TryFindResource("Submit01") as string))
                {
                    message = response.ErrorMessage;
                }
                ScpMessageBox.Show(message, MessageBoxImage.Hand);
            }));
        }

        /// <summary>
        /// Runs after every submit attempt. Closing is re-enabled only in new mode, matching
        /// UpdateCreateIssueTypeView.
        /// </summary>
        private void OnSubmitFinished()
        {
            btnSubmit.IsEnabled = true;
            if (issueEditControl.rbtRelatedIssue.IsChecked != true)
            {
                btnCaseClosed.IsEnabled = true;
            }
        }

        /// <summary>
        /// Applies the selection limit only outside the CN area and only for new issues. When the
        /// limit is exceeded it shows the excess and re-enables both buttons itself, because both
        /// callers disabled them and return straight away on true.
        /// </summary>
        private bool IsMessageCountOverLimit()
        {
            if (ChatConst.CurrentUser.IsCNArea || issueEditControl.rbtRelatedIssue.IsChecked == true)
            {
                return false;
            }
            if (listModel == null || listModel.Count > MESSAGECONTENTLENGTH)
            {
                ScpMessageBox.Show(string.Concat(new object[]
                {
                    TryFindResource("MessageSelectLimit01") as string,
                    MESSAGECONTENTLENGTH.ToString(),
                    TryFindResource("OverMessageSelectLimit03"),
                    (listModel.Count - MESSAGECONTENTLENGTH).ToString(),
                    TryFindResource("OverMessageSelectLimit02"),
                    TryFindResource("OverMessageSelectLimit04")
                }), MessageBoxImage.Hand);
                btnSubmit.IsEnabled = true;
                btnCaseClosed.IsEnabled = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both buttons are disabled up front, so a second click cannot start another submission
        /// while validation or the request runs. They come back here on a validation failure, or
        /// through OnSubmitFinished once a request ends.
        /// </summary>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            sendMailType = "";
            isCaseClosed = false;
            btnSubmit.IsEnabled = false;
            btnCaseClosed.IsEnabled = false;
            if (IsMessageCountOverLimit())
            {
                return;
            }

            if (CheckDataIsComplete())
            {
                if (issueEditControl.rbtRelatedIssue.IsChecked == true)
                {
                    SubmitRelateIssue();
                }
                else
                {
                    SubmitIssue();
                }
                return;
            }

            btnSubmit.IsEnabled = true;
            if (issueEditControl.rbtRelatedIssue.IsChecked != true)
            {
                btnCaseClosed.IsEnabled = true;
            }
        }

        /// <summary>
        /// isCaseClosed is set before validation so CheckDataIsComplete applies the difficulty
        /// checks. The inform dialog opens with the previous choices; cancelling it or returning an
        /// empty choice aborts and re-enables both buttons. Closing always goes through
        /// SubmitIssue, since this button is disabled in related mode.
        /// </summary>
        private void btnCaseClosed_Click(object sender, RoutedEventArgs e)
        {
            btnSubmit.IsEnabled = false;
            btnCaseClosed.IsEnabled = false;
            isCaseClosed = true;
            if (IsMessageCountOverLimit())
            {
                return;
            }

            if (CheckDataIsComplete())
            {
                IssueCloseInformChooseWindow chooseWindow = new IssueCloseInformChooseWindow();
                chooseWindow.infornChoose = sendMailType;
                chooseWindow.processHour = processHour;
                if (chooseWindow.ShowDialog() != true)
                {
                    LogHelper.OperationLog(LOG_NAME, "Cancel IssueCloseInformChoose.");
                    btnSubmit.IsEnabled = true;
                    btnCaseClosed.IsEnabled = true;
                    return;
                }
                sendMailType = chooseWindow.infornChoose;
                processHour = chooseWindow.processHour;
                if (string.IsNullOrWhiteSpace(sendMailType))
                {
                    LogHelper.ExceptionLog(LOG_NAME, "IssueCloseInformChoose Fail.", "");
                    btnSubmit.IsEnabled = true;
                    btnCaseClosed.IsEnabled = true;
                    return;
                }
                isCaseClosed = true;
                SubmitIssue();
                return;
            }
            btnSubmit.IsEnabled = true;
            btnCaseClosed.IsEnabled = true;
        }
        #endregion

        #region 日期与时段
        /// <summary>
        /// Blocks every calendar day that has no records. null blocks everything without clearing
        /// earlier ranges. Otherwise the gaps between distinct days become blackout ranges: days 3
        /// and 5 give MinValue to day 2, day 4 alone, and day 6 to MaxValue. Then _currentDate is
        /// selected if allowed, else the latest day, which raises SelectedDateChanged.
        /// </summary>
        public void SetSelectableDates(List<DateTime> times)
        {
            if (times == null)
            {
                dpkrRecordDate.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, DateTime.MaxValue));
                return;
            }

            List<DateTime> dates = times.Select(d => d.Date).Distinct().OrderBy(d => d).ToList();
            CalendarBlackoutDatesCollection blackoutDates = dpkrRecordDate.BlackoutDates;
            blackoutDates.Clear();
            List<CalendarDateRange> ranges = new List<CalendarDateRange>();
            DateTime rangeStart = DateTime.MinValue;
            foreach (DateTime date in dates)
            {
                // Consecutive days add no range, because rangeStart already equals the next day:
                // days 3 and 4 leave no gap between them.
                if (date != rangeStart)
                {
                    ranges.Add(new CalendarDateRange(rangeStart, date.AddDays(-1)));
                }
                rangeStart = date.AddDays(1);
            }
            ranges.Add(new CalendarDateRange(rangeStart, DateTime.MaxValue));
            foreach (CalendarDateRange range in ranges)
            {
                blackoutDates.Add(range);
            }

            // An empty list leaves a single MinValue to MaxValue range and no selection.
            if (dates.Count > 0)
            {
                if (_currentDate != default(DateTime) && !dpkrRecordDate.BlackoutDates.Contains(_currentDate))
                {
                    dpkrRecordDate.SelectedDate = _currentDate;
                    return;
                }
                dpkrRecordDate.SelectedDate = dates[dates.Count - 1];
            }
        }

        /// <summary>
        /// Reapplies the column-width-minus-6 rule from ViewMessageRecord to every listed message.
        /// </summary>
        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            foreach (object item in messageRecordsList.Items)
            {
                RecordMessageControl control = ((ListBoxItem)item).Content as RecordMessageControl;
                control.SizeChange((int)(SecondColumnWidth.Width.Value - 6));
            }
        }

        /// <summary>
        /// A new day reloads its sessions, whose selection then loads the history.
        /// </summary>
        private void dpkrRecordDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker picker = sender as DatePicker;
            if (picker == null)
            {
                return;
            }
            DateTime? selectedDate = picker.SelectedDate;
            if (selectedDate.HasValue)
            {
                GetIncomingTimeRange(selectedDate.Value);
            }
        }

        /// <summary>
        /// Ignores the negative index that appears while GetIncomingTimeRange clears the list. It
        /// resets the select-all and star filters and stores the session's issue fields before
        /// CheckDefaultCreateIssueType reads them. It then loads the whole day, from midnight to
        /// the next midnight, for that session's incoming id.
        /// </summary>
        private void cmbRecordTimeRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbRecordTimeRange.SelectedIndex < 0 || !dpkrRecordDate.SelectedDate.HasValue)
            {
                return;
            }
            btnAllCheck.IsChecked = false;
            // If the star filter was on, unchecking it raises ViewStar_Unchecked, which redraws
            // the old list before the new history arrives.
            ViewStar.IsChecked = false;
            RecordIncomingTimeRange range = (RecordIncomingTimeRange)cmbRecordTimeRange.SelectedItem;
            DateTime startTime = dpkrRecordDate.SelectedDate.Value;
            DateTime endTime = dpkrRecordDate.SelectedDate.Value.AddDays(1);
            _incomingIssueId = range.IssueId;
            _incomingIssueStatus = range.IssueStatus;
            _incomingRelatedIssueId = range.RelatedIssue;
            CheckDefaultCreateIssueType();
            GetHistory(startTime, endTime, range.IncomingId);
        }
        #endregion

        /// <summary>
        /// Detaches from the parent's Closed event hooked in the main constructor.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Window parent = ParentWindow;
            if (parent != null)
            {
                parent.Closed -= ParentWindow_Closed;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                return;
            }
            IConfigFileService<ZentelixShellConfig> configService = new ZentelixShellConfigService();
            ZentelixShellConfig config = configService.Read();
            config.AddIssueWidth = Width.ToString();
            config.AddIssueHeight = Height.ToString();
            config.AddIssueSecondWidth = SecondColumnWidth.Width.Value.ToString();
            configService.Write(config);
        }
    }
}
