using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Remote;
using LANTAVO.Desktop.RestfulService.Remote.Implement;
using LANTAVO.Desktop.RestfulService.Remote.Model;
using RestSharp;

namespace LANTAVO.Desktop.Remote
{
    /// <summary>
    /// VNC engine behind IRemoteService, used outside the CN area. The controlled side (Start) gets
    /// an id from the remote service (CreateVNCConnectInfo) and registers winvnc under it at the
    /// repeater the service names. The master side (Start(id, pwd)) looks that id up
    /// (SelectViewerConnectionInfo) and opens the viewer through the same repeater; the session is
    /// recorded with InsertConnectInfo and closed with UpdateConnectInfo when the viewer exits.
    /// </summary>
    public class VNCRemoteControl : IRemoteService
    {
        private const string LOG_NAME = "VNCRemoteControl";

        private const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// VNCServerWaitInfo.Mode 0: whoever holds the id and password may control.
        /// </summary>
        private const int SERVER_WAIT_MODE = 0;

        private static readonly IRemoteVNCService RemoteVNCSrv = new RemoteVNCService();

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private VNCControlService _controlService;

        private List<InnerZentelixInfoIP> _innerZentelixIPList;

        /// <summary>
        /// The repeater each id of this machine's winvnc waits at.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _serverRepeaterIds = new ConcurrentDictionary<string, string>();

        public VNCRemoteControl()
        {
            VNCIds = new List<string>();
            ConnectedRepeaterIds = new List<string>();
            ViewerPidDic = new ConcurrentDictionary<int, VNCInfo>();
            WinVNCPid = -1;
        }

        /// <summary>
        /// Made on first use, because its constructor writes the shipped ultravnc.ini.
        /// </summary>
        private VNCControlService ControlService
        {
            get { return _controlService ?? (_controlService = new VNCControlService(this)); }
        }

        #region IRemoteService

        public bool IsConnected { get; internal set; }

        /// <summary>
        /// True while this machine's winvnc waits at a repeater.
        /// </summary>
        public bool IsOnline { get { return HasServer; } }

        public string LocalId { get; private set; }

        public string LocalPassword { get; private set; }

        public string RemoteId { get; private set; }

        public string RemotePassword { get; private set; }

        /// <summary>
        /// VNC always goes through a repeater.
        /// </summary>
        public bool IsP2P { get { return false; } }

        public int RepeaterArea { get; set; }

        public bool IsAuto { get; set; }

        public bool CurrentUserIsStaff { get; set; }

        public string Nickname { get; set; }

        public bool IsOldMode { get; set; }

        public bool HasServer { get; set; }

        public bool HasViewer { get; set; }

        public DateTime ServerLoginTime { get; set; }

        public IList<string> VNCIds { get; private set; }

        /// <summary>
        /// A List, as CreateVNCConnectInfo needs.
        /// </summary>
        public IList<string> ConnectedRepeaterIds { get; private set; }

        /// <summary>
        /// Asked of the remote service once for a logged-in user; a failed request is asked again
        /// on the next read.
        /// </summary>
        public List<InnerZentelixInfoIP> innerZentelixIPList
        {
            get
            {
                if (_innerZentelixIPList == null)
                {
                    var session = UserSession.Current;
                    if (session.IsLogin)
                    {
                        _innerZentelixIPList = InnerZentelixInfoHelper.GetInnerZentelixIP(session.AccessToken, session.Sid, session.ServiceRegion);
                    }
                }
                return _innerZentelixIPList;
            }
        }

        public bool IsZentelixInner { get; set; }

        public bool IsRunCheckZentelixInnerInfo { get; set; }

        public EventHandler Ready { get; set; }

        public EventHandler Connected { get; set; }

        public EventHandler Disconnected { get; set; }

        public EventHandler WinVNCClosed { get; set; }

        /// <summary>
        /// The caller's worker; a cancel on it stops Start with OperationCanceledException.
        /// </summary>
        public BackgroundWorker Worker { get; set; }

