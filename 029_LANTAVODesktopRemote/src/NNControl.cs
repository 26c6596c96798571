/*
 * Embeds a native remote-control session in a WinForms control and keeps the owning
 * RemoteControl's state in step with it. The constructor runs Init, which creates the native
 * window on this control's handle, registers DataCallBack and sends a generated password; Start
 * then logs in. Native reports come back through DataCallBack: status strings go to
 * RemoteConnectCallback, which tracks login, connection and stop, and an ID reply sets LocalId,
 * raises Ready and retries a pending Connect. Start, Connect and the callbacks all use
 * _remoteControl, which only the constructor taking a RemoteControl sets.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Remote
{
    public partial class NNControl : UserControl
    {
        /// <summary>
        /// Owner whose properties and handler delegates this control reads and writes.
        /// </summary>
        private RemoteControl _remoteControl;
        /// <summary>
        /// Native window values kept as ints; m_hWndView comes from NNSInitVideoDevice, which runs
        /// only when NNSCreateWindow returned nonzero, and is the window retitled when a connection
        /// opens.
        /// </summary>
        private int m_hWndVideo, m_hWndView;
        /// <summary>
        /// Local ID read by getStatus(4); null means no ID yet, and RemoteConnectCallback sets it
        /// back to null when the service reports being offline.
        /// </summary>
        private string m_strID;
        private string m_strStatus;
        /// <summary>
        /// Keeps the delegate alive for the control's lifetime so the garbage collector cannot
        /// reclaim it while native code still holds the function pointer passed in Init.
        /// </summary>
        private NNHelpWrapper.pDataRec pdataRec;

        public NNControl()
        {
            InitializeComponent();
            Init();
        }

        public NNControl(RemoteControl rc)
            : this()
        {
            this._remoteControl = rc;
        }

        /// <summary>
        /// Sets the device, then reads the local password into a 1024-capacity buffer, then logs
        /// in. The log masks the password with one '*' per character: a 6-character password logs
        /// the "Mine" text plus "******". The login outcome arrives later as a "logined" status in
        /// RemoteConnectCallback.
        /// </summary>
        public void Start()
        {
            NNHelpWrapper.NNSSetDevice(1003);//free version

            NNHelpWrapper.NNSSendData("nick", "", 0, 0);
            NNHelpWrapper.NNSSendData("lpwd", "", 0, 0);
            StringBuilder pwd = new StringBuilder(1024);
            // The StringBuilder overload of NNSSendData lets the native side write into pwd, which
            // then becomes LocalPassword.
            NNHelpWrapper.NNSSendData("mpwd", pwd, 0, 0);
            string temp = System.Windows.Application.Current.TryFindResource("Mine") as string + new string('*', pwd.Length);
            LoggerUtils.Info("Remote", temp);
            this._remoteControl.LocalPassword = pwd.ToString();

            NNHelpWrapper.SCPrdhLogin();
            m_strStatus = getStatus(1);
            LoggerUtils.Info("Remote", "NNStatus：" + m_strStatus);
        }

        /// <summary>
        /// The target is stored before the online check, so while offline the pair stays pending
        /// and DataCallBack calls Connect again once the local ID arrives. When online, IsAuto
        /// picks the device value, and ID, the word test and the password are joined by newlines:
        /// ID 123 with password abc is sent as 123, test and abc on three lines. A zero return
        /// clears the pending pair, so a later ID reply does not retry it.
        /// </summary>
        public void Connect(string userId, string password)
        {
            this._remoteControl.RemoteId = userId;
            this._remoteControl.RemotePassword = password;
            if (!_remoteControl.IsOnline)
            {
                return;
            }
            if (this._remoteControl.IsAuto)
            {
                NNHelpWrapper.NNSSetDevice(1000);
            }
            else
            {
                NNHelpWrapper.NNSSetDevice(999);
            }
            string pwd = "test" + "\n" + _remoteControl.RemotePassword;
            if (NNHelpWrapper.NNSConnectName(_remoteControl.RemoteId + "\n" + pwd, 1) == 0)
            {
                _remoteControl.RemoteId = null;
                _remoteControl.RemotePassword = null;
                LoggerUtils.Warn("Remote", System.Windows.Application.Current.TryFindResource("CreateNNERROR") as string);
            }
        }

        /// <summary>
        /// IsConnected is not changed here; RemoteConnectCallback clears it on a stop! status and
        /// RemoteControl.Stop clears it directly.
        /// </summary>
        public void Disconnect()
        {
            if (_remoteControl.IsConnected)
            {
                NNHelpWrapper.NNSStopChat();
            }
        }

        public void Stop()
        {
            Disconnect();
            NNHelpWrapper.NNSDestory();
        }

        /// <summary>
        /// The target is RemoteId unless findkefuid yields more than one character, which its empty
        /// result never does. Type 10 is the same value DataCallBack treats as a text message.
        /// </summary>
        public void SendText(string txtMsg)
        {
            string id = _remoteControl.RemoteId;
            String kefuid = findkefuid(id);
            if (kefuid.Length > 1)
            {
                id = kefuid;
            }
            NNHelpWrapper.NNSSendDataName(id, txtMsg, -1, 10);
        }

        private string findkefuid(string s)
        {
            return "";
        }

        private void NNControl_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reading this.Handle creates the control's window handle if needed, which lets Init run
        /// from the constructor. The callback is registered before the device switch and the
        /// password send, so any report those calls raise can reach DataCallBack.
        /// </summary>
        private void Init()
        {
            m_hWndVideo = NNHelpWrapper.NNSCreateWindow(this.Handle);
            if (m_hWndVideo != 0)
            {
                m_hWndView = NNHelpWrapper.NNSInitVideoDevice(this.Handle, 1);
            }
            NNHelpWrapper.NNSSetDevice(8);
            //set callback
            pdataRec = new NNHelpWrapper.pDataRec(DataCallBack);
            NNHelpWrapper.NNSSetCallBack(pdataRec, (uint)this.Handle);
            //start
            NNHelpWrapper.NNSSetDevice(1);
            String passwd = VNCControlService.CreatePasswordCore(8);
            NNHelpWrapper.NNSSendData("mpwd", passwd, 0, 0);
        }

        #region Delegates
        /// <summary>
        /// Branches on nType against the RECVTYPE_FILE constants; in the start and too-large
        /// branches nLen 0 marks a download and any other value an upload. All branches return 0
        /// except the size check.
        /// </summary>
        private int FileTransCallback(uint userData, string strUser, IntPtr pBuf, int nLen, int nType)
        {
            if (nType == NNHelpWrapper.RECVTYPE_FILE_CHECK)
            {

                // Returns 1 only for an existing file larger than 1 MiB (1,048,576 bytes); a
                // missing file or one of exactly 1 MiB gives 0.
                if (System.IO.File.Exists(strUser) && new System.IO.FileInfo(strUser).Length > 1024 * 1024)
                {
                    return 1;
                }
                return 0;
            }
            else if (nType == NNHelpWrapper.RECVTYPE_FILE_START)//开始传送
            {
                if (nLen == 0)
                {
                    LoggerUtils.Info("Remote", System.Windows.Application.Current.TryFindResource("StartDownload") as string);
                }
                else
                {
                    LoggerUtils.Info("Remote", System.Windows.Application.Current.TryFindResource("StartUpload") as string);
                }
                return 0;
            }
            else if (nType == NNHelpWrapper.RECVTYPE_FILE_END)//传送结束
            {
                LoggerUtils.Info("Remote", System.Windows.Application.Current.TryFindResource("TransferComplete") as string);
                return 0;
            }
            else if (nType == NNHelpWrapper.RECVTYPE_FILE_MORE)//文件大于1M
            {
                string msg = string.Empty;

                if (nLen == 0)//下载
                {
                    msg = System.Windows.Application.Current.TryFindResource("DownloadFile") as string;
                }
                else//上传
                {
                    msg = System.Windows.Application.Current.TryFindResource("UploadFile") as string;
                }
                LoggerUtils.Warn("Remote", msg + System.Windows.Application.Current.TryFindResource("FileTooMore"));
                return 0;
            }
            else if (nType == NNHelpWrapper.RECVTYPE_FILE_ERR)//文件创建错误
            {
                LoggerUtils.Warn("Remote", "文件创建失败!" + "文件：" + strUser);
                return 0;
            }
            else if (nType == NNHelpWrapper.RECVTYPE_FILE_NO)
            {
                LoggerUtils.Info("Remote", "远程文件不存在!");
                return 0;
            }
            else if (nType == NNHelpWrapper.RECVTYPE_FILE_PROG)//传输进度
            {
                // -100% and 100% are tested first because 100% has four characters and would
                // otherwise be logged as a file name; a short text such as 45% falls through to
                // the progress log with nLen bytes.
                if (strUser == "-100%")
                {
                    LoggerUtils.Warn("Remote", "文件取消!");
                }
                else if (strUser == "100%")
                {
                    LoggerUtils.Info("Remote", "文件完成!");
                }
                else if (strUser.Length > 3)//开始文件             
                {
                    LoggerUtils.Info("Remote", "文件名：" + strUser + "!");
                }
                else//进度			
                {
                    LoggerUtils.Info("Remote", "文件传输:" + strUser + " 进度：" + nLen.ToString() + "Bytes");
                }
                return 0;
            }
            else if (nType == NNHelpWrapper.RECVTYPE_FILE_PROGALL)//全部进度
            {
                return 0;
            }
            else if (nType == NNHelpWrapper.RECVTYPE_FILE_NOT)//不允许上传
            {
                LoggerUtils.Warn("Remote", "对方不允许上传!");
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// A length equal to RECVLEN_STATUES marks a status string, read as ANSI from pBuf and
        /// handed to RemoteConnectCallback before nType is looked at. Types 10 and 255 read
        /// strUser[0], so they need a non-empty user string.
        /// </summary>
        private int DataCallBack(uint userData, string strUser, IntPtr pBuf, int nLen, int nType)
        {
            if (nLen == NNHelpWrapper.RECVLEN_STATUES)
            {//状态回馈

                string status = Marshal.PtrToStringAnsi(pBuf);

                RemoteConnectCallback(status, strUser);
                return 0;
            }
            if (nType == 10)
            {//接收消息
                string msg = Marshal.PtrToStringAnsi(pBuf);
                if (strUser[0] == '-')
                {
                    msg = "发送失败：";
                }
                else if (strUser[0] == '+')
                {
                    msg = "发送消息：";
                }
                else
                {
                    msg = "收到消息：";
                }
                msg += "\r\n";
                msg += Marshal.PtrToStringAnsi(pBuf);
                msg += "\r\n";
            }
            else if (nType == 255)
            {//id
                string info;

                if (strUser[0] == '-')
                {
                    info = System.Windows.Application.Current.TryFindResource("GetIDERROR") as string;
                }
                else
                {
                    info = System.Windows.Application.Current.TryFindResource("MyID") as string;
                }

                // A reply of at most three bytes carries an error code in its first byte: 8, 1 and
                // 2 each add their own resource text, other codes only the number. Longer replies
                // are the local ID.
                if (nLen <= 3)
                {//返回错误代码
                    byte[] replyBytes = new byte[nLen];
                    Marshal.Copy(pBuf, replyBytes, 0, nLen);
                    string id = Marshal.PtrToStringAnsi(pBuf);

                    string msg = System.Windows.Application.Current.TryFindResource("ERRORCode") as string + replyBytes[0].ToString();

                    info += msg;
                    if (replyBytes[0] == 8)
                    {
                        info += System.Windows.Application.Current.TryFindResource("NeedPwd") as string;
                    }
                    if (replyBytes[0] == 1)
                    {
                        info += System.Windows.Application.Current.TryFindResource("PwdERROR") as string;
                    }
                    if (replyBytes[0] == 2)
                    {
                        info += System.Windows.Application.Current.TryFindResource("NoID") as string;
                    }

                    LoggerUtils.Info("Remote", info);
                }
                else
                {//返回账号
                    // Once the ID is stored and Ready raised, a RemoteId and RemotePassword still
                    // pending from Connect or RemoteControl.Start are dialed here.
                    string id = Marshal.PtrToStringAnsi(pBuf);
                    RemoteControl service = _remoteControl;
                    service.LocalId = id;
                    info += id;
                    LoggerUtils.Info("Remote", info);
                    if (service.Ready != null)
                    {
                        service.Ready(service, EventArgs.Empty);
                    }
                    if (service.RemoteId != null && service.RemotePassword != null)
                    {
                        Connect(service.RemoteId, service.RemotePassword);
                    }
                }
            }
            else if (nType == NNHelpWrapper.SYSTEM_SERVERMSG)
            {//系统消息
            }
            else if (nType == NNHelpWrapper.SYSTEM_QUERY)
            {//查询反馈
            }
            else
            {
                LoggerUtils.Info("Remote", nType.ToString() + ":" + Marshal.PtrToStringAnsi(pBuf));
            }
            return 0;
        }

        /// <summary>
        /// Fills a 1024-capacity buffer on the native side; Start reads item 1 for its log and
        /// RemoteConnectCallback reads item 4 as the local ID.
        /// </summary>
        private string getStatus(int n)
        {
            StringBuilder pBuf = new StringBuilder(1024);
            NNHelpWrapper.NNSGetStatusVB(n, pBuf);
            return pBuf.ToString();
        }

        #endregion

        #region 接收连接状态

        /// <summary>
        /// While m_strID is null the outer if takes every status, so only logined and login failed!
        /// are acted on and connected! or stop! are ignored until an ID exists. Whichever branch
        /// runs, the possibly rewritten status is stored in m_strStatus and logged.
        /// </summary>
        private void RemoteConnectCallback(string strStatus, string strUser)
        {
            RemoteControl service = _remoteControl;
            #region 获取ID

            if (m_strID == null)
            {
                if (strStatus == "logined")
                {
                    // An empty ID leaves m_strID null so a later logined tries again; a non-empty
                    // one sets IsOnline, which lets Connect dial.
                    m_strID = getStatus(4);
                    if (m_strID == "")
                    {
                        LoggerUtils.Warn("Remote", "no id ?");
                        m_strID = null;
                    }
                    else
                    {
                        service.IsOnline = true;
                        NNHelpWrapper.NNSSendData("0@0", "&$0", 3, 254);
                    }
                }
                else if (strStatus == "login failed!")
                {
                    LoggerUtils.Fatal("Remote", "login failed!");
                }
            }
            #endregion
            else if (strStatus == "connected!")
            {
                if (NNHelpWrapper.NNSIsFromServer() != 0)
                {
                    service.IsP2P = false;
                }
                else
                {
                    service.IsP2P = true;
                }

                NNHelpWrapper.SetWindowText(m_hWndView, System.Windows.Application.Current.TryFindResource("RemoteDesktop") as string + strUser);

                // RemoteId is set and Connected raised only on the change to connected, so a
                // repeated connected! status does nothing more.
                if (!service.IsConnected)
                {
                    service.RemoteId = strUser;
                    service.IsConnected = true;
                    if (service.Connected != null)
                    {
                        service.Connected(service, EventArgs.Empty);
                    }
                }
            }
            else if (strStatus == "not online")
            {
                m_strID = null;
                service.IsOnline = false;
                service.IsConnected = false;
            }
            else if (strStatus == "Not online, remote login")
            {
                m_strID = null;
                // The SameID text replaces the status, so that text is what m_strStatus stores and
                // the log shows.
                strStatus = System.Windows.Application.Current.TryFindResource("SameID") as string;
                service.IsOnline = false;
                service.IsConnected = false;
            }
            else if (strStatus == "connection fails")
            {
                _remoteControl.IsConnected = false;
            }
            else if (strStatus.StartsWith("stop!"))
            {
                if (strStatus.Length > 3)
                    strStatus = strStatus.Substring(3);
                // Only a stop! during a live connection arms the owner's 5-second timer and raises
                // Disconnected.
                if (service.IsConnected)
                {
                    service.StartTime();
                    service.IsConnected = false;
                    if (service.Disconnected != null)
                    {
                        service.Disconnected(service, EventArgs.Empty);
                    }
                }
            }
            else if (strStatus.StartsWith("shar:"))
            {
            }
            else
            {
                LoggerUtils.Info("strStatues", "Other");
            }

            m_strStatus = strStatus;

            LoggerUtils.Fatal("RemoteStatues", strStatus);
        }
        #endregion


    }
}
