/*
 * Shows and runs the upload of one local file in a single row. A BackgroundWorker runs
 * IDocumentManager.UploadFileFast off the UI thread and receives the worker so the upload can
 * report progress and check for cancellation. The progress percentages drive the bar. A successful
 * run raises Completed, and a click on the cancel button raises Cancel at once. Only the
 * two-argument constructor creates the worker and fills the row, so Upload depends on it.
 */
using LANTAVO.Desktop.Document;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using LANTAVO.Desktop.Components.Core.Control;
using System.Diagnostics;

namespace LANTAVO.Desktop.Client.CloudDrive {
    /// <summary>
    /// UploaderFastControl.xaml 的交互逻辑
    /// </summary>
    public partial class UploaderFastControl : UserControl {
        private IDocumentManager _docManager;
        private LocalUploaderFile _localFile;
        private BackgroundWorker _bgWorker;

        public event EventHandler<UploadEventArgs> Cancel;
        public event EventHandler<UploadEventArgs> Completed;

        public UploaderFastControl() {
            InitializeComponent();
        }

        public UploaderFastControl(LocalUploaderFile file, IDocumentManager documentManager)
            : this() {
            _localFile = file;
            _docManager = documentManager;
            _bgWorker = new BackgroundWorker();
            InitData();
        }

        private void InitData() {
            _bgWorker.WorkerReportsProgress = true;
            _bgWorker.WorkerSupportsCancellation = true;
            _bgWorker.DoWork += new DoWorkEventHandler(_bgWorker_DoWork);
            _bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_bgWorker_RunWorkerCompleted);
            _bgWorker.ProgressChanged += new ProgressChangedEventHandler(_bgWorker_ProgressChanged);
            fileName.Text = _localFile.CloudFileMetadata.Name;
            totalBytes.Text = DocumentUtils.GetSizeText(_localFile.CloudFileMetadata.Length, _localFile.CloudFileMetadata.Length);
            completedBytes.Text = DocumentUtils.GetSizeText(_localFile.CompletedBytes, _localFile.CloudFileMetadata.Length);
            // Stores the progress as a percent from 0 to 100, so 25 of 100 bytes gives 25. A
            // zero-length file shows 0 instead of dividing by zero.
            progressBar.Value = _localFile.CloudFileMetadata.Length > 0 ? (double)_localFile.CompletedBytes / _localFile.CloudFileMetadata.Length * 100 : 0;
        }

        public void Upload() {
            // BackgroundWorker throws if Upload is called again while a run is still busy.
            _bgWorker.RunWorkerAsync();
        }

        void _bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            this.Dispatcher.Invoke(new Action(() => {
                // The percentages come from ReportProgress calls on the worker passed to
                // UploadFileFast.
                progressBar.Value = e.ProgressPercentage;
            }));
        }

        void _bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // A failed upload has already shown its error in DoWork, and a cancelled one has raised
            // Cancel; neither is marked completed.
            if (e.Error != null || e.Cancelled) return;
            this.Dispatcher.Invoke(new Action(() => {
                completedBytes.Text = DocumentUtils.GetSizeText(_localFile.CloudFileMetadata.Length, _localFile.CloudFileMetadata.Length);
                speedText.Text = this.TryFindResource("UploadCompleted1") as string;
                cancelButton.IsEnabled = false;
            }));
            if (Completed != null) {
                Completed(this, new UploadEventArgs() { LocalUploaderFile = _localFile, IsSegment=false});
            }
        }

        void _bgWorker_DoWork(object sender, DoWorkEventArgs e) {
            this.Dispatcher.Invoke(new Action(() => {
                speedText.Text = this.TryFindResource("Uploading") as string;
            }));
            var bgworker = sender as System.ComponentModel.BackgroundWorker;
            // The upload runs on the worker thread; only the controls are updated through the
            // Dispatcher. An exception from UploadFileFast is shown here and rethrown, so
            // RunWorkerCompleted sees it in e.Error.
            try {
                _docManager.UploadFileFast(bgworker, _localFile);
            }
            catch (Exception ex) {
                this.Dispatcher.Invoke(new Action(() => {
                    speedText.Text = this.TryFindResource("UploadFailed") as string;
                    ScpMessageBox.Show(Window.GetWindow(this), (this.TryFindResource("UploadERROR") as string)+ ex.Message, MessageBoxImage.Error);
                }));
                throw;
            }
            // A cancel clicked during the upload makes RunWorkerCompleted see e.Cancelled.
            e.Cancel = bgworker.CancellationPending;
        }

        private void cancelButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // CancelAsync only sets CancellationPending, and the upload stops only when
            // UploadFileFast checks it. Cancel is raised right away, before the worker finishes.
            _bgWorker.CancelAsync();
            if (Cancel != null) {
                Cancel(this, new UploadEventArgs() { LocalUploaderFile = _localFile,IsSegment=false });
            }
        }
        private void openButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // The "/select," switch opens Explorer with the file selected.
            Process.Start("explorer.exe", "/select," + _localFile.LocalPath);   //打开带有文件浏览器
        }
    }
}
