/*
 * Shows one chat file offer and drives an IDocumentDownloader through offer, receive, download,
 * pause, continue, failure and cancel. The constructor subscribes to the downloader's four events
 * and fills the name, size and progress from the record. DownloadFile shows Receive. The Receive
 * button stores the chosen save path in _fileMetadata and raises TransmissionChanged.
 * StartDownload later copies the cloud ids into that same record and starts the multipart
 * download. Every event handler goes through Dispatcher.Invoke before it touches the controls, and
 * StatusKey keeps the resource key of the status text so that a language reload can look it up
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.MessageCenter;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// A file offered in the chat: the user receives (the sender is asked to upload) or refuses it;
    /// once the sender's upload is done TransmissionPanel.StartDownload runs the download.
    /// </summary>
    public partial class DownloadControl : UserControl
    {
        /// <summary>
        /// The record the downloader was created with; the cloud ids and the save path are written into it.
        /// </summary>
        private FileDownloadRecord _fileMetadata;
        private IDocumentDownloader _documentDownloader;

        public DownloadControl(FileDownloadRecord fileMetadata, IDocumentDownloader documentDownloader)
        {
            InitializeComponent();
            _fileMetadata = fileMetadata;
            _documentDownloader = documentDownloader;
            _documentDownloader.ProgressChanged += _documentDownloader_ProgressChanged;
            _documentDownloader.SpeedChanged += _documentDownloader_SpeedChanged;
            _documentDownloader.Failed += _documentDownloader_Failed;
            _documentDownloader.Completed += _documentDownloader_Completed;
            // InitData reads the record's TransmissionStatus, so a record that already has
            // progress shows it at once; for example, 512 of 2048 bytes shows a bar at 25.
            InitData();
        }

        /// <summary>
        /// Raised when the user receives the file (RequestAccepted, Identify = MD5).
        /// </summary>
        public event EventHandler<TransmissionChangedEventArgs> TransmissionChanged;

        /// <summary>
        /// True once the user has received the file; a cancel before that is a refusal.
        /// </summary>
        public bool IsStart { get; private set; }

        /// <summary>
        /// contiuButton reads this state to choose between resuming a pause and starting the
        /// download again.
        /// </summary>
        public ProcessState ProcessState
        {
            get { return _documentDownloader.ProcessState; }
        }

        /// <summary>
        /// Resource key of the text in speedText, looked up again by ReloadMultiLanguage; empty while a speed is shown.
        /// </summary>
        private string StatusKey { get; set; }

        /// <summary>
        /// The file is offered: Receive and Cancel (refuse) are shown.
        /// </summary>
        public void DownloadFile(FileDownloadRecord record)
        {
            startButton.Visibility = Visibility.Visible;
            pauseButton.Visibility = Visibility.Collapsed;
            contiuButton.Visibility = Visibility.Collapsed;
            SetStatus("WaitReceive");
        }

        /// <summary>
        /// The sender's upload is done: the record carries the cloud file ids and the download starts.
        /// </summary>
        public void StartDownload(FileDownloadRecord record)
        {
            // Only these three fields come from the argument. LocalPath, set earlier by the
            // Receive button, stays as it is in _fileMetadata.
            _fileMetadata.CloudFileId = record.CloudFileId;
            _fileMetadata.FileId = record.FileId;
            _fileMetadata.FileName = record.FileName;
            startButton.Visibility = Visibility.Collapsed;
            pauseButton.Visibility = Visibility.Visible;
            contiuButton.Visibility = Visibility.Collapsed;
            SetStatus("Wait");
            try
            {
                // An exception thrown while starting is reported through DownloadFailed, the same
                // way as the downloader's Failed event.
                _documentDownloader.AsynMultiPartDownload();
            }
            catch (Exception ex)
            {
                DownloadFailed(ex.Message);
            }
        }

        /// <summary>
        /// The cancel button calls this with the default true, so needSendMsg is false only for
        /// callers that pass it.
        /// </summary>
        public void Cancel(bool needSendMsg = true)
        {
            _documentDownloader.CancelDownload(needSendMsg);
        }

        internal void ReloadMultiLanguage()
        {
            // StatusKey is empty while a speed is shown, so a language reload leaves the "KB/S"
            // text alone and only re-translates status texts.
            if (!string.IsNullOrWhiteSpace(StatusKey))
            {
                speedText.Text = TryFindResource(StatusKey) as string;
            }
        }

        private void SetStatus(string key)
        {
            StatusKey = key;
            speedText.Text = TryFindResource(key) as string;
        }

        private void InitData()
        {
            long total = _fileMetadata.TransmissionStatus.TotalBytes;
            fileName.ToolTip = fileName.Text = _fileMetadata.FileName;
            totalBytes.Text = DocumentUtils.GetSizeText(total, total);
            completedBytes.Text = DocumentUtils.GetSizeText(_fileMetadata.TransmissionStatus.CompletedBytes, total);
            // The total > 0 test avoids a division by zero for an empty or unknown size; otherwise
            // the bar is completed / total * 100, for example 1024 / 4096 gives 25.
            progressBar.Value = total > 0 ? (double)_fileMetadata.TransmissionStatus.CompletedBytes / total * 100 : 0;
        }

        private void _documentDownloader_ProgressChanged(object sender, ProgressEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Percentage is multiplied by 100 for the bar's 0 to 100 range; for example, 0.4
                // becomes 40.
                progressBar.Value = (double)(e.Percentage * 100);
                completedBytes.Text = DocumentUtils.GetSizeText(e.TransmissionStatus.CompletedBytes, _fileMetadata.TransmissionStatus.TotalBytes);
            }));
        }

        private void _documentDownloader_SpeedChanged(object sender, SpeedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Clearing the key marks the text as a live speed rather than a translatable
                // status.
                StatusKey = string.Empty;
                speedText.Text = e.Speed.ToString() + " KB/S";
            }));
        }

        private void _documentDownloader_Completed(object sender, DownloadingEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // With every button hidden, a finished download cannot be paused, continued or
                // cancelled from this control.
                startButton.Visibility = Visibility.Collapsed;
                pauseButton.Visibility = Visibility.Collapsed;
                contiuButton.Visibility = Visibility.Collapsed;
                cancelButton.Visibility = Visibility.Collapsed;
                SetStatus("DownloadSuccess");
            }));
        }

        private void _documentDownloader_Failed(object sender, DownloadingEventArgs e)
        {
            DownloadFailed(e.Message);
        }

        /// <summary>
        /// The downloader is reset; Continue starts the download again.
        /// </summary>
        private void DownloadFailed(string error)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // Pause is replaced by Continue, so after a failure the user can only retry or
                // cancel.
                SetStatus("DownloadFailed");
                pauseButton.Visibility = Visibility.Collapsed;
                contiuButton.Visibility = Visibility.Visible;
                // Reset runs before the message box is shown. A later Continue checks
                // ProcessState, and unless the state is Paused it starts the download again
                // through AsynMultiPartDownload.
                _documentDownloader.Reset();
                ScpMessageBox.Show(TryFindResource("DownloadFailedMSG") as string + error, MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// Receive: the save path is chosen, then the sender is told to upload.
        /// </summary>
        private void startButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.RestoreDirectory = true;
            dialog.FileName = _fileMetadata.FileName;
            // If the user dismisses the dialog, the offer stays as it was and no event is raised.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            _fileMetadata.LocalPath = dialog.FileName;
            // Once IsStart is true, a later cancel no longer counts as a refusal of the offer.
            IsStart = true;
            startButton.Visibility = Visibility.Collapsed;
            SetStatus("Wait");

            // The control only builds this DocMessage and hands it to TransmissionChanged
            // listeners; sending it is left to them.
            DocMessage message = new DocMessage("");
            message.DocMessageType = DocMessageType.RequestAccepted;
            message.Identify = _fileMetadata.MD5;
            message.FileName = _fileMetadata.FileName;
            message.Content = TryFindResource("Received") as string + _fileMetadata.FileName;
            if (TransmissionChanged != null)
            {
                TransmissionChanged(this, new TransmissionChangedEventArgs(message));
            }
        }

        private void pauseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pausing hides Pause and shows Continue, and the InPause status key survives a
            // language reload.
            _documentDownloader.PauseDownload();
            pauseButton.Visibility = Visibility.Collapsed;
            contiuButton.Visibility = Visibility.Visible;
            SetStatus("InPause");
        }

        private void contiuButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pauseButton.Visibility = Visibility.Visible;
            contiuButton.Visibility = Visibility.Collapsed;
            SetStatus("Wait");
            try
            {
                // A Paused download resumes. Any other state, such as the one after a failure
                // reset, restarts the whole multipart download.
                if (_documentDownloader.ProcessState == ProcessState.Paused)
                {
                    _documentDownloader.ContinueDownload();
                }
                else
                {
                    _documentDownloader.AsynMultiPartDownload();
                }
            }
            catch (Exception ex)
            {
                DownloadFailed(ex.Message);
            }
        }

        private void cancelButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The cancel button always calls Cancel with its default, needSendMsg true.
            Cancel();
        }
    }
}
