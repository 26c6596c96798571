/*
 * Shows one mall order, taken from the DataContext when the control loads, and lets the user act
 * on it. Assigning the OrderData property fills the text fields and detail lists and then sets the
 * contract, invoice and order status badges; each badge gets its text from resources, a background
 * color, and in some states a click handler and hover style. Clicking the order badge first asks
 * the order service whether payment already succeeded and, if not, fetches a payment link, opens
 * it and shows a PurchaseWindow, while the invoice badge opens an invoice application window, the
 * contract badge downloads the contract and the cancel link cancels the order. Completed is raised
 * when the check finds the order paid, a PurchaseWindow reports success, the invoice dialog
 * returns true or a cancellation succeeds, so the host can reload. orderService is assigned in the
 * Loaded handler, so every click path depends on that having run first.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using LANTAVO.Desktop.Client.TelbeRa;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// OrderInfoControl.xaml 的交互逻辑
    /// </summary>
    public partial class OrderInfoControl : UserControl
    {
        /// <summary>
        /// Category name passed to every LogHelper call in this control.
        /// </summary>
        private const string LOG_NAME = "Mall";

        public OrderInfoControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Backing field for OrderData; InitData and the status setters read it directly while the
        /// click handlers go through the property, and both reach the same object.
        /// </summary>
        private Order orderData;

        /// <summary>
        /// The setter runs InitData at once, and InitData reads members of the value with no null
        /// check, so a non-null Order is a precondition of every assignment.
        /// </summary>
        private Order OrderData
        {
            get
            {
                return orderData;
            }
            set
            {
                orderData = value;
                InitData();
            }
        }

        /// <summary>
        /// Assigned from ServiceFactory in UserControl_Loaded; CheckPay, GetPay, the contract
        /// download and the cancel request all call through it.
        /// </summary>
        public IOrderService orderService;

        public OrderTpye OrderType { get; set; }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData()
        {
            this.orderCode.Text = OrderData.OrderCode;
            // Formatted with a 24-hour clock and zero-padded fields, so date and time always take
            // the same width.
            this.orderTime.Text = OrderData.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            // The three lists share one OrderDetailList as ItemsSource, so each shows one entry
            // per order detail in the same order.
            this.goodsNameList.ItemsSource = OrderData.OrderDetailList;
            this.quantityList.ItemsSource = OrderData.OrderDetailList;
            this.priceList.ItemsSource = OrderData.OrderDetailList;
            //订单总价
            this.totalPrice.Text = OrderData.TotalPrice.ToString();
            //实付金额
            this.PayPrice.Text = OrderData.PayPrice.ToString();
            // Exactly one of the two address images stays visible: imageAddress for service
            // orders, imageAddress1 for every other order type.
            if (orderData.OrderTpye == OrderTpye.ServiceOrder)
            {
                this.imageAddress.Visibility = Visibility.Visible;
                this.imageAddress1.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.imageAddress1.Visibility = Visibility.Visible;
                this.imageAddress.Visibility = Visibility.Collapsed;
            }

            // The three status setters each touch only their own badge elements, so their order
            // among themselves does not matter.
            SetContractStatus();

            SetInvoiceStatus();

            SetOrderStatus();
        }

        public event EventHandler Completed;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The as cast yields null when the DataContext is not an Order, and that null still
            // goes through the setter into InitData; orderService is set after this, which is fine
            // because InitData never uses it.
            OrderData = this.DataContext as Order;
            orderService = ServiceFactory.OrderService;
        }

        /// <summary>
        /// 设置合同状态
        /// </summary>
        private void SetContractStatus()
        {
            // A contract counts as available only when ContractInfo exists and carries a non-empty
            // FilePath; otherwise the badge shows the Creating text on grey.
            if (orderData.ContractInfo != null && !string.IsNullOrEmpty(orderData.ContractInfo.FilePath))
            {
                if (orderData.ContractInfo.IsReceive) //已接收
                {
                    // TryFindResource returns null for a missing key and the as cast keeps that
                    // null, so a missing resource leaves the text empty.
                    this.contractStatus.Text = this.TryFindResource("Received") as string;
                    Color mycolor = (Color)ColorConverter.ConvertFromString("#43e1a4");
                    this.contractBor.Background = new SolidColorBrush(mycolor);
                }
                else //未接受
                {
                    this.contractStatus.Text = this.TryFindResource("PlsDownload") as string;
                    Color mycolor = (Color)ColorConverter.ConvertFromString("#3a8fdc");
                    this.contractBor.Background = new SolidColorBrush(mycolor);
                    // Removing before adding keeps a single subscription when InitData runs again
                    // on the same control, so one click does not start the download twice.
                    this.contractStatus.MouseDown -= new System.Windows.Input.MouseButtonEventHandler(this.ContractStatus_MouseDown);
                    this.contractStatus.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.ContractStatus_MouseDown);
                    // The hover style from the application resources marks the badge as clickable;
                    // the received and creating branches leave the style as it was.
                    this.contractStatus.SetValue(FrameworkElement.StyleProperty, Application.Current.Resources["orderInfoMouseOver"]);
                }
            }
            else
            {
                this.contractStatus.Text = this.TryFindResource("Creating") as string;
                Color mycolor = (Color)ColorConverter.ConvertFromString("#a0a0a0");
                this.contractBor.Background = new SolidColorBrush(mycolor);
            }
        }

        /// <summary>
        /// Covers the three InvoiceStatus values plus the case with no InvoiceInfo, which is
        /// treated exactly like Unapplied; any other status leaves the badge unchanged.
        /// </summary>
        private void SetInvoiceStatus()
        {
            if (orderData.InvoiceInfo != null)
            {
                if (orderData.InvoiceInfo.InvoiceStatus == InvoiceStatus.Unapplied)
                {
                    this.invoiceStatus.Text = this.TryFindResource("NotApplied") as string;
                    //发票恢复申请操作
                    if (orderData.OrderState != null && orderData.OrderState.OrderStatus == OrderStatus.Paid)
                    {
                        // Only an unapplied invoice on a paid order becomes clickable; on an
                        // unpaid order it stays grey with no handler.
                        Color mycolor = (Color)ColorConverter.ConvertFromString("#fd9324");
                        this.invoiceBor.Background = new SolidColorBrush(mycolor);
                        this.invoiceStatus.MouseDown -= new System.Windows.Input.MouseButtonEventHandler(this.InvoiceStatus_MouseDown);
                        this.invoiceStatus.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.InvoiceStatus_MouseDown);
                        this.invoiceStatus.SetValue(FrameworkElement.StyleProperty, Application.Current.Resources["orderInfoMouseOver"]);
                    }
                    else
                    {
                        Color mycolor = (Color)ColorConverter.ConvertFromString("#a0a0a0");
                        this.invoiceBor.Background = new SolidColorBrush(mycolor);
                    }
                }
                else if (orderData.InvoiceInfo.InvoiceStatus == InvoiceStatus.Applying)
                {
                    // Applying and applied invoices only change text and color and attach no click
                    // handler.
                    this.invoiceStatus.Text = this.TryFindResource("Application") as string;
                    Color mycolor = (Color)ColorConverter.ConvertFromString("#3a8fdc");
                    this.invoiceBor.Background = new SolidColorBrush(mycolor);
                }
                else if (orderData.InvoiceInfo.InvoiceStatus == InvoiceStatus.applyed)
                {
                    this.invoiceStatus.Text = this.TryFindResource("Applied") as string;
                    Color mycolor = (Color)ColorConverter.ConvertFromString("#43e1a4");
                    this.invoiceBor.Background = new SolidColorBrush(mycolor);
                }
            }
            else
            {
                // No invoice record at all is shown the same way as an unapplied one, with the
                // same paid-order rule for the click handler.
                this.invoiceStatus.Text = this.TryFindResource("NotApplied") as string;
                //发票恢复申请操作
                if (orderData.OrderState != null && orderData.OrderState.OrderStatus == OrderStatus.Paid)
                {
                    Color mycolor = (Color)ColorConverter.ConvertFromString("#fd9324");
                    this.invoiceBor.Background = new SolidColorBrush(mycolor);
                    this.invoiceStatus.MouseDown -= new System.Windows.Input.MouseButtonEventHandler(this.InvoiceStatus_MouseDown);
                    this.invoiceStatus.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.InvoiceStatus_MouseDown);
                    this.invoiceStatus.SetValue(FrameworkElement.StyleProperty, Application.Current.Resources["orderInfoMouseOver"]);
                }
                else
                {
                    Color mycolor = (Color)ColorConverter.ConvertFromString("#a0a0a0");
                    this.invoiceBor.Background = new SolidColorBrush(mycolor);
                }
            }
        }

        /// <summary>
        /// Sets the order badge and cancel link from OrderState; a null OrderState takes its own
        /// branch.
        /// </summary>
        private void SetOrderStatus()
        {
            if (orderData.OrderState != null)
            {
                // Every status other than Paid shows as unpaid. Clicking it starts
                // the payment check and makes the cancel link visible.
                if (orderData.OrderState.OrderStatus != OrderStatus.Paid)
                {
                    this.orderStatus.Text = this.TryFindResource("Unpaid") as string;
                    Color mycolor = (Color)ColorConverter.ConvertFromString("#F96754");
                    this.orderBor.Background = new SolidColorBrush(mycolor);
                    this.orderStatus.MouseDown -= new System.Windows.Input.MouseButtonEventHandler(this.OrderStatus_MouseDown);
                    this.orderStatus.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OrderStatus_MouseDown);
                    //显示取消订单
                    this.cancelButton.Visibility = Visibility.Visible;
                    this.orderStatus.SetValue(FrameworkElement.StyleProperty, Application.Current.Resources["orderInfoMouseOver"]);
                }
                else
                {
                    this.orderStatus.Text = this.TryFindResource("Paid1") as string;
                    Color mycolor = (Color)ColorConverter.ConvertFromString("#43e1a4");
                    this.orderBor.Background = new SolidColorBrush(mycolor);
                    //隐藏取消订单
                    this.cancelButton.Visibility = Visibility.Collapsed;
                }
            }
            else  //正在查询订单是否支付成功
            {
                // A null OrderState shows the checking text in the unpaid color and keeps the
                // cancel link and click handler, so the user can still start the payment check.
                this.orderStatus.Text = this.TryFindResource("CheckOrderIsPaySucceed") as string;
                Color mycolor = (Color)ColorConverter.ConvertFromString("#F96754");
                this.orderBor.Background = new SolidColorBrush(mycolor);
                //显示取消订单
                this.cancelButton.Visibility = Visibility.Visible;
                this.orderStatus.MouseDown -= new System.Windows.Input.MouseButtonEventHandler(this.OrderStatus_MouseDown);
                this.orderStatus.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.OrderStatus_MouseDown);
                this.orderStatus.SetValue(FrameworkElement.StyleProperty, Application.Current.Resources["orderInfoMouseOver"]);
            }
        }

        /// <summary>
        /// 检查是否已经支付
        /// </summary>
        private void CheckPay()
        {
            // The spinner is owned by the host window so it stays over it while the request runs.
            var parent = Window.GetWindow(this);
            Spinner spinner = new Spinner() { Owner = parent };

            // The executer sends the request with the spinner shown and then calls either the
            // response handler or Error; both handlers wrap UI work in Dispatcher.Invoke.
            new AsyncRequestExecuter<MallResponse>()
            .UseSpinner(spinner)
            .ConfigureRequest(orderService.CheckOrderIsPaySucceed(OrderData.OrderCode, UserSession.Current.UserId, UserSession.Current.AccessToken))
            .UseResponseHander(mallResponse =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Payment counts as done only when Code is not "404" and Data converts to
                    // true; for example Data "True" shows the message and raises Completed, while
                    // Code "404" or Data "False" moves on to GetPay.
                    if (mallResponse.Code != "404" && Convert.ToBoolean(mallResponse.Data))
                    {
                        ScpMessageBox.Show(parent, this.TryFindResource("CheckOrderIsPaySucceed") as string, System.Windows.MessageBoxImage.Information);
                        if (this.Completed != null)
                        {
                            this.Completed(this, new EventArgs());
                        }
                    }
                    else
                    {
                        // Called inside Dispatcher.Invoke, so GetPay builds its spinner and starts
                        // its request from the UI thread.
                        GetPay();
                    }
                });
            })
            .Error(response =>
            {
                // Only errors carrying an exception are logged and shown; an error without one
                // ends with no message.
                if (response.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("PayCompletedERROR") as string, response.ErrorException);

                    string errorMsg;
                    // Uses the general error text when the helper recognises the response,
                    // otherwise the transport ErrorMessage.
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                    {
                        errorMsg = response.ErrorMessage;
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        ScpMessageBox.Show(errorMsg, System.Windows.MessageBoxImage.Error);
                    });
                }
            })
            .Execute();
        }

        /// <summary>
        /// Asks the order service for a payment link for this order code and, if it is usable,
        /// opens it and waits in a PurchaseWindow.
        /// </summary>
        private void GetPay()
        {
            var parent = Window.GetWindow(this);
            Spinner spinner = new Spinner() { Owner = parent };

            //调用订单接口获得支付的链接
            new AsyncRequestExecuter<MallResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(orderService.PayOrderByCode(OrderData.OrderCode, UserSession.Current.AccessToken))
                .UseResponseHander(mallResponse =>
                {
                    // Code "404" is the only failure code checked; any other code goes on to
                    // validate Data as a link.
                    if (mallResponse.Code != "404")
                    {
                        LogHelper.OperationLog(LOG_NAME, JsonHelper.SerializeObject(mallResponse));

                        //打开一个本地浏览器访问制定的链接
                        this.Dispatcher.Invoke(() =>
                        {
                            string purchasURL = mallResponse.Data;
                            Uri purchaseUri;
                            // The link is used only if it is non-empty, absolute and http or
                            // https; for example a relative "pay/123" fails TryCreate with
                            // UriKind.Absolute and falls to the warning below.
                            if (!string.IsNullOrEmpty(purchasURL)
                                && Uri.TryCreate(purchasURL, UriKind.Absolute, out purchaseUri)
                                && (purchaseUri.Scheme == Uri.UriSchemeHttp || purchaseUri.Scheme == Uri.UriSchemeHttps))
                            {
                                LogHelper.OperationLog(LOG_NAME, this.TryFindResource("PayLink") as string + purchasURL);

                                Process.Start(purchasURL);

                                // The PurchaseWindow is modal, so this call waits until it closes;
                                // its Completed event goes to Pw_Completed, which closes it and
                                // passes a success on.
                                PurchaseWindow pw = new PurchaseWindow(3, orderData);
                                pw.Completed += new EventHandler<EventArgs>(Pw_Completed);
                                pw.ShowDialog();
                            }
                            else
                            {
                                // An empty or non-web link is handled like a "404" response: the
                                // service ErrMsg is logged and the same warning is shown.
                                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetPayLinkERROR") as string, mallResponse.ErrMsg);
                                ScpMessageBox.Show(parent, this.TryFindResource("RequestPayFailed") as string, MessageBoxImage.Warning);
                            }
                        });
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetPayLinkERROR") as string, mallResponse.ErrMsg);
                            ScpMessageBox.Show(parent, this.TryFindResource("RequestPayFailed") as string, MessageBoxImage.Warning);
                        });
                    }
                })
                .Error(response =>
                {
                    // The whole error path runs on the UI thread; the nested Dispatcher.Invoke
                    // below is then already on that thread and runs directly.
                    this.Dispatcher.Invoke(() =>
                    {
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetPayLinkERROR") as string, response.ErrorException);
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("PayCompletedERROR") as string, response.ErrorException);

                        string errorMsg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                        {
                            // Unlike CheckPay, the fallback here is the RequestPayFailed resource
                            // rather than the transport error message.
                            errorMsg = this.TryFindResource("RequestPayFailed") as string;
                        }

                        this.Dispatcher.Invoke(() =>
                        {
                            ScpMessageBox.Show(parent, errorMsg, System.Windows.MessageBoxImage.Error);
                        });
                    });
                })
                .Execute();
        }

        /// <summary>
        /// 付款
        /// </summary>
        /// <param name="sender"></param>
        private void OrderStatus_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Goes through CheckPay, which asks for a payment link only when the service does not
            // confirm payment.
            CheckPay();
        }

        /// <summary>
        /// 付款信息确认窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Pw_Completed(object sender, EventArgs e)
        {
            // The sender is the PurchaseWindow that raised Completed; it is closed in every case,
            // and this control's Completed is raised only when WResult is true.
            PurchaseWindow pw = sender as PurchaseWindow;
            pw.Close();
            if (pw.WResult && this.Completed != null)
            {
                this.Completed(this, new EventArgs());
            }
        }

        /// <summary>
        /// 申请发票
        /// </summary>
        /// <param name="sender"></param>
        private void InvoiceStatus_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Paid status is checked again at click time; an unpaid order gets the PayFirst
            // warning instead of the dialog.
            if (OrderData.OrderState != null && OrderData.OrderState.OrderStatus == OrderStatus.Paid)
            {
                InvoiceApplyWindow win = new InvoiceApplyWindow(this.OrderData.Id.ToString());
                // ShowDialog returns a nullable bool whose Value is true only when the dialog set
                // a true DialogResult; any other close skips Completed.
                if (win.ShowDialog().Value && this.Completed != null)
                {
                    this.Completed(this, new EventArgs());
                }
            }
            else
            {
                ScpMessageBox.Show(this.TryFindResource("PayFirst") as string, System.Windows.MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// 下载合同
        /// </summary>
        /// <param name="sender"></param>
        private void ContractStatus_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The download runs only for paid orders; for any other state the click does nothing
            // and shows no message.
            if (OrderData.OrderState != null && OrderData.OrderState.OrderStatus == OrderStatus.Paid)
            {
                //调用合同下载接口
                var t = orderService.DownloadContract(OrderData.ContractInfo.Id.ToString(), UserSession.Current.AccessToken);
                // Wait returns after at most 5000 ms, but reading t.Result below waits for the
                // task to finish in any case.
                t.Wait(1000 * 5);

                // A transport exception stops here with a warning, before Data is touched.
                if (t.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetDownloadContractERROR") as string, t.Result.ErrorException);
                    ScpMessageBox.Show(this.TryFindResource("DownloadContractFailed") as string, System.Windows.MessageBoxImage.Warning);
                    return;
                }
                if (t.Result.Data.Code != "404")
                {
                    // The returned path is appended to SalesServiceApiDown by plain string
                    // concatenation, with no separator added, to form the download address.
                    string contractPDF = t.Result.Data.Data.ToString();
                    FileHelper.WebClientDownload(ApplicationParameter.SalesServiceApiDown + contractPDF);
                }
                else
                {
                    // Code "404" means the service refused the download; its ErrMsg is logged and
                    // the user gets the same warning as for a transport failure.
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetDownloadContractERROR") as string, t.Result.Data.ErrMsg);
                    ScpMessageBox.Show(this.TryFindResource("DownloadContractFailed") as string, System.Windows.MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// 取消订单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cacelOrder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Sends a cancel request for this order's Id and code with the spinner shown over the
            // host window.
            var parent = Window.GetWindow(this);
            Spinner spinner = new Spinner() { Owner = parent };

            new AsyncRequestExecuter<MallResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(orderService.CancelOrderById(OrderData.Id, OrderData.OrderCode, UserSession.Current.AccessToken))
                .UseResponseHander(mallResponse =>
                {
                    // Any code other than "404" counts as cancelled: the success message is shown
                    // first, then Completed is raised so the host can reload.
                    if (mallResponse.Code != "404")
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            ScpMessageBox.Show(parent, this.TryFindResource("CancelOrderSuccess") as string, System.Windows.MessageBoxImage.Information);
                            if (this.Completed != null)
                            {
                                this.Completed(this, new EventArgs());
                            }
                        });
                    }
                    else
                    {
                        // Logging runs on the handler's own thread; only the message box is moved
                        // to the UI thread.
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("CancelOrderERROR") as string, mallResponse.ErrMsg);
                        this.Dispatcher.Invoke(() =>
                        {
                            ScpMessageBox.Show(parent, this.TryFindResource("CancelOrderERROR") as string, System.Windows.MessageBoxImage.Warning);
                        });
                    }
                })
                .Error(response =>
                {
                    // ErrorException is logged even when it is null, unlike CheckPay, which skips
                    // errors without an exception.
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("CancelOrderERROR") as string, response.ErrorException);

                    string errorMsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                    {
                        // Falls back to the CancelOrderERROR resource when the helper does not
                        // recognise the error.
                        errorMsg = this.TryFindResource("CancelOrderERROR") as string;
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        ScpMessageBox.Show(parent, errorMsg, System.Windows.MessageBoxImage.Error);
                    });
                })
                .Execute();
        }
    }
}
