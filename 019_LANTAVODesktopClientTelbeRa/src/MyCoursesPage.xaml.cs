/*
 * Shows the signed-in user's purchased courses, one pager page at a time. On load it fetches the
 * total course count into the pager and requests the current page of courses, and every later page
 * change or refresh requests that page again. Both requests run through AsyncRequestExecuter with
 * a spinner owned by the parent window, and their handlers apply UI updates through the
 * dispatcher. Courses are de-duplicated by CourseId before display, and a 404 code clears the list
 * and only logs the error. Category and search clicks just show a localized notice.
 */
using System;
using System.Linq;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.WPF.Utility;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// MyCoursesPage.xaml 的交互逻辑
    /// </summary>
    public partial class MyCoursesPage : Page, ISupportParent
    {
        /// <summary>
        /// Log category used for every error this page logs.
        /// </summary>
        private const string LOG_NAME = "Mall";

        /// <summary>
        /// Assigned in Page_Loaded, so InitData and SetMyCourseCount can only work after the page
        /// has loaded.
        /// </summary>
        private IOrderService orderService;

        public MyCoursesPage()
        {
            InitializeComponent();
        }

        public MainWindow ParentWindow { get; set; }

        #region  系列方法
        /// <summary>
        /// 获取我的课程列表
        /// </summary>
        private void InitData()
        {
            Spinner sp = new Spinner();//加载等待环
            sp.Owner = this.ParentWindow;
            // PageSize and PageIndex are read from the pager at call time, so calling this again
            // requests whatever page the pager now shows.
            new AsyncRequestExecuter<CourseListResponse>()
                    .UseSpinner(sp)
                    .ConfigureRequest(orderService.GetMyCourseByServiceCode(dataPager.PageSize, dataPager.PageIndex,
                        UserSession.Current.ServiceCode,UserSession.Current.UserId, UserSession.Current.AccessToken))
                    .UseResponseHander(InitList)
                    .Error(RequestErrorHandler)
                    .Execute(); 
        }

        /// <summary>
        /// 请求数据方法
        /// </summary>
        private void InitList(CourseListResponse response)
        {
            // A null response is treated as a failed connection and is shown to the user without
            // being logged.
            if (response == null)
            {
                ScpMessageBox.Show(this.ParentWindow, this.TryFindResource("ConnectServerERROR") as string, System.Windows.MessageBoxImage.Error);
                return;
            }
            // Code "404" clears the list and logs the server's message without telling the user.
            if (response.Code == "404")
            {
                this.Dispatcher.Invoke(new Action(() => { this.myCourseList.CourseList = null; }));
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetMyCourseListERROR") as string, new Exception(response.ErrMsg));
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (response.CourseList != null)
                {
                    // Repeated CourseIds are removed. For example, courses with ids 5, 7, 5 are
                    // shown as two courses, 5 and 7.
                    var courseList = response.CourseList.Distinct(new CourseComparer()).ToList();
                    this.myCourseList.CourseList = courseList;
                }
                else
                {
                    // Unlike a 404, a missing list is reported to the user.
                    this.myCourseList.CourseList = null;
                    ScpMessageBox.Show(this.ParentWindow, this.TryFindResource("GetCourseDataERROR") as string, System.Windows.MessageBoxImage.Asterisk);
                }
            }));
        }

        /// <summary>
        /// 请求服务器错误异常处理
        /// </summary>
        /// <param name="response"></param>
        private void RequestErrorHandler(IRestResponse<LANTAVO.Desktop.RestfulService.Mall.MallResponse> response)
        {
            // Used as the error callback for the MallResponse count request. It logs the failure,
            // then prefers the message found by ResponseErrorHelper and falls back to RestSharp's
            // ErrorMessage.
            string errorMsg;
            LogHelper.ExceptionLog(LOG_NAME, response.ErrorMessage, response.ErrorException);
            if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
            {
                errorMsg = response.ErrorMessage;
            }
            // The message box is shown through the dispatcher so that it runs on the page's
            // thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(errorMsg, System.Windows.MessageBoxImage.Error);               

            }));
        }
        /// <summary>
        /// 请求服务器错误异常处理
        /// </summary>
        /// <param name="response"></param>
        private void RequestErrorHandler(IRestResponse<CourseListResponse> response)
        {
            // Same steps as the MallResponse overload, chosen for the CourseListResponse request
            // made in InitData.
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
        #endregion

        #region 装载页面
        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {          
            // Must be set before the two requests below use it.
            orderService = ServiceFactory.OrderService;    // Shortcut.

            // The count and the course page are separate requests, so the pager total may arrive
            // before or after the list.
            SetMyCourseCount();
            InitData();         // 初始化要展示的那页数据

            // 考虑实际情况，每页旁边有“首页/尾页/上一页/下一页/页码”等按钮，
            // 分页控件的本质是用来，响应用户的点击事件并进行下一步处理的
            dataPager.PageChanged -= DataPager_PageChanged;
            // Paired with the removal above, so loading the page again leaves one handler and each
            // page change requests data once.
            dataPager.PageChanged += DataPager_PageChanged;
        }


        private void SetMyCourseCount()
        {
            Spinner sp = new Spinner();//加载等待环
            sp.Owner = this.ParentWindow;

            new AsyncRequestExecuter<MallResponse>()
                    .UseSpinner(sp)
                    .ConfigureRequest(orderService.GetMyCourseCount(UserSession.Current.ServiceCode, 
                        UserSession.Current.UserId, UserSession.Current.AccessToken))
                    .UseResponseHander((MallResponse mallResponse) =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // A null or 404 count response is logged and leaves the pager with a
                            // total of 0.
                            if (mallResponse == null || mallResponse.Code == "404")
                            {
                                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetMyCourseCountERROR") as string, new Exception(mallResponse == null ? null : mallResponse.ErrMsg));
                                this.dataPager.TotalCount = 0;
                                return;
                            }
                            // Data is converted with Convert.ToInt32, so a Data value of "23" sets
                            // TotalCount to 23.
                            this.dataPager.TotalCount = Convert.ToInt32(mallResponse.Data); 
                        }));
                    }).Error(RequestErrorHandler).Execute();
        }

        #endregion

        #region 分页相关事件
        private void DataPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            // InitData reads PageIndex from the pager, so the request follows the pager's current
            // page.
            InitData(); 
        }
        private void TextBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var tempPage = ServiceFactory.PageManager.RetrievePage("goodslist") as GoodsListPage;
            if (tempPage != null)
            {
                // Resets the goods list to its first tab, as the main window's home link does.
                tempPage.IsReLoad = true;
                NavigationService.Navigate(tempPage);
            }
        }
        #endregion



        #region 列表方法
        /// <summary>
        /// 查询课程类别数据
        /// </summary>
        private void category_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only shows the localized MSG notice and makes no category query.
            ScpMessageBox.Show(this.TryFindResource("MSG") as string, System.Windows.MessageBoxImage.Asterisk);
        }

       
        /// <summary>
        /// 搜索
        /// </summary>
        private void search_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ScpMessageBox.Show(this.TryFindResource("MSG") as string, System.Windows.MessageBoxImage.Asterisk);
        }
        #endregion

        /// <summary>
        /// 刷新页面
        /// </summary>
        private void refresh_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Re-requests the current page of courses but not the total count.
            InitData();
        }


        /// <summary>
        /// 返回上一页
        /// </summary>
        private void return_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Goes back only when the navigation journal has an earlier entry.
            if (NavigationService.CanGoBack) NavigationService.GoBack();
        }
    }
}
