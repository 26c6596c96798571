/*
 * Plays the chapters of a mall course inside a page. The catalog list is filled from the course's
 * detail list, and selecting an item loads that chapter's title, description, cover image, video
 * source and saved resume position into the player. When the player stops, the current position is
 * written back into the play configuration under the chapter id, so reopening that chapter resumes
 * there. Start, pause and stop open and close a MallVideoView operation log entry. On load the
 * course's goods record is fetched if it is missing, and its id feeds the comment control;
 * CourseData and ParentWindow must be set before the page loads.
 */
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.Folder;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Mall;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.WPF.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// VideoPlayPage.xaml 的交互逻辑
    /// </summary>
    public partial class VideoPlayPage : Page, ISupportParent
    {
        /// <summary>
        /// Log name used for every exception and operation log entry this page writes.
        /// </summary>
        private const string LOG_NAME = "Mall";

        /// <summary>
        /// Holds the per-chapter resume positions; each use reads the whole configuration and, when
        /// saving, writes the whole configuration back.
        /// </summary>
        private Core.Configuration.IMallVideoPlayConfigService _videoPlayConfigService;

        /// <summary>
        /// Supplies the data folder where downloaded cover images are cached.
        /// </summary>
        private Core.Services.Folder.IFolderService _folderService = null;

        public VideoPlayPage()
        {
            this.InitializeComponent();

            this._videoPlayConfigService = new MallVideoPlayConfigService();

            this._folderService = new FolderService();

            if (this.videoPlayer != null)
            {
                // Each handler is removed before it is added, so it ends up attached once even if
                // it was already subscribed.
                this.videoPlayer.VideoPlayerFullScreenClickedEvent -= new EventHandler(VideoPlayer_VideoPlayerFullScreenClickedEvent);
                this.videoPlayer.VideoPlayerFullScreenClickedEvent += new EventHandler(VideoPlayer_VideoPlayerFullScreenClickedEvent);

                this.videoPlayer.VideoStopEvent -= new EventHandler(VideoPlayer_VideoStopEvent);
                this.videoPlayer.VideoStopEvent += new EventHandler(VideoPlayer_VideoStopEvent);

                this.videoPlayer.VideoStartEvent -= new EventHandler(VideoPlayer_VideoStartEvent);
                this.videoPlayer.VideoStartEvent += new EventHandler(VideoPlayer_VideoStartEvent);

                this.videoPlayer.VideoPauseEvent -= new EventHandler(VideoPlayer_VideoPauseEvent);
                this.videoPlayer.VideoPauseEvent += new EventHandler(VideoPlayer_VideoPauseEvent);
            }
            this.videoPlayer.AutoPlay = false;
        }

        /// <summary>
        /// The chapter currently bound to the player; it is set by each selection change and read
        /// when the player stops, to key the saved position.
        /// </summary>
        private CourseDetail currentDetailData;

        /// <summary>
        /// 课程数据
        /// </summary>
        public LANTAVO.Desktop.RestfulService.Mall.Course CourseData { get; set; }
        /// <summary>
        /// 父窗体
        /// </summary>
        public MainWindow ParentWindow { get; set; }

        /// <summary>
        /// 当前选定索引
        /// </summary>
        public int SelectedIndex { get; set; }

        /// <summary>
        /// 视频开始播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoPlayer_VideoStartEvent(object sender, EventArgs e)
        {
            // Starts a MallVideoView operation keyed by the course id, formatted with the
            // invariant culture; the pause and stop handlers end it.
            OperateLogDetailManager.BeginOperator(CourseData.CourseId.ToString(CultureInfo.InvariantCulture), OperateType.MallVideoView);
        }

        /// <summary>
        /// 视频暂停事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoPlayer_VideoPauseEvent(object sender, EventArgs e)
        {
            // Ends the view operation with a "Pause" note; the stop handler ends it with no note.
            OperateLogDetailManager.EndOperator(OperateType.MallVideoView, "Pause");
        }

        /// <summary>
        /// 获取观看视频上次播放位置
        /// </summary>
        /// <param name="courseDetailId">课程id</param>
        /// <returns>播放位置</returns>
        private TimeSpan GetVideoLastPosition(long courseDetailId)
        {
            // A missing configuration, a missing list or no matching entry all give zero, so
            // playback starts from the beginning. A stored 600000000 ticks gives 60 seconds.
            var mallVideoPlayConfig = this._videoPlayConfigService.Read();

            if (mallVideoPlayConfig == null || mallVideoPlayConfig.VideoPlayInfos == null)
            {
                return new TimeSpan(0);
            }

            // The first entry whose id matches wins.
            foreach (var playInfo in mallVideoPlayConfig.VideoPlayInfos)
            {
                if (playInfo.CourseId == courseDetailId)
                {
                    return new TimeSpan(playInfo.LastPosition);
                }
            }

            return new TimeSpan(0);
        }

        /// <summary>
        ///  保存观看视频上次播放位置
        /// </summary>
        /// <param name="courseId">视频id</param>
        /// <param name="position">播放位置</param>
        private void SaveVideoPosition(long courseId, TimeSpan position)
        {
            // If the configuration or its list is missing, nothing is saved, because no list is
            // created here. A position of 1:30 is stored as 900000000 ticks.
            var mallVideoPlayConfig = this._videoPlayConfigService.Read();

            if (mallVideoPlayConfig == null || mallVideoPlayConfig.VideoPlayInfos == null)
            {
                return;
            }

            bool isExist = false;

            foreach (var playInfo in mallVideoPlayConfig.VideoPlayInfos)
            {
                if (playInfo.CourseId == courseId)
                {
                    playInfo.LastPosition = position.Ticks;
                    isExist = true;
                    // Only the first match is updated, which is the same entry that
                    // GetVideoLastPosition reads.
                    break;
                }
            }

            // A chapter never saved before gets a new entry appended.
            if (!isExist)
            {
                var videoPlayInfo = new MallVideoPlayInfo
                {
                    CourseId = courseId,
                    LastPosition = position.Ticks
                };

                mallVideoPlayConfig.VideoPlayInfos.Add(videoPlayInfo);
            }

            this._videoPlayConfigService.Write(mallVideoPlayConfig);
        }


        /// <summary>
        /// 视频停止播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoPlayer_VideoStopEvent(object sender, EventArgs e)
        {
            var mediaElement = sender as VideoPlayer;

            // The position is saved, and the view log closed, only when a catalog item is selected
            // and a chapter has been bound.
            if (this.catalogList.SelectedItem != null && this.currentDetailData != null)
            {
                // The chapter (detail) id is the key that GetVideoLastPosition looks up, even
                // though the parameter is named courseId.
                this.SaveVideoPosition(this.currentDetailData.Id, mediaElement.VideoPosition);

                OperateLogDetailManager.EndOperator(OperateType.MallVideoView, null);
            }
        }

        /// <summary>
        /// 视频点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoPlayer_VideoPlayerFullScreenClickedEvent(object sender, EventArgs e)
        {
            var currentVideoPlayer = sender as VideoPlayer;

            // IsFullScreen is read before moving the control: when it is true, the player goes
            // back from the window panel into borderVideo and the panel collapses. Otherwise the
            // player goes into the window panel and the panel is shown. Each Remove comes before
            // its Add because a WPF element can have only one logical parent.
            if (this.videoPlayer.IsFullScreen)
            {
                this.ParentWindow.VideoFullPlayer.Children.Remove(currentVideoPlayer);
                this.borderVideo.Children.Add(currentVideoPlayer);
                this.ParentWindow.VideoFullPlayer.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.borderVideo.Children.Remove(currentVideoPlayer);
                this.ParentWindow.VideoFullPlayer.Children.Add(currentVideoPlayer);
                this.ParentWindow.VideoFullPlayer.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 窗体加载完毕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Goods are fetched only when the course data does not already carry them, which
            // avoids a network call on a repeat load.
            if (this.CourseData.Goods == null)
            {
                this.CourseData.Goods = this.GetGoods();
            }

            try
            {
                this.videoPlayer.ParentWindow = this.ParentWindow;

                // The handler is detached while the list is cleared and refilled, so building
                // items loads no chapter; it is reattached before the initial selection.
                this.catalogList.SelectionChanged -= new SelectionChangedEventHandler(CatalogList_SelectionChanged);
                this.catalogList.Items.Clear();

                foreach (var courseDetail in this.CourseData.CourseDetailList)
                {
                    // IndexOf gives a zero-based position, and the label is one-based, so the
                    // third chapter is labelled "3".
                    var i = this.CourseData.CourseDetailList.IndexOf(courseDetail);
                    var item = new ListBoxItem();

                    VideoCatalogControl control = new VideoCatalogControl();
                    control.BindingData(courseDetail, (i + 1).ToString());
                    // Before layout ActualWidth is 0 and the control keeps its default width; a
                    // list 300 wide gives controls 270 wide.
                    if (this.catalogList.ActualWidth > 0)
                    {
                        control.Width = this.catalogList.ActualWidth - 30;//添加左右外边距*2，滚动条宽度等于10；
                    }
                    item.Content = control;
                    // The Tag carries the CourseDetail that CatalogList_SelectionChanged reads
                    // back.
                    item.Tag = courseDetail;

                    this.catalogList.Items.Add(item);
                }

                this.catalogList.SelectionChanged -= new SelectionChangedEventHandler(CatalogList_SelectionChanged);
                this.catalogList.SelectionChanged += new SelectionChangedEventHandler(CatalogList_SelectionChanged);
                // Items.Clear left the selection at -1, so setting SelectedIndex raises
                // SelectionChanged and binds that chapter. SelectedIndex is 0 unless the caller
                // set it.
                this.InitData(this.SelectedIndex);
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown, so it still reaches the caller.
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("VideoERROR") as string, ex);
                throw;
            }
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData()
        {
            // Behaves like InitData(int) called with index 0.
            if (this.CourseData.Goods != null)
            {
                this.commentControl.InitData(this.CourseData.Goods.GoodsId.ToString());
            }
            //默认选择第一项
            this.catalogList.SelectedIndex = 0;
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData(int selectedIndex)
        {
            if (this.CourseData.Goods != null)
            {
                // The comment control is loaded only when goods exist, because GetGoods can return
                // null.
                this.commentControl.InitData(this.CourseData.Goods.GoodsId.ToString());
            }
            // Assigning the index raises CatalogList_SelectionChanged, which loads the chapter.
            this.catalogList.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// 选择项发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CatalogList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var data = this.catalogList.SelectedItem;
            // The index is stored before the null check, so a cleared selection is recorded as -1;
            // refresh_MouseDown therefore copies it before clearing.
            this.SelectedIndex = catalogList.SelectedIndex;
            if (data == null)
            {
                return;
            }
            // The cast relies on every item being a ListBoxItem, as built in Page_Loaded.
            var selectedItem = (data as ListBoxItem).Tag as CourseDetail;

            if (selectedItem != null)
            {
                this.BindingData(selectedItem);

                // The content is a one-key JSON object, {"CourseDetailId": id}.
                var content = JsonHelper.SerializeObject(
                    new Dictionary<string,object>() {{"CourseDetailId", selectedItem.Id}},
                    true, false, "yyyy-MM-dd HH:mm:ss");

                // Each chapter selection, including the initial one, is written as a
                // MallVideoClicked record carrying the chapter id.
                RecordLogWriteHelper.AddOperationLog(
                    content,
                    Desktop.RestfulService.Record.OperateType.MallVideoClicked.ToString(),
                    LOG_NAME,
                    null,
                    true);
            }

            // This is set even when the Tag holds no CourseDetail; it is then null and the stop
            // handler skips saving.
            this.currentDetailData = selectedItem;
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        /// <param name="data">课程目录数据</param>
        private void BindingData(CourseDetail data)
        {
            // An address that is not a URL shows a message and returns before anything changes, so
            // the previous chapter's title, text, player source and resume position stay.
            if (!FileHelper.IsUrl(data.VideoAddress))
            {
                ScpMessageBox.Show(this.TryFindResource("VideoAddressERROR") as string, MessageBoxImage.Information);
                return;
            }

            this.txtVideoTitle.Text = data.ChapterName;

            this.txtContext.Document.Blocks.Clear();

            var paragraph = new Paragraph();

            // Four spaces indent the first line of the description.
            var run = new Run("    " + data.Description);
            paragraph.Inlines.Add(run);

            this.txtContext.Document.Blocks.Add(paragraph);

            //读取视频封面图片
            this.GetPreviewImageFile(data.VideoImageAddress, this.videoPlayer);

            try
            {
                // A failure here is logged with the address and shown to the user, but the resume
                // position below is still assigned.
                this.videoPlayer.VideoSource = data.VideoAddress;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("VideoERROR1") as string + data.VideoAddress, ex);
                ScpMessageBox.Show(this.TryFindResource("OpenVideoERROR") as string, MessageBoxImage.Information);
            }

            this.videoPlayer.VideoLastPosition = this.GetVideoLastPosition(data.Id);
        }

        /// <summary>
        /// 获取封面图片地址
        /// </summary>
        /// <param name="fileUrlName">文件服务器地址（文件中心地址）</param>
        /// <param name="videoPlayer">videoPlayer</param>
        private void GetPreviewImageFile(string fileUrlName, VideoPlayer videoPlayer)
        {
            // A blank address leaves the current preview image unchanged.
            if (!string.IsNullOrWhiteSpace(fileUrlName))
            {
                // The cache path is "preImg_" plus the URL's last path segment in the data folder,
                // so a URL ending in /a/cover.jpg maps to preImg_cover.jpg. Two URLs with the same
                // file name share one cache file.
                var imgName = this.GetFileName(Path.Combine(this._folderService.GetDataFolder(), "preImg_" + Path.GetFileName(fileUrlName)));

                // A cached file is used directly, without downloading.
                if (File.Exists(imgName))
                {
                    videoPlayer.PreviewImageSource = imgName;
                }
                else
                {
                    WebClient webClient = new WebClient();
                    // The preview is set through the Dispatcher, so the assignment runs on the
                    // page's UI thread whichever thread raises the completion event.
                    webClient.DownloadFileCompleted += (sender, e) =>
                        {
                            if (!e.Cancelled && e.Error == null)
                            {
                                webClient.Dispose();
                                this.Dispatcher.Invoke(new Action(() => videoPlayer.PreviewImageSource = imgName)); // Successfully
                            }
                            else
                            {
                                webClient.Dispose();
                                // On error or cancellation, the remote URL itself becomes the
                                // preview source.
                                this.Dispatcher.Invoke(new Action(() => videoPlayer.PreviewImageSource = fileUrlName)); // Failed
                            }
                        };
                    // The download is asynchronous; the method returns at once and the preview is
                    // set later by the handler above.
                    webClient.DownloadFileAsync(new Uri(fileUrlName), imgName);
                }
            }
        }

        /// <summary>
        ///     若地址路径中，文件目录不存在，则先创建文件目录
        /// </summary>
        /// <param name="fileName">含文件名的文件地址</param>
        /// <returns>更新后的文件地址</returns>
        private string GetFileName(string fileName)
        {
            // Creates the parent folder, including any missing intermediate folders, when it is
            // absent; the path is returned unchanged.
            if (!Directory.Exists(new FileInfo(fileName).Directory.FullName))
            {
                Directory.CreateDirectory(new FileInfo(fileName).Directory.FullName);
            }

            return fileName;
        }

        private Goods GetGoods()
        {
            // Requests the goods tied to this course id with the type "mall_course" and the
            // current session's access token.
            var requestTask = ServiceFactory.GoodsService.GetGoodsByRoidId(this.CourseData.CourseId.ToString(), "mall_course", UserSession.Current.AccessToken);
            // The wait gives up after 5 seconds; a request not finished by then yields no goods.
            if (!requestTask.Wait(5000))
            {
                return null;
            }

            // A transport error, missing data or code "404" each log and return null; the server's
            // ErrMsg is logged separately when data exists.
            if (requestTask.Result.ErrorException != null || requestTask.Result.Data == null || requestTask.Result.Data.Code == "404")
            {
                LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsERROR") as string, requestTask.Result.ErrorException);
                if (requestTask.Result.Data != null)
                {
                    LogHelper.ExceptionLog(LOG_NAME, this.TryFindResource("GetGoodsERROR") as string, requestTask.Result.Data.ErrMsg);
                }
                return null;
            }

            return requestTask.Result.Data.Goods;
        }

        #region 事件

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Fetches the "goodslist" page from the page manager; if it returns null, nothing
            // happens and the player keeps its state.
            var p = ServiceFactory.PageManager.RetrievePage("goodslist");

            if (p != null)
            {
                // The player is stopped before leaving, and the goods list page is flagged to
                // reload.
                this.videoPlayer.Stop();
                (p as GoodsListPage).IsReLoad = true;
                this.NavigationService.Navigate(p);
            }
        }

        /// <summary>
        /// 刷新继续观看
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void refresh_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The player is stopped and the current index copied first, because setting -1
            // overwrites SelectedIndex.
            this.videoPlayer.Stop();
            var index = this.SelectedIndex;
            // Clearing to -1 makes the restore a real selection change, so SelectionChanged fires
            // and rebinds the same chapter with its saved position.
            this.catalogList.SelectedIndex = -1;
            this.InitData(index);
        }

        /// <summary>
        /// FullScreen Key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowBase_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape is handled; other keys pass through.
            if (e.Key == Key.Escape)
            {
                videoPlayer.ExitFullscreen();
            }
        }

        /// <summary>
        /// esc key
        /// </summary>
        public void ExitFullScreen()
        {
            // Lets other code leave full screen from outside the page.
            this.videoPlayer.ExitFullscreen();
        }

        /// <summary>
        /// not used
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// 点击后退按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void return_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Stops and goes back only when there is history; otherwise the player keeps its
            // state.
            if (this.NavigationService.CanGoBack)
            {
                this.videoPlayer.Stop();
                this.NavigationService.GoBack();
            }
        }

        #endregion
    }
}
