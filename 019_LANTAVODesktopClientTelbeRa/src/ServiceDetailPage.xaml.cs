/*
 * Shows one mall item passed in as the page's DataContext and lets the user buy it or add it to
 * the cart. On load it logs the view, checks on a background task whether the user has paid for
 * the item, and then fills the page on the UI thread so the comment control receives the result of
 * that check. The score summary is fetched when the page is filled and again whenever the comment
 * control reports a grade change. Key, text-input and paste handlers limit the quantity box to
 * digits, and the plus and minus buttons keep a value of 1 or more from going lower. Buying and
 * adding to the cart both require a signed-in user.
 */
namespace LANTAVO.Desktop.Client.TelbeRa
{
    using LANTAVO.Desktop.Components.Core;
    using LANTAVO.Desktop.Components.Core.Control;
    using LANTAVO.Desktop.Core.Session;
    using LANTAVO.Desktop.RestfulService;
    using LANTAVO.Desktop.RestfulService.Evaluation;
    using LANTAVO.Desktop.RestfulService.Mall;
    using LANTAVO.Desktop.RestfulService.Record;
    using LANTAVO.Desktop.WPF.Utility;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Navigation;
    using RestSharp;
    using LANTAVO.Common;

    /// <summary>
    /// ServiceDetailPage.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceDetailPage : Page, ISupportParent
    {
        /// <summary>
        /// 日志记录参数
        /// </summary>
        private const string LOG_NAME = "ServiceDetailPage";
        /// <summary>
        /// Assigned on each Loaded event, and CheckIsPurchaseGoods calls through it.
        /// </summary>
        private IGoodsService goodsService;
        /// <summary>
        /// Written by the background check started in the Loaded handler and read by InitData. A
        /// refresh reuses whatever value it holds at that moment.
        /// </summary>
        private bool isPurchase;

        public ServiceDetailPage()
        {
            this.InitializeComponent();
            // These handlers are attached once in the constructor rather than in Loaded, so
            // revisiting the page does not subscribe them again.
            this.Loaded += this.ServiceDetailPage_Loaded;
            this.htmlEditor.DocumentReady += this.Editor_DocumentReady;
            // A grade change in the comment control fetches the score summary again and updates
            // the stars and the number.
            this.commentControl.GradeChanged += this.CommentControl_GradeChanged;
        }

        private void CommentControl_GradeChanged(object sender, EventArgs e)
        {
            this.InitScore();
        }

        private void Editor_DocumentReady(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 详情对应的商品数据
        /// </summary>
        public LANTAVO.Desktop.RestfulService.Mall.Goods GoodsData { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        private int Quantity
        {
            get
            {
                // The text must hold a whole number within int range. Empty text counts as 0,
                // and more than ten digits can throw OverflowException.
                if (string.IsNullOrEmpty(this.quantity.Text))
                {
                    return 0;
                }
                return Convert.ToInt32(this.quantity.Text);
            }
            set
            {
                // The minus and plus buttons update the box through this setter; for example, 3 is
                // written as "3".
                this.quantity.Text = value.ToString();
            }
        }
        /// <summary>
        /// 父窗口
        /// </summary>
        public MainWindow ParentWindow { get; set; }

        /// <summary>
        /// 是否需要重新进行加载
        /// </summary>
        public bool IsReLoad { get; set; }

        /// <summary>
        /// 页面加载
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void ServiceDetailPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.goodsService = ServiceFactory.GoodsService;

            // Callers set IsReLoad before navigating here to reset the quantity to 1. It is
            // cleared at the end of this handler, so a later Loaded on the same instance keeps the
            // value the user typed.
            if (this.IsReLoad)
            {
                this.Quantity = 1;
            }
            if (this.DataContext != null)
            {
                // GoodsData is taken from DataContext on every load, so a different item set on
                // the same page instance is picked up.
                this.GoodsData = this.DataContext as LANTAVO.Desktop.RestfulService.Mall.Goods;
                //添加操作记录日志
                var logParam = JsonHelper.SerializeObject(
                    new Dictionary<string, object>
                    {
                        {"GoodsId", this.GoodsData.GoodsId}
                    }, true, false, "yyyy-MM-dd HH:mm:ss");
                // Records the view in the operation log, with the item id serialized as JSON.
                RecordLogWriteHelper.AddOperationLog(logParam, OperateType.MallServiceDetail.ToString(), ServiceDetailPage.LOG_NAME, null, true);

                // The purchase check blocks while it waits, so it runs off the UI thread. The
                // continuation runs whether the task succeeded or failed and then fills the page
                // on the UI thread, which means the comment control is set up after the check has
                // ended.
                Task.Factory.StartNew(() =>
                {
                    this.isPurchase = this.CheckIsPurchaseGoods(this.GoodsData.GoodsId);
                }).ContinueWith((Task task) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.InitData();
                    }));
                });
            }
            else
            {
                // Without a DataContext nothing is loaded and only a message is shown.
                MessageBox.Show(this.TryFindResource("IncomingData") as string);
            }
            IsReLoad = false;
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData()
        {
            //图片显示
            if (!string.IsNullOrEmpty(GoodsData.ImageAddress) && FileHelper.IsUrl(GoodsData.ImageAddress))
            {
                // The image is set only for a non-empty address that FileHelper accepts as a URL,
                // and the assignment is queued on the dispatcher rather than run at once.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.imageAddress.Source = new BitmapImage(new Uri(GoodsData.ImageAddress, UriKind.Absolute));
                }));
            }

            this.serviceName.Text = GoodsData.GoodsName;
            // The price text joins the yuan sign, the price and PriceExtra with no spaces. For
            // example, a price of 99 with an empty PriceExtra gives "￥99".
            this.price.Text = "￥" + GoodsData.Price.ToString() + GoodsData.PriceExtra;
            this.htmlEditor.ContentHtml = GoodsData.Description;

            // The score request starts and IsBuy is set before the comment control loads its data,
            // so the flag is already in place when it does.
            this.InitScore();
            this.commentControl.IsBuy = this.isPurchase;
            this.commentControl.InitData(GoodsData.GoodsId.ToString());
        }

        /// <summary>
        /// 初始化评分
        /// </summary>
        private void InitScore()
        {
            Spinner spinner = new Spinner { Owner = ParentWindow };

            // The empty string and the 7 are passed through as they stand, and the item id is sent
            // as text.
            new AsyncRequestExecuter<EvaluationSummary>().UseSpinner(spinner)
                .ConfigureRequest(ServiceFactory.EvaluationService.GetEvaluationSummary(UserSession.Current.AccessToken, "", 7, this.GoodsData.GoodsId.ToString()))
                .UseResponseHander(new Action<EvaluationSummary>((EvaluationSummary res) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // A null summary shows a grade of 10 in both the stars and the text.
                        if (res != null)
                        {
                            this.starRank.Grade = res.GradeAvg;
                            this.starGrade.Text = res.GradeAvg.ToString();
                        }
                        else
                        {
                            this.starRank.Grade = 10;
                            this.starGrade.Text = "10";
                        }

                    }));
                })).Error((IRestResponse<EvaluationSummary> response) =>
                {
                    // Failures that carry no exception are ignored here. When an exception is
                    // present, it is logged and a general message is preferred over the raw
                    // transport text.
                    if (response.ErrorException != null)
                    {
                        string errorMsg;
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetEvaluationSummaryERROR") as string, response.ErrorException);
                        if (!LANTAVO.Desktop.RestfulService.ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                        {
                            errorMsg = response.ErrorMessage;
                        }
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ScpMessageBox.Show(errorMsg, System.Windows.MessageBoxImage.Error);
                        }));
                    }
                })
                .Execute();

        }

        /// <summary>
        /// 检查是否购买过该服务
        /// </summary>
        /// <param name="goodsId">商品Id</param>
        /// <returns>是否购买过</returns>
        private bool CheckIsPurchaseGoods(int goodsId)
        {
            // Runs on the calling thread, which is the background task started in the Loaded
            // handler, and waits there for the result.
            Task<IRestResponse<MallResponse>> response = this.goodsService.CheckIsPurchaseGoods(goodsId, UserSession.Current.ServiceCode, UserSession.Current.AccessToken);
            response.Wait(5000);
            // A transport exception, a missing body or a 404 code all count as not purchased. The
            // logged text is the server message when a body exists and the transport message
            // otherwise.
            if (response.Result.ErrorException != null || response.Result.Data == null || response.Result.Data.Code == "404")
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("CheckIsPurchaseGoodsERROR") as string, new Exception(response.Result.Data != null ? response.Result.Data.ErrMsg : response.Result.ErrorMessage));
                return false;
            }
            // Only the Paid state counts as purchased; any other state returns false.
            if (Convert.ToInt32(response.Result.Data.Data) == (int)OrderStatus.Paid)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 点击购买
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void purchaseButton_Click(object sender, RoutedEventArgs e)
        {
            // With no user id, only a sign-in notice is shown and nothing is ordered.
            if (string.IsNullOrEmpty((UserSession.Current.UserId)))
            {
                ScpMessageBox.Show(this.TryFindResource("LoginMSG") as string, System.Windows.MessageBoxImage.Exclamation);
                return;
            }
            // The box value is copied onto GoodsData first, so the order built from this one-item
            // list carries it. For example, a box reading 3 orders three.
            this.GoodsData.Quantity = Quantity;
            var order = Order.GetOrderByGoods(new List<LANTAVO.Desktop.RestfulService.Mall.Goods> { this.GoodsData });
            var pw = new PurchaseWindow(2, order);
            pw.Completed += this.Pw_Completed;
            // The window is modal, and Pw_Completed closes it and reacts to the outcome.
            pw.ShowDialog();
        }

        /// <summary>
        /// 完成付款
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void Pw_Completed(object sender, EventArgs e)
        {
            PurchaseWindow pw = sender as PurchaseWindow;
            // The window is closed on every outcome. Only a true WResult logs the purchase and
            // moves to the cached order list page, and only if such a page is found.
            pw.Close();
            if (pw.WResult)
            {
                RecordLogWriteHelper.AddOperationLog("SalesOrder", OperateType.GoodsPurchase.ToString(), LOG_NAME, null, false);
                var page = ServiceFactory.PageManager.RetrievePage("myOrderList");
                if (page != null)
                {
                    this.NavigationService.Navigate(page);
                }
            }
        }

        /// <summary>
        /// 返回商品列表页
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">事件</param>
        private void firstPage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Flags the cached list page to reload and then navigates to it, the same way
            // MyServicePage does.
            Page p = ServiceFactory.PageManager.RetrievePage("goodslist");
            if (p != null)
            {
                (p as GoodsListPage).IsReLoad = true;
                this.NavigationService.Navigate(p);
            }
        }

        private void textBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste is allowed only when it is text made entirely of digits. Any other paste,
            // including non-text data, is cancelled.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string str = (string)e.DataObject.GetData(typeof(string));
                if (!isNumberic(str))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void return_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Queued on the dispatcher. It redraws from the current GoodsData and purchase flag
            // and does not repeat the purchase check.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.InitData();
            }));
        }

        /// <summary>
        /// 禁止输入空格
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">事件</param>
        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //禁用空格
            if (e.Key == Key.Space)
            {
                // Space is stopped at the key level, and the digit checks on text input and paste
                // cover other characters.
                e.Handled = true;
            }
        }

        /// <summary>
        /// 数字验证
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">事件</param>
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true rejects the input whenever any character is not a digit. For
            // example, "5" passes and "a" is dropped.
            e.Handled = !isNumberic(e.Text);
        }
        /// <summary>
        /// 数字类型判断
        /// </summary>
        /// <param name="_string">输入的字符串</param>
        /// <returns>是否是数字</returns>
        private bool isNumberic(string _string)
        {
            // Null or empty text counts as not numeric, so an empty paste is cancelled.
            if (string.IsNullOrEmpty(_string))
            {
                return false;
            }
            foreach (char c in _string)
            {
                // char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 减号按钮
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">事件</param>
        private void minus_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The value never drops below 1 here. An empty box reads as 0, so minus then does
            // nothing.
            if (this.Quantity > 1)
            {
                this.Quantity -= 1;
            }
        }

        /// <summary>
        /// 加号按钮
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">事件</param>
        private void plus_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // An empty box reads as 0, so the first plus gives 1.
            this.Quantity += 1;
        }

        /// <summary>
        /// 点击添加购物车
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void addCartButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty((UserSession.Current.UserId)))
            {
                ScpMessageBox.Show(this.TryFindResource("LoginMSG") as string, System.Windows.MessageBoxImage.Exclamation);
                return;
            }
            // The cart is built from the current box value, so an empty box sends a quantity of 0.
            var cart = LANTAVO.Desktop.RestfulService.Mall.ShoppingCart.GetShoppingCart(this.Quantity, this.GoodsData);
            Spinner spinner = new Spinner { Owner = ParentWindow };

            new AsyncRequestExecuter<MallResponse>().UseSpinner(spinner)
                .ConfigureRequest(ServiceFactory.CartService.SubmitCart(cart, UserSession.Current.AccessToken))
                .UseResponseHander(new Action<MallResponse>((MallResponse response) =>
                 {

                     // Any code other than 404 is shown as success. A 404 is only logged, and the
                     // user sees no message.
                     if (response.Code != "404")
                     {
                         this.Dispatcher.Invoke(new Action(() =>
                         {
                             ScpMessageBox.Show(ParentWindow, this.TryFindResource("AddCartSuccess") as string, this.TryFindResource("Warning") as string, ScpMessageButtonType.Ok, System.Windows.MessageBoxImage.Asterisk);
                         }));
                     }
                     else
                     {
                         LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("AddCartERROR") as string, new Exception(response.ErrMsg));
                     }
                 }))
                .Error((IRestResponse<MallResponse> response) =>
                {
                    string errorMsg;
                    // The logged text is the add-cart error resource with the transport message
                    // appended directly after it.
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("AddCartERROR") as string + response.ErrorMessage, response.ErrorException);
                    if (!LANTAVO.Desktop.RestfulService.ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                    {
                        errorMsg = response.ErrorMessage;
                    }
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ScpMessageBox.Show(errorMsg, System.Windows.MessageBoxImage.Error);
                    }));
                }).Execute();
        }
    }
}
