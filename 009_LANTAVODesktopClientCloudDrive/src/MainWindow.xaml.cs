/*
 * Hosts the cloud drive main window for the user whose session key arrives on the command line.
 * GetArgs reads the key from App.My_CommandArg, and UserSession turns it into the static
 * DriveUtils.CurrentUser, which the window and DataGridEntity read. The sidebar borders swap one
 * of three list controls into panel and highlight the chosen entry. The upload and download
 * counters follow the lists' CountChanged events. A WndProc hook accepts arguments that a second
 * launch forwards and rebuilds the window for a different user. The file also defines the row
 * model, the user holder, a themed tab item and the download event arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Services;
using LANTAVO.Desktop.Core;
using LANTAVO.Common.NativeMethods;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Client.CloudDrive {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : WindowBase {
        private FileListControl _fileListControl;
        private UploadFileListControl _uploadFileListControl;
        private DownloadFileListControl _downloadFileListControl;
        /// <summary>
        /// An empty string means that no session key was given.
        /// </summary>
        private string sessionKey = "";

        public MainWindow() {
            // CurrentUser must be set before the language load, which reads its Language. Both
            // steps run before InitializeComponent, so the localized resources exist when the XAML
            // is built.
            sessionKey = GetArgs();
            DriveUtils.CurrentUser = UserSession.GetCurrent(sessionKey);
            string[] lanRef = new string[] {
                "LANTAVO.Desktop.RestfulService",
                "LANTAVO.Desktop.Document",
                "LANTAVO.Desktop.Client.CloudDrive",
                "LANTAVO.Desktop.Components.Core",
                "LANTAVO.Desktop.WPF.Utility",
                "LANTAVO.Desktop.Core"
            };
            LoadLanguageHelper.TryLoadCurrentLanguage(DriveUtils.CurrentUser.Language, lanRef);
            InitializeComponent();
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e) {
            App.MainWindow = this;
            // Shows the Login prompt and hides the welcome text when there is no key or the
            // session has no UserId. WndProc makes welcome visible again before it reruns this
            // method.
            if (string.IsNullOrEmpty(sessionKey) || string.IsNullOrEmpty(DriveUtils.CurrentUser.UserId)) {
                this.userName.Text = this.TryFindResource("Login") as string;
                this.welcome.Visibility = Visibility.Collapsed;
            }
            else {
                this.userName.Text = DriveUtils.CurrentUser.UserNickName;
            }
            // Each call builds new list controls, so a user switch through WndProc replaces the
            // previous lists and their counts.
            _fileListControl = new FileListControl();
            _fileListControl.Download += _fileListControl_Download;

            _uploadFileListControl = new UploadFileListControl();
            _uploadFileListControl.InitUnuploadFile();

            _downloadFileListControl = new DownloadFileListControl();
            _downloadFileListControl.ParentWindow = this;
            _downloadFileListControl.InitUndownloadFile();

            // Shows the unfiltered file list by default, the same view as the "All" entry.
            SetControl(_fileListControl);
            _fileListControl.InitData();
            // The counters are filled once here; the CountChanged handlers subscribed below keep
            // them current afterwards.
            UpdateUploadNum(_uploadFileListControl.Count);
            UpdateDownloadNum(_downloadFileListControl.Count);



            this._uploadFileListControl.CountChanged += new EventHandler(_uploadFileListControl_CountChanged);
            this._downloadFileListControl.CountChanged += new EventHandler(_downloadFileListControl_CountChanged);
        }
        /// <summary>
        /// Returns the "sessionKey" argument, or "" when there are no arguments, no such key, or
        /// the lookup throws.
        /// </summary>
        private string GetArgs() {
            if (App.My_CommandArg != null && App.My_CommandArg.ArgPairs.Count > 0) {
                try {
                    if (App.My_CommandArg.ArgPairs.ContainsKey("sessionKey")) {
                        return App.My_CommandArg.ArgPairs["sessionKey"];
                    }
                }
                catch {

                }
            }
            return "";
        }

        /// <summary>
        /// A second launch (App) forwards its command line here as WM_COPYDATA. When its session
        /// holds another user than the one shown (or none was), that user is loaded and the lists
        /// are rebuilt for it.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            var source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            if (source != null) {
                source.AddHook(WndProc);
            }
        }

        /// <summary>
        /// Handles only WM_COPYDATA and leaves every other message unhandled. The forwarded text is
        /// split on spaces and parsed. The window switches only when the key resolves to a user
        /// whose UserId differs from the current one: with current "u1", a key for "u2" rebuilds
        /// the window, while a key for "u1" or an empty key changes nothing except My_CommandArg.
        /// </summary>
        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wideParam, IntPtr longParam, ref bool handled) {
            if (msg == User32.WM_COPYDATA) {
                User32.CopyDataStruc cds = (User32.CopyDataStruc)System.Runtime.InteropServices.Marshal.PtrToStructure(longParam, typeof(User32.CopyDataStruc));
                if (!string.IsNullOrEmpty(cds.lpData)) {
                    App.My_CommandArg = LANTAVO.Common.Command.CommandLine.Parse(cds.lpData.Split(' '));
                    var newSessionKey = GetArgs();
                    var user = newSessionKey == "" ? null : UserSession.GetCurrent(newSessionKey);
                    if (user != null && user.UserId != DriveUtils.CurrentUser.UserId) {
                        sessionKey = newSessionKey;
                        DriveUtils.CurrentUser = user;
                        this.welcome.Visibility = Visibility.Visible;
                        // Passes null event arguments, which WindowBase_Loaded does not read.
                        WindowBase_Loaded(this, null);
                    }
                }
                // Marked handled even when the forwarded text is empty.
                handled = true;
            }
            return IntPtr.Zero;
        }

        void _uploadFileListControl_CountChanged(object sender, EventArgs e) {
            UpdateUploadNum(_uploadFileListControl.Count);
        }

        void _downloadFileListControl_CountChanged(object sender, EventArgs e) {
            UpdateDownloadNum(_downloadFileListControl.Count);
        }

        void _fileListControl_Download(object sender, DownloadEventArgs e) {

            // Queues the download in the download list, then updates the counter at once.
            _downloadFileListControl.DownloadFile(e.SavePath, e.CloudFileMetadata);
            UpdateDownloadNum(_downloadFileListControl.Count);
        }

        private void UpdateDownloadNum(int count) {
            // A count of 3 is shown as "(3)".
            this.txtNumDownload.Text = string.Format("({0})", count);
        }

        private void UpdateUploadNum(int count) {
            this.txtNumUpload.Text = string.Format("({0})", count);
        }

        private void SetControl(UserControl control) {
            this.panel.Children.Clear();
            this.panel.Children.Add(control);
        }

        private void WindowBase_Closed(object sender, EventArgs e) {
            // Closing the main window ends the whole application.
            Application.Current.Shutdown();
        }

        private void borderAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // The Tag values "All", "File", "Image", "Upload" and "Download" must match the
            // strings that SetState compares.
            var index = (sender as Border).Tag.ToString();
            SetState(index);
            SetControl(_fileListControl);
            _fileListControl.InitData();
        }

        /// <summary>
        /// Highlights the entry whose tag equals index and resets every other entry. An index that
        /// matches no entry leaves all of them unhighlighted.
        /// </summary>
        private void SetState(string index) {
            borderAll.Background = index == "All" ? (Brush)new BrushConverter().ConvertFromString("#FF7581AA") : Brushes.Transparent;
            txtAll.Foreground = index == "All" ? Brushes.White : Brushes.Black;
            borderFile.Background = index == "File" ? (Brush)new BrushConverter().ConvertFromString("#FF7581AA") : Brushes.Transparent;
            txtFile.Foreground = index == "File" ? Brushes.White : Brushes.Black;
            borderImages.Background = index == "Image" ? (Brush)new BrushConverter().ConvertFromString("#FF7581AA") : Brushes.Transparent;
            txtImage.Foreground = index == "Image" ? Brushes.White : Brushes.Black;
            borderUpload.Background = index == "Upload" ? (Brush)new BrushConverter().ConvertFromString("#FF7581AA") : Brushes.Transparent;
            txtUpload.Foreground = index == "Upload" ? Brushes.White : Brushes.Black;
            txtNumUpload.Foreground = index == "Upload" ? Brushes.White : Brushes.Black;
            borderDownload.Background = index == "Download" ? (Brush)new BrushConverter().ConvertFromString("#FF7581AA") : Brushes.Transparent;
            txtDownload.Foreground = index == "Download" ? Brushes.White : Brushes.Black;
            txtNumDownload.Foreground = index == "Download" ? Brushes.White : Brushes.Black;
        }

        private void borderFile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var index = (sender as Border).Tag.ToString();
            SetState(index);
            SetControl(_fileListControl);
            // Reuses the same file list control, reloaded with a type filter.
            _fileListControl.InitData(FileType.File);
        }

        private void borderImages_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var index = (sender as Border).Tag.ToString();
            SetState(index);
            SetControl(_fileListControl);
            _fileListControl.InitData(FileType.Image);
        }

        private void borderUpload_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var index = (sender as Border).Tag.ToString();
            SetState(index);
            // The upload and download views only swap in their control, with no reload.
            SetControl(_uploadFileListControl);
        }

        private void borderDownload_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var index = (sender as Border).Tag.ToString();
            SetState(index);
            SetControl(_downloadFileListControl);
        }

        private void Upload_Click(object sender, RoutedEventArgs e) {
            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Multiselect = false;
            dialog.Title = this.TryFindResource("SelectFile") as string;
            dialog.Filter = this.TryFindResource("Format") as string;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                var filePath = dialog.FileName;
                // A single chosen file is queued in the upload list as FileType.File.
                _uploadFileListControl.UploadFile(filePath, "", FileType.File);
                UpdateUploadNum(_uploadFileListControl.Count);
            }
        }
    }

    /// <summary>
    /// A grid row model. ListFile holds the CloudFileMetadata items behind the row, and the
    /// metadata constructor copies its fields from that one file. Only IsSelect raises
    /// PropertyChanged, so changes to the other properties do not refresh bound controls.
    /// </summary>
    internal class DataGridEntity : INotifyPropertyChanged {
        private bool isSelect;
        public DataGridEntity() {
            ListFile = new List<CloudFileMetadata>();
        }
        public DataGridEntity(CloudFileMetadata file)
            : this() {
            FileName = file.Name;
            FileSize = file.Length;
            FileType = file.FileType;
            MD5 = file.Md5;
            CreateTime = file.CreateTime;
            ListFile.Add(file);
        }
        public List<CloudFileMetadata> ListFile { get; set; }
        public bool IsSelect {
            get { return isSelect; }
            set {
                isSelect = value;
                if (this.PropertyChanged != null) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsSelect"));
                }
            }
        }
        public FileType FileType { get; set; }
        public string FileName { get; set; }
        public DateTime CreateTime { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public string From {
            get {
                return GetFromString();
            }
        }

        /// <summary>
        /// Builds one line per file in ListFile. A file the current user sent shows ToUserName; any
        /// other file shows FromUserName. DriveUtils.CurrentUser must already be set.
        /// </summary>
        private string GetFromString() {
            StringBuilder sb = new StringBuilder();
            foreach (var item in ListFile) {
                string strFromUser;
                if (item.FromUserId == DriveUtils.CurrentUser.UserId) {
                    strFromUser = string.Format("发给{0}", item.ToUserName);
                } else {
                    strFromUser = string.Format("来自{0}", item.FromUserName);
                }
                sb.AppendLine(strFromUser);
            }
            return sb.ToString();
        }

        public long FileSize { get; set; }
        /// <summary>
        /// A file over 100 MiB (104,857,600 bytes) is due 7 days after CreateTime, and any other
        /// file after 30 days. A 200 MB file created on day X is due on X+7, while a file of
        /// exactly 104,857,600 bytes gets X+30.
        /// </summary>
        public DateTime DueTime {
            get {
                if (FileSize > 100 * 1024 * 1024) {
                    return CreateTime.AddDays(7);
                }
                return CreateTime.AddDays(30);
            }
        }
        public string MD5 { get; set; }
    }

    internal class DriveUtils {
        /// <summary>
        /// Set by MainWindow in its constructor and again when WndProc switches users.
        /// </summary>
        public static UserSession CurrentUser { get; set; }
    }

    public class MyTabItem : TabItem {
        /// <summary>
        /// Registered with an empty PropertyMetadata, so ThemeColor is null until it is set.
        /// </summary>
        public static readonly DependencyProperty ThemeColorProperty = DependencyProperty.Register("ThemeColor", typeof(SolidColorBrush), typeof(MyTabItem), new PropertyMetadata());
        public SolidColorBrush ThemeColor {
            get { return (SolidColorBrush)GetValue(ThemeColorProperty); }
            set { SetValue(ThemeColorProperty, value); }
        }
    }

    /// <summary>
    /// Carries the save path and the file metadata from FileListControl's Download event to the
    /// download list.
    /// </summary>
    internal class DownloadEventArgs : EventArgs {
        public string SavePath { get; set; }
        public CloudFileMetadata CloudFileMetadata { get; set; }
    }
}
