/*
 * Shows one chat partner from a UserChatRecord as two labels (name, and company or role) and a
 * coloured status dot with a tooltip. The constructor subscribes to the record's status and
 * receiver-info events, and both handlers redraw through the Dispatcher. DisposeEvents removes
 * those subscriptions. SearchContent caches the joined label text, and every path that rebuilds
 * the labels clears that cache first, so the next read picks up the new text.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// A row of the chat list: the receiver's name (note name first), company or role, and online
    /// state, kept up to date from the record.
    /// </summary>
    public partial class UserRecordControl : UserControl
    {
        /// <summary>
        /// Set by the caller: when true, receiver info with a blank Name is treated as missing, and
        /// the row falls back to the user id.
        /// </summary>
        private readonly bool _isNullUserInfo;

        public UserRecordControl(UserChatRecord toUserRecord, bool isNullUserInfo)
        {
            InitializeComponent();
            _isNullUserInfo = isNullUserInfo;
            ToUserRecord = toUserRecord;
            // Through these handlers the record keeps a reference to this control until
            // DisposeEvents removes them.
            toUserRecord.UserStatusChanged += ToUserRecord_UserStatusChanged;
            toUserRecord.ReceiverInfoChanged += ToUserRecord_ReceiverInfoChanged;
            InitData();
            ShowStatus();
        }

        public UserChatRecord ToUserRecord { get; private set; }

        private string _searchContent = null;

        /// <summary>
        /// The two labels as one text, e.g. "Acme(C01) Tom", for the list search.
        /// </summary>
        internal string SearchContent
        {
            get
            {
                // Rebuilt while blank: with both labels empty the joined text is a single space,
                // so it is rebuilt on every read until a label gets text.
                if (string.IsNullOrWhiteSpace(_searchContent))
                {
                    _searchContent = displayName.Text + " " + userName.Text;
                }
                return _searchContent;
            }
        }

        public void DisposeEvents()
        {
            ToUserRecord.UserStatusChanged -= ToUserRecord_UserStatusChanged;
            ToUserRecord.ReceiverInfoChanged -= ToUserRecord_ReceiverInfoChanged;
        }

        public void ReloadMultiLanguage()
        {
            _searchContent = null;
            InitData();
        }

        private void ToUserRecord_UserStatusChanged(object sender, EventArgs e)
        {
            // The redraw is queued on the control's Dispatcher instead of running inside the event
            // call.
            Dispatcher.BeginInvoke(new Action(ShowStatus));
        }

        private void ToUserRecord_ReceiverInfoChanged(object sender, ReceiverInfoChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _searchContent = null;
                InitData();
            }));
        }

        private void ShowStatus()
        {
            bool online = ToUserRecord.ToUserStatus;
            statusDot.Fill = online ? Brushes.LimeGreen : Brushes.Gray;
            // TryFindResource gives null for a missing key, which leaves the tooltip empty.
            statusDot.ToolTip = TryFindResource(online ? "Online" : "Offline") as string;
        }

        /// <summary>
        /// As in PastUserRecordControl: the first line shows the note name when set, else the name
        /// (or the user id when no details could be had); customers get "company(service code)" on
        /// the second line, staff the "CC" text unless the receiver is a virtual desk.
        /// </summary>
        private void InitData()
        {
            var userInfo = ToUserRecord.ReceiverInfo;
            // && binds tighter than ||: the fallback runs when there is no info at all, or when
            // blank names count as missing and Name is blank. The second label keeps whatever it
            // showed before.
            if (userInfo == null || _isNullUserInfo && string.IsNullOrWhiteSpace(userInfo.Name))
            {
                userName.Text = string.IsNullOrEmpty(ToUserRecord.ToUserId) ? TryFindResource("Unknown") as string : ToUserRecord.ToUserId;
                userName.ToolTip = userName.Text;
                return;
            }
            // A non-blank note name wins: Name "Tom" with note name "Boss" shows "Boss".
            userName.ToolTip = userName.Text = string.IsNullOrWhiteSpace(userInfo.NoteName) ? userInfo.Name : userInfo.NoteName;

            if (ToUserRecord.IsVirtualAccount)
            {
                displayName.Text = string.Empty;
                displayName.ToolTip = null;
                return;
            }
            // Staff receivers get the CC resource text at the end; every other role takes the
            // customer branch.
            if (!RolesUtils.CheckIsStaff(ToUserRecord.ToUserRole))
            {
                var customerName = userInfo.CustomerName;
                var customerService = userInfo.CustomerServiceCode;
                if (string.IsNullOrEmpty(customerName))
                {
                    if (!string.IsNullOrEmpty(customerService))
                    {
                        // The lookup can block for up to 5 seconds while the labels are built.
                        var customer = GetCustomer(customerService);
                        if (customer != null && !string.IsNullOrEmpty(customer.CustomerName))
                        {
                            // Stored back into the receiver info, so later rebuilds find the name
                            // without another lookup; e.g. "Acme" and "C01" show "Acme(C01)".
                            customerName = userInfo.CustomerName = customer.CustomerName;
                            displayName.ToolTip = displayName.Text = string.Format("{0}({1})", customerName, customerService);
                            return;
                        }
                        // Only the service code is known, so the label shows just that, e.g.
                        // "C01".
                        displayName.ToolTip = displayName.Text = customerService;
                        return;
                    }
                    displayName.Text = string.Empty;
                    displayName.ToolTip = null;
                    return;
                }
                // The stored name is used as it is; with no service code the label reads e.g.
                // "Acme()".
                displayName.ToolTip = displayName.Text = string.Format("{0}({1})", customerName, customerService);
                return;
            }
            displayName.ToolTip = displayName.Text = TryFindResource("CC") as string;
        }

        private Customer GetCustomer(string serviceCode)
        {
            var task = new CustomerService().GetCustomer(serviceCode, ChatConst.CurrentUser.AccessToken);
            // Waits at most 5 seconds; a timed-out or empty reply is logged and gives null, so
            // InitData shows just the service code.
            task.Wait(5000);
            if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && task.Result != null && task.Result.Data != null)
            {
                return task.Result.Data;
            }
            LogHelper.ExceptionLog("Chat", "Error getting customer information", task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && task.Result != null ? task.Result.ErrorMessage : null);
            return null;
        }
    }
}
