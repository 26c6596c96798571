/*
 * Shows one chapter row of a course: its index, chapter name, status text, start and end times,
 * and buttons for the live link, courseware and recorded video. The creator sets the properties,
 * and on Loaded InitData fills the text. GetStatus both picks the status text and shows or hides
 * the live and video buttons, so which buttons appear depends on the chapter status and on
 * IsPurchase. Each click handler checks IsPurchase again before it copies the live link, downloads
 * courseware or opens the video page.
 */
using LANTAVO.Desktop.RestfulService.Mall;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// CourseCatalog.xaml 的交互逻辑
    /// </summary>
    public partial class CourseCatalog : UserControl
    {
        public CourseCatalog()
        {
            InitializeComponent();
            // Both buttons start hidden, and only InitData and GetStatus reveal them once the
            // control loads.
            this.coursewareAddr.Visibility = Visibility.Collapsed;
            this.videoAddr.Visibility = Visibility.Collapsed;
        }

        public CourseCatalog(CourseDetail data)
            : this()
        {
            // Only the chapter is set here, so Index, IsPurchase and CourseData still have to be
            // assigned before Loaded fires.
            CourseDetailData = data;
        }

        /// <summary>
        /// 获取或设置目录是否已购买
        /// </summary>
        public bool IsPurchase { get; set; }

        /// <summary>
        /// 获取或设置课程数据
        /// </summary>
        public Course CourseData { get; set; }

        /// <summary>
        /// 获取或设置 课程目录
        /// </summary>
        public CourseDetail CourseDetailData { get; set; }

        /// <summary>
        /// 获取或设置 目录索引
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// CourseDetailData is read without a null check, so it must be set before the control
        /// loads.
        /// </summary>
        private void InitData()
        {
            this.catalogIndex.Text = Index.ToString();
            this.chapterName.Text = CourseDetailData.ChapterName;
            // GetStatus also changes the visibility of the live and video buttons, so this call is
            // not only a text lookup.
            this.status.Text = GetStatus();
            // The start shows the full date and time, while the end shows only the current
            // culture's short time, without its date.
            this.startTime.Text = CourseDetailData.StartTime.ToString("yyyy-MM-dd HH:mm");  
            this.endTime.Text = CourseDetailData.EndTime.ToShortTimeString();

            
            // The courseware button needs a non-blank address and a purchase; if either is missing
            // it stays collapsed.
            if (!string.IsNullOrWhiteSpace(CourseDetailData.CoursewareAddress) && IsPurchase)
            {
                this.coursewareAddr.Visibility = Visibility.Visible;
            }
            else
            {
                this.coursewareAddr.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 获取目录 状态
        /// </summary>
        /// <returns></returns>
        private string GetStatus()
        {
            // The live button first follows IsPurchase, and the End branch below hides it again.
            if (IsPurchase)
            {
                this.liveAddr.Visibility = Visibility.Visible;
            }
            else
            {
                this.liveAddr.Visibility = Visibility.Collapsed;
            }

            // The status comes from the chapter itself. Processing, Unstarted and End each map to
            // a resource string, and any other value falls through to the final "Start" text.
            CourseStatus chapterStatus = CourseDetailData.GetChapterStatus();
            if (chapterStatus == CourseStatus.Processing)
            {
                // TryFindResource returns null when the key is missing, and the cast then leaves
                // the status text empty.
                return this.TryFindResource("Living") as string;
            }
            else if (chapterStatus == CourseStatus.Unstarted)
            {
                return this.TryFindResource("Start") as string;
            }
            else if (chapterStatus == CourseStatus.End)
            {
                // For an ended chapter the live button is always hidden. For example, a purchased,
                // ended chapter that has a video address gets the video button and no live button.
                this.liveAddr.Visibility = Visibility.Collapsed;

                if (!string.IsNullOrWhiteSpace(CourseDetailData.VideoAddress) && IsPurchase)
                {
                    this.videoAddr.Visibility = Visibility.Visible;
                }
                else
                {
                    this.videoAddr.Visibility = Visibility.Collapsed;
                }

                return this.TryFindResource("End") as string;
            }

            // This fallback covers any status not matched above.
            return this.TryFindResource("Start") as string;
        }

        /// <summary>
        /// 全部视图加载 加载
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The data is filled here rather than in the constructor, so properties assigned after
            // construction are used; the fill runs again each time Loaded fires.
            InitData();
        }

        /// <summary>
        /// 直播地址 点击
        /// </summary>
        private void liveAddr_Click(object sender, RoutedEventArgs e)
        {
            // Purchase is checked again at click time, so an unpurchased row only shows a message.
            if (IsPurchase)
            {
                // Copies the live link to the clipboard instead of opening it; a null address
                // is copied as an empty string.
                Clipboard.SetDataObject(CourseDetailData.LiveAddress ?? string.Empty);
                ScpMessageBox.Show(this.TryFindResource("CopySuccess") as string, MessageBoxImage.Information);
            }
            else
            {
                ScpMessageBox.Show(this.TryFindResource("PurchaseFirstMSG") as string, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// 课件地址 点击
        /// </summary>
        private void coursewareAddr_Click(object sender, RoutedEventArgs e)
        {
            if (IsPurchase)
            {
                // The address is split on commas and each piece is downloaded in turn. For
                // example, "a,b" gives two downloads, and "a,,b" also passes an empty piece.
                var adrs = CourseDetailData.CoursewareAddress.Split(',');
                foreach (var adr in adrs)
                {
                    FileHelper.WebClientDownload(adr);
                }
            }
            else
            {
                ScpMessageBox.Show(this.TryFindResource("PurchaseFirst") as string, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// 视频地址 点击
        /// </summary>
        private void videoAddr_Click(object sender, RoutedEventArgs e)
        {
            if (IsPurchase)
            {
                // If there is no current page or no course data, the click does nothing and shows
                // no message.
                if (ServiceFactory.PageManager.CurrentPage != null && CourseData != null)
                {
                    var currentPage = ServiceFactory.PageManager.CurrentPage;
                    var targetPage = ServiceFactory.PageManager.RetrievePage("videoPlayPage");

                    // The page is used as a VideoPlayPage. Index is one-based, so SelectedIndex
                    // becomes Index - 1 and is floored at 0: Index 3 gives 2, and Index 0 gives 0.
                    if (targetPage != null)
                    {
                        (targetPage as VideoPlayPage).CourseData = CourseData;
                        (targetPage as VideoPlayPage).SelectedIndex = Index - 1 >= 0 ? Index - 1 : 0;
                        // Navigation goes through the current page's NavigationService.
                        currentPage.NavigationService.Navigate(targetPage);
                    }
                }
            }
            else
            {
                ScpMessageBox.Show(this.TryFindResource("PurchaseFirst") as string, MessageBoxImage.Information);
            }
        }
    }
}
