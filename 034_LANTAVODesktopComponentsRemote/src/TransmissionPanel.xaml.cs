/*
 * A WPF panel lists the chat file uploads and downloads in progress, one row control per transfer,
 * inside itemsPanel. Two dictionaries mirror those rows: uploads are keyed by the file's MD5 and
 * downloads by the cloud file id, and each key refuses a second transfer of the same file. The
 * public methods UploadFile, DownloadFile, InitUnuploadFile and StartUpload create or start rows.
 * The uploader and downloader Completed and Canceled events run on the UI thread, remove the row
 * and report to ParentWindow. ParentWindow must be set before these events fire, and when the list
 * becomes empty the panel is collapsed through it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Core;
using LANTAVO.Common;
using System.IO;
using LANTAVO.Desktop.Components.Core.Control;

namespace LANTAVO.Desktop.Components.Remote
{
    /// <summary>
    /// TransmissionPanel.xaml 的交互逻辑
    /// </summary>
    public partial class TransmissionPanel : UserControl
    {
        /// <summary>
        /// Built in the constructor from the current user's id, token and region; it supplies
        /// uploaders, downloaders and the stored unfinished upload records.
        /// </summary>
        IDocumentManager docManager;

        /// <summary>
        /// 缓存上传控件
        /// </summary>
        Dictionary<string, UserControl> _cacheUploadControl;

        /// <summary>
        /// 缓存下载控件
        /// </summary>
        Dictionary<int, UserControl> _cacheDownloadControl;

        public TransmissionPanel()
        {
            // Replaces the first merged dictionary of the whole application with the zh_CN
            // language file before InitializeComponent, so every TryFindResource key used below
            // resolves; index 0 must already exist in MergedDictionaries or the assignment throws.
            ResourceDictionary rd = new ResourceDictionary();
            rd.Source = new Uri("/LANTAVO.Desktop.Components.Remote;component/Resources/Language/zh_CN.xaml", UriKind.Relative);
            Application.Current.Resources.MergedDictionaries[0] = rd;
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(TransmissionPanel_Loaded);          
            docManager = new Document.Implement.DocumentManager(ApplicationContext.Current.UserId, ApplicationContext.Current.AccessToken, ApplicationContext.Current.ServiceRegion);
            _cacheUploadControl = new Dictionary<string, UserControl>();
            _cacheDownloadControl = new Dictionary<int, UserControl>();
        }

        private void TransmissionPanel_Loaded(object sender, RoutedEventArgs e)
        {
         
        }

        private RemoteOptionWindow _parentWindow;

        

        /// <summary>
        /// Setting a window also hooks its Closing event, so closing the window while this panel is
        /// shown first offers to stop all transfers.
        /// </summary>
        public RemoteOptionWindow ParentWindow
        {
            get { return _parentWindow; }
            set 
            { 
                _parentWindow = value;
                if (_parentWindow != null)
                {
                    _parentWindow.Closing += new System.ComponentModel.CancelEventHandler(_parentWindow_Closing);
                }
            }
        }

        /// <summary>
        /// Only asks when the panel is visible; e.Cancel is never set, so the window closes
        /// whichever button the user picks in the confirm box.
        /// </summary>
        private void _parentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                CloseTrPanel();
            }
        }

        /// <summary>
        /// 接受发送的文件
        /// </summary>
        public void StartUpload(string md5)
        {
            LogHelper.OperationLog("Document", "TransmissionPanel StartUpload");

            // An MD5 with no row does nothing; otherwise the row's own kind decides how it starts.
            if (_cacheUploadControl.ContainsKey(md5))
            {
                // A regular row begins its multipart upload through Start, while a fast-upload row
                // is started through its own Upload.
                var control = _cacheUploadControl[md5] as UploadControl;
                if (control != null)
                {
                    control.Start();
                }
                else
                {
                    var uploadFastControl = _cacheUploadControl[md5] as UploadFastControl;
                    if (uploadFastControl != null)
                    {
                        uploadFastControl.Upload();
                    }
                }
            }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        public void UploadFile(string localPath, string toUserId, RestfulService.CloudDrive.FileType fileType)
        {
            try
            {
                LocalUploaderFile localFile = new LocalUploaderFile(localPath);
                // Tags the metadata as a chat file from the current user to toUserId; the MD5 read
                // below is the row's key in _cacheUploadControl.
                localFile.CloudFileMetadata.ToUserId = toUserId;
                localFile.CloudFileMetadata.FromUserId = ApplicationContext.Current.UserId;
                localFile.CloudFileMetadata.FileSource = RestfulService.CloudDrive.FileSource.Chat;
                localFile.CloudFileMetadata.FileType = fileType;

                // The same file content already queued is refused with a warning, and the early
                // return skips the count refresh.
                if (_cacheUploadControl.ContainsKey(localFile.CloudFileMetadata.Md5))
                {
                    ScpMessageBox.Show(this.TryFindResource("SameUpload") as string, MessageBoxImage.Warning);
                    return;
                }

                // Passing false allows the fast-upload branch; such a row is not an UploadControl,
                // so the cast gives null and nothing starts here. For a regular row Upload only
                // shows the waiting state, and the transfer starts later through StartUpload.
                var control = AddUploadControl(localFile, false) as UploadControl;
                if (control != null)
                {
                    control.Upload();
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or adding the row is logged and shown, and the count
                // is still refreshed below.
                LogHelper.ExceptionLog("Document", this.TryFindResource("UploadFileERROR")  as string, ex);
                ScpMessageBox.Show(this.TryFindResource("UploadERROR") as string, MessageBoxImage.Error);
            }

            SetCountText();
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        public void DownloadFile(RestfulService.CloudDrive.CloudFileMetadata fileMetadata)
        {
            try
            {
                // Downloads are keyed by the cloud file id, so the same cloud file cannot be
                // downloaded twice at once.
                if (_cacheDownloadControl.ContainsKey(fileMetadata.Id))
                {
                    ScpMessageBox.Show(this.TryFindResource("SameDownload") as string, MessageBoxImage.Warning);
                    return;
                }

                FileDownloadRecord record = new FileDownloadRecord();
                record.CloudFileId = fileMetadata.Id;
                record.FileId = fileMetadata.FileId;
                record.FileName = fileMetadata.Name;
                // TotalBytes is copied from the metadata length so the download row can size its
                // progress.
                record.TransmissionStatus.TotalBytes = fileMetadata.Length;

                // Unlike uploads, a download row starts as soon as it is added.
                AddDownloadControl(record).DownloadFile();
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Document", this.TryFindResource("DownloadFileERROR") as string, ex);
                ScpMessageBox.Show(this.TryFindResource("DownloadERROR") as string, MessageBoxImage.Error);
            }

            SetCountText();
        }

        /// <summary>
        /// 加载未完成的任务
        /// </summary>
        public bool InitUnuploadFile(string toUserId)
        {
            // Becomes true once at least one stored upload is shown again, so the caller can tell
            // whether anything came back.
            bool hasRestored = false;
            try
            {
                // Reads the unfinished uploads that the current user sent to toUserId.
                var files = docManager.GetUnuploadFileByToUserId(ApplicationContext.Current.UserId, toUserId);
                foreach (var item in files)
                {
                    //判断文件是否存在，不存在删除记录
                    if (File.Exists(item.LocalPath))
                    {
                        // Resumes only when the local file still exists and its MD5 still matches
                        // the stored one. A changed or missing file has its record deleted by
                        // cloud id instead.
                        if (item.CloudFileMetadata.Md5 == MD5Helper.GetMD5HashFromFile(item.LocalPath))
                        {
                            // Passing true keeps a stored record out of the fast-upload branch.
                            var control = AddUploadControl(item, true) as UploadControl;
                            if (control != null)
                            {
                                // Only restores the row in the paused state with the server's byte
                                // count; the user presses continue to resume.
                                control.ContinueUpload();
                                hasRestored = true;
                            }
                        }
                        else
                        {
                            docManager.DeleteFile(item.CloudFileMetadata.Id);
                        }
                    }
                    else
                    {
                        docManager.DeleteFile(item.CloudFileMetadata.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so the remaining records are left unprocessed, and
                // the count below is still refreshed.
                LogHelper.ExceptionLog("Document", this.TryFindResource("InitUnuploadFile") as string, ex);
            }

            SetCountText();

            return hasRestored;
        }

        /// <summary>
        /// 添加上传控件
        /// </summary>
        private UserControl AddUploadControl(LocalUploaderFile localFile, bool isRecord)
        {
            IDocumentUploader documentUploader;
            // A false result for a new file selects the fast-upload control, which gets no
            // uploader.
            bool hasUploader = docManager.TryGetDocumentUploader(localFile, out documentUploader);
            if (!hasUploader && !isRecord)
            {
                //表示该文件为秒传
                var fastControl = new UploadFastControl(localFile, docManager);
                // The fast row reports through the same handlers as a regular uploader, so row
                // removal and messages stay identical.
                fastControl.Completed += DocUploader_Completed;
                fastControl.Cancel += DocUploader_Canceled;
                fastControl.Margin = new Thickness(5, 10, 10, 0);
                // Dictionary.Add throws on a duplicate MD5; UploadFile checks first, but
                // InitUnuploadFile relies on stored records having distinct MD5s.
                _cacheUploadControl.Add(localFile.CloudFileMetadata.Md5, fastControl);
                this.itemsPanel.Items.Add(fastControl); 
                return fastControl;
            }

            // The panel subscribes alongside the UploadControl's own handlers, so both the row and
            // the panel react to one event.
            documentUploader.Canceled += DocUploader_Canceled;
            documentUploader.Completed += DocUploader_Completed;
            
            UploadControl control = new UploadControl(localFile, documentUploader);
            control.Margin = new Thickness(5, 10, 10, 0);
            _cacheUploadControl.Add(localFile.CloudFileMetadata.Md5, control);
            this.itemsPanel.Items.Add(control);

            return control;
        }

        /// <summary>
        /// 添加下载控件
        /// </summary>
        private DownloadControl AddDownloadControl(FileDownloadRecord record)
        {
            // The downloader comes from docManager for this record; the panel handles its end
            // events and the row shows its progress.
            IDocumentDownloader documentDownloader = docManager.GetDocumentDownloader(record);
            documentDownloader.Canceled += DocDownloader_Canceled;
            documentDownloader.Completed += DocDownloader_Completed;
            DownloadControl control = new DownloadControl(record, documentDownloader);
            control.Margin = new Thickness(5, 10, 10, 0);
            // Throws on a duplicate cloud id, which DownloadFile guards against before calling.
            _cacheDownloadControl.Add(record.CloudFileId, control);
            this.itemsPanel.Items.Add(control);

            return control;
        }

        private void SetCountText()
        {
            // Counts rows of both kinds, e.g. two uploads and one download show "(3)".
            countText.Text = string.Format("({0})", this.itemsPanel.Items.Count);
        }

        private void CheckNeedClose()
        {
            if (this.itemsPanel.Items.Count == 0)
            {
                // Collapses the panel through the parent window once no row is left; ParentWindow
                // must be set by then.
                ParentWindow.TrPanelVisible = Visibility.Collapsed;
            }
        }

        #region 接受事件

        private void DocDownloader_Completed(object sender, DownloadingEventArgs e)
        {
            // Transfer events may arrive on a worker thread, so Invoke runs the handler
            // synchronously on the UI thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // After CloseTrPanel has cleared the caches a late event finds no row, skips
                // removal and still sends the message below.
                if (_cacheDownloadControl.ContainsKey(e.FileDownloadRecord.CloudFileId))
                {
                    var control = _cacheDownloadControl[e.FileDownloadRecord.CloudFileId];
                    itemsPanel.Items.Remove(control);
                    _cacheDownloadControl.Remove(e.FileDownloadRecord.CloudFileId);

                    CheckNeedClose();
                }

                Communication.DataContract.DocMessage docMessage = new Communication.DataContract.DocMessage();
                docMessage.SourceId = ApplicationContext.Current.UserId;
                docMessage.Content = this.TryFindResource("DocDownloaderCompleted1") as string + e.FileDownloadRecord.FileName;
                docMessage.FileName = e.FileDownloadRecord.FileName;
                docMessage.SourceDescription = ApplicationContext.Current.UserBasicInfo.NickName;
                docMessage.SourceType = Communication.DataContract.SourceType.User;
                docMessage.DocMessageType = Communication.DataContract.DocMessageType.元数据上传成功;
                // The local display shows where the file was saved, while the message sent on
                // carries the file name.
                ParentWindow.DisplayDocMessage(this.TryFindResource("DocDownloaderCompleted2") as string + e.FileDownloadRecord.LocalPath);
                ParentWindow.SendDocumentMessage(docMessage, Communication.DataContract.DocMessageType.元数据上传成功);
            }));
        }

        private void DocDownloader_Canceled(object sender, DownloadingEventArgs e)
        {
            // The steps match completion, but the local text and the message use the cancel
            // resource strings.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (_cacheDownloadControl.ContainsKey(e.FileDownloadRecord.CloudFileId))
                {
                    var control = _cacheDownloadControl[e.FileDownloadRecord.CloudFileId];
                    itemsPanel.Items.Remove(control);
                    _cacheDownloadControl.Remove(e.FileDownloadRecord.CloudFileId);

                    CheckNeedClose();
                }

                Communication.DataContract.DocMessage docMessage = new Communication.DataContract.DocMessage();
                docMessage.SourceId = ApplicationContext.Current.UserId;
                docMessage.SourceDescription = ApplicationContext.Current.UserBasicInfo.NickName;
                docMessage.Content = this.TryFindResource("DocDownloaderCanceled1") as string + e.FileDownloadRecord.FileName;
                docMessage.FileName = e.FileDownloadRecord.FileName;
                docMessage.SourceType = Communication.DataContract.SourceType.User;
                docMessage.DocMessageType = Communication.DataContract.DocMessageType.元数据上传成功;
                ParentWindow.DisplayDocMessage(this.TryFindResource("DocDownloaderCanceled2") as string + e.FileDownloadRecord.FileName);
                ParentWindow.SendDocumentMessage(docMessage, Communication.DataContract.DocMessageType.元数据上传成功);
            }));
        }

        private void DocUploader_Completed(object sender, UploadEventArgs e)
        {
            // Uploads are matched by MD5, the same key AddUploadControl used.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (_cacheUploadControl.ContainsKey(e.LocalUploaderFile.CloudFileMetadata.Md5))
                {
                    var control = _cacheUploadControl[e.LocalUploaderFile.CloudFileMetadata.Md5];
                    itemsPanel.Items.Remove(control);
                    _cacheUploadControl.Remove(e.LocalUploaderFile.CloudFileMetadata.Md5);

                    CheckNeedClose();
                }

                Communication.DataContract.DocMessage docMessage = new Communication.DataContract.DocMessage();
                docMessage.SourceId = ApplicationContext.Current.UserId;
                docMessage.SourceDescription = ApplicationContext.Current.UserBasicInfo.NickName;
                docMessage.Content = this.TryFindResource("SendSuccess") as string + e.LocalUploaderFile.CloudFileMetadata.Name;
                docMessage.FileName = e.LocalUploaderFile.CloudFileMetadata.Name;
                // Only the successful upload attaches the cloud metadata and sets IsAccept to
                // true, so the receiver gets what it needs to fetch the file.
                docMessage.DataSource = e.LocalUploaderFile.CloudFileMetadata;
                docMessage.IsAccept = true;
                docMessage.SourceType = Communication.DataContract.SourceType.User;
                docMessage.DocMessageType = Communication.DataContract.DocMessageType.文件传送;
                ParentWindow.DisplayDocMessage(docMessage.Content);
                ParentWindow.SendDocumentMessage(docMessage, Communication.DataContract.DocMessageType.文件传送);
            }));
        }

        private void DocUploader_Canceled(object sender, UploadEventArgs e)
        {
            // A cancel sends the same message type as success but with IsAccept false and no
            // DataSource.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (_cacheUploadControl.ContainsKey(e.LocalUploaderFile.CloudFileMetadata.Md5))
                {
                    var control = _cacheUploadControl[e.LocalUploaderFile.CloudFileMetadata.Md5];
                    itemsPanel.Items.Remove(control);
                    _cacheUploadControl.Remove(e.LocalUploaderFile.CloudFileMetadata.Md5);

                    CheckNeedClose();
                }

                Communication.DataContract.DocMessage docMessage = new Communication.DataContract.DocMessage();
                docMessage.SourceId = ApplicationContext.Current.UserId;
                docMessage.SourceDescription = ApplicationContext.Current.UserBasicInfo.NickName;
                docMessage.Content = this.TryFindResource("SendCancel") as string + e.LocalUploaderFile.CloudFileMetadata.Name;
                docMessage.IsAccept = false;
                docMessage.FileName = e.LocalUploaderFile.CloudFileMetadata.Name;
                docMessage.SourceType = Communication.DataContract.SourceType.User;
                docMessage.DocMessageType = Communication.DataContract.DocMessageType.文件传送;
                ParentWindow.DisplayDocMessage(docMessage.Content);
                ParentWindow.SendDocumentMessage(docMessage, Communication.DataContract.DocMessageType.文件传送);
            }));
        }

        #endregion

        private void close_Click(object sender, MouseButtonEventArgs e)
        {
            CloseTrPanel();
           
        }

        private void CloseTrPanel()
        {
            // Nothing changes unless the user confirms with OK.
            if (ScpMessageBox.Show(this.TryFindResource("StopTransferMSG") as string, this.TryFindResource("Warning") as string,
                 ScpMessageButtonType.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                // Iterates a copy because each cancel can raise Canceled, whose handler removes
                // entries from this dictionary; fast-upload rows are not UploadControl and are
                // only dropped, not cancelled.
                foreach (var item in _cacheUploadControl.Values.ToList())
                {
                    var control = item as UploadControl;
                    if (control != null)
                    {
                        control.Cancel();
                    }
                }

                foreach (var item in _cacheDownloadControl.Values.ToList())
                {
                    var control = item as DownloadControl;
                    if (control != null)
                    {
                        control.Cancel();
                    }
                }

                // Clears the caches and rows without waiting for the cancel events, so the items
                // list is empty and CheckNeedClose collapses the panel.
                _cacheUploadControl.Clear();
                _cacheDownloadControl.Clear();
                this.itemsPanel.Items.Clear();

                CheckNeedClose();
            }
        }
    }
}
