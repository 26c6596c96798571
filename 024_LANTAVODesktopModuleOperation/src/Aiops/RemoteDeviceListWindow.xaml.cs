/*
 * Shows a searchable list of device-to-user mappings in two side-by-side grids. It fetches the
 * rows asynchronously for the session's eid and service code, then checks every listed user's chat
 * presence in one batch request. GetDeviceUserData runs the request, and BatchSetOpenfireStatus
 * stamps stripe flags and status text on the returned mappings. A finally step then binds that
 * same list to both grids. Vertical scrolling of the two grids is mirrored through their inner
 * ScrollViewers, which are found lazily, and the right grid's width and margin follow its scroll
 * bar. Localized online/offline text is cached in two fields and rebuilt when the application
 * language changes.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.AioItms;
using LANTAVO.Desktop.RestfulService.AioItms.Implement;
using LANTAVO.Desktop.RestfulService.UserV2.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Module.Operation.Aiops
{
    /// <summary>
    /// RemoteDeviceListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteDeviceListWindow : WindowBase
    {
        public RemoteDeviceListWindow()
        {
            this.InitializeComponent();
            // Drops the LanguageChanged subscription made in WindowBase_Loaded, so the
            // application-wide event stops calling into a closed window.
            this.Closed += (s, a) => ApplicationContext.Current.LanguageChanged -= ApplicationContext_LanguageChanged;
        }

        /// <summary>
        /// Subscribes to LanguageChanged once per window; the handler is removed when the window closes.
        /// </summary>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            this.SubTitle = string.Empty;

            InitData();

            // Removing before adding keeps exactly one subscription even if Loaded fires more than
            // once.
            ApplicationContext.Current.LanguageChanged -= ApplicationContext_LanguageChanged;
            ApplicationContext.Current.LanguageChanged += ApplicationContext_LanguageChanged;
        }

        private void ApplicationContext_LanguageChanged(object ss, EventArgs ee)
        {
                // Nothing is bound until the first fetch finishes, so a language switch before
                // that has no rows to relabel.
                var dgUsers = dgDeviceUser.ItemsSource;

                if (null == dgUsers)
                {
                    return;
                }

                //同步刷新在线文案
                this.Dispatcher.Invoke(new Action(() =>
                {
                    InitOnlineOfflineString();
                }));

                // Display names are recomputed from each row's stored OpenfireStatus using the
                // freshly reloaded strings. Rows without a user id never got a status and are left
                // alone.
                foreach (object dgUser in dgUsers)
                {
                    var duser = dgUser as UserAiopsDeviceMapping;
                    if (null != duser && !string.IsNullOrWhiteSpace(duser.UserId))
                    {
                        duser.OpenfireStatusDisplayName = GetStatusDescription(duser.OpenfireStatus);
                    }
                }
        }

        private void InitData()
        {
            GetDeviceUserData();

            // Reading both properties triggers their lazy visual-tree lookup and caches the
            // ScrollViewers. If the grids' templates are not applied yet, the lookup yields null
            // and is retried on the next access.
            var lsv = LeftScrollViewer;
            var rsv = RightScrollViewer;
        }

        /// <summary>
        /// 获取设备-用户列表
        /// </summary>
        private void GetDeviceUserData(string searchText = "")
        {
            var userSession = UserSession.Current;
            var eid = userSession.Eid;
            var serviceCode = userSession.ServiceCode;
            // The cached strings are refreshed before each fetch, so status text computed from
            // this response uses the current language.
            InitOnlineOfflineString();

            // Captured by the handlers below and null unless a successful response arrives. After
            // a null or failed response the finally step therefore binds null and both grids show
            // no rows.
            IList<UserAiopsDeviceMapping> resultList = null;
            // The log message collects the request parameters and then one outcome suffix, e.g.
            // "GetDeviceUserData eid:E1 serviceCode:S1 searchText:abc result list is empty or
            // count is zero."
            var sbContent = new StringBuilder("GetDeviceUserData eid:");
            sbContent.Append(eid);
            sbContent.Append(" serviceCode:");
            sbContent.Append(serviceCode);
            sbContent.Append(" searchText:");
            sbContent.Append(searchText);
            // The same service call is given both as the first request and as the retry factory
            // with a count of 3. The factory lambda reads ApplicationContext.Current.Token each
            // time it is invoked.
            new AsyncRequestExecuter<ResponseBaseV2<IList<UserAiopsDeviceMapping>>>()
                .UseSpinnerControl(spinnerControl)
                .SetRetryHandler(3,
                    () => AioItmsSrv.GetDeviceScpUserMappingList(eid, serviceCode, searchText, ApplicationContext.Current.Token))
                .ConfigureRequest(AioItmsSrv.GetDeviceScpUserMappingList(eid, serviceCode, searchText, ApplicationContext.Current.Token))
                .UseResponseHander((res) =>
                {
                    if (null == res)
                    {
                        sbContent.Append(" fail, response is empty.");
                        LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), new StackTrace().ToString());
                        return;
                    }

                    var resCode = res.Code;
                    string errMsg;
                    // A response reporting failure is logged with its code and error message, and
                    // resultList stays null.
                    if (!res.CheckSuccessGetErrMsg(out errMsg))
                    {
                        sbContent.Append(" fail, code is ");
                        sbContent.Append(resCode);
                        LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), errMsg);
                        return;
                    }

                    // An empty but non-null list is still assigned here, so the grids are bound to
                    // an empty list rather than null.
                    resultList = res.Data;

                    if (null == resultList || resultList.Count <= 0)
                    {
                        sbContent.Append(" result list is empty or count is zero.");
                        LogHelper.OperationLog(LOG_NAME, sbContent.ToString());
                        return;
                    }

                    // Presence is resolved before the finally step binds the list, so rows appear
                    // already carrying status text and stripe flags.
                    BatchSetOpenfireStatus(resultList);

                }).Error((response) =>
                {
                    // Transport-level errors log the exception text, when present, followed by the
                    // raw response content.
                    StringBuilder content = new StringBuilder();
                    var exception = response.ErrorException;
                    if (exception != null)
                    {
                        content.AppendLine(exception.ToString());
                    }
                    content.Append(response.Content);

                    sbContent.Append(" error.");
                    LogHelper.ExceptionLog(LOG_NAME, sbContent.ToString(), content.ToString());

                }).SetFinallyHandler(() =>
                {
                    // Binding is marshalled to the UI thread. Both grids share one list instance,
                    // so their rows line up index for index for the scroll mirroring.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.dgDeviceUser.ItemsSource = resultList;
                        this.dgDeviceUserOperate.ItemsSource = resultList;
                        //UI线程更新完
                        this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Queued at Background priority so it runs after the new rows are
                                // laid out, when ComputedVerticalScrollBarVisibility reflects the
                                // new row count.
                                this.SetDgDeviceUserOperateMargin();
                            }), DispatcherPriority.Background);
                    }));
                }).Execute();
        }

        /// <summary>
        /// 初始化OpenFire的"在线"、"离线"状态文案
        /// </summary>
        private void InitOnlineOfflineString()
        {
            // TryFindResource returns null for a missing key, and the as-cast yields null for a
            // non-string resource, so either cache field can end up null.
            this._onlineStringCache = this.TryFindResource("OpenfireOnlineStatus") as string;
            this._offlineStringCache = this.TryFindResource("OpenfireOfflineStatus") as string;
        }

        /// <summary>
        /// 批量设置OpenFire的在线状态
        /// </summary>
        /// <param name="uadmList"></param>
        private void BatchSetOpenfireStatus(IList<UserAiopsDeviceMapping> uadmList)
        {
            int uadmListCount;
            if (null == uadmList || (uadmListCount = uadmList.Count) <= 0)
            {
                return;
            }

            //检测用户列表
            var chatUserCheckInfoList = new List<Dictionary<string, string>>(uadmListCount);
            //对应的设备用户映射列表
            var rightUadmList = new List<UserAiopsDeviceMapping>(uadmListCount);

            // IsOdd is assigned over every row, including rows without a user id, so stripes
            // alternate by position: indices 0, 2 and 4 get true.
            int oddCount = 0;
            foreach (var it in uadmList)
            {
                it.IsOdd = (oddCount % 2 == 0);
                oddCount++;
               
                var userId = it.UserId;
                // Rows with a blank user id get no presence lookup and keep their existing status.
                if (string.IsNullOrWhiteSpace(userId))
                {
                    continue;
                }
                rightUadmList.Add(it);

                // Each request entry pairs the user id with the machine name under "resourceKey".
                var userCheckInfoDict = new Dictionary<string, string>(2);
                userCheckInfoDict.Add("userId", userId);
                userCheckInfoDict.Add("resourceKey", it.MachineName);
                chatUserCheckInfoList.Add(userCheckInfoDict);
            }

            if (chatUserCheckInfoList.Count <= 0)
            {
                return;
            }

            //批量检测
            IDictionary<string, string> statusDict;
            // If the batch check fails, no row gets a status, but the stripe flags set above
            // remain.
            if (!UserChatStatusSrv.TryBatchCheckChatUserIsOnline(chatUserCheckInfoList, out statusDict))
            {
                return;
            }

            //设置状态
            foreach(var uadm in rightUadmList)
            {
                // Results are keyed as userId_machineName, e.g. user "u1" on "PC01" is looked up
                // as "u1_PC01". An absent key falls back to "Unavailable".
                var userCheckInfo = string.Join("_", uadm.UserId, uadm.MachineName);
                string openfireStatus;
                if (!statusDict.TryGetValue(userCheckInfo, out openfireStatus))
                {
                    openfireStatus = "Unavailable";
                }
                uadm.OpenfireStatus = openfireStatus;
                uadm.OpenfireStatusDisplayName = GetStatusDescription(openfireStatus);
            }
        }

        /// <summary>
        /// 根据Openfire状态值返回"在线"或"离线"文字
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private string GetStatusDescription(string status)
        {
            // A blank status maps to the online text. Any other value, including the "Unavailable"
            // fallback, maps to the offline text.
            if (string.IsNullOrWhiteSpace(status))
            {
                return this._onlineStringCache;
            }
            return this._offlineStringCache;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // The button and the Enter key both re-run the full fetch with the box text as filter,
            // replacing the items of both grids.
            GetDeviceUserData(this.txtSearch.Text);
        }

        private void txtSearch_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    GetDeviceUserData(this.txtSearch.Text);
                    break;
            }
        }

        private void btnRemoteConnect_Click(object sender, RoutedEventArgs e)
        {
            // Reads the selection from the operate grid; with no row selected the click does
            // nothing.
            var uadm = this.dgDeviceUserOperate.SelectedItem as UserAiopsDeviceMapping;
            if (null == uadm)
            {
                return;
            }
            RemoteConnectWindowHelper.ShowRemoteConntectMasterWindow(this, uadm);
        }

        #region 滚动条同步

        private void dgDeviceUser_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Ignoring zero-change events stops the two handlers echoing forever. Mirroring moves
            // the other grid to the same offset, and its handler then sets this one to where it
            // already is, which produces no further vertical change.
            if (e.VerticalChange == 0)
            {
                return;
            }

            ScrollSyncCore(LeftScrollViewer, RightScrollViewer, e.VerticalOffset);
        }

        private object _locker = new object();

        private void ScrollSyncCore(ScrollViewer sourceScrollViewer, ScrollViewer targetScrollViewer, double value)
        {
            // Either viewer can still be null if its grid's template has not produced one, and
            // then no scrolling is mirrored.
            if (null == sourceScrollViewer || null == targetScrollViewer)
            {
                return;
            }
            lock (_locker)
            {
                targetScrollViewer.ScrollToVerticalOffset(value);
                sourceScrollViewer.ScrollToVerticalOffset(value);
            }
        }

        private ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null)
            {
                return null;
            }

            ScrollViewer result = null;

            // Depth-first search: each child is tested and, if it is not a ScrollViewer, searched
            // recursively. The loop stops at the first ScrollViewer found, and null comes back if
            // the tree has none yet.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element) && result == null; i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
                {
                    result = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
                }
                else
                {
                    result = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
                }
            }

            return result;
        }
        private void dgDeviceUserOperate_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalChange == 0)
            {
                return;
            }

            this.ScrollSyncCore(RightScrollViewer, LeftScrollViewer, e.VerticalOffset);
        }

        private ScrollViewer _leftScrollViewer;
        /// <summary>
        /// Resolved on first access and cached. A null result is not cached, so the lookup repeats
        /// until the grid's template holds a ScrollViewer.
        /// </summary>
        private ScrollViewer LeftScrollViewer
        {
            get
            {
                if (null == this._leftScrollViewer)
                {
                    this._leftScrollViewer = GetScrollViewer(this.dgDeviceUser);
                }
                return this._leftScrollViewer;
            }
        }

        private ScrollViewer _rightScrollViewer;
        private ScrollViewer RightScrollViewer
        {
            get
            {
                if (null == this._rightScrollViewer)
                {
                    this._rightScrollViewer = GetScrollViewer(this.dgDeviceUserOperate);
                }
                return this._rightScrollViewer;
            }
        }

        private void dgDeviceUserOperate_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizing can show or hide the scroll bar, so the width and margin are reapplied.
            this.SetDgDeviceUserOperateMargin();
        }

        /// <summary>
        /// With the scroll bar visible, the grid widens from 80 to 92 and its left margin drops
        /// from 20 to 10, with a -12 right margin letting it extend past its slot. With the bar
        /// hidden, the 80-wide layout with a left margin of 20 is restored.
        /// </summary>
        private void SetDgDeviceUserOperateMargin()
        {
            //垂直滚动条可见
            if (Visibility.Visible == this.RightScrollViewer.ComputedVerticalScrollBarVisibility)
            {
                this.dgDeviceUserOperate.Margin = new Thickness(10, 0, -12, 0);
                this.dgDeviceUserOperate.Width = 92;
            }
            else
            {
                this.dgDeviceUserOperate.Margin = new Thickness(20, 0, 0, 0);
                this.dgDeviceUserOperate.Width = 80;
            }
        }

        #endregion

        private IAioItmsService _aioItmsSrv;
        /// <summary>
        /// Service instances are created on first use and reused for the window's lifetime.
        /// </summary>
        private IAioItmsService AioItmsSrv
        {
            get
            {
                return this._aioItmsSrv
                    ?? (this._aioItmsSrv = new AioItmsService());
            }
        }

        private IUserChatStatusService _userChatStatusSrv;
        private IUserChatStatusService UserChatStatusSrv
        {
            get
            {
                if (null == this._userChatStatusSrv)
                {
                    this._userChatStatusSrv = new UserChatStatusService();
                }
                return this._userChatStatusSrv;
            }
        }

        private const string LOG_NAME = "RemoteDeviceListWindow";

        /// <summary>
        /// Filled by InitOnlineOfflineString and read by GetStatusDescription; null until the first
        /// fetch or language change.
        /// </summary>
        private string _onlineStringCache;
        private string _offlineStringCache;
    }
}
