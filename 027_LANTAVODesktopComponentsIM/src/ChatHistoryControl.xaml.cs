/*
 * Shows a paged chat history between two users, which can be filtered by product, and lets the
 * user open a date-range print dialog. When the control loads, it fills the product combo box, and
 * setting its selection fires SelectionChanged. That handler calls GetHistoryCount, which sets the
 * pager's total count and calls OnPageChanging with the page count. Page changes go to GetHistory,
 * which clears the list and rebuilds it from the returned records. Both requests run through
 * AsyncRequestExecuter, and every UI update inside their callbacks is marshalled back with
 * Dispatcher.Invoke.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService;
using RestSharp;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.WPF.Utility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Components.Core.Control;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// chat history container
    /// </summary>
    public partial class ChatHistoryControl : UserControl, ISupportTabContent
    {
        /// <summary>
        /// Backing field for MessageSrv; it stays null until the first history request needs it.
        /// </summary>
        private IMessageRecordService _messageService;

        /// <summary>
        /// Creates one MessageRecordService the first time it is read and reuses it for every
        /// GetHistory call after that.
        /// </summary>
        private IMessageRecordService MessageSrv
        {
            get
            {
                if (_messageService == null)
                {
                    _messageService = new MessageRecordService();
                }

                return _messageService;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public ChatHistoryControl()
        {
            InitializeComponent();

            // The pager starts on page 1 with 20 records per page, so GetHistoryCount works out
            // its page count from a page size of 20.
            this.dataPager.PageIndex = 1;
            this.dataPager.PageSize = 20;

            // Removing the handler before adding it keeps exactly one subscription, so a page
            // change runs GetHistory once.
            this.dataPager.PageChanged -= new PageChangedRouteEventHandler(DataPager_PageChanged);
            this.dataPager.PageChanged += new PageChangedRouteEventHandler(DataPager_PageChanged);
            this.Loaded += ChatHistoryControl_Loaded;
            this.SizeChanged += ChatHistoryControl_SizeChanged;
            // The print button is hidden for the CN area and shown everywhere else.
            if (UserSession.Current.IsCNArea)
            {
                this.PrintChatButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.PrintChatButton.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// Chooses between the text-service record and count calls and the plain two-user calls in
        /// GetHistory and GetHistoryCount.
        /// </summary>
        public bool IsTextService { get; set; }

        /// <summary>
        /// Only height changes resize the scroll viewer, which keeps it 80 units shorter than the
        /// control's Height property.
        /// </summary>
        private void ChatHistoryControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                this.scrollViewer.Height = this.Height - 80;
            }
        }

        private void ChatHistoryControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This height is set once here, because SizeChanged only covers later resizes.
            this.scrollViewer.Height = this.Height - 80;
            // Filling the combo box here starts the whole loading chain: the selection set inside
            // it triggers the count request and then the page load.
            this.InitializeListItems();
            // The first grid row and product panel stay visible only for staff outside the CN
            // area; customers and CN-area staff get them collapsed to zero height.
            if (!ChatConst.CurrentUserIsStaff)
            {
                this.firstGridRow.Height = new GridLength(0);
                this.splProduct.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (UserSession.Current.IsCNArea)
                {
                    this.firstGridRow.Height = new GridLength(0);
                    this.splProduct.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="userChatRecord">user chat record</param>
        public ChatHistoryControl(UserChatRecord userChatRecord)
            : this()
        {
            // The record must be set before Loaded fires, because InitializeListItems and the
            // request methods read its user IDs and product code.
            UserChatRecord = userChatRecord;
        }

        private UserChatRecord _userChatRecord;

        /// <summary>
        /// user chat record
        /// </summary>
        public UserChatRecord UserChatRecord
        {
            get
            {
                return _userChatRecord;
            }
            set
            {
                // Assigns only when the reference differs and raises no change notification, so a
                // later assignment does not reload any history.
                if (_userChatRecord != value)
                {
                    _userChatRecord = value;
                }
            }
        }

        #region ISupportTabContent Members

        public event EventHandler<ClosingEventArgs> ControlClosing;

        /// <summary>
        /// close control
        /// </summary>
        /// <returns>is control closed</returns>
        public bool CloseControl()
        {
            // Always allows the tab to close; the control holds no unsaved state.
            return true;
        }

        #endregion

        #region Private Method

        private void DataPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            // Any page change reloads that page through GetHistory, using the pager's current
            // PageIndex and PageSize.
            this.GetHistory();
        }

        private void InitializeListItems()
        {
            // Clearing the items fires SelectionChanged with an empty list, which
            // cbxProduct_SelectionChanged ignores.
            this.cbxProduct.Items.Clear();
            ComboBoxItem item = new ComboBoxItem();
            item.Content = "All " + this.TryFindResource("AllTimeRange");
            // The tag "All" is passed as the product filter in every request while this first item
            // is selected.
            item.Tag = "All";
            this.cbxProduct.Items.Add(item);
            int selectedIndex = 0;

            string defaultProduct;
            LANTAVO.Desktop.RestfulService.Account.ICustomerProductService customerProductService
                = new CustomerProductService();

            Task<IRestResponse<List<LANTAVO.Desktop.Domain.Model.ProductInfo>>> request = null;
            // Staff look up products by the receiver's customer service code and preselect the
            // record's product; customers use their own customer info and product code.
            if (ChatConst.CurrentUserIsStaff)
            {
                defaultProduct = this.UserChatRecord.ProductCode;
                UserInfo userInfo = this.UserChatRecord.ReceiverInfo;
                // If the receiver info is missing, no request is made and the combo box keeps only
                // the "All" item.
                if (userInfo != null)
                {
                    request = customerProductService.GetProductInfos(userInfo.CustomerServiceCode, "");
                }
            }
            else
            {
                defaultProduct = ChatConst.CurrentUser.CustomerBasicInfo.ProductInfo.ProductCode;
                request = customerProductService.GetProductInfos(ChatConst.CurrentUser.CustomerBasicInfo.CustomerServiceCode, "");
            }

            // Blocks the calling thread until the product request finishes, and only adds items if
            // the task completed with no exception and with data.
            if (request != null && ((IAsyncResult)request).AsyncWaitHandle.WaitOne() && request.Status == TaskStatus.RanToCompletion
                && request.Result.ErrorException == null && request.Result.Data != null)
            {
                foreach (var productInfo in request.Result.Data)
                {
                    ComboBoxItem itemProduct = new ComboBoxItem();
                    itemProduct.Content = productInfo.ProductCode + " " + productInfo.ProductCategory;
                    itemProduct.Tag = productInfo.ProductCode;
                    this.cbxProduct.Items.Add(itemProduct);

                    // The index counts the "All" item at position 0. For example, if the service
                    // returns three products and the second one matches defaultProduct,
                    // selectedIndex becomes 2.
                    if (productInfo.ProductCode == defaultProduct)
                    {
                        selectedIndex = this.cbxProduct.Items.Count - 1;
                    }
                }
            }
            this.cbxProduct.EndInit();

            // Staff start on their matched product, or on "All" if nothing matched; customers
            // always start on "All".
            if (ChatConst.CurrentUserIsStaff)
            {
                // Setting the index fires SelectionChanged, and that starts GetHistoryCount.
                this.cbxProduct.SelectedIndex = selectedIndex;
            }
            else
            {
                this.cbxProduct.SelectedIndex = 0;
            }

        }

        private void GetHistory()
        {

            string customerId;
            // Both branches pick the same ID: FromUserId by default, or ToUserId when the current
            // user is staff. It is passed to the text-service query and used to lay out each
            // record.
            if (this.IsTextService)
            {
                customerId = this.UserChatRecord.FromUserId;
                if (ChatConst.CurrentUserIsStaff)
                {
                    customerId = this.UserChatRecord.ToUserId;
                }
            }
            else
            {
                customerId = this.UserChatRecord.FromUserId;
                if (ChatConst.CurrentUserIsStaff)
                {
                    customerId = this.UserChatRecord.ToUserId;
                }
            }
            // Copied into a local so the response callback lays out records using the staff flag
            // read now, not a value read later.
            bool currentUserIsStaff = ChatConst.CurrentUserIsStaff;
            Task<IRestResponse<MessageRecordsResponse>> request;
            if (IsTextService)
            {
                // The text-service call sends 0 for staff and 1 for customers, which matches the
                // isCustomer flag in GetHistoryCount.
                request = this.MessageSrv.GetTextServiceRecords(customerId, this.dataPager.PageIndex, this.dataPager.PageSize,
                ChatConst.CurrentUser.AccessToken, ChatConst.CurrentUserIsStaff ? 0 : 1, ((ComboBoxItem)this.cbxProduct.SelectedItem).Tag.ToString());
            }
            else
            {
                request = this.MessageSrv.GetRecords(this.UserChatRecord.FromUserId, this.UserChatRecord.ToUserId, this.dataPager.PageIndex, this.dataPager.PageSize,
                ChatConst.CurrentUser.AccessToken, ((ComboBoxItem)this.cbxProduct.SelectedItem).Tag.ToString());
            }
            // Shown before the request starts; only the finally handler below hides it again.
            spinnerCtrl.Visibility = Visibility.Visible;
            new AsyncRequestExecuter<MessageRecordsResponse>()
                .ConfigureRequest(request)
                .UseResponseHander((res) =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // The list is cleared before the response code is checked, so a failed
                        // page leaves the list empty rather than showing the previous page.
                        this.historyListBox.Items.Clear();
                        if (res != null && res.Code == "200")
                        {
                            // A success response with no record list leaves the list empty, and
                            // the return only leaves this dispatcher callback.
                            if (res.RecordList == null)
                            {
                                return;
                            }
                            foreach (var record in res.RecordList)
                            {
                                // Passing the inverse of the staff flag lets the display manager
                                // decide which side each message belongs to, relative to
                                // customerId.
                                var result = HistoryDisplayManager.Display(record, customerId, !currentUserIsStaff);
                                var ctr = MessageDisplayProvider.GetRecordControl(result);
                                // System messages are aligned left, while other record controls
                                // keep the alignment MessageDisplayProvider gives them.
                                if (result.MessageDisplayType == MessageDisplayType.System)
                                {
                                    ctr.HorizontalAlignment = HorizontalAlignment.Left;
                                }
                                this.historyListBox.Items.Add(ctr);
                                // Scrolling after each added record leaves the view at the newest
                                // message once the loop ends.
                                scrollViewer.ScrollToEnd();
                            }

                        }
                        else
                        {
                            // A response with a code other than 200 is only logged here; no
                            // message box is shown, unlike in the transport error handler below.
                            LogHelper.ExceptionLog("Chat", "GetHistory error", res.ErrMsg);
                        }
                    });
                })
                .Error((response) =>
                {
                    // The exception, if any, and the raw response content are logged as separate
                    // entries.
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "GetHistory error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "GetHistory error", response.Content);
                    this.Dispatcher.Invoke(() =>
                    {
                        string errMsg;
                        // Tries to build a general error text, using the GetChatHistory resource
                        // as context; if that fails, the transport's ErrorMessage is shown
                        // instead.
                        bool ret = ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, this.TryFindResource("GetChatHistory") as string);
                        if (!ret)
                        {
                            errMsg = response.ErrorMessage;
                        }
                        ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                    });
                })
                .SetFinallyHandler(() =>
                {
                    // Runs after either the success or the error handler and hides the spinner on
                    // the UI thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        spinnerCtrl.Visibility = Visibility.Collapsed;
                    });
                })
                .Execute();
        }

        private void GetHistoryCount()
        {
            // Uses a new MessageRecordService instance each time rather than the cached
            // MessageSrv.
            IMessageRecordService messageRecordService = new MessageRecordService();
            Task<IRestResponse<SimpleResponse>> request;
            if (IsTextService)
            {
                var targetUserId = this.UserChatRecord.FromUserId;
                // The isCustomer flag is 1 for customers and 0 for staff, and staff query by
                // ToUserId instead of FromUserId.
                int isCustomer = 1;
                if (ChatConst.CurrentUserIsStaff)
                {
                    targetUserId = this.UserChatRecord.ToUserId;
                    isCustomer = 0;
                }
                // The filter is the selected combo item's tag, either "All" or a product code,
                // which is why the selection handler requires items to exist.
                request = messageRecordService.GetTextServiceRecordCount(targetUserId,
                                                   ChatConst.CurrentUser.AccessToken, isCustomer, ((ComboBoxItem)this.cbxProduct.SelectedItem).Tag.ToString());
            } 
            else
            {
                request = messageRecordService.GetRecordCount(this.UserChatRecord.FromUserId, this.UserChatRecord.ToUserId,
                                                   ChatConst.CurrentUser.AccessToken, ((ComboBoxItem)this.cbxProduct.SelectedItem).Tag.ToString());
            }
            // On success this handler does not hide the spinner; only the failure paths below hide
            // it.
            spinnerCtrl.Visibility = Visibility.Visible;
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(request)
                .UseResponseHander((res) =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        if (res != null && res.Code == "200")
                        {
                            // The total is converted from res.Data; the pager's page count follows
                            // from this total and the page size of 20.
                            this.dataPager.TotalCount = Convert.ToInt32(res.Data);
                            // Passes the page count as the target page, so the history opens on
                            // the page numbered PageCount. For example, 45 records at 20 per page
                            // gives page 3.
                            this.dataPager.OnPageChanging(dataPager.PageCount);
                        }
                        else
                        {
                            spinnerCtrl.Visibility = Visibility.Collapsed;
                            LogHelper.ExceptionLog("Chat", "GetHistory count error", res.ErrMsg);
                        }
                    });
                })
                .Error((response) =>
                {
                    if (response.ErrorException != null)
                    {
                        LogHelper.ExceptionLog("Chat", "GetHistory count error", response.ErrorException);
                    }
                    LogHelper.ExceptionLog("Chat", "GetHistory count error", response.Content);
                    this.Dispatcher.Invoke(() =>
                    {
                        string errMsg;
                        spinnerCtrl.Visibility = Visibility.Collapsed;
                        // Same error fallback as in GetHistory, but using the GetChatHistoryCount
                        // resource as context.
                        bool ret = ResponseErrorHelper.TryAnalysisGeneralError(response, out errMsg, this.TryFindResource("GetChatHistoryCount") as string);
                        if (!ret)
                        {
                            errMsg = response.ErrorMessage;
                        }
                        ScpMessageBox.Show(errMsg, MessageBoxImage.Error);
                    });
                })
                .Execute();
        }
        #endregion

        #region ControlClosing

        public void CloseWithoutTip(bool needSendMsg = true)
        {

        }

        #endregion

        private void imgPrintChat_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Both the image and the button open the same print dialog.
            PrintChatRecord();
        }

        private void btn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PrintChatRecord();
        }

        private void PrintChatRecord()
        {
            // ToUserId is passed as the target and FromUserId as the sponsor, whatever the current
            // user's role.
            string targetUserId = this.UserChatRecord.ToUserId;
            string sponsorUserId = this.UserChatRecord.FromUserId;
            bool isStaff = ChatConst.CurrentUserIsStaff;
            SelectDateRange dateRangeWindow = new SelectDateRange(targetUserId, sponsorUserId, isStaff, ((ComboBoxItem)this.cbxProduct.SelectedItem).Tag.ToString());
            // Opens the dialog modally, so this control is blocked until the date range window
            // closes.
            dateRangeWindow.ShowDialog();
        }

        private void cbxProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the empty-list selection change raised by Items.Clear, when there is no
            // selected item whose Tag could be read.
            if (this.cbxProduct.Items.Count > 0)
            {
                this.GetHistoryCount();
            }
        }

        public void ReloadMultiLanguage()
        {

        }
    }
}
