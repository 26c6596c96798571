/*
 * Drives the confirm and pay steps of a five-step purchase wizard. Window_Loaded draws the
 * progress bar at CurrentStepNum and adds the matching panel: an order check at step 2 or a
 * pay-complete panel at step 3. Pay submits the order, takes the order code and ID from the reply,
 * fetches a payment link, opens it and switches to step 3; pay-complete then asks the server
 * whether that order is paid. Requests run through AsyncRequestExecuter with a spinner, and
 * handlers return to the UI thread with Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.WPF.Utility;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Authentication;
using RestSharp;
using LANTAVO.Desktop.RestfulService.Record;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// PurchaseWindow.xaml 的交互逻辑
    /// </summary>   
    public partial class PurchaseWindow : WindowBase
    {
        /// <summary>
        /// The category passed to LogHelper and to the operation log entries.
        /// </summary>
        private const string LOG_NAME = "Mall";
        /// <summary>
        /// 采购进度显示控件
        /// </summary>
        private ProgressDisplayControl progressControl;
        /// <summary>
        /// 订单Service
        /// </summary>
        private IOrderService orderService;

        /// <summary>
        /// 采购窗口构造函数
        /// </summary>
        public PurchaseWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 当前步骤
        /// </summary>
        public int CurrentStepNum { get; set; }
        /// <summary>
        /// 提交订单是否成功
        /// </summary>
        public bool WResult { get; set; }
        /// <summary>
        /// 完成事件
        /// </summary>
        public event EventHandler<EventArgs> Completed;
        /// <summary>
        /// 订单
        /// </summary>
        public Order OrderData { get; set; }
        /// <summary>
        /// 采购窗口构造函数
        /// </summary>
        /// <param name="currentStepNum"></param>
        /// <param name="orderData"></param>
        public PurchaseWindow(int currentStepNum, Order orderData)
            : this()
        {
            // Step and order must come through this constructor; the parameterless one leaves
            // OrderData null and CurrentStepNum 0, and Window_Loaded adds no panel for step 0.
            CurrentStepNum = currentStepNum;
            OrderData = orderData;
        }

        /// <summary>
        /// 采购窗口加载事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // orderService is assigned only here, so every click handler below depends on Loaded
            // having run.
            orderService = ServiceFactory.OrderService;
            progressControl = new ProgressDisplayControl();
            progressControl.Width = Width - 10;
            progressControl.Height = 100;
            // Five steps, which matches the five labels returned by GetProgressDesc.
            progressControl.StepCount = 5;
            progressControl.CurrentStepNum = CurrentStepNum;
            progressControl.ProgressStepDesc = this.GetProgressDesc();
            gridProgress.Children.Add(progressControl);
            progressControl.LoadProgress();
            // Only steps 2 and 3 get a panel; any other CurrentStepNum shows the progress bar over
            // an empty displayControl.
            if (CurrentStepNum == 2)
            {
                // Pay and Submit both send OrderData to SubmitOrder but hand the reply to
                // different handlers; Cancel closes the window with WResult false.
                OrderCheckControl control = new OrderCheckControl(OrderData);
                control.PayClicked += Control_PayClicked;
                control.CancelClicked += Control_CancelClicked;
                control.SubmitOrderClicked += Control_SubmitOrderClicked;
                displayControl.Children.Add(control);
            }
            else if (CurrentStepNum == 3)
            {
                // This is the same panel and wiring that ChangeToPayComplete sets up after the
                // payment link is opened.
                PayComplete pc = new PayComplete();
                pc.PayCompletedClicked += this.Control_PayCompletedClicked;
                displayControl.Children.Add(pc);
            }
        }

        /// <summary>
        /// 支付完成事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_PayCompletedClicked(object sender, RoutedEventArgs e)
        {
            Spinner spinner = new Spinner();
            spinner.Owner = this;
            // Asks whether the order with this OrderCode is paid. OrderCode either came in with
            // OrderData or was set by PayResponseHandler from the submit reply.
            new AsyncRequestExecuter<MallResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(orderService.CheckOrderIsPaySucceed(this.OrderData.OrderCode,LANTAVO.Desktop.Core.Session.UserSession.Current.UserId,LANTAVO.Desktop.Core.Session.UserSession.Current.AccessToken))
                .UseResponseHander(mallResponse =>
                 {
                     Dispatcher.Invoke(new Action(() =>
                     {
                         // The order counts as paid only when the code is not "404" and Data
                         // converts to true, e.g. "True"; a null Data counts as not paid.
                         if (mallResponse.Code!="404" && Convert.ToBoolean(mallResponse.Data))
                         {
                             WResult = true;
                             if (Completed != null)
                             {
                                 Completed(this, new EventArgs());

                                 // The operation log entry is written inside the subscriber check,
                                 // so with no Completed handler the payment is not recorded.
                                 var parameters = new Dictionary<string, object>
                                {
                                    {"OrderId",this.OrderData.Id}                                   
                                };
                                string content = JsonHelper.SerializeObject(parameters, true, false, "yyyy-MM-dd HH:mm:ss");
                                RecordLogWriteHelper.AddOperationLog(content, OperateType.GoodsPayCompleted.ToString(),LOG_NAME);
                             }
                         }
                         else
                         {
                             // An unconfirmed payment still raises Completed, with WResult false
                             // so listeners can tell the two outcomes apart.
                             WResult = false;
                            ScpMessageBox.Show(TryFindResource("PayCompletedMSG") as string, MessageBoxImage.Exclamation);
                            if (Completed != null)
                            {
                                Completed(this, new EventArgs());
                            }
                         }
                         
                     }));
                 })
                .Error(response =>
                 {                    
                     // Failures without an ErrorException are neither logged nor shown to the
                     // user.
                     if (response.ErrorException != null)
                     {
                         LogHelper.ExceptionLog(LOG_NAME, TryFindResource("PayCompletedERROR") as string, response.ErrorException);
                        string errorMsg;
                        // Uses the message extracted by ResponseErrorHelper when there is one,
                        // else the raw ErrorMessage.
                        if (!ResponseErrorHelper.TryAnalysisGeneralError<MallResponse>(response,out errorMsg))
                        {
                            errorMsg = response.ErrorMessage;
                        }
                        Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                        }));
                     }
                 })
                .Execute();           
        }

        /// <summary>
        /// 提交订单处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_SubmitOrderClicked(object sender, RoutedEventArgs e)
        {  
            Spinner spinner = new Spinner();
            spinner.Owner = this;
            new AsyncRequestExecuter<MallResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(orderService.SubmitOrder(OrderData,LANTAVO.Desktop.Core.Session.UserSession.Current.AccessToken))
                .UseResponseHander(SubmitResponseHandler)
                .Error(RequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// Shared error path for the submit, pay-submit and pay-link requests. It logs, shows the
        /// best available message on the UI thread and re-enables the window that
        /// Control_PayClicked disabled.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<MallResponse> response)
        {
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            string errorMsg;
            if (!ResponseErrorHelper.TryAnalysisGeneralError<MallResponse>(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                this.IsEnabled = true;
            }));
        }

        /// <summary>
        /// 提交订单返回处理
        /// </summary>
        /// <param name="response"></param>
        private void SubmitResponseHandler(ResponseBase response)
        {          
            Dispatcher.Invoke(new Action(() =>
                    {
                        // Any code other than "404" counts as success; this handler does not read
                        // the reply's Data.
                        if (response.Code!="404")
                        {
                            try
                            {
                                // WResult is set before Completed is raised, so subscribers see
                                // true. If a subscriber or the logging throws, the catch logs it
                                // and WResult stays true.
                                WResult = true;
                                if (Completed != null)
                                {
                                    Completed(this, new EventArgs());

                                    //记录日志
                                    var parameters = new Dictionary<string, object>
                                {
                                    {"OrderId",this.OrderData.Id}                                   
                                };
                                    string content = JsonHelper.SerializeObject(parameters, true, false, "yyyy-MM-dd HH:mm:ss");
                                    RecordLogWriteHelper.AddOperationLog(content, OperateType.GoodsSubmitOrder.ToString(),LOG_NAME);
                                }
                                return;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.ExceptionLog(LOG_NAME, "[404]ERROR：", ex);
                            }
                        }
                        else
                        {
                            ScpMessageBox.Show(this, TryFindResource("SubmitERROR") as string, MessageBoxImage.Error);
                            LogHelper.ExceptionLog(LOG_NAME, TryFindResource("404SubmitERROR") as string, new Exception(response.ErrMsg));                         
                        }
                    }));

        }

        /// <summary>
        /// 支付订单返回处理
        /// </summary>
        /// <param name="response"></param>
        private void PayResponseHandler(ResponseBase response)
        {
            Dispatcher.Invoke(new Action(() =>
            {                
                // A null response, a "404" code or a null Data all go to the else branch at the
                // end.
                if (response != null && response.Code!="404" && response.Data!=null)                                    
                {                                          
                    // Data is expected as code;id, e.g. "A100;57" gives OrderCode "A100" and Id
                    // 57; any parts after the second are ignored.
                    string[] ary = response.Data.Split(';');
                    if (ary.Length < 2)
                    {
                        ScpMessageBox.Show(this, TryFindResource("SubmitERROR") as string, MessageBoxImage.Error);
                        LogHelper.ExceptionLog(LOG_NAME, TryFindResource("404SubmitERROR") as string, new Exception(response.ErrMsg));    
                        this.IsEnabled = true;
                        return;
                    }
                    OrderData.OrderCode = ary[0];
                    // This Id is what the operation log entries for submit and payment record
                    // later.
                    OrderData.Id = Convert.ToInt32(ary[1]);
                    try
                    {
                        Spinner spinner = new Spinner();
                        spinner.Owner = this;
                        // The second request fetches the payment link for the OrderCode stored
                        // above.
                        new AsyncRequestExecuter<MallResponse>()
                            .UseSpinner(spinner)
                            .ConfigureRequest(orderService.PayOrderByCode(this.OrderData.OrderCode, LANTAVO.Desktop.Core.Session.UserSession.Current.AccessToken))
                            .UseResponseHander(mallResponse =>
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // A "404" reply means there is no link; the window stays at
                                    // the current step.
                                    if (mallResponse.Code == "404")
                                    {
                                        LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetPayLinkERROR") as string, mallResponse.ErrMsg);
                                        ScpMessageBox.Show(TryFindResource("PayFailed") as string, MessageBoxImage.Exclamation);
                                    }
                                    else
                                    {
                                        string data = mallResponse.Data;
                                        Uri payUri;
                                        // Only an absolute http or https URI is passed to
                                        // Process.Start, which opens it with the default handler;
                                        // anything else is logged and reported as a failed
                                        // payment.
                                        if (!string.IsNullOrEmpty(data)
                                            && Uri.TryCreate(data.Trim(), UriKind.Absolute, out payUri)
                                            && (payUri.Scheme == Uri.UriSchemeHttp || payUri.Scheme == Uri.UriSchemeHttps))
                                        {
                                            Process.Start(payUri.AbsoluteUri);
                                            this.IsEnabled = true;
                                            // Moves the window to step 3 so that the pay-complete
                                            // button is shown.
                                            ChangeToPayComplete();
                                        }
                                        else
                                        {
                                            LogHelper.ExceptionLog(LOG_NAME, TryFindResource("GetPayLinkERROR") as string ,mallResponse.ErrMsg);
                                            ScpMessageBox.Show(TryFindResource("PayFailed") as string, MessageBoxImage.Exclamation);
                                        }
                                    }
                                }));                               
                            })
                            .Error(RequestErrorHandler)
                            .Execute();
                    }
                    catch (Exception ex)
                    {
                        // Catches errors thrown while building or starting the pay-link request,
                        // not errors in its reply handler, which runs later.
                        LogHelper.ExceptionLog(LOG_NAME, "[405]ERROR：", ex);
                        ScpMessageBox.Show(TryFindResource("PayFailed") as string, MessageBoxImage.Exclamation);
                    }
                    
                }
                else
                {
                    ScpMessageBox.Show(this, TryFindResource("SubmitERROR") as string, MessageBoxImage.Error);
                    LogHelper.ExceptionLog(LOG_NAME, TryFindResource("404SubmitERROR") as string, new Exception(response != null ? response.ErrMsg : null));      
                }
                // This runs right after the pay-link request is started, not when it finishes; it
                // also runs after the failure branches.
                this.IsEnabled = true;
            }));

        }

        /// <summary>
        /// 付款完成后进度的转变
        /// </summary>
        private void ChangeToPayComplete()
        {
            // A new progress control at step 3 replaces the old one rather than updating it.
            gridProgress.Children.Clear();
            progressControl = new ProgressDisplayControl();
            progressControl.Width = Width - 10;
            progressControl.Height = 100;
            progressControl.StepCount = 5;
            progressControl.CurrentStepNum = 3;
            progressControl.ProgressStepDesc = this.GetProgressDesc();
            gridProgress.Children.Add(progressControl);
            progressControl.LoadProgress();

            // Removes the order-check panel before adding the pay-complete one, matching the
            // step-3 branch of Window_Loaded.
            displayControl.Children.Clear();

            PayComplete pc = new PayComplete();
            pc.PayCompletedClicked += this.Control_PayCompletedClicked;
            displayControl.Children.Add(pc);
        }

        /// <summary>
        /// 点击取消按钮的响应事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_CancelClicked(object sender, RoutedEventArgs e)
        {
            // Closes without raising Completed, so callers see only WResult false.
            WResult = false;
            Close();
        }

        /// <summary>
        /// 点击付款按钮进行付款事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_PayClicked(object sender, RoutedEventArgs e)
        {
            // The window is disabled first so repeated clicks cannot start a second submit. It is
            // turned back on by the login check, RequestErrorHandler and PayResponseHandler.
            this.IsEnabled = false;
            // With no UserId the LoginMSG prompt is shown and nothing is sent.
            if (string.IsNullOrEmpty(LANTAVO.Desktop.Core.Session.UserSession.Current.UserId))
            {
                ScpMessageBox.Show(TryFindResource("LoginMSG") as string, MessageBoxImage.Exclamation);
                this.IsEnabled = true;
                return;
            }
            else
            {
                Spinner spinner = new Spinner();
                spinner.Owner = this;
                new AsyncRequestExecuter<MallResponse>()
                    .UseSpinner(spinner)
                    .ConfigureRequest(orderService.SubmitOrder(OrderData,LANTAVO.Desktop.Core.Session.UserSession.Current.AccessToken))
                    .UseResponseHander(PayResponseHandler)
                    .Error(RequestErrorHandler)
                    .Execute();
            }
        }

        /// <summary>
        /// 获取进度的描述
        /// </summary>
        /// <returns></returns>
        private List<string> GetProgressDesc()
        {
            // Gives one label per progress step, in step order. A missing resource key gives a
            // null entry, because TryFindResource returns null when the key is not found.
            List<string> list = new List<string>();
            list.Add(TryFindResource("PurchaseGoods") as string);
            list.Add(TryFindResource("ConfirmOrder") as string);
            list.Add(TryFindResource("Pay") as string);
            list.Add(TryFindResource("DownloadContract") as string);
            list.Add(TryFindResource("InvoiceApplyTitle") as string); 
            return list;
        }
    }
}
