/*
 * A WPF window shows one tinyapp's details and lets the user rate it, comment on it and download
 * it. The Loaded handler makes a chain of service calls in order, each waited on for up to 5000 ms
 * on the UI thread: app data, labels, evaluation summary and, for a signed-in user, purchase
 * status and the user's own grade. Comments and screenshots are scheduled through
 * WindowTask.Delay. Their UI updates go through Dispatcher.Invoke, and screenshots are cached on
 * disk by file name and fetched with WebClient when missing or empty. Grade and comment posts are
 * followed by delayed reloads, and the download button passes several customer and price checks
 * before saving the file to a chosen folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using RestSharp;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Services.Folder;
using LANTAVO.Desktop.RestfulService.Account;
using LANTAVO.Desktop.RestfulService.Account.Implement;
using LANTAVO.Desktop.RestfulService.Account.Model;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.RestfulService.Tinyapp;
using LANTAVO.Desktop.WPF.Utility;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Module.Toolbox
{
    public partial class TinyappDetailWindow : WindowBase
    {
        /// <summary>
        /// Source name written with the download operation log entry.
        /// </summary>
        private const string LOG_NAME = "TinyappDetailWindow";

        /// <summary>
        /// Set only by the string constructor and used as the app id in every service call; the
        /// parameterless constructor leaves it null.
        /// </summary>
        private string _appId;

        /// <summary>
        /// Created in the Loaded handler, so every handler that uses it relies on Loaded having run
        /// first.
        /// </summary>
        private IEvaluationService _evaluationService;

        private ITinyappService _tinyappService;

        /// <summary>
        /// Assigned only when GetTinyApp returned data; btnDownload_Click reads IsFree, TinyappId
        /// and TinyappFilePath from it.
        /// </summary>
        private Tinyapp _app;

        /// <summary>
        /// Filled from the authentication status call in Loaded when both the access token and user
        /// id are non-empty; otherwise it stays false.
        /// </summary>
        private bool _isBuyed = false;

        public TinyappDetailWindow()
        {
            InitializeComponent();

            Loaded += TinyappDetailWindow_Loaded;
            // Pressing the left button makes the window non-resizable until release. The release
            // handler sets CanResize whenever the mode is NoResize, so any NoResize state becomes
            // CanResize after the first click.
            this.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    ResizeMode = System.Windows.ResizeMode.NoResize;
                }
            };
            this.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                if (ResizeMode == System.Windows.ResizeMode.NoResize)
                {
                    ResizeMode = System.Windows.ResizeMode.CanResize;
                }
            };
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the XAML and mouse handlers are set up
        /// before the app id is stored.
        /// </summary>
        public TinyappDetailWindow(string appId)
            : this()
        {
            this._appId = appId;
        }

        /// <summary>
        /// Posts the star control's grade for this app without awaiting the result. It then
        /// disables the control so the grade is not posted again, and schedules a summary reload
        /// after 1000 ms so the new average can be shown.
        /// </summary>
        private void GradeComfirmed(object sender, EventArgs e)
        {
            var s = sender as StarRank;
            this._evaluationService.PostGrade(ApplicationContext.Current.AccessToken,
                                              ApplicationContext.Current.UserId, 1, this._appId, s.Grade);
            this.starRankGrade.IsEnabled = false;
            WindowTask.Delay(() => this.ReloadtEvaluationSummary(), 1000);
        }

        private void TinyappDetailWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The grade event is subscribed here rather than in the constructor, so grading only
            // posts once the services below exist.
            this.starRankGrade.GradeComfirmed += this.GradeComfirmed;
            this._tinyappService = new TinyappService();
            this._evaluationService = new EvaluationService();
            var taskResult = this._tinyappService.GetTinyApp(ApplicationContext.Current.AccessToken, ApplicationContext.Current.UserId, this._appId);
            taskResult.Wait(5000);
            var app = taskResult.Result.Data;

            // With no app data the handler stops here: no labels, summary, comments, screenshots,
            // control disabling or view log, and _app stays null.
            if (app == null)
            {
                return;
            }

            this.lbAppName.Content = app.TinyappName;
            // The icon is looked up by its file name alone, whatever folder path the server sends.
            this.imgAppIcon.Source = IconUtils.ReadIcon(Path.GetFileName(app.TinyappIconName));
            this.lbReleaseDate.Content = app.TinyappReleaseDate.ToString();
            this.lbLatestVersion.Content = app.TinyappLatestVersion;
            this.lbFileSize.Content = this.FormatFileSize(app.TinyappFileSize);
            this.tblDescription.Text = app.TinyappDescription;
            this._app = app;
            var labelTask = this._tinyappService.GetTinyAppLabels(ApplicationContext.Current.AccessToken,
                                                                ApplicationContext.Current.UserId, this._appId);
            labelTask.Wait(5000);
            var labelList = labelTask.Result.Data;

            if (labelList != null)
            {
                foreach (var item in labelList)
                {
                    // Each label id picks a resource named "imgTinyappLabel" plus the id.
                    // TryFindResource returns null for an unknown key, and the Image is still
                    // added without a source.
                    var currentImage = this.TryFindResource("imgTinyappLabel" + item.TinyappLabelId) as BitmapImage;
                    this.spLabel.Children.Add(new System.Windows.Controls.Image
                    {
                        Source = currentImage,
                        Height = 15.5,
                        Margin = new Thickness(0, 0, 5, 0)
                    });
                }
            }
            var summaryTask = this._evaluationService.GetEvaluationSummary(ApplicationContext.Current.AccessToken, ApplicationContext.Current.UserId, 1, this._appId);
            summaryTask.Wait(5000);

            var sumary = summaryTask.Result.Data;
            if (sumary != null)
            {
                this.lbGradeAvg.Content = sumary.GradeAvg;
                this.srAvg.Grade = sumary.GradeAvg;
                this.lbRankPeopleCount.Content = sumary.GradeTotalCount;
                this.lbCommentTotalCount.Content = sumary.CommentTotalCount;
            }

            // Only a signed-in user, with both token and user id non-empty, gets purchase status
            // and their own grade.
            if (!string.IsNullOrEmpty(ApplicationContext.Current.AccessToken) && !string.IsNullOrEmpty(ApplicationContext.Current.UserId))
            {
                var userGradeResult = this._tinyappService.GetTinyAppAuthenticationStatus(ApplicationContext.Current.AccessToken,
                                                                        ApplicationContext.Current.UserId, ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode, this._appId);
                userGradeResult.Wait(5000);

                this._isBuyed = userGradeResult.Result.Data;

                var gradeTask = this._evaluationService.GetPrivateStatus(ApplicationContext.Current.AccessToken, ApplicationContext.Current.UserId, 1, this._appId);
                gradeTask.Wait(5000);

                var gs = gradeTask.Result.Data;

                // A grade the user already gave is shown and locked so it cannot be changed.
                if (gs != null && gs.Graded)
                {
                    this.starRankGrade.Grade = gs.Grade;
                    this.starRankGrade.IsEnabled = false;
                }
            }
            // Comments load after 1500 ms and screenshots after 1 ms. The screenshot string is
            // split on ';', so "a.png;b.png" gives two entries, and a trailing ';' adds an empty
            // entry that gets an Image with no source.
            WindowTask.Delay(() => this.LoadComment(), 1500);
            WindowTask.Delay(
                () => {
                    this.LoadtImages(app.TinyappScreenshots.Split(';'));
                },1);

            // An anonymous user cannot comment or grade.
            if (string.IsNullOrEmpty(ApplicationContext.Current.AccessToken) || string.IsNullOrEmpty(ApplicationContext.Current.UserId))
            {
                this.btnComment.IsEnabled = false;
                this.starRankGrade.IsEnabled = false;
                this.tbxCommentInput.IsEnabled = false;
            }

            // Records a view of this app, using the OperateType member's name as the operation.
            RecordLogWriteHelper.AddOperationLog(app.TinyappId, OperateType.视图.ToString(), "RecordWriteHelper");
        }

        /// <summary>
        /// Repeats the summary fetch from Loaded but marshals the label updates through the
        /// Dispatcher, because it runs from WindowTask.Delay callbacks. A null summary leaves the
        /// shown values as they were.
        /// </summary>
        private void ReloadtEvaluationSummary()
        {
            var summaryTask = this._evaluationService.GetEvaluationSummary(ApplicationContext.Current.AccessToken, ApplicationContext.Current.UserId, 1, this._appId);
            summaryTask.Wait(5000);
            var summary = summaryTask.Result.Data;

            if (summary != null)
            {
                this.Dispatcher.Invoke(new Action(() => {
                    this.lbGradeAvg.Content = summary.GradeAvg;
                    this.srAvg.Grade = summary.GradeAvg;
                    this.lbRankPeopleCount.Content = summary.GradeTotalCount;
                    this.lbCommentTotalCount.Content = summary.CommentTotalCount;
                }));
            }
        }

        /// <summary>
        /// Creates one styled Image per path inside a single Dispatcher call and adds them to
        /// spSlider in the given order. Each source is filled by LoadImage, which may finish later
        /// when a download is needed.
        /// </summary>
        private void LoadtImages(string[] imgPaths)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                foreach (var imgPath in imgPaths)
                {
                    var image = new System.Windows.Controls.Image();
                    image.Style = (Style)this.TryFindResource("slideImage");
                    this.spSlider.Children.Add(image);

                    this.LoadImage(image, imgPath);
                }
            }));
        }

        /// <summary>
        /// The cache file is named only by the path's file name, inside FolderService's image
        /// folder, and the URL is TinyAppServiceSApi with the path appended as given. For example,
        /// "shots/a.png" maps to cache file "a.png". Two paths with the same file name share one
        /// cache file, and a blank file name leaves the Image empty.
        /// </summary>
        private void LoadImage(System.Windows.Controls.Image img, string imgPath)
        {
            string imgName = Path.GetFileName(imgPath);
            string imgUrl = ApplicationParameter.TinyAppServiceSApi + imgPath;

            if (!string.IsNullOrWhiteSpace(imgName))
            {
                FolderService folderService = new FolderService();
                String imgFolder = folderService.GetImageFolder();
                String localImageFilePath = Path.Combine(imgFolder, imgName);

                if (File.Exists(localImageFilePath))
                {
                    FileInfo fileInfo = new FileInfo(localImageFilePath);

                    // A zero-length cached file counts as missing and is downloaded again.
                    if (fileInfo.Length > 0)
                    {
                        img.Source = this.ReadImageFromFile(localImageFilePath);
                    }
                    else
                    {
                        this.DownloadImage(img, imgUrl, localImageFilePath);
                    }
                }
                else
                {
                    this.DownloadImage(img, imgUrl, localImageFilePath);
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous download into the cache path and, on success, sets the image
        /// source on the image's own dispatcher. A cancelled or failed download leaves the image
        /// without a source. If starting the download throws, the exception is caught and the image
        /// stays empty.
        /// </summary>
        private void DownloadImage(System.Windows.Controls.Image img, string url, string localImageFilePath)
        {
           
            try
            {
                var web = new WebClient();

                // Removes the existing, possibly zero-length, file before writing the new one.
                if (File.Exists(localImageFilePath))
                {
                    File.Delete(localImageFilePath);
                }

                web.DownloadFileCompleted += (o, e) =>
                {
                    if (!e.Cancelled && e.Error == null)
                    {
                        web.Dispose();

                        img.Dispatcher.Invoke(new Action(() =>
                        {
                            img.Source = this.ReadImageFromFile(localImageFilePath);
                        }));
                    }
                };

                web.DownloadFileAsync(new Uri(url), localImageFilePath);
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// Reads the whole file into memory and closes it before decoding from a MemoryStream, so
        /// the bitmap does not keep the cache file open.
        /// </summary>
        private BitmapImage ReadImageFromFile(string filePath)
        {
            BitmapImage bitImg = null;
           
            using (BinaryReader Reader = new BinaryReader(File.Open(filePath, FileMode.Open)))
            {
                FileInfo fileInfo = new FileInfo(filePath);
                byte[] bytes = Reader.ReadBytes((int)fileInfo.Length);
                Reader.Close();
                bitImg = new BitmapImage();
                bitImg.BeginInit();
                bitImg.StreamSource = new MemoryStream(bytes);
                bitImg.EndInit();
                bitImg.CacheOption = BitmapCacheOption.OnLoad;
            }            
            return bitImg;
        }

        /// <summary>
        /// Three ranges: below 1024 bytes uses the "Byte" resource suffix, and below 1 MiB divides
        /// by 1024. For example, 1536 gives "1.5KB", and 5242880 gives "5MB". Values are rounded to
        /// two decimals.
        /// </summary>
        private string FormatFileSize(int bytes)
        {
            if (bytes < 1024d)
            {
                return bytes + this.TryFindResource("Byte").ToString();
            }
            if (bytes >= 1024d && bytes < 1024d * 1024)
            {
                return Math.Round(bytes / 1024.0, 2) + "KB";
            }

            return Math.Round(bytes / 1024.0 / 1024.0, 2) + "MB";
        }
     
        private void btnComment_Click(object sender, RoutedEventArgs e)
        {
            // A comment must be at least 5 characters after trimming surrounding whitespace.
            if (this.tbxCommentInput.Text.Trim().Length < 5)
            {
                ScpMessageBox.Show(this.TryFindResource("Comment_MSG").ToString(), MessageBoxImage.Exclamation);
            }
            else
            {
                 // The post is not awaited. Comments reload after 800 ms and the summary after
                 // 1000 ms, so the new comment and count can appear.
                 this._evaluationService.PostComment(ApplicationContext.Current.AccessToken,
                    ApplicationContext.Current.UserId, this.tbxCommentInput.Text, null, 1, this._appId);
                this.tbxCommentInput.Clear();

                WindowTask.Delay(() => this.LoadComment(), 800);
                WindowTask.Delay(() => this.ReloadtEvaluationSummary(), 1000);
            }
        }

        /// <summary>
        /// Fetches all comments for this app. A null or empty result leaves the current list
        /// untouched; otherwise the list is rebuilt with the newest comment first.
        /// </summary>
        private void LoadComment()
        {
            var listResult = this._evaluationService.GetAllComments(ApplicationContext.Current.AccessToken, ApplicationContext.Current.UserId, 1, this._appId);
            listResult.Wait(5000);
            var comments = listResult.Result.Data;
            
            if (comments != null && comments.Count != 0)
            {
                this.Dispatcher.Invoke(new Action(delegate {
                    spCommentList.Children.Clear();
                    foreach (var item in comments.OrderByDescending(e => e.CommentTime))
                    {
                        var itmp = new Comment(item.CommentUserNickName, item.CommentTime.ToString(), item.CommentContent);
                        this.spCommentList.Children.Add(itmp);
                    }
                }));       
            }        
        }

        /// <summary>
        /// Checks run in order: customer state, renewal for paid apps, sign-in for paid apps, and
        /// finally price. Only a free app reaches the logging, folder dialog and download.
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            string checkErrorMsg = ApplicationContext.Current.CheckCustomerState();

            if (!string.IsNullOrWhiteSpace(checkErrorMsg))
            {
                ScpMessageBox.Show(checkErrorMsg, MessageBoxImage.Exclamation);

                return;
            }

            // For a paid app whose cached customer info is out of date, fresh info is fetched and
            // replaces the cached copy. The session is persisted only when the refreshed info is
            // no longer out of date. A failed call, missing data, an exception or a still-expired
            // account shows RenewMsg and stops.
            if (!this._app.IsFree && ApplicationContext.Current.CustomerBasicInfo.IsOutOfDate)
            {
                try
                {
                    ICustomerService customerService = new CustomerService();
                    Task<IRestResponse<CustomerInfoGetResponse>> taskResult =
                        customerService.GetCustomerInfoByCustomerCode(ApplicationContext.Current.CustomerCode,
                                                                      ApplicationContext.Current.UserId,
                                                                      ApplicationContext.Current.AccessToken);
                    taskResult.Wait(5000);
                  
                    if (taskResult.Exception == null && taskResult.Result != null && taskResult.Result.Data != null)
                    {
                        ApplicationContext.Current.CustomerBasicInfo = taskResult.Result.Data.CustomerBasicInfo;

                        if (ApplicationContext.Current.CustomerBasicInfo.IsOutOfDate)
                        {
                            ScpMessageBox.Show(this.TryFindResource("RenewMsg") as string, MessageBoxImage.Exclamation);

                            return;
                        }
                    }
                    else
                    {
                        ScpMessageBox.Show(this.TryFindResource("RenewMsg") as string, MessageBoxImage.Exclamation);

                        return;
                    }

                    ApplicationContext.Current.PersistUserSession();
                }
                catch (Exception)
                {
                    ScpMessageBox.Show(this.TryFindResource("RenewMsg") as string, MessageBoxImage.Exclamation);

                    return;
                }
            }

            if (string.IsNullOrEmpty(ApplicationContext.Current.AccessToken) || string.IsNullOrEmpty(ApplicationContext.Current.UserId))
            {
                // An anonymous user gets Download_MSG1 for a paid app; a free app continues.
                if (!this._app.IsFree)
                {
                    ScpMessageBox.Show(this.TryFindResource("Download_MSG1").ToString(), MessageBoxImage.Exclamation);

                    return;
                }
            }

            // Any paid app that got this far gets Download_MSG2 and stops here.
            if (!this._app.IsFree)
            {
                ScpMessageBox.Show(this.TryFindResource("Download_MSG2").ToString(), MessageBoxImage.Exclamation);

                return;
            }

            // The download is logged before the folder dialog, so cancelling the dialog still
            // leaves the log entry.
            RecordLogWriteHelper.AddOperationLog(this._app.TinyappId,
                                                OperateType.下载.ToString(), LOG_NAME);

            System.Windows.Forms.FolderBrowserDialog folderSelector = new System.Windows.Forms.FolderBrowserDialog();

            if (folderSelector.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            string localSavaPath = folderSelector.SelectedPath.Trim();

            var web = new WebClient();
            bool webdispose = false;
            try
            {
                // The saved file takes the file name of TinyappFilePath and replaces any file of
                // that name in the chosen folder.
                string localFilePath = Path.Combine(localSavaPath, Path.GetFileName(this._app.TinyappFilePath));

                if (File.Exists(localFilePath))
                {
                    File.Delete(localFilePath);

                }
                // On completion the client is disposed and flagged. Success shows Downloaded1 and
                // opens Explorer with the file selected; failure or cancellation restores the
                // Download label. Both paths re-enable the button.
                web.DownloadFileCompleted += (o, ee) =>
                {
                    web.Dispose();
                    webdispose = true;
                    if (!ee.Cancelled && ee.Error == null)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.btnDownload.Content = this.TryFindResource("Downloaded1").ToString();
                            this.btnDownload.IsEnabled = true;

                            Process.Start("explorer.exe", "/select," + localFilePath);
                        }));
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.btnDownload.Content = this.TryFindResource("Download").ToString();
                            this.btnDownload.IsEnabled = true;
                        }));
                    }
                };

                web.DownloadFileAsync(new Uri(ApplicationParameter.TinyAppServiceSApi + this._app.TinyappFilePath), localFilePath);

                // The button stays disabled and shows Downloading until the completion handler
                // runs.
                this.btnDownload.Content = this.TryFindResource("Downloading").ToString();
                this.btnDownload.IsEnabled = false;
            }
            catch (Exception)
            {

            }
            finally
            { 
                // webdispose is set only by the completion handler; when that has not run yet,
                // this block disposes the client, including when setup threw before the download
                // started.
                if(!webdispose)
                    web.Dispose();
            }
        }
    }
}
