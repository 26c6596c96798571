/*
 * Shows one file in a single-shot upload row. The constructor wires a BackgroundWorker and fills
 * in the name, the sizes and a waiting status; Upload starts the worker, and DoWork passes it to
 * IDocumentManager.UploadFileFast. Worker progress reaches the bar through ProgressChanged, and on
 * success RunWorkerCompleted marks the row completed, disables cancel and raises Completed.
 * Cancelling asks the worker to stop and raises Cancel at once. IsUpdateLoading is true from
 * Upload until the worker finishes, and StatusKey lets ReloadMultiLanguage resolve the status text
 * again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// 快速上传控件
    /// </summary>
    public partial class UploadFastControl : UserControl
    {
        #region 成员属性

        /// <summary>
        /// 本地文件
        /// </summary>
        private LANTAVO.Desktop.Document.LocalUploaderFile _localFile = null;
        /// <summary>
        /// 文档管理器
        /// </summary>
        private IDocumentManager _docManager = null;
        /// <summary>
        /// 上传工作线程
        /// </summary>
        private BackgroundWorker _bgWorker = null;
        /// <summary>
        /// Set true by Upload and cleared in every branch of RunWorkerCompleted; it is exposed
        /// read-only through IsUpdateLoading.
        /// </summary>
        private bool _isUpdateLoading = false;

        #endregion

        #region 事件

        /// <summary>
        /// 取消上传事件
        /// </summary>
        public event EventHandler<UploadEventArgs> Cancel;

        /// <summary>
        /// 完成上传事件
        /// </summary>
        public event EventHandler<UploadEventArgs> Completed;

        #endregion

        #region 属性
        internal bool IsUpdateLoading
        {
            get { return this._isUpdateLoading; }
        }

        /// <summary>
        /// Holds the resource key behind the current status text, which ReloadMultiLanguage reloads
        /// when it is not blank.
        /// </summary>
        private string StatusKey { get; set; }
        #endregion

        #region 私有方法

        /// <summary>
        /// 对事件进行初始化
        /// </summary>
        private void InitData()
        {
            //进度条事件
            this._bgWorker.WorkerReportsProgress = true;
            // CancelTransmission relies on this, because BackgroundWorker.CancelAsync throws
            // InvalidOperationException when cancellation is not supported.
            this._bgWorker.WorkerSupportsCancellation = true;
            // The handlers are attached once here, so Upload only has to start the worker.
            this._bgWorker.DoWork += new DoWorkEventHandler(_bgWorker_DoWork);
            this._bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_bgWorker_RunWorkerCompleted);
            this._bgWorker.ProgressChanged += new ProgressChangedEventHandler(_bgWorker_ProgressChanged);

            //绑定数据
            this.fileName.ToolTip = this.fileName.Text = _localFile.CloudFileMetadata.Name;
            this.totalBytes.ToolTip = this.totalBytes.Text = DocumentUtils.GetSizeText(_localFile.CloudFileMetadata.Length, _localFile.CloudFileMetadata.Length);
            // Completed bytes start from the file's saved CompletedBytes.
            this.completedBytes.ToolTip = this.completedBytes.Text = DocumentUtils.GetSizeText(_localFile.CompletedBytes, _localFile.CloudFileMetadata.Length);

            //上传状态
            this.speedText.ToolTip = this.speedText.Text = this.TryFindResource("WaitUpload2") as string;//管理附件资源页
            // This waiting status stays until DoWork switches it to Uploading.
            this.StatusKey = "WaitUpload2";
            ModifyFileNameMaxWidth(this.ActualWidth);
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 构造方法
        /// </summary>
        public UploadFastControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="file">上传的文件</param>
        /// <param name="documentManager">上传管理器</param>
        public UploadFastControl(LANTAVO.Desktop.Document.LocalUploaderFile file, LANTAVO.Desktop.Document.IDocumentManager documentManager)
            : this()
        {
            _localFile = file;
            _docManager = documentManager;
            // The worker is created before InitData, which sets its options and attaches its
            // handlers.
            this._bgWorker = new BackgroundWorker();

            InitData();
        }

        /// <summary>
        /// 上传
        /// </summary>
        public void Upload()
        {
            // RunWorkerAsync throws InvalidOperationException while the worker is busy, so Upload
            // must not be called again until RunWorkerCompleted has run.
            this._isUpdateLoading = true;
            this._bgWorker.RunWorkerAsync();
        }

        #endregion

        #region 事件回调

        /// <summary>
        /// 进度改变事件
        /// </summary>
        void _bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The value is the percentage handed to the worker's ReportProgress during the upload.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    this.progressBar.Value = e.ProgressPercentage;
                }));
        }
             
        /// <summary>
        /// 任务完成事件
        /// </summary>
        void _bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed upload has already shown its error in DoWork, and a cancelled one has
            // raised Cancel; neither is marked completed.
            if (e.Error != null || e.Cancelled)
            {
                // The flag is cleared on failure and cancellation too, so IsUpdateLoading ends
                // false however the worker finished.
                this._isUpdateLoading = false;
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
                {
                    // On success the completed text is set to the full file length, not to a
                    // counted value.
                    this.completedBytes.ToolTip = this.completedBytes.Text = DocumentUtils.GetSizeText(_localFile.CloudFileMetadata.Length, _localFile.CloudFileMetadata.Length);
                    this.speedText.ToolTip = this.speedText.Text = this.TryFindResource("UploadCompleted") as string;//管理附件资源页
                    StatusKey = "UploadCompleted";
                    ModifyFileNameMaxWidth(this.ActualWidth);
                }));
            this._isUpdateLoading = false;
            this.speedText.ToolTip = this.speedText.Text = this.TryFindResource("UploadCompleted") as string;//管理附件资源页
            StatusKey = "UploadCompleted";
            ModifyFileNameMaxWidth(this.Width);
            // Cancel is disabled once the upload has succeeded, and Completed then hands the file
            // to subscribers with IsSegment false.
            this.cancelButton.IsEnabled = false;
            if (this.Completed != null)
            {
                this.Completed(this, new UploadEventArgs()
                {
                    LocalUploaderFile = _localFile,
                    IsSegment = false
                });
            }
        }

        /// <summary>
        /// 上传事件
        /// </summary>
        void _bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    // DoWork runs on the worker thread, so the status change goes through the
                    // Dispatcher; Invoke waits for it to be shown before the upload begins.
                    this.speedText.ToolTip = this.speedText.Text = this.TryFindResource("Uploading") as string;//管理附件资源页
                    StatusKey = "Uploading";
                    ModifyFileNameMaxWidth(this.ActualWidth);
                }
                ));
            BackgroundWorker backgroundWorker = sender as BackgroundWorker;
            // The upload runs on the worker thread; only the controls are updated through the
            // Dispatcher. An exception is shown here and rethrown, so RunWorkerCompleted sees it
            // in e.Error.
            try
            {
                // Runs synchronously on the worker thread, with the worker passed in so the
                // manager can report progress on it.
                _docManager.UploadFileFast(backgroundWorker, _localFile);
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.speedText.ToolTip = this.speedText.Text = this.TryFindResource("UploadFailed") as string;//管理附件资源页
                        StatusKey = "UploadFailed";
                        ModifyFileNameMaxWidth(this.ActualWidth);
                        // The modal message box inside Invoke holds the worker thread until it is
                        // dismissed, and only then is the exception rethrown.
                        ScpMessageBox.Show(this.TryFindResource("UploadERROR") as string + ex.Message, System.Windows.MessageBoxImage.Error);
                    }
                    ));
                throw;
            }
            // A cancel made during the upload makes RunWorkerCompleted see e.Cancelled.
            e.Cancel = backgroundWorker.CancellationPending;
        }

        /// <summary>
        /// 取消上传
        /// </summary>
        private void cancelButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Uses the default needSendMsg of true.
            this.CancelTransmission();
        }

        internal void CancelTransmission(bool needSendMsg = true)
        {
            // CancelAsync only sets CancellationPending; the Cancel event is raised straight away,
            // without waiting for the worker to end.
            this._bgWorker.CancelAsync();
            if (this.Cancel != null)
            {
                this.Cancel(this, new UploadEventArgs()
                {
                    LocalUploaderFile = _localFile,
                    IsSegment = false,
                    NeedSendMsg = needSendMsg
                });
            }
        }

        /// <summary>
        /// 控件尺寸改变事件
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ModifyFileNameMaxWidth(e.NewSize.Width);
        }

        private void ModifyFileNameMaxWidth(double newWidth,double keepWidth=20)
        {
            // Uses the same formula as the other upload row; for example, 300 - 32 - 24 - 20 - 60
            // = 164, clamped to zero when negative.
            double width = (newWidth - this.imageFile.ActualWidth - this.imageCloudUpload.ActualWidth - keepWidth - this.speedText.ActualWidth);
            this.fileName.MaxWidth = (width > 0) ? width : 0;
        }

        internal void ReloadMultiLanguage()
        {
            // An empty or null key leaves the current text unchanged.
            string currentStatusKey = StatusKey;
            if (!string.IsNullOrWhiteSpace(currentStatusKey))
            {
                this.speedText.ToolTip = this.speedText.Text = this.TryFindResource(currentStatusKey) as string;
            }
        }
        #endregion
    }
}
