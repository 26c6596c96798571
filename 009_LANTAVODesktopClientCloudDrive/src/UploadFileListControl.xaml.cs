/*
 * Keeps the list of upload rows and a map from each file's MD5 hash to its row, and raises
 * CountChanged whenever an entry is added or removed. UploadFile turns a local path into a
 * LocalUploaderFile, rejects a hash that is already listed, and passes the file to
 * AddUploadControl, which either builds a UploaderFastControl or wraps an IDocumentUploader in an
 * UploaderControl. InitUnuploadFile rebuilds rows from the upload records kept by the document
 * manager and discards records whose file is missing or changed. A cancel event removes the row
 * and its hash, while completion only shows a message box. The document manager is built from
 * DriveUtils.CurrentUser in the constructor, so the current user must be set before this control
 * is created.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Document.Implement;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Client.CloudDrive
{
    /// <summary>
    /// 上传文件列表控件
    /// </summary>
    public partial class UploadFileListControl : UserControl
    {
        /// <summary>
        /// Raised after each add to or removal from _cacheControl; read Count for the new value.
        /// </summary>
        public event EventHandler CountChanged;

        /// <summary>
        /// Keyed by CloudFileMetadata.Md5, so two files with identical content cannot both be
        /// listed; Dictionary.Add throws on a repeated key, which both callers check for first.
        /// </summary>
        Dictionary<string, UserControl> _cacheControl;
        IDocumentManager docManager;

        public UploadFileListControl()
        {
            InitializeComponent();

            this.Loaded += UploadFileListControl_Loaded;
            _cacheControl = new Dictionary<string, UserControl>();
            docManager = new DocumentManager(DriveUtils.CurrentUser.UserId,
                DriveUtils.CurrentUser.AccessToken,
                DriveUtils.CurrentUser.ServiceRegion);
        }

        private void UploadFileListControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 新建上传任务
        /// </summary>
        /// <param name="localPath"></param>
        /// <param name="toUserId"></param>
        /// <param name="fileType">上传的文件类型</param>
        public void UploadFile(string localPath, string toUserId, FileType fileType)
        {
            try
            {
                LocalUploaderFile localFile = new LocalUploaderFile(localPath);
                localFile.CloudFileMetadata.ToUserId = toUserId;
                localFile.CloudFileMetadata.FromUserId = DriveUtils.CurrentUser.UserId;
                localFile.CloudFileMetadata.FileSource = FileSource.Personal;
                localFile.CloudFileMetadata.FileType = fileType;

                // For example, choosing the same file twice, or a copy with identical content,
                // shows an information box and adds nothing.
                if (_cacheControl.Keys.Contains(localFile.CloudFileMetadata.Md5))
                {
                    ScpMessageBox.Show(this.TryFindResource("UploadFileERROR1") as string, MessageBoxImage.Information);
                    return;
                }
                // The fast row starts its upload inside AddUploadControl, and this cast yields
                // null for it, so Upload here runs only for UploaderControl rows.
                UploaderControl uploader = AddUploadControl(localFile, false) as UploaderControl;
                if (uploader != null)
                {
                    uploader.Upload();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Document", this.TryFindResource("UploadFileERROR2") as string, ex);
                ScpMessageBox.Show(Window.GetWindow(this), this.TryFindResource("UploadFileERROR3") as string + ex.Message, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 上传文件数量
        /// </summary>
        public Int32 Count { get { return this._cacheControl.Count; } }

        public void InitUnuploadFile()
        {
            // Without a signed-in user id nothing is restored.
            if (string.IsNullOrEmpty(DriveUtils.CurrentUser.UserId))
            {
                return;
            }
            // The try wraps the whole loop, so a single exception is logged and every remaining
            // record is skipped.
            try
            {
                IList<LocalUploaderFile> localFiles = docManager.GetAllUnuploadFile(
                    DriveUtils.CurrentUser.UserId);

                foreach (LocalUploaderFile localFile in localFiles)
                {
                    if (System.IO.File.Exists(localFile.LocalPath))
                    {
                        // The stored hash is compared with a fresh hash of the file on disk; a
                        // modified file, like a missing one, has its record deleted instead of
                        // resumed.
                        if (localFile.CloudFileMetadata.Md5 == MD5Helper.GetMD5HashFromFile(localFile.LocalPath))
                        {
                            // A record whose hash is already listed only has its config deleted;
                            // processing then moves on to the next record in the list.
                            if (_cacheControl.ContainsKey(localFile.CloudFileMetadata.Md5))
                            {
                                docManager.DeleteUploadConfig(localFile.CloudFileMetadata.Id);
                                continue;
                            }

                            // Passing true keeps a restored record out of the fast branch;
                            // ContinueUpload then shows the saved progress in a paused state.
                            UploaderControl uploader = AddUploadControl(localFile, true) as UploaderControl;
                            if (uploader != null)
                            {
                                uploader.ContinueUpload();
                            }
                        }
                        else { docManager.DeleteFile(localFile.CloudFileMetadata.Id); }
                    }
                    else { docManager.DeleteFile(localFile.CloudFileMetadata.Id); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Document", this.TryFindResource("InitUnuploadFileERROR") as string, ex);
            }
        }

        private UserControl AddUploadControl(LocalUploaderFile localFile, bool isRecord)
        {
            IDocumentUploader uploader;

            // A new task for which TryGetDocumentUploader returns false gets a
            // UploaderFastControl; in every other case the code below uses the uploader from the
            // out parameter.
            if (!docManager.TryGetDocumentUploader(localFile, out uploader) && !isRecord)
            {
                UploaderFastControl fileUploader = new UploaderFastControl(localFile, docManager);
                fileUploader.Upload();
                fileUploader.Completed += DocUploader_Completed;
                fileUploader.Cancel += DocUploader_Canceled;
                fileUploader.Margin = new Thickness(5, 10, 10, 0);
                _cacheControl.Add(localFile.CloudFileMetadata.Md5, fileUploader);
                if (CountChanged != null) { CountChanged(this, new EventArgs()); }
                this.uploadList.Items.Add(fileUploader);
                return fileUploader;
            }

            // The UploaderControl subscribes to the same uploader, so on completion the row
            // updates and this list also shows the success box.
            uploader.Canceled += DocUploader_Canceled;
            uploader.Completed += DocUploader_Completed;
            UploaderControl fileControl = new UploaderControl(localFile, uploader);
            fileControl.Margin = new Thickness(0, 10, 0, 0);
            this.uploadList.Items.Add(fileControl);
            _cacheControl.Add(localFile.CloudFileMetadata.Md5, fileControl);
            if (CountChanged != null) { CountChanged(this, new EventArgs()); }

            return fileControl;
        }

        /// <summary>
        /// 上传完成事件
        /// </summary>
        private void DocUploader_Completed(object sender, UploadEventArgs e)
        {
            // The uploader raises this event; the row stays in the list and Count does not change.
            Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(Window.GetWindow(this), this.TryFindResource("UploadSuccess") as string, MessageBoxImage.Information);
            }));
        }

        /// <summary>
        /// 上传文件被取消时
        /// </summary>
        private void DocUploader_Canceled(object sender, UploadEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                // The guard makes a second cancel event for the same hash do nothing.
                if (_cacheControl.ContainsKey(e.LocalUploaderFile.CloudFileMetadata.Md5))
                {
                    UserControl fileControl = _cacheControl[e.LocalUploaderFile.CloudFileMetadata.Md5];
                    this.uploadList.Items.Remove(fileControl);
                    _cacheControl.Remove(e.LocalUploaderFile.CloudFileMetadata.Md5);
                    if (CountChanged != null) { CountChanged(this, new EventArgs()); }
                }
            }));
        }

        private void cancelAll_Click(object sender, RoutedEventArgs e)
        {
            // A copy is iterated because DocUploader_Canceled may remove entries while the loop
            // runs; the cast passes over fast rows.
            foreach (UserControl control in _cacheControl.Values.ToList())
            {
                UploaderControl uploaderControl = control as UploaderControl;
                if (uploaderControl != null) { uploaderControl.Cancel(); }
            }
        }

        private void pauseAll_Click(object sender, RoutedEventArgs e)
        {
            // Only UploaderControl rows are paused; UploaderFastControl entries are passed over.
            foreach (UserControl control in _cacheControl.Values)
            {
                var uploaderControl = control as UploaderControl;
                if (uploaderControl != null)
                {
                    uploaderControl.Pause();
                }
            }
        }
    }
}
