namespace LANTAVO.Desktop.Communication
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Timers;

    using LANTAVO.Common;
    using LANTAVO.Desktop.Communication.MessageProcessor;
    using LANTAVO.Desktop.Core;
    using LANTAVO.Desktop.Core.Communication.Websocket;

    /// <summary>
    /// Represents a center that manages the communication.
    /// </summary>
    public class CommunicationCenter : ICommunicationCenter
    {
		#region Private Fields

        /// <summary>
        /// Cleared by CloseCommunicationCenter, so a later read of Instance builds a fresh center
        /// with its own client.
        /// </summary>
        private static volatile CommunicationCenter _instance = null;
        private static readonly object lockHelper = new object();

        /// <summary>
        /// Per-user topics are this prefix plus a user id; the userId header is what follows the
        /// prefix's closing slash.
        /// </summary>
        private string destinationTopic = "/rcmessages/";
        private string announcementTopic = "/acmessages/";
        private string chatTopicPrefix = "/ccmessages/";
        private string documentTopicPrefix = "/docmessages/";
        private string targetTopic = "/websocket/";
        private string logTitle = "CommunicationCenter";

        private StompClient _stompClient;
        private Timer _taskTimer;
        private ConcurrentDictionary<string, IMessageProcesser> processorDic;
        private int _times;
        private bool _isClosed;
		#endregion

		#region Construct

        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationCenter"/> class.
        /// </summary>
        private CommunicationCenter()
        {
            // The callback only logs status frames from the client; it never changes connection
            // state.
            _stompClient = new StompClient(ApplicationParameter.WebSocketURL, (frame) =>
            {
                if (frame.Code == EnumStatusCode.ERROR)
                {
                    LoggerUtils.Error(logTitle, frame.Code.ToString() + frame.Content, null);
                }
                else
                {
                    LoggerUtils.Info(logTitle, frame.Code + frame.Content);
                }
            });
            // One-shot timer: the handler connects, subscribes and restarts it.
            _taskTimer = new Timer(3000) { AutoReset = false };
            _taskTimer.Elapsed += _taskTimer_Elapsed;
            // Nothing else calls Init, and Listen/Subscribe need it: each instance starts ready.
            Init();
        }


        /// <summary>
        /// get the instance of CommunicationCenter.
        /// </summary>
        public static CommunicationCenter Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once built, the inner test
                // stops two threads that both saw null from each creating an instance.
                if (_instance == null)
                {
                    lock (lockHelper)
                    {
                        if (_instance == null)
                        {
                            _instance = new CommunicationCenter();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public static void CloseCommunicationCenter()
        {
            // Read into a local so the instance being closed is the one that was cleared, even if
            // another thread recreates the singleton meanwhile.
            var instance = _instance;
            if (instance == null)
            {
                return;
            }

            _instance = null;
            instance.Close();
        }
		#endregion

		#region Public methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Init()
        {
            // Must run before Listen, Subscribe, StopListen or Close, which all use this
            // dictionary and throw on null.
            processorDic = new ConcurrentDictionary<string, IMessageProcesser>();
            _taskTimer.Start();
        }

        /// <summary>
        /// Listens the specified user id.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="processor">The processor.</param>
        public void Listen(string userId, IMessageProcesser processor)
        {
            string topic = GetPersonalTopic(userId);
            this.Subscribe(topic, processor);
        }

        /// <summary>
        /// Listens the user with the specified processor.
        /// </summary>
        /// <param name="processor"></param>
        public void Listen(IMessageProcesser processor)
        {
            string topic = announcementTopic;
            this.Subscribe(topic, processor);
        }

        /// <summary>
        /// Stops the listen.
        /// </summary>
        public void StopListen()
        {
            this._stompClient.UnSubscribeAll();
            // Unsubscribing alone would let the timer resubscribe every kept topic on its next
            // tick; clearing the map stops that.
            processorDic.Clear();
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // Sets the flag, drops processors and closes the connection; the timer handler checks
            // the flag and returns without restarting the timer.
            this._isClosed = true;
            this.processorDic.Clear();
            this._stompClient.Close();
        }

        /// <summary>
        /// Subscribes the specified topic.
        /// </summary>
        /// <param name="topic">The topic.</param>
        /// <param name="processor">The processor.</param>
        public void Subscribe(string topic, IMessageProcesser processor)
        {
            // Replaces any earlier processor for the topic, so each topic has at most one handler.
            if (processorDic.ContainsKey(topic))
            {
                processorDic.TryRemove(topic, out _);
            }
            // Only records the pairing; the actual STOMP subscription is made later by the timer
            // handler started in Init.
            processorDic[topic] = processor;
        }

        #endregion

        #region ICommunicationCenter Members

        #region Send

        /// <summary>
        /// Sends the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="destination">The destination.</param>
        public void Send(string message, Dictionary<string, string> headers, string destination)
        {
            _stompClient.Send(destination, headers, message);
        }

        /// <summary>
        /// Sends to user.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="userId">The user id.</param>
        public void SendToUser(string message, Dictionary<string, string> headers, string userId)
        {
            this.SendToUser(targetTopic, message, headers, userId);
        }

        /// <summary>
        /// Sends to user.
        /// </summary>
        /// <param name="destination">The destination.</param>
        /// <param name="message">The message.</param>
        /// <param name="headers">The headers.</param>
        /// <param name="userId">The user id.</param>
        public void SendToUser(string destination, string message, Dictionary<string, string> headers, string userId)
        {
            // Per-user destinations are a prefix plus the user id, like the topics above.
            this.Send(message, headers, destination + userId);
        }

        #endregion
        #endregion
        /// <summary>
        /// Reconnect and resubscribe pass. It restarts the timer itself in finally, so the timer is
        /// expected to run one-shot.
        /// </summary>
        private void _taskTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this._isClosed)
            {
                return;
            }
            try
            {
                if (!_stompClient.IsConnected)
                {
                    try
                    {
                        // Counts consecutive failed attempts; reset to zero only when a CONNECTED
                        // frame arrives.
                        _times++;
                        // Close then Init gives each attempt a fresh client state before
                        // heartbeats and headers are set.
                        _stompClient.Close();
                        _stompClient.Init();
                        _stompClient.HeartBeatOut = 10000;////必须
                        _stompClient.HeartBeatIn = 10000;////可选

                        Dictionary<string, string> customHeaders = new Dictionary<string, string>();
                        customHeaders.Add("uniqueId", ApplicationContext.Current.UniqueId);
                        _stompClient.Connect(customHeaders, (frame) =>
                        {////必须
                            if (frame.Code == EnumStatusCode.CONNECTED)
                            {
                                _times = 0;
                                LoggerUtils.Info("Remote StompServer is connected！", frame.Content);
                            }
                            else
                            {
                                LoggerUtils.Error("Failed to connect Remote StompServer", frame.Code + frame.Content, null);
                            }
                        });

                        // After a reconnect no old subscription is treated as live, so the loop
                        // below subscribes every topic again.
                        _stompClient.UnSubscribeAll();
                    }
                    catch (Exception)
                    {
                        // Returning still runs the finally block, so the timer is restarted and
                        // the attempt repeats.
                        return;
                    }
                }

                foreach (var kv in processorDic)
                {
                    if (!_stompClient.IsSubscribed(kv.Key))
                    {
                        Dictionary<string, string> headers = new Dictionary<string, string>();
                        if ((kv.Key.Contains("rcmessages") || kv.Key.Contains("acmessages") || kv.Key.Contains("ccmessages") || kv.Key.Contains("docmessages")))
                        {
                            // Strips the prefix up to its closing slash, e.g. "/rcmessages/42" and
                            // "/docmessages/42" both yield "42".
                            headers.Add("userId", kv.Key.Substring(kv.Key.IndexOf('/', 1) + 1));
                        }
                        // The lambda looks the processor up at delivery time, so a later Subscribe
                        // replacing it takes effect without resubscribing, and a frame for a topic
                        // that StopListen or Close has dropped is ignored.
                        _stompClient.Subscribe(kv.Key, headers, (frame) =>
                        {
                            IMessageProcesser processor;
                            if (processorDic.TryGetValue(kv.Key, out processor))
                            {
                                processor.Handle(frame);
                            }
                        });
                    }
                }
            }
            finally
            {
                // After more than 10 failed attempts retries slow to one per minute; the interval
                // is never set back here on success.
                if (_times > 10)
                {
                    _taskTimer.Interval = 60000;
                }
                _taskTimer.Start();
            }
        }

        #region Private Methods

        /// <summary>
        /// Gets the personal topic.
        /// </summary>
        /// <param name="destinationId">The destination id.</param>
        /// <returns></returns>
        private string GetPersonalTopic(string destinationId)
        {
            return destinationTopic + destinationId;
        }

        /// <summary>
        /// Builds the /ccmessages/ topic for a user, e.g. "/ccmessages/" + "42".
        /// </summary>
        public string GetPersonalChatTopic(string destinationId)
        {
            return chatTopicPrefix + destinationId;
        }

        public string GetPersonalDocumentTopic(string destinationId)
        {
            return documentTopicPrefix + destinationId;
        }
        #endregion

    }

    /// <summary>
    /// Payload handed to an open chat window; IsDocMessage and Extra mark document transfer
    /// notices.
    /// </summary>
    public class SendTextArgs : EventArgs
    {
        public string Msg { get; set; }

        public bool IsDocMessage { get; set; }

        public Extra Extra { get; set; }

        public string SendUser { get; set; }

        public DateTime SendTime { get; set; }
    }

    public class Extra
    {
        /// <summary>
        /// Marker such as "StartUpload" or "StartDownload"; Data carries the matching value from
        /// the message.
        /// </summary>
        public string Type { get; set; }

        public object Data { get; set; }
    }
}
