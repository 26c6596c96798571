/*
 * Collects invoice details for an order in a WPF dialog and submits an invoice application. On
 * load it fetches the customer's last saved invoice details for the session's service code and
 * pre-fills the text boxes when some come back. On confirm, Validator marks each empty field and
 * checks the phone format. GetData then copies the boxes into the shared invoice field, and the
 * apply request runs through AsyncRequestExecuter behind a spinner owned by this window.
 * orderService and invoice are only assigned in Window_Loaded, so the confirm handler relies on
 * the load having run first.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// InvoiceApplyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InvoiceApplyWindow :WindowBase
    {
        /// <summary>
        /// Log category passed to every LogHelper.ExceptionLog call in this window.
        /// </summary>
        private const string LOG_NAME = "Mall";

        /// <summary>
        /// Created in Window_Loaded and filled by GetData right before submission; recipient, phone
        /// and delivery address are not stored on it but passed to ApplyInvoice as separate
        /// arguments.
        /// </summary>
        private Invoice invoice;
        private IOrderService orderService;
        /// <summary>
        /// Order the invoice is applied for; set through the second constructor or by the caller
        /// before the dialog is shown, and forwarded unchanged to ApplyInvoice.
        /// </summary>
        public string OrderId { get; set; }

        public InvoiceApplyWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs before OrderId is
        /// assigned.
        /// </summary>
        public InvoiceApplyWindow(string orderId):this()
        {
            this.OrderId = orderId;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //加载数据
            //绑定数据
            orderService = ServiceFactory.OrderService;
            invoice = new Invoice();

            // The lookup is keyed by the current session's service code and authorised with its
            // access token.
            var getCustomerResponse = orderService.GetCustomerInvoiceByServiceCode(UserSession.Current.ServiceCode,
                UserSession.Current.AccessToken);
            // Blocks the loading window for at most five seconds before the result is inspected.
            getCustomerResponse.Wait(5000);
            // A transport exception or a response code of "404" both abort pre-filling, leaving
            // every box empty for manual entry.
            if (getCustomerResponse.Result.ErrorException != null||getCustomerResponse.Result.Data.Code == "404")
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCustomerInvoiceERROR") as string,
                    getCustomerResponse.Result.ErrorException);
                // Data can be null when the request itself failed, so the server's ErrMsg is only
                // logged when a payload exists.
                if (getCustomerResponse.Result.Data != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCustomerInvoiceERROR") as string,
                        getCustomerResponse.Result.Data.ErrMsg);
                }
                return;
            }
            var customerInvoice = getCustomerResponse.Result.Data.CustomerInvoice;
            // No saved invoice means nothing to pre-fill; the form simply starts blank.
            if (customerInvoice != null)
            {
                SetBinding(customerInvoice);
            }
        }

        /// <summary>
        /// 绑定上次的发票信息
        /// </summary>
        /// <param name="customerInvoice"></param>
        private void SetBinding(CustomerInvoice customerInvoice)
        {
            // Also fills recipient, delivery address and phone, which GetData does not copy back
            // into invoice because they travel as separate request arguments.
            companyTex.Text = customerInvoice.CompanyName;
            companyAddrTex.Text = customerInvoice.CompanyAddress;
            bankAccountTex.Text = customerInvoice.BankAccount;
            bankNameTex.Text = customerInvoice.BankName;
            bankNoTex.Text = customerInvoice.BankNo;
            taxNoTex.Text = customerInvoice.TaxNo;
            receiveTex.Text = customerInvoice.Recipient;
            receiveAddrTex.Text = customerInvoice.DeliveryAddress;
            telTex.Text =customerInvoice.Telphone;
        }

        //取数据
        private void GetData()
        {
            //发票的基本信息
            invoice.CompanyName = companyTex.Text;
            invoice.CompanyAddress = companyAddrTex.Text;
            invoice.BankAccount = bankAccountTex.Text;
            invoice.BankName = bankNameTex.Text;
            invoice.BankNo = bankNoTex.Text;
            invoice.TaxNo = taxNoTex.Text;
            // Every submitted invoice is marked Applying regardless of any earlier status.
            invoice.InvoiceStatus = InvoiceStatus.Applying;
            // True when isVat is checked, otherwise isVat1's state decides: isVat unchecked and
            // isVat1 checked gives true, both unchecked gives false.
            invoice.IsVat = isVat.IsChecked.Value == true ? isVat.IsChecked.Value : isVat1.IsChecked.Value;

        }
        //验证非空
        private bool Validator()
        {
            // Every field is checked even after one fails, so all error markers are refreshed in a
            // single pass rather than stopping at the first problem.
            bool result = true;
            // Trimming makes whitespace-only input count as empty.
            if (string.IsNullOrEmpty(companyTex.Text.Trim()))
            {
                companyError.Visibility = Visibility.Visible;
                result = false;
            }
            else
            {
                companyError.Visibility = Visibility.Hidden;
            }
            if (string.IsNullOrEmpty(companyAddrTex.Text.Trim()))
            {
                companyAddrError.Visibility = Visibility.Visible;
                result = false;
            }
            else
            {
                companyAddrError.Visibility = Visibility.Hidden;
            }
            if (string.IsNullOrEmpty(bankAccountTex.Text.Trim()))
            {
                bankAccountError.Visibility = Visibility.Visible;
                result = false;
            }
            else
            {
                bankAccountError.Visibility = Visibility.Hidden;
            }
            if (string.IsNullOrEmpty(bankNameTex.Text.Trim()))
            {
                bankNameError.Visibility = Visibility.Visible;
                result = false;
            }
            else
            {
                bankNameError.Visibility = Visibility.Hidden;
            }
            if (string.IsNullOrEmpty(bankNoTex.Text.Trim()))
            {
                bankNoError.Visibility = Visibility.Visible;
                result = false;
            }
            else
            {
                bankNoError.Visibility = Visibility.Hidden;
            }
            if (string.IsNullOrEmpty(taxNoTex.Text.Trim()))
            {
                taxNoError.Visibility = Visibility.Visible;
                result = false;
            }
            else
            {
                taxNoError.Visibility = Visibility.Hidden;
            }
            if (string.IsNullOrEmpty(receiveTex.Text.Trim()))
            {
                receiveError.Visibility = Visibility.Visible;
                result = false;
            }
            else
            {
                receiveError.Visibility = Visibility.Hidden;
            }
            if (string.IsNullOrEmpty(receiveAddrTex.Text.Trim()))
            {
                receiveAddrError.Visibility = Visibility.Visible;
                result = false;
            }
            else
            {
                receiveAddrError.Visibility = Visibility.Hidden;
            }
            // The phone field shares one error marker between two messages: the IsNull resource
            // text when blank and TelIsWrong when the format check fails.
            if (string.IsNullOrEmpty(telTex.Text.Trim()))
            {
                telError.Visibility = Visibility.Visible;
                telErrorText.Text = this.TryFindResource("IsNull") as string;
                result = false;
            }
            else
            if (!IsPhone(telTex.Text))
            {
                // IsPhone receives the untrimmed text, so leading or trailing spaces make an
                // otherwise valid number fail.
                telError.Visibility = Visibility.Visible;
                telErrorText.Text = this.TryFindResource("TelIsWrong") as string;
                result = false;
            }
            else
            {
                telError.Visibility = Visibility.Hidden;
            }
            return result;
        }
        private bool IsPhone(string input)
        {
            // Accepts 7 to 18 characters drawn only from digits, hyphens and ASCII or full-width
            // parentheses; "010-12345678" (12 characters) passes, "12345" is too short, and a
            // leading "+" fails.
            string pattern = "^[0-9-()（）]{7,18}$"; if (input == null || input == "")
            {
                return false;

            }

            Regex regex = new Regex(pattern);
            return regex.IsMatch(input);
        }

        private void confirmButton_Click(object sender, RoutedEventArgs e)
        {
            //填入订单Id
            if (Validator())
            {
                // Must run before the request is configured, because ApplyInvoice receives the
                // invoice object at that point.
                this.GetData();
                Spinner spinner = new Spinner();
                spinner.Owner = this;
                // The spinner is owned by this window, so it is displayed over the dialog while
                // the request is pending.
                new AsyncRequestExecuter<MallResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(orderService.ApplyInvoice(invoice, OrderId, UserSession.Current.ServiceCode, receiveTex.Text, telTex.Text, receiveAddrTex.Text, UserSession.Current.AccessToken))
                .UseResponseHander(mallResponse =>
                {
                    // Any code other than "404" is treated as success, including an empty or
                    // unexpected code.
                    if (mallResponse.Code != "404")
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(this, this.TryFindResource("ApplySuccess") as string,
                            this.TryFindResource("Warning") as string, ScpMessageButtonType.YesNo, MessageBoxImage.Asterisk);
                            // Reports success to the caller before closing the dialog.
                            this.DialogResult = true;
                            Close();
                        }));
                    }
                    else
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("ApplyInvoiceERROR") as string,
                                mallResponse.ErrMsg);
                            ScpMessageBox.Show(this, this.TryFindResource("ApplyFailed") as string,
                                this.TryFindResource("Warning") as string, ScpMessageButtonType.YesNo, MessageBoxImage.Exclamation);
                            // Reports failure to the caller after logging the server's error
                            // message and showing the failure box.
                            this.DialogResult = false;
                        }));
                    }
                })
                .Error(response =>
                {
                    // Filled either by ResponseErrorHelper's general error analysis or by the
                    // ApplyInvoiceMSG fallback text.
                    string errorMsg;
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("ApplyInvoiceERROR") as string,
                    response.ErrorException);
                    
                    // Known general errors produce their own message; anything else falls back to
                    // the generic apply-invoice text.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                    {
                        errorMsg = this.TryFindResource("ApplyInvoiceMSG") as string;
                    }
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Unlike the other message boxes, this one is shown without an owner
                        // window.
                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                    }));
                }).Execute();
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so a caller using ShowDialog receives false.
            Close();
        }
    }
}
