/*
 * Keeps a visible list of file downloads, with one DownloaderControl per cloud file id, and a
 * dictionary cache that mirrors the items in downloadList. DownloadFile and InitUndownloadFile
 * both go through AddDownloadControl. It gets a downloader from the document manager, hooks its
 * Canceled and Completed events, adds the control to the list and the cache, and raises
 * CountChanged. A cancel removes the entry from both the list and the cache on the dispatcher
 * thread, so Count follows the number of listed downloads. The document manager is built once, in
 * the constructor, from the current user's id, token and region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Common;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Document.Implement;

namespace LANTAVO.Desktop.Client.CloudDrive
{
    /// <summary>
    /// DownloadFileListControl.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadFileListControl : UserControl
    {
        /// <summary>
        /// Keyed by CloudFileId. DownloadFile checks these keys to refuse a second download of the
        /// same cloud file, and Count reports the number of entries.
        /// </summary>
        private Dictionary<Int32, DownloaderControl> _cacheControl;

        /// <summary>
        /// Raised after each add and after each removal caused by a cancel, with this control as
        /// sender.
        /// </summary>
        public event EventHandler CountChanged;

        IDocumentManager docManager;

        public DownloadFileListControl()
        {
            InitializeComponent();

            this.Loaded += DownloadFileListControl_Loaded;

            _cacheControl = new Dictionary<int, DownloaderControl>();
            // Built from the user as it is at construction time, so every later call here uses
            // those credentials.
            this.docManager = new DocumentManager(DriveUtils.CurrentUser.UserId, DriveUtils.CurrentUser.AccessToken, DriveUtils.CurrentUser.ServiceRegion);
        }

        private void DownloadFileListControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public int Count
        {
            get
            {
                return _cacheControl.Count;
            }
        }
        /// <summary>
        /// 例程开始的时候找到上次下载未完成的文件
        /// </summary>
        public void InitUndownloadFile()
        {
            // With no signed-in user id there is nothing to resume, so the method returns without
            // touching the list or the cache.
            if (string.IsNullOrEmpty(DriveUtils.CurrentUser.UserId))
            {
                return;
            }

            try
            {
                // A record whose local file still exists is listed again and resumed with
                // ContinueDownload. A record whose file is gone has its saved download config
                // deleted instead, so it is not found again on a later start.
                foreach (var i in this.docManager.GetAllUndownloadFile(DriveUtils.CurrentUser.UserId))
                {
                    if (System.IO.File.Exists(i.LocalPath))
                    {
                        this.AddDownloadControl(i).ContinueDownload();
                    }
                    else
                    {
                        this.docManager.DeleteDownloadConfig(i.CloudFileId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the loop, and records already resumed stay listed.
                LogHelper.ExceptionLog("Document", TryFindResource("InitUndownloadFileERROR") as string, ex);
            }
        }

        /// <summary>
        /// 下载指定Id的文件
        /// </summary>
        /// <param name="savePath">本地磁盘文件存储位置，需要绝对路径</param>
        /// <param name="fileMetadata">下载的文件元数据</param>
        public void DownloadFile(string savePath, LANTAVO.Desktop.RestfulService.CloudDrive.CloudFileMetadata fileMetadata)
        {
            // A file that is already in the cache is refused with a message, so from this path
            // AddDownloadControl is never given a CloudFileId that is already cached.
            if(_cacheControl.Keys.Contains(fileMetadata.Id))
            {
                ScpMessageBox.Show(TryFindResource("DownloadFileERROR1") as string, MessageBoxImage.Asterisk);
                return;
            }

            try
            {
                var record = new FileDownloadRecord()
                {
                    CloudFileId = fileMetadata.Id,
                    FileId = fileMetadata.FileId,
                    FileName = fileMetadata.Name,
                    LocalPath = savePath,
                    MD5 = fileMetadata.Md5
                };
                // TotalBytes is set from the metadata Length before the downloader is created from
                // this record.
                record.TransmissionStatus.TotalBytes = fileMetadata.Length;

                this.AddDownloadControl(record).DownloadFile();
            }
            catch (Exception ex)
            {
                LogHelper.ExceptionLog("Document", TryFindResource("DownloadFileERROR2") as string, ex);
                // A DriveException gets a fixed message about the server address and the login.
                // Every other exception gets the resource text.
                if (ex is LANTAVO.Desktop.Document.DriveException)
                {
                    ScpMessageBox.Show("下载错误:无法获取到文档服务器地址，可能当前自动登录已经失效，请重新登录", MessageBoxImage.Error);
                }
                else
                {
                    ScpMessageBox.Show(TryFindResource("DownloadFileERROR3") as string, MessageBoxImage.Error);
                }
            }
        }

        DownloaderControl AddDownloadControl(FileDownloadRecord record)
        {
            // The event handlers are attached before the control is listed or started.
            var documentDownload = this.docManager.GetDocumentDownloader(record);
            documentDownload.Canceled += DocDownloader_Canceled;
            documentDownload.Completed += DocDownloader_Completed;

            var control = new DownloaderControl(record, documentDownload);
            control.Margin = new Thickness(0, 10, 0, 0);

            this.downloadList.Items.Add(control);
            // The list and the cache get the same control under the record's CloudFileId, which
            // the Canceled handler later uses to find it and remove it.
            this._cacheControl.Add(record.CloudFileId, control);

            if (this.CountChanged != null)
            {
                this.CountChanged(this, new EventArgs());
            }
            return control;
        }
        /// <summary>
        /// 下载成功了。
        /// </summary>
        void DocDownloader_Completed(object sender, DownloadingEventArgs e)
        {
            // Dispatcher.Invoke runs the message box on this control's UI thread and waits until
            // the delegate has run, whichever thread raised Completed.
            this.Dispatcher.Invoke(new Action(() =>
            {
                ScpMessageBox.Show(this.ParentWindow, TryFindResource("Completed") as string, MessageBoxImage.Asterisk);
            }));
        }

        /// <summary>
        /// Owner window passed to the completion message box.
        /// </summary>
        public Window ParentWindow
        {
            get;
            set;
        }
        /// <summary>
        /// 取消了某项下载，从列表中移除
        /// </summary>
        void DocDownloader_Canceled(object sender, DownloadingEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The key check makes a repeated or unknown cancel do nothing, so CountChanged
                // fires only when an entry was actually removed.
                if (this._cacheControl.ContainsKey(e.FileDownloadRecord.CloudFileId))
                {
                    var control = this._cacheControl[e.FileDownloadRecord.CloudFileId];
                    this.downloadList.Items.Remove(control);
                    this._cacheControl.Remove(e.FileDownloadRecord.CloudFileId);

                    if (this.CountChanged != null)
                    {
                        this.CountChanged(this, new EventArgs());
                    }
                }
            }));
        }

        private void cancelAll_Click(object sender, RoutedEventArgs e)
        {
            // ToList takes a snapshot first. A Cancel that raises Canceled runs the handler, which
            // removes entries from _cacheControl while this loop is still running.
            foreach (var control in this._cacheControl.Values.ToList())
            {
                control.Cancel();
            }
        }

        private void pauseAll_Click(object sender, RoutedEventArgs e)
        {
            // Each control in the cache is sent Pause in turn.
            foreach (var control in this._cacheControl.Values)
            {
                control.Pause();
            }
        }
    }
}
