/*
 * Lists the user's courses by binding the CourseList to the control's DataContext. Clicking a
 * course name fetches that course's goods with a blocking call, then navigates to the page whose
 * key is the goods' org_RTK. That page gets the goods as DataContext and the course as Tag.
 */
using LANTAVO.Desktop.RestfulService.Mall;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// MyCourseListControl.xaml 的交互逻辑
    /// </summary>
    public partial class MyCourseListControl : UserControl
    {
        const string LOG_NAME = "Mall";
        public MyCourseListControl()
        {
            InitializeComponent();
            CourseList = new List<Course>();
        }

        private IList<Course> courseList;
        /// <summary>
        /// Setting the list also replaces the DataContext, so bindings switch to the new list; the
        /// constructor starts with an empty one.
        /// </summary>
        public IList<Course> CourseList
        {
            get { return courseList; }
            set
            {
                courseList = value;
                this.DataContext = CourseList;
            }
        }

        /// <summary>
        /// 全部视图 加载
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        ///  课程名称 左键按下 进入课程详情
        /// </summary>
        private void courseName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The course is the bound item behind the clicked TextBlock.
            var course = (sender as TextBlock).DataContext as Course;
            // The goods are fetched again on every click, overwriting any earlier value; null
            // stops navigation.
            course.Goods = GetGoodsInfo(course.CourseId.ToString());

            if (ServiceFactory.PageManager.CurrentPage != null && course.Goods != null)
            {
                var currentPage = ServiceFactory.PageManager.CurrentPage;
                // The goods' org_RTK is used as the page key.
                var targetPage = ServiceFactory.PageManager.RetrievePage(course.Goods.org_RTK);
                if (targetPage != null)
                {
                    // The target page gets the goods as DataContext and the course itself as Tag.
                    targetPage.DataContext = course.Goods;
                    targetPage.Tag = course;
                    currentPage.NavigationService.Navigate(targetPage);
                }
            }

        }

        private Goods GetGoodsInfo(string roid)
        {
            // This is the same request as in CoursePackageCatalog: the course id as roid, the type
            // "mall_course" and the session token.
            var getGoodsTask = ServiceFactory.GoodsService.GetGoodsByRoidId(roid, "mall_course", Core.Session.UserSession.Current.AccessToken);
            // Waits up to five seconds on the UI thread; returns null if the task is
            // still running.
            if (!getGoodsTask.Wait(5000))
            {
                return null;
            }

            if (getGoodsTask.Result.ErrorException != null)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsInfoERROR") as string, getGoodsTask.Result.ErrorException);
                return null;
            }
            else
            {
                // A "404" code means not found: its ErrMsg is logged and null is returned.
                if (getGoodsTask.Result.Data.Code != "404")
                {
                    return getGoodsTask.Result.Data.Goods;
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsInfoERROR") as string, getGoodsTask.Result.Data.ErrMsg);
                    return null;
                }
            }
        }
    }
}
