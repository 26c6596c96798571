/*
 * Lets the user pick a text-service staff member for a customer and product in a dialog that
 * reports through DialogResult. On load it fetches the customer's products into the combo box and
 * selects the product passed in, which raises SelectionChanged. That handler checks the customer's
 * service contract for the chosen product and, only if the check passes, loads that product's
 * service-group staff into the list box. On failure it shows a message and sets the combo box back
 * to the product the dialog was opened with. OK copies the chosen staff member's id, name and work
 * number into the StaffUserInfo given to the constructor, while ContactContext serves as the bound
 * data context.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.IM.Chat
{
    /// <summary>
    /// TextServiceStaffListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TextServiceStaffListWindow : WindowBase
    {
        private UserSession _userSession;
        /// <summary>
        /// These follow the combo box selection, not the constructor value;
        /// comBoProdoct_SelectionChanged updates both.
        /// </summary>
        internal string ProductCode { get { return _productCode; } }
        internal string ProductCategory { get { return _productCategory; } }

        private EsCloudDateTimeService _esCloudDateTimeSrv;
        private ContactContext _contactContext = new ContactContext();

        StaffUserInfo _staffUserInfo;

        private string _customerServiceCode = "";

        private string _productCode = "";

        private string _productCategory = "";

        /// <summary>
        /// Product code from the constructor, left unchanged so a failed contract check can put the
        /// combo box back on it.
        /// </summary>
        private string _oriProductCode = "";

        /// <summary>
        /// Passed on to the service-group lookup only.
        /// </summary>
        private string _serviceRegion;

        /// <summary>
        /// UserId, FullName and WorkNo forward to _contactContext, so setting them raises
        /// PropertyChanged for the bindings.
        /// </summary>
        public string UserId
        {
            get { return _contactContext.UserId; }
            set { _contactContext.UserId = value; }
        }

        public string FullName
        {
            get { return _contactContext.FullName; }
            set { _contactContext.FullName = value; }
        }

        public string WorkNo
        {
            get { return _contactContext.WorkNo; }
            set { _contactContext.WorkNo = value; }
        }

        private IUserService _userSrv;
        /// <summary>
        /// Created on first use and reused for every later request.
        /// </summary>
        private IUserService UserSrv
        {
            get
            {
                if (_userSrv == null)
                {
                    _userSrv = new UserService();
                }
                return _userSrv;
            }
        }
        private ICustomerService _customerSrv;
        /// <summary>
        /// Same lazy creation as UserSrv.
        /// </summary>
        private ICustomerService CustomerSrv
        {
            get
            {
                if (_customerSrv == null)
                {
                    _customerSrv = new CustomerService();
                }
                return _customerSrv;
            }
        }
        public TextServiceStaffListWindow()
        {
            InitializeComponent();
            // The service-group request takes its access token from this cached session, while the
            // contract check reads ChatConst.CurrentUser directly.
            this._userSession = ChatConst.CurrentUser;
            this._esCloudDateTimeSrv = EsCloudDateTimeService.Instence();
        }

        public TextServiceStaffListWindow(StaffUserInfo staffUserInfo, string CustomerServiceCode, string productCode, string serviceRegion)
            : this()
        {
            // The combo box shows ProductCategory, but its SelectedValue is ProductCode, which
            // lets the failure path reselect a product by its code.
            comBoProdoct.DisplayMemberPath = "ProductCategory";
            comBoProdoct.SelectedValuePath = "ProductCode";
            _productCode = productCode;
            _serviceRegion = serviceRegion;
            _staffUserInfo = staffUserInfo;
            // Clears the bound fields so the form starts blank whatever staffUserInfo holds.
            _contactContext.UserId = string.Empty;
            _contactContext.FullName = string.Empty;
            _contactContext.WorkNo = string.Empty;
            _oriProductCode = productCode;
            _customerServiceCode = CustomerServiceCode;
            this.DataContext = _contactContext;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var productInfoListTask = new CustomerProductService().GetProductInfos(_customerServiceCode, "");
            // This blocks the UI thread for up to 5 seconds. The combo box is filled only when the
            // task completes in time with no exception, the response has no ErrorException, and Data is not null.
            // Otherwise it stays empty and no staff are loaded.
            try
            {
                productInfoListTask.Wait(5000);
            }
            catch (AggregateException)
            {
            }
            if (productInfoListTask.IsCompleted && !productInfoListTask.IsCanceled
                                && productInfoListTask.Exception == null
                                && (productInfoListTask.Result).ErrorException == null
                                  && productInfoListTask.Result.Data != null)
            {
                // Items are added directly rather than bound, so SelectedItem is the ProductInfo
                // object itself.
                foreach (ProductInfo item in productInfoListTask.Result.Data)
                {
                    this.comBoProdoct.Items.Add(item);
                }

                // FindIndex gives -1 when the starting product is not in the list, which leaves
                // nothing selected and loads no staff; otherwise this selection raises
                // SelectionChanged and starts the contract check.
                comBoProdoct.SelectedIndex = productInfoListTask.Result.Data.FindIndex(p => p.ProductCode == _productCode);
            }
        }

        private void comBoProdoct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProductInfo curSelectedPI = this.comBoProdoct.SelectedItem as ProductInfo;
            // Null when the selection is cleared, for example at index -1, in which case nothing
            // is reloaded.
            if (curSelectedPI == null)
            {
                return;
            }

            _productCode = curSelectedPI.ProductCode;
            _productCategory = curSelectedPI.ProductCategory;

            // The old staff list is cleared before the check, so a failed check leaves it empty.
            alluserListBox.Items.Clear();

            // Both locals are captured by the handlers below; the finally handler reads them to
            // decide whether to report and revert.
            string errorMsg = string.Empty;
            bool isSuccess = false;

            //检查customer服务有效性
            new AsyncRequestExecuter<RestfulService.Account.CustomerServiceInfo>().ConfigureRequest(
                                                                    CustomerSrv.CustomerServiceInfo(_customerServiceCode, _productCode, ChatConst.CurrentUser.AccessToken)
                                                              ).UseResponseHander(
                                                                  (res) =>
                                                                  {
                                                                      if (res == null)
                                                                      {
                                                                          return;
                                                                      }

                                                                      // Both flags equal to "0" means the customer has
                                                                      // neither owner service nor text service for this
                                                                      // product.
                                                                      if ("0".Equals(res.HasOwnerService) && "0".Equals(res.HasTextService))
                                                                      {
                                                                          errorMsg = string.Format(TryFindResource("CustomerServiceNoTextService") as string, _productCategory);

                                                                          return;
                                                                      }
                                                                      var proStatus = res.ContractState;
                                                                      var contractDate = res.ContractExprityDate;

                                                                      DateTime tempTime;
                                                                      // ContractExprityDate is read as yyyyMMdd; appending
                                                                      // 235959 makes it the last second of that day, so
                                                                      // the contract stays valid through the whole expiry
                                                                      // day. A blank or unparsable value counts as
                                                                      // expired, and the message then shows no date.
                                                                      if (string.IsNullOrWhiteSpace(contractDate)
                                                                              || !DateTime.TryParseExact(contractDate + "235959", "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out tempTime))
                                                                      {
                                                                          errorMsg = string.Format(TryFindResource("CustomerServiceContactOutDate") as string, _productCategory, string.Empty);
                                                                          return;
                                                                      }
                                                                      // State "C", in any letter case, extends the expiry
                                                                      // by 30 days: a contract ending on the 1st of a
                                                                      // month stays valid until 23:59:59 thirty days
                                                                      // later.
                                                                      if ("C".Equals(proStatus, StringComparison.InvariantCultureIgnoreCase))
                                                                      {
                                                                          tempTime = tempTime.AddDays(30);
                                                                      }

                                                                      // Compared with the time service's LocalNow, not the
                                                                      // machine clock.
                                                                      if (tempTime < _esCloudDateTimeSrv.LocalNow)
                                                                      {
                                                                          errorMsg = string.Format(TryFindResource("CustomerServiceContactOutDate") as string, _productCategory, tempTime.ToString("yyyy/MM/dd HH:mm:ss"));
                                                                          return;
                                                                      }

                                                                      isSuccess = true;
                                                                      // Staff are loaded only after every check above has
                                                                      // passed.
                                                                      LoadtextServiceStaffInfoByProductCode();
                                                                  }
                                                            ).Error(
                                                                  (response) =>
                                                                  {
                                                                      if (response.ErrorException != null)
                                                                      {
                                                                          LogHelper.ExceptionLog("Chat", "get customer info display error", response.ErrorException);
                                                                      }
                                                                      LogHelper.ExceptionLog("Chat", "get customer info display error", response.Content);
                                                                      // Runs on the window's dispatcher; a general error
                                                                      // message taken from the response replaces the
                                                                      // connection-error text whenever
                                                                      // TryAnalysisGeneralError finds one.
                                                                      this.Dispatcher.Invoke(new Action(() =>
                                                                      {
                                                                          if (!ResponseErrorHelper.TryAnalysisGeneralError<RestfulService.Account.CustomerServiceInfo>(response, out errorMsg, TryFindResource("GetCustomerInfo") as string))
                                                                          {
                                                                              errorMsg = TryFindResource("GetCustomerInfoConnectError") as string;
                                                                          }
                                                                          ScpMessageBox.Show(errorMsg, MessageBoxImage.Hand);
                                                                      }));
                                                                  }
                                                              ).SetFinallyHandler(() =>
                                                              {
                                                                  // Runs after either handler. Any path that did not
                                                                  // set isSuccess shows errorMsg and selects the
                                                                  // original product again, which raises
                                                                  // SelectionChanged and repeats the check when that
                                                                  // product differs from the current one.
                                                                  if (!isSuccess)
                                                                  {
                                                                      this.Dispatcher.Invoke(new Action(() =>
                                                                      {
                                                                          ScpMessageBox.Show(errorMsg, MessageBoxImage.Exclamation);
                                                                          comBoProdoct.SelectedValue = _oriProductCode;
                                                                      }));
                                                                  }
                                                              }
                                                            ).Execute();
        }


        private void LoadtextServiceStaffInfoByProductCode()
        {
            // Reads _productCode and _serviceRegion from fields, so it must run after
            // SelectionChanged has updated the product code.
            ServiceGroupInfo serviceGroupInfo = GetServiceGroup(_userSession.UserId, _productCode,_serviceRegion);
            if (serviceGroupInfo != null && serviceGroupInfo.GroupStaffUserInfos != null)
            {
                List<StaffUserInfo> serviceGroupStaffList = serviceGroupInfo.GroupStaffUserInfos;
                // Uses the dispatcher so the list box is changed on its own thread, whichever
                // thread runs the response handler.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    alluserListBox.Items.Clear();
                    foreach (StaffUserInfo itemModel in serviceGroupStaffList)
                    {
                        // Each staff member becomes a ListBoxItem wrapping a
                        // TextServiceStaffControl, with a light gray bottom border as a row
                        // separator; btnOK_Click later reads the id, name and work number back
                        // from that control.
                        ListBoxItem userItem = new ListBoxItem();
                        TextServiceStaffControl control = new TextServiceStaffControl();
                        control.Userid = itemModel.UserId;
                        control.Username = itemModel.FullName;
                        control.Workno = itemModel.WorkNo;
                        userItem.Content = control;
                        userItem.BorderThickness = new Thickness(0, 0, 0, 1);
                        userItem.BorderBrush = Brushes.LightGray;
                        this.alluserListBox.Items.Add(userItem);
                    }
                }));
            }
        }

        private ServiceGroupInfo GetServiceGroup(string userId, string productCode, string serviceRegion)
        {
            // Stays null unless the response handler receives a non-null result, so the caller
            // gets null on an empty response or an error.
            ServiceGroupInfo serviceGroupInfo = null;

            // Builds a log prefix that names the inputs, for example "userId:u1 productCode:p1
            // serviceRegion:r1 get service group", with " fail, ..." or " error." appended as the
            // handlers run.
            StringBuilder sbLogContent = new StringBuilder("userId:");
            sbLogContent.Append(userId);
            sbLogContent.Append(" productCode:");
            sbLogContent.Append(productCode);
            sbLogContent.Append(" serviceRegion:");
            sbLogContent.Append(serviceRegion);
            sbLogContent.Append(" get service group");

            // Sets a 3000 ms request timeout; serviceGroupInfo is returned as soon as ExecuteSynch
            // comes back, so the method sees only what the handlers wrote before then.
            new AsyncRequestExecuter<ServiceGroupInfo>().SetRequestTimeOut(3000).ConfigureRequest(
                                                        UserSrv.GetServiceGroupInfoByUserId(_userSession.AccessToken, userId, productCode, serviceRegion)
                                                         ).UseResponseHander((ServiceGroupInfo res) =>
                                                         {
                                                             if (res == null)
                                                             {
                                                                 sbLogContent.Append(" fail, response is empty.");
                                                                 // An empty response has no exception, so the stack
                                                                 // trace at this point is logged in its place.
                                                                 LogHelper.ExceptionLog("Chat", sbLogContent.ToString(), new StackTrace().ToString());
                                                                 return;
                                                             }

                                                             serviceGroupInfo = res;
                                                         }
                                                         ).Error((IRestResponse<ServiceGroupInfo> response) =>
                                                         {
                                                             // Collects the exception text, if there is one, and
                                                             // then the raw response body for the log entry.
                                                             StringBuilder sbResult = new StringBuilder();

                                                             var ex = response.ErrorException;
                                                             if (ex != null)
                                                             {
                                                                 sbResult.AppendLine(ex.ToString());
                                                             }
                                                             sbResult.Append(response.Content);
                                                             sbLogContent.Append(" error.");
                                                             LogHelper.ExceptionLog("Chat", sbLogContent.ToString(), sbResult.ToString());
                                                         }
                                                         ).ExecuteSynch(true);
            return serviceGroupInfo;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected, the dialog stays open.
            ListBoxItem selectedItem = this.alluserListBox.SelectedItem as ListBoxItem;
            if (selectedItem == null)
            {
                return;
            }
            TextServiceStaffControl staffControl = selectedItem.Content as TextServiceStaffControl;

            if (staffControl == null)
            {
                return;
            }
            // Fills the StaffUserInfo the constructor received; setting DialogResult to true then
            // closes a window shown with ShowDialog and reports success.
            _staffUserInfo.UserId = staffControl.Userid;
            _staffUserInfo.FullName = staffControl.Username;
            _staffUserInfo.WorkNo = staffControl.Workno;

            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void alluserListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click confirms; it goes through btnOK_Click, so the same
            // selection checks apply.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            this.btnOK_Click(this.btnOK, new RoutedEventArgs(ButtonBase.ClickEvent));
        }
    }

    /// <summary>
    /// Serves as the dialog's DataContext; each setter stores the value and raises PropertyChanged
    /// with its own property name, even when the value has not changed.
    /// </summary>
    public class ContactContext : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private string _userId;
        public string UserId
        {
            get { return _userId; }
            set
            {
                _userId = value;
                if (PropertyChanged != null)
                {
                    // The name passed here must match the property name for WPF bindings to
                    // refresh.
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UserId"));
                }
            }
        }

        private string _fullName;
        public string FullName
        {
            get
            {
                return _fullName;
            }
            set
            {
                _fullName = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("FullName"));
                }
            }
        }

        private string _workNo;
        public string WorkNo
        {
            get
            {
                return _workNo;
            }
            set
            {
                _workNo = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("WorkNo"));
                }
            }
        }
    }
}
