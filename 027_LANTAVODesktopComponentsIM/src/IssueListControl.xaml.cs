/*
 * Drives a WPF issue list for support staff: it builds filter state, asks the issue service for
 * one page of issues and a total count, fills a list box with one IssueBoxControl per issue and
 * shows the selected one in issueDetailPanel. Two filter layouts exist: a simple one (status
 * combos, quick date buttons, connect area) whose values sit in the CrmId, StartTime, EndTime,
 * CurrentIssueStatus and CurrentCustomerConnectArea properties, and a richer one whose values sit
 * in a lazily built IssueFilterCondition edited through a popup window. Staff info must be in
 * ChatConst.StaffUserInfo before any list request, so InitData fetches it first and InitIssueData
 * does nothing without it. Filter changes funnel into InitIssueData, which clears the list and
 * reissues both the page and the count requests.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.Components.Core.Control;
using RestSharp;
using LANTAVO.Desktop.Domain.Model;
using System.Windows.Media;
using System.Windows.Documents;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Text;
using System.Xml.Linq;
using System.Windows.Media.Effects;
using System.Globalization;
namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// IssueListControl.xaml 的交互逻辑
    /// </summary>
    public partial class IssueListControl : UserControl
    {
        // 日志模块名
        private const string LOG_NAME = "IssueListControl";
        /// <summary>
        /// Placeholder row showing the "no cases" text when a request yields nothing;
        /// AddIssueRecordControl removes it before real rows are added, so at most one placeholder
        /// is tracked here.
        /// </summary>
        private TextBlock tempControl;
       
        /// <summary>
        /// Status entries shared by issueStatusComboBox, cbxIssueStatus and the filter popup; in
        /// the CN area an extra entry with an empty Value is inserted at index 0, and an empty
        /// status string is how "all statuses" reaches the requests.
        /// </summary>
        private List<IssueStatusModel> _issueComboBoxData;
        /// <summary>
        /// Read only by the simple-layout request branch; the richer branches read
        /// IssueGroupFilterCondition.UnReadAdditionalExplanation instead, and the checkbox handlers
        /// set both together so the two never disagree.
        /// </summary>
        private bool onlySearchUnRead = false;//是否只获取未读过附加说明的issue
        #region comboBox
        /// <summary>
        /// Registered with a null default; the private IssueFilterCondition property below has the
        /// same name but is a plain CLR property over _issueFilterCondition, and that field is what
        /// the requests read, not this dependency property.
        /// </summary>
        public static readonly DependencyProperty IssueFilterConditionProperty =
            DependencyProperty.Register("IssueFilterCondition",
                                        typeof(IssueFilterCondition),
                                        typeof(IssueListControl), new PropertyMetadata(null));
        /// <summary>
        /// Same pattern as above: the requests read _issueGroupFilterCondition through the private
        /// property, not this dependency property.
        /// </summary>
        public static readonly DependencyProperty IssueGroupFilterConditionProperty =
            DependencyProperty.Register("IssueGroupFilterCondition",
                                        typeof(IssueGroupFilterCondition),
                                        typeof(IssueListControl), new PropertyMetadata(null));
        /// <summary>
        /// Popup windows are created by SearchConditionV2Visibility only, so they stay null in the
        /// simple layout; every method that uses them either null-checks or runs only after that
        /// setup.
        /// </summary>
        private IssueFilterConditionWindow _issueFilterConditionWindow;
        private IssueGroupFilterConditionWindow _issueGroupFilterConditionWindow;
        /// <summary>
        /// Built on first read from the current user's service region and product, so any read of
        /// this property may allocate the default condition; SearchIssueByExternalConditions can
        /// later replace the backing field with a caller's object.
        /// </summary>
        private IssueFilterCondition IssueFilterCondition
        {
            get
            {
                if (_issueFilterCondition == null)
                {
                    InitIssueFilterConditionModel();
                }
                return _issueFilterCondition;
            }
        }
        /// <summary>
        /// Lazily created with all four flags false, which the requests send as unread "1" and the
        /// three other flags "0".
        /// </summary>
        private IssueGroupFilterCondition IssueGroupFilterCondition
        {
            get
            {
                if (_issueGroupFilterCondition == null)
                {
                    InitIssueGroupFilterConditionModel();
                }
                return _issueGroupFilterCondition;
            }
        }
        /// <summary>
        /// Selection saved by saveSelectIssueItem before a reload; GetIssueList reads it once to
        /// reselect the same issue in the new page and then resets it to null.
        /// </summary>
        public ListBoxItem _selectIssueItem = null;
        private IssueFilterCondition _issueFilterCondition;
        private IssueGroupFilterCondition _issueGroupFilterCondition;
        #endregion

        /// <summary>
        /// Raised through issueDetailPanel: InitData attaches this event's delegate to the panel's
        /// ChatAddByIssue, so the panel invokes the subscribers directly.
        /// </summary>
        public event EventHandler<ChatAddedEventArgs> ChatAdded;
        public event EventHandler<ChatAddedEventArgs> ChatAddedByStaff;

        /// <summary>
        /// Customer id filter used only by the simple-layout requests; status changes and refresh
        /// clear it, and SearchIssueByExternalConditions fills it from an outside search.
        /// </summary>
        private string CrmId
        {
            get;
            set;
        }

        public string CurrentIssueStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Date strings set by the quick date buttons; both stay empty until one is clicked, and
        /// empty means no bound on that side. Only the simple-layout requests read them.
        /// </summary>
        private string StartTime
        {
            get;
            set;
        }

        private string EndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Tag of the chosen connect-area item; an empty string stands for all areas and is forced
        /// in the CN area, where the area picker is hidden.
        /// </summary>
        private string CurrentCustomerConnectArea
        {
            get;
            set;
        }

        private IIssueService _issueService;
        /// <summary>
        /// One IssueService instance is created on first use and reused for every list, count and
        /// area request.
        /// </summary>
        private IIssueService IssueSrv
        {
            get
            {
                if (_issueService == null)
                {
                    _issueService = new IssueService();
                }
                return _issueService;
            }
        }
       
        private Window _parentWindow;
        /// <summary>
        /// Window.GetWindow returns null while the control is not hosted in a window; a null result
        /// is not cached, so a later read tries again.
        /// </summary>
        private Window ParentWindow
        {
            get
            {
                if (_parentWindow == null)
                {
                    _parentWindow = Window.GetWindow(this);
                }
                return _parentWindow;
            }
        }
        /// <summary>
        /// Unchecking the filter toggle fires tbnFilter_Unchecked, which hides the popup so it does
        /// not stay open after the control leaves the tree.
        /// </summary>
        void IssueListControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (tbnFilter != null)
            {
                tbnFilter.IsChecked = false;
            }
        }
        /// <summary>
        /// Default rich-layout filter: status "N", no date range, the user's service region and
        /// product, and empty strings for the remaining criteria; the display texts are looked up
        /// from resources so the filter chips can show them.
        /// </summary>
        private void InitIssueFilterConditionModel()
        {
            var serviceRegion = ChatConst.CurrentUser.ServiceRegion;
            var productInfo = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo;
            // The chained assignment fills both the field and a local, so the lines below finish
            // the same object the property returns.
            var issueFilterCondition =
            _issueFilterCondition = new IssueFilterCondition("N",
                                                             null,
                                                             null,
                                                             serviceRegion,
                                                             productInfo.ProductCode,
                                                             string.Empty,
                                                             string.Empty,
                                                             string.Empty,
                                                             string.Empty,
                                                             string.Empty);
            issueFilterCondition.IssueStatusDisplayText = TryFindResource("Issue_Process") as string;
            issueFilterCondition.ProductDisplayText = productInfo.DisplayText;
            // The resource key is built from the region value; if no such resource exists
            // TryFindResource returns null and the display text is null.
            issueFilterCondition.ServiceRegionDisplayText = TryFindResource("ServiceRegionDisplayName_" +
                                                                            serviceRegion) as string;

        }
        /// <summary>
        /// Only four flags, all false; the TW-area group popup edits this same object, and
        /// GetIssueList and GetStaffIssueCount read it on each request.
        /// </summary>
        private void InitIssueGroupFilterConditionModel()
        {
            var issueGroupFilterCondition =
            _issueGroupFilterCondition = new IssueGroupFilterCondition(false,
                                                             false,
                                                             false,
                                                             false);


        }
        /// <summary>
        /// Data loading is deferred to the Loaded event because it needs resources, the parent
        /// window and the pager, which are not ready in the constructor.
        /// </summary>
        public IssueListControl()
        {
            InitializeComponent();
            issueStatusComboBox.DisplayMemberPath = "Name";
            issueStatusComboBox.SelectedValuePath = "Value";
            Loaded += IssueListControl_Loaded;
            // When the detail panel reports a changed issue, the list and count are reloaded with
            // the current filters and page.
            issueDetailPanel.IssueChanged += IssueDetailPanel_IssueChanged;

            //if is not chinas account hidden next item
            if (!ChatConst.CurrentUser.IsCNArea)
            {
                issueDetailPanel.replyBor.Visibility = Visibility.Collapsed;
                issueDetailPanel.closeBor.Visibility= Visibility.Collapsed;
                issueDetailPanel.acceptIssueBor.Visibility= Visibility.Collapsed;
                issueDetailPanel.editDescImg.Visibility = Visibility.Collapsed;
                issueDetailPanel.qq.Visibility = Visibility.Collapsed;
                issueDetailPanel.score.Visibility = Visibility.Collapsed;
                issueDetailPanel.txtGradeDesc.Visibility = Visibility.Collapsed;
                issueDetailPanel.colOperate.Visibility = Visibility.Collapsed;
                issueDetailPanel.updateService.Visibility = Visibility.Collapsed;
                issueDetailPanel.cancelClose.Visibility = Visibility.Collapsed;
                issueDetailPanel.editContactInfo.Visibility = Visibility.Collapsed;
            }
        }
        private void IssueDetailPanel_IssueChanged(object sender, EventArgs e)
        {
            InitIssueData();
        }
        /// <summary>
        /// The handler detaches itself so InitData runs on the first load only, not each time the
        /// control is reloaded into the tree.
        /// </summary>
        void IssueListControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitData();
            Loaded -= IssueListControl_Loaded;
        }
        /// <summary>
        /// Sets up both filter layouts, picks the one the user's area and role need, then calls
        /// GetStaffInfo, which fetches staff info when missing and then loads the first page. It
        /// can run again from SearchIssueByExternalConditions, which is why handlers are detached
        /// before being attached.
        /// </summary>
        private void InitData()
        {
            onlySearchUnRead = false;
            var userSession = ChatConst.CurrentUser;
            bool isCnArea = userSession.IsCNArea;

            // Start on the first page; the detach then attach keeps one PageChanged handler even
            // when InitData runs more than once.
            dataPager.PageIndex = 1;
            dataPager.PageChanged -= DataPager_PageChanged;
            dataPager.PageChanged += DataPager_PageChanged;

            // Adds the empty-valued "all" entry first in the CN area, so index 0 of the status
            // list means all statuses there.
            _issueComboBoxData = IssueUtils.GetItems<IssueStatus>();
            if (_issueComboBoxData == null)
                _issueComboBoxData = new List<IssueStatusModel>();
            if (isCnArea)//cn add in first
            {
                var issueStatus = new IssueStatusModel();
                issueStatus.Name = TryFindResource("AllArea") as string;
                issueStatus.Value = "";
                _issueComboBoxData.Insert(0, issueStatus);
            }
            issueStatusComboBox.ItemsSource = _issueComboBoxData;
            CurrentIssueStatus = "N";
            // The handler is detached while the initial value is set so the selection change does
            // not fire a request before staff info is loaded.
            issueStatusComboBox.SelectionChanged -= issueStatusList_SelectionChanged;
            issueStatusComboBox.SelectedValue = IssueStatus.N.ToString();
            issueStatusComboBox.SelectionChanged += issueStatusList_SelectionChanged;

            cbxIssueStatus.ItemsSource = _issueComboBoxData;
            cbxIssueStatus.DropDownClosed -= cbxIssueStatus_DropDownClosed;
            cbxIssueStatus.DropDownClosed += cbxIssueStatus_DropDownClosed;
            // Checks "N" in the multi-select combo only when it is not already checked, so a
            // second InitData run does not add it twice.
            var processIssueInfo = _issueComboBoxData.FirstOrDefault(x => x.Value == "N");
            if (processIssueInfo != null)
            {
                var isChecked = false;
                foreach (IssueStatusModel item in cbxIssueStatus.CheckedItems)
                {
                    if (item.Value == "N")
                    {
                        isChecked = true;
                        break;
                    }
                }
                if (!isChecked)
                {
                    cbxIssueStatus.CheckedItems.Add(processIssueInfo);
                }
            }
            // CN hides the area picker and searches all areas; other areas show it, along with the
            // unread-explanation checkbox, and preselect the item whose Tag equals the user's
            // ConnectArea, falling back to index 0 and an empty area when no item matches.
            if (isCnArea)
            {
                stpConnectArea.Visibility = Visibility.Collapsed;
                issueStatusComboBox.Width = 150;
                CurrentCustomerConnectArea = "";
                cbUnReadAdditionalExplanation.Visibility = Visibility.Collapsed;
            }
            else
            {
                stpConnectArea.Visibility = Visibility.Visible;
                cbUnReadAdditionalExplanation.Visibility = Visibility.Visible;
                issueStatusComboBox.Width = 70;
                CurrentCustomerConnectArea = userSession.ConnectArea;
                // Detached while the index is set so selecting the default area does not trigger a
                // load before staff info exists.
                issueConnectAreaComboBox.SelectionChanged -= issueConnectAreaComboBox_SelectionChanged;

                var currentComboBoxItem
                    = issueConnectAreaComboBox.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Tag.ToString() == CurrentCustomerConnectArea);
                if (currentComboBoxItem != null)
                {
                    issueConnectAreaComboBox.SelectedIndex = issueConnectAreaComboBox.Items.IndexOf(currentComboBoxItem);
                }
                else
                {
                    CurrentCustomerConnectArea = "";
                    issueConnectAreaComboBox.SelectedIndex = 0;
                }
                issueConnectAreaComboBox.SelectionChanged += issueConnectAreaComboBox_SelectionChanged;
            }
            InitIssueFilterCondition();
            issueListBox.Items.Clear();
            // GetStaffInfo both ensures ChatConst.StaffUserInfo and issues the first list and
            // count requests.
            GetStaffInfo();
            // Inside the class an event name gives its current delegate, so this attaches the
            // subscribers present now; handlers added to ChatAdded after this call are not passed
            // on until InitData runs again. Detaching first avoids doubling on repeat runs.
            issueDetailPanel.ChatAddByIssue -= ChatAdded;
            issueDetailPanel.ChatAddByIssue += ChatAdded;
            issueDetailPanel.ChatAddByStaffFromIssue -= ChatAddedByStaff;
            issueDetailPanel.ChatAddByStaffFromIssue += ChatAddedByStaff;
        }

        /// <summary>
        /// CN supervisors and every non-CN user get the richer filter grid with the popup; CN users
        /// who are not supervisors get the simple row with the multi-select status combo instead of
        /// the single-select one.
        /// </summary>
        private void InitIssueFilterCondition()
        {
            var userSession = ChatConst.CurrentUser;
            if (userSession.IsCNArea)
            {
                if (ChatConst.CurrentUserIsStaffSupervisor)
                {
                    SearchConditionV2Visibility();
                }
                else
                {
                    spIssueSearchConditionV1.Visibility = Visibility.Visible;
                    gdIssueSearchConditionV2.Visibility = Visibility.Collapsed;
                    issueStatusComboBox.Visibility = Visibility.Collapsed;
                    cbxIssueStatus.Visibility = Visibility.Visible;
                }
            }
            else if (!userSession.IsCNArea)//other country
            {
                SearchConditionV2Visibility();
            }
            else
            {
                spIssueSearchConditionV1.Visibility = Visibility.Visible;
                gdIssueSearchConditionV2.Visibility = Visibility.Collapsed;
                issueStatusComboBox.Visibility = Visibility.Visible;
                cbxIssueStatus.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the filter grid, seeds the shared filter condition with the current status, builds
        /// the filter popup and wires it so its changes reload the list. In the CN area the product
        /// filter starts at the user's product; elsewhere it starts empty so all products are
        /// searched.
        /// </summary>
        private void SearchConditionV2Visibility()
        {
            var userSession = ChatConst.CurrentUser;
            spIssueSearchConditionV1.Visibility = Visibility.Collapsed;
            gdIssueSearchConditionV2.Visibility = Visibility.Visible;
            var currentIssueStatus = CurrentIssueStatus;
            var serviceRegion = userSession.ServiceRegion;
            var productInfo = userSession.CustomerBasicInfo.ProductInfo;
            var parentWindow = ParentWindow;

            var issueFilterCondition = IssueFilterCondition;
            issueFilterCondition.IssueStatus = currentIssueStatus;
            if (userSession.IsCNArea)
            {
                issueFilterCondition.ProductCode = productInfo.ProductCode;
                issueFilterCondition.ProductDisplayText = productInfo.DisplayText;
                cbrProduct.DisplayText = productInfo.DisplayText;
            }
            else
            {
                issueFilterCondition.ProductCode = "";
                issueFilterCondition.ProductDisplayText = "";
                cbrProduct.DisplayText = "";
            }
            cbrServiceRegion.DisplayText = issueFilterCondition.ServiceRegionDisplayText;

            // The popup gets the same condition object the requests read, so edits made in the
            // popup are already in place when ConditionChanged fires.
            _issueFilterConditionWindow
                = new IssueFilterConditionWindow(parentWindow, issueFilterCondition);
            _issueFilterConditionWindow.InitData(_issueComboBoxData);
            _issueFilterConditionWindow.ConditionChanged += (s, e) =>
                                                            {
                                                                var issueFilterConditionWindow
                                                                    = s as IssueFilterConditionWindow;
                                                                IssueFilterConditionChange(issueFilterConditionWindow.IssueFilterCondition);
                                                            };
            // Keeps the toggle in step with the popup: when the popup hides by any means the
            // toggle is unchecked; becoming visible is ignored.
            _issueFilterConditionWindow.IsVisibleChanged += (s, e) =>
                                                            {
                                                                if ((bool) e.NewValue) return;
                                                                tbnFilter.IsChecked = false;
                                                            };
            // Only the TW area gets the group popup, and there the unread checkbox is collapsed
            // since the popup carries that flag instead.
            if (ChatConst.CurrentUser.IsTWArea)
            {
                tbnFilterGroup.Visibility = Visibility.Visible;
                cbUnReadAdditionalExplanation.Visibility = Visibility.Collapsed;
                var issueFilterGroupCondition = IssueGroupFilterCondition;

                _issueGroupFilterConditionWindow
                    = new IssueGroupFilterConditionWindow(parentWindow, issueFilterGroupCondition);
                // A group change resets to page 1 before reloading, since the old page number may
                // exceed the new result count.
                _issueGroupFilterConditionWindow.ConditionChanged += (s, e) =>
                                                                {
                                                                    dataPager.PageIndex = 1;
                                                                    InitIssueData();
                                                                };
                _issueGroupFilterConditionWindow.IsVisibleChanged += (s, e) =>
                                                                {
                                                                    if ((bool)e.NewValue) return;
                                                                    tbnFilterGroup.IsChecked = false;
                                                                };
            }
            else
            {
                tbnFilterGroup.Visibility = Visibility.Collapsed;

            }
            // Moving or resizing the parent window repositions the open popups so they stay
            // attached to their toggle buttons.
            if (parentWindow != null)
            {
                parentWindow.LocationChanged += (s, e) =>
                                                {
                                                    MoveFilterWindowCore();
                                                    if (ChatConst.CurrentUser.IsTWArea)
                                                    {
                                                        MoveFilterGroupWindowCore();
                                                    }
                                                };
                parentWindow.SizeChanged += (s, e) =>
                                            {
                                                MoveFilterWindowCore();
                                                if (ChatConst.CurrentUser.IsTWArea)
                                                {
                                                    MoveFilterGroupWindowCore();
                                                }
                                            };
            }
            if (userSession.IsCNArea)
            {
                cbrServiceRegion.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Copies every display text from the condition onto the filter chips, then reloads from
        /// page 1. Outside the CN area the employee and support chips get a localized title prefix
        /// only when the name is non-empty, otherwise they are blanked.
        /// </summary>
        private void IssueFilterConditionChange(IssueFilterCondition issueFilterCondition)
        {
            var userSession = ChatConst.CurrentUser;
            cbrIssueStatus.DisplayText = issueFilterCondition.IssueStatusDisplayText;
            cbrBetweenDateTime.DisplayText = issueFilterCondition.BetweenDateTimeDisplayText;
            cbrServiceRegion.DisplayText = issueFilterCondition.ServiceRegionDisplayText;
            cbrProduct.DisplayText = issueFilterCondition.ProductDisplayText;
            if (userSession.IsCNArea)
            {
                cbrEmployee.DisplayText = issueFilterCondition.EmployeeDisplayText;
                cbrSupport.DisplayText = issueFilterCondition.SupportDisplayText;
                cbrClassification.DisplayText = issueFilterCondition.ClassificationDisplayText;
            }
            else
            {
                if (issueFilterCondition.EmployeeDisplayText != null && issueFilterCondition.EmployeeDisplayText != "")
                {
                    cbrEmployee.DisplayText = (this.TryFindResource("StaffTitle") as string) + issueFilterCondition.EmployeeDisplayText;
                }
                else
                {
                    cbrEmployee.DisplayText = string.Empty;
                }

                if (issueFilterCondition.SupportDisplayText != null && issueFilterCondition.SupportDisplayText != "")
                {
                    cbrSupport.DisplayText = (this.TryFindResource("SupportStaffTitle") as string) + issueFilterCondition.SupportDisplayText;
                }
                else
                {
                    cbrSupport.DisplayText = string.Empty;
                }
            }

            cbrCustomerLevel.DisplayText = issueFilterCondition.CustomerLevelDisplayText;
            cbrServiceCode.DisplayText = issueFilterCondition.ServiceCode;
            cbrCrmId.DisplayText = issueFilterCondition.CrmId;
            // Reset to the first page before reloading, because new criteria may leave fewer pages
            // than the current index.
            dataPager.PageIndex = 1;
            InitIssueData();
        }
        /// <summary>
        /// PointToScreen throws when the button is not connected to a presentation source, so the
        /// move is skipped until the toggle is on screen. The popup is placed just below the
        /// toggle: same left edge, top at the toggle's bottom.
        /// </summary>
        private void MoveFilterWindowCore()
        {
            if (PresentationSource.FromVisual(tbnFilter) == null)
            {
                return;
            }
            var sourcePoint = tbnFilter.PointToScreen(new Point(0, 0));
            _issueFilterConditionWindow.Left = sourcePoint.X;
            _issueFilterConditionWindow.Top = sourcePoint.Y + tbnFilter.ActualHeight;
        }


        /// <summary>
        /// Reads the area from the selected item's Tag; an empty Tag means all areas.
        /// </summary>
        void issueConnectAreaComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (issueConnectAreaComboBox.SelectedValue != null)
            {
                CurrentCustomerConnectArea = ((ComboBoxItem)issueConnectAreaComboBox.SelectedItem).Tag.ToString();
                InitIssueData();
            }
        }
        /// <summary>
        /// Paging keeps the current filters and only reloads the list; the total count is left as
        /// it is.
        /// </summary>
        void DataPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            issueListBox.Items.Clear();
            GetIssueList(dataPager.PageSize, dataPager.PageIndex);
        }
        /// <summary>
        /// Chooses the request by area and role: CN supervisors use the manager endpoint with the
        /// rich filter, other areas use the per-user endpoint with the rich filter and group flags,
        /// and CN non-supervisors use the per-user endpoint with the simple-layout values. The
        /// latter two read ChatConst.StaffUserInfo.Department, which is why staff info must be
        /// loaded first.
        /// </summary>
        private void GetIssueList(int pageSize, int pageIndex)
        {
            Task<IRestResponse<IssueResponse<List<IssueInfo>>>> task;
            var userSession = ChatConst.CurrentUser;
            if (userSession.IsCNArea && ChatConst.CurrentUserIsStaffSupervisor)
            {
                var issueFilterCondition = IssueFilterCondition;
                var issueGroupFilterCondition = IssueGroupFilterCondition;
                // The unread flag is sent inverted: checked sends "0" and unchecked sends "1"; the
                // other group flags send "1" when checked.
                var unReadAdditionalExplanation = issueGroupFilterCondition.UnReadAdditionalExplanation;
                task = IssueSrv.GetStaffIssueForCustomerServiceManager(userSession.AccessToken,
                                                                        issueFilterCondition.IssueStatus,
                                                                        pageSize,
                                                                        pageIndex,
                                                                        issueFilterCondition.ServiceRegion,
                                                                        GetSelectedDateTimeString(issueFilterCondition.StartDateTime),
                                                                        GetSelectedDateTimeString(issueFilterCondition.EndDateTime),
                                                                        unReadAdditionalExplanation ? "0" : "1",
                                                                        issueFilterCondition.CustomerLevel,
                                                                        issueFilterCondition.ServiceCode,
                                                                        issueFilterCondition.ProductCode,
                                                                        issueFilterCondition.EmployeeId,
                                                                        issueFilterCondition.CrmId,
                                                                        issueFilterCondition.ClassificationId);
            }
            else if (!userSession.IsCNArea)
            {
                var issueFilterCondition = IssueFilterCondition;
                var issueGroupFilterCondition = IssueGroupFilterCondition;
                var unReadAdditionalExplanation = issueGroupFilterCondition.UnReadAdditionalExplanation;
                var leaveMessageToClient = issueGroupFilterCondition.LeaveMessageToClient;
                var uploadSystemFile = issueGroupFilterCondition.UploadSystemFile;
                var authFileInstall = issueGroupFilterCondition.AuthFileInstall;
                task = IssueSrv.GetStaffIssueByUser(userSession.UserId,
                                                ChatConst.StaffUserInfo.Department,
                                                issueFilterCondition.IssueStatus,
                                                pageSize,
                                                pageIndex,
                                                userSession.AccessToken,
                                                issueFilterCondition.ServiceRegion,
                                                GetSelectedDateTimeString(issueFilterCondition.StartDateTime),
                                                GetSelectedDateTimeString(issueFilterCondition.EndDateTime),
                                                unReadAdditionalExplanation ? "0" : "1",
                                                issueFilterCondition.CustomerLevel,
                                                issueFilterCondition.ServiceCode,
                                                issueFilterCondition.ProductCode,
                                                issueFilterCondition.EmployeeId,
                                                issueFilterCondition.CrmId,
                                                issueFilterCondition.SupportId,
                                                leaveMessageToClient ? "1" : "0",
                                                uploadSystemFile ? "1" : "0",
                                                authFileInstall ? "1" : "0");
            }
            else
            {
                // The simple layout passes empty strings for the criteria it has no controls for
                // and "0" for the three group flags.
                task = IssueSrv.GetStaffIssueByUser(userSession.UserId,
                                                ChatConst.StaffUserInfo.Department,
                                                CurrentIssueStatus,
                                                pageSize,
                                                pageIndex,
                                                userSession.AccessToken,
                                                CurrentCustomerConnectArea,
                                                StartTime,
                                                EndTime,
                                                onlySearchUnRead ? "0" : "1",
                                                "",
                                                "",
                                                "",
                                                "",
                                                CrmId,
                                                "",
                                                "0",
                                                "0",
                                                "0");
            }

            // The spinner is owned by the parent window so it shows over it while the request
            // runs.
            var spin = new Spinner();
            spin.Owner = Window.GetWindow(this);
            new AsyncRequestExecuter<IssueResponse<List<IssueInfo>>>()
                .UseSpinner(spin)
                .ConfigureRequest(task)
                .UseResponseHander((IssueResponse<List<IssueInfo>> res) =>
                {
                    // The response is handled through the Dispatcher because the list box,
                    // placeholder and detail panel may only be touched on the UI thread.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (res != null)
                        {
                            if (res.Result != null)
                            {
                                // An empty page shows the placeholder and clears the detail panel
                                // so it does not keep showing an issue from the previous list.
                                if (res.Result.Count == 0)
                                {
                                    tempControl = new TextBlock();
                                    tempControl.Text = TryFindResource("NoCaseHandling") as string;
                                    issueListBox.Items.Add(tempControl);
                                    issueDetailPanel.ClearData();
                                }
                                else
                                {
                                    // Rows are shown newest first by Creatdatetime, whatever order
                                    // the server returns.
                                    List<IssueInfo> issueList = res.Result.OrderByDescending(p => p.Creatdatetime).ToList();
                                    foreach (var item in issueList)
                                    {
                                        var bi = AddIssueRecordControl(item);
                                        issueListBox.Items.Add(bi);
                                    }
                                    // The first row is selected by default; with a saved selection
                                    // the row with the same IssueId is chosen instead, and when
                                    // that issue is not on this page FindIndex gives -1, which
                                    // leaves nothing selected.
                                    int selectIndex = 0;
                                    if (_selectIssueItem != null)
                                    {
                                        IssueBoxControl ibc = _selectIssueItem.Content as IssueBoxControl;
                                        if (ibc != null)
                                        {
                                            selectIndex = issueList.FindIndex(x => x.IssueId == ibc.IssueInfo.IssueId);
                                        }
                                        _selectIssueItem = null;
                                    }
                                    issueListBox.SelectedIndex = selectIndex;
                                }


                            }
                            else
                            {
                                // A null Result is treated like an empty page for display but is
                                // also logged with the server's error info.
                                tempControl = new TextBlock();
                                tempControl.Text = TryFindResource("NoCaseHandling") as string;
                                issueListBox.Items.Add(tempControl);
                                issueDetailPanel.ClearData();
                                LogHelper.ExceptionLog("Chat", "get all issue error", res.ErrInfo);
                            }
                        }
                        else
                        {
                            tempControl = new TextBlock();
                            tempControl.Text = TryFindResource("NoCaseHandling") as string;
                            issueListBox.Items.Add(tempControl);
                            issueDetailPanel.ClearData();
                            LogHelper.ExceptionLog("Chat", "get all issue error", new Exception("res is null"));
                        }
                    }));
                }).Error((IRestResponse<IssueResponse<List<IssueInfo>>> response) =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "get all issue error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "get all issue error", response.Content);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        string errMsg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg))
                        {
                            errMsg = TryFindResource("ConnectError") as string;
                        }
                        ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                    }));
                }).Execute();
        }

        /// <summary>
        /// Get SelectedDateTime string
        /// </summary>
        /// <param name="dateTime">datetime</param>
        /// <returns>SelectedDateTime string</returns>
        private string GetSelectedDateTimeString(DateTime? dateTime)
        {
            // No value gives an empty string, which the requests take as no bound; otherwise the
            // invariant culture keeps the 24-hour layout fixed, so a time of 14:05:09 is sent as
            // "14:05:09" whatever the user's locale.
            if (!dateTime.HasValue)
            {
                return string.Empty;
            }
            return dateTime.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// get the staff info,if the current staff id is null
        /// </summary>
        private void GetStaffInfo()
        {
            // Page size and index are read before the staff request, so the first list request
            // uses the values current at this point.
            int size = dataPager.PageSize;
            int pageIndex = dataPager.PageIndex;
            var statffInfo = ChatConst.StaffUserInfo;
            // With staff info already present the list and count are requested at once; otherwise
            // staff info is fetched first and stored in ChatConst.StaffUserInfo so later calls
            // skip this step.
            if (statffInfo != null && !string.IsNullOrWhiteSpace(statffInfo.UserId))
            {
                GetIssueList(size, pageIndex);
                GetStaffIssueCount();
            }
            else
            {
                IUserService userService = new UserService();
                new AsyncRequestExecuter<StaffUserInfo>()
                    .ConfigureRequest(userService.GetServiceStaffInfoByUserId(ChatConst.CurrentUser.AccessToken,
                                                                              ChatConst.CurrentUser.UserId))
                    .UseResponseHander((StaffUserInfo res) =>
                    {
                        // A null staff response stores nothing and sends no list request, so
                        // InitIssueData stays a no-op until staff info is loaded.
                        if (res != null)
                        {
                            ChatConst.StaffUserInfo = res;
                            GetIssueList(size, pageIndex);
                            GetStaffIssueCount();
                        }
                    }).Error((IRestResponse<StaffUserInfo> response) =>
                    {
                        if (response.ErrorException != null)
                        {
                            LogHelper.ExceptionLog("Chat", "get staff userInfo error", response.ErrorException);
                        }
                        LogHelper.ExceptionLog("Chat", "get staff userInfo error", response.Content);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            string errMsg;
                            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg))
                            {
                                errMsg = TryFindResource("ConnectError") as string;
                            }
                            ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                        }));
                    }).ExecuteSynch(true);
            }
        }

        /// <summary>
        /// Mirrors GetIssueList's three branches with the same criteria minus paging, so the
        /// pager's total matches the rows the list request filters.
        /// </summary>
        private void GetStaffIssueCount()
        {
            var userSession = ChatConst.CurrentUser;
            Task<IRestResponse<SimpleResponse>> task;
            if (userSession.IsCNArea && ChatConst.CurrentUserIsStaffSupervisor)
            {
                //content customer issue count
                var issueFilterCondition = IssueFilterCondition;
                var issueGroupFilterCondition = IssueGroupFilterCondition;
                var unReadAdditionalExplanation = issueGroupFilterCondition.UnReadAdditionalExplanation;
                task = IssueSrv.GetStaffIssueCountForCustomerServiceManager(userSession.AccessToken,
                                                                            this.IssueFilterCondition.IssueStatus,
                                                                           issueFilterCondition.ServiceRegion,
                                                                           GetSelectedDateTimeString(issueFilterCondition.StartDateTime),
                                                                           GetSelectedDateTimeString(issueFilterCondition.EndDateTime),
                                                                           unReadAdditionalExplanation ? "0" : "1",
                                                                           issueFilterCondition.CustomerLevel,
                                                                           issueFilterCondition.ServiceCode,
                                                                           issueFilterCondition.ProductCode,
                                                                           issueFilterCondition.EmployeeId,
                                                                           issueFilterCondition.CrmId,
                                                                           issueFilterCondition.ClassificationId);
            }
            else if (!userSession.IsCNArea)
            {
                var issueFilterCondition = IssueFilterCondition;
                var issueGroupFilterCondition = IssueGroupFilterCondition;
                var unReadAdditionalExplanation = issueGroupFilterCondition.UnReadAdditionalExplanation;
                var leaveMessageToClient = issueGroupFilterCondition.LeaveMessageToClient;
                var uploadSystemFile = issueGroupFilterCondition.UploadSystemFile;
                var authFileInstall = issueGroupFilterCondition.AuthFileInstall;
                task = IssueSrv.GetStaffIssueCount(userSession.UserId,
                                                   ChatConst.StaffUserInfo.Department,
                                                   this.IssueFilterCondition.IssueStatus,
                                                   userSession.AccessToken,
                                                   issueFilterCondition.ServiceRegion,
                                                   GetSelectedDateTimeString(issueFilterCondition.StartDateTime),
                                                   GetSelectedDateTimeString(issueFilterCondition.EndDateTime),
                                                   unReadAdditionalExplanation ? "0" : "1",
                                                   issueFilterCondition.CustomerLevel,
                                                   issueFilterCondition.ServiceCode,
                                                   issueFilterCondition.ProductCode,
                                                   issueFilterCondition.EmployeeId,
                                                   issueFilterCondition.CrmId,
                                                   issueFilterCondition.SupportId,
                                                   leaveMessageToClient ? "1" : "0",
                                                   uploadSystemFile ? "1" : "0",
                                                   authFileInstall ? "1" : "0");
            }
            else
            {
                task = IssueSrv.GetStaffIssueCount(userSession.UserId,
                                               ChatConst.StaffUserInfo.Department,
                                               CurrentIssueStatus,
                                               userSession.AccessToken,
                                               CurrentCustomerConnectArea,
                                               StartTime,
                                               EndTime,
                                               onlySearchUnRead ? "0" : "1",
                                               "",
                                               "",
                                               "",
                                               "",
                                               CrmId,
                                               "",
                                               "0",
                                               "0",
                                               "0");
            }
            var spin = new Spinner();
            spin.Owner = Window.GetWindow(this);
            new AsyncRequestExecuter<SimpleResponse>()
                .UseSpinner(spin)
                .ConfigureRequest(task)
                .UseResponseHander((SimpleResponse res) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (res != null)
                        {
                            // Convert.ToInt32 turns a null Data string into 0 and throws on
                            // non-numeric text.
                            dataPager.TotalCount = Convert.ToInt32(res.Data);
                        }
                        else
                        {
                            dataPager.TotalCount = 0;
                            LogHelper.ExceptionLog("Chat", "get staffissue count error", new Exception("res is null"));
                        }
                    }));
                }).Error((IRestResponse<SimpleResponse> response) =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "get staffissue count error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "get staffissue count error", response.Content);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        string errMsg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg))
                        {
                            errMsg = TryFindResource("ConnectError") as string;
                        }
                        ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                    }));
                }).Execute();
        }
        
        /// <summary>
        /// Drops the placeholder row before the first real row is added, then wraps the issue in an
        /// IssueBoxControl whose BoxItem points back at its ListBoxItem so it can ask to be
        /// selected.
        /// </summary>
        private ListBoxItem AddIssueRecordControl(IssueInfo issueInfo)
        {
            if (tempControl != null)
            {
                issueListBox.Items.Remove(tempControl);
                tempControl = null;
            }
            ListBoxItem bi = new ListBoxItem();
            IssueBoxControl issueBoxControl = new IssueBoxControl(issueInfo);
            bi.Content = issueBoxControl;
            issueBoxControl.BoxItem = bi;
            // IssueBoxControl raises ChangeItem with its own ListBoxItem; issueListBox_ChangedItem
            // then selects it.
            issueBoxControl.ChangeItem += issueListBox_ChangedItem;

            return bi;
        }
        private void issueListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        void issueListBox_ChangedItem(object sender, ChangeItemArgs e)
        {
            // Skips a null item and the item already selected, so no needless SelectionChanged is
            // raised.
            if (e.Item == null || issueListBox.SelectedItem == e.Item) return;
            issueListBox.SelectedItem = e.Item;
        }
        /// <summary>
        /// Placeholder rows are TextBlocks, not ListBoxItems, and are skipped; for a real row the
        /// issue's additional explanation is marked read before the issue is shown in the detail
        /// panel.
        /// </summary>
        private void issueListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (issueListBox.SelectedItem == null) return;
            if (!(issueListBox.SelectedItem is ListBoxItem)) return;
            var item = issueListBox.SelectedItem as ListBoxItem;
            var ibc = item.Content as IssueBoxControl;
            if (ibc == null) return;
            ibc.ReadAdditionalExplanation(ChatConst.CurrentUser.AccessToken);
            issueDetailPanel.IssueInfo = ibc.IssueInfo;
        }

        private void issueStatusList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (issueStatusComboBox.SelectedValue != null)
            {
                CrmId = "";
                CurrentIssueStatus = issueStatusComboBox.SelectedValue.ToString();
                InitIssueData();
            }
        }

        /// <summary>
        /// Joins the checked status values with commas and drops the trailing one, so two checked
        /// values "N" and V become "N,V". If the empty-valued "all" entry is among them the status
        /// becomes empty, meaning all; with nothing checked the string is empty and
        /// CurrentIssueStatus keeps its old value.
        /// </summary>
        private void cbxIssueStatus_DropDownClosed(object sender, EventArgs e)
        {
            if (cbxIssueStatus.CheckedItems != null)
            {
                CrmId = "";
                var sb = new StringBuilder();
                var isAll = false;
                foreach (IssueStatusModel item in cbxIssueStatus.CheckedItems)
                {
                    if (item.Value == "")
                    {
                        isAll = true;
                    }
                    sb.Append(item.Value + ",");
                }
                if (isAll)
                {
                    CurrentIssueStatus = "";
                }
                else if (sb.ToString().Length > 0)
                {
                    CurrentIssueStatus = (sb.ToString()).Substring(0, sb.ToString().Length - 1);
                }
                InitIssueData();
            }
        }

        /// <summary>
        /// The common reload path: returns at once until staff info exists, otherwise clears the
        /// rows and reissues the list and count requests. It keeps the current page; callers that
        /// change criteria reset dataPager.PageIndex themselves when needed.
        /// </summary>
        public void InitIssueData()
        {
            if (ChatConst.StaffUserInfo == null) return;
            issueListBox.Items.Clear();
            GetIssueList(dataPager.PageSize, dataPager.PageIndex);
            GetStaffIssueCount();
        }

        private void Refresh_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RefreshCore();
        }
        /// <summary>
        /// Refresh clears the customer id filter and refreshes the connect-area list before
        /// reloading.
        /// </summary>
        private void RefreshCore()
        {
            CrmId = "";
            GetMachineRegionByStaffId();
            InitIssueData();
        }

        /// <summary>
        /// Quick date filter for the simple layout, chosen by the clicked TextBlock's Tag, with the
        /// clicked button given the highlight brush and the others cleared. With today as day D:
        /// "0" clears both bounds, "1" starts at D with no end, "5" runs from D-5 to D-1 23:59:59,
        /// and "6" has no start and ends at D-6 23:59:59, so it covers everything older than the
        /// "5" range.
        /// </summary>
        private void filterIssue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var txtBlk = sender as TextBlock;
            // Today's date comes from EsCloudDateTimeService rather than the machine clock.
            DateTime dtToday = EsCloudDateTimeService.Instence().LocalNow;
            if (txtBlk != null && txtBlk.Tag!=null)
            {
                 string btnStatus = txtBlk.Tag.ToString();
                 if (btnStatus == "0")//all
                 {
                     StartTime = "";
                     EndTime = "";
                     allText.Background = (Brush)(new BrushConverter().ConvertFromString("#FFCBC7BA"));
                     weekText.Background = null;
                     todayText.Background = null;
                     monthText.Background = null;
                 }
                 else if (btnStatus == "1")//today
                 {
                     StartTime = dtToday.ToString("yyyy-MM-dd");
                     EndTime = "";
                     todayText.Background = (Brush)(new BrushConverter().ConvertFromString("#FFCBC7BA"));
                     weekText.Background = null;
                     allText.Background = null;
                     monthText.Background = null;
                 }
                 else if (btnStatus == "5")//week
                 {
                     EndTime = dtToday.AddDays(-1).ToString("yyyy-MM-dd");
                     EndTime += " 23:59:59";
                     StartTime = dtToday.AddDays(-5).ToString("yyyy-MM-dd");
                     todayText.Background = null;
                     allText.Background = null;
                     weekText.Background = (Brush)(new BrushConverter().ConvertFromString("#FFCBC7BA"));
                     monthText.Background = null;
                 }
                 else if (btnStatus == "6")//month
                 {
                     EndTime = dtToday.AddDays(-6).ToString("yyyy-MM-dd");
                     EndTime += " 23:59:59";
                     StartTime = "";

                     todayText.Background = null;
                     allText.Background = null;
                     weekText.Background = null;
                     monthText.Background = (Brush)(new BrushConverter().ConvertFromString("#FFCBC7BA"));
                 }
            }
            // Runs even when the Tag is missing, in which case the list reloads with the date
            // bounds unchanged.
            InitIssueData();
        }
        /// <summary>
        /// get machine region by staff id
        /// </summary>
        public void GetMachineRegionByStaffId()
        {
            if (ChatConst.CurrentUser.IsCNArea) return;
            if (issueConnectAreaComboBox.Items.Count <= 0)
            {
                var item = new ComboBoxItem()
                    {
                        Content = TryFindResource("AllArea").ToString(),
                        Tag = ""
                    };
                issueConnectAreaComboBox.Items.Add(item);
            }
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(IssueSrv.GetMachineRegionByStaffId(ChatConst.CurrentUser.UserId,ChatConst.CurrentUser.AccessToken))
                .UseResponseHander((SimpleResponse res) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (res != null)
                        {
                            if (res.Code == "0")
                            {
                                string connectArea = res.Data;
                                if (!string.IsNullOrEmpty(connectArea))
                                {
                                    ItemCollection comboItems = issueConnectAreaComboBox.Items;
                                    string[] areas = connectArea.Split(',');
                                    foreach (string item in areas)
                                    {
                                        // Matching on Tag keeps repeated refreshes from adding the
                                        // same area twice.
                                        var issueConnectArea = issueConnectAreaComboBox.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Tag != null && x.Tag.ToString() == item);
                                        if (issueConnectArea == null)
                                        {
                                            var comboBoxItem = new ComboBoxItem()
                                            {
                                                Content = TryFindResource(item).ToString(),
                                                Tag = item
                                            };
                                            comboItems.Add(comboBoxItem);
                                        }
                                    }
                                    // Only leaves the dispatcher callback; the method itself has
                                    // already returned.
                                    return;
                                }
                            }
                            else if (res.Code != "0")
                            {
                                LogHelper.ExceptionLog("Chat", "get connectArea error", res.ErrMsg);
                            }
                        }
                        else
                        {
                            LogHelper.ExceptionLog("Chat", "get connectArea error", new Exception("res is null"));
                        }
                    }));
                })
                .Error((IRestResponse<SimpleResponse> response) =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "get connectArea error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "get connectArea error", response.Content);
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        string errMsg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg))
                        {
                            errMsg = TryFindResource("ConnectError") as string;
                        }
                        ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                    }));
                }).ExecuteSynch(true);
        }

        /// <summary>
        /// Rebuilds the status list in the current language, reselects the current status, and
        /// relabels connect-area items from index 1 onward using each item's Tag as the resource
        /// key, leaving the item at index 0 as it is. The detail panel and filter popup are
        /// relabelled too.
        /// </summary>
        public void ReloadMultiLanguage()
        {
            _issueComboBoxData = IssueUtils.GetItems<IssueStatus>();
            if (_issueComboBoxData == null)
                _issueComboBoxData = new List<IssueStatusModel>();
            if (ChatConst.CurrentUser.IsCNArea)//cn add in first
            {
                var issueStatus = new IssueStatusModel();
                issueStatus.Name = TryFindResource("AllArea") as string;
                issueStatus.Value = "";
                _issueComboBoxData.Insert(0, issueStatus);
            }
            issueStatusComboBox.ItemsSource = _issueComboBoxData;

            // Restores the selection after the ItemsSource swap; this runs while
            // issueStatusList_SelectionChanged is still attached.
            issueStatusComboBox.SelectedValue = CurrentIssueStatus;
            var issueConnectAreaComboBoxItemCollection = issueConnectAreaComboBox.Items;
            for (int i = 1; i < issueConnectAreaComboBoxItemCollection.Count; i++)
            {
                var item = (ComboBoxItem)issueConnectAreaComboBoxItemCollection[i];
                item.Content = TryFindResource(item.Tag).ToString();
            }

            issueDetailPanel.OperateDate.Header = TryFindResource("OperateDate").ToString();
            issueDetailPanel.IssueProperties.Header = TryFindResource("IssueProperties").ToString();
            issueDetailPanel.ProcessDesc.Header = TryFindResource("ProcessDesc").ToString();
            issueDetailPanel.ProcessDuration.Header = TryFindResource("ProcessDuration").ToString();
            issueDetailPanel.ProcessStatus.Header = TryFindResource("ProcessStatus").ToString();
            issueDetailPanel.colOperate.Header = TryFindResource("Operate").ToString();
            issueDetailPanel.ReloadMultiLanguage();
            var issueFilterConditionWindow = _issueFilterConditionWindow;
            if (issueFilterConditionWindow != null)
            {
                issueFilterConditionWindow.ReloadMultiLanguage(_issueComboBoxData);
                cbrServiceRegion.DisplayText = TryFindResource("ServiceRegionDisplayName_" +
                                                                           IssueFilterCondition.ServiceRegion) as
                                               string;
            }
        }

        /// <summary>
        /// Sets the group condition flag and onlySearchUnRead together, so whichever request branch
        /// runs sees the same choice, then reloads.
        /// </summary>
        private void cbUnReadAdditionalExplanation_Checked(object sender, RoutedEventArgs e)
        {
            if (cbUnReadAdditionalExplanation.IsChecked == true)
            {
                var igfc = IssueGroupFilterCondition;
                igfc.UnReadAdditionalExplanation = onlySearchUnRead = true;
            }
            else if (cbUnReadAdditionalExplanation.IsChecked == false)
            {
                var igfc = IssueGroupFilterCondition;
                igfc.UnReadAdditionalExplanation = onlySearchUnRead = false;
            }
            InitIssueData();
        }

        /// <summary>
        /// Clears both unread flags when the checkbox is unchecked, then reloads.
        /// </summary>
        private void cbUnReadAdditionalExplanation_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cbUnReadAdditionalExplanation.IsChecked == false)
            {
                var igfc = IssueGroupFilterCondition;
                igfc.UnReadAdditionalExplanation = onlySearchUnRead = false;
            }
            InitIssueData();
        }
        #region IssueFilterCondition event

        /// <summary>
        /// Closing the date chip removes both bounds from the shared condition and from the popup's
        /// pickers, so reopening the popup does not bring the old range back.
        /// </summary>
        private void cbrBetweenDateTime_BorderClose(object sender, EventArgs e)
        {
            cbrBetweenDateTime.DisplayText = string.Empty;
            IssueFilterCondition.StartDateTime = null;
            IssueFilterCondition.EndDateTime = null;
            var issueFilterConditionWindow = _issueFilterConditionWindow;
            if (issueFilterConditionWindow != null)
            {
                issueFilterConditionWindow.ClearAllDateTimeValue();
            }
            InitIssueData();
        }

        /// <summary>
        /// Each chip close handler clears one criterion on the shared condition and its chip text,
        /// then reloads the current page.
        /// </summary>
        private void cbrProduct_BorderClose(object sender, EventArgs e)
        {
            IssueFilterCondition.ProductCode = string.Empty;
            IssueFilterCondition.ProductDisplayText = string.Empty;
            cbrProduct.DisplayText = string.Empty;
            InitIssueData();
        }

        private void cbrEmployee_BorderClose(object sender, EventArgs e)
        {
            IssueFilterCondition.EmployeeId = string.Empty;
            IssueFilterCondition.EmployeeDisplayText = string.Empty;
            cbrEmployee.DisplayText = string.Empty;
            InitIssueData();
        }

        private void cbrCustomerLevel_BorderClose(object sender, EventArgs e)
        {
            IssueFilterCondition.CustomerLevel = string.Empty;
            IssueFilterCondition.CustomerLevelDisplayText = string.Empty;
            cbrCustomerLevel.DisplayText = string.Empty;
            InitIssueData();
        }

        private void cbrServiceCode_BorderClose(object sender, EventArgs e)
        {
            IssueFilterCondition.ServiceCode = string.Empty;
            cbrServiceCode.DisplayText = string.Empty;
            InitIssueData();
        }
        private void cbrCrmId_BorderClose(object sender, EventArgs e)
        {
            IssueFilterCondition.CrmId = string.Empty;
            cbrCrmId.DisplayText = string.Empty;
            InitIssueData();
        }

        private void cbrSupport_BorderClose(object sender, EventArgs e)
        {
            IssueFilterCondition.SupportId = string.Empty;
            IssueFilterCondition.SupportDisplayText = string.Empty;
            cbrSupport.DisplayText = string.Empty;
            InitIssueData();
        }

        #endregion

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshCore();
        }

        /// <summary>
        /// The popup is positioned before it is shown so it appears under the toggle; with no
        /// popup, as in the simple layout, the toggle does nothing.
        /// </summary>
        private void tbnFilter_Checked(object sender, RoutedEventArgs e)
        {
            var issueFilterConditionWindow = _issueFilterConditionWindow;
            if (issueFilterConditionWindow == null)
            {
                return;
            }
            MoveFilterWindowCore();
            issueFilterConditionWindow.ShowFilterCondition();
        }

        private void tbnFilter_Unchecked(object sender, RoutedEventArgs e)
        {
            var issueFilterConditionWindow = _issueFilterConditionWindow;
            if (issueFilterConditionWindow == null)
            {
                return;
            }
            issueFilterConditionWindow.HideFilterCondition();
        }

        private void cbrClassification_BorderClose(object sender, EventArgs e)
        {
            IssueFilterCondition.ClassificationId = string.Empty;
            IssueFilterCondition.ClassificationDisplayText = string.Empty;
            cbrClassification.DisplayText = string.Empty;
            InitIssueData();
        }

        private void tbnFilterGroup_Checked(object sender, RoutedEventArgs e)
        {
            var issueFilterGroupConditionWindow = _issueGroupFilterConditionWindow;
            if (issueFilterGroupConditionWindow == null)
            {
                return;
            }
            MoveFilterGroupWindowCore();
            issueFilterGroupConditionWindow.ShowGroupFilterCondition();
        }
        /// <summary>
        /// Places the group popup with its top 163 units above the toggle's top-left corner instead
        /// of below it; skipped while the toggle has no presentation source.
        /// </summary>
        private void MoveFilterGroupWindowCore()
        {
            if (PresentationSource.FromVisual(tbnFilterGroup) == null)
            {
                return;
            }
            var sourcePoint = tbnFilterGroup.PointToScreen(new Point(0, 0));

            _issueGroupFilterConditionWindow.Left = sourcePoint.X;
            _issueGroupFilterConditionWindow.Top = sourcePoint.Y - 163;
        }

        private void tbnFilterGroup_Unchecked(object sender, RoutedEventArgs e)
        {
            var issueFilterGroupConditionWindow = _issueGroupFilterConditionWindow;
            if (issueFilterGroupConditionWindow == null)
            {
                return;
            }
            issueFilterGroupConditionWindow.HideFilterCondition();
        }

        /// <summary>
        /// Stores the selected row, or null when nothing or a placeholder is selected, so the next
        /// GetIssueList can reselect the same issue.
        /// </summary>
        public void saveSelectIssueItem()
        {
            if (issueListBox.SelectedItem == null)
            {
                _selectIssueItem = null;
            }
            _selectIssueItem = issueListBox.SelectedItem as ListBoxItem; 
        }

        /// <summary>
        /// Reselects the saved row only when it holds the given issue id; with no saved row or a
        /// placeholder nothing changes.
        /// </summary>
        public void selectIssueItem(string issueId)
        {
            if (_selectIssueItem == null) return;
            IssueBoxControl ibc = _selectIssueItem.Content as IssueBoxControl;
            if (ibc == null) return;
            if (issueId.Equals(ibc.IssueInfo.IssueId))
            {
                issueListBox.SelectedItem = _selectIssueItem;
            }
        }

        /// <summary>
        /// Applies a search coming from outside the control. Staff info is loaded first if missing.
        /// CN non-supervisor staff get the simple layout reset to all statuses and all dates with
        /// only the customer id carried over; all other users have the given condition replace the
        /// shared one and the list reload from page 1.
        /// </summary>
        public void SearchIssueByExternalConditions(IssueFilterCondition issueFilterCondition)
        {
            if (ChatConst.StaffUserInfo == null)
                InitData();
            var userSession = ChatConst.CurrentUser;
            if (userSession.IsCNArea && ChatConst.CurrentUserIsStaff && !ChatConst.CurrentUserIsStaffSupervisor)
            {
                CurrentIssueStatus = "";
                // Both status handlers are detached while the combos are reset, so the reset does
                // not fire several reloads; one InitIssueData runs at the end.
                issueStatusComboBox.SelectionChanged -= issueStatusList_SelectionChanged;
                issueStatusComboBox.ItemsSource = null;
                issueStatusComboBox.ItemsSource = _issueComboBoxData;
                issueStatusComboBox.SelectedIndex = 0;
                cbxIssueStatus.DropDownClosed -= cbxIssueStatus_DropDownClosed;
                cbxIssueStatus.ItemsSource = null;
                var allIssueStatus = _issueComboBoxData.FirstOrDefault(x => x.Value == "");
                if (allIssueStatus != null)
                {
                    cbxIssueStatus.ItemsSource = _issueComboBoxData;
                    cbxIssueStatus.CheckedItems.Clear();
                    cbxIssueStatus.CheckedItems.Add(allIssueStatus);
                }

                StartTime = "";
                EndTime = "";
                allText.Background = (Brush)(new BrushConverter().ConvertFromString("#FFCBC7BA"));
                weekText.Background = null;
                todayText.Background = null;
                monthText.Background = null;

                issueStatusComboBox.SelectionChanged += issueStatusList_SelectionChanged;
                cbxIssueStatus.DropDownClosed += cbxIssueStatus_DropDownClosed;

                CrmId = issueFilterCondition.CrmId;
                InitIssueData();
                return;
            }

            // This branch relies on _issueFilterConditionWindow having been built by
            // SearchConditionV2Visibility; the popup is pointed at the new object so its edits and
            // the requests keep sharing one condition.
            _issueFilterCondition = issueFilterCondition;
            _issueFilterConditionWindow.IssueFilterCondition = _issueFilterCondition;
            _issueFilterConditionWindow.ClearIssueStatus();
            _issueFilterConditionWindow.ClearProductCode();
            // Outside the CN area the group flags are reset in place and the popup is handed the
            // same object, when both exist.
            if (!userSession.IsCNArea && _issueGroupFilterCondition != null && _issueGroupFilterConditionWindow != null)
            {
                _issueGroupFilterCondition.defaultInfo();
                _issueGroupFilterConditionWindow.IssueGroupFilterCondition = _issueGroupFilterCondition;
            }
            IssueFilterConditionChange(_issueFilterCondition);
        }
    }
}
