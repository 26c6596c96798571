/*
 * Shows one course product as a card. When the base class's Goods setter calls InitData, the
 * control fetches the course record by the goods' org_Roid, blocking the calling thread while it
 * waits, then fills the image, name, start time and price. It also starts a background rating load
 * whose callback is marshalled back onto the UI thread. Clicking the name or the image passes the
 * fetched course to the base ViewDetail, which does nothing when the fetch produced null.
 */
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// CourseInfoControl.xaml 的交互逻辑
    /// </summary>
    public partial class CourseInfoControl : GoodsInfoControl
    {
        private const string LOG_NAME = "Mall";

        private RestfulService.Mall.Course courseData;

        public CourseInfoControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns null on every failure path: no service, a timeout, an exception in the result,
        /// missing data or a "404" code. The last two cases also log the error message, or null
        /// when there is no data.
        /// </summary>
        private RestfulService.Mall.Course GetCourseData(int id)
        {
            if (GoodsService != null)
            {
                var task = GoodsService.GetCourseById(id, UserSession.Current.AccessToken);
                // Waits at most five seconds; a request still running after that yields no
                // course.
                if (!task.Wait(5000))
                {
                    return null;
                }
                if (task.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCourseByIdERROR") as string,
                        task.Result.ErrorException);
                    return null;
                }
                else if (task.Result.Data != null && task.Result.Data.Code != "404")
                {
                    return task.Result.Data.Course;
                }
                else
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCourseByIdERROR") as string,
                        task.Result.Data != null ? task.Result.Data.ErrMsg : null);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        protected override void InitData()
        {
            // Convert.ToInt32 throws if org_Roid is not numeric text. A null value converts to 0.
            courseData = GetCourseData(Convert.ToInt32(Goods.org_Roid));
            if (courseData != null)
            {
                // Attaching the goods means the course object that ViewDetail later puts in the
                // page's Tag carries its goods as well.
                courseData.Goods = Goods;
            }

            if (!string.IsNullOrEmpty(Goods.ImageAddress) && FileHelper.IsUrl(Goods.ImageAddress))
            {
                // BeginInvoke queues the assignment, so the image is set after InitData returns.
                // Only values that pass the URL check reach the absolute Uri constructor.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    courseImage.Source = new BitmapImage(new Uri(Goods.ImageAddress, UriKind.Absolute));
                }));
            }

            courseName.Text = Goods.GoodsName;
            if (courseData != null)
            {
                // Formats the date to the minute and appends the StartClass resource text. A
                // missing resource adds nothing to the string.
                startTime.Text = courseData.StartTime.ToString("yyyy-MM-dd HH:mm") + this.TryFindResource("StartClass");
            }
            else
            {
                startTime.Text = "";
            }
            if (Goods.IsCharge)
            {
                // For example, a Price of 99 with an empty PriceExtra shows "￥99".
                price.Text = ("￥" + Goods.Price.ToString() + Goods.PriceExtra);
            }
            else
            {
                // Free goods show the FREE resource text in a fixed colour at a larger font size.
                price.Text = this.TryFindResource("FREE") as string;
                var color = (Color)ColorConverter.ConvertFromString("#43e1a4");
                price.Foreground = new SolidColorBrush(color);
                price.FontSize = 20;
            }

            // The base class runs this callback on a worker task and only when data is non-null.
            // Invoke is therefore needed before the star and text controls are touched.
            LoadtEvaluationSummary(evs => 
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (evs != null)
                    {
                        starRank.Grade = evs.GradeAvg;
                        starGrade.Text = evs.GradeAvg.ToString();
                    }
                }));
            });
        }

        /// <summary>
        /// Both the name and the image open the same detail view from the cached course.
        /// </summary>
        private void courseName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewDetail(courseData);
        }

        private void courseImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewDetail(courseData);
        }

    }
}
