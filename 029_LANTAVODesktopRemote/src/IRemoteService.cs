/*
 * Declares the contract of a remote-desktop service: connection and online state, the local and
 * remote id/password pairs, repeater choice, VNC id lists, the Start and Stop lifecycle, and calls
 * that close the VNC server and viewer processes. It holds no logic, so how these members affect
 * one another is left to each implementation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANTAVO.Desktop.RestfulService;

namespace LANTAVO.Desktop.Remote
{
    public interface IRemoteService
    {
        bool IsConnected { get;  }
        bool IsOnline { get;  }
        string LocalId { get; }
        string LocalPassword { get;  }
        string RemoteId { get; }
        string RemotePassword { get; }
        bool IsP2P { get; }
        //Repeater区域 0:全部,1:电信,2:移动联通
        int RepeaterArea { get; set; }
        //自动选择服务器
        bool IsAuto { get; set; }

        bool CurrentUserIsStaff { get; set; }
        string Nickname { get; set; }
        bool IsOldMode{ get; set; }
        bool HasServer { get; set; }
        bool HasViewer { get; set; }
        DateTime ServerLoginTime { get; set; }
        /// <summary>
        /// Only getters are exposed for the id lists, but IList still lets callers add or remove
        /// items unless an implementation returns a read-only list.
        /// </summary>
        IList<string> VNCIds { get; }
        IList<string> ConnectedRepeaterIds { get; }

        List<InnerZentelixInfoIP> innerZentelixIPList { get; }

        bool IsZentelixInner { get; set; }

         bool IsRunCheckZentelixInnerInfo { get; set; }

        /// <summary>
        /// Callbacks are settable EventHandler properties rather than events, so any holder of the
        /// interface can replace or clear a handler by assignment.
        /// </summary>
        EventHandler Ready { get; set; }
        EventHandler Connected { get; set; }
        EventHandler Disconnected { get; set; }
        EventHandler WinVNCClosed { get; set; }
        BackgroundWorker Worker { get; set; }

        void Start();

        void Start(string userId, string password);

        void Stop();
       
        /// <summary>
        /// 关闭被控电脑上的WinVNC.exe进程
        /// </summary>
        /// <param name="checkPath">是否检查路径,不要在发送端调用该方法</param>
        void CloseWinVNC(bool checkPath);

        /// <summary>
        /// 关闭控制端VNCViewer.exe进程
        /// </summary>
        /// <param name="force">是否不论被控电脑是否需要继续使用该进程都强制关闭,不要在发送端调用该方法</param>
        void CloseVNCViewer(bool force);
       

        /// <summary>
        /// 窗口前置
        /// </summary>
        /// <returns></returns>
        bool TopToFront();

        /// <summary>
        /// isShowSpinner defaults to false; the owner is a WPF window.
        /// </summary>
        void CheckZentelixInnerInfo(System.Windows.Window owner, bool isShowSpinner = false);

        /// <summary>
        /// 设置远程桌面VNC.ini的配置信息
        /// </summary>
        void SetVNCIniOtherInfo(bool isShowAcceptWindow = true, bool isTransferFile = true);
    }
}
