/*
 * Keeps the file-transfer list of one chat. Each upload or download gets a control that is shown
 * in itemsPanel and cached under the file's MD5, and the public methods use that MD5 to start,
 * cancel or close the transfer. Uploads flow through UploadFile into AddUploadControl, and
 * downloads through DownloadFile into AddDownloadControl. The completed and cancelled events from
 * the uploaders and downloaders return to handlers that run on the UI thread. These handlers drop
 * the control from both the panel and the cache, then send a DocMessage out through
 * TransmissionChanged, addressed from UserChatRecord and the current user. Whenever the panel
 * becomes empty, CheckNeedClose raises ControlClosing.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.MessageCenter;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using LANTAVO.Common;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// 文件传输面板
    /// </summary>
    public partial class TransmissionPanel : UserControl, ISupportTabContent
    {
        /// <summary>
        /// The chat these transfers belong to. Every transfer handler reads its JIDs, ChatSource
        /// and ReceiverInfo.Name to address outgoing messages, so it must be set before a transfer
        /// finishes or is cancelled.
        /// </summary>
        private UserChatRecord _userChatRecord;
        /// <summary>
        /// Upload controls keyed by file MD5; a value is either an UploadControl or an
        /// UploadFastControl. A present key makes UploadFile reject a second upload of the same
        /// content.
        /// </summary>
        private ConcurrentDictionary<string, UserControl> _cacheUploadControl;
        /// <summary>
        /// Download controls keyed by file MD5. AddDownloadControl only stores DownloadControl
        /// instances here, so the casts elsewhere in this class rely on that.
        /// </summary>
        private ConcurrentDictionary<string, UserControl> _cacheDownloadControl;

        public UserChatRecord UserChatRecord
        {
            get
            {
                return _userChatRecord;
            }
            set
            {
                // Nothing else happens on change, so the comparison only skips a redundant
                // assignment.
                if (this._userChatRecord != value)
                {
                    _userChatRecord = value;
                }
            }
        }
        public bool IsTextService { get; set; }

        /// <summary>
        /// Initializes a new instance of TransmissionPanel
        /// </summary>
        public TransmissionPanel()
        {
            InitializeComponent();
            // The Loaded handler below has an empty body, so subscribing it has no effect on
            // state.
            Loaded += TransmissionPanel_Loaded;
            // Both caches are created here, before any public method can run, so no other member
            // has to handle a null dictionary.
            _cacheUploadControl = new ConcurrentDictionary<string, UserControl>();
            _cacheDownloadControl = new ConcurrentDictionary<string, UserControl>();
        }
        public TransmissionPanel(UserChatRecord userChatRecord)
            : this()
        {
            // Runs after the parameterless constructor through this(), so the caches and the XAML
            // content already exist.
            this.UserChatRecord = userChatRecord;
        }

        public event EventHandler NeedClosed;
        /// <summary>
        /// Raised only by CheckNeedClose, with Key "Document", each time the item list becomes
        /// empty.
        /// </summary>
        public event EventHandler<ClosingEventArgs> ControlClosing;

        /// <summary>
        /// 传输状态变化事件
        /// </summary>
        public event EventHandler<TransmissionChangedEventArgs> TransmissionChanged;

        /// <summary>
        /// 窗口加载完成时触发
        /// </summary>
        private void TransmissionPanel_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 开始云盘上传
        /// </summary>
        /// <param name="md5"></param>
        public void StartUpload(string md5)
        {
            LogHelper.OperationLog("Document", "TransmissionPanel Start uploading");
            // An MD5 that is not cached is ignored without any message.
            if (_cacheUploadControl.ContainsKey(md5))
            {
                // The two kinds of upload control start in different ways: an UploadControl
                // through Start and an UploadFastControl through Upload. UploadFile never starts a
                // fast control, so this method is how one begins.
                var uploadControl = _cacheUploadControl[md5] as UploadControl;
                if (uploadControl != null)
                {
                    uploadControl.Start();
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
        /// <param name="localPath">文件路径</param>
        /// <param name="fileType">文件类型</param>
        /// <returns></returns>
        public CloudFileMetadata UploadFile(string localPath, string toUserId, FileType fileType)
        {
            // Stays null if reading the file throws. In that case the catch has already shown the
            // error, and the check below returns null.
            LocalUploaderFile localFile = null;
            //读取文件信息
            try
            {
                localFile = new LocalUploaderFile(localPath);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Document", "Upload error", ex);
                ScpMessageBox.Show(ex.Message, MessageBoxImage.Error);
            }

            // A zero-length file is refused silently. Unlike a read failure, no message box is
            // shown.
            if ((localFile == null) || (localFile.CloudFileMetadata.Length == 0))
            {
                return null;
            }

            //设置上传文件信息
            localFile.CloudFileMetadata.ToUserId = toUserId;
            // Marks the metadata as a chat file sent by the current user, so later completion and
            // cancel messages carry the right sender and receiver.
            localFile.CloudFileMetadata.FromUserId = ChatConst.CurrentUser.UserId;
            localFile.CloudFileMetadata.FileSource = FileSource.Chat;
            localFile.CloudFileMetadata.FileType = fileType;

            //控制同一文件已经上传
            if (_cacheUploadControl.ContainsKey(localFile.CloudFileMetadata.Md5))
            {
                // The MD5 of the file content is the key, so the same file under another path is
                // rejected too.
                ScpMessageBox.Show(TryFindResource("SameUpload") as string, MessageBoxImage.Warning);
                return null;
            }

            try
            {
                // The control is cached and shown before any upload begins. If AddUploadControl
                // picks the fast path, the cast gives null and no upload starts here; that control
                // waits for StartUpload.
                var uploadModel = AddUploadControl(localFile, false) as UploadControl;
                if (uploadModel != null)
                {
                    uploadModel.Upload();
                }
                // Returned as soon as the control is added, not when the transfer completes.
                // Completion is reported later through TransmissionChanged.
                return localFile.CloudFileMetadata;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Document", "Upload error", ex);
                // A DriveException gets its own error text, and any other exception gets the
                // generic one.
                if (ex is DriveException)
                {
                    ScpMessageBox.Show(TryFindResource("UpLoadError1") as string, MessageBoxImage.Error);
                }
                else
                {
                    ScpMessageBox.Show(TryFindResource("UpLoadError2") as string, MessageBoxImage.Error);
                }
                return null;
            }
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="localPath">文件路径</param>
        /// <param name="fileType">文件类型</param>
        /// <returns></returns>
        public CloudFileMetadata UploadFile(string localPath, string toUserId, FileType fileType, out bool isException)
        {
            // Same flow as the overload above, with an extra result. isException is true when
            // reading the file fails, the MD5 is already cached, or adding or starting the control
            // throws. It is false on success and for a zero-length file.
            LocalUploaderFile localFile = null;
            //读取文件信息
            try
            {
                localFile = new LocalUploaderFile(localPath);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Document", "Upload error", ex);
                ScpMessageBox.Show(ex.Message, MessageBoxImage.Error);
                isException = true;
                return null;
            }

            if ((localFile == null) || (localFile.CloudFileMetadata.Length == 0))
            {
                // An empty file returns null like a failure but reports false. Callers can use
                // this to tell it apart from an error that was already shown.
                isException = false;
                return null;
            }

            //设置上传文件信息
            localFile.CloudFileMetadata.ToUserId = toUserId;
            localFile.CloudFileMetadata.FromUserId = ChatConst.CurrentUser.UserId;
            localFile.CloudFileMetadata.FileSource = FileSource.Chat;
            localFile.CloudFileMetadata.FileType = fileType;

            //控制同一文件已经上传
            if (_cacheUploadControl.ContainsKey(localFile.CloudFileMetadata.Md5))
            {
                ScpMessageBox.Show(TryFindResource("SameUpload") as string, MessageBoxImage.Warning);
                // A duplicate counts as an exception here, even though only a warning is shown.
                isException = true;
                return null;
            }

            try
            {
                var uploadModel = AddUploadControl(localFile, false) as UploadControl;
                if (uploadModel != null)
                {
                    uploadModel.Upload();
                }
                isException = false;
                return localFile.CloudFileMetadata;
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Document", "Upload error", ex);
                if (ex is DriveException)
                {
                    ScpMessageBox.Show(TryFindResource("UpLoadError1") as string, MessageBoxImage.Error);
                }
                else
                {
                    ScpMessageBox.Show(TryFindResource("UpLoadError2") as string, MessageBoxImage.Error);
                }
                isException = true;
                return null;
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="fileMetadata">文件信息</param>
        public void DownloadFile(CloudFileMetadata fileMetadata)
        {
            try
            {
                // This throw lands in the catch below. It is logged there and shown as the generic
                // download error, because ArgumentNullException is not a DriveException.
                if (fileMetadata == null)
                {
                    throw new ArgumentNullException("fileMetadata");
                }
                //控制文件已经下载
                if (_cacheDownloadControl.ContainsKey(fileMetadata.Md5))
                {
                    ScpMessageBox.Show(TryFindResource("SameDownload") as string, MessageBoxImage.Warning);
                    return;
                }

                // The record carries both the cloud id and the file id from the metadata.
                // TotalBytes is seeded from the known length, presumably for progress display.
                var record = new FileDownloadRecord();
                record.CloudFileId = fileMetadata.Id;
                record.FileId = fileMetadata.FileId;
                record.FileName = fileMetadata.Name;
                record.MD5 = fileMetadata.Md5;
                record.TransmissionStatus.TotalBytes = fileMetadata.Length;
                // AddDownloadControl caches and shows the control first, and only then does the
                // returned control begin downloading the record.
                AddDownloadControl(fileMetadata.Md5, record).DownloadFile(record);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Document", "Download error", ex);
                if (ex is DriveException)
                {
                    ScpMessageBox.Show(TryFindResource("DownLoadError1") as string, MessageBoxImage.Error);
                }
                else
                {
                    ScpMessageBox.Show(TryFindResource("DownLoadError2") as string, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="md5"></param>
        /// <param name="length"></param>
        public void DownloadFile(string fileName,string md5,long length)
        {
            // Unlike the overload above, md5 is not checked for null. A null key makes the
            // ConcurrentDictionary lookup throw ArgumentNullException, which the catch turns into
            // the generic error.
            try
            {
                //控制文件已经下载
                if (_cacheDownloadControl.ContainsKey(md5))
                {
                    ScpMessageBox.Show(TryFindResource("SameDownload") as string, MessageBoxImage.Warning);
                    return;
                }

                // Only name, MD5 and length are known here; the record gets no cloud id or file
                // id.
                var record = new FileDownloadRecord();
                record.FileName = fileName;
                record.MD5 = md5;
                record.TransmissionStatus.TotalBytes = length;
                AddDownloadControl(md5, record).DownloadFile(record);
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Document", "Download error", ex);
                if (ex is DriveException)
                {
                    ScpMessageBox.Show(TryFindResource("DownLoadError1") as string, MessageBoxImage.Error);
                }
                else
                {
                    ScpMessageBox.Show(TryFindResource("DownLoadError2") as string, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Starts a download whose control is already listed. If the MD5 is not cached, nothing
        /// happens.
        /// </summary>
        public void StartDownload(CloudFileMetadata fileMetadata)
        {
            try
            {
                if (fileMetadata == null)
                {
                    throw new ArgumentNullException("fileMetadata");
                }

                //控制文件已经下载
                if (_cacheDownloadControl.ContainsKey(fileMetadata.Md5))
                {
                    var downloadControl = _cacheDownloadControl[fileMetadata.Md5] as DownloadControl;

                    // A fresh record is passed in rather than the cached one. Only the ids and
                    // name are set, so MD5 and TotalBytes keep their defaults.
                    var record = new FileDownloadRecord();
                    record.CloudFileId = fileMetadata.Id;
                    record.FileId = fileMetadata.FileId;
                    record.FileName = fileMetadata.Name;
                    downloadControl.StartDownload(record);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Document", "Download error", ex);
                if (ex is DriveException)
                {
                    ScpMessageBox.Show(TryFindResource("DownLoadError1") as string, MessageBoxImage.Error);
                }
                else
                {
                    ScpMessageBox.Show(TryFindResource("DownLoadError2") as string, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Picks the upload control for a file and registers it in both the cache and the panel.
        /// Callers check the cache for the MD5 beforehand, because TryAdd would otherwise ignore
        /// the new control while it still gets added to the panel.
        /// </summary>
        private UserControl AddUploadControl(LocalUploaderFile localFile, bool isRecord)
        {
            IDocumentUploader documentUploader = null;
            // With no uploader available from the document manager and isRecord false, the fast
            // control is used. Because it has no documentUploader, its completion and cancel
            // events are taken from the control itself.
            if (!ChatConst.DocumentManager.TryGetDocumentUploader(localFile, out documentUploader)
                && !isRecord)
            {
                //云端并没有文件信息，需要快速上传
                var uploadModel = new UploadFastControl(localFile, ChatConst.DocumentManager);
                uploadModel.Completed += DocUploader_Completed;
                uploadModel.Cancel += DocUploader_Canceled;
                uploadModel.Margin = new Thickness(5, 10, 10, 0);
                _cacheUploadControl.TryAdd(localFile.CloudFileMetadata.Md5, uploadModel);
                itemsPanel.Items.Add(uploadModel);
                return uploadModel;
            }
            else
            {
                // The uploader, not the control, reports completion and cancellation on this path.
                // Both paths end in the same two handlers.
                documentUploader.Canceled += DocUploader_Canceled;
                documentUploader.Completed += DocUploader_Completed;

                var uploadModel = new UploadControl(localFile, documentUploader);
                uploadModel.Margin = new Thickness(5, 10, 10, 0);
                _cacheUploadControl.TryAdd(localFile.CloudFileMetadata.Md5, uploadModel);
                itemsPanel.Items.Add(uploadModel);
                return uploadModel;
            }
        }
        private DownloadControl AddDownloadControl(string md5, FileDownloadRecord record)
        {
            // Every download uses the manager's downloader. Its completion and cancel events lead
            // to the handlers that remove the control again.
            IDocumentDownloader documentDownloader = ChatConst.DocumentManager.GetDocumentDownloader(record);
            documentDownloader.Canceled += DocDownloader_Canceled;
            documentDownloader.Completed += DocDownloader_Completed;

            var downloadFileControl = new DownloadControl(record, documentDownloader);
            // Only download controls report intermediate status. Their events are completed with
            // chat details and passed on by Control_TransmissionChanged.
            downloadFileControl.TransmissionChanged += Control_TransmissionChanged;
            downloadFileControl.Margin = new Thickness(5, 10, 10, 0);
            _cacheDownloadControl.TryAdd(md5, downloadFileControl);
            itemsPanel.Items.Add(downloadFileControl);
            return downloadFileControl;
        }

        //消息向外传递
        private void Control_TransmissionChanged(object sender, TransmissionChangedEventArgs e)
        {
            // Everything below depends on a subscriber. With no handler attached, the message is
            // neither completed nor acted on, and a RequestRefused control stays listed.
            if (TransmissionChanged != null)
            {
                //补全其他信息
                e.DocMessage.FromUserJid = UserChatRecord.FromUserJid;
                e.DocMessage.ToUserJid = UserChatRecord.ToUserJid;
                e.DocMessage.ToUserName = UserChatRecord.ReceiverInfo.Name;
                e.DocMessage.FromUserName = ChatConst.CurrentUser.UserNickName;

                //拒绝下载
                if (e.DocMessage.DocMessageType == DocMessageType.RequestRefused
                    && _cacheDownloadControl.ContainsKey(e.DocMessage.Identify))
                {
                    var control = _cacheDownloadControl[e.DocMessage.Identify];
                    itemsPanel.Items.Remove(control);
                    _cacheDownloadControl.TryRemove(e.DocMessage.Identify, out control);
                    CheckNeedClose();
                }
                // The same event args object is forwarded with the sender set to this panel,
                // carrying the fields filled in above.
                TransmissionChanged(this, e);
            }
        }

        private void CheckNeedClose()
        {
            // Runs after every removal. With an empty list and a ControlClosing subscriber, the
            // event is raised again each time this is reached, not just once.
            if (itemsPanel.Items.Count == 0 && ControlClosing != null)
            {
                ControlClosing(this, new ClosingEventArgs() { Key = "Document" });
            }
        }

        //个人向聊天界面发送已下载的消息
        private void DocDownloader_Completed(object sender, DownloadingEventArgs e)
        {
            // Dispatcher.Invoke runs the body on the thread that owns this control and blocks the
            // caller until it finishes. itemsPanel and the resource lookups need that thread.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    //下载完成后该控件应该清除
                    if (_cacheDownloadControl.ContainsKey(e.FileDownloadRecord.MD5))
                    {
                        var control = _cacheDownloadControl[e.FileDownloadRecord.MD5];
                        itemsPanel.Items.Remove(control);
                        _cacheDownloadControl.TryRemove(e.FileDownloadRecord.MD5, out control);
                        CheckNeedClose();
                    }
                    DocMessage message = new DocMessage("");
                    message.FromUserJid = UserChatRecord.FromUserJid;
                    message.ToUserJid = UserChatRecord.ToUserJid;
                    // The message names the saved local path when the record has one, and falls
                    // back to the file name otherwise.
                    if (string.IsNullOrEmpty(e.FileDownloadRecord.LocalPath))
                    {
                        message.Content = TryFindResource("Downloaded") as string + e.FileDownloadRecord.FileName;
                    }
                    else
                    {
                        message.Content = TryFindResource("Downloaded") as string + e.FileDownloadRecord.LocalPath;
                    }
                    message.FileName = e.FileDownloadRecord.FileName;
                    message.Identify = e.FileDownloadRecord.MD5;
                    message.SourceType = SourceType.LANTAVO;
                    message.ChatSource = UserChatRecord.ChatSource;
                    // A finished download is reported as SendSuccess, with the MD5 as Identify so
                    // the chat side can match it.
                    message.DocMessageType = DocMessageType.SendSuccess;
                    message.ToUserName = UserChatRecord.ReceiverInfo.Name;
                    message.FromUserName = ChatConst.CurrentUser.UserNickName;
                    if (TransmissionChanged != null)
                    {
                        TransmissionChanged(this, new TransmissionChangedEventArgs(message));
                    }
                }), null);
        }

        //个人向聊天界面发送取消或拒绝下载的消息
        private void DocDownloader_Canceled(object sender, DownloadingEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    //取消后该控件应该清除
                    if (_cacheDownloadControl.ContainsKey(e.FileDownloadRecord.MD5))
                    {
                        var control = _cacheDownloadControl[e.FileDownloadRecord.MD5];
                        itemsPanel.Items.Remove(control);
                        _cacheDownloadControl.TryRemove(e.FileDownloadRecord.MD5, out control);
                        CheckNeedClose();

                        // AddDownloadControl only ever stores DownloadControl instances, so this
                        // cast yields the control that was just removed. IsStart separates
                        // cancelling a running download (SendCancel) from declining one that never
                        // started (RequestRefused).
                        DownloadControl dc = control as DownloadControl;
                        DocMessage message = new DocMessage("");
                        if (dc.IsStart)
                        {
                            message.Content = TryFindResource("Canceled") as string + e.FileDownloadRecord.FileName;
                            message.DocMessageType = DocMessageType.SendCancel;
                        }
                        else
                        {
                            message.Content = TryFindResource("RefuseStart") as string + e.FileDownloadRecord.FileName;
                            message.DocMessageType = DocMessageType.RequestRefused;
                        }

                        // The control was already removed above, so a false NeedSendMsg only
                        // suppresses the chat message.
                        if (!e.NeedSendMsg) return;

                        // Identify carries the MD5, which is the cache key.
                        // Control_TransmissionChanged later matches a RequestRefused message by
                        // Identify to remove the matching control.
                        message.Identify = e.FileDownloadRecord.MD5;
                        message.FromUserJid = UserChatRecord.FromUserJid;
                        message.ToUserJid = UserChatRecord.ToUserJid;
                        message.FileName = e.FileDownloadRecord.FileName;
                        message.SourceType = SourceType.LANTAVO;
                        message.ChatSource = UserChatRecord.ChatSource;
                        message.ToUserName = UserChatRecord.ReceiverInfo.Name;
                        message.FromUserName = ChatConst.CurrentUser.UserNickName;
                        if (TransmissionChanged != null)
                        {
                            TransmissionChanged(this, new TransmissionChangedEventArgs(message));
                        }
                    }
                }), null);
        }

        //个人向聊天界面发送已上传的消息
        private void DocUploader_Completed(object sender, UploadEventArgs e)
        {
            // Like the download handlers, this marshals onto the UI thread before touching
            // itemsPanel and the cache.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    // The message below is sent whether or not the control was still cached.
                    if (_cacheUploadControl.ContainsKey(e.LocalUploaderFile.CloudFileMetadata.Md5))
                    {
                        var control = _cacheUploadControl[e.LocalUploaderFile.CloudFileMetadata.Md5];
                        itemsPanel.Items.Remove(control);
                        _cacheUploadControl.TryRemove(e.LocalUploaderFile.CloudFileMetadata.Md5, out control);
                        CheckNeedClose();
                    }
                    DocMessage message = new DocMessage("");
                    message.FromUserJid = UserChatRecord.FromUserJid;
                    message.ToUserJid = UserChatRecord.ToUserJid;
                    // The "Success" resource is used as a format string, with the file name as its
                    // first argument.
                    message.Content = string.Format(TryFindResource("Success") as string, e.LocalUploaderFile.CloudFileMetadata.Name);
                    message.FileName = e.LocalUploaderFile.CloudFileMetadata.Name;
                    // The full cloud metadata travels with the ReceiveReply message so the receiver
                    // can use it.
                    message.DataSource = e.LocalUploaderFile.CloudFileMetadata;
                    message.SourceType = SourceType.LANTAVO;
                    message.ChatSource = UserChatRecord.ChatSource;
                    message.DocMessageType = DocMessageType.ReceiveReply;
                    message.ToUserName = UserChatRecord.ReceiverInfo.Name;
                    message.FromUserName = ChatConst.CurrentUser.UserNickName;
                    if (TransmissionChanged != null)
                    {
                        TransmissionChanged(this, new TransmissionChangedEventArgs(message));
                    }
                }), null);
        }

        //个人向聊天界面发送取消上传的消息
        private void DocUploader_Canceled(object sender, UploadEventArgs e)
        {
            // This handles both kinds of upload control. The fast control raises it through its
            // Cancel event, and the regular control through its uploader's Canceled event.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    // The ContainsKey guard covers cases where another path already removed the
                    // control, for example CloselFile or CloseWithoutTip.
                    if (_cacheUploadControl.ContainsKey(e.LocalUploaderFile.CloudFileMetadata.Md5))
                    {
                        var control = _cacheUploadControl[e.LocalUploaderFile.CloudFileMetadata.Md5];
                        itemsPanel.Items.Remove(control);
                        _cacheUploadControl.TryRemove(e.LocalUploaderFile.CloudFileMetadata.Md5, out control);
                        CheckNeedClose();
                    }

                    // Unlike the download cancel handler, this check sits outside the cache guard.
                    // A cancel that arrives after the cache was cleared still sends a message when
                    // NeedSendMsg is true.
                    if (!e.NeedSendMsg) return;

                    DocMessage message = new DocMessage("");
                    message.FromUserJid = UserChatRecord.FromUserJid;
                    message.ToUserJid = UserChatRecord.ToUserJid;
                    message.FileName = e.LocalUploaderFile.CloudFileMetadata.Name;
                    message.Content = string.Format(TryFindResource("Undo") as string, message.FileName);
                    message.SourceType = SourceType.LANTAVO;
                    message.ChatSource = UserChatRecord.ChatSource;
                    // Identify is set to the MD5, so the receiving side can tell which file the
                    // cancel refers to.
                    message.Identify = e.LocalUploaderFile.CloudFileMetadata.Md5;
                    message.DocMessageType = DocMessageType.SendCancel;
                    message.ToUserName = UserChatRecord.ReceiverInfo.Name;
                    message.FromUserName = ChatConst.CurrentUser.UserNickName;
                    if (TransmissionChanged != null)
                    {
                        TransmissionChanged(this, new TransmissionChangedEventArgs(message));
                    }
                }), null);
        }

        /// <summary>
        /// 取消传输
        /// </summary>
        /// <param name="md5"></param>
        public void CancelFile(string md5, bool needSendMsg = true)
        {
            // Uploads are checked first; if the same MD5 were in both caches, only the upload
            // would be cancelled. This method never removes anything itself, leaving removal to
            // the cancel handlers.
            if (_cacheUploadControl.ContainsKey(md5))
            {
                var control = _cacheUploadControl[md5];
                var uploadControl = control as UploadControl;
                if (uploadControl != null)
                {
                    uploadControl.Cancel(needSendMsg);
                }
                else
                {
                    var fastControl = control as UploadFastControl;
                    if (fastControl != null)
                    {
                        fastControl.CancelTransmission(needSendMsg);
                    }
                }
            }
            else if (_cacheDownloadControl.ContainsKey(md5))
            {
                var control = _cacheDownloadControl[md5] as DownloadControl;
                if (control != null)
                {
                    control.Cancel(needSendMsg);
                }
            }
        }
        /// <summary>
        /// Works like CancelFile, except that an upload control is also removed here directly
        /// rather than only through the cancel handler.
        /// </summary>
        public void CloselFile(string md5, bool needSendMsg = true)
        {
            if (_cacheUploadControl.ContainsKey(md5))
            {
                var control = _cacheUploadControl[md5];
                var uploadControl = control as UploadControl;
                if (uploadControl != null)
                {
                    uploadControl.Cancel(needSendMsg);
                }
                else
                {
                    var fastControl = control as UploadFastControl;
                    if (fastControl != null)
                    {
                        fastControl.CancelTransmission(needSendMsg);
                    }
                }
                // Invoke lets this run from any thread. If the cancel handler runs first or later,
                // its ContainsKey check stops it from removing the control a second time.
                this.Dispatcher.Invoke(new Action(() =>
                    {
                        itemsPanel.Items.Remove(control);
                        _cacheUploadControl.TryRemove(md5, out control);
                        CheckNeedClose();
                    }), null);
            }
            else if (_cacheDownloadControl.ContainsKey(md5))
            {
                // A download is not removed here; that is left to DocDownloader_Canceled when the
                // downloader reports the cancel. needSendMsg is forwarded to the cancel request.
                var control = _cacheDownloadControl[md5] as DownloadControl;
                if (control != null)
                {
                    control.Cancel(needSendMsg);
                }
            }
        }

        /// <summary>
        /// 关闭Control
        /// </summary>
        /// <returns></returns>
        public bool CloseControl()
        {
            // With nothing cached the panel can close at once, without asking the user.
            if (_cacheUploadControl.Count == 0 && _cacheDownloadControl.Count == 0)
            {
                return true;
            }
            // The user must confirm before running transfers are dropped. Answering Cancel keeps
            // everything and returns false.
            if (ScpMessageBox.Show(TryFindResource("TransmissionMsg") as string, TryFindResource("Warning") as string, ScpMessageButtonType.OKAndCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                CloseWithoutTip();
                // CloseWithoutTip has just emptied itemsPanel, so this raises ControlClosing
                // whenever a subscriber exists.
                CheckNeedClose();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Cancels every cached transfer, then empties both caches and the panel. It does not call
        /// CheckNeedClose itself; CloseControl does that after calling it.
        /// </summary>
        public void CloseWithoutTip(bool needSendMsg = true)
        {
            // ToList iterates over a snapshot, because cancel handlers called synchronously on the
            // UI thread may remove entries from the cache during the loop.
            foreach (var control in _cacheUploadControl.Values.ToList())
            {
                var uploadControl = control as UploadControl;
                if (uploadControl != null)
                {
                    uploadControl.Cancel(needSendMsg);
                    continue;
                }
                var fastControl = control as UploadFastControl;
                if (fastControl != null)
                {
                    fastControl.CancelTransmission(needSendMsg);
                }
            }
            foreach (var control in _cacheDownloadControl.Values.ToList())
            {
                var downloadControl = control as DownloadControl;
                if (downloadControl != null)
                {
                    downloadControl.Cancel(needSendMsg);
                }
            }
            // The caches are cleared after the cancels are requested. A cancel event arriving
            // later finds no key, which changes what the handlers send.
            _cacheUploadControl.Clear();
            _cacheDownloadControl.Clear();
            itemsPanel.Items.Clear();
        }
        /// <summary>
        /// Returns true as soon as any transfer is still running. Waiting or finished controls do
        /// not count, and with both caches empty the result is false.
        /// </summary>
        public bool CheckHasTrans()
        {
            foreach (var kv in _cacheUploadControl)
            {
                var control = kv.Value;
                var uploadControl = control as UploadControl;
                if (uploadControl != null && uploadControl.ProcessState == Desktop.Document.ProcessState.Processing)
                {
                    return true;
                }
                // A fast control is counted through its IsUpdateLoading flag rather than a
                // ProcessState.
                var fastControl = control as UploadFastControl;
                if (fastControl != null && fastControl.IsUpdateLoading == true)
                {
                    return true;
                }
            }
            foreach (var kv in _cacheDownloadControl)
            {
                var control = kv.Value as DownloadControl;
                // The cast is not checked for null here. That relies on the download cache holding
                // only DownloadControl values.
                if (control.ProcessState == Desktop.Document.ProcessState.Processing)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Pushes a language change into each listed control so that their texts refresh.
        /// </summary>
        public void ReloadMultiLanguage()
        {
            // Reads the fields into locals and tests them for null. The constructor always creates
            // both caches, so these checks only guard the loops.
            var uploadTemp = _cacheUploadControl;
            if (uploadTemp != null)
            {
                foreach (var kv in uploadTemp)
                {
                    var control = kv.Value;
                    var uploadControl = control as UploadControl;
                    if (uploadControl != null)
                    {
                        uploadControl.ReloadMultiLanguage();
                        continue;
                    }
                    var fastControl = control as UploadFastControl;
                    // Fast controls are refreshed only while IsUpdateLoading is true; idle fast
                    // controls keep their current texts.
                    if (fastControl != null && fastControl.IsUpdateLoading)
                    {
                        fastControl.ReloadMultiLanguage();
                    }
                }
            }
            var downloadTemp = _cacheDownloadControl;
            if (downloadTemp != null)
            {
                foreach (var kv in downloadTemp)
                {
                    var control = kv.Value as DownloadControl;
                    if (control != null)
                    {
                        control.ReloadMultiLanguage();
                    }
                }
            }
        }
    }
}
