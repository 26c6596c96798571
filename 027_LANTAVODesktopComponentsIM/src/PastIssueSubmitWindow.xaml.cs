/*
 * Shows past text-consultation customers for a chosen day and lets staff open one customer's
 * details, history and issue entry. Loading the window and each date change call GetHoldCustomer,
 * which requests the day's hold-customer data (exclusive or normal endpoint, chosen by the
 * constructor flag), keeps one record per visitor with the latest apply time, and rebuilds the
 * list on the dispatcher thread. DataSource holds the list items, _currentUserChatList maps
 * visitor ids to their UserChatRecord, and CurrentUserChatRecord marks the record whose tabs are
 * shown. Selecting an item rebuilds the Introduction and History tabs, typing in the search box
 * filters the items after a 300 ms pause, and the context menu removes a visitor.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// 文本咨询-历史咨询窗口
    /// </summary>
    public partial class PastIssueSubmitWindow : WindowBase
    {
        /// <summary>
        /// 是否独享
        /// </summary>
        private bool _isExclusive;

        #region Ui
        /// <summary>
        /// 缓存的选项卡内的内容
        /// </summary>
        private ConcurrentDictionary<string, ISupportTabContent> _cacheControl = new ConcurrentDictionary<string, ISupportTabContent>();
        /// <summary>
        /// 选中的tab
        /// </summary>
        private string _selectedKey;
        #endregion

        #region 数据
        /// <summary>
        /// 当前的用户聊天对象
        /// </summary>
        private ConcurrentDictionary<string, UserChatRecord> _currentUserChatList = new ConcurrentDictionary<string, UserChatRecord>();
        /// <summary>
        /// 数据源
        /// </summary>
        private ObservableCollection<ListBoxItem> _dataSource;
        /// <summary>
        /// 无数据源
        /// </summary>
        private List<ListBoxItem> _emptyDataSource;
        /// <summary>
        /// 无查找结果数据源
        /// </summary>
        private List<ListBoxItem> _noFoundDataSource;
        #endregion

        #region 服务
        /// <summary>
        /// 文本客户服务
        /// </summary>
        private ITextCustomerService _textCustomerSrv = null;
        /// <summary>
        /// 用户服务接口
        /// </summary>
        private IUserService _userSrv = null;
        /// <summary>
        /// 当前用户session
        /// </summary>
        private UserSession _currentUserSession = null;

        /// <summary>
        /// Assigned in Window_Loaded; its Today value anchors the date picker's blackout ranges.
        /// </summary>
        private EsCloudDateTimeService _esCloudDateTimeSrv;
        #endregion

        /// <summary>
        /// 数据源
        /// </summary>
        private ObservableCollection<ListBoxItem> DataSource
        {
            get
            {
                // Created once and reused: reloads clear this same collection instead of replacing
                // it, so assigning DataSource to ItemsSource always binds the same instance.
                if (_dataSource == null)
                {
                    _dataSource = new ObservableCollection<ListBoxItem>();
                }
                return _dataSource;
            }
        }
        /// <summary>
        /// 无查找记录数据源
        /// </summary>
        private List<ListBoxItem> EmptyDataSource
        {
            get
            {
                // Built once as a single non-focusable item whose text comes from the NoRecord
                // resource; if the resource is missing or not a string the TextBlock stays empty.
                if (_emptyDataSource == null)
                {
                    _emptyDataSource = new List<ListBoxItem>(1);
                    TextBlock txtBlockColECntent = new TextBlock();
                    txtBlockColECntent.Text = this.TryFindResource("NoRecord") as string;
                    ListBoxItem boxRowFItem = new ListBoxItem() { FocusVisualStyle = null };
                    boxRowFItem.Content = txtBlockColECntent;
                    _emptyDataSource.Add(boxRowFItem);
                }
                return _emptyDataSource;
            }
        }

        /// <summary>
        /// 无搜索到结果
        /// </summary>
        private List<ListBoxItem> NoFoundDataSource
        {
            get
            {
                // Same one-item placeholder as EmptyDataSource, but with the NoFoundRecord text,
                // shown when a search matches nothing.
                if (_noFoundDataSource == null)
                {
                    _noFoundDataSource = new List<ListBoxItem>(1);
                    TextBlock txtBlockColECntent = new TextBlock();
                    txtBlockColECntent.Text = this.TryFindResource("NoFoundRecord") as string;
                    ListBoxItem boxRowFItem = new ListBoxItem() { FocusVisualStyle = null };
                    boxRowFItem.Content = txtBlockColECntent;
                    _noFoundDataSource.Add(boxRowFItem);
                }
                return _noFoundDataSource;
            }
        }

        /// <summary>
        /// 文本咨询客户服务
        /// </summary>
        private ITextCustomerService TextCustomerSrc
        {
            get
            {
                if (_textCustomerSrv == null)
                {
                    // Service instances are created on first access and kept for the window's
                    // lifetime.
                    _textCustomerSrv = new TextCustomerService();
                }
                return _textCustomerSrv;
            }
        }

        /// <summary>
        /// 用户服务接口
        /// </summary>
        private IUserService UserSrv
        {
            get
            {
                if (_userSrv == null)
                {
                    _userSrv = new UserService();
                }
                return _userSrv;
            }
        }

        /// <summary>
        /// 当前用户session
        /// </summary>
        private UserSession CurrentUserSession
        {
            get
            {
                if (_currentUserSession == null)
                {
                    // Reads ChatConst.CurrentUser only on first access; this window keeps that
                    // session afterwards, including its user id and access token.
                    _currentUserSession = ChatConst.CurrentUser;
                }
                return _currentUserSession;
            }
        }

        /// <summary>
        /// 当前选中聊天的人
        /// </summary>
        private UserChatRecord CurrentUserChatRecord { set; get; }
        /// <summary>
        /// Spinner
        /// </summary>
        private Spinner _globalSpinner;
        /// <summary>
        /// Spinner
        /// </summary>
        private Spinner GlobalSpinner
        {
            get
            {
                if (_globalSpinner == null)
                {
                    // One spinner is created for the window and shown by every user-info request
                    // made through TryGetUserInfo.
                    _globalSpinner = new Spinner(true, this, true);
                }
                return _globalSpinner;
            }
        }


        /// <summary>
        /// 构建
        /// </summary>
        public PastIssueSubmitWindow(bool isExclusive) : base()
        {
            this.InitializeComponent();

            // The exclusive flag also decides which endpoint GetHoldCustomer calls and the
            // IsVirtualAccount value given to each record.
            this._isExclusive = isExclusive;
            if (isExclusive)
            {
                this.Title = this.TryFindResource("PastIssueExclusiveTitle") as string;
                this.Icon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/exclusiveService.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs the first query before the date handler is attached, so this load is not
            // repeated by the blackout setup or an initial date change.
            GetHoldCustomer();
            _esCloudDateTimeSrv = EsCloudDateTimeService.Instence();
            DateTime now = _esCloudDateTimeSrv.Today;
            // Blocks every day up to and including one year before today and every day after
            // today; for example if today is day D, the first selectable day is the day after D
            // minus one year and the last is D.
            dpkrRecordDate.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, now.AddYears(-1)));
            dpkrRecordDate.BlackoutDates.Add(new CalendarDateRange(now.AddDays(1), DateTime.MaxValue));

            //日期改变
            dpkrRecordDate.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(dpkrRecordDate_SelectedDateChanged);
        }

        void dpkrRecordDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the text raises txtSearch_TextChanged, which starts the search timer; its
            // tick later restores the unfiltered list.
            if (this.txtSearch != null)
            {
                this.txtSearch.Text = string.Empty;
            }
            GetHoldCustomer();
        }

        /// <summary>
        /// 获取保留文本客户
        /// </summary>
        private void GetHoldCustomer()
        {
            UserSession curretnSession = this.CurrentUserSession;
            string userId = curretnSession.UserId;
            // Starts with the user id; each branch and handler appends to it so one log line
            // describes the request and its outcome.
            StringBuilder sbLogContent = new StringBuilder(userId);
            Task<IRestResponse<SimpleResponse>> taskResp = null;
            DateTime? queryDate = dpkrRecordDate.SelectedDate;
            // With no date chosen the query uses the local current day; the date is sent as a
            // four-digit year, two-digit month and two-digit day joined by hyphens, using
            // invariant culture.
            if (queryDate == null || queryDate.Value == DateTime.MinValue)
            {
                queryDate = DateTime.Now;
            }
            string queryDateStr = queryDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (this._isExclusive)
            {
                // Exclusive windows query exclusive hold customers; otherwise the text
                // hold-customer endpoint is used, both with the same user id, token and date.
                var task = TextCustomerSrc.GetExclusiveHoldCustomer(userId, curretnSession.AccessToken, queryDateStr);
                taskResp = task;
                sbLogContent.Append(" get past exclusive hold customer ");
            }
            else
            {
                var task = TextCustomerSrc.GetTextHoldCustomer(userId, curretnSession.AccessToken, queryDateStr);
                taskResp = task;
                sbLogContent.Append(" get past hold customer ");
            }
            //开启请求
            new AsyncRequestExecuter<SimpleResponse>()
                .ConfigureRequest(taskResp)
                .UseResponseHander(
                (res) =>
                {
                    // 如果获取结果为Null
                    if (res == null)
                    {
                        // A null response is logged with the current stack and the displayed list
                        // is left unchanged.
                        sbLogContent.Append("fail, response is empty.");
                        LogHelper.ExceptionLog("Chat", sbLogContent.ToString(), new StackTrace().ToString());
                        return;
                    }
                    //判断请求状态码
                    string code = res.Code;
                    // The code is compared as the string "200"; any other value, including null,
                    // is logged and ends handling without touching the list.
                    if (code != "200")
                    {
                        sbLogContent.Append("fail, code is ");
                        sbLogContent.Append(code);
                        LogHelper.ExceptionLog("Chat", sbLogContent.ToString(), res.ToString());
                        return;
                    }

                    // tempList stays null when Data is empty or does not deserialize, and in that
                    // case the old list stays on screen.
                    List<ImOperationRecord> tempList = null;
                    string jsonData = res.Data;
                    if (!string.IsNullOrEmpty(jsonData))
                    {
                        HoldCustomersDetail result = JsonHelper.DeserializeJsonToObject<HoldCustomersDetail>(jsonData, false); //解析
                        if (result != null)
                        {
                            tempList = new List<ImOperationRecord>();
                            // Merges the taken-over, taking-over and waiting lists in that order;
                            // RemoveDuplicateRecord leaves one record per visitor id across all
                            // three.
                            foreach (var item in result.TakeOverDoneList)
                            {
                                RemoveDuplicateRecord(tempList, item);
                            }
                            foreach (var item in result.TakingOverList)
                            {
                                RemoveDuplicateRecord(tempList, item);
                            }
                            foreach (var item in result.WaitOfTakeOverQtyList)
                            {
                                RemoveDuplicateRecord(tempList, item);
                            }
                        }
                    }

                    // 如果集合为空
                    if (tempList == null)
                    {
                        sbLogContent.Append("list is empty");
                        LogHelper.OperationLog("Chat", sbLogContent.ToString());
                        return;
                    }

                    // All list and tab changes run on the window's dispatcher thread through a
                    // synchronous Invoke.
                    this.Dispatcher.Invoke(() =>
                    {
                        // The selection handler is detached while the list is torn down and
                        // rebuilt, so clearing SelectedItem and ItemsSource does not trigger
                        // SelectSingleChatCore; it is attached again only after the new source is
                        // bound.
                        this.chatListBox.SelectionChanged -= chatListBox_SelectionChanged;
                        this.ClearAllTab();
                        this.ReleaseDataSource();
                        // Resetting the current record lets the first selection after a reload
                        // build tabs, since SelectSingleChatCore returns early when the selected
                        // record equals it.
                        this.CurrentUserChatRecord = null;
                        this.chatListBox.SelectedItem = null;
                        this.chatListBox.ItemsSource = null;

                        //加载
                        foreach (var item in tempList)
                        {
                            // The visitor id becomes the record's ToUserId and dictionary key, and
                            // the staff id its FromUserId, because CreateOrGetChatRecord takes its
                            // arguments in from-then-to order.
                            string fromUserId = item.UserId;
                            string toUserId = item.StaffId;
                            if (!string.IsNullOrEmpty(fromUserId) && !string.IsNullOrEmpty(toUserId))
                            {
                                // _currentUserChatList is not cleared on reload, so a visitor seen
                                // in an earlier query gets its earlier record back with ApplyId
                                // and ProductCode overwritten.
                                UserChatRecord userChatRecord = this.CreateOrGetChatRecord(toUserId, fromUserId, item.ApplyId);
                                userChatRecord.ProductCode = item.ProductCode;
                            }
                        }

                        // Binds DataSource even when nothing was added; the final handler then
                        // swaps in the empty placeholder.
                        this.chatListBox.ItemsSource = DataSource;
                        this.chatListBox.SelectionChanged += chatListBox_SelectionChanged;
                    });
                })
                .Error((response) =>
                {
                    // Logs the exception text, when present, followed by the raw response content.
                    sbLogContent.Append("error.");
                    StringBuilder sbMsgContent = new StringBuilder();
                    Exception ex = response.ErrorException;
                    if (ex != null)
                    {
                        sbMsgContent.AppendLine(ex.ToString());
                    }
                    sbMsgContent.Append(response.Content);
                    LogHelper.ExceptionLog("Chat", sbLogContent.ToString(), sbMsgContent.ToString());

                    this.Dispatcher.Invoke(() =>
                    {
                        // Shows the placeholder if the list is empty and selects the first item
                        // before the error dialog appears.
                        this.CheckNoRecordItem();
                        string msgContent = null;
                        // Uses the general error text when the helper can parse one from the
                        // response, otherwise the connection-error resource.
                        if (!ResponseErrorHelper.TryAnalysisGeneralError<SimpleResponse>(response, out msgContent, this.TryFindResource("GetRecentRecord") as string))
                        {
                            msgContent = this.TryFindResource("GetRecentRecordConnectError") as string;
                        }
                        ScpMessageBox.Show(msgContent, MessageBoxImage.Error);
                    });
                })
                .SetFinallyHandler(() =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // Passes false so the final step only shows the placeholder for an empty
                        // list and does not change the selection.
                        this.CheckNoRecordItem(false);
                    });
                })
                .Execute();
        }

        /// <summary>
        /// 释放数据源
        /// </summary>
        private void ReleaseDataSource()
        {
            //找到数据源
            var sourceList = this.DataSource;
            // An empty source needs no unhooking or clearing.
            if (sourceList == null || sourceList.Count == 0)
            {
                return;
            }
            //解除事件绑定
            foreach (var item in sourceList)
            {
                item.MouseLeftButtonDown -= BoxItem_PreviewMouseLeftButtonDown;
            }
            //释放数据
            sourceList.Clear();
        }

        /// <summary>
        /// 移除重复
        /// </summary>
        /// <param name="list"></param>
        /// <param name="record"></param>
        private void RemoveDuplicateRecord(List<ImOperationRecord> list, ImOperationRecord record)
        {
            //找到具有相同访客id的记录
            ImOperationRecord existRecord = list.FirstOrDefault(p => p.UserId == record.UserId);
            // A visitor not yet in the list is kept as is.
            if (existRecord == null)
            {
                //没有过。保留
                list.Add(record);
                return;
            }
            //如果有。删除时间较早的
            DateTime existTime;
            DateTime incomeTime;
            // The incoming record replaces the stored one only if both ApplyDate values parse and
            // the incoming time is strictly later; for example 09:00 stored and 11:00 incoming on
            // the same day swaps them, while equal times or an unparsable date keep the stored
            // record.
            if (DateTime.TryParse(existRecord.ApplyDate, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out existTime) 
                && DateTime.TryParse(record.ApplyDate, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out incomeTime))
            {
                if (incomeTime > existTime)
                {
                    list.Remove(existRecord);
                    // The replacement is appended, so it moves to the end of the list instead of
                    // keeping the old position.
                    list.Add(record);
                }
            }
        }

        /// <summary>
        /// 检查是否还有数据
        /// </summary>
        private void CheckNoRecordItem(bool needSelectFirst = true)
        {
            //没有数 量,显示空
            if (this.DataSource.Count == 0)
            {
                // When DataSource is empty the placeholder list is bound; otherwise ItemsSource is
                // left as it is.
                this.chatListBox.ItemsSource = this.EmptyDataSource;
            }
            //选中第一项
            if (needSelectFirst)
            {
                // Index 0 may be the placeholder item; the selection handler ignores it because
                // its content is not a PastUserRecordControl.
                this.chatListBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 创建或者更新聊天标签
        /// </summary>
        /// <param name="fromUserId"></param>
        /// <param name="toUserId"></param>
        /// <param name="applyId"></param>
        /// <param name="needChangeApplyId">是否需要改变applyid。比如接收文本历史留言就不需要,因为applyid为0.应该用最旧的</param>
        /// <returns>标签</returns>
        private UserChatRecord CreateOrGetChatRecord(string fromUserId, string toUserId, string applyId, bool needChangeApplyId = true)
        {
            UserChatRecord record = null;
            // Keyed by visitor id, so an existing record is returned and the newly constructed one
            // is discarded.
            record = this._currentUserChatList.GetOrAdd(toUserId, new UserChatRecord(fromUserId, toUserId));

            if (needChangeApplyId)
            {
                // Every call in this window uses the default, so ApplyId is always overwritten
                // with the latest value.
                record.ApplyId = applyId;
            }
            // Records in the non-exclusive window are marked as virtual accounts; the record is
            // then added to the list as an unselected item.
            record.IsVirtualAccount = !this._isExclusive;

            //加入
            CreateChatListItem(record, false);
            return record;
        }

        /// <summary>
        /// 创建聊天标签项
        /// </summary>
        /// <param name="record"></param>
        /// <param name="isSelect">是否选中</param>
        public void CreateChatListItem(UserChatRecord record, bool isSelect)
        {
            if (record == null)
            {
                // A null record is rejected before any list change.
                throw new ArgumentNullException("record");
            }

            //未提供方id
            string toUserId = record.ToUserId;
            if (string.IsNullOrEmpty(toUserId))
            {
                // A record without a receiver id shows the DataError message and adds no item.
                ScpMessageBox.Show(this.TryFindResource("DataError") as string, MessageBoxImage.Error);
                return;
            }

            var dataSource = this.DataSource;
            // GetOrAdd returns the stored instance when the visitor already exists, so the item
            // always wraps the record held in the dictionary.
            record = this._currentUserChatList.GetOrAdd(toUserId, record);
            var boxItem = this.AddUserRecordControl(record);
            boxItem.IsSelected = isSelect;
            // Each call appends a new item without looking for one already shown for the same
            // visitor.
            dataSource.Add(boxItem);
        }

        /// <summary>
        /// 添加用户
        /// </summary>
        /// <param name="record"></param>
        private ListBoxItem AddUserRecordControl(UserChatRecord record)
        {
            ListBoxItem boxItem = new ListBoxItem { FocusVisualStyle = null };
            // The handler reads chatListBox.SelectedItem rather than the sender, and on a preview
            // event that is the item selected before the click takes effect.
            boxItem.PreviewMouseLeftButtonDown += BoxItem_PreviewMouseLeftButtonDown;

            //获取用户信息
            string toUserId = record.ToUserId;
            UserInfo userInfo = null;
            // User info is fetched only for records that have none yet; a failed fetch stores an
            // empty UserInfo, so later loads do not retry.
            if (record.ReceiverInfo == null)
            {
                // The fetch blocks until the request finishes, so building a list of N new
                // visitors makes N requests one after another on the dispatcher thread.
                if (this.TryGetUserInfo(toUserId, out userInfo))
                {
                    record.ReceiverInfo = userInfo;
                }
                else
                {
                    record.ReceiverInfo = new UserInfo();
                }
            }

            PastUserRecordControl userControl = new PastUserRecordControl(record);
            boxItem.Content = userControl;
            return boxItem;
        }

        /// <summary>
        /// 选中单个标签
        /// </summary>
        private void BoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 如果获取失败
            ListBoxItem selectBoxItem = this.chatListBox.SelectedItem as ListBoxItem;
            if (selectBoxItem == null)
            {
                return;
            }

            PastUserRecordControl userControl = selectBoxItem.Content as PastUserRecordControl;
            if (userControl == null)
            {
                return;
            }
            this.SelectSingleChatCore(userControl);
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private bool TryGetUserInfo(string userId, out UserInfo info)
        {
            UserInfo resultInfo = null;
            bool isSuccess = false;

            // The handlers write into these captured locals, which are read right after
            // ExecuteSynch returns, each request having a 3000 timeout and the shared spinner.
            new AsyncRequestExecuter<UserInfo>()
                .UseSpinner(this.GlobalSpinner)
                .SetRequestTimeOut(3000)
                .ConfigureRequest(this.UserSrv.GetUserInfo(this.CurrentUserSession.AccessToken, userId, null))
                .UseResponseHander((res) =>
                {
                    // 如果获取结果为Null
                    if (res == null)
                    {
                        LogHelper.ExceptionLog("Chat", userId + " get past user info fail, response is empty.", new StackTrace().ToString());
                        return;
                    }
                    // Only a non-null response counts as success; null and error responses return
                    // false with a null info.
                    resultInfo = res;
                    isSuccess = true;
                })
                .Error((response) =>
                {
                    Exception ex = response.ErrorException;
                    StringBuilder sbMsgContent = new StringBuilder();
                    if (ex != null)
                    {
                        sbMsgContent.AppendLine(ex.ToString());
                    }
                    sbMsgContent.Append(response.Content);
                    string content;
                    // Uses the helper's parsed error text when available, otherwise a generic
                    // message naming the user id.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError<UserInfo>(response, out content, userId + " get past user info"))
                    {
                        content = userId + " get past user info error.";
                    }
                    LogHelper.ExceptionLog("Chat", content, sbMsgContent.ToString());
                })
                .ExecuteSynch(true);

            info = resultInfo;
            return isSuccess;
        }

        /// <summary>
        /// 删除某个聊天
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScMenu_Click(object sender, RoutedEventArgs e)
        {
            //获取控件
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }
            // 获取数据
            ListBoxItem cureent = menuItem.Tag as ListBoxItem;
            if (cureent == null)
            {
                return;
            }

            // The menu's Tag carries the list item it was opened for; its control supplies the
            // record and visitor id to remove.
            UserChatRecord record = (cureent.Content as PastUserRecordControl).ToUserRecord;
            string userId = record.ToUserId;

            // 如果点击取消
            if (ScpMessageBox.Show(this.TryFindResource("CloseChatWarning") as string,
               this.TryFindResource("wraning") as string, ScpMessageButtonType.OKCancel, MessageBoxImage.Information, null, true) != MessageBoxResult.OK)
            {
                return;
            }

            // 执行关闭
            this._currentUserChatList.TryRemove(userId, out record);
            record.Dispose();

            // The item is removed from the full source; the search is then reapplied, which also
            // stops any pending search timer.
            this.DataSource.Remove(cureent);
            // Reapplies the current search text so the shown list no longer holds the removed item.
            this.SearchTimer_Tick(this, EventArgs.Empty);

            // Shows the placeholder if this was the last visitor and selects the first remaining
            // item.
            this.CheckNoRecordItem();
        }

        /// <summary>
        /// 单个历史发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chatListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 如果获取失败
            ListBoxItem selectBoxItem = this.chatListBox.SelectedItem as ListBoxItem;
            // A null or non-record selection, such as the placeholder, does nothing.
            if (selectBoxItem == null)
            {
                return;
            }

            PastUserRecordControl userControl = selectBoxItem.Content as PastUserRecordControl;
            if (userControl == null)
            {
                return;
            }
            this.SelectSingleChatCore(userControl);
        }

        /// <summary>
        /// 选择单个聊天
        /// </summary>
        /// <param name="userControl"></param>
        private void SelectSingleChatCore(PastUserRecordControl userControl)
        {
            UserChatRecord userChatRecord = userControl.ToUserRecord;
            // Selecting the record already shown leaves the existing tabs untouched.
            if (this.CurrentUserChatRecord == userChatRecord)
            {
                return;
            }

            // 获取当前选中的tab
            this.tabManager.TryGetSelectTabKey(out this._selectedKey);
            // 移除历史tab
            this.ClearAllTab();

            // 显示详细信息
            this.ShowIntroduction(userChatRecord);
            // 显示交流历史
            this.ShowHistory(userChatRecord);

            // 切换选中选项。如果找不到就默认显示介绍。
            if (string.IsNullOrWhiteSpace(this._selectedKey))
            {
                // Introduction is the fallback when no tab key was selected before.
                this.tabManager.SelectTabByKey("Introduction");
            }
            else
            {
                this.tabManager.SelectTabByKey(this._selectedKey);
            }
            this.CurrentUserChatRecord = userChatRecord;
        }

        /// <summary>
        /// 清除所有的选项卡
        /// </summary>
        private void ClearAllTab()
        {
            // Clearing the cache with the tabs makes the next ShowIntroduction and ShowHistory
            // build new controls bound to the newly selected record.
            this.tabManager.RemoveAllTab(true);
            this._cacheControl.Clear();
        }

        /// <summary>
        /// 显示介绍
        /// </summary>
        private void ShowIntroduction(UserChatRecord userChatRecord)
        {
            string uiName = "Introduction";
            // The tab key doubles as the cache key; a cached control is reused only while the
            // cache has not been cleared.
            if (!this.tabManager.IsExist(uiName))
            {
                ISupportTabContent infoControl;
                if (!_cacheControl.TryGetValue(uiName, out infoControl))
                {
                    infoControl = new CustomerInfoPanel(userChatRecord);
                    _cacheControl.TryAdd(uiName, infoControl);
                }
                this.tabManager.AddTabItem("CustomerInfo", uiName, infoControl, false);
            }
        }

        /// <summary>
        /// 历史记录
        /// </summary>
        private void ShowHistory(UserChatRecord userChatRecord)
        {
            string uiName = "History";
            if (!this.tabManager.IsExist(uiName))
            {
                ISupportTabContent infoControl;
                if (!_cacheControl.TryGetValue(uiName, out infoControl))
                {
                    // The History tab is bound to the record passed in, which is the newly
                    // selected visitor.
                    infoControl = new ChatHistoryControl(userChatRecord);
                    _cacheControl.TryAdd(uiName, infoControl);
                }
                this.tabManager.AddTabItem("History", uiName, infoControl, false);
            }
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text change restarts the 300 ms wait, so filtering runs only once typing
            // pauses.
            this.StartSearchTimer();
        }

        /// <summary>
        /// 搜索计时器
        /// </summary>
        DispatcherTimer _searchTimer;
        /// <summary>
        /// 启动搜索计时器
        /// </summary>
        private void StartSearchTimer()
        {
            // 重置timer
            if (_searchTimer == null)
            {
                //加载
                _searchTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(300), DispatcherPriority.Background, SearchTimer_Tick, this.Dispatcher);
            }
            else
            {
                //重新开始
                _searchTimer.Interval = TimeSpan.FromMilliseconds(300);
            }
            // Start also covers a newly built timer; a running timer is pushed back by the
            // Interval reset, so bursts of typing yield a single tick.
            _searchTimer.Start();
        }

        /// <summary>
        /// 搜索计时器事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchTimer_Tick(object sender, EventArgs e)
        {
            // Runs both from the timer and directly after a removal, always filtering from the
            // full DataSource.
            string searchText = this.txtSearch.Text;
            var dataSource = this.DataSource;
            //如果搜索词为空
            if (string.IsNullOrWhiteSpace(searchText))
            {
                //直接恢复记录即可。
                this.ResetSearch();
            }
            else
            {
                var searchDataSource = new List<ListBoxItem>();
                searchDataSource.Clear();

                //遍历整个集合
                foreach (ListBoxItem boxItem in dataSource)
                {
                    //过滤
                    string searchContentText = (boxItem.Content as PastUserRecordControl).SearchContent;
                    // string.Contains is an ordinal, case-sensitive match, so "ab" matches "xaby"
                    // but not "XAB"; items with blank search content never match.
                    if (!string.IsNullOrWhiteSpace(searchContentText) && searchContentText.Contains(searchText))
                    {
                        searchDataSource.Add(boxItem);
                    }
                }

                //输出
                if (searchDataSource.Count == 0)
                {
                    // With no matches the one-item NoFoundRecord list is bound instead of an empty
                    // list.
                    searchDataSource = NoFoundDataSource;
                }
                // The filtered list is a new collection, so DataSource itself is never reduced by
                // a search.
                this.chatListBox.ItemsSource = searchDataSource;
            }
            //关闭计时器
            StopSearchTimer();
        }


        /// <summary>
        /// 恢复搜索效果
        /// </summary>
        private void ResetSearch()
        {
            ICollection<ListBoxItem> resultDataSource = this.DataSource;
            if (resultDataSource.Count == 0)
            {
                // With no records the full view falls back to the NoRecord placeholder.
                resultDataSource = this.EmptyDataSource;
            }
            this.chatListBox.ItemsSource = resultDataSource;
        }

        /// <summary>
        /// 关闭计数器
        /// </summary>
        private void StopSearchTimer()
        {
            DispatcherTimer timer = _searchTimer;
            if (timer == null)
            {
                return;
            }
            // The field is cleared and the handler detached, so the next keystroke builds a fresh
            // timer; because each tick ends here, the timer fires at most once per burst.
            _searchTimer = null;
            timer.Tick -= SearchTimer_Tick;
            timer.Stop();
        }

        private void imgIssue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //检查条件
            UserChatRecord userRecord = this.CurrentUserChatRecord;
            // Without a selected visitor there is no record to attach an issue to.
            if (userRecord == null)
            {
                return;
            }

            //查询日期
            DateTime queryRecoardTime = default(DateTime);
            // With no date chosen this passes default(DateTime), unlike GetHoldCustomer, which
            // falls back to the local current day.
            DateTime? selectTime = this.dpkrRecordDate.SelectedDate;
            if (selectTime != null)
            {
                queryRecoardTime = selectTime.Value;
            }
            // Opens a non-modal window with the selected record, this window and the query date;
            // the list stays usable while it is open.
            AddIssueWindow addIssueWindow = new AddIssueWindow(userRecord, this, queryRecoardTime);
            addIssueWindow.Show();
        }
    }
}
