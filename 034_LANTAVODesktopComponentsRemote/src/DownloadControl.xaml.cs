/*
 * Shows one file transfer row and drives an IDocumentDownloader from it. The two-argument
 * constructor stores the record and the downloader and subscribes to the downloader's speed,
 * progress, failure and completion events. Each of those handlers runs its UI update on the
 * control's dispatcher. On Loaded, InitData fills the name, sizes and progress from the record.
 * Start asks for a save path when the record has none and then begins a multi-part download;
 * pause, continue and cancel call through to the downloader, and a failure resets it and shows the
 * start button again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Document;
using ProcessState = LANTAVO.Desktop.Document.ProcessState;
using FormsMessageBox = System.Windows.Forms.MessageBox;
using FormsMessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using FormsMessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using FormsMessageDialogResult = System.Windows.Forms.DialogResult;

namespace LANTAVO.Desktop.Components.Remote
{
    /// <summary>
    /// DownloadControl.xaml
    /// </summary>
    public partial class DownloadControl : UserControl
    {
        /// <summary>
        /// Read by InitData on Loaded and by the progress handler for the total size; only the
        /// two-argument constructor sets it, so that constructor must be used before the control is
        /// shown.
        /// </summary>
        private FileDownloadRecord _fileMetadata;

        private IDocumentDownloader _documentDownloader;
        public DownloadControl()
        {
            // Replaces the first merged dictionary of the whole application, not only this
            // control's, so keys such as Wait, Receive and DownloadSuccess resolve; the indexer
            // setter throws if the application has no merged dictionary yet.
            ResourceDictionary dicD = new ResourceDictionary();
            dicD.Source = new Uri("/LANTAVO.Desktop.Components.Remote;component/Resources/Language/zh_CN.xaml", UriKind.Relative);
            Application.Current.Resources.MergedDictionaries[0] = dicD;
            
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(DownloadControl_Loaded);
        }

        public IDocumentDownloader DocumentDownloader
        {
            get { return _documentDownloader; }
        }
        public DownloadControl(FileDownloadRecord fileMetadata, IDocumentDownloader documentDownloader)
            : this()
        {
            _fileMetadata = fileMetadata;
            _documentDownloader = documentDownloader;
            // Each handler wraps its UI work in Dispatcher.Invoke, which runs it on the control's
            // thread and blocks the raising thread until it finishes, so the handlers work
            // whichever thread raises them.
            _documentDownloader.SpeedChanged += new EventHandler<SpeedEventArgs>(documentDownloader_SpeedChanged);
            _documentDownloader.ProgressChanged += new EventHandler<ProgressEventArgs>(documentDownloader_ProgressChanged);
            _documentDownloader.Failed += new EventHandler<DownloadingEventArgs>(_documentDownloader_Failed);
            _documentDownloader.Completed += new EventHandler<DownloadingEventArgs>(_documentDownloader_Completed);
        }

        /// <summary>
        /// Hides all four buttons and leaves only the success text, so a finished row can no longer
        /// be started, paused or cancelled.
        /// </summary>
        void _documentDownloader_Completed(object sender, DownloadingEventArgs e) 
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                startButton.Visibility = Visibility.Hidden;
                pauseButton.Visibility = Visibility.Hidden;
                contiuButton.Visibility = Visibility.Hidden;
                cancelButton.Visibility = Visibility.Hidden;
                speedText.Text = this.TryFindResource("DownloadSuccess") as string;
            }), new object[] { });
        }

        void _documentDownloader_Failed(object sender, DownloadingEventArgs e)
        {
            this.DownloadFailed(e.Message);
        }

        /// <summary>
        /// Called by the Failed event and by the exceptions caught in Start and the continue
        /// handler. It resets the downloader and relabels the start button so the user can begin
        /// again, then shows the error after the localized prefix.
        /// </summary>
        private void DownloadFailed(string error)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                speedText.Text = this.TryFindResource("DownloadFailed") as string;
                startButton.Text = this.TryFindResource("Receive") as string;
                contiuButton.Visibility = Visibility.Hidden;
                pauseButton.Visibility = Visibility.Hidden;
                startButton.Visibility = Visibility.Visible;
                this._documentDownloader.Reset();
                ScpMessageBox.Show(this.TryFindResource("DownloadFailedMSG") as string + error, System.Windows.MessageBoxImage.Error);
            }), new object[] { });
        }

        /// <summary>
        /// Only puts the row into its waiting state with the start button visible; it does not call
        /// the downloader.
        /// </summary>
        public void DownloadFile()
        {
            contiuButton.Visibility = Visibility.Hidden;
            pauseButton.Visibility = Visibility.Hidden;
            startButton.Visibility = Visibility.Visible;
            speedText.Text = this.TryFindResource("Wait") as string;
        }

        void DownloadControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitData();
        }

        void documentDownloader_ProgressChanged(object sender, ProgressEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Percentage is a fraction scaled to the bar's 0–100 range: 0.4 becomes 40.
                progressBar.Value = (double)(e.Percentage * 100);
                // The completed amount comes from the event but the total from the stored record.
                completedBytes.Text = DocumentUtils.GetSizeText(e.TransmissionStatus.CompletedBytes, this._fileMetadata.TransmissionStatus.TotalBytes);
            }), new object[] { });
        }

        void documentDownloader_SpeedChanged(object sender, SpeedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                speedText.Text = e.Speed.ToString() + " KB/S";
            }), new object[] { });
        }

        private void InitData()
        {
            this.fileName.Text = this._fileMetadata.FileName;
            this.totalBytes.Text = DocumentUtils.GetSizeText(this._fileMetadata.TransmissionStatus.TotalBytes, this._fileMetadata.TransmissionStatus.TotalBytes);
            this.completedBytes.Text = DocumentUtils.GetSizeText(this._fileMetadata.TransmissionStatus.CompletedBytes, this._fileMetadata.TransmissionStatus.TotalBytes);
            // A total of 0 skips the division, which would give NaN or infinity, and leaves the
            // bar empty.
            if (this._fileMetadata.TransmissionStatus.TotalBytes > 0)
            {
                // The cast happens before the division, so fractions survive: 512 of 2048 bytes
                // gives 25 rather than 0.
                this.progressBar.Value = (double)this._fileMetadata.TransmissionStatus.CompletedBytes / this._fileMetadata.TransmissionStatus.TotalBytes * 100;
            }
            else
            {
                this.progressBar.Value = 0;
            }
        }



        private void pauseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this._documentDownloader.PauseDownload();
            pauseButton.Visibility = Visibility.Hidden;
            contiuButton.Visibility = Visibility.Visible;
            speedText.Text = this.TryFindResource("InPause") as string;
        }

        private void cancelButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        public void Cancel()
        {
            // Only asks the downloader to cancel; the buttons and text are not changed here.
            this._documentDownloader.CancelDownload();
        }

        private void contiuButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            speedText.Text =this.TryFindResource("Wait") as string;
            pauseButton.Visibility = Visibility.Visible;
            contiuButton.Visibility = Visibility.Hidden;
            try
            {
                // A paused transfer resumes. In any other state, such as after DownloadFailed has
                // reset the downloader, a new multi-part download starts.
                if (this._documentDownloader.ProcessState == ProcessState.Paused)
                {
                    this._documentDownloader.ContinueDownload();

                }
                else
                {
                    this._documentDownloader.AsynMultiPartDownload();
                }
            }
            catch (Exception ex)
            {
                // DownloadFailed undoes the button changes above by hiding pause and showing
                // start.
                DownloadFailed(ex.Message);
            }
        }

        private void Start()
        {
            pauseButton.Visibility = Visibility.Visible;
            contiuButton.Visibility = Visibility.Hidden;
            startButton.Visibility = Visibility.Hidden;
            try
            {
                // The dialog appears only when the record has no local path. The chosen path is
                // written into the record, so a later start skips the dialog.
                if (string.IsNullOrEmpty(_fileMetadata.LocalPath))
                {
                    System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
                    dialog.RestoreDirectory = true;
                    dialog.FileName = _fileMetadata.FileName;
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        _fileMetadata.LocalPath = dialog.FileName;
                    }
                    else
                    {
                        // A cancelled dialog restores the buttons changed at the top of Start.
                        pauseButton.Visibility = Visibility.Hidden;
                        startButton.Visibility = Visibility.Visible;
                        return;
                    }
                }
                // Reached only once a save path is set; a cancelled dialog returns above.
                _documentDownloader.AsynMultiPartDownload();
            }
            catch (Exception ex)
            {
                DownloadFailed(ex.Message);
            }
        }

        private void startButton_MouseLeftButtonDown(System.Object sender, MouseButtonEventArgs e)
        {
            Start();
        }
    }
}
