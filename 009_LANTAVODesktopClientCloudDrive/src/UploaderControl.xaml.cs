/*
 * Shows one upload row bound to an IDocumentUploader. The two-argument constructor stores the file
 * and uploader, subscribes to progress, speed, failure and completion events, and fills the labels
 * from the file's metadata. Upload starts a new transfer, while ContinueUpload loads a saved
 * record's progress from the uploader and leaves the row paused until Start is clicked. The event
 * handlers update the row through the dispatcher, and a failure resets the uploader and shows
 * Start again.
 */
using LANTAVO.Desktop.Document;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Client.CloudDrive
{
    /// <summary>
    /// 文件上传控件
    /// </summary>
    public partial class UploaderControl : UserControl
    {
        IDocumentUploader _documentUploader;
        /// <summary>
        /// CloudFileMetadata.Length is the total behind every size label and percentage, and
        /// CompletedBytes is the resume point that InitData and ContinueUpload display.
        /// </summary>
        LocalUploaderFile _localFile;

        /// <summary>
        /// Only builds the visual tree; every other member relies on the fields set by the
        /// two-argument constructor.
        /// </summary>
        public UploaderControl()
        {
            InitializeComponent();
        }

        public UploaderControl(LocalUploaderFile file, IDocumentUploader documentUploader)
            : this()
        {
            this._localFile = file;
            this._documentUploader = documentUploader;

            _documentUploader.ProgressChanged += _documentUploader_ProgressChanged;
            _documentUploader.SpeedChanged += _documentUploader_SpeedChanged;
            _documentUploader.Failed += _documentUploader_Failed;
            _documentUploader.Completed += _documentUploader_Completed;

            InitData();
        }

        private void _documentUploader_Completed(object sender, UploadEventArgs e)
        {
            // Hiding Start, Pause and Cancel leaves the finished row with no transfer actions; the
            // list control also handles this event and shows its own message.
            this.Dispatcher.Invoke(new Action(() =>
            {
                speedText.Text = this.TryFindResource("UploadCompleted") as string;//上传完成
                startButton.Visibility = Visibility.Collapsed;
                pauseButton.Visibility = Visibility.Collapsed;
                cancelButton.Visibility = Visibility.Collapsed;
                spendTime.Text = "...";
            }));
        }

        private void _documentUploader_Failed(object sender, UploadEventArgs e)
        {
            UploadFailed(e.Message);
        }

        /// <summary>
        /// 上传失败
        /// </summary>
        private void UploadFailed(string error)
        {
            // Runs on the UI thread and blocks the caller until it is done; Reset comes after the
            // buttons switch, so a later Start click goes back through
            // startButton_MouseLeftButtonDown.
            this.Dispatcher.Invoke(new Action(() =>
            {
                speedText.Text = this.TryFindResource("UploadFailed") as string;
                startButton.Visibility = Visibility.Visible;
                pauseButton.Visibility = Visibility.Collapsed;
                _documentUploader.Reset();
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(Window.GetWindow(this),
                    this.TryFindResource("UploadFailedMSG") as string + error, MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// 新建上传任务
        /// </summary>
        public void Upload()
        {
            try
            {
                // The buttons switch first so that an exception from AsynMultiPartUpload reaches
                // UploadFailed, which shows Start again.
                startButton.Visibility = Visibility.Collapsed;
                pauseButton.Visibility = Visibility.Visible;
                _documentUploader.AsynMultiPartUpload();//开始上传 
            }
            catch (Exception ex) { UploadFailed(ex.Message); }
        }

        public void ContinueUpload()
        {
            // The status is looked up by the file's cloud FileId; when it is null the row shows
            // the failure text and hides both Start and Pause, leaving no way to retry from this
            // row.
            TransmissionStatus transmissionStatus = _documentUploader.GetUploadStatus(_localFile.CloudFileMetadata.FileId);
            if (transmissionStatus == null)
            {
                startButton.Visibility = Visibility.Collapsed;
                pauseButton.Visibility = Visibility.Collapsed;
                speedText.Text = this.TryFindResource("UploadFailed") as string;
                return;
            }

            // Copied onto the file so that the progress bar below reads the uploader's count
            // instead of the stored one.
            _localFile.CompletedBytes = transmissionStatus.CompletedBytes;
            this.completedBytes.Text = DocumentUtils.GetSizeText(transmissionStatus.CompletedBytes,
                _localFile.CloudFileMetadata.Length);

            // Percentage of bytes already sent, e.g. 25 of 100 bytes gives 25. A zero Length stays
            // at 0.
            this.progressBar.Value = _localFile.CloudFileMetadata.Length > 0
                ? ((double)_localFile.CompletedBytes / _localFile.CloudFileMetadata.Length) * 100
                : 0;
            // Ends in the paused look; a Start click then calls ContinueUpload on the uploader if
            // its state is Paused.
            startButton.Visibility = Visibility.Visible;
            pauseButton.Visibility = Visibility.Collapsed;
            this.speedText.Text = this.TryFindResource("InPause") as string;
        }

        private void _documentUploader_SpeedChanged(object sender, SpeedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                speedText.Text = e.Speed.ToString() + " KB/S";
                // The cast drops any fractional part, e.g. 125 seconds gives 00:02:05.
                spendTime.Text = new TimeSpan(0, 0, (int)e.TotalTime).ToString();
            }));
        }

        private void _documentUploader_ProgressChanged(object sender, ProgressEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The fraction is scaled to match InitData, e.g. 0.4 becomes 40.
                progressBar.Value = (double)(e.Percentage * 100);
                completedBytes.Text = DocumentUtils.GetSizeText(e.TransmissionStatus.CompletedBytes,
                    _localFile.CloudFileMetadata.Length);
            }));
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData()
        {
            fileName.Text = this._localFile.CloudFileMetadata.Name;//文件名
            totalBytes.Text = DocumentUtils.GetSizeText(_localFile.CloudFileMetadata.Length, _localFile.CloudFileMetadata.Length);
            completedBytes.Text = DocumentUtils.GetSizeText(_localFile.CompletedBytes, _localFile.CloudFileMetadata.Length);
            // Same formula as in ContinueUpload; a zero-length file stays at 0.
            progressBar.Value = _localFile.CloudFileMetadata.Length > 0
                ? ((double)_localFile.CompletedBytes / _localFile.CloudFileMetadata.Length) * 100
                : 0;
        }

        #region 按钮事件

        private void pauseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Pause();
        }

        /// <summary>
        /// 暂停
        /// </summary>
        public void Pause()
        {
            // Unlike Cancel, this makes no ProcessState check, so the buttons switch to the paused
            // look even when nothing was running.
            _documentUploader.PauseUpload();
            pauseButton.Visibility = Visibility.Collapsed;
            startButton.Visibility = Visibility.Visible;
            speedText.Text = this.TryFindResource("InPause") as string;
        }

        private void cancelButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Cancel();
        }

        /// <summary>
        /// 取消
        /// </summary>
        public void Cancel()
        {
            // Only a running upload is cancelled, and a paused one is left as it is;
            // UploadFileListControl removes the row when the uploader raises Canceled.
            if (_documentUploader.ProcessState == ProcessState.Processing)
            {
                _documentUploader.CancelUpload(true);
            }
        }

        private void startButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The paused state resumes; any other state starts a new multipart upload.
            speedText.Text = this.TryFindResource("WaitUpload") as string;
            pauseButton.Visibility = Visibility.Visible;
            startButton.Visibility = Visibility.Collapsed;

            try
            {
                if (_documentUploader.ProcessState == ProcessState.Paused)
                {
                    _documentUploader.ContinueUpload();
                }
                else { _documentUploader.AsynMultiPartUpload(); }
            }
            catch (Exception ex)
            {
                UploadFailed(ex.Message);
            }
        }

        private void openButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens Windows Explorer with the local file selected; the path is appended directly
            // after "/select,".
            System.Diagnostics.Process.Start("explorer.exe", "/select," + _localFile.LocalPath);
        }
        #endregion
    }
}
