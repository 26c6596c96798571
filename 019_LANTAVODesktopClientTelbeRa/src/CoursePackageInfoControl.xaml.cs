/*
 * Fills a goods card for a course package inside the GoodsInfoControl base. InitData fetches the
 * package by the goods' org_Roid and attaches the Goods to it. It then sets the image, name, start
 * time and price, and asks for an evaluation summary whose callback sets the star rating. Clicking
 * the name or the image passes the fetched package, which may be null, to ViewDetail.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// CoursePackageInfoControl.xaml 的交互逻辑
    /// </summary>
    public partial class CoursePackageInfoControl : GoodsInfoControl
    {
        const string LOG_NAME = "Mall";

        /// <summary>
        /// Set by InitData and read by both click handlers; it stays null if the fetch failed.
        /// </summary>
        private CoursePackage coursePackage;

        public CoursePackageInfoControl()
        {
            InitializeComponent();
        }


        private CoursePackage GetCoursePackageData(int id)
        {
            // With no GoodsService the method returns null without making a request.
            if (GoodsService != null)
            {
                var getGoodsTask = GoodsService.GetCoursePackageById(id, UserSession.Current.AccessToken);
                // The wait's result is not checked, and reading Result below blocks until the task
                // completes.
                getGoodsTask.Wait(5000);

                if (getGoodsTask.Result.ErrorException != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCourseByIdERROR") as string, getGoodsTask.Result.ErrorException);
                    return null;
                }
                else
                {
                    // A "404" code means not found: its ErrMsg is logged and null is returned.
                    if (getGoodsTask.Result.Data.Code != "404")
                    {
                        return getGoodsTask.Result.Data.coursePackage;
                    }
                    else
                    {
                        LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetCourseByIdERROR") as string, getGoodsTask.Result.Data.ErrMsg);
                        return null;
                    }
                }
            }
            return null;
        }

        protected override void InitData()
        {
            // The goods' org_Roid is converted to the integer id for the package request.
            coursePackage = GetCoursePackageData(Convert.ToInt32(Goods.org_Roid));
            // The package keeps a reference to the same Goods, so ViewDetail receives both.
            if (coursePackage != null) coursePackage.Goods = Goods;
            if (!string.IsNullOrEmpty(Goods.ImageAddress) && FileHelper.IsUrl(Goods.ImageAddress))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.courseImage.Source = new BitmapImage(new Uri(Goods.ImageAddress, UriKind.Absolute));
                }));
            }

            courseName.Text = Goods.GoodsName;
            if (coursePackage != null)
            {
                // The start time gets the "StartClass" resource appended; without a package the
                // field is left blank.
                startTime.Text = coursePackage.StartTime.ToString("yyyy-MM-dd HH:mm") + this.TryFindResource("StartClass");
            }
            else
            {
                startTime.Text = "";
            }
            // Charged goods show "￥", the price and PriceExtra, so Price 99 with PriceExtra
            // "/term" gives "￥99/term". Free goods show the FREE resource in a fixed color at size
            // 20.
            if (Goods.IsCharge)
            {
                price.Text = "￥" + Goods.Price.ToString() + Goods.PriceExtra;
            }
            else
            {
                price.Text = this.TryFindResource("FREE") as string;
                var clr = (Color)ColorConverter.ConvertFromString("#43e1a4");
                price.Foreground = new SolidColorBrush(clr);
                price.FontSize = 20;
            }

            // The summary arrives through a callback, and Dispatcher.Invoke applies the star
            // updates on the UI thread. With no summary, the stars fall back to 10.
            LoadtEvaluationSummary(new Action<RestfulService.Evaluation.EvaluationSummary>((evs) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (evs != null)
                    {
                        starRank.Grade = evs.GradeAvg;
                        starGrade.Text = evs.GradeAvg.ToString();
                    }
                    else
                    {
                        starRank.Grade = 10;
                        starGrade.Text = "10";
                    }
                }));
            }));
        }

        /// <summary>
        /// Both the name and the image open the same package detail.
        /// </summary>
        private void courseName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewDetail(coursePackage);
        }

        private void courseImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewDetail(coursePackage);
        }


    }
}
