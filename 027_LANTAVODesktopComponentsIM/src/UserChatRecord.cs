using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// One conversation of the current user (From) with another user or a virtual desk (To): the
    /// addresses, the service state, the receiver's details and the messages that arrived while the
    /// chat was not shown (kept until the chat control takes them).
    /// </summary>
    public class UserChatRecord : IDisposable
    {
        /// <summary>
        /// Resource the chat window logs in with.
        /// </summary>
        public const string CHAT_RESOURCE_KEY = "ChatWindow";

        private readonly object _lock = new object();
        private readonly List<DisplayMessageModel> _unreadMessages = new List<DisplayMessageModel>();
        private readonly List<StatusMessage> _statusMessages = new List<StatusMessage>();
        private string _toUserId;
        private string _fromUserJid;
        private string _toUserJid;
        private UserInfo _receiverInfo;
        private bool _toUserStatus;

        /// <summary>
        /// A chat from fromUserId to the real account toUserId.
        /// </summary>
        public UserChatRecord(string fromUserId, string toUserId)
            : this(fromUserId, toUserId, false)
        {
        }

        /// <summary>
        /// isVirtualAccount: toUserId is a virtual desk (robot or queue), whose messages the server
        /// routes, so no user details or online status are asked for it.
        /// </summary>
        public UserChatRecord(string fromUserId, string toUserId, bool isVirtualAccount)
            : this(fromUserId, CHAT_RESOURCE_KEY, toUserId, null, isVirtualAccount, false, false)
        {
        }

        /// <summary>
        /// A chat between two given resources: checkStatus asks the receiver's online status now,
        /// isChatByStaff marks a chat started by staff.
        /// </summary>
        public UserChatRecord(string fromUserId, string fromUserResourceKey, string toUserId, string toUserResourceKey,
            bool isVirtualAccount, bool checkStatus, bool isChatByStaff)
        {
            FromUserId = fromUserId;
            FromUserResourceKey = fromUserResourceKey;
            _toUserId = toUserId;
            ToUserResourceKey = toUserResourceKey;
            IsVirtualAccount = isVirtualAccount;
            IsChatByStaff = isChatByStaff;
            if (checkStatus)
            {
                CheckUserStatusCore();
            }
        }

        #region addresses

        public string FromUserId { get; set; }

        public string FromUserResourceKey { get; set; }

        /// <summary>
        /// The receiver; a new id keeps the former one in OldToUserId.
        /// </summary>
        public string ToUserId
        {
            get { return _toUserId; }
            set
            {
                if (_toUserId != value)
                {
                    OldToUserId = _toUserId;
                    _toUserId = value;
                }
            }
        }

        public string OldToUserId { get; private set; }

        public string ToUserResourceKey { get; set; }

        /// <summary>
        /// user@domain/resource of the sender, built from FromUserId unless set.
        /// </summary>
        public string FromUserJid
        {
            get { return _fromUserJid ?? BuildJid(FromUserId, FromUserResourceKey); }
            set { _fromUserJid = value; }
        }

        /// <summary>
        /// user@domain[/resource] of the receiver, built from ToUserId unless set; set null to build
        /// it again after ToUserId changed.
        /// </summary>
        public string ToUserJid
        {
            get { return _toUserJid ?? BuildJid(ToUserId, ToUserResourceKey); }
            set { _toUserJid = value; }
        }

        private static string BuildJid(string userId, string resourceKey)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return null;
            }
            string jid = userId + "@" + MessageConst.OpenfireServerInfo.Domain;
            return string.IsNullOrEmpty(resourceKey) ? jid : jid + "/" + resourceKey;
        }

        /// <summary>
        /// Whether ToUserId is a virtual desk.
        /// </summary>
        public bool IsVirtualAccount { get; set; }

        #endregion

        #region service state

        public string ApplyId { get; set; }

        public string ImRecordId { get; set; }

        private string _productCode;

        public string ProductCode
        {
            get { return _productCode; }
            set
            {
                if (_productCode == value) return;
                _productCode = value;
                ProductCodeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ProductCodeChanged;

        public string ProductCategory { get; set; }

        public string ServiceRegion { get; set; }

        public string MachineRegion { get; set; }

        public TextServiceStatus ChatStatus { get; set; }

        public ChatSourceType ChatSource { get; set; }

        public string ChatSourceId { get; set; }

        /// <summary>
        /// The chat was started by the staff member (from an issue or a take-over).
        /// </summary>
        public bool IsChatByStaff { get; set; }

        public bool IsChatingExclusiveStaff { get; set; }

        public string IssueId { get; set; }

        /// <summary>
        /// A case (issue) was submitted from this chat.
        /// </summary>
        public bool IsSubmittedCase { get; set; }

        /// <summary>
        /// The staff took this chat over a moment ago.
        /// </summary>
        public bool RecentTakeOver { get; set; }

        /// <summary>
        /// The chat list already shows a row for this record.
        /// </summary>
        public bool IsCreateListItem { get; set; }

        public string RobotSessionId { get; set; }

        public bool HasChatWithRobot { get; set; }

        public bool HasStopChatWithRobot { get; set; }

        public EvaluationGrade RobotEvaluation { get; set; }

        /// <summary>
        /// How long the customer has waited (mm:ss).
        /// </summary>
        public string WaitTime { get; set; }

        public string ImSource { get; set; }

        public string DmpPlanProductCode { get; set; }

        public string DmpPlanId { get; set; }

        /// <summary>
        /// The unattended remote code sent with a remote request.
        /// </summary>
        public string RemoteCode { get; set; }

        #endregion

        #region receiver

        /// <summary>
        /// The receiver's details; a new value raises ReceiverInfoChanged.
        /// </summary>
        public UserInfo ReceiverInfo
        {
            get { return _receiverInfo; }
            set
            {
                _receiverInfo = value;
                var handler = ReceiverInfoChanged;
                if (handler != null)
                {
                    handler(this, new ReceiverInfoChangedEventArgs(value));
                }
            }
        }

        internal event EventHandler<ReceiverInfoChangedEventArgs> ReceiverInfoChanged;

        /// <summary>
        /// The receiver's roles (asked once per user).
        /// </summary>
        public List<string> ToUserRole
        {
            get { return RolesUtils.GetUserRole(ToUserId, ChatConst.CurrentUser.AccessToken); }
        }

        public string ServiceAtatar { get; set; }

        public System.Windows.Media.ImageSource FromAtatar { get; set; }

        /// <summary>
        /// Whether the receiver is online; a change raises UserStatusChanged.
        /// </summary>
        public bool ToUserStatus
        {
            get { return _toUserStatus; }
            set
            {
                if (_toUserStatus == value)
                {
                    return;
                }
                _toUserStatus = value;
                var handler = UserStatusChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler UserStatusChanged;

        /// <summary>
        /// Asks the chat server whether the receiver is online (blocking); virtual desks are not asked.
        /// </summary>
        public void CheckUserStatusCore()
        {
            string toUserId = ToUserId;
            if (IsVirtualAccount || string.IsNullOrEmpty(toUserId))
            {
                return;
            }
            ToUserStatus = new UserChatStatusService().CheckChatUserIsOnlineV2(toUserId, ToUserResourceKey);
        }

        #endregion

        #region receiver change

        /// <summary>
        /// Raised when the chat moved to another receiver.
        /// </summary>
        public event EventHandler DataChanged;

        /// <summary>
        /// Moves the chat to another receiver (a staff member taking a virtual desk's chat over).
        /// </summary>
        public virtual void ChangeToUserId(string toUserId, bool isVirtualAccount = false)
        {
            IsVirtualAccount = isVirtualAccount;
            ToUserId = toUserId;
            ToUserJid = null;
            OnDataChanged();
            ExcuteCheck();
        }

        protected void OnDataChanged()
        {
            var handler = DataChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Asks the new receiver's online status in the background.
        /// </summary>
        protected void ExcuteCheck()
        {
            Task.Factory.StartNew(CheckUserStatusCore);
        }

        #endregion

        #region messages not yet shown

        /// <summary>
        /// Keeps a message for when the chat is shown; false when it is already kept (same message id).
        /// </summary>
        public bool PutUnreadMessage(DisplayMessageModel model)
        {
            if (model == null)
            {
                return false;
            }
            lock (_lock)
            {
                string messageId = model.SendData == null ? null : model.SendData.MessageId;
                if (messageId != null && _unreadMessages.Any(m => m.SendData != null && m.SendData.MessageId == messageId))
                {
                    return false;
                }
                _unreadMessages.Add(model);
                return true;
            }
        }

        /// <summary>
        /// Number of messages kept for the chat.
        /// </summary>
        public int UnreadCount
        {
            get
            {
                lock (_lock)
                {
                    return _unreadMessages.Count;
                }
            }
        }

        /// <summary>
        /// Takes the kept messages, oldest first.
        /// </summary>
        public List<DisplayMessageModel> OutUnreadMessage()
        {
            lock (_lock)
            {
                var list = new List<DisplayMessageModel>(_unreadMessages);
                _unreadMessages.Clear();
                return list;
            }
        }

        /// <summary>
        /// Keeps a status receipt (read, withdrawn) for a message not yet shown.
        /// </summary>
        public void PutStatusMessage(StatusMessage message)
        {
            if (message == null)
            {
                return;
            }
            lock (_lock)
            {
                _statusMessages.Add(message);
            }
        }

        /// <summary>
        /// Takes the kept status receipts.
        /// </summary>
        public List<StatusMessage> OutStatusMessage()
        {
            lock (_lock)
            {
                var list = new List<StatusMessage>(_statusMessages);
                _statusMessages.Clear();
                return list;
            }
        }

        #endregion

        /// <summary>
        /// Drops the kept messages and receipts.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _unreadMessages.Clear();
                _statusMessages.Clear();
            }
        }
    }
}
