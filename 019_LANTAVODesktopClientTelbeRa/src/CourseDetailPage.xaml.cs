/*
 * Shows the detail page of one mall item, which is either a single course or a course package. On
 * load it takes a Goods object from DataContext. The GoodsData setter then gets the course or
 * package, either from the Tag set by the page that navigated here or by fetching it from the
 * goods service. A background task works out whether the user has bought the item (paid) or joined
 * it (free single course), and its continuation posts InitData to the dispatcher to fill price,
 * button, catalog, score and comments. Button handlers buy, join, add to cart, switch to the
 * containing package, go back, refresh or return to the goods list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Threading.Tasks;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Common;
using LANTAVO.Desktop.WPF.Utility;
using RestSharp;
using LANTAVO.Desktop.RestfulService.Evaluation;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// CourseDetailPage.xaml 的交互逻辑
    /// </summary>
    public partial class CourseDetailPage : Page, ISupportParent
    {
        /// <summary>
        /// Category name passed to every log call on this page.
        /// </summary>
        private const string LOG_NAME = "Mall";
        /// <summary>
        /// Backing field for GoodsData; the setter compares against it by reference.
        /// </summary>
        private Goods goods;
        /// <summary>
        /// Written by the background task in Page_Loaded before InitData reads it: true means a
        /// paid order for charged items, or a joined course for free single courses. A free package
        /// never assigns it, so it keeps its earlier value, false on a new page.
        /// </summary>
        private bool isPurchase;
        /// <summary>
        /// Assigned in Page_Loaded; it has to exist before GoodsData is set, because the setter may
        /// call GetCourseData, which uses it.
        /// </summary>
        private IGoodsService goodsService;
        /// <summary>
        /// Comes from Tag, from GetCourseData, or from CheckHasPackage, which stores there the
        /// package that contains the single course. change_MouseDown navigates with whatever value
        /// it holds.
        /// </summary>
        private CoursePackage coursePackage;
        /// <summary>
        /// Set from a Course Tag or by GetCourseData; it stays null when the fetch fails, and
        /// several later steps test for that.
        /// </summary>
        private Course course;

        public CourseDetailPage()
        {
            InitializeComponent();

            this.htmlEditor.DocumentReady += new RoutedEventHandler(this.Editor_DocumentReady);
            // A changed comment grade reruns InitScore, so the average star rating shown is
            // refreshed from the server.
            this.commentControl.GradeChanged += new EventHandler(this.CommentControl_GradeChanged);
        }

        /// <summary>
        /// 评论修改，刷新评分
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CommentControl_GradeChanged(object sender, EventArgs e)
        {
            this.InitScore();
        }

        /// <summary>
        /// Goods类型
        /// </summary>
        private CourseType GoodsType
        {
            get
            {
                // Only the record type "mall_coursepackage" counts as a package; any other value,
                // or a null GoodsData, is treated as a single course.
                if (this.GoodsData != null && this.GoodsData.org_RTK == "mall_coursepackage")
                {
                    return CourseType.Package;
                }

                return CourseType.Single;
            }
        }

        /// <summary>
        /// 获取或用于显示的数据对象
        /// </summary>
        private Goods GoodsData
        {
            get
            {
                return this.goods;
            }

            set
            {
                // Assigning the same Goods object again does nothing, so no second fetch runs.
                if (this.goods != value)
                {
                    this.goods = value;

                    // A navigating page can pass the already loaded course or package in Tag,
                    // which skips the service call. Any Tag that is not a Course is cast with as,
                    // so a Tag of another type leaves coursePackage null.
                    if (this.Tag != null)
                    {
                        if (this.Tag is Course)
                        {
                            this.course = this.Tag as Course;
                        }
                        else
                        {
                            this.coursePackage = this.Tag as CoursePackage;
                        }
                    }
                    else
                    {
                        // Runs on the calling thread, the UI thread when set from Page_Loaded, and
                        // can block for up to five seconds.
                        GetCourseData();
                    }
                }
            }
        }

        /// <summary>
        /// 父类
        /// </summary>
        public MainWindow ParentWindow { get; set; }

        /// <summary>
        /// 页面加载时事件
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">事件参数</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Must come before the GoodsData assignment below, since that setter can call
            // GetCourseData.
            this.goodsService = ServiceFactory.GoodsService;

            //从容器获取传入数据对象
            if (this.DataContext != null)
            {
                // The setter fills course or coursePackage before anything below reads them.
                this.GoodsData = this.DataContext as Goods;

                // 写入操作日志
                var paramJson = JsonHelper.SerializeObject(new
                {
                    GoodsData.GoodsId
                }, true);
                // The logged parameters hold only the GoodsId, serialized as JSON.
                RecordLogWriteHelper.AddOperationLog(paramJson, OperateType.MallCourseDetail.ToString(), LOG_NAME);

                // 异步获取当前Goods是否已购买
                Task.Factory.StartNew(() =>
                {
                    if (this.GoodsType == CourseType.Package)
                    {
                        if (this.GoodsData.IsCharge)
                        {
                            this.isPurchase = this.CheckIsPurchaseGoods(this.GoodsData.GoodsId);
                        }
                    }
                    else
                    {
                        if (this.GoodsData.IsCharge)
                        {
                            this.isPurchase = this.CheckIsPurchaseGoods(this.GoodsData.GoodsId);
                        }
                        else
                        {
                            // A free single course has no order, so joining the course stands in
                            // for buying it; this reads course, which the setter loaded.
                            this.isPurchase = this.CheckCourseIsJoin(this.course.CourseId);
                        }
                    }
                }).ContinueWith(task =>
                {
                    // ContinueWith runs whether or not the check task faulted. InitData touches
                    // controls, so it is posted to the UI thread.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.InitData();
                    }));
                });
            }
            else
            {
                // Without a DataContext the page shows a localized message and is left unfilled.
                MessageBox.Show(this.TryFindResource("IncomingData") as string);
            }
        }

        /// <summary>
        /// 获取课程数据
        /// </summary>
        private void GetCourseData()
        {
            if (this.GoodsType == CourseType.Single)
            {
                // org_Roid holds the id of the course record; Convert.ToInt32 requires it to be
                // numeric.
                var response = this.goodsService.GetCourseById(Convert.ToInt32(this.GoodsData.org_Roid), UserSession.Current.AccessToken);

                // Waits at most five seconds; a call not finished by then leaves course unset.
                if (!response.Wait(5000))
                {
                    return;
                }

                // A transport error or a "404" code leaves course unset, which InitData allows
                // for.
                if (response.Result.ErrorException != null || response.Result.Data.Code == "404")
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCourseERROR") as string, response.Result.ErrorException);
                    // The second entry records the server's ErrMsg, or a null message when the
                    // body was not parsed.
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCourseERROR") as string, new Exception(response.Result.Data != null ? response.Result.Data.ErrMsg : null));
                    return;
                }

                this.course = response.Result.Data.Course;
            }
            else
            {
                // Same flow for a package, using GetCoursePackageById.
                var response = this.goodsService.GetCoursePackageById(Convert.ToInt32(this.GoodsData.org_Roid), UserSession.Current.AccessToken);

                // The return value of Wait is not checked; reading Result below blocks until the
                // task completes.
                response.Wait(5000);

                if (response.Result.ErrorException != null || response.Result.Data.Code == "404")
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCourseERROR") as string, response.Result.ErrorException);
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCourseERROR") as string, new Exception(response.Result.Data != null ? response.Result.Data.ErrMsg : null));
                    return;
                }

                // Fills coursePackage; InitData reads it without a null check on the package path.
                this.coursePackage = response.Result.Data.coursePackage;
            }
        }

        #region 界面生成相关
        /// <summary>
        /// 富文本框初始化完成时调用设置值
        /// </summary>
        /// <param name="sender">html编辑器</param>
        /// <param name="e">参数</param>
        private void Editor_DocumentReady(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 视图数据初始化
        /// </summary>
        private void InitData()
        {
            //图片
            if (!string.IsNullOrEmpty(this.GoodsData.ImageAddress) && FileHelper.IsUrl(this.GoodsData.ImageAddress))
            {
                // Only a non-empty absolute URL is loaded. The bitmap is created through the
                // dispatcher.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.imageAddress.Source = new BitmapImage(new Uri(this.GoodsData.ImageAddress, UriKind.Absolute));
                }));
            }

            //价格
            if (this.GoodsData.IsCharge)
            {
                // Price and PriceExtra are joined with no separator after the currency sign; for a
                // Price of 99 and an empty PriceExtra the text is "￥99".
                this.price.Text = "￥" + this.GoodsData.Price + this.GoodsData.PriceExtra;
                // Charged items show the price in an orange-red brush; free items use green
                // further down.
                var color = (Color)ColorConverter.ConvertFromString("#ff3c00");
                this.price.Foreground = new SolidColorBrush(color);

                //购买按钮
                if (this.isPurchase)
                {
                    this.purchaseButton.Content = this.TryFindResource("Bought") as string;
                    this.addCartButton.Visibility = Visibility.Collapsed;
                    this.purchaseButton.SetValue(StyleProperty, Application.Current.Resources["tbtn-gray"]);
                    // Removing the handler leaves the "Bought" button inert. Delegate removal
                    // matches on target and method, so a new delegate instance is enough.
                    this.purchaseButton.Click -= new RoutedEventHandler(this.purchaseButton_Click);
                }
                else
                {
                    this.purchaseButton.Content = this.TryFindResource("Buy") as string;
                    this.addCartButton.Visibility = Visibility.Visible;
                    this.purchaseButton.SetValue(StyleProperty, Application.Current.Resources["tbtn-warning"]);
                    // Remove and then add, so that calling InitData again from refresh never
                    // attaches the click handler twice.
                    this.purchaseButton.Click -= new RoutedEventHandler(this.purchaseButton_Click);
                    this.purchaseButton.Click += new RoutedEventHandler(this.purchaseButton_Click);
                }
            }
            else
            {
                //加入购物车按钮
                this.addCartButton.Visibility = Visibility.Collapsed;

                this.price.Text = this.TryFindResource("FREE") as string;
                var color = (Color)ColorConverter.ConvertFromString("#43e1a4");
                this.price.Foreground = new SolidColorBrush(color);

                // "Joined" shows only when the course loaded and the join check returned true;
                // otherwise the Join button stays active.
                if (this.course != null && this.isPurchase)
                {
                    this.purchaseButton.Content = this.TryFindResource("Joined") as string;
                    this.purchaseButton.SetValue(StyleProperty, Application.Current.Resources["tbtn-gray"]);
                    this.purchaseButton.Click -= new RoutedEventHandler(this.purchaseButton_Click);
                }
                else
                {
                    this.purchaseButton.Content = this.TryFindResource("Join") as string;
                    this.purchaseButton.SetValue(StyleProperty, Application.Current.Resources["tbtn-warning"]);
                    this.purchaseButton.Click -= new RoutedEventHandler(this.purchaseButton_Click);
                    this.purchaseButton.Click += new RoutedEventHandler(this.purchaseButton_Click);
                }
            }

            //课程描述
            this.htmlEditor.ContentHtml = this.GoodsData.Description;

            if (this.GoodsType == CourseType.Single)
            {
                this.courseType.Text = this.TryFindResource("SingleCourse") as string;
                // CheckHasPackage makes two blocking service calls on the UI thread. As a side
                // effect it stores the containing package for change_MouseDown.
                if (this.course != null && this.CheckHasPackage())
                {
                    this.change.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden, unlike Collapsed, keeps the link's layout space.
                    this.change.Visibility = Visibility.Hidden;
                }

                // The catalog is cleared before it is refilled, so a refresh does not duplicate
                // entries. A failed course fetch leaves it empty and the name and date unchanged.
                this.listCatalog.Items.Clear();
                if (this.course != null)
                {
                    this.courseName.Text = this.course.CourseName;
                    this.startTime.Text = this.course.StartTime.ToString("yyyy-MM-dd");
                    this.DisplayCatalog(this.course.CourseDetailList);
                }
            }
            else
            {
                this.courseType.Text = this.TryFindResource("PackageCourse") as string;
                this.change.Visibility = Visibility.Hidden;

                // The package path needs coursePackage to be loaded, from Tag or GetCourseData.
                this.courseName.Text = this.coursePackage.PackageName;
                this.startTime.Text = this.coursePackage.StartTime.ToString("yyyy-MM-dd");

                this.listCatalog.Items.Clear();

                if (this.coursePackage.CoursePackageDetailList != null && this.coursePackage.CoursePackageDetailList.Count > 0)
                {
                    foreach (var item in this.coursePackage.CoursePackageDetailList)
                    {
                        // Numbers entries from one by list position; the first course in the
                        // package gets "1".
                        int courseIndex = this.coursePackage.CoursePackageDetailList.IndexOf(item);

                        this.DisplayPackageCatalog((courseIndex + 1).ToString(), item.Course);
                    }
                }
            }

            // The score loads asynchronously with its own spinner, after the catalog is built.
            this.InitScore();

            //设置评论输入框是否展示
            this.commentControl.IsBuy = this.isPurchase;

            //加载课程评论信息
            this.commentControl.InitData(this.GoodsData.GoodsId.ToString());
        }

        /// <summary>
        /// 初始化评分
        /// </summary>
        private void InitScore()
        {
            // The spinner is owned by ParentWindow, so ParentWindow must be set before scores
            // load.
            var spinner = new Spinner() { Owner = this.ParentWindow };

            // The summary is requested by GoodsId, and the two other arguments are fixed.
            new AsyncRequestExecuter<EvaluationSummary>()
                .UseSpinner(spinner)
                .ConfigureRequest(ServiceFactory.EvaluationService.GetEvaluationSummary(UserSession.Current.AccessToken, "", 7, this.GoodsData.GoodsId.ToString()))
                .UseResponseHander(res =>
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    // When there is no summary the page shows the top rating, 10.
                                    if (res != null)
                                    {
                                        this.starRank.Grade = (double)res.GradeAvg;
                                        this.starGrade.Text = res.GradeAvg.ToString();
                                    }
                                    else
                                    {
                                        this.starRank.Grade = 10.00;
                                        this.starGrade.Text = "10";
                                    }
                                }));
                            })
                .Error(response =>
                            {
                                // Only responses that carry an exception are logged and shown;
                                // other errors leave the current rating displayed.
                                if (response.ErrorException != null)
                                {
                                    string errorMsg;
                                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetEvaluationSummaryERROR") as string, response.ErrorException);
                                    // If the general error parser cannot read the response, the
                                    // raw ErrorMessage is shown instead.
                                    if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                                    {
                                        errorMsg = response.ErrorMessage;
                                    }

                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                                    }));
                                }
                            })
                 .Execute();
        }

        /// <summary>
        /// 显示课程套系目录
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="data">数据</param>
        private void DisplayPackageCatalog(string index, Course data)
        {
            // The purchase flag goes both to the constructor and to the IsPurchase property; each
            // entry gets its own course.
            CoursePackageCatalog packageCatalog = new CoursePackageCatalog(index, this.isPurchase);
            packageCatalog.CourseData = data;
            packageCatalog.IsPurchase = this.isPurchase;
            // Package entries use a smaller left and top margin than single-course entries.
            packageCatalog.Margin = new Thickness(10, 5, 0, 0);
            this.listCatalog.Items.Add(packageCatalog);
        }

        /// <summary>
        /// 显示课程目录
        /// </summary>
        /// <param name="courseDetailList">课程明细</param>
        private void DisplayCatalog(IList<CourseDetail> courseDetailList)
        {
            // A null or empty list adds nothing; the caller has already cleared the list.
            if (courseDetailList == null || courseDetailList.Count == 0)
            {
                return;
            }

            foreach (CourseDetail item in courseDetailList)
            {
                var catalog = new CourseCatalog();

                // Numbers entries from one by list position; the third detail gets Index 3.
                int index = courseDetailList.IndexOf(item);

                catalog.Index = index + 1;
                catalog.IsPurchase = this.isPurchase;
                catalog.CourseDetailData = item;
                // Each entry also gets the parent course, together with the flag that tells
                // whether the user bought or joined it.
                catalog.CourseData = this.course;

                //从左至右外边距
                catalog.Margin = new Thickness(15, 10, 40, 0);
                this.listCatalog.Items.Add(catalog);
            }
        }

        /// <summary>
        /// 检查Goods是否已购买
        /// </summary>
        /// <param name="goodsId">GoodsId</param>
        /// <returns>是否已购买</returns>
        private bool CheckIsPurchaseGoods(int goodsId)
        {
            // Uses the session's ServiceCode and AccessToken; runs on the pool thread started in
            // Page_Loaded.
            var response = this.goodsService.CheckIsPurchaseGoods(goodsId, UserSession.Current.ServiceCode, UserSession.Current.AccessToken);

            // Bounded wait of five seconds; the checks below handle a missing result.
            response.Wait(5000);

            // A missing result or body counts as not bought, and the task's exception is logged.
            if (response.Result == null || response.Result.Data == null)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("CheckIsPurchaseGoodsERROR") as string, response.Exception);
                return false;
            }

            // A transport error or a "404" code also counts as not bought.
            if (response.Result.ErrorException != null || response.Result.Data.Code == "404")
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("CheckIsPurchaseGoodsERROR") as string, new Exception(response.Result.Data.ErrMsg));
                return false;
            }

            // Only a paid order counts as bought; pending or other order states return false.
            if (Convert.ToInt32(response.Result.Data.Data) == (int)OrderStatus.Paid)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 判断当前学生是否已参加课程
        /// </summary>
        /// <param name="courseId">课程标识</param>
        /// <returns>已参加返回true,否则返回false</returns>
        private bool CheckCourseIsJoin(int courseId)
        {
            // Asks whether the session user has joined the course.
            var response = this.goodsService.checkCourseIsJoin(courseId, UserSession.Current.UserId, UserSession.Current.AccessToken);

            // The same bounded wait as the purchase check.
            response.Wait(5000);

            // Failure is logged and counts as not joined.
            if (response.Result.ErrorException != null || response.Result.Data.Code == "404")
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("CheckCourseIsJoinERROR") as string, new Exception(response.Result.Data.ErrMsg));
                return false;
            }

            // The body's Data field is converted to a boolean.
            return Convert.ToBoolean(response.Result.Data.Data);
        }

        /// <summary>
        /// 大小改变移动到事件
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">事件参数</param>
        private void ListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        #endregion

        #region 购买或加入课程相关
        /// <summary>
        /// 购买按钮点击事件
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">参数</param>
        private void purchaseButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty UserId means no user is logged in; the user is warned and nothing is bought
            // or joined.
            if (string.IsNullOrEmpty(UserSession.Current.UserId))
            {
                ScpMessageBox.Show(this.TryFindResource("LoginMSG") as string, MessageBoxImage.Warning);
                return;
            }

            if (this.GoodsData.IsCharge)
            {
                // The single Goods becomes an order list for the purchase dialog.
                var orderList = Order.GetOrderByGoods(new List<Goods>() { this.GoodsData });
                var pw = new PurchaseWindow(2, orderList);
                // Completed is subscribed before the modal ShowDialog, which blocks until the
                // window closes.
                pw.Completed += new EventHandler<EventArgs>(this.Pw_Completed);
                pw.ShowDialog();
            }
            else
            {
                this.AddMyCourse();
            }
        }

        /// <summary>
        /// 采购Window回调事件
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="e">参数</param>
        private void Pw_Completed(object sender, EventArgs e)
        {
            // The dialog is closed before its result is read. Only a successful purchase writes
            // the log and opens the order list, if the page manager returns one.
            PurchaseWindow pw = sender as PurchaseWindow;
            pw.Close();
            if (pw.WResult)
            {
                RecordLogWriteHelper.AddOperationLog("SalesOrder", OperateType.GoodsPurchase.ToString(), LOG_NAME, null, false);
                Page page = ServiceFactory.PageManager.RetrievePage("myOrderList");
                if (page != null)
                {
                    NavigationService.Navigate(page);
                }
            }
        }

        /// <summary>
        /// 加入课程
        /// </summary>
        private void AddMyCourse()
        {
            // GoodsType yields only Single or Package, so one of the two branches below always
            // assigns the request.
            Task<IRestResponse<MallResponse>> response = null;
            if (this.GoodsType == CourseType.Single)
            {
                // Joining a single course needs course to be loaded, because its CourseId is read
                // here.
                response = ServiceFactory.OrderService.SubmitMyCourseByCourse(this.course.CourseId, UserSession.Current.ServiceCode, UserSession.Current.UserId, UserSession.Current.AccessToken);
            }
            else if (this.GoodsType == CourseType.Package)
            {
                // A package is submitted as the whole CoursePackage object.
                response = ServiceFactory.OrderService.SubmitMyCourseByPackage(this.coursePackage, UserSession.Current.ServiceCode, UserSession.Current.UserId, UserSession.Current.AccessToken);
            }

            // The window is captured so both message boxes and the spinner share the same owner.
            var w = this.ParentWindow;
            var spinner = new Spinner() { Owner = w };

            new AsyncRequestExecuter<MallResponse>()
                .UseSpinner(spinner)
                .ConfigureRequest(response)
                .UseResponseHander(mallResponse =>
                                    {
                                        this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                // A "404" code in the body counts as failure; any
                                                // other code counts as success and opens the user's
                                                // course list.
                                                if (mallResponse.Code == "404")
                                                {
                                                    ScpMessageBox.Show(w, this.TryFindResource("JoinCourseERROR") as string, this.TryFindResource("Warning") as string, ScpMessageButtonType.OK, MessageBoxImage.Warning);
                                                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("AddMyCourseERROR") as string, new Exception(mallResponse.ErrMsg));
                                                }
                                                else
                                                {
                                                    ScpMessageBox.Show(w, this.TryFindResource("JoinCourseSuccess") as string, this.TryFindResource("Warning") as string, ScpMessageButtonType.OK, MessageBoxImage.Warning);

                                                    Page page = ServiceFactory.PageManager.RetrievePage("myCourseList");
                                                    if (page != null)
                                                    {
                                                        this.NavigationService.Navigate(page);
                                                    }
                                                }
                                            }));
                                    })
                        .Error(response1 =>
                                        {
                                            string errorMsg;
                                            // Transport failures are logged with the response's
                                            // own message.
                                            LogHelper.ExceptionLog(LOG_NAME, response1.ErrorMessage, response1.ErrorException);
                                            if (!ResponseErrorHelper.TryAnalysisGeneralError(response1, out errorMsg))
                                            {
                                                // Falls back to the localized join error when the
                                                // general parser cannot read the response.
                                                errorMsg = this.TryFindResource("JoinCourseERROR") as string;
                                            }

                                            this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                                            }));
                                        })
                        .Execute();
        }
        #endregion

        #region 界面其他事件
        /// <summary>
        /// 判断当前Course是否有课程套系信息
        /// </summary>
        /// <returns></returns>
        private bool CheckHasPackage()
        {
            //通过课程ID获得课程套系信息
            var responsePackage = this.goodsService.GetCoursePackageByCourseId(this.course.CourseId, UserSession.Current.AccessToken);

            // Bounded wait; this method runs from InitData on the UI thread.
            responsePackage.Wait(5000);

            // A course in no package, or a failed lookup, hides the switch link.
            if (responsePackage.Result.ErrorException != null || responsePackage.Result.Data.Code == "404")
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsERROR") as string, responsePackage.Result.ErrorException);
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsERROR") as string, responsePackage.Result.Data != null ? responsePackage.Result.Data.ErrMsg : null);
                return false;
            }

            //通过课程套系ID获取得GoodsID
            var coursePackageCache = responsePackage.Result.Data.coursePackage;
            // A second lookup finds the Goods record for the package by its id and the package
            // record type.
            var responseGoods = this.goodsService.GetGoodsByRoidId(coursePackageCache.Id.ToString(), "mall_coursepackage", UserSession.Current.AccessToken);

            responseGoods.Wait(5000);
            if (responseGoods.Result.ErrorException != null || responseGoods.Result.Data.Code == "404")
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsERROR") as string, responseGoods.Result.ErrorException);
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsERROR") as string, responseGoods.Result.Data != null ? responseGoods.Result.Data.ErrMsg : null);
                return false;
            }

            // The package, with its Goods attached, is stored even when it is not on shelf; only
            // the return value differs.
            coursePackageCache.Goods = responseGoods.Result.Data.Goods;
            this.coursePackage = coursePackageCache;

            // The switch link appears only when the package's Goods status is Shelf.
            if (coursePackageCache.Goods.Status == GoodsStatus.Shelf)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 点击切换课程套系
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void change_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // coursePackage is null when no package lookup ran or succeeded.
            if (this.coursePackage != null)
            {
                Page coursePackagePage = ServiceFactory.PageManager.RetrievePage("mall_coursepackage");

                if (coursePackagePage != null)
                {
                    // The target page receives the package's Goods as DataContext and the package
                    // as Tag, the same pair this page reads in Page_Loaded and the GoodsData
                    // setter.
                    coursePackagePage.DataContext = this.coursePackage.Goods;
                    coursePackagePage.Tag = this.coursePackage;
                    NavigationService.Navigate(coursePackagePage);
                }
            }
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void return_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Going back only happens when the navigation journal has an entry.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Refresh reruns only InitData: the purchase flag and the course or package are not
            // fetched again, but the score and comments reload.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.InitData();
            }));
        }

        private void firstPage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // IsReLoad is set before navigating, and only when the page manager returns a
            // GoodsListPage.
            GoodsListPage goodsListPage = (ServiceFactory.PageManager.RetrievePage("goodslist")) as GoodsListPage;
            if (goodsListPage != null)
            {
                goodsListPage.IsReLoad = true;
                NavigationService.Navigate(goodsListPage);
            }
        }

        /// <summary>
        /// 单次课程加入购物车
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addCartButton_Click(object sender, RoutedEventArgs e)
        {
            // Adding to the cart also requires a logged-in user.
            if (string.IsNullOrEmpty(UserSession.Current.UserId))
            {
                ScpMessageBox.Show(this.TryFindResource("LoginMSG") as string, MessageBoxImage.Warning);
                return;
            }

            // Builds a user-cart entry from the current Goods.
            var catr = ShoppingCart.GetShoppingCart((int)CartType.UserCart, this.GoodsData);
            var spinner = new Spinner() { Owner = this.ParentWindow };

            new AsyncRequestExecuter<MallResponse>()
             .UseSpinner(spinner)
             .ConfigureRequest(ServiceFactory.CartService.SubmitCart(catr, UserSession.Current.AccessToken))
             .UseResponseHander(response =>
             {
                 // A "404" code is only logged; the user sees a message only on success or on a
                 // transport error.
                 if (response.Code != "404")
                 {
                     this.Dispatcher.Invoke(new Action(() =>
                     {
                         ScpMessageBox.Show(this.ParentWindow, this.TryFindResource("AddCartSuccess") as string, this.TryFindResource("Warning") as string, ScpMessageButtonType.OK, MessageBoxImage.Information);
                     }));
                 }
                 else
                 {
                     LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("AddCartERROR") as string, new Exception(response.ErrMsg));
                 }
             })
            .Error(response =>
            {
                string errorMsg;
                // The log text joins the localized prefix and the response's error message.
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("AddCartERROR") as string + response.ErrorMessage, response.ErrorException);
                if (!ResponseErrorHelper.TryAnalysisGeneralError(response, out errorMsg))
                {
                    errorMsg = response.ErrorMessage;
                }

                this.Dispatcher.Invoke(new Action(() =>
                {
                    ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                }));
            }).Execute();

        }
        #endregion
    }
}
