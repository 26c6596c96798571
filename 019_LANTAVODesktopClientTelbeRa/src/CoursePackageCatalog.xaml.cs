/*
 * Shows one course as a block with a label, name, cover image and a CourseCatalog row for each
 * chapter. On Loaded, InitData fetches the course's goods if CourseData has none, storing them on
 * the course, then loads the image and rebuilds the chapter list. Each row gets this control's
 * IsPurchase and CourseData and a one-based index.
 */
using LANTAVO.Desktop.RestfulService.Mall;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// CoursePackageCatalog.xaml 的交互逻辑
    /// </summary>
    public partial class CoursePackageCatalog : UserControl
    {
        const string LOG_NAME = "Mall";

        public CoursePackageCatalog()
        {
            InitializeComponent(); 
        }

        public CoursePackageCatalog(string index, bool isPurchase)
            : this()
        {
            // The label is the "Course" resource followed by the index string; if the resource is
            // missing, the null concatenates as empty and only the index shows.
            this.Index = this.TryFindResource("Course") as string + index;
            this.IsPurchase = isPurchase;
        }

        /// <summary>
        /// 获取或设置目录显示 序号
        /// </summary>
        public string Index
        {
            // The value lives only in the courseIndex TextBlock and has no backing field.
            get { return courseIndex.Text; }
            set { courseIndex.Text = value; }
        }

        /// <summary>
        /// 获取或设置目录是否已购买
        /// </summary>
        public bool IsPurchase { get; set; }

        /// <summary>
        /// 获取或设置课程数据
        /// </summary>
        public Course CourseData { get; set; }

        private void InitData()
        {
            // The goods are cached on the shared Course object, so later loads skip the request
            // unless the fetch returned null.
            if (CourseData.Goods == null)
            {
                CourseData.Goods = GetGoods();
            }

            this.courseName.Text = CourseData.CourseName;

            if (CourseData.Goods != null && !string.IsNullOrEmpty(CourseData.Goods.ImageAddress) && FileHelper.IsUrl(CourseData.Goods.ImageAddress))
            {
                // The image load is queued on the dispatcher, and the URL check before it ensures
                // the Uri is built from a URL.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.imageAddress.Source = new BitmapImage(new Uri(CourseData.Goods.ImageAddress, UriKind.Absolute));
                }));
            }

            // The list is cleared first so a repeated Loaded does not duplicate rows.
            listChapter.Items.Clear();
            foreach (var detail in CourseData.CourseDetailList)
            {
                // IndexOf returns the first equal element, so a detail that appears twice gets the
                // same number both times.
                int i = CourseData.CourseDetailList.IndexOf(detail);
                var item = new CourseCatalog();
                // Row numbers are one-based: the first chapter shows 1.
                item.Index = i + 1;
                item.IsPurchase = this.IsPurchase;
                item.CourseDetailData = detail;
                item.CourseData = CourseData;
                item.Margin = new Thickness(15, 10, 40, 0);
                listChapter.Items.Add(item);
            }
        }

        private Goods GetGoods()
        {
            // The request uses the course id as the roid, the type "mall_course" and the current
            // session's access token.
            var getGoodsTask = ServiceFactory.GoodsService.GetGoodsByRoidId(CourseData.CourseId.ToString(), "mall_course", Core.Session.UserSession.Current.AccessToken);
            // Blocks the UI thread for up to five seconds; a request not finished by then yields
            // no goods.
            if (!getGoodsTask.Wait(5000))
            {
                return null;
            }

            // A transport exception or a "404" code counts as failure; the exception is logged,
            // and so is the server's ErrMsg when a response body exists.
            if (getGoodsTask.Result.ErrorException != null || getGoodsTask.Result.Data.Code == "404")
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsERROR") as string, getGoodsTask.Result.ErrorException);
                if (getGoodsTask.Result.Data != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsERROR") as string, getGoodsTask.Result.Data.ErrMsg);
                }
                return null;
            }
            else
            {
                // The returned goods may themselves be null, and InitData checks for that before
                // using the image.
                return getGoodsTask.Result.Data.Goods;
            }
        }

        /// <summary>
        /// 全部视图 加载 
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitData();
        }
    }
}
