/*
 * Shows one file's upload as a row with name, sizes, progress bar, status text and pause,
 * continue, start and cancel buttons, all driven by the IDocumentUploader passed to the
 * constructor. The uploader's ProgressChanged, SpeedChanged, Failed and Completed events are
 * handled through Dispatcher.Invoke, so the controls are only touched on the UI thread. Upload,
 * Start, ContinueUpload and Cancel let the owner drive the row, and the button handlers call the
 * same uploader methods. StatusKey remembers which resource key the status text came from, so
 * ReloadMultiLanguage can re-read it after a language change; it is cleared while a live speed is
 * shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// UploadControl.xaml 的交互逻辑
    /// </summary>
    public partial class UploadControl : UserControl
    {
        #region 成员
        /// <summary>
        /// 本地文件
        /// </summary>
        LANTAVO.Desktop.Document.LocalUploaderFile _localFile = null;
        /// <summary>
        /// 上传管理器
        /// </summary>
        IDocumentUploader _documentUploader = null;

        #endregion

        #region 属性
        /// <summary>
        /// 获取上传管理器状态
        /// </summary>
        public ProcessState ProcessState
        {
            get
            {
                // Reads through to the uploader, so it needs the two-argument constructor to have
                // set _documentUploader.
                return _documentUploader.ProcessState;
            }
        }
        /// <summary>
        /// Holds the resource key of the text now in speedText, or an empty string while it shows a
        /// numeric speed; ReloadMultiLanguage reloads only non-blank keys.
        /// </summary>
        private string StatusKey { get; set; }
        #endregion

        #region 方法

        /// <summary>
        /// 构造方法
        /// </summary>
        public UploadControl()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(UploadControl_Loaded);

            // The starting layout shows only pause, as if an upload were already running; Upload,
            // ContinueUpload, a failure or completion swap the buttons later.
            this.contiuButton.Visibility = Visibility.Collapsed;
            this.startButton.Visibility = Visibility.Collapsed;
            this.pauseButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="file">本地文件</param>
        /// <param name="documentUploader">上传管理器</param>
        public UploadControl(LocalUploaderFile file, IDocumentUploader documentUploader)
            : this()
        {
            // Both fields must be set before subscribing and before InitData, which reads
            // _localFile.CloudFileMetadata.
            _localFile = file;
            _documentUploader = documentUploader;

            //绑定事件
            _documentUploader.ProgressChanged += new EventHandler<ProgressEventArgs>(_documentUploader_ProgressChanged);
            _documentUploader.SpeedChanged += new EventHandler<SpeedEventArgs>(_documentUploader_SpeedChanged);
            _documentUploader.Failed += new EventHandler<UploadEventArgs>(_documentUploader_Failed);
            _documentUploader.Completed += this._documentUploader_Completed;
            // InitData fills the name, the sizes and the bar from the file's saved CompletedBytes,
            // so a resumed file starts at its earlier percentage.
            InitData();
        }

        /// <summary>
        /// 上传完成后，需要禁掉暂停按钮与取消按钮
        /// </summary>
        void _documentUploader_Completed(object sender, UploadEventArgs e)
        {
            // Completion hides every button, cancel included, and leaves only the final progress;
            // Invoke blocks the raising thread until the UI thread has done this.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    this.contiuButton.Visibility = Visibility.Collapsed;
                    this.startButton.Visibility = Visibility.Collapsed;
                    this.pauseButton.Visibility = Visibility.Collapsed;
                    this.cancelButton.Visibility = Visibility.Collapsed;
                }));
        }

        /// <summary>
        /// 当上传失败时订阅该方法
        /// </summary>
        void _documentUploader_Failed(object sender, UploadEventArgs e)
        {
            UploadFailed(e.Message);
        }

        /// <summary>
        /// 上传失败
        /// </summary>
        /// <param name="error"></param>
        private void UploadFailed(string error)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The tooltip and the text get the same localized string, and StatusKey records
                // its key so that a language reload can resolve it again.
                this.speedText.ToolTip = this.speedText.Text = this.TryFindResource("UploadFailed") as string;//管理附件资源页
                this.StatusKey = "UploadFailed";
                // The status text has changed length, so the file name's maximum width is
                // recomputed.
                ModifyFileNameMaxWidth(this.ActualWidth);

                this.contiuButton.Visibility = Visibility.Collapsed;
                // After a failure only start is offered, and it calls Start, which begins a new
                // AsynMultiPartUpload.
                this.startButton.Visibility = Visibility.Visible;
                this.pauseButton.Visibility = Visibility.Collapsed;

                // Reset runs before the modal message box, which blocks this dispatched call until
                // the user dismisses it.
                _documentUploader.Reset();
                // The message is the localized prefix followed directly by the error text.
                ScpMessageBox.Show(this.TryFindResource("UploadFailedMSG") as string + error, System.Windows.MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// 页面加载完成
        /// </summary>
        void UploadControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 直接上传，清除之前进度条信息（点击消息输入框右下角的云图标）
        /// </summary>
        public void Upload()
        {
            try
            {
                // Upload only puts the row into a waiting state with these buttons hidden; it
                // starts no transfer itself.
                this.contiuButton.Visibility = Visibility.Collapsed;
                this.pauseButton.Visibility = Visibility.Collapsed;
                this.startButton.Visibility = Visibility.Collapsed;

                this.speedText.ToolTip = this.speedText.Text = this.TryFindResource("WaitUpload1") as string;
                this.StatusKey = "WaitUpload1";
                ModifyFileNameMaxWidth(this.ActualWidth);
            }
            catch (Exception ex)
            {
                // Any exception from these updates goes down the same path as an uploader failure.
                UploadFailed(ex.Message);
            }
        }

        /// <summary>
        /// 继续上传（将断点信息返回给控件，并更新进度条）
        /// </summary>
        public void ContinueUpload()
        {
            // Asks the uploader for this file's breakpoint by its cloud file id; null means there
            // is no record to resume from.
            TransmissionStatus status = _documentUploader.GetUploadStatus(_localFile.CloudFileMetadata.FileId);
            if (status == null)
            {

                // With no record the row shows failure and no start, pause or continue button, so
                // nothing can be resumed; cancel keeps its current visibility.
                this.contiuButton.Visibility = Visibility.Collapsed;
                this.pauseButton.Visibility = Visibility.Collapsed;
                this.startButton.Visibility = Visibility.Collapsed;
                this.speedText.ToolTip = this.speedText.Text = this.TryFindResource("UploadFailed") as string;//管理附件资源页
                this.StatusKey = "UploadFailed";
                ModifyFileNameMaxWidth(this.ActualWidth);
                return;
            }

            // Written back into the local file so that the resumed count is kept in the file's
            // state.
            _localFile.CompletedBytes = status.CompletedBytes;

            this.completedBytes.ToolTip = this.completedBytes.Text = DocumentUtils.GetSizeText(status.CompletedBytes, _localFile.CloudFileMetadata.Length);
            // The percentage comes from the saved bytes; for example, 25 of 100 bytes puts the bar
            // at 25.
            this.progressBar.Value = (double)_localFile.CompletedBytes / _localFile.CloudFileMetadata.Length * 100;

            // The row comes back paused with only continue shown; clicking it calls ContinueUpload
            // or AsynMultiPartUpload depending on ProcessState.
            this.contiuButton.Visibility = Visibility.Visible;
            this.pauseButton.Visibility = Visibility.Collapsed;
            this.startButton.Visibility = Visibility.Collapsed;

            this.speedText.ToolTip = this.speedText.Text = this.TryFindResource("InPause") as string;
            this.StatusKey = "InPause";
            ModifyFileNameMaxWidth(this.ActualWidth);
        }

        /// <summary>
        /// 速度改变事件的回调函数
        /// </summary>
        void _documentUploader_SpeedChanged(object sender, SpeedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The number is shown as it arrives with " KB/S" appended, with no unit
                // conversion.
                this.speedText.ToolTip = this.speedText.Text = e.Speed.ToString() + " KB/S";


                // Clearing the key stops ReloadMultiLanguage from overwriting the live speed with
                // an older status.
                StatusKey = string.Empty;
                ModifyFileNameMaxWidth(this.ActualWidth);
            }));
        }

        /// <summary>
        /// 进度改变事件的回调函数
        /// </summary>
        void _documentUploader_ProgressChanged(object sender, ProgressEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    // The percentage arrives as a fraction, so 0.42 becomes 42 on the bar.
                    this.progressBar.Value = (double)(e.Percentage * 100);
                    // The byte text uses the count in the event's transmission status, not
                    // _localFile.CompletedBytes.
                    this.completedBytes.ToolTip = this.completedBytes.Text = DocumentUtils.GetSizeText(e.TransmissionStatus.CompletedBytes, _localFile.CloudFileMetadata.Length);
                }));
        }

        /// <summary>
        /// 给进度条绑定相关数据
        /// </summary>
        private void InitData()
        {
            this.fileName.ToolTip = this.fileName.Text = _localFile.CloudFileMetadata.Name;
            this.totalBytes.ToolTip = this.totalBytes.Text = DocumentUtils.GetSizeText(_localFile.CloudFileMetadata.Length, _localFile.CloudFileMetadata.Length);
            this.completedBytes.ToolTip = this.completedBytes.Text = DocumentUtils.GetSizeText(_localFile.CompletedBytes, _localFile.CloudFileMetadata.Length);
            // A zero length gives 0 instead of dividing; for example, 512 of 2048 bytes gives 25.
            this.progressBar.Value = _localFile.CloudFileMetadata.Length > 0 ? (double)_localFile.CompletedBytes / _localFile.CloudFileMetadata.Length * 100 : 0;
        }

        /// <summary>
        /// 暂停上传
        /// </summary>
        private void pauseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The uploader is asked to pause first, and then the row switches to showing continue.
            _documentUploader.PauseUpload();

            this.pauseButton.Visibility = Visibility.Collapsed;
            this.contiuButton.Visibility = Visibility.Visible;
            this.startButton.Visibility = Visibility.Collapsed;

            this.speedText.ToolTip = this.speedText.Text = this.TryFindResource("InPause") as string;
            this.StatusKey = "InPause";
            ModifyFileNameMaxWidth(this.ActualWidth);
        }

        /// <summary>
        /// 取消上传
        /// </summary>
        private void cancelButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// 取消上传 通知服务器
        /// </summary>
        public void Cancel(bool needSendMsg = true)
        {
            // needSendMsg is handed to the uploader, and the cancel button uses the default of
            // true; the row's buttons are not changed here.
            _documentUploader.CancelUpload(needSendMsg);
        }

        /// <summary>
        /// 继续上传
        /// </summary>
        private void contiuButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The row switches to waiting and shows pause before the uploader call, so a thrown
            // exception reaches UploadFailed, which switches it back to start.
            this.speedText.ToolTip = this.speedText.Text = this.TryFindResource("WaitUpload1") as string;
            this.StatusKey = "WaitUpload1";
            ModifyFileNameMaxWidth(this.ActualWidth);
            this.pauseButton.Visibility = Visibility.Visible;
            this.startButton.Visibility = Visibility.Collapsed;
            this.contiuButton.Visibility = Visibility.Collapsed;
            try
            {
                //如果上传暂停，则继续上传，否则重新上传
                if (this._documentUploader.ProcessState == ProcessState.Paused)
                {
                    this._documentUploader.ContinueUpload();
                }
                else
                {
                    this._documentUploader.AsynMultiPartUpload();
                }
            }
            catch (Exception ex)
            {
                UploadFailed(ex.Message);
            }
        }

        /// <summary>
        /// 开始上传
        /// </summary>
        public void Start()
        {
            this.contiuButton.Visibility = Visibility.Collapsed;
            this.pauseButton.Visibility = Visibility.Visible;
            this.startButton.Visibility = Visibility.Collapsed;

            try
            {
                // Exceptions thrown by this call go to UploadFailed, and failures reported later
                // come through the Failed event.
                this._documentUploader.AsynMultiPartUpload();
            }
            catch (Exception ex)
            {
                UploadFailed(ex.Message);
            }
        }

        /// <summary>
        /// 开始上传
        /// </summary>
        private void startButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Start();
        }

        /// <summary>
        /// 控件尺寸改变事件
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ModifyFileNameMaxWidth(e.NewSize.Width);
        }

        private void ModifyFileNameMaxWidth(double newWidth, double keepWidth = 20)
        {
            // The name gets whatever is left after the two icons, keepWidth and the status text;
            // for example, 400 - 32 - 24 - 20 - 80 = 244.
            double width = newWidth - imageFile.ActualWidth - imageCloudUpload.ActualWidth - keepWidth - speedText.ActualWidth;
            // The width is clamped to zero when the row is narrower than its fixed parts.
            fileName.MaxWidth = width > 0 ? width : 0;
        }

        internal void ReloadMultiLanguage()
        {
            // The resource for the saved key is read again so the status follows the current
            // language; an empty key, used while a speed is shown, leaves the text alone.
            string currentStatusKey = StatusKey;
            if (!string.IsNullOrWhiteSpace(currentStatusKey))
            {
                this.speedText.ToolTip = this.speedText.Text = this.TryFindResource(currentStatusKey) as string;
            }
        }
        #endregion
    }
}
