/*
 * Shows one image chat message and moves its file to or from cloud storage. After MessageModel and
 * IsSend are set, InitData picks a path. A received image is shown from LocalFilePath when
 * present, and is otherwise downloaded into the IM image folder under its MD5 name. A sent image
 * is shown from disk and uploaded; the message data is then filled from the upload metadata and
 * MessageSended is raised. Failures show errorText with a code in its Tag, and clicking it retries
 * only the Download and Upload codes.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Services.Folder;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.MessageCenter;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANTAVO.Desktop.Components.IM
{
    public partial class ImageDisplay : UserControl
    {
        private IFolderService _folderService;

        /// <summary>
        /// Both overlays start collapsed; InitData, the transfer callbacks and OnFail switch them.
        /// </summary>
        public ImageDisplay()
        {
            InitializeComponent();

            this.errorText.Visibility = Visibility.Collapsed;
            this.loadGrid.Visibility = Visibility.Collapsed;
            this._folderService = new FolderService();
        }

        /// <summary>
        /// Raised from OnMessageSend once the image data holds its cloud ids, with MessageData as
        /// the payload.
        /// </summary>
        public event EventHandler<MessageSendedEventArgs> MessageSended;

        /// <summary>
        /// This overload does not start loading; InitData must be called afterwards.
        /// </summary>
        public ImageDisplay(DisplayMessageModel messageModel, bool isSend)
            : this()
        {
            this.MessageModel = messageModel;
            this.IsSend = isSend;
        }

        public bool IsSend { get; set; }

        public DisplayMessageModel MessageModel { get; set; }

        /// <summary>
        /// This is null when there is no model or SendData is not an ImageMessage; InitData and
        /// DownloadImage check for that.
        /// </summary>
        private ImageMessage MessageData
        {
            get
            {
                return this.MessageModel == null ? null : this.MessageModel.SendData as ImageMessage;
            }
        }

        /// <summary>
        /// Does nothing when MessageData is null, so a model whose SendData isn't an ImageMessage
        /// leaves the control empty.
        /// </summary>
        public void InitData()
        {
            if (MessageData == null)
            {
                return;
            }
            if (!this.IsSend)
            {
                // A received image already on disk is shown without any network request.
                if (File.Exists(MessageData.LocalFilePath))
                {
                    SetImageSource(MessageData.LocalFilePath);
                    this.errorText.Visibility = Visibility.Collapsed;
                    this.loadGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    DownloadImage();
                }
            }
            else
            {
                // A sent image missing from disk is marked NotExist, a code the error click
                // handler does not retry.
                if (File.Exists(MessageData.LocalFilePath))
                {
                    SetImageSource(MessageData.LocalFilePath);
                    UploadImage();
                }
                else
                {
                    OnFail(this.TryFindResource("NotExist") as string, "NotExist");
                }
            }
        }

        /// <summary>
        /// Tag holds the path used by the double-click handler. If the file can't be read, Source
        /// keeps its earlier value and no error is shown, unlike SetDownloadImageSource.
        /// </summary>
        private void SetImageSource(string filePath)
        {
            this.image.Tag = filePath;
            this.loadGrid.Visibility = Visibility.Collapsed;
            var img = IconUtils.ReadImageFromFile(filePath);
            if (img != null)
                this.image.Source = img;
        }

        /// <summary>
        /// Unlike SetImageSource, an unreadable file is reported with the Download code, so a click
        /// on the error retries the download.
        /// </summary>
        private void SetDownloadImageSource(string filePath)
        {
            this.image.Tag = filePath;
            this.loadGrid.Visibility = Visibility.Collapsed;
            var img = IconUtils.ReadImageFromFile(filePath);
            if (img != null)
                this.image.Source = img;
            else
                OnFail(this.TryFindResource("Download") as string, "Download");
        }

        private void UploadImage()
        {
            string localFile = MessageData.LocalFilePath;
            // Checks only for an empty path; InitData has already tested File.Exists before
            // calling this.
            if (string.IsNullOrEmpty(localFile))
            {
                OnFail(this.TryFindResource("NotExist") as string, "NotExist");
                return;
            }

            try
            {
                var uploadFile = new LocalUploaderFile(localFile);
                // Sender and receiver come from the message, and source and type mark the cloud
                // file as a chat image.
                uploadFile.CloudFileMetadata.ToUserId = this.MessageModel.SendData.ToUserId;
                uploadFile.CloudFileMetadata.FromUserId = this.MessageModel.SendData.FromUserId;
                uploadFile.CloudFileMetadata.FileSource = RestfulService.CloudDrive.FileSource.Chat;
                uploadFile.CloudFileMetadata.FileType = RestfulService.CloudDrive.FileType.Image;
                IDocumentUploader uploader;
                // With an uploader the spinner stays visible until Completed or Failed fires.
                // Without one, the message is sent at once with whatever metadata uploadFile
                // already carries.
                if (ChatConst.DocumentManager.TryGetDocumentUploader(uploadFile, out uploader))
                {
                    uploader.Completed += DocUploader_Completed;
                    uploader.Failed += DocUploader_Failed;
                    this.loadGrid.Visibility = Visibility.Visible;
                    uploader.AsynMultiPartUpload();
                }
                else
                {
                    OnMessageSend(uploadFile);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Document", localFile + this.TryFindResource("UploadImageError"), ex);

                // A DriveException gets the Fail code, which a click does not retry, plus a
                // message box. Any other exception gets the retryable Upload code.
                if (ex is DriveException)
                {
                    OnFail(this.TryFindResource("Fail") as string, "Fail");
                    ScpMessageBox.Show(this.TryFindResource("UpLoadError1") as string,MessageBoxImage.Error);
                }
                else
                {
                    OnFail(this.TryFindResource("Upload") as string, "Upload");
                }
            }
        }

        /// <summary>
        /// Copies the cloud metadata into the ImageMessage itself and marks it as needing a
        /// receipt. MessageSended is raised only when a handler is attached.
        /// </summary>
        private void OnMessageSend(LocalUploaderFile localFile)
        {
            MessageData.CloudFileId = localFile.CloudFileMetadata.Id;
            MessageData.FileId = localFile.CloudFileMetadata.FileId;
            MessageData.MD5 = localFile.CloudFileMetadata.Md5;
            MessageData.FileName = localFile.CloudFileMetadata.Name;
            MessageData.IsNeedReceipt = true;
            MessageData.LocalFilePath = localFile.LocalPath;
            MessageData.TotalBytes = localFile.CloudFileMetadata.Length;

            if (this.MessageSended != null)
            {
                this.MessageSended(this, new MessageSendedEventArgs() { MessageSendData = MessageData });
            }
        }

        private void DocUploader_Failed(object sender, UploadEventArgs e)
        {
            OnFail(this.TryFindResource("Upload") as string, "Upload");
        }

        /// <summary>
        /// Can be called from any thread because the UI work goes through Dispatcher.Invoke.
        /// errorCode is stored in errorText.Tag, where errorText_MouseLeftButtonDown reads it to
        /// choose a retry.
        /// </summary>
        private void OnFail(string text, string errorCode)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.errorText.Text = text;
                this.errorText.Tag = errorCode;
                this.errorText.Visibility = Visibility.Visible;
                this.loadGrid.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// On the UI thread, hides both overlays and sends the message with the uploaded file's
        /// metadata.
        /// </summary>
        private void DocUploader_Completed(object sender, UploadEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.errorText.Visibility = Visibility.Collapsed;
                this.loadGrid.Visibility = Visibility.Collapsed;
                OnMessageSend(e.LocalUploaderFile);
            }));
        }

        private void DownloadImage()
        {
            if (MessageData != null)
            {
                var fileRecord = new FileDownloadRecord();
                fileRecord.CloudFileId = MessageData.CloudFileId;
                fileRecord.FileId = MessageData.FileId;
                var fileName = fileRecord.FileName = MessageData.FileName;
                fileRecord.MD5 = MessageData.MD5;
                var imageFolder = _folderService.GetIMImageFolder();
                // The local name is the MD5 plus the original extension, so "a.png" with MD5
                // "abc123" becomes "abc123.png", and every message with the same MD5 and extension
                // maps to one local file.
                var localFile = fileRecord.LocalPath = Path.Combine(imageFolder, MessageData.MD5 + Path.GetExtension(fileName));
                // MD5 and file name come from the message, so the combined path must stay inside
                // the image folder. A value like "..\x" fails, and the download is refused with
                // the Download code.
                if (!IsInsideFolder(imageFolder, localFile))
                {
                    OnFail(this.TryFindResource("Download") as string, "Download");
                    return;
                }
                var totalBytes = fileRecord.TransmissionStatus.TotalBytes = MessageData.TotalBytes;
                // An existing file is reused only when its size equals TotalBytes; a file of any
                // other size is downloaded again.
                if (File.Exists(localFile) && new FileInfo(localFile).Length == totalBytes)
                {
                    this.errorText.Visibility = Visibility.Collapsed;
                    SetDownloadImageSource(localFile);
                }
                else
                {
                    try
                    {
                        // On completion the file at the record's LocalPath is shown through the
                        // Dispatcher; on failure the Download error is set.
                        var downloader = ChatConst.DocumentManager.GetDocumentDownloader(fileRecord);
                        downloader.Completed += DocDownloader_Completed;
                        downloader.Failed += DocDownloader_Failed;
                        this.loadGrid.Visibility = Visibility.Visible;
                        downloader.AsynMultiPartDownload();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ExceptionLog("Document", this.TryFindResource("DownloadImageError") as string, ex);

                        if (ex is DriveException)
                        {
                            OnFail(this.TryFindResource("Fail") as string, "Fail");
                            ScpMessageBox.Show(this.TryFindResource("DownloadImageError") as string, MessageBoxImage.Error);
                        }
                        else
                        {
                            OnFail(this.TryFindResource("Download") as string, "Download");
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Both paths are made full first, so relative parts and ".." are resolved before
        /// comparing. The separator is appended to the root so that "C:\img" does not accept
        /// "C:\img2\a.png". The comparison ignores case, an empty folder means the current
        /// directory, and any exception from GetFullPath, such as illegal characters, yields false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void DocDownloader_Failed(object sender, DownloadingEventArgs e)
        {
            OnFail(this.TryFindResource("Download") as string, "Download");
        }

        private void DocDownloader_Completed(object sender, DownloadingEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.errorText.Visibility = Visibility.Collapsed;
                SetDownloadImageSource(e.FileDownloadRecord.LocalPath);
            }));
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click opens the file, via Process.Start on the path in Tag, which is
            // set once an image path has been assigned. Every click is marked handled, so it does
            // not reach parent elements.
            if (e.ClickCount == 2)
            {
                Image image = sender as System.Windows.Controls.Image;
                if (image.Tag != null)
                {
                    System.Diagnostics.Process.Start(image.Tag.ToString());
                }
            }
            e.Handled = true;
        }

        private void errorText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only Download and Upload are retried; clicks on NotExist or Fail errors do nothing.
            if (errorText.Tag.ToString() == "Download")
            {
                DownloadImage();
            }
            else if (errorText.Tag.ToString() == "Upload")
            {
                UploadImage();
            }
        }
    }
}
