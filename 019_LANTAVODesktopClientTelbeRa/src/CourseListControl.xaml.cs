/*
 * Displays one course chapter. On Loaded it reads a CourseDetail from DataContext and a Course
 * from Tag. It fills in the name, image, times, description and courseware button, then works out
 * the chapter status. InitStatus colours the status badge, sets its labels and attaches the click
 * handler. StatusBorder_MouseLeftButtonDown acts on the same stored status: it copies the live
 * address, reports a pending recording, or opens the video play page. The courseware button
 * downloads each comma-separated address.
 */
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Mall;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// CourseListControl.xaml 的交互逻辑
    /// </summary>
    public partial class CourseListControl : UserControl
    {
        public CourseListControl()
        {
            InitializeComponent();

            this.Loaded += CourseListControl_Loaded;
        }

        /// <summary>
        /// These three fields are set in Loaded, and every handler reads them, so clicks assume
        /// Loaded has already run.
        /// </summary>
        private CourseDetail detailData;
        private Course courseData;
        private CourseStatus status;

        private void CourseListControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Expects a CourseDetail in DataContext and a Course in Tag by the time the control
            // loads.
            detailData = this.DataContext as CourseDetail;
            courseData = this.Tag as Course;
            courseName.Text = detailData.ChapterName;
            // The image is replaced only when the address is non-empty and FileHelper.IsUrl
            // accepts it; otherwise the XAML source stays.
            if (!string.IsNullOrEmpty(detailData.VideoImageAddress) && FileHelper.IsUrl(detailData.VideoImageAddress))
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    imageAddress.Source = new BitmapImage(new Uri(detailData.VideoImageAddress, UriKind.Absolute));
                }));
            }

            // The start shows date and time to the minute, while the end shows only the culture's
            // short time.
            startTime.Text = detailData.StartTime.ToString("yyyy-MM-dd HH:mm");
            endTime.Text = detailData.EndTime.ToShortTimeString();
            chapterDescription.Text = detailData.Description;

            // The courseware button appears only when the address holds non-whitespace text.
            if (string.IsNullOrWhiteSpace(detailData.CoursewareAddress))
            {
                coursewareAddr.Visibility = Visibility.Collapsed;
            }
            else
            {
                coursewareAddr.Visibility = Visibility.Visible;
            }

            status = detailData.GetChapterStatus();

            InitStatus();
        }

        /// <summary>
        /// The Processing and End badges get a click handler, while Unstarted gets none. Removing
        /// the handler before adding it prevents duplicates if this runs again.
        /// </summary>
        private void InitStatus()
        {
            if (status == CourseStatus.Processing)
            {
                Color background = (Color)ColorConverter.ConvertFromString("#3a8fdc");   
                statusBorder.Background = new SolidColorBrush(background);
                cStatus1.Text = this.TryFindResource("Being") as string;
                cStatus2.Text = this.TryFindResource("Live") as string;

                statusBorder.MouseLeftButtonDown -= StatusBorder_MouseLeftButtonDown;
                statusBorder.MouseLeftButtonDown += StatusBorder_MouseLeftButtonDown;
            }
            else if (status == CourseStatus.Unstarted)
            {
                Color background = (Color)ColorConverter.ConvertFromString("#43e1a4");
                statusBorder.Background = new SolidColorBrush(background);
                cStatus1.Text = this.TryFindResource("Coming") as string;
                cStatus2.Text = this.TryFindResource("Start1") as string;
            }
            else if (status == CourseStatus.End)
            {
                Color background = (Color)ColorConverter.ConvertFromString("#d2d2d2");
                statusBorder.Background = new SolidColorBrush(background);
                // An ended chapter without a video still gets a click handler, which then shows
                // the "ComingSoon" message.
                if (string.IsNullOrWhiteSpace(detailData.VideoAddress))//没视频地址则为Live状态
                {
                    cStatus1.Text = this.TryFindResource("Live") as string;
                    cStatus2.Text = this.TryFindResource("Stop") as string;

                    statusBorder.MouseLeftButtonDown -= StatusBorder_MouseLeftButtonDown;
                    statusBorder.MouseLeftButtonDown += StatusBorder_MouseLeftButtonDown;
                }
                else//具有视频地址为Finished状态
                {
                    cStatus1.Text = this.TryFindResource("View1") as string;
                    cStatus2.Text = this.TryFindResource("PlayBack") as string;

                    // The underline style and hand cursor are applied only to the playback badge,
                    // marking it as clickable.
                    cStatus1.SetValue(TextBox.StyleProperty, Application.Current.Resources["underLine"]);
                    cStatus2.SetValue(TextBox.StyleProperty, Application.Current.Resources["underLine"]);

                    statusBorder.Cursor = Cursors.Hand;
                    statusBorder.MouseLeftButtonDown -= StatusBorder_MouseLeftButtonDown;
                    statusBorder.MouseLeftButtonDown += StatusBorder_MouseLeftButtonDown;
                }
            }
        }

        /// <summary>
        /// Branches on the status stored in Loaded, so the action always matches the badge
        /// InitStatus drew.
        /// </summary>
        private void StatusBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (status == CourseStatus.Processing)
            {
                // For a live chapter, the badge click copies the stream address instead of opening
                // anything.
                Clipboard.SetDataObject(detailData.LiveAddress);
                ScpMessageBox.Show(this.TryFindResource("AddrCopySuccess") as string, System.Windows.MessageBoxImage.Asterisk);
            }
            else if (status == CourseStatus.End)
            {
                if (string.IsNullOrWhiteSpace(detailData.VideoAddress))
                {
                    ScpMessageBox.Show(this.TryFindResource("ComingSoon") as string, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
                if (FileHelper.IsUrl(detailData.VideoAddress))
                {
                    // With no current page there is nothing to navigate from, so the click does
                    // nothing.
                    if (ServiceFactory.PageManager.CurrentPage == null)
                    {
                        return;
                    }
                    var currPage = ServiceFactory.PageManager.CurrentPage;
                    // The play page receives the whole Course from Tag, not just this chapter,
                    // before navigation.
                    var targetPage = ServiceFactory.PageManager.RetrievePage("videoPlayPage");
                    if (targetPage != null)
                    {
                        (targetPage as VideoPlayPage).CourseData = courseData;
                        currPage.NavigationService.Navigate(targetPage);
                    }
                }
                else
                {
                    ScpMessageBox.Show(this.TryFindResource("VideoAddressERROR") as string, System.Windows.MessageBoxImage.Asterisk);
                }
            }
        }
        
        private void coursewareAddr_Click(object sender, RoutedEventArgs e)
        {
            // "a.pdf,b.pdf" splits into two items, giving two separate downloads.
            var addrs = detailData.CoursewareAddress.Split(',');
            foreach (var item in addrs)
            {
                FileHelper.WebClientDownload(item);
            }
        }

    }
}