        /// <summary>
        /// Controlled side: one more id for this machine. winvnc is started (or the running one
        /// reused) and registered at the repeater under the id; LocalId and LocalPassword then hold
        /// what the master needs, and Ready is raised.
        /// </summary>
        public void Start()
        {
            var service = ControlService;
            string pwd = service.VNCConnectionPassword;
            CheckCancel();

            var session = UserSession.Current;
            var info = Execute(RemoteVNCSrv.CreateVNCConnectInfo(pwd, session.UserId, CurrentUserIsStaff ? 1 : 0, session.UserName,
                SERVER_WAIT_MODE, RepeaterArea, ConnectedRepeaterIds, session.ServiceRegion, service.GetWinVNCAppVersion()));
            if (info == null || info.Code != "0" || string.IsNullOrWhiteSpace(info.Id) || string.IsNullOrWhiteSpace(info.IP) || info.Port <= 0)
            {
                throw new VNCGetIdFaildException("CreateVNCConnectInfo failed: " + (info == null ? "no response" : info.Code + " " + info.ErrMsg));
            }
            CheckCancel();

            WinVNCPid = service.RegisteredServerWait(info.Id, pwd, info.IP, info.Port, CheckCancel);
            _serverRepeaterIds[info.Id] = info.RepeaterId;
            if (!string.IsNullOrWhiteSpace(info.RepeaterId) && !ConnectedRepeaterIds.Contains(info.RepeaterId))
            {
                ConnectedRepeaterIds.Add(info.RepeaterId);
            }
            VNCIds.Add(info.Id);
            LocalId = info.Id;
            LocalPassword = pwd;
            HasServer = true;
            ServerLoginTime = EsCloudDateTimeService.Instence().Now;
            Ready?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Master side: looks the id up and opens the viewer through its repeater. Connect raises
        /// Ready once the viewer runs; Connected follows when the session is recorded.
        /// </summary>
        public void Start(string userId, string password)
        {
            RemoteId = userId;
            RemotePassword = password;

            var info = Execute(RemoteVNCSrv.SelectViewerConnectionInfo(userId, password));
            if (info == null || info.Code != "0" || string.IsNullOrWhiteSpace(info.IP) || info.Port <= 0)
            {
                throw new Exception("SelectViewerConnectionInfo failed: " + (info == null ? "no response" : info.Code + " " + info.ErrMsg));
            }
            Nickname = info.Nickname;
            ServerLoginTime = info.ServerLoginTime;

            var service = ControlService;
            int pid = service.Connect(userId, password, info.IP, info.Port);
            string seqId = Guid.NewGuid().ToString("N");
            ViewerPidDic[pid] = new VNCInfo(seqId, userId, info.RepeaterId, IsOldMode);
            HasViewer = true;

            var session = UserSession.Current;
            Execute(RemoteVNCSrv.InsertConnectInfo(userId, info.ESId, info.ServerUserType, info.ServerUser, session.UserName,
                EsCloudDateTimeService.Instence().Now.ToString(TIME_FORMAT), info.RepeaterId, info.ServiceRegion,
                info.ControlledEndDeviceName, info.ControlledEndIP, info.ControlledEndVNCVersion,
                Environment.MachineName + "$" + session.UserName, IPAddressHelper.GetLocalIp() + "/" + IPAddressHelper.GetExtenalIpAddress(),
                service.GetVNCViewerVersion(), seqId));
            Connected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closes the viewers this service opened; each one's exit records the end of its session.
        /// </summary>
        public void Stop()
        {
            CloseVNCViewer(true);
            IsConnected = false;
        }

        /// <summary>
        /// Takes this machine's ids off the remote service and stops winvnc: the service when it
        /// runs as one, else the process. Its exit clears VNCIds and raises WinVNCClosed.
        /// </summary>
        public void CloseWinVNC(bool checkPath)
        {
            foreach (var id in VNCIds.ToList())
            {
                string repeaterId;
                if (_serverRepeaterIds.TryRemove(id, out repeaterId))
                {
                    Execute(RemoteVNCSrv.DeleteVNCServerWait(repeaterId, id));
                }
            }

            var service = ControlService;
            Process winvnc;
            if (!service.StopWinVNCCore(checkPath) && WinVNCPid > 0 && service.TryGetProcessById(WinVNCPid, out winvnc))
            {
                winvnc.Kill();
            }
        }

        /// <summary>
        /// Ends every viewer this service started.
        /// </summary>
        public void CloseVNCViewer(bool force)
        {
            foreach (var pid in ViewerPidDic.Keys)
            {
                Process viewer;
                if (ControlService.TryGetProcessById(pid, out viewer))
                {
                    viewer.Kill();
                }
            }
        }

        /// <summary>
        /// Brings the first viewer window to the front.
        /// </summary>
        public bool TopToFront()
        {
            foreach (var pid in ViewerPidDic.Keys)
            {
                Process viewer;
                if (ControlService.TryGetProcessById(pid, out viewer) && viewer.MainWindowHandle != IntPtr.Zero)
                {
                    return SetForegroundWindow(viewer.MainWindowHandle);
                }
            }
            return false;
        }

        /// <summary>
        /// Marks the user as inside the company network when this machine's public or local
        /// address is one of innerZentelixIPList. The result stands until a caller clears
        /// IsRunCheckZentelixInnerInfo.
        /// </summary>
        public void CheckZentelixInnerInfo(Window owner, bool isShowSpinner = false)
        {
            if (IsRunCheckZentelixInnerInfo)
            {
                return;
            }
            var ipList = innerZentelixIPList;
            if (ipList == null || ipList.Count == 0)
            {
                return;
            }
            var addresses = new List<string>(IPAddressHelper.GetLocalIpAddress() ?? new string[0]);
            addresses.Add(IPAddressHelper.GetExtenalIpAddress().Trim());
            IsZentelixInner = ipList.Any(x => x != null && addresses.Contains(x.ip));
            IsRunCheckZentelixInnerInfo = true;
        }

        public void SetVNCIniOtherInfo(bool isShowAcceptWindow = true, bool isTransferFile = true)
        {
            ControlService.SetVNCIniOtherInfo(isShowAcceptWindow, isTransferFile);
        }

        #endregion

        #region VNCControlService

        /// <summary>
        /// Viewers started by this service, by process id.
        /// </summary>
        internal ConcurrentDictionary<int, VNCInfo> ViewerPidDic { get; private set; }

        /// <summary>
        /// The winvnc serving this machine's ids; -1 once its exit has been handled.
        /// </summary>
        internal int WinVNCPid { get; set; }

        internal void RaiseWinVNCClosed()
        {
            WinVNCClosed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Records the end of a viewer's session (UpdateConnectInfo); endTime null means now. With
        /// async the call is not waited for.
        /// </summary>
        internal static void Disconnect(VNCInfo info, string endTime, bool needDeleteServerWait, bool async)
        {
            if (info == null)
            {
                return;
            }
            var task = RemoteVNCSrv.UpdateConnectInfo(info.ConnectedSeqId, info.Id, info.RepeaterId,
                endTime ?? EsCloudDateTimeService.Instence().Now.ToString(TIME_FORMAT), needDeleteServerWait);
            if (async)
            {
                task.ContinueWith(t => Execute(t));
                return;
            }
            Execute(task);
        }

        #endregion

        /// <summary>
        /// Passed to VNCControlService as its progress callback and checked between the steps of
        /// Start.
        /// </summary>
        private void CheckCancel()
        {
            var worker = Worker;
            if (worker != null && worker.CancellationPending)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Waits for a remote service call: its body, or null (logged) when it failed.
        /// </summary>
        private static T Execute<T>(Task<IRestResponse<T>> request) where T : class
        {
            try
            {
                var response = request.Result;
                if (response.ErrorException == null && response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return response.Data;
                }
                LogHelper.ExceptionLog(LOG_NAME, response.ResponseUri + " " + response.StatusCode,
                    response.ErrorException == null ? response.Content : response.ErrorException.ToString());
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, "remote service request error", ex);
            }
            return null;
        }
    }
}
