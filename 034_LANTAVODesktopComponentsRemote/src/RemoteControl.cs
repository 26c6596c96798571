using System;
using System.Collections.Generic;
using System.Windows;
using LANTAVO.Desktop.Communication;

namespace LANTAVO.Desktop.Components.Remote
{
    /// <summary>
    /// The remote service the STOMP processors and the chat toasts work with: the screen-share
    /// engine of LANTAVO.Desktop.Remote behind it, plus the chat state (open chat windows, queued
    /// notices) that the message processors read and the chat windows keep.
    /// </summary>
    public class RemoteControl : IRemoteService
    {
        private readonly LANTAVO.Desktop.Remote.IRemoteService _engine;

        public RemoteControl(LANTAVO.Desktop.Remote.IRemoteService engine)
        {
            _engine = engine;
            ChatList = new List<string>();
            ChatNotifyList = new List<string>();
            chatNotify = new Dictionary<string, List<string>>();
            RemoteList = new List<string>();
        }

        public bool IsConnected { get { return _engine.IsConnected; } }

        public bool IsOnline { get { return _engine.IsOnline; } }

        public string LocalId { get { return _engine.LocalId; } }

        public string LocalPassword { get { return _engine.LocalPassword; } }

        public string RemoteId { get { return _engine.RemoteId; } }

        public string RemotePassword { get { return _engine.RemotePassword; } }

        public bool IsP2P { get { return _engine.IsP2P; } }

        public bool IsAuto
        {
            get { return _engine.IsAuto; }
            set { _engine.IsAuto = value; }
        }

        public List<string> ChatList { get; set; }

        public List<string> ChatNotifyList { get; set; }

        public Dictionary<string, List<string>> chatNotify { get; set; }

        public List<string> RemoteList { get; set; }

        public EventHandler Ready
        {
            get { return _engine.Ready; }
            set { _engine.Ready = value; }
        }

        public EventHandler Connected
        {
            get { return _engine.Connected; }
            set { _engine.Connected = value; }
        }

        public EventHandler Disconnected
        {
            get { return _engine.Disconnected; }
            set { _engine.Disconnected = value; }
        }

        /// <summary>
        /// Text for an open chat window; each RemoteOptionWindow adds its handler and takes the
        /// messages whose SendUser is its peer.
        /// </summary>
        public SendTextHandler TextMsgSended { get; set; }

        public Window MainWindow { get; set; }

        public void Start()
        {
            _engine.Start();
        }

        public void Start(string userId, string password)
        {
            _engine.Start(userId, password);
        }

        /// <summary>
        /// The engine ends its session only together with itself, so disconnecting stops it.
        /// </summary>
        public void Disconnect()
        {
            _engine.Stop();
        }

        public void Stop()
        {
            _engine.Stop();
        }

        /// <summary>
        /// Sends text to the connected peer over the NN engine's data channel (type 10, the type
        /// the engine's callback takes as a text message).
        /// </summary>
        public void SendText(string txtMsg)
        {
            LANTAVO.Desktop.Remote.NNHelpWrapper.NNSSendDataName(RemoteId, txtMsg, -1, 10);
        }

        public void ShowChatWindow(string userId, string userName)
        {
            ShowChatWindowWithFile(userId, userName, null);
        }

        /// <summary>
        /// Opens the chat window for userId on the UI thread (the processors run on the STOMP
        /// thread) and hands it the file notice, if any.
        /// </summary>
        public void ShowChatWindowWithFile(string userId, string userName, SendTextArgs args)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                RemoteOptionWindow win = new RemoteOptionWindow();
                win.GetUserId = userId;
                win.GetTitle = userName;
                win._message = new List<string>();
                win.Owner = MainWindow;
                win.Show();
                if (args != null)
                {
                    win.ReceiveText(this, args);
                }
            }));
        }
    }
}
