/*
 * Shows one download row and drives an IDocumentDownloader through it. The two-argument
 * constructor stores the record and downloader, subscribes to the downloader's speed, progress,
 * failure and completion events, and fills the labels from the record. The event handlers then
 * update the row on the UI thread. Start, Pause and Cancel clicks call into the downloader
 * according to its ProcessState, and the Start and Pause buttons are swapped so that one of them
 * is hidden whenever the other is shown. A failure, whether reported by the downloader or thrown
 * by a start call, resets the downloader and shows Start again.
 */
using LANTAVO.Desktop.Document;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Client.CloudDrive
{
    public partial class DownloaderControl : UserControl
    {
        /// <summary>
        /// Supplies the file name, sizes and local path; its TotalBytes is the total for every size
        /// label, including the ones built from progress events.
        /// </summary>
        private FileDownloadRecord _fileMetadata;
        private IDocumentDownloader _documentDownloader;
        /// <summary>
        /// Only builds the visual tree; the handlers and button methods rely on the fields set by
        /// the two-argument constructor.
        /// </summary>
        public DownloaderControl()
        {
            InitializeComponent();
        }

        void _documentDownloader_Completed(object sender, DownloadingEventArgs e)
        {
            // Dispatcher.Invoke runs the update on the control's UI thread and blocks the raising
            // thread until it finishes. Hiding Start, Pause and Cancel leaves the finished row
            // with no transfer actions.
            this.Dispatcher.Invoke(new Action(() =>
            {
                startButton.Visibility = Visibility.Collapsed;
                pauseButton.Visibility = Visibility.Collapsed;
                cancelButton.Visibility = Visibility.Collapsed;
                
                speedText.Text = this.TryFindResource("DownloadSuccess") as string;//下载完成
                spendTime.Text = "...";
            }));
        }

        void _documentDownloader_Failed(object sender, DownloadingEventArgs e)
        {
            DownloadFailed(e.Message);
        }

        /// <summary>
        /// 下载失败
        /// </summary>
        private void DownloadFailed(string error)
        {
            // Reset comes after the buttons switch back, so a later Start click goes through
            // startButton_MouseLeftButtonDown again; the error text is appended to the localized
            // prefix, and the box is owned by the window that holds this control.
            this.Dispatcher.Invoke(new Action(() =>
            {
                speedText.Text = this.TryFindResource("DownloadFailed") as string;
                pauseButton.Visibility = Visibility.Collapsed;
                startButton.Visibility = Visibility.Visible;
                _documentDownloader.Reset();
                LANTAVO.Desktop.Components.Core.Control.ScpMessageBox.Show(Window.GetWindow(this),
                    this.TryFindResource("DownloadFailedMSG") as string + error, MessageBoxImage.Error);
            }));
        }

        public DownloaderControl(FileDownloadRecord fileMetadata, IDocumentDownloader documentDownloader)
            : this()
        {
            // The fields are assigned before the subscriptions so that a handler firing early
            // finds them set; InitData runs last because it reads _fileMetadata.
            this._fileMetadata = fileMetadata;
            this._documentDownloader = documentDownloader;

            _documentDownloader.SpeedChanged += documentDownloader_SpeedChanged;
            _documentDownloader.ProgressChanged += documentDownloader_ProgressChanged;
            _documentDownloader.Failed += _documentDownloader_Failed;
            _documentDownloader.Completed += _documentDownloader_Completed;
            InitData();
        }

        /// <summary>
        /// 新建下载
        /// </summary>
        public void DownloadFile()
        {
            try
            {
                // The buttons switch before the call, so if AsynMultiPartDownload throws,
                // DownloadFailed shows Start again.
                startButton.Visibility = Visibility.Collapsed;
                pauseButton.Visibility = Visibility.Visible;
                _documentDownloader.AsynMultiPartDownload();//开始下载 
            }
            catch (Exception ex) { DownloadFailed(ex.Message); }
        }

        /// <summary>
        /// 继续下载
        /// </summary>
        public void ContinueDownload()
        {
            // Only gives the row its paused look; no downloader call is made here, so the transfer
            // resumes only on a Start click.
            startButton.Visibility = Visibility.Visible;
            pauseButton.Visibility = Visibility.Collapsed;
            speedText.Text = this.TryFindResource("InPause") as string;//暂停中……
        }

        private void DownloadControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void documentDownloader_ProgressChanged(object sender, ProgressEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Percentage arrives as a fraction and is scaled by 100 to match InitData, e.g.
                // 0.25 becomes 25.
                progressBar.Value = (double)(e.Percentage * 100);
                completedBytes.Text = DocumentUtils.GetSizeText(e.TransmissionStatus.CompletedBytes,
                    _fileMetadata.TransmissionStatus.TotalBytes);
            }));
        }

        private void documentDownloader_SpeedChanged(object sender, SpeedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                speedText.Text = e.Speed.ToString() + " KB/S";
                // The cast drops any fractional part, e.g. 125 seconds gives 00:02:05.
                spendTime.Text = new TimeSpan(0, 0, (int)e.TotalTime).ToString();
            }));
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData()
        {
            fileName.Text = this._fileMetadata.FileName;//文件名
            totalBytes.Text = DocumentUtils.GetSizeText(_fileMetadata.TransmissionStatus.TotalBytes,
                _fileMetadata.TransmissionStatus.TotalBytes);
            completedBytes.Text = DocumentUtils.GetSizeText(_fileMetadata.TransmissionStatus.CompletedBytes,
                _fileMetadata.TransmissionStatus.TotalBytes);

            // e.g. 512 of 2048 bytes gives 25. A zero TotalBytes gives 0.
            progressBar.Value = _fileMetadata.TransmissionStatus.TotalBytes == 0 ? 0 :
                ((double)_fileMetadata.TransmissionStatus.CompletedBytes / _fileMetadata.TransmissionStatus.TotalBytes) * 100;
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
            // The downloader reports the active state as ProcessState.Processing; any other state
            // leaves both the download and the buttons as they are.
            if (_documentDownloader.ProcessState == ProcessState.Processing)
            {
                _documentDownloader.PauseDownload();
                pauseButton.Visibility = Visibility.Collapsed;
                startButton.Visibility = Visibility.Visible;
                speedText.Text = this.TryFindResource("InPause") as string;
            }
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
            // Cancel is requested in both the running and paused states; any other state does
            // nothing, and no buttons change here.
            if (_documentDownloader.ProcessState == ProcessState.Processing ||
                _documentDownloader.ProcessState == ProcessState.Paused)
            {
                _documentDownloader.CancelDownload(true);
            }
        }

        private void startButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The buttons switch before the downloader call so that an exception reaches
            // DownloadFailed, which shows Start again.
            speedText.Text = this.TryFindResource("Wait") as string ;
            startButton.Visibility = Visibility.Collapsed;
            pauseButton.Visibility = Visibility.Visible;

            try
            {
                // A paused transfer resumes; any other state starts a new multipart download.
                if (_documentDownloader.ProcessState == ProcessState.Paused)
                {
                    _documentDownloader.ContinueDownload();
                }
                else { _documentDownloader.AsynMultiPartDownload(); }
            }
            catch (Exception ex)
            {
                DownloadFailed(ex.Message);
            }
        }

        private void openButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens Windows Explorer with the downloaded file selected; the path is appended
            // directly after "/select,".
            System.Diagnostics.Process.Start("explorer.exe", "/select," + _fileMetadata.LocalPath);
        }
        #endregion
    }
}
