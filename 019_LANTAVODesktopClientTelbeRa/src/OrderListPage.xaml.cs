/*
 * Shows the signed-in user's orders one page at a time, using the pager's page size and index
 * together with the session's user id and access token. On load, the page asks the order service
 * for the order count, which becomes the pager's total, and then loads the current page. Changing
 * the page, clicking refresh or an order info control's Completed event reloads the list. Each
 * request goes through AsyncRequestExecuter with a spinner owned by ParentWindow, and its handlers
 * apply UI changes through the page's Dispatcher. Other handlers go to the goods list page, go
 * back, or show a message.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    public partial class OrderListPage : Page, ISupportParent
    {
        /// <summary>
        /// Category name passed to every LogHelper.ExceptionLog call on this page.
        /// </summary>
        private const string LOG_NAME = "Mall";

        /// <summary>
        /// Set only in Page_Loaded, so InitData and SetMyCourseCount must not run before the page
        /// has loaded.
        /// </summary>
        IOrderService orderService;

        public OrderListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Owner for the spinners and for most message boxes shown by this page.
        /// </summary>
        public MainWindow ParentWindow { get; set; }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.orderService = ServiceFactory.OrderService;

            //获取订单数量
            this.SetMyCourseCount();

            // Loaded can fire again when the page is shown a second time, so the handler is
            // removed before it is added; otherwise each page change would run InitData more than
            // once.
            this.dataPager.PageChanged -= new PageChangedRouteEventHandler(DataPager_PageChanged);
            this.dataPager.PageChanged += new PageChangedRouteEventHandler(DataPager_PageChanged);

            InitData();
        }

        private void InitData()
        {
            Spinner spinner = new Spinner();
            spinner.Owner = this.ParentWindow;

            // Only the page selected in dataPager is requested; for example, size 10 and index 2
            // fetch that one page, not the whole list.
            new AsyncRequestExecuter<OrderListResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(this.orderService.GetOrderList(this.dataPager.PageSize, this.dataPager.PageIndex, UserSession.Current.UserId, UserSession.Current.AccessToken))
                .UseResponseHander(response =>
                    {
                        // A null response is reported as a connection failure, and the list is
                        // cleared.
                        if (response == null)
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.listOrder.ItemsSource = null;
                                    ScpMessageBox.Show(this.ParentWindow, this.TryFindResource("ConnectServerERROR") as string, MessageBoxImage.Error);
                                }));
                            return;
                        }

                        // Only the code string "404" counts as failure here; any other code,
                        // including null, reaches the default branch.
                        switch (response.Code)
                        {
                            case "404":
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            this.listOrder.ItemsSource = null;
                                            ScpMessageBox.Show(this.ParentWindow, this.TryFindResource("GetOrderListERROR") as string, MessageBoxImage.Error);
                                            LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetOrderListERROR") as string, new Exception(response.ErrMsg));
                                        }));
                                    return;
                                }




                            default:
                                {

                                    this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            // An empty or null order list clears the grid and
                                            // shows an information message rather than an error.
                                            if (response.OrderList != null && response.OrderList.Count > 0)
                                            {
                                                this.listOrder.ItemsSource = response.OrderList;
                                            }
                                            else
                                            {
                                                this.listOrder.ItemsSource = null;
                                                ScpMessageBox.Show(this.ParentWindow, this.TryFindResource("GetOrderDataERROR") as string, MessageBoxImage.Information);
                                            }
                                        }));
                                }
                                break;
                        }
                    })
                .Error(response =>
                    {
                        // Transport-level failures are logged first; then a general-error text is
                        // tried, with the raw error message used when none is found.
                        LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);

                        string errorMsg;
                        if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                        {
                            errorMsg = response.ErrorMessage;
                        }

                        // The list is cleared, so rows from an earlier page do not stay visible
                        // after a failed load.
                        this.Dispatcher.Invoke(new Action(() => { this.listOrder.ItemsSource = null; ScpMessageBox.Show(errorMsg, MessageBoxImage.Error); }));

                    })
                .Execute();
        }

        private void SetMyCourseCount()
        {
            Spinner spinner = new Spinner();
            spinner.Owner = this.ParentWindow;

            new AsyncRequestExecuter<MallResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(this.orderService.GetMyOrderCount(UserSession.Current.UserId, UserSession.Current.AccessToken))
                .UseResponseHander(mallResponse =>
                {

                    this.Dispatcher.Invoke(new Action(() =>
                        {
                            // A null response or a "404" code sets the total to 0. The null check
                            // inside the Exception argument avoids reading ErrMsg from a null
                            // response.
                            if (mallResponse == null || mallResponse.Code == "404")
                            {
                                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetMyOrderCountERROR") as string, new Exception(mallResponse == null ? null : mallResponse.ErrMsg));
                                this.dataPager.TotalCount = 0;
                            }
                            else
                            {
                                // The count comes back in Data and is converted to an int; this
                                // total drives the pager's page count.
                                this.dataPager.TotalCount = Convert.ToInt32(mallResponse.Data);
                            }
                        }));
                       
                })
                .Error(response =>
                {
                    LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);

                    string errorMsg;
                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                    {
                        errorMsg = response.ErrorMessage;
                    }

                    this.Dispatcher.Invoke(new Action(() => { ScpMessageBox.Show(errorMsg, MessageBoxImage.Error); }));

                })
                .Execute();
        }

        private void DataPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            this.InitData();
        }

        private void refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.InitData();
        }

        /// <summary>
        /// The count is requested before the list, so the pager total reflects an order changed
        /// through the order info control.
        /// </summary>
        private void OrderInfoControl_Completed(object sender, EventArgs e)
        {
            //获取订单数量
            this.SetMyCourseCount();

            this.InitData();
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The goods list page is looked up by the "goodslist" key. IsReLoad is set before
            // navigating so that the page reloads its data.
            Page page = ServiceFactory.PageManager.RetrievePage("goodslist");
            if (page != null)
            {
                (page as GoodsListPage).IsReLoad = true;
                NavigationService.Navigate(page);
            }
        }

        private void category_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Category and search both show only the "MSG" resource text.
            ScpMessageBox.Show(this.TryFindResource("MSG") as string, MessageBoxImage.Information);
        }

        private void search_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScpMessageBox.Show(this.TryFindResource("MSG") as string, MessageBoxImage.Information);
        }

        private void return_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // GoBack throws when there is no back entry, so CanGoBack is checked first.
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }
    }

    enum CourseType
    {
        Package,
        Single
    }
}
