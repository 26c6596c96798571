/*
 * One row of the transfer panel shows a file's name, sizes, progress and speed for a single upload
 * and drives an IDocumentUploader through its buttons. The second constructor subscribes to the
 * uploader's progress, speed, failure and completion events, and each handler updates the row on
 * the UI thread. At most one of the continue, start and pause buttons is visible at a time,
 * matching the state. Upload only shows the waiting state, Start begins the multipart transfer,
 * and ContinueUpload restores a paused row from the server's byte count. A failure resets the
 * uploader and offers start again.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Document;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.Remote
{
    public partial class UploadControl : System.Windows.Controls.UserControl
    {
        IDocumentUploader _documentUploader;
        

        LocalUploaderFile _localFile;

        /// <summary>
        /// Starts with pause shown; the other methods switch the buttons as the state changes.
        /// </summary>
        public UploadControl()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(UploadControl_Loaded);
            contiuButton.Visibility = Visibility.Collapsed;
            startButton.Visibility = Visibility.Collapsed;
            pauseButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Both arguments are required, because every handler and button uses them.
        /// </summary>
        public UploadControl(LocalUploaderFile file, IDocumentUploader documentUploader):this()
        {
            _localFile = file;
            _documentUploader = documentUploader;
            _documentUploader.ProgressChanged += _documentUploader_ProgressChanged;
            _documentUploader.SpeedChanged += _documentUploader_SpeedChanged;
            _documentUploader.Failed += _documentUploader_Failed;
            _documentUploader.Completed += _documentUploader_Completed;
            InitData();
        }

        /// <summary>
        /// Hides every button, including cancel, because the row is finished; the panel removes it
        /// on the same event.
        /// </summary>
        private void _documentUploader_Completed(object sender, UploadEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    contiuButton.Visibility = Visibility.Collapsed;
                    startButton.Visibility = Visibility.Collapsed;
                    pauseButton.Visibility = Visibility.Collapsed;
                    cancelButton.Visibility = Visibility.Collapsed;
                }));
        }

        private void _documentUploader_Failed(object sender, UploadEventArgs e)
        {
            UploadFailed(e.Message);
        }

        /// <summary>
        /// Resets the uploader so the start button can begin again from scratch. Invoke blocks the
        /// raising thread until the error box is closed.
        /// </summary>
        private void UploadFailed(string error)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                speedText.Text = this.TryFindResource("UploadFailed") as string;
                contiuButton.Visibility = Visibility.Collapsed;
                startButton.Visibility = Visibility.Visible;
                pauseButton.Visibility = Visibility.Collapsed;
                _documentUploader.Reset();
                ScpMessageBox.Show(this.TryFindResource("UploadFailedMSG") as string + error, MessageBoxImage.Error);
            }));
        }
       
        private void UploadControl_Loaded(object sender, RoutedEventArgs e)
        {
         
        }

        /// <summary>
        /// 上传方法
        /// </summary>
        public void Upload()
        {
            try
            {
                // Hides every start control and shows waiting; no bytes are sent until Start is
                // called.
                contiuButton.Visibility = Visibility.Collapsed;
                pauseButton.Visibility = Visibility.Collapsed;
                startButton.Visibility = Visibility.Collapsed;
                speedText.Text = this.TryFindResource("WaitUpload") as string;
            }
            catch(Exception ex)
            {
                UploadFailed(ex.Message); 
            }
        }

        public void ContinueUpload()
        {
            // Asks the server how far the earlier upload got; null means the file is no longer
            // known there, and the row is left with only cancel.
            var uploadStatus = _documentUploader.GetUploadStatus(_localFile.CloudFileMetadata.FileId);

            if (uploadStatus == null)
            {
                contiuButton.Visibility = Visibility.Collapsed;
                pauseButton.Visibility = Visibility.Collapsed;
                startButton.Visibility = Visibility.Collapsed;
                speedText.Text = this.TryFindResource("UploadFailed") as string;
                return;
            }

            _localFile.CompletedBytes = uploadStatus.CompletedBytes;
            completedBytes.Text = DocumentUtils.GetSizeText(uploadStatus.CompletedBytes,
                                _localFile.CloudFileMetadata.Length);

            // Percent of bytes already stored, e.g. 2 MB done of 8 MB gives 25; a zero-length file
            // stays at 0.
            progressBar.Value = _localFile.CloudFileMetadata.Length > 0
                ? (double)_localFile.CompletedBytes / _localFile.CloudFileMetadata.Length * 100
                : 0;

            // Only continue is offered; clicking it starts the multipart upload unless the
            // uploader reports Paused.
            contiuButton.Visibility = Visibility.Visible;
            pauseButton.Visibility = Visibility.Collapsed;
            startButton.Visibility = Visibility.Collapsed;
            speedText.Text = this.TryFindResource("InPause") as string;
        }

        private void _documentUploader_SpeedChanged(object sender, SpeedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The value is shown as given with a KB/S suffix, e.g. 120 becomes "120 KB/S".
                speedText.Text = e.Speed.ToString() + " KB/S";
            }));
        }

        private void _documentUploader_ProgressChanged(object sender, ProgressEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The percentage arrives as a fraction, e.g. 0.4 becomes 40 on the bar.
                progressBar.Value = (double)(e.Percentage * 100);
                completedBytes.Text = DocumentUtils.GetSizeText(e.TransmissionStatus.CompletedBytes,
                        _localFile.CloudFileMetadata.Length);
            }));
        }

        /// <summary>
        /// Fills the static texts once from the file; CompletedBytes is 0 for a new file, so the
        /// bar starts empty.
        /// </summary>
        private void InitData()
        {
            fileName.Text = _localFile.CloudFileMetadata.Name;
            totalBytes.Text = DocumentUtils.GetSizeText(_localFile.CloudFileMetadata.Length,
                _localFile.CloudFileMetadata.Length);
            completedBytes.Text = DocumentUtils.GetSizeText(_localFile.CompletedBytes,
                _localFile.CloudFileMetadata.Length);

            progressBar.Value = _localFile.CloudFileMetadata.Length > 0
                ? (double)_localFile.CompletedBytes / _localFile.CloudFileMetadata.Length * 100
                : 0;
        }

        private void pauseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pauses the uploader first, then offers continue in place of pause.
            _documentUploader.PauseUpload();
            pauseButton.Visibility = Visibility.Collapsed;
            contiuButton.Visibility = Visibility.Visible;
            startButton.Visibility = Visibility.Collapsed;
            speedText.Text = this.TryFindResource("InPause") as string;
        }

        private void cancelButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Only asks the uploader to cancel; row removal and the message follow from its Canceled
        /// event.
        /// </summary>
        public void Cancel()
        {
            _documentUploader.CancelUpload();
        }

        private void contiuButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The row shows running before the call, and a thrown exception turns it back into a
            // failed row.
            speedText.Text = this.TryFindResource("WaitUpload") as string;
            pauseButton.Visibility = Visibility.Visible;
            startButton.Visibility = Visibility.Collapsed;
            contiuButton.Visibility = Visibility.Collapsed;

            try
            {
                // A paused uploader resumes, while any other state, such as a row restored by
                // ContinueUpload, starts a multipart upload.
                if (_documentUploader.ProcessState == ProcessState.Paused)
                {
                    _documentUploader.ContinueUpload();
                }
                else
                {
                    _documentUploader.AsynMultiPartUpload();
                }
            }
            catch (Exception ex)
            {
                UploadFailed(ex.Message);
            }
        }

        /// <summary>
        /// 接受外部上传文件
        /// </summary>
        public void Start()
        {
            // Used by the panel's StartUpload and by the start button shown after a failure.
            contiuButton.Visibility = Visibility.Collapsed;
            pauseButton.Visibility = Visibility.Visible;
            startButton.Visibility = Visibility.Collapsed;
            try
            {
                _documentUploader.AsynMultiPartUpload();
            }
            catch(Exception ex)
            {
                UploadFailed(ex.Message);
            }
        }

        private void startButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Start();
        }
    }
}
