/*
 * Drives a WPF remote-desktop panel with two layouts chosen by IsServer. The server layout fetches
 * and lists local VNC IDs with their password. The client layout takes a remote ID and password
 * and connects. Both layouts go through one IRemoteService, cached per user, which is dropped when
 * the parent window or WinVNC closes and is fetched again on next use. Fetching an ID and closing
 * WinVNC run on BackgroundWorkers whose handlers update the combo box and the IsGettingId,
 * IsCanceling and IsClosing flags; those flags make RefreshDisplayControl skip its refresh. The
 * client adds a service-code whitelist and an inner-network check before connecting, and input
 * handlers keep ID boxes to digits and spaces, shown in groups of three.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.IM.Remote;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Remote;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Components.IM
{
	/// <summary>
	/// VNCViewerControl.xaml 的互動邏輯
	/// </summary>
	public partial class VNCViewerControl : UserControl
	{
        #region 常數
        /// <summary>
        /// 最多能取幾個 Remote Id
        /// </summary>
        private const int GETIDCOUNTLIMIT = 5;
        /// <summary>
        /// Used only by GetIdCore's retry check. A failed fetch is retried while the failure count
        /// stays at or below this value, so with 5 there are at most five automatic retries after
        /// the first attempt.
        /// </summary>
        private const int CONNECTCOUNTLIMIT = 5;
        #endregion

        /// <summary>
        /// Consecutive failed ID fetches. The field outlives a single GetIdCore call because each
        /// retry is a new call. It is reset to 0 after a successful fetch or when the limit is hit.
        /// </summary>
        private int _currentRetryGetIdCount;
        /// <summary>
        /// Created lazily by HistoryWindow. btnHistory_Click sets it back to null so the next use
        /// builds a fresh window.
        /// </summary>
        private VNCConnectedHistory _historyWindow;
        /// <summary>
        /// Cached for the current user. ParentWindow_Closed and WinVNCClosedHandler null it so the
        /// next RemoteSrv access fetches the service from RemoteServiceManager again.
        /// </summary>
        private IRemoteService _remoteSrv;
        private IShellConfigService _shellConfigSrv;
        /// <summary>
        /// Shared by every call to CheckZentelixInnerInfo, unlike the per-call workers used for
        /// getting an ID and closing.
        /// </summary>
        private BackgroundWorker _backgroundWorker = new BackgroundWorker();

        #region 相依屬性

		/// <summary>
		/// 是否為 Server 端介面
		/// </summary>
		public static readonly DependencyProperty IsServerProperty =
			DependencyProperty.Register("IsServer", typeof(bool), typeof(VNCViewerControl), new PropertyMetadata(false));

		/// <summary>
		/// 取 Id 是否正在處理中
		/// </summary>
		public static readonly DependencyProperty IsGettingIdProperty =
			DependencyProperty.Register("IsGettingId", typeof(bool), typeof(VNCViewerControl), new PropertyMetadata(false)); 

        /// <summary>
        /// 是否在取消取 Id 中
        /// </summary>
        public static readonly DependencyProperty IsCancelingProperty =
            DependencyProperty.Register("IsCanceling", typeof(bool), typeof(VNCViewerControl), new PropertyMetadata(false));

        /// <summary>
        /// 是否正在關閉 WinVNC ...
        /// </summary>
        public static readonly DependencyProperty IsClosingProperty =
            DependencyProperty.Register("IsClosing", typeof(bool), typeof(VNCViewerControl), new PropertyMetadata(false));

		/// <summary>
		/// 是否為 Server 端介面
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is server; otherwise, <c>false</c>.
		/// </value>
		public bool IsServer
		{
			get { return (bool)this.GetValue(IsServerProperty); }
			set { this.SetValue(IsServerProperty, value); }
		}

		/// <summary>
		/// 是否正在取 VNC Id 中
		/// </summary>
		/// <value><c>true</c> if this instance is getting id; otherwise, <c>false</c>.</value>
		public bool IsGettingId
		{
			get { return (bool)this.GetValue(IsGettingIdProperty); }
			// Private setter: only GetIdCore and its completion handler change this flag, while
			// XAML can still bind to it.
			private set { this.SetValue(IsGettingIdProperty, value); }
		}

        /// <summary>
        /// 取消取 Id 中
        /// </summary>
        public bool IsCanceling
        {
            get { return (bool)this.GetValue(IsCancelingProperty); }
            private set { this.SetValue(IsCancelingProperty, value); }
        }

		/// <summary>
		/// 是否在關閉 WinVNC 中
		/// </summary>
		public bool IsClosing 
        {
            get { return (bool)this.GetValue(IsClosingProperty); }
            private set { this.SetValue(IsClosingProperty, value); }
        }
		#endregion

        /// <summary>
        /// 連線歷史視窗
        /// </summary>
        private VNCConnectedHistory HistoryWindow
        {
            get
            {
                // A closed WPF Window cannot be shown again, which is why btnHistory_Click clears
                // the field after each dialog.
                if (_historyWindow == null)
                {
                    _historyWindow = new VNCConnectedHistory();
                }
                return _historyWindow;
            }
        }

        /// <summary>
        /// 遠端服務
        /// </summary>
        private IRemoteService RemoteSrv
        {
            get
            {
                IRemoteService remote = _remoteSrv;
                if (remote == null)
                {
                    // Looks the service up by the current UserId. The lookup only happens when the
                    // cache is empty, so after a user change the old service stays until one of
                    // the reset points clears the field.
                    _remoteSrv = remote = RemoteServiceManager.GetInstance().GetRemoteService(ApplicationContext.Current.UserId);
                }
                return remote;
            }
        }

        /// <summary>
        /// Shell 設定服務
        /// </summary>
        private IShellConfigService ShellConfigSrv
        {
            get
            {
                IShellConfigService config = _shellConfigSrv;
                if (config == null)
                {
                    // The concrete ShellConfigService is built once and kept, so every later Read
                    // in btnClose_Click goes through the same instance.
                    ShellConfigService newConfig = new ShellConfigService();
                    config = newConfig;
                    _shellConfigSrv = newConfig;
                }
                return config;
            }
        }

		/// <summary>
		/// 正在取 Id/已取 Id 事件
		/// </summary>
		public event EventHandler GettingId;

		/// <summary>
		/// 已取完 Id 事件
		/// </summary>
		public event EventHandler GotId;

		#region 建構函式
		/// <summary>
		/// Initializes a new instance of the <see cref="VNCViewerControl"/> class.
		/// </summary>
		public VNCViewerControl()
		{
			InitializeComponent();
		}
		#endregion

		#region 方法處理
        /// <summary>
        /// Handles the Loaded event of the VNCViewerControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void VNCViewerControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example when the control is re-parented.
            // Removing the Closed handler before adding it keeps exactly one subscription per
            // window.
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                win.Closed -= ParentWindow_Closed;
                win.Closed += ParentWindow_Closed;
            }

            this.RefreshDisplayControl();
            this.RefreshViewer();
            // These calls run in this order on every load. Each returns early when its layout
            // (server or client) or the login state does not apply.
            this.SetWinVNCClosedEvent();
        }

        /// <summary>
        /// 重新檢視顯示介面上的控件。
        /// </summary>
        private void RefreshDisplayControl()
        {
            if (!IsServer)
                return;

            // The list is not rebuilt while closing or fetching. Doing so would wipe the status
            // text the workers put into cmbId and the item a fetch is about to add.
            if (IsClosing)
                return;

            if (IsGettingId)
                return;

            if (!ApplicationContext.Current.IsLogin)
                return;

            ItemCollection items = this.cmbId.Items;
            items.Clear();
            IRemoteService remote = this.RemoteSrv;
            IList<string> vncIds = remote.VNCIds;
            if (vncIds != null && vncIds.Count > 0)
            {
                foreach (string id in vncIds)
                {
                    // IDs are stored in their grouped form, for example "123 456 789". The
                    // SelectedItem assignment below must format LocalId the same way to find a
                    // matching item.
                    items.Add(AddIdBlank(id));
                }
                cmbId.SelectedItem = AddIdBlank(remote.LocalId);
                txtPwd.Text = remote.LocalPassword;
            }
        }

        /// <summary>
        /// 重新檢視顯示介面上的控件。
        /// </summary>
        private void RefreshViewer()
        {
            // Client layout only. The whitelist and inner-network check apply to matching e-mail
            // users outside the scp_session_zentelix session.
            if (IsServer)
                return;

            if (!ApplicationContext.Current.IsLogin)
                return;

            // Reading RemoteSrv here also makes sure the service is created before the checks
            // below use it.
            var obj = RemoteSrv.innerZentelixIPList;

            if (UserSession.SessionKey != "scp_session_zentelix"
                 && RegexUtil.IsZentelixEmail(UserSession.Current.UserName))
            {
                //取得可使用的 serviceCode 白名單
                innerZentelixInfoServiceCodeList = RestfulService.InnerZentelixInfoHelper.GetInnerZentelixServiceCode(ApplicationContext.Current.AccessToken, ApplicationContext.Current.Sid, ApplicationContext.Current.ServiceRegion);
                // The inner-network check only starts when an IP list exists and the service is
                // not already marked inner. CheckZentelixInnerInfo repeats the list test itself.
                if(RemoteSrv.innerZentelixIPList != null && RemoteSrv.innerZentelixIPList.Count > 0 && !RemoteSrv.IsZentelixInner)
                {
                    CheckZentelixInnerInfo();
                }
            }
        }

        /// <summary>
        /// 設定 WinVNC 關閉的事件
        /// </summary>
        internal void SetWinVNCClosedEvent()
        {
            if (!IsServer)
                return;

            if (!ApplicationContext.Current.IsLogin)
                return;

            IRemoteService remote = this.RemoteSrv;
            // A new EventHandler for the same target and method compares equal to the one already
            // stored. Removing it first means repeated calls leave a single subscription instead
            // of stacking duplicates.
            remote.WinVNCClosed = (EventHandler)Delegate.Remove(remote.WinVNCClosed,
                new EventHandler(this.WinVNCClosedHandler));
            remote.WinVNCClosed = (EventHandler)Delegate.Combine(remote.WinVNCClosed,
                new EventHandler(this.WinVNCClosedHandler));
        }

        /// <summary>
        /// 父視窗關閉
        /// </summary>
        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            IRemoteService remote = _remoteSrv;
            if (remote == null) return;

            // The field is cleared before Stop, so anything touching RemoteSrv afterwards gets a
            // fresh service rather than the stopped one.
            _remoteSrv = null;
            remote.Stop();
            remote.WinVNCClosed = (EventHandler)Delegate.Remove(
                remote.WinVNCClosed,
                new EventHandler(this.WinVNCClosedHandler));

            Window win = sender as Window;
            if (win != null)
                win.Closed -= this.ParentWindow_Closed;
        }

        /// <summary>
        /// Handles the WinVNC closed event
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void WinVNCClosedHandler(object sender, EventArgs e)
        {
            // Only the cache is dropped here. The event subscription stays on the old service
            // object.
            _remoteSrv = null;

            // Invoke moves the clearing onto the control's dispatcher, because WinVNCClosed can be
            // raised from whatever thread the remote service uses, and cmbId and txtPwd may only
            // be touched on the UI thread.
            this.Dispatcher.Invoke(new Action(() =>
                {
                	cmbId.Items.Clear();
                	cmbId.Text = txtPwd.Text = string.Empty;
                }));
        }

        #endregion

        #region UI 事件/Services
        /// <summary>
        /// Handles the Click event of the btnGetId buttons
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnGetId_Click(object sender, RoutedEventArgs e)
        {
            this.GetIdCore();
        }

        /// <summary>
        /// 主動取得 ID
        /// </summary>
        private void GetIdCore()
        {
            if (!ApplicationContext.Current.IsLogin)
                return;

            IRemoteService remote = this.RemoteSrv;
            IList<string> ids = remote.VNCIds;
            // The +1 counts the ID about to be fetched. With 4 IDs, 5 > 5 is false and the fetch
            // goes ahead; with 5 IDs, 6 > 5 shows the limit message.
            if (ids != null && (ids.Count + 1) > GETIDCOUNTLIMIT)
            {
                string limitTipPrefix = TryFindResource("VNCGetIdLimit1") as string;
                string limitTipSuffix = TryFindResource("VNCGetIdLimit2") as string;
                ScpMessageBox.Show(
                    limitTipPrefix + GETIDCOUNTLIMIT.ToString() + limitTipSuffix,
                    MessageBoxImage.Asterisk);
                return;
            }
            // Only before the first ID is fetched does the safety dialog decide whether an accept
            // window is shown and file transfer is allowed. Dismissing the dialog without a true
            // result turns both options on.
            if (ids == null || 0.Equals(ids.Count))
            {
                var serverSafeWin = new VNCServerSafeControl();
                if (serverSafeWin.ShowDialog() == true)
                {
                    remote.SetVNCIniOtherInfo(serverSafeWin.isShowAcceptWindow, serverSafeWin.isAgreeTransferFile);
                }
                else
                {
                    remote.SetVNCIniOtherInfo(true, true);
                }
            }

            // GettingId is raised before the worker starts, so listeners see IsGettingId already
            // true. HasIds also treats this state as already having IDs.
            IsGettingId = true;
            if (GettingId != null)
                GettingId(this, EventArgs.Empty);

            using (BackgroundWorker worker = new BackgroundWorker()
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true,
            })
            {
                // Publishing the worker lets btnCancelGetId_Click find it. The DoWork finally
                // block clears it again.
                remote.Worker = worker;

                // The ID shown before the fetch. Every failure path reports it back through
                // progress, so the combo box returns to its previous text instead of keeping the
                // "getting ID" message.
                string oldId = cmbId.Text;

                //變更模式前先設定 Repeater Server
                if ((remote.RepeaterArea == RepeteAreaDef.Chinese && UserSession.Current.ServiceRegion != "TW") //global :TW
                    ||(remote.RepeaterArea == RepeteAreaDef.SouthEastAsia && UserSession.Current.ServiceRegion != "VN") //global :VN
                    || (remote.RepeaterArea == RepeteAreaDef.Malaysia && UserSession.Current.ServiceRegion != "MY") //global :MY
                    || (remote.RepeaterArea == RepeteAreaDef.Thailand && UserSession.Current.ServiceRegion != "TH")//global :TH
                    )
                {
                    if (UserSession.Current.ServiceRegion == "TW")
                    {
                        remote.RepeaterArea = RepeteAreaDef.Chinese;
                    }
                    else if (UserSession.Current.ServiceRegion == "VN")
                    {
                        remote.RepeaterArea = RepeteAreaDef.SouthEastAsia;
                    }
                    else if (UserSession.Current.ServiceRegion == "MY")
                    {
                        remote.RepeaterArea = RepeteAreaDef.Malaysia;
                    }
                    else if (UserSession.Current.ServiceRegion == "TH")
                    {
                        remote.RepeaterArea = RepeteAreaDef.Thailand;
                    }
                }
                else if (UserSession.Current.ServiceRegion == "TW" && remote.RepeaterArea == RepeteAreaDef.Chinese)
                {
                    //解决本土客户更新后产品转移区域的问题，GlobalTW产品是利用产品区域选择远程中继服务器，因此需要获取。
                    //快取記憶體中有客戶資訊
                    var productInfo = ApplicationContext.Current.CustomerBasicInfo.ProductInfo;
                    // For a TW session that already uses the Chinese area, the area is taken from
                    // the cached customer product info instead of being kept as is.
                    int repeaterArea = productInfo.RepeaterArea;
                    remote.RepeaterArea = repeaterArea;
                }

                // Handle background worker event
                worker.DoWork += (ss, ee) =>
                {
                    // IsOldMode is forced to true only for the duration of the fetch. The finally
                    // block puts back whatever value the service had before.
                    bool oldMode = remote.IsOldMode;
                    try
                    {
                        remote.IsOldMode = true; //這裏會進行取ID，故強制使用VNC取ID
                        // ProgressChanged runs on the UI thread and writes UserState into cmbId,
                        // so this text appears in the ID box while the fetch runs.
                        worker.ReportProgress(10, TryFindResource("VNCGettingId") as string);

                        if (worker.CancellationPending && worker.CancellationPending)
                        {
                            throw new OperationCanceledException();
                        }

                        // Cancellation is only checked before Start. A cancel requested after this
                        // point does not raise the OperationCanceledException above.
                        remote.Start();
                    }
                    catch (VNCGetIdFaildException fex)
                    {
                        worker.ReportProgress(100, oldId);

                        // Trace from 0: failures one to five give 1 > 5 through 5 > 5, all false,
                        // so each raises the count and asks for a retry. The sixth failure gives 6
                        // > 5, resets the count and fails with the limit message.
                        if (_currentRetryGetIdCount + 1 > CONNECTCOUNTLIMIT)
                        {
                            string tryLimitTip = TryFindResource("VNCGetIdTryLimit") as string;

                            LogHelper.ExceptionLog("VNCViewerControl", tryLimitTip + _currentRetryGetIdCount.ToString(), fex);

                            _currentRetryGetIdCount = 0;
                            // This exception is thrown from inside a catch block, so the sibling
                            // catch clauses do not see it. It leaves DoWork and arrives in
                            // RunWorkerCompleted as ee.Error.
                            throw new Exception(tryLimitTip);
                        }
                        else
                        {
                            LogHelper.ExceptionLog("VNCViewerControl", TryFindResource("VNCCannotConnectionTryAgain") as string, fex);

                            _currentRetryGetIdCount++;
                            // Failure is signalled through Result rather than an exception, so the
                            // completion handler starts a new GetIdCore instead of showing an
                            // error.
                            ee.Result = "tryagain";
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        worker.ReportProgress(100, oldId);
                        LogHelper.OperationLog("VNCViewerControl", TryFindResource("VNCCancelGetId") as string);
                        // Rethrowing makes ee.Error an OperationCanceledException. The completion
                        // handler then returns early and never selects the latest ID.
                        throw;//#17394 不复原消息，抛出异常，用于防止取消操作后，显示的ID被自动首位ID替换。
                    }
                    catch (Exception ex)
                    {
                        worker.ReportProgress(100, oldId);
                        LogHelper.ExceptionLog("VNCViewerControl", TryFindResource("VNCCannotConnection") as string, ex);
                        throw;
                    }
                    finally
                    {
                        remote.IsOldMode = oldMode;
                        // Runs on every path, so a cancel click after completion finds no worker
                        // and does nothing.
                        remote.Worker = null;
                    }
                };

                worker.ProgressChanged += (ss, ee) =>
                {
                    // A null UserState clears the box rather than showing the text "null".
                    string id = ee.UserState == null ? string.Empty : ee.UserState.ToString();
                    cmbId.Text = id;
                };

                worker.RunWorkerCompleted += (ss, ee) =>
                {
                    // The flags are cleared and GotId is raised on every outcome, including errors
                    // and retries. A retry then raises GettingId again from the new GetIdCore
                    // call.
                    IsGettingId = false;
                    IsCanceling = false;
                    if (GotId != null)
                    {
                        GotId(this, EventArgs.Empty);
                    }

                    Exception error = ee.Error;
                    if (error is OperationCanceledException)
                    {
                        return;
                    }
                    else if (error != null)
                    {
                        ScpMessageBox.Show(Window.GetWindow(this), error.Message, TryFindResource("VNCCannotConnection") as string,
                        ScpMessageButtonType.OK, MessageBoxImage.Warning);
                    }
                    else if (ee.Result != null && ee.Result.Equals("tryagain"))
                    {
                        worker.Dispose();
                        // The retry re-enters GetIdCore, which checks login and the ID-count limit
                        // again and builds a new worker. The retry count kept in the field decides
                        // when this stops.
                        this.GetIdCore();
                    }
                    else
                    {
                        string newId = AddIdBlank(remote.LocalId);
                        // An empty or whitespace LocalId is treated as a failed fetch. Nothing is
                        // added and the retry count is left as it is.
                        if (string.IsNullOrWhiteSpace(newId))
                        {
                            ScpMessageBox.Show(this.TryFindResource("VNCGotIdIncorrect") as string, MessageBoxImage.Asterisk);
                            return;
                        }
                        cmbId.Items.Add(newId); //#17177 添加完後再寫到snapshot(not in UI thread）
                        cmbId.SelectedItem = newId;
                        _currentRetryGetIdCount = 0;
                        txtPwd.Text = remote.LocalPassword;
                    }
                };

                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Handles the Click event of the btnCancelGetId button
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCancelGetId_Click(object sender, RoutedEventArgs e)
        {
            // Reading RemoteSrv creates a service when none is cached, but a new service has no
            // worker, so the method returns at the null check.
            IRemoteService remote = this.RemoteSrv;
            BackgroundWorker worker = remote.Worker;
            if (worker == null) return;

            worker.CancelAsync();
            // IsCanceling stays true until the fetch's completion handler resets it.
            this.IsCanceling = true;
        }

        /// <summary>
        /// Handles the Click event of the btnRepeaterSelect button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnRepeaterSelect_Click(object sender, RoutedEventArgs e)
        {
            var repeaterSelectWindow = new RepeaterSelect();
            bool? dialogResult = repeaterSelectWindow.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                // Only an explicit true dialog result stores the chosen area. GetIdCore may still
                // replace it with the session region's value on the next fetch.
                RemoteSrv.RepeaterArea = repeaterSelectWindow.Repeater;
            }
        }

        /// <summary>
        /// Handles the Click event of the btnClose button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Reads the field directly rather than RemoteSrv, so a close click with no live
            // service does nothing instead of creating one.
            IRemoteService remote = _remoteSrv;
            if (remote == null) return;

            //#17118 關閉前的提示訊息
            string msg;
            // The warning text depends on whether the shell configuration has unattended (nobody)
            // mode set.
            if (ShellConfigSrv.Read().CheckHasVNCNobody())
            {
                //無人值守啟動時的提示文字
                msg = this.TryFindResource("VNCClosingWithNobodyTip") as string;
            }
            else
            {
                msg = this.TryFindResource("VNCClosingTip") as string;
            }            

            if (ScpMessageBox.Show(
                msg, 
                this.TryFindResource("VNCWarning") as string,
                ScpMessageButtonType.OKCancel, MessageBoxImage.Warning, null, true) == MessageBoxResult.OK)
            {
                // IsClosing makes RefreshDisplayControl skip its refresh, so the status text
                // written next is not overwritten while WinVNC shuts down.
                IsClosing = true;
                cmbId.Text = this.TryFindResource("VNCClosingConnection") as string;
                txtPwd.Text = "";

                using (BackgroundWorker worker = new BackgroundWorker()
                {
                    WorkerSupportsCancellation = true,
                    WorkerReportsProgress = true,
                })
                {
                    worker.DoWork += (ss, ee) =>
                    {
                        // CloseWinVNC runs off the UI thread. Only the completion handler, which
                        // runs back on the UI thread, touches the controls.
                        remote.CloseWinVNC(false);
                    };
                    worker.RunWorkerCompleted += (ss, ee) =>
                    {
                        IsClosing = false;
                        cmbId.Text = "";
                    };

                    worker.RunWorkerAsync();
                }
            }
        }
        #endregion

        #region 公開函式
        /// <summary>
        /// Performs the get id.
        /// </summary>
        /// <param name="onlyGetFirstId">if set to <c>true</c> [only get first id].</param>
        internal void PerformGetId(bool onlyGetFirstId = true)
        {
            if (onlyGetFirstId)
            {
                // With the default true, nothing happens when IDs already exist or a fetch is
                // running. Passing false always starts a fetch, still subject to GetIdCore's count
                // limit.
                if (this.HasIds())
                {
                    return;
                }
            }

            this.GetIdCore();
        }

        /// <summary>
        /// 是否已取到 ID
        /// </summary>
        internal bool HasIds()
        {
            if (ApplicationContext.Current.IsLogin)
            {
                // A running fetch counts as having an ID, so callers such as PerformGetId do not
                // start a second fetch alongside it.
                if (this.IsGettingId)
                    return true;

                IList<string> ids = this.RemoteSrv.VNCIds;
                if (ids != null)
                    return ids.Count > 0;
            }
            // Logged-out users and a null ID list both give false.
            return false;
        }
        #endregion

        #region 客户端可连接内网服务器的控制
        public bool isCheck = false;
        /// <summary>
        /// Filled by RefreshViewer for matching users and read by btnConnect_Click. While it is
        /// null or empty, the service-code check before connecting is skipped.
        /// </summary>
        public List<InnerZentelixInfoServiceCode> innerZentelixInfoServiceCodeList;

        public void CheckZentelixInnerInfo()
        {
            if (RemoteSrv.innerZentelixIPList == null
                || RemoteSrv.innerZentelixIPList.Count <= 0)
            {
                return;
            }
            // The IsBusy guard keeps one check at a time on the shared worker.
            if (!RemoteSrv.IsZentelixInner && !_backgroundWorker.IsBusy)
            {
                _backgroundWorker.WorkerSupportsCancellation = true;
                _backgroundWorker.WorkerReportsProgress = true;
                // Each handler is removed before being added, so repeated calls leave one
                // subscription on the shared worker rather than running the check several times
                // per start.
                _backgroundWorker.DoWork -= this.DoCheckZentelixInnerInfoWork;
                _backgroundWorker.DoWork += this.DoCheckZentelixInnerInfoWork;
                _backgroundWorker.RunWorkerCompleted -= this.AfterCheckZentelixInnerInfoWork;
                _backgroundWorker.RunWorkerCompleted += this.AfterCheckZentelixInnerInfoWork;
                _backgroundWorker.RunWorkerAsync();
            }
        }

        #endregion

        #region 键盘鼠标事件



        #region Connect
        /// <summary>
        /// Handles the Click event of the btnConnect button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder strBuild = new StringBuilder();
            string id = txtId.Text;
            // All input problems are collected first, so the user sees every problem in a single
            // message box.
            if (string.IsNullOrWhiteSpace(id))
            {
                strBuild.AppendLine(TryFindResource("VNCRemoteIdIsEmpty") as string);
            }
            else
            {
                id = RemoveIdBlank(id);
                // RemoveIdBlank keeps at most 9 non-space characters, and leaves input shorter
                // than 9 as it is. Any ID with fewer than 9 characters after trimming, including
                // inner spaces, fails here. For example, "123 456" has length 7.
                if (id.Length < 9)
                {
                    strBuild.AppendLine(TryFindResource("VNCRemoteIdLengthIncorrect") as string);
                }
            }

            string pwd = txtPwd.Text;
            if (string.IsNullOrWhiteSpace(pwd))
            {
                strBuild.AppendLine(TryFindResource("VNCRemotePwdIsEmpty") as string);
            }

            if (strBuild.Length > 0)
            {
                ScpMessageBox.Show(strBuild.ToString(), MessageBoxImage.Asterisk);
                return;
            }

            //内网服务器白名单控制
            if (UserSession.SessionKey != "scp_session_zentelix"
                 && RegexUtil.IsZentelixEmail(UserSession.Current.UserName))
            {
                // The service code and region of the session must match one whitelist entry
                // together. When no whitelist was loaded, this step is skipped.
                if (innerZentelixInfoServiceCodeList != null && innerZentelixInfoServiceCodeList.Count > 0)
                {
                    if(!isZentelixServiceCode(UserSession.Current.ServiceCode))
                    {
                        ScpMessageBox.Show(this.TryFindResource("ZentelixRemoteConnectError") as string, MessageBoxImage.Asterisk);
                        return;
                    }
                }
                if(RemoteSrv.innerZentelixIPList != null && RemoteSrv.innerZentelixIPList.Count >0)
                {
                    // Both flags are cleared so that the check below runs again now, with this
                    // window as owner. An earlier result is not reused.
                    RemoteSrv.IsZentelixInner = false;
                    RemoteSrv.IsRunCheckZentelixInnerInfo = false;
                    RemoteSrv.CheckZentelixInnerInfo(Window.GetWindow(this), true);
                    if (!RemoteSrv.IsZentelixInner)
                    {
                        Window win = new InnerUserRemoteControlLimitWindow(UserSession.Current.UserName, Window.GetWindow(this));
                        win.ShowDialog();
                        // Only an explicit false cancels. A dialog closed with a null result falls
                        // through and marks the service as inner.
                        if (win.DialogResult==false)
                            return;
                        RemoteSrv.IsZentelixInner = true;
                    }
                }
            }

            IRemoteService remote = this.RemoteSrv;
            // Start receives the bare 9-character ID, while the box and the history entry get the
            // grouped form.
            string newId = txtId.Text = AddIdBlank(id);

            bool oldMode = remote.IsOldMode;
            // Up to five attempts. Each exception lowers the count while it is above 1, and the
            // fifth failure is shown to the user.
            int count = 5;
            while (count > 0)
            {
                try
                {
                    remote.IsOldMode = true;
                    // A history entry is written only after Start returns without throwing.
                    remote.Start(id, pwd);
                    //#17145 连线成功后将ID记到ListView
                    HistoryWindow.AddHistory(new VNCHistoryItem(newId, pwd,
                        remote.Nickname, remote.ServerLoginTime),
                        true);
                }
                catch (Exception ee)
                {
                    if (count > 1)
                    {
                        count--;
                        // The continue still passes through the finally block, which restores
                        // IsOldMode before the next attempt sets it to true again.
                        continue;
                    }
                    ScpMessageBox.Show(ee.Message, TryFindResource("VNCCannotConnection") as string,
                        ScpMessageButtonType.OK, MessageBoxImage.Asterisk, null, true);
                }
                finally
                {
                    remote.IsOldMode = oldMode;
                }
                // Reached after a success or after the final error message, so the loop ends
                // either way.
                break;
            }
            
        }
        #endregion

        #region History
        /// <summary>
        /// Handles the Click event of the btnHistory button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnHistory_Click(object sender, RoutedEventArgs e)
        {
            VNCConnectedHistory win = this.HistoryWindow;
            // The typed ID is grouped before being passed to the window, so it matches the grouped
            // IDs stored in the history.
            txtId.Text = win.DefaultSelectedItem = AddIdBlank(txtId.Text);
            bool? result = win.ShowDialog();
            if (result.HasValue && result.Value)
            {
                VNCHistoryItem item = win.SelectItem;
                if (item != null)
                {
                    txtId.Text = item.Id;
                    txtPwd.Text = item.Pwd;
                }
            }
            // The dialog window has been closed, so the reference is dropped and the next
            // HistoryWindow access builds a new one.
            _historyWindow = null;
        }
        #endregion

        #region  Disable TextBox Paste
        /// <summary>
        /// A paste goes through only when it carries string data of digits and spaces. Any other
        /// payload, such as a file or image, is cancelled.
        /// </summary>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (IsTextAllowed(text)) return;
            }

            e.CancelCommand();
        }
        #endregion

        #region Disable Invalid Input
        /// <summary>
        /// Requires at least one character, so an empty string is rejected as well as any letter or
        /// symbol.
        /// </summary>
        private static readonly Regex _regex = new Regex("^[0-9 ]+$"); //regex that matches allowed text
        // Forbird Invalid Input.
        private void PreviewTextInputHandler(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled keeps the typed characters out of the TextBox.
            if (sender is TextBox)
                e.Handled = !IsTextAllowed(e.Text);
        }
        // check to textboxt if text is allowed (numeric)
        private static bool IsTextAllowed(string text)
        {
            return _regex.IsMatch(text);
        }
        #endregion

        #region Prevent multi click
        /// <summary>
        /// Avoids the multi click event
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void AvoidMultiClick(object sender, MouseButtonEventArgs e)
        {
            // Presses with a click count of 2 or more are swallowed, so a double click does not
            // raise the action twice.
            if (e.ClickCount >= 2)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region Focus Enter to select All
        private void GotFocusHandler(object sender, RoutedEventArgs e)
        {
            TextBox textBox = e.OriginalSource as TextBox;
            if (textBox != null)
            {
                // Selecting all on focus lets the user replace or copy the whole ID or password at
                // once.
                textBox.SelectAll();

                if (IsServer) //如果是本机控件，直接执行拷贝动作
                    textBox.Copy();              
            }
        }
        #endregion

        #region Prevent MouseDown handle SelectText
        // and Focus
        private void PreviewMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Only a click on the text area of an unfocused box is intercepted. Handling it keeps
            // the caret placement from undoing the select-all done in GotFocusHandler.
            if (textBox != null
                && !textBox.IsKeyboardFocusWithin // Not Focus
                && e.OriginalSource.GetType().Name == "TextBoxView")
            {
                e.Handled = true;
                textBox.Focus();
            }
        }
        #endregion

        #region Keyboard Quick Event

        private void txtId_KeyDown(object sender, KeyEventArgs e)
        {
            // The Enter shortcuts apply to the client layout only. Enter in a non-empty ID box
            // moves focus to the password box.
            if (e.Key == Key.Return && !this.IsServer
                && !string.IsNullOrWhiteSpace(txtId.Text))
            {
                txtPwd.Focus();
            }
        }

        private void txtPwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !this.IsServer
                && !string.IsNullOrWhiteSpace(txtPwd.Text))
            {
                // Raising Click on the button goes through btnConnect_Click, with the same
                // validation and retries as a mouse click.
                this.btnConnect.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void txtId_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;
            // Formatting happens on focus loss, so typing is never interrupted by inserted spaces.
            textBox.Text = AddIdBlank(textBox.Text);
        }
        #endregion

        #region ID加空格
        private string AddIdBlank(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return string.Empty;

            string oldId = id.Trim();
            int oldIdLength = oldId.Length;
            // The length check counts spaces after trimming, so "12 34 56" (8 characters) is
            // returned unchanged.
            if (oldIdLength < 9)
                return oldId;
            StringBuilder strB = new StringBuilder(oldIdLength);
            int index = 1;
            foreach (char c in oldId)
            {
                if (Char.IsWhiteSpace(c))
                    continue;

                strB.Append(c);
                // index counts the characters kept, so a space follows the 3rd, 6th and 9th. For
                // example, "123456789" becomes "123 456 789 " before the trailing space is
                // removed.
                if ((index % 3) == 0)
                {
                    strB.Append(' ');
                }
                index++;
                // Only the first 9 non-space characters are kept. For example, "1234567890"
                // becomes "123 456 789".
                if (index > 9)
                {
                    break;
                }
            }
            if (strB.Length > 0 && strB[strB.Length - 1] == ' ')
                strB.Remove(strB.Length - 1, 1);
            return strB.ToString();
        }

        private string RemoveIdBlank(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return string.Empty;

            string oldId = id.Trim();
            int oldIdLength = oldId.Length;
            if (oldIdLength < 9)
                return oldId;
            StringBuilder strB = new StringBuilder(oldIdLength);
            // Takes the first 9 non-space characters. For example, "123 456 789" becomes
            // "123456789", and longer input is cut off at 9.
            int length = 9;
            foreach (char c in oldId)
            {
                if (Char.IsWhiteSpace(c))
                    continue;

                strB.Append(c);
                length--;
                if (length <= 0)
                    break;
            }
            return strB.ToString();
        }
        #endregion

        #region 内网服务器的控制
        private void DoCheckZentelixInnerInfoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the shared worker's thread with no owner window and false as the second
            // argument. btnConnect_Click makes the same call with a window and true.
            RemoteSrv.CheckZentelixInnerInfo(null, false);
        }

        private void AfterCheckZentelixInnerInfoWork(object sender, RunWorkerCompletedEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            if (worker == null)
                return;
            worker.CancelAsync();
        }

        private bool isZentelixServiceCode(string currentServiceCode)
        {
            if (innerZentelixInfoServiceCodeList != null && innerZentelixInfoServiceCodeList.Count > 0)
            {
                var appCurrent = ApplicationContext.Current;
                // A match needs both the service code and the application's service region to
                // equal the same entry.
                if (innerZentelixInfoServiceCodeList.FindIndex(x => currentServiceCode.Equals(x.serviceCode)
                && appCurrent.ServiceRegion.Equals(x.serviceRegion)) >= 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        #endregion
        #endregion
    }
}
