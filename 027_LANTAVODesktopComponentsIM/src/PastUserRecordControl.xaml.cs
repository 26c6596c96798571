/*
 * Shows one past chat contact as two lines. The first is the person's name. The second is a
 * company label for customers, a "CC" label for staff, or blank. Setting ToUserRecord queues
 * InitData on the dispatcher, and InitData fills both text blocks. For customers without a cached
 * company name, InitData may fetch the customer by service code, blocking for up to five seconds,
 * and stores the name it finds back on the receiver info. SearchContent builds its text from the
 * two filled lines.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class PastUserRecordControl : UserControl
    {
        public PastUserRecordControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so the named text blocks exist before
        /// InitData uses them.
        /// </summary>
        public PastUserRecordControl(UserChatRecord toUserRecord) : this()
        {
            this.ToUserRecord = toUserRecord;

        }

        private UserChatRecord _toUserRecord = null;
        public UserChatRecord ToUserRecord
        {
            get { return _toUserRecord; }
            set
            {
                // The check compares references, so setting the same record again does not refresh
                // the display.
                if (value != _toUserRecord)
                {
                    _toUserRecord = value;
                    var temp = _toUserRecord != null ? _toUserRecord.ReceiverInfo : null;
                    // BeginInvoke runs InitData later on the UI thread, so the texts are not
                    // filled yet when the setter returns. Each queued call reads the record that
                    // is current when it runs.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        InitData();

                    }));

                }
            }
        }

        private string _searchContent = null;
        internal string SearchContent
        {
            get
            {
                // A blank result is not kept. If both texts are empty, the value " " is whitespace
                // and is rebuilt on the next read. Once the value is non-blank it stays fixed,
                // even if the texts change later.
                if (string.IsNullOrWhiteSpace(_searchContent))
                {
                    _searchContent = displayName.Text + " " + userName.Text;
                }
                return _searchContent;
            }
        }

        private void InitData()
        {
            // With no record or no receiver, the name shows the "Unknown" resource and displayName
            // is left as it was.
            if (ToUserRecord == null || ToUserRecord.ReceiverInfo == null)
            {
                userName.Text = this.TryFindResource("Unknown") as string;
                userName.ToolTip = userName.Text;
                return;
            }
            var userInfo = ToUserRecord.ReceiverInfo;
            // A non-blank note name takes priority over the account name.
            userName.ToolTip = userName.Text = string.IsNullOrWhiteSpace(userInfo.NoteName) ? userInfo.Name : userInfo.NoteName;

            // Non-staff (customer) branch: the second line shows the company.
            if (!RolesUtils.CheckIsStaff(ToUserRecord.ToUserRole))
            {
                if (userInfo != null)
                {
                    var customerName = userInfo.CustomerName;
                    var customerService = userInfo.CustomerServiceCode;
                    // If the name is empty but a service code exists, the customer is looked up. A
                    // found name shows as "Name(Code)" and is written back to
                    // userInfo.CustomerName, so later calls skip the lookup. Otherwise only the
                    // code is shown.
                    if (string.IsNullOrEmpty(customerName))
                    {
                        if (!string.IsNullOrEmpty(customerService))
                        {
                            var customer = GetCustomer(customerService);
                            if (customer != null)
                            {
                                string customerDisPlayName;
                                if (!string.IsNullOrEmpty(customerDisPlayName = customer.CustomerName))
                                {
                                    customerName = userInfo.CustomerName = customerDisPlayName;
                                    displayName.ToolTip = displayName.Text = string.Format("{0}({1})", customerName, customerService);
                                    return;
                                }
                            }
                            displayName.ToolTip = displayName.Text = customerService;
                            return;
                        }
                        // Neither a name nor a service code is known, so the company line is
                        // cleared.
                        displayName.Text = string.Empty;
                        displayName.ToolTip = null;
                        return;
                    }
                    // A cached name is shown with its code. An empty code gives "Name()".
                    displayName.ToolTip = displayName.Text = string.Format("{0}({1})", customerName, customerService);
                    return;
                }
                displayName.Text = string.Empty;
                displayName.ToolTip = null;
                return;
            }
            // Staff branch: text chat records and virtual accounts show no second line. All other
            // staff records show the "CC" resource.
            if (ToUserRecord is TextChatRecord || ToUserRecord.IsVirtualAccount)
            {
                displayName.Text = string.Empty;
                displayName.ToolTip = null;
                return;
            }
            displayName.ToolTip = displayName.Text = this.TryFindResource("CC") as string;
        }

        /// <summary>
        /// Runs on the UI thread through InitData. Wait stops waiting after 5000 ms, but reading
        /// Result afterwards still blocks until the task finishes. Returns null and logs when the
        /// response or its Data is missing.
        /// </summary>
        private Customer GetCustomer(string serviceCode)
        {
            Customer customer = null;
            var customerService = new CustomerService().GetCustomer(serviceCode, ChatConst.CurrentUser.AccessToken);
            customerService.Wait(5000);
            if (customerService.Result != null && customerService.Result.Data != null)
            {
                customer = customerService.Result.Data;
            }
            else
            {
                // The error message is logged only when a response exists.
                LogHelper.ExceptionLog("Chat", "Error getting customer information", customerService.Result == null ? null : customerService.Result.ErrorMessage);
            }
            return customer;
        }
    }
}
