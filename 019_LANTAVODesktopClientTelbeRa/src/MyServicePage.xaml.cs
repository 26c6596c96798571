/*
 * Shows the signed-in user's services in a paged grid. On load the pager is set to 20 rows, and
 * then two asynchronous requests start: one fetches the total count for the pager, the other
 * fetches the rows of the current page, and neither waits for the other. Both requests send the
 * session's service code and access token, show a spinner owned by the parent window, and pass
 * their results to the UI thread through the dispatcher. A page change or a refresh requests only
 * the rows again, using the pager's current size and index, and never the count.
 */
namespace LANTAVO.Desktop.Client.TelbeRa
{
    using LANTAVO.Desktop.Components.Core.Control;
    using LANTAVO.Desktop.Core.Session;
    using LANTAVO.Desktop.RestfulService;
    using LANTAVO.Desktop.RestfulService.Mall;
    using LANTAVO.Desktop.WPF.Utility;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using RestSharp;
    using LANTAVO.Common;

    /// <summary>
    /// MyServicePage.xaml 的交互逻辑
    /// </summary>
    public partial class MyServicePage : Page, ISupportParent
    {
        /// <summary>
        /// 日志记录参数
        /// </summary>
        private const string LOG_NAME = "Mall";
        /// <summary>
        /// Set from the service factory in Page_Loaded. InitData and SetMyServiceCount both call
        /// through it, so neither can run before the page has loaded.
        /// </summary>
        private IOrderService orderService;

        public MyServicePage()
        {
            this.InitializeComponent();
        }

        public MainWindow ParentWindow { get; set; }

        /// <summary>
        /// Requests one page of services. Size and index are read from the pager at call time, so
        /// the pager must already hold the new index when this runs. Results go to InitList and
        /// transport failures go to the ServiceListResponse overload of RequestErrorHandler.
        /// </summary>
        private void InitData()
        {
            Spinner spinner = new Spinner { Owner = ParentWindow };

            new AsyncRequestExecuter<ServiceListResponse>().UseSpinner(spinner)
                .ConfigureRequest(this.orderService.GetMyServiceByServiceCode(dataPager.PageSize,dataPager.PageIndex, UserSession.Current.ServiceCode,UserSession.Current.AccessToken))
                .UseResponseHander(InitList)
                .Error(RequestErrorHandler)
                .Execute();
        }

        private void InitList(ServiceListResponse response)
        {
            // A null body is reported as a failed connection, and the grid is left as it was.
            if (response == null)
            {
                ScpMessageBox.Show(ParentWindow, this.TryFindResource("ConnectServerERROR") as string, System.Windows.MessageBoxImage.Error);
                return;
            }
            // A 404 code clears the grid and only logs the server message. The user sees no
            // message box in this case.
            if (response.Code == "404")
            {
                this.Dispatcher.Invoke(new Action(() => { this.dgService.ItemsSource = null; }));
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetMyServiceListERROR") as string, new Exception(response.ErrMsg));
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                // An empty or null list also clears the grid, so rows from an earlier page never
                // stay visible, and then tells the user there is no data.
                if (response.MyServiceList != null && response.MyServiceList.Count > 0)
                {
                    this.dgService.ItemsSource = response.MyServiceList;
                }
                else
                {
                    this.dgService.ItemsSource = null;
                    ScpMessageBox.Show(ParentWindow, this.TryFindResource("GetServiceDataERROR") as string, System.Windows.MessageBoxImage.Asterisk);
                }
            }));
        }

        /// <summary>
        /// Handles failures of the count request. A general message recognised by
        /// ResponseErrorHelper is preferred, and when none is found the raw transport message is
        /// shown.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<MallResponse> response)
        {
            string errorMsg;
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, System.Windows.MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// Same handling for the request that fetches the service rows. The compiler picks this
        /// overload or the other one by the executer's response type.
        /// </summary>
        private void RequestErrorHandler(IRestResponse<ServiceListResponse> response)
        {
            string errorMsg;
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, System.Windows.MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// 页面加载
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The page size is set before either request so that InitData asks for 20 rows.
            this.dataPager.PageSize = 20;
            this.orderService = ServiceFactory.OrderService;
            this.SetMyServiceCount();
            this.InitData();
            // Removing the handler before adding it keeps a single subscription even though Loaded
            // can fire again each time the page is revisited. Without the removal, every return
            // would add another handler and reload the rows more than once per page change.
            this.dataPager.PageChanged -= this.DataPager_PageChanged;
            this.dataPager.PageChanged += this.DataPager_PageChanged;
        }

        /// <summary>
        /// 设置我的服务数量
        /// </summary>
        private void SetMyServiceCount()
        {
            Spinner spinner = new Spinner { Owner = ParentWindow };

            new AsyncRequestExecuter<MallResponse>().UseSpinner(spinner)
                .ConfigureRequest(this.orderService.GetMyServiceCount(UserSession.Current.ServiceCode, UserSession.Current.AccessToken))
                .UseResponseHander(new Action<MallResponse>((MallResponse mallResponse) =>
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // A null response or a 404 code sets the total to 0 and logs. The null
                        // test guards the ErrMsg read in the log call.
                        if (mallResponse == null || mallResponse.Code == "404")
                        {
                            LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("SetMyServiceCountERROR") as string, new Exception(mallResponse == null ? null : mallResponse.ErrMsg));
                            this.dataPager.TotalCount = 0;
                            return;
                        }
                        // The count arrives in Data and is converted to int; for example, "45"
                        // becomes a total of 45.
                        this.dataPager.TotalCount = Convert.ToInt32(mallResponse.Data);
                    }));

                })).Error(RequestErrorHandler)
                .Execute();
        }

        /// <summary>
        /// 页码改变触发
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void DataPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            // Only the rows are reloaded, and the total set on load stays unchanged.
            this.InitData();
        }

        /// <summary>
        /// 返回上一页
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void Return_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when the navigation journal has no earlier entry.
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// 商品类别
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void category_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only shows the MSG resource text.
            ScpMessageBox.Show(this.TryFindResource("MSG") as string, System.Windows.MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void search_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ScpMessageBox.Show(this.TryFindResource("MSG") as string, System.Windows.MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reloads the current page of rows and leaves the total count unchanged.
            this.InitData();
        }

        /// <summary>
        /// 重排序号
        /// </summary>
        /// <param name="sender">参数</param>
        /// <param name="e">参数</param>
        private void dgService_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers each row from 1 by its position in the current items, so every page starts
            // again at 1. For example, the third row shows 3.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        /// <summary>
        /// 重定向到商品列表页
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">事件均为</param>
        private void first_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reuses the cached page stored under "goodslist" and flags it to reload before
            // navigating. If no page is found under that key, nothing happens.
            Page p = ServiceFactory.PageManager.RetrievePage("goodslist");
            if (p != null)
            {
                (p as GoodsListPage).IsReLoad = true;
                this.NavigationService.Navigate(p);
            }
        }
    }
}
