using System;
using System.Collections.Generic;
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Desktop.Communication;
using LANTAVO.Desktop.Communication.DataContract;
using LANTAVO.Desktop.RestfulService.CloudDrive;

namespace LANTAVO.Desktop.Components.Remote
{
    /// <summary>
    /// The chat window with one peer during remote assistance: the messages received from the peer
    /// and the file-transfer panel, whose document notices go back to the peer over STOMP.
    /// </summary>
    public partial class RemoteOptionWindow : Window
    {
        /// <summary>The peer's user id.</summary>
        public string GetUserId { get; set; }

        /// <summary>The peer's name, shown as the window title.</summary>
        public string GetTitle { get; set; }

        /// <summary>Messages received before the window opened, shown when it loads.</summary>
        public List<string> _message;

        private IRemoteService _remoteService;

        public RemoteOptionWindow()
        {
            InitializeComponent();
            trPanel.ParentWindow = this;
            _remoteService = Application.Current.Properties["remoteService"] as IRemoteService;
            this.Loaded += RemoteOptionWindow_Loaded;
            this.Closed += RemoteOptionWindow_Closed;
        }

        public Visibility TrPanelVisible
        {
            get { return trPanel.Visibility; }
            set { trPanel.Visibility = value; }
        }

        private void RemoteOptionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = GetTitle;
            if (_message != null)
            {
                foreach (string msg in _message)
                {
                    DisplayDocMessage(msg);
                }
            }
            // While the window is open the processors hand this peer's messages to it instead of
            // queuing notices.
            if (_remoteService != null)
            {
                if (!_remoteService.ChatList.Contains(GetUserId))
                {
                    _remoteService.ChatList.Add(GetUserId);
                }
                _remoteService.TextMsgSended += ReceiveText;
            }
            if (trPanel.InitUnuploadFile(GetUserId))
            {
                TrPanelVisible = Visibility.Visible;
            }
        }

        private void RemoteOptionWindow_Closed(object sender, EventArgs e)
        {
            if (_remoteService != null)
            {
                _remoteService.ChatList.Remove(GetUserId);
                _remoteService.TextMsgSended -= ReceiveText;
            }
        }

        /// <summary>
        /// Shows a message from the peer; a document notice starts the upload the peer accepted
        /// ("StartUpload", the file's MD5) or offers the file the peer sent ("StartDownload").
        /// </summary>
        public void ReceiveText(object sender, SendTextArgs e)
        {
            if (e.SendUser != GetUserId)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                DisplayDocMessage(e.Msg);
                if (e.Extra == null)
                {
                    return;
                }
                if (e.Extra.Type == "StartUpload")
                {
                    trPanel.StartUpload(e.Extra.Data as string);
                }
                else if (e.Extra.Type == "StartDownload")
                {
                    TrPanelVisible = Visibility.Visible;
                    trPanel.DownloadFile(JsonHelper.DeserializeJsonToObject<CloudFileMetadata>(JsonHelper.SerializeObject(e.Extra.Data)));
                }
            }));
        }

        public void DisplayDocMessage(string msg)
        {
            messageList.Items.Add(msg);
        }

        /// <summary>
        /// Sends a document notice to the peer, with the headers the peer's DocMessageProcessor reads.
        /// </summary>
        public void SendDocumentMessage(DocMessage message, DocMessageType docMessageType)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "messageType", "Document" },
                { "doc_command", docMessageType.ToString() },
                { "rsessionId", string.Empty }
            };
            CommunicationCenter.Instance.SendToUser("/websocket/sendDoc/", JsonHelper.SerializeObject(message), headers, GetUserId);
        }
    }
}
