using System;
using System.Collections.Generic;
using System.Windows;

namespace LANTAVO.Desktop.Communication
{
    public interface IRemoteService
    {
        /// <summary>
        /// 是否已连接
        /// </summary>
        Boolean IsConnected { get; }

        /// <summary>
        /// 是否在线
        /// </summary>
        Boolean IsOnline { get; }

        /// <summary>
        /// 本机 RID
        /// </summary>
        String LocalId { get; }

        /// <summary>
        /// 本机 RPWD
        /// </summary>
        String LocalPassword { get; }

        /// <summary>
        /// 远程机器RID
        /// </summary>
        String RemoteId { get; }

        /// <summary>
        /// 远程机器PWD
        /// </summary>
        String RemotePassword { get; }

        /// <summary>
        /// 是否点对点通讯
        /// </summary>
        Boolean IsP2P { get; }

        Boolean IsAuto { get; set; }

        /// <summary>
        /// 记录本机会话列表
        /// </summary>
        List<String> ChatList { get; set; }

        /// <summary>
        /// 记录本机会话通知列表
        /// </summary>
        List<String> ChatNotifyList { get; set; }

        /// <summary>
        /// 记录会话通知列表
        /// </summary>
        Dictionary<String, List<String>> chatNotify { get; set; }

        /// <summary>
        /// 记录远程会话列表
        /// </summary>
        List<String> RemoteList { get; set; }

        /// <summary>
        /// Ready, Connected and Disconnected are settable delegate properties, not events, so any
        /// holder can replace or clear all subscribers by assigning to them.
        /// </summary>
        EventHandler Ready { get; set; }

        EventHandler Connected { get; set; }

        EventHandler Disconnected { get; set; }

        SendTextHandler TextMsgSended { get; set; }

        /// <summary>
        /// The processor calls Start() and then, on Ready, sends LocalId and LocalPassword to the
        /// requester so it can connect to this machine.
        /// </summary>
        void Start();

        /// <summary>
        /// The processor passes in the RID and password received from the peer.
        /// </summary>
        void Start(String userId,String password);

        void Disconnect();

        void Stop();

        void SendText(String txtMsg);

        /// <summary>
        /// 聊天窗口owner设置
        /// </summary>
        Window MainWindow { get; set; }

        /// <summary>
        /// The processor skips this call when the user id is already in ChatList.
        /// </summary>
        void ShowChatWindow(String userId,String userName);


        void ShowChatWindowWithFile(String userId, String userName,SendTextArgs args);
    }

    public delegate void SendTextHandler(Object sender, SendTextArgs e);
}
