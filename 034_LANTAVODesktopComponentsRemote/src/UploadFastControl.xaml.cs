/*
 * Shows one file's upload in a small panel and runs the upload on a BackgroundWorker. The
 * two-argument constructor stores the file and the document manager, wires the worker's events,
 * and fills in the name, size and status texts. Upload then starts the worker, and its DoWork
 * hands the transfer to the document manager's UploadFileFast. Progress is copied onto the
 * progress bar. The outcome is reported through the Cancel event from the cancel button, or
 * through the Completed event after a successful run. Control updates from DoWork go through the
 * Dispatcher because DoWork runs off the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Components.Core.Control;
using System.ComponentModel;
using LANTAVO.Desktop.RestfulService.CloudDrive;

namespace LANTAVO.Desktop.Components.Remote
{
    public partial class UploadFastControl : UserControl
    {
        #region Variable

        /// <summary>
        /// 文档管理器
        /// </summary>
        private IDocumentManager _docManager;

        /// <summary>
        /// 要上传的文件
        /// </summary>
        private LocalUploaderFile _localFile;

        /// <summary>
        /// 上传文件
        /// </summary>
        private BackgroundWorker _bgWorker;

        #endregion Variable

        public event EventHandler<UploadEventArgs> Cancel;

        public event EventHandler<UploadEventArgs> Completed;

        public UploadFastControl()
        {

            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri("/LANTAVO.Desktop.Components.Remote;component/Resources/Language/zh_CN.xaml", UriKind.Relative);
            // Overwrites the first merged dictionary of the whole application with the zh_CN
            // strings, so every TryFindResource lookup below resolves in that language; the
            // collection must already hold at least one entry or this index throws.
            Application.Current.Resources.MergedDictionaries[0] = dict;

            InitializeComponent();
        }

        public UploadFastControl(LocalUploaderFile file, IDocumentManager documentManager)
            : this()
        {
            _localFile = file;
            _docManager = documentManager;
            _bgWorker = new BackgroundWorker();
            // InitData needs _localFile and _bgWorker to be set first, since it reads the file's
            // metadata and wires the worker's events.
            InitData();
        }

        private void InitData()
        {
            _bgWorker.WorkerReportsProgress = true;
            _bgWorker.WorkerSupportsCancellation = true;
            _bgWorker.DoWork += _bgWorker_DoWork;
            _bgWorker.RunWorkerCompleted += _bgWorker_RunWorkerCompleted;
            _bgWorker.ProgressChanged += _bgWorker_ProgressChanged;

            fileName.Text = _localFile.CloudFileMetadata.Name;
            totalBytes.Text = DocumentUtils.GetSizeText(_localFile.CloudFileMetadata.Length, _localFile.CloudFileMetadata.Length);
            completedBytes.Text = DocumentUtils.GetSizeText(_localFile.CompletedBytes, _localFile.CloudFileMetadata.Length);
            speedText.Text = TryFindResource(LanguageRes.Resource.WaitUpload.ToString()) as String;
        }

        public void Upload()
        {
            // Only valid after the two-argument constructor, which creates the worker; calling it
            // again while the worker is still busy throws InvalidOperationException.
            _bgWorker.RunWorkerAsync();
        }

        void _bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    // The percentage comes from ReportProgress calls on the worker passed to
                    // UploadFileFast, which are allowed because InitData enables
                    // WorkerReportsProgress.
                    progressBar.Value = e.ProgressPercentage;
                }));
        }

        /// <summary>
        /// This runs after every finish, including a cancel or a failure. A failure has already
        /// been shown in DoWork and a cancel has raised Cancel, so neither is marked completed.
        /// </summary>
        void _bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled) return;
            this.Dispatcher.Invoke(new Action(() =>
                {
                    completedBytes.Text = DocumentUtils.GetSizeText(_localFile.CloudFileMetadata.Length, _localFile.CloudFileMetadata.Length);
                    speedText.Text = TryFindResource(LanguageRes.Resource.UploadCompleted.ToString()) as String;
                }));
            speedText.Text = TryFindResource(LanguageRes.Resource.UploadCompleted.ToString()) as String;
            cancelButton.IsEnabled = false;
            if (Completed != null)
            {
                // IsSegment is false in both events this control raises.
                Completed(this, new UploadEventArgs() { LocalUploaderFile = _localFile, IsSegment = false });
            }
        }

        void _bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    speedText.Text = TryFindResource(LanguageRes.Resource.Uploading.ToString()) as String;
                }));
            BackgroundWorker worker = sender as BackgroundWorker;
            // The upload runs on the worker thread; only the controls are updated through the
            // Dispatcher. Upload errors are shown to the user here and rethrown, so
            // RunWorkerCompleted receives them in e.Error.
            try
            {
                _docManager.UploadFileFast(worker, _localFile);
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        speedText.Text = TryFindResource(LanguageRes.Resource.UploadFailed.ToString()) as String;
                        ScpMessageBox.Show(TryFindResource(LanguageRes.Resource.UploadERRORMSG.ToString()) as String + ex.Message, MessageBoxImage.Error);
                    }));
                throw;
            }
            // A cancel clicked during the upload makes RunWorkerCompleted see e.Cancelled.
            e.Cancel = worker.CancellationPending;
        }

        private void cancelButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only sets CancellationPending, which is allowed because InitData enables
            // WorkerSupportsCancellation; the running transfer stops early only if UploadFileFast
            // checks that flag, yet Cancel is raised at once, before the worker finishes.
            _bgWorker.CancelAsync();
            if (Cancel != null)
            {
                Cancel(this, new UploadEventArgs() { LocalUploaderFile = _localFile, IsSegment = false });
            }
        }
    }
}
