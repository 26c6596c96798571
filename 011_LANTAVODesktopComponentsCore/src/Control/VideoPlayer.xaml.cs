/*
 * Wraps a WPF MediaElement (myPlayer) in a user control with play/pause, stop, seek and volume
 * controls, a preview overlay, a prompt to resume from a saved position, and a full-screen toggle.
 * Playback state lives in _videoState and is changed only through SetVideoState, which swaps the
 * play icon and starts or stops a one-second timer. That timer copies the playing position into
 * txtTime and into the millisecond-based slVideo. The _refresh flag lets the timer move the slider
 * without the slider's change handler seeking back. Full-screen switching goes through
 * FullScreenHelper on ParentWindow, so ParentWindow must be set before any toggle.
 * SavePlayerPramas must run before the Full layout is applied so that the Normal layout can be
 * restored.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;


namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// 视频播放器组件
    /// </summary>
    public partial class VideoPlayer : UserControl
    {
        /// <summary>
        /// 是否自动播放
        /// </summary>
        private bool _autoPlay;
        /// <summary>
        /// 全屏前的视频播放缓存位置
        /// </summary>
        TimeSpan _bufferPosition;
        /// <summary>
        /// 视频播放宽度
        /// </summary>
        private double _playerWidth;
        /// <summary>
        /// 视频播放高度
        /// </summary>
        private double _playerHeight;

        /// <summary>
        /// 播放器所在窗口
        /// </summary>
        public Window ParentWindow { get; set; }

        /// <summary>
        /// 视频资源
        /// </summary>
        public string VideoSource
        {
            get
            {
                return this._videoSource;
            }
            set
            {
                // The value must not be null, because it is trimmed before use; for example "
                // clip.mp4 " is stored and compared as "clip.mp4".
                value = value.Trim();
                if (this._videoSource != value)
                {
                    // Playback is stopped only when the trimmed source differs, which raises
                    // VideoStopEvent and shows the preview again.
                    this.Stop();
                }
                this._videoSource = value;
                // Source is reassigned even when the path is unchanged; RelativeOrAbsolute accepts
                // both plain relative paths and absolute URIs.
                this.myPlayer.Source = new Uri(this._videoSource, UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>
        /// 是否自动播放
        /// </summary>
        public bool AutoPlay
        {
            get { return _autoPlay; }
            set { _autoPlay = value; }
        }

        /// <summary>
        /// 是否处于全屏状态
        /// </summary>
        public bool IsFullScreen
        {
            get
            {
                try
                {
                    // Any exception from FullScreenHelper.IsFullscreen is reported as not full
                    // screen instead of reaching the caller.
                    return FullScreenHelper.IsFullscreen(this.ParentWindow);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        ///预览视频资源
        /// </summary>
        public string PreviewImageSource
        {
            get { return _previewImageSource; }
            set
            {
                _previewImageSource = value;
                // The image is decoded from the file at once, so a path that cannot be opened
                // throws out of this setter, while _previewImageSource already holds the new
                // value.
                imgPre.Source = ReadImageFromFile(_previewImageSource);
             
            }
        }
        /// <summary>
        /// 开始播放时触发
        /// </summary>
        public event EventHandler VideoStartEvent;
        /// <summary>
        /// 暂停播放时触发
        /// </summary>
        public event EventHandler VideoPauseEvent;
        /// <summary>
        /// 停止播放时触发
        /// </summary>
        public event EventHandler VideoStopEvent;

        /// <summary>
        /// Changed only through SetVideoState; button handlers, VideoPosition and
        /// slVideo_ValueChanged branch on whether it equals Playin.
        /// </summary>
        private VideoState _videoState = VideoState.Stoped;//默认视频播放器的状态为：停止
        private VideoViewMode _videoViewMode = VideoViewMode.Normal;//默认视频播放模式视图视为：正常
        /// <summary>
        /// Holds the unmuted level so the mute button can restore it; slVol_ValueChanged overwrites
        /// it on every slider change.
        /// </summary>
        private double _videoVolume = 5;//默认视频音量
        private string _videoSource = "";//默认无视频资源
        private string _previewImageSource = "";//默认无预览图片
        /// <summary>
        /// Compared with the player position in Play to decide whether to offer the resume prompt.
        /// </summary>
        private TimeSpan _lastPosition = new TimeSpan(0);//默认视频上次播放的位置
        private Thickness _playerMargin = new Thickness(0);//控制面板的外边框距
        /// <summary>
        /// Runs only while playing (SetVideoState starts and stops it) and ticks once a second to
        /// refresh the time text and slider.
        /// </summary>
        private  DispatcherTimer _dispatcherTimer = new DispatcherTimer();//视频播放器计时器
        /// <summary>
        /// Hides the resume prompt ten seconds after Play starts it.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();//计时器
        /// <summary>
        /// When false, slVideo_ValueChanged ignores slider changes, so timer-driven slider updates
        /// do not cause seeks.
        /// </summary>
        private bool _refresh = true;//是否刷新拖动段的位置
        public VideoPlayer()
        {
            InitializeComponent();
            // Icons come from resources embedded in this assembly; an unknown name leaves the
            // image source null instead of throwing (see EmbeddedResourceToBitmapImage).
            this.btnPlay.Source = this.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.Core.Resources.video_play.png");
            this.btnStop.Source = this.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.Core.Resources.video_stop.png");
            this.btnVol.Source = this.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.Core.Resources.video_vol.png");
            this.btnFull.Source = this.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.Core.Resources.video_full.png");

            this._dispatcherTimer.Tick += new EventHandler(this.dispatcherTimer_Tick);
            // The interval is set here, but the timer is started only by SetVideoState(Playin).
            this._dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            // Seeking back after a full-screen switch depends on this handler (see
            // MyPlayer_Loaded).
            this.myPlayer.Loaded += MyPlayer_Loaded;
            // The preview overlay covers the player until Play or the preview's play image hides
            // it.
            this.gridPreview.Visibility = System.Windows.Visibility.Visible;

         
        }


        /// <summary>
        /// 全屏以后设置为之前的时间位置
        /// </summary>
        bool fullClick = false;
        /// <summary>
        /// Runs each time myPlayer raises Loaded; only the first Loaded after a full-screen toggle
        /// seeks, to the position saved by that toggle, because fullClick is then cleared.
        /// </summary>
        private void MyPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            if (fullClick)
            {
                myPlayer.Position = _bufferPosition;
                fullClick = false;
            }
        }


        /// <summary>
        /// 更新进度记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Reads the live position; the one-hour threshold picks the format, e.g. 3725 s shows
            // "01:02:05" and 125 s shows "02:05".
            TimeSpan ts = this.myPlayer.Position;
            if (ts.CompareTo(new TimeSpan(1, 0, 0)) > 0)
            {
                this.txtTime.Text = ts.ToString(@"hh\:mm\:ss");
            }
            else
            {
                this.txtTime.Text = ts.ToString(@"mm\:ss");
            }
            // _refresh is lowered around the slider write so slVideo_ValueChanged skips its
            // pause-seek-play cycle; without this, each tick would seek to the spot already
            // playing.
            this._refresh = false;
            // Slider units are milliseconds, matching the Maximum set in myPlayer_MediaOpened.
            this.slVideo.Value = ts.TotalMilliseconds;
            this._refresh = true;
        }

        /// <summary>
        /// 当前视频播放的位置
        /// </summary>
        public TimeSpan VideoPosition
        {
            get
            {
                return this.myPlayer.Position;
            }
            set
            {
                // While playing, the position is changed between Pause and Play and the state
                // stays Playin; otherwise it is set directly and the paused or stopped state is
                // kept.
                if (this._videoState == VideoState.Playin)
                {
                    this.myPlayer.Pause();
                    this.myPlayer.Position = value;
                    this.myPlayer.Play();
                    return;
                }
                this.myPlayer.Position = value;
            }
        }

        /// <summary>
        /// 上一次视频播放的位置
        /// </summary>
        public TimeSpan VideoLastPosition
        {
            get
            {
                return _lastPosition;
            }
            set
            {
                _lastPosition = value;
                // Always shown as hours, minutes and seconds, e.g. 90 s becomes "00:01:30"; the
                // same value is what Play compares against and what the resume prompt seeks to.
                this.txtLastPosition.Text = _lastPosition.ToString(@"hh\:mm\:ss");
            }
        }
        /// <summary>
        /// 播放视频
        /// </summary>
        public void Play()
        {
          
            if (this.VideoStartEvent != null)
            {
                // Subscribers are notified before playback actually starts.
                this.VideoStartEvent(this, EventArgs.Empty);
            }

            this.myPlayer.Play();
            this.gridPreview.Visibility = System.Windows.Visibility.Collapsed;
            // Entering Playin starts the one-second position timer and shows the pause icon.
            this.SetVideoState(VideoState.Playin);
            try
            {
                // The prompt appears only when the saved position is ahead of the current one and
                // still inside the media length; e.g. a saved 00:05:00, a current 00:00:00 and a
                // length of 00:20:00 show it.
                if (_lastPosition > myPlayer.Position)
                {
                    // NaturalDuration.TimeSpan throws while the duration is unknown, such as
                    // before MediaOpened, and the empty catch then skips the prompt without
                    // failing Play.
                    if (_lastPosition < myPlayer.NaturalDuration.TimeSpan)
                    {
                        spContinuePlay.Visibility = System.Windows.Visibility.Visible;
                        timer.Tick += new EventHandler(Timer_Tick);
                        timer.Interval = new TimeSpan(0, 0, 10);//继续播放提示显示10秒钟后隐藏
                        timer.Start();

                    }
                }
            }
            catch { }

        }
        /// <summary>
        /// 停止播放视频
        /// </summary>
        public void Stop()
        {
            if (this.VideoStopEvent != null)
            {
                // VideoStopEvent is raised before anything is reset, so handlers still read the
                // pre-stop position through VideoPosition.
                this.VideoStopEvent(this, EventArgs.Empty);
            }
            // The state is set before myPlayer.Stop() because resetting the slider to 0 in
            // SetVideoState goes through slVideo_ValueChanged, which seeks when the slider was not
            // already at 0. Stopping afterwards leaves the element stopped.
            this.SetVideoState(VideoState.Stoped);
            this.myPlayer.Stop();
            // Shows the preview overlay again; MediaEnded and MediaFailed also route here.
            this.gridPreview.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 退出全屏
        /// </summary>
        public void ExitFullscreen()
        {
            // Does nothing unless the window is full screen.
            if (FullScreenHelper.IsFullscreen(this.ParentWindow))
            {
                if (this.VideoPlayerFullScreenClickedEvent != null)
                {
                    // The event is raised before the window leaves full screen.
                    this.VideoPlayerFullScreenClickedEvent(this, new EventArgs());
                }
                FullScreenHelper.ExitFullscreen(this.ParentWindow);
                // Restores the size, margin and window style captured by SavePlayerPramas.
                this.SetVideoViewMode(VideoViewMode.Normal);
                // The position is saved together with fullClick so that myPlayer's next Loaded
                // seeks back to it.
                this._bufferPosition = myPlayer.Position;
                fullClick = true;
            }
        }

        /// <summary>
        /// 隐藏继续播放提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Hides the resume prompt and stops the timer so it fires once after each start.
            spContinuePlay.Visibility = System.Windows.Visibility.Collapsed;
            timer.Stop();
        }

        /// <summary>
        /// 切换全屏时触发
        /// </summary>
        public event EventHandler VideoPlayerFullScreenClickedEvent;

        /// <summary>
        ///  根据视频状态，选择播放图片
        /// </summary>
        /// <param name="videoState">视频状态</param> 
        private void SetVideoState(VideoState videoState)
        {
            // Storing the state first matters for Stoped: the slider reset below fires
            // slVideo_ValueChanged, which resumes playback only when the state is Playin.
            this._videoState = videoState;
            switch (this._videoState)
            {
                case VideoState.Playin:
                    this.btnPlay.Source = this.EmbeddedResourceToBitmapImage(@"SCP.Desktop.Components.Core.Resources.video_pause.png");
                    this._dispatcherTimer.Start();
                    break;
                case VideoState.Pause:
                    this.btnPlay.Source = this.EmbeddedResourceToBitmapImage(@"SCP.Desktop.Components.Core.Resources.video_play.png");
                    this._dispatcherTimer.Stop();
                    break;
                case VideoState.Stoped:
                    this.btnPlay.Source = this.EmbeddedResourceToBitmapImage(@"SCP.Desktop.Components.Core.Resources.video_play.png");
                    this.slVideo.Value = 0;
                    this._dispatcherTimer.Stop();
                    break;
            }
        }


        /// <summary>
        /// Captures the normal-mode Width, Height, Margin and window style; it must run before
        /// SetVideoViewMode(Full) overwrites them, because SetVideoViewMode(Normal) restores
        /// exactly these values, e.g. an auto-sized control keeps a NaN width.
        /// </summary>
        private void SavePlayerPramas()
        {
            this._playerWidth = this.Width;
            this._playerHeight = this.Height;
            this._playerMargin = this.Margin;
            this._parentWindowStyle = this.ParentWindow.Style;
        }
        private Style _parentWindowStyle;

        /// <summary>
        /// 选择视频播放模式
        /// </summary>
        /// <param name="videoViewMode">视频播放模式</param>
        private void SetVideoViewMode(VideoViewMode videoViewMode)
        {
            this._videoViewMode = videoViewMode;
            switch (this._videoViewMode)
            {
                // Full mode sizes the control to the parent window's Width and Height and drops
                // the margin; the title-less style is read from this control's resources with as,
                // so it is null if the key is missing or not a Style.
                case VideoViewMode.Full:
                    this.btnFull.Source = this.EmbeddedResourceToBitmapImage(@"SCP.Desktop.Components.Core.Resources.video_deflate.png");
                    this.Width = this.ParentWindow.Width;
                    this.Height = this.ParentWindow.Height;
                    this.Margin = new Thickness(0);
                    this.ParentWindow.Style = this.Resources["NoTitleWindowStyle"] as Style;
                    break;
                case VideoViewMode.Normal:
                    this.btnFull.Source = this.EmbeddedResourceToBitmapImage(@"SCP.Desktop.Components.Core.Resources.video_full.png");
                    this.Width = this._playerWidth;
                    this.Height = this._playerHeight;
                    this.Margin = this._playerMargin;
                    // Puts back the window style saved by SavePlayerPramas, together with the
                    // saved size and margin above.
                    this.ParentWindow.Style = this._parentWindowStyle;
                    break;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs the player check each time the control is loaded, showing the message panel
            // when the executable is missing.
            CheckWindowsMediaPlayerVersion();
        }
        /// <summary>
        /// 播放按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In Playin this raises VideoPauseEvent, pauses and switches to Pause; from Pause or
            // Stoped it calls Play, which continues from the current position.
            if (this._videoState == VideoState.Playin)
            {
                if (this.VideoPauseEvent != null)
                {
                    this.VideoPauseEvent(this, EventArgs.Empty);
                }
                this.myPlayer.Pause();
                this.SetVideoState(VideoState.Pause);
            }
            else
            {
                this.Play();
            }
        }

        /// <summary>
        /// 停止按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Stop();
        }
        /// <summary>
        /// 拖动条数值变化事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void slVideo_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider changes seek only while _refresh is true; timer ticks lower it to skip this.
            if (this._refresh)
            {
                this.myPlayer.Pause();
                // The slider value is milliseconds truncated to int; e.g. 65432.7 becomes a
                // position of 00:01:05.432.
                int milliseconds = (int)this.slVideo.Value;
                TimeSpan ts = new TimeSpan(0, 0, 0, 0, milliseconds);
                this.myPlayer.Position = ts;
                // Playback resumes only in Playin, so seeking while paused or stopped leaves the
                // element paused.
                if (this._videoState == VideoState.Playin)
                {
                    this.myPlayer.Play();
                }
            }
        }
        /// <summary>
        /// 声音按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVol_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any non-zero volume counts as unmuted, and unmuting restores the volume kept in
            // _videoVolume.
            if (this.myPlayer.Volume != 0)
            {
                // volume is copied because setting slVol to 0 fires slVol_ValueChanged, which
                // overwrites _videoVolume with 0; writing it back afterwards keeps the level for
                // unmuting, e.g. 0.4 is saved, the slider goes to 0, then 0.4 is restored.
                double volume = this._videoVolume;
                this.myPlayer.Volume = 0;
                this.slVol.Value = 0;
                this._videoVolume = volume;
                this.btnVol.Source = this.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.Core.Resources.video_mute.png");
            }
            else
            {
                // Unmuting writes the saved level to both player and slider; the slider change
                // stores the same value again.
                this.myPlayer.Volume = this._videoVolume;
                this.slVol.Value = this._videoVolume;
                this.btnVol.Source = this.EmbeddedResourceToBitmapImage("SCP.Desktop.Components.Core.Resources.video_vol.png");
            }
        }

        /// <summary>
        /// 声音拖动条 的*显示*事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVol_MouseMove(object sender, MouseEventArgs e)
        {
            // The volume panel opens on hover and is closed again by volBorder_MouseLeave.
            this.volBorder.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 全屏按钮的鼠标点击事件
        /// </summary>
        /// <param name="sender">视频播放控件选用全屏按钮</param>
        private void btnFull_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.VideoPlayerFullScreenClickedEvent != null)
            {
                // Listeners receive the mouse event arguments and are notified before the mode
                // changes.
                this.VideoPlayerFullScreenClickedEvent(this, e);
            }

            if (FullScreenHelper.IsFullscreen(this.ParentWindow))
            {
                FullScreenHelper.ExitFullscreen(this.ParentWindow);

                this.SetVideoViewMode(VideoViewMode.Normal);
            }
            else
            {
                // Normal-mode size, margin and style are captured before going full screen so that
                // leaving it can restore them.
                this.SavePlayerPramas();

                FullScreenHelper.GoFullscreen(this.ParentWindow);
                this.SetVideoViewMode(VideoViewMode.Full);
            }
            // Saved together with fullClick so myPlayer's next Loaded seeks back to where playback
            // was at the toggle.
            _bufferPosition = myPlayer.Position;
            fullClick = true;
        }


        /// <summary>
        /// 视频音量拖动条数值改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void slVol_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Every slider move becomes the remembered level, which the mute button later
            // restores.
            this._videoVolume = this.slVol.Value;
            this.myPlayer.Volume = this._videoVolume;
        }

        /// <summary>
        /// 视频音量拖动条的鼠标离开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void volBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            this.volBorder.Visibility = Visibility.Collapsed;
        }



        /// <summary>
        /// 嵌入资源图片
        /// </summary>
        /// <param name="embeddedResource">资源路径</param>
        /// <returns>BitmapImage</returns>
        public BitmapImage EmbeddedResourceToBitmapImage(string embeddedResource)
        {
            BitmapImage result = null;
            try
            {
                result = new BitmapImage();
                result.BeginInit();
                // The stream comes from this assembly's manifest resources by exact name; an
                // unknown name gives a null stream, EndInit then throws, and the catch returns
                // null so callers get no image instead of an exception.
                result.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResource);
                result.EndInit();
            }
            catch
            {
                result = null;
            }
            return result;
        }


        /// <summary>
        /// 媒体资源加载完毕事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // The slider range is the media length in milliseconds, e.g. 90 s gives 90000.
                this.slVideo.Maximum = this.myPlayer.NaturalDuration.TimeSpan.TotalMilliseconds;
                // Until the first timer tick, txtTime shows the total length, using the same
                // one-hour format choice as dispatcherTimer_Tick.
                if (this.myPlayer.NaturalDuration.TimeSpan.CompareTo(new TimeSpan(1, 0, 0)) > 0)
                {
                    this.txtTime.Text = this.myPlayer.NaturalDuration.TimeSpan.ToString(@"hh\:mm\:ss");
                }
                else
                {
                    this.txtTime.Text = this.myPlayer.NaturalDuration.TimeSpan.ToString(@"mm\:ss");
                }
            }
            catch
            {
                // Media without a known duration throws on NaturalDuration.TimeSpan and leaves the
                // slider and text unchanged.
                return;
            }
        }

        /// <summary>
        /// 播放完毕时触发
        /// </summary>
        private void myPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Reaching the end runs Stop, which raises VideoStopEvent and rewinds the slider.
            this.Stop();
        }

        /// <summary>
        /// 播发器是否支持
        /// </summary>
        /// <returns></returns>
        private bool CheckWindowsMediaPlayerVersion()
        {
            // The panel is hidden first and made visible again only when the executable is
            // missing.
            this.gridWmpMSG.Visibility = Visibility.Collapsed;
            // Looks for wmplayer.exe under the folder named by the ProgramFiles environment
            // variable.
            string wmpPath = System.IO.Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "Windows Media Player\\wmplayer.exe");
            if (!File.Exists(wmpPath))
            {
                // The text comes from the VideoPlayerMsg1 resource string, or is null if no such
                // resource is found.
                this.wmpMSG.Text = this.TryFindResource("VideoPlayerMsg1") as string;
                this.gridWmpMSG.Visibility = Visibility.Visible;
                return false;
            }
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(wmpPath);
            // Major versions below 11 give false; the message is the VideoPlayerMsg resource text
            // followed by the file's version string.
            if (myFileVersionInfo.FileMajorPart < 11)
            {
                this.wmpMSG.Text = (this.TryFindResource("VideoPlayerMsg") as string) + myFileVersionInfo.FileVersion;
                return false;
            }
            return true;
        }

        #region 全屏相关

        /// <summary>
        /// 双击以后 全屏播放播放和退出全屏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Same toggle as the full-screen button: notify listeners, switch through
            // FullScreenHelper, swap the layout, then save the position for MyPlayer_Loaded.
            if (this.VideoPlayerFullScreenClickedEvent != null)
            {
                this.VideoPlayerFullScreenClickedEvent(this, e);
            }

            if (FullScreenHelper.IsFullscreen(this.ParentWindow))
            {
                FullScreenHelper.ExitFullscreen(this.ParentWindow);
                this.SetVideoViewMode(VideoViewMode.Normal);
            }
            else
            {
                this.SavePlayerPramas();
                FullScreenHelper.GoFullscreen(this.ParentWindow);
                this.SetVideoViewMode(VideoViewMode.Full);
            }
            //记录视频播放的进度   然后全屏以后接着当前的进度继续播放        
            this._bufferPosition = myPlayer.Position;
            fullClick = true;
        }

        #endregion

        #region 继续播放

        /// <summary>
        /// 继续播放事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Seeks to VideoLastPosition between Pause and Play and hides the prompt; the
            // ten-second timer keeps running and hides the prompt again when it fires.
            myPlayer.Pause();
            myPlayer.Position = _lastPosition;
            myPlayer.Play();
            spContinuePlay.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion


        #region 播放器说明
        /// <summary>
        /// 打开播放器说明文档
        /// </summary>
        private void PrintDoc()
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            // The document is looked up in the parent of the folder that holds the running
            // executable, and that parent is also used as the working directory.
            psi.WorkingDirectory = new FileInfo(Process.GetCurrentProcess().MainModule.FileName).Directory.Parent.FullName;
            psi.FileName = System.IO.Path.Combine(new FileInfo(Process.GetCurrentProcess().MainModule.FileName).Directory.Parent.FullName, "WindowsMediaPlayerReadMe.rtf");
            psi.Arguments = "";
            try
            {
                // Only Win32Exception is caught and shown in a message box; other exceptions reach
                // the caller.
                Process.Start(psi);
            }
            catch (Win32Exception w32)
            {
                ScpMessageBox.Show(w32.Message, MessageBoxImage.Error);
            }
        }
        private void wmpMSG_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.PrintDoc();
        }
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // ExitFullscreen checks the mode itself, so Escape has no effect outside full
                // screen.
                this.ExitFullscreen();
            }
        }
        #endregion

        /// <summary>
        /// 开始播放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgPlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            this.gridPreview.Visibility = System.Windows.Visibility.Collapsed;
            // Starting from the preview goes through Play, so VideoStartEvent and the resume
            // prompt apply here too.
            this.Play();
        }

        /// <summary>
        /// 视频无法打开时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myPlayer_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // A failed open is handled like a stop: VideoStopEvent fires and the preview returns.
            this.Stop();
        }

        /// <summary>
        /// 读取一个图片，供视频准备之前使用
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private BitmapImage ReadImageFromFile(string filePath)
        {
            BitmapImage image = null;

            // FileShare.ReadWrite lets other processes keep the file open for reading or writing
            // while it is read here.
            using (BinaryReader br = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                FileInfo file = new FileInfo(filePath);
                // The whole file is read into memory, so the bitmap depends on no file handle once
                // the using block closes the reader.
                byte[] imageBytes = br.ReadBytes((int)file.Length);
                br.Close();

                image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(imageBytes);
                image.EndInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
            }
            return image;
        }
    }
}
