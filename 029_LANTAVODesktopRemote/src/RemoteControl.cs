/*
 * Hosts an NNControl as its only child and implements IRemoteService on top of it. The state
 * properties have internal setters and are written by NNControl as native reports arrive, and the
 * Ready, Connected and Disconnected delegates are invoked from there. Start and Stop marshal onto
 * the UI thread with Invoke; Start creates the child when none exists and Stop drops it. A
 * one-shot 5-second timer, armed by StartTime after a disconnect, stops the service if no
 * connection has come back by the tick.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using LANTAVO.Common;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Remote
{
    /// <summary>
    /// Remote service
    /// </summary>
    public partial class RemoteControl : UserControl, IRemoteService
    {
        #region Fields

        private bool _isAuto;
        private bool _isConnected;
        private bool _isOnline;
        private string _localId;
        private string _localPassword;
        private string _remoteId;
        private string _remotePassword;
        private bool _isP2P;
        /// <summary>
        /// Created by Start when null and set to null by Stop, so a Start after Stop builds a new
        /// NNControl.
        /// </summary>
        private NNControl nnService;

        private System.Windows.Forms.Timer _timer;


        internal RemoteControl()
        {
            InitializeComponent();
            // Starting with IsAuto true makes Connect choose device 1000 rather than 999.
            this.IsAuto = true;
            this.Disconnected += RemoteDisconnected;
            this.InitTimer();
        }
        #endregion

        #region IRemoteService 成员

        #region Properties

        public bool IsConnected
        {
            get { return _isConnected; }
            internal set { _isConnected = value; }
        }
        public bool IsOnline
        {
            get { return _isOnline; }
            internal set { _isOnline = value; }
        }
        public string LocalId
        {
            get { return _localId; }
            internal set { _localId = value; }
        }
        public string LocalPassword
        {
            get { return _localPassword; }
            internal set { _localPassword = value; }
        }
        public string RemoteId
        {
            get { return _remoteId; }
            internal set { _remoteId = value; }
        }
        public string RemotePassword
        {
            get { return _remotePassword; }
            internal set { _remotePassword = value; }
        }
        public bool IsP2P
        {
            get { return _isP2P; }
            internal set { _isP2P = value; }
        }

        /// <summary>
        /// Plain delegate properties rather than events; NNControl null-checks them and calls them
        /// with this control as sender and EventArgs.Empty.
        /// </summary>
        public EventHandler Connected { get; set; }
        public EventHandler Ready { get; set; }
        public EventHandler Disconnected { get; set; }
        public bool IsAuto
        {
            get { return _isAuto; }
            set { _isAuto = value; }
        }

        #endregion
        #endregion

        #region Methods

        #region IRemoteService 成员

        public bool CurrentUserIsStaff { get; set; }
        public string Nickname { get; set; }
        public bool IsOldMode { get; set; }
        public int RepeaterArea { get; set; }
        public DateTime ServerLoginTime { get; set; }
        public IList<string> VNCIds { get; }
        public IList<string> ConnectedRepeaterIds { get; }
        /// <summary>
        /// Re-runs itself on the UI thread through Invoke, where the child control is created and
        /// added.
        /// </summary>
        public void Start()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => { Start(); }));
                return;
            }
            if (nnService == null)
            {
                CreateNNControl();
            }
            nnService.Start();
        }
        private void CreateNNControl()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => { CreateNNControl(); }));
                return;
            }
            nnService = new NNControl(this);
            // Clear removes any earlier child so only the new one is hosted.
            Controls.Clear();
            Controls.Add(nnService);
        }
        public EventHandler WinVNCClosed { get; set; }
        public BackgroundWorker Worker { get; set; }

        /// <summary>
        /// The pair is only stored here; it is dialed once NNControl receives the local ID.
        /// </summary>
        public void Start(string nnId, string password)
        {
            _remoteId = nnId;
            _remotePassword = password;
            Start();
        }

        private void Disconnect()
        {
            if (nnService != null)
            {
                nnService.Disconnect();
            }
        }

        public void Stop()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => { Stop(); }));
                return;
            }
            // An exception during teardown is logged with its message and swallowed, and then
            // nnService keeps its reference because the null assignment is skipped.
            try
            {
                if (nnService != null)
                {
                    this.Disconnect();
                    nnService.Stop();
                    IsConnected = false;
                }
                nnService = null;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Remote", "Close Remote Error", ex.Message);
            }
        }

        #endregion

        private void RemoteControl_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Each tick stops the service if _isConnected is still false; on the UI-thread path the
        /// timer then stops itself, so each StartTime gives one check 5000 ms later.
        /// </summary>
        private void InitTimer()
        {
            _timer = new System.Windows.Forms.Timer();
            _timer.Interval = 5000;
            _timer.Tick += (oo, ee) =>
                {
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            if (!_isConnected) { this.Stop(); }
                        }));
                        return;
                    }
                    if (!_isConnected) { this.Stop(); }
                    if (_timer != null) { _timer.Stop(); }
                };
        }
        /// <summary>
        /// NNControl calls this after a stop! status during a connection to restart the 5-second
        /// countdown.
        /// </summary>
        public void StartTime()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { StartTime(); }));
                return;
            }
            if (_timer != null)
            {
                _timer.Start();
            }
        }

        private void RemoteDisconnected(object sender, EventArgs e)
        {
        }

        public void SetVNCIniOtherInfo(bool isShowAcceptWindow = true, bool isTransferFile = true)
        {
        }

        public void CloseWinVNC(bool checkPath)
        {

        }

        public void CloseVNCViewer(bool force)
        {

        }

        public bool TopToFront()
        {
            return true;
        }


        public bool HasServer { get; set; }
        public bool HasViewer { get; set; }


        public List<InnerZentelixInfoIP> innerZentelixIPList { get; }
        public bool IsZentelixInner { get; set; }
        /// <summary>
        /// 是否进入查找资讯结果窗口。
        /// </summary>
        public bool IsRunCheckZentelixInnerInfo { get; set; }

        public void CheckZentelixInnerInfo(Window owner, bool isShowSpinner = false)
        {

        }


        #endregion
    }
}
