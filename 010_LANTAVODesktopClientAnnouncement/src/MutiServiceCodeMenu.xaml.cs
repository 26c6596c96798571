/*
 * Drop-down panel that lists the user's other service codes and lets the user bind a new one.
 * Initial fills the panel with one MutiServiceCodeControl per non-current code and forwards their
 * switch and delete events outward. Binding goes through a form: leaving the code box queries that
 * code's products asynchronously, and btnBind_Click validates all inputs before raising
 * ReferenceBindServiceCodeClick for the owner to carry out the binding. ChangeShowImage flips the
 * panel between list mode and form mode, and serviceRegion, set by the owner, decides whether a
 * password is asked for.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.WPF.Utility;
using SCP.Encryption;
using System.Resources;
using RestSharp;
using System.Windows.Threading;
using LANTAVO.Desktop.RestfulService.Authentication;
using LANTAVO.Desktop.RestfulService.MutiServiceCode;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.Client.Announcement;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Client.Announcement
{
    public partial class MutiServiceCodeMenu : UserControl
    {
        #region Inner Variable
        /// <summary>
        /// Codes the user already has, stored by Initial; CheckServiceCodeCanBind uses this list to
        /// reject duplicates.
        /// </summary>
        public List<UserHasServiceCodeInfo> myServiceCodesList;
        public event EventHandler ReferenceSwitchServiceCodeClick;
        public event EventHandler ReferenceDeleteServiceCodeClick;
        public event EventHandler ReferenceBindServiceCodeClick;
        /// <summary>
        /// Compared with "CN" to decide whether a password is required and whether the inner-code
        /// check runs; set by the owner.
        /// </summary>
        public string serviceRegion = "";
        /// <summary>
        /// Inner service codes, loaded in the constructor only outside the CN area; they stay null
        /// in the CN area, which skips the inner-code check.
        /// </summary>
        public List<InnerZentelixInfoServiceCode> innerZentelixInfoServiceCodeList;
        public bool isShowSwitch = true;
        #endregion

        #region Constructor
        public MutiServiceCodeMenu()
        {
            InitializeComponent();

            // Sets the add panel's minimum width from the session language: blank, zh-CN, zh-TW
            // and th-TH get 177, and any other language, such as en-US, gets 230.
            if ((!string.IsNullOrWhiteSpace(LANTAVO.Desktop.Core.Session.UserSession.Current.Language))
                && (!"zh-CN".Equals(LANTAVO.Desktop.Core.Session.UserSession.Current.Language))
                    && (!"zh-TW".Equals(LANTAVO.Desktop.Core.Session.UserSession.Current.Language)))
            {
                if ("th-TH".Equals(LANTAVO.Desktop.Core.Session.UserSession.Current.Language))
                {
                    this.spAdd.MinWidth = 177;
                }
                else
                {
                    this.spAdd.MinWidth = 230;
                }
            }
            else
            {
                this.spAdd.MinWidth = 177;
            }
            // Products are added to the combo box as objects, so it displays their productName and
            // reports their productCode as the selected value.
            this.cmbProductCode.DisplayMemberPath = "productName";
            this.cmbProductCode.SelectedValuePath = "productCode";
            if (LANTAVO.Desktop.Core.Session.UserSession.Current.IsCNArea)
            {
                // In the CN area the add button is hidden and the inner code list is never loaded.
                this.btnAddServiceCode.Visibility = Visibility.Collapsed;      
            }
            else
            {
                //查询内部服务代号
                this.innerZentelixInfoServiceCodeList = InnerZentelixInfoHelper.GetInnerZentelixServiceCode(LANTAVO.Desktop.Core.Session.UserSession.Current.Token,
                                                                            LANTAVO.Desktop.Core.Session.UserSession.Current.Sid, LANTAVO.Desktop.Core.Session.UserSession.Current.ServiceRegion);
            }
        }
        #endregion

        #region inner event

        /// <summary>
        /// Rebuilds the list from scratch, so repeated calls do not stack old tiles. The code
        /// flagged as current is skipped in the list, and tbNowServiceCode takes its text from the
        /// argument instead. If nothing remains, as with a null, empty or current-only list, the
        /// panel collapses.
        /// </summary>
        public void Initial(List<UserHasServiceCodeInfo> myServiceCodes, string currentCustomerServiceCode, bool isShowSwitch)
        {
            this.myServiceCodesList = myServiceCodes;
            this.tbNowServiceCode.Text = currentCustomerServiceCode;
            //加载客服代号列表

            this.wpServiceCode.Children.Clear();
            int count = 0;
            if (myServiceCodes != null && myServiceCodes.Count > 0)
            {
                foreach (UserHasServiceCodeInfo serviceCode in myServiceCodes)
                {
                    if (!serviceCode.currentCustomerServiceCode)
                    {
                        MutiServiceCodeControl msc = new MutiServiceCodeControl();
                        msc.serviceCode = serviceCode.customerServiceCode;
                        msc.isShowSwitch = isShowSwitch;
                        msc.isApproving = serviceCode.approved;
                        // The menu subscribes to each tile and re-raises its events, so owners
                        // only need to subscribe to the menu.
                        msc.ReferenceSwitchServiceCodeClick += Msc_ReferenceSwitchServiceCodeClick;
                        msc.ReferenceDeleteServiceCodeClick += Msc_ReferenceDeleteServiceCodeClick;
                        wpServiceCode.Children.Add(msc);
                        count++;
                    }

                }
            }
            if (this.wpServiceCode.Children.Count > 0)
            {
                this.wpServiceCode.Visibility = Visibility.Visible;
            }
            else
            {
                this.wpServiceCode.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 改变图片显示
        /// </summary>
        public void ChangeShowImage(bool isShowSwitch)
        {
            // Passing false switches to form mode: tiles hide their switch border, the add form
            // shows and the add button hides. Passing true restores list mode.
            foreach (MutiServiceCodeControl msc in wpServiceCode.Children)
            {
                msc.isShowSwitch = isShowSwitch;
                msc.ShowSwitchImg();
            }
            this.spAddServiceCode.Visibility = isShowSwitch == false ? Visibility.Visible : Visibility.Collapsed;
            this.btnAddServiceCode.Visibility = isShowSwitch == false ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Opens the bind form. In the CN region the user must first confirm the prompt, and the
        /// password grid stays hidden; in other regions the password grid is shown without asking.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ("CN".Equals(this.serviceRegion))
            {
                //中国地区服务器不需要输入密码
                MessageBoxResult result = ScpMessageBox.Show("如需变更客服代号，请勿使用此功能，直接联系客服专员协助处理！\r\n此功能仅适用于身兼多家企业或所在企业拥有多个客代的用户，在[绑定新客服代号]后联系客服专员审核，待审核成功后即可通过切换客代的方式使用云管家。是否需要绑定？", this.TryFindResource("Tip") as string, ScpMessageButtonType.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    this.gridPWD.Visibility = Visibility.Collapsed;
                    ChangeShowImage(false);
                }
            }
            else
            {
                this.gridPWD.Visibility = Visibility.Visible;
                ChangeShowImage(false);
            }
        }

        private void btnBind_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in this order and stop at the first failure with a message: code present,
            // password present outside CN, product chosen, then the duplicate and inner-code
            // rules.
            if (string.IsNullOrWhiteSpace(this.tbxServiceCode.Text))
            {
                ScpMessageBox.Show(this.TryFindResource("labSelectServiceCode2") as string, MessageBoxImage.Asterisk);
                return;
            }
            //pwd不为空
            if (!"CN".Equals(this.serviceRegion))
            {
                if (string.IsNullOrWhiteSpace(this.txtServiceCodePWD.Password))
                {
                    ScpMessageBox.Show(this.TryFindResource("labSelectServiceCodePWD2") as string, MessageBoxImage.Asterisk);
                    return;
                }
            }
            if (this.cmbProductCode.SelectedIndex == -1)
            {
                ScpMessageBox.Show(this.TryFindResource("labSelectProductCode") as string, MessageBoxImage.Asterisk);
                return;
            }

            if (!CheckServiceCodeCanBind())   //检查服务代号是否可以绑定
            {
                return;
            }
            //后续调用ws，通知外部，进行后续流程
            if (ReferenceBindServiceCodeClick != null)
            {
                // Inputs are cleared only after the event returns, so they still hold the entered
                // values while handlers run.
                ReferenceBindServiceCodeClick(sender, EventArgs.Empty);
            }

            //清空输入数据
            this.tbxServiceCode.Text = "";
            this.txtServiceCodePWD.Password = "";
            this.lblServiceCodePWD.Visibility = Visibility.Visible;
            // Items were added directly rather than bound, so clearing them empties the product
            // list until the next lookup.
            this.cmbProductCode.Items.Clear();
            this.cmbProductCode.SelectedIndex = -1;
            //恢复显示
            ChangeShowImage(true);
        }

        /// <summary>
        /// Resets the form in the same way as a successful bind, but raises no event.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //清空输入数据
            this.tbxServiceCode.Text = "";
            this.txtServiceCodePWD.Password = "";
            this.lblServiceCodePWD.Visibility = Visibility.Visible;
            this.cmbProductCode.Items.Clear();
            this.cmbProductCode.SelectedIndex = -1;
            //恢复显示
            ChangeShowImage(true);
        }

        private void Msc_ReferenceSwitchServiceCodeClick(object sender, EventArgs e)
        {
            if (ReferenceSwitchServiceCodeClick != null)
            {
                ReferenceSwitchServiceCodeClick(sender, EventArgs.Empty);
            }
        }

        private void Msc_ReferenceDeleteServiceCodeClick(object sender, EventArgs e)
        {
            if (ReferenceDeleteServiceCodeClick != null)
            {
                ReferenceDeleteServiceCodeClick(sender, EventArgs.Empty);
            }
        }

        private void tbxServiceCode_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank code clears the text and the product list and sends no request; any other
            // code triggers a product lookup.
            string serviceCode = this.tbxServiceCode.Text;
            if (string.IsNullOrWhiteSpace(serviceCode))
            {
                this.tbxServiceCode.Text = string.Empty;
                this.cmbProductCode.Items.Clear();
                this.cmbProductCode.SelectedIndex = -1;
                return;
            }

            ReloadDefaultProduct(serviceCode);
        }

        private void ReloadDefaultProduct(string serviceCode)
        {
            // The trimmed code is written back to the box, so the later bind checks and this
            // request see the same value; for example, " A1 " becomes "A1".
            this.tbxServiceCode.Text = serviceCode = serviceCode.Trim();
            Spinner spinner = new Spinner();
            spinner.Owner = Window.GetWindow(this);

            IMutiServiceCodeService service = new MutiServiceCodeService();
            // Runs the lookup with a spinner owned by this control's window. The result goes to
            // GetProductInfosResponseHandler, and request failures go to RequestErrorHandler.
            new AsyncRequestExecuter<MyProductCodeResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(service.GetUserProductCodeByServiceCode(serviceCode, LANTAVO.Desktop.Core.Session.UserSession.Current.Language))
                .UseResponseHander(GetProductInfosResponseHandler)
                .Error(RequestErrorHandler)
                .Execute();
        }

        private void GetProductInfosResponseHandler(MyProductCodeResponse products)
        {
            // The update is dispatched to the control's thread, because WPF controls can only be
            // changed on the thread that owns them.
            this.Dispatcher.Invoke(new Action(() =>
            {
                var items = this.cmbProductCode.Items;
                // Old products are cleared before the result is checked, so a failed lookup leaves
                // the list empty instead of showing products of a previous code.
                items.Clear();
                if (products == null)
                {
                    ScpMessageBox.Show(ResponseCode.INTERNAL_ERROR.Msg, MessageBoxImage.Error);
                }
                else if ("0" != products.Code)
                {
                    ScpMessageBox.Show(Window.GetWindow(this), this.TryFindResource("CustomerProductERROR") as string, MessageBoxImage.Error);
                }
                else
                {
                    // Only a Code of "0" fills the list; a null response or any other code shows
                    // an error instead.
                    foreach (var product in products.productCodes)
                    {
                        items.Add(product);
                    }
                }
            }));
        }

        private void RequestErrorHandler(IRestResponse<MyProductCodeResponse> response)
        {
            string errorMsg;
            // A recognised general error supplies its own message; otherwise the response's
            // ErrorMessage is shown.
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
            }));
        }

        private void txtServiceCodePWD_GotFocus(object sender, RoutedEventArgs e)
        {
            this.lblServiceCodePWD.Visibility = Visibility.Collapsed;
            // Runs the duplicate and inner-code checks early, so the user is warned on entering
            // the password. The result is ignored here and checked again on bind.
            CheckServiceCodeCanBind();
        }

        private void txtServiceCodePWD_LostFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder label returns only when no password was typed.
            if (string.IsNullOrEmpty(this.txtServiceCodePWD.Password))
            {
                this.lblServiceCodePWD.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns false without a message for a blank code. Returns false with a message for a
        /// code already in myServiceCodesList, or, outside CN, for an inner code of the same region
        /// when the user name is not an inner email. Matching is exact and case-sensitive after the
        /// input is trimmed.
        /// </summary>
        private bool CheckServiceCodeCanBind()
        {
            string serviceCode = this.tbxServiceCode.Text.Trim();
            if (string.IsNullOrWhiteSpace(serviceCode))
            {
                return false;
            }
            if (myServiceCodesList != null && myServiceCodesList.Count > 0)
            {
                bool serviceCodeIsBind = false;
                myServiceCodesList.ForEach(x =>
                {
                    // Every bound code is compared, including the current one.
                    if (!string.IsNullOrEmpty(x.customerServiceCode) && x.customerServiceCode.Equals(serviceCode))
                    {
                        serviceCodeIsBind = true;
                    }
                });
                if (serviceCodeIsBind)
                {
                    ScpMessageBox.Show(this.TryFindResource("ServiceCodeHasBind") as string, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            if (!"CN".Equals(this.serviceRegion) && innerZentelixInfoServiceCodeList != null && innerZentelixInfoServiceCodeList.Count > 0)
            {
                //外部用户绑定非CN国家服务器,检查绑定的服务代号是否为内部服务代号
                if (!RegexUtil.IsZentelixEmail(UserSession.Current.UserName))
                {
                    bool isZentelixServiceCode = false;
                    innerZentelixInfoServiceCodeList.ForEach(x =>
                    {
                        // Example: in region TH, an entry with serviceRegion TH and serviceCode A1
                        // rejects A1, while the same code listed only under another region passes.
                        if (this.serviceRegion.Equals(x.serviceRegion) && !string.IsNullOrEmpty(x.serviceCode) && x.serviceCode.Equals(serviceCode))
                        {
                            isZentelixServiceCode = true;
                        }
                    });
                    if (isZentelixServiceCode)
                    {
                        ScpMessageBox.Show(this.TryFindResource("ServiceCodeIsInner") as string, MessageBoxImage.Asterisk);
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion
    }
}
