/*
 * Shows one page of cloud files in a data grid, with type filtering, selection, deletion and
 * download requests. GetFileList appends the pager's current page from the document manager into
 * fileList. InitData binds the grid to that list or to a copy filtered by type, and stores the
 * filter in _fileType. ReSetDataSource clears fileList and reloads it; page changes, refresh and
 * both delete paths go through it, and the last three also read the total count into the pager
 * again. Downloads are not started here: the control raises Download with the chosen metadata and
 * save path for a subscriber.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.File;
using System.IO;
using LANTAVO.Desktop.RestfulService.CloudDrive;
using LANTAVO.Desktop.Document;
using LANTAVO.Desktop.Document.Implement;

namespace LANTAVO.Desktop.Client.CloudDrive
{
    /// <summary>
    /// FileListControl.xaml 的交互逻辑
    /// </summary>
    public partial class FileListControl : UserControl
    {
        IShellConfigService _shellConfigService;

        /// <summary>
        /// Read in the Loaded handler, so the download handler relies on Loaded having already run.
        /// </summary>
        ShellConfig _config;
        
        /// <summary>
        /// The current filter. ReSetDataSource uses it to rebind with the same filter, and
        /// select-all uses it to skip rows of other types.
        /// </summary>
        FileType _fileType;

        /// <summary>
        /// Holds the rows of the current page only. It is null from the moment ReSetDataSource
        /// clears it until GetFileList creates it again.
        /// </summary>
        List<DataGridEntity> fileList;

        IDocumentManager docManager;
        public FileListControl()
        {

            InitializeComponent();

            this.docManager = new DocumentManager(DriveUtils.CurrentUser.UserId, DriveUtils.CurrentUser.AccessToken, DriveUtils.CurrentUser.ServiceRegion);

            this.Loaded += FileListControl_Loaded;
            // Each page change reloads fileList for the new page index through ReSetDataSource.
            dataPager.PageChanged += new PageChangedRouteEventHandler(DataPager_PageChanged);
        }

        void DataPager_PageChanged(object sender, PageChangedEventArgs e)
        {
            ReSetDataSource();
        }

        void FileListControl_Loaded(object sender, RoutedEventArgs e)
        {
            _shellConfigService = new ShellConfigService();
            _config = _shellConfigService.Read();

            if (string.IsNullOrEmpty(DriveUtils.CurrentUser.UserId))
            {
                return;
            }

            int totalCount = 0;
            // The total count only sets the size of the pager. A failure shows a message and
            // leaves TotalCount as it was.
            if (this.docManager.TryGetFilesCount(DriveUtils.CurrentUser.UserId, out totalCount))
            {
                this.dataPager.TotalCount = totalCount;
            }
            else
            {
                ScpMessageBox.Show(TryFindResource("GetFileTotalERROR") as string, MessageBoxImage.Hand);
            }
        }
        #region 外部可调用

        /// <summary>
        /// Carries the cloud file metadata and the target path. Every download from this control
        /// leaves through this event.
        /// </summary>
        internal event EventHandler<DownloadEventArgs> Download;

        #endregion
        public void InitData()
        {
            // The list is fetched only when it is missing or empty, so repeated calls reuse the
            // loaded page. After ReSetDataSource it is already filled, and only an empty page
            // causes one more fetch.
            if (fileList == null || fileList.Count == 0)
            {
                GetFileList();
            }
            _fileType = FileType.All;
            // The grid is bound to fileList itself, so the IsSelect values changed through the
            // grid sit on the same objects that delete_Click reads.
            dgFileList.ItemsSource = fileList;
        }

        /// <summary>
        /// Uses the same loading rule as InitData(), but binds a filtered copy instead of fileList.
        /// </summary>
        public void InitData(FileType fileType)
        {
            if (fileList == null || fileList.Count == 0)
            {
                GetFileList();
            }
            _fileType = fileType;
            // The filter builds a new list for display; select-all marks only the rows it shows,
            // while delete still works on the full fileList.
            dgFileList.ItemsSource = fileList.FindAll(p => p.FileType == fileType);
        }

        private void GetFileList()
        {
            // Items are appended and never replaced. A caller that wants a fresh page sets
            // fileList to null first, as ReSetDataSource does.
            if (fileList == null)
            {
                fileList = new List<DataGridEntity>();
            }
            if (string.IsNullOrEmpty(DriveUtils.CurrentUser.UserId))
            {
                return;
            }

            try
            {
                // Only one page is requested, using the pager's current PageSize and PageIndex.
                var list = docManager.ListDocument(DriveUtils.CurrentUser.UserId, dataPager.PageSize, dataPager.PageIndex);

                // A null result leaves fileList as it was instead of raising an error.
                if (list == null)
                {
                    return;
                }

                foreach (var item in list)
                {
                    fileList.Add(new DataGridEntity(item));
                }
            }
            catch (Exception ex)
            {
                // The error shows the resource text with the exception message appended, and rows
                // added before the failure stay in the list.
                ScpMessageBox.Show(TryFindResource("GetFileListERROR") as string + ex.Message, MessageBoxImage.Hand);
            }
        }

        private void ckbSelectedAll_Checked(object sender, RoutedEventArgs e)
        {
            // Select-all only touches rows loaded on the current page that match the filter.
            foreach (var item in fileList)
            {
                if (!item.IsSelect && (_fileType == FileType.All || item.FileType == _fileType))
                {
                    item.IsSelect = true;
                }
            }
        }

        private void ckbSelectedAll_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unlike select-all, clearing ignores the filter and deselects every loaded row.
            foreach (var item in fileList)
            {
                if (item.IsSelect)
                {
                    item.IsSelect = false;
                }
            }
        }

        private void refresh_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(DriveUtils.CurrentUser.UserId))
            {
                return;
            }

            // The page is reloaded before the count is read, so the grid refreshes even when the
            // count request fails.
            ReSetDataSource();

            int totalCount = 0;
            if (this.docManager.TryGetFilesCount(DriveUtils.CurrentUser.UserId, out totalCount))
            {
                this.dataPager.TotalCount = totalCount;
            }
            else
            {
                ScpMessageBox.Show(TryFindResource("GetFileTotalERROR") as string, MessageBoxImage.Hand);
            }
        }

        private void ReSetDataSource()
        {
            // Clearing first makes GetFileList start from an empty list. InitData then fetches
            // again only if that page came back empty.
            fileList = null;
            GetFileList();
            if (_fileType == FileType.All)
            {
                InitData();
            }
            else
            {
                InitData(_fileType);
            }
        }

        private void delete_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(DriveUtils.CurrentUser.UserId))
            {
                return;
            }

            List<DataGridEntity> deleteList = fileList.FindAll(p => p.IsSelect);
            if (deleteList.Count > 0)
            {
                // Nothing is deleted unless the user confirms with OK. With no checked rows, no
                // dialog appears at all.
                if (ScpMessageBox.Show(Window.GetWindow(this),
                    TryFindResource("DeleteWarning") as string, "提示", ScpMessageButtonType.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    foreach (DataGridEntity item in deleteList)
                    {
                        // One grid row can hold several cloud files in ListFile, and each of them
                        // is deleted by its id.
                        foreach (var i in item.ListFile)
                        {
                            this.docManager.DeleteFile(i.Id);
                        }
                    }
                    // The reload and the count refresh run once, after all the deletions.
                    ReSetDataSource();

                    int totalCount = 0;
                    if (this.docManager.TryGetFilesCount(DriveUtils.CurrentUser.UserId, out totalCount))
                    {
                        this.dataPager.TotalCount = totalCount;
                    }
                    else
                    {
                        ScpMessageBox.Show(TryFindResource("GetFileTotalERROR") as string, MessageBoxImage.Hand);
                    }
                }
            }
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void search_Click(object sender, RoutedEventArgs e)
        {
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
        }

        //下载文件
        private void download_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(DriveUtils.CurrentUser.UserId))
            {
                return;
            }

            if (this.Download != null)
            {
                var downloadPath = "";
                // An empty configured DownloadPath falls back to the config's default path. The
                // folder is then created if it does not exist.
                if (string.IsNullOrEmpty(_config.DownloadPath))
                {
                    downloadPath = _config.GetDefaultPath();
                }
                else
                {
                    downloadPath = this._config.DownloadPath;
                }

                if (!System.IO.Directory.Exists(downloadPath))
                {
                    System.IO.Directory.CreateDirectory(downloadPath);
                }

                DownloadEventArgs args = new DownloadEventArgs();
                var item = this.dgFileList.SelectedItem as DataGridEntity;
                // Only the first metadata entry in ListFile is downloaded. The row comes from
                // SelectedItem, which Row_MouseEnter sets on hover.
                args.CloudFileMetadata = item.ListFile[0];
                // Only the file-name part of the cloud name is kept. For example, the name
                // docs/a.txt with the folder C:\Dl gives C:\Dl\a.txt.
                args.SavePath = System.IO.Path.Combine(downloadPath, System.IO.Path.GetFileName(args.CloudFileMetadata.Name));
                // A combined path that does not resolve to a file directly inside the download
                // folder is dropped, and no Download event is raised.
                if (!IsDirectlyInFolder(args.SavePath, downloadPath))
                {
                    return;
                }
                if (this.Download != null)
                {
                    this.Download(this, args);
                }
            }
        }

       
        //另存为
        private void saveAs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(DriveUtils.CurrentUser.UserId))
            {
                return;
            }

            // As with download, the target is the first file of the row that hovering selected.
            var file = (this.dgFileList.SelectedItem as DataGridEntity).ListFile[0];
            
            // The dialog proposes the cloud file's name and extension. The path the user picks is
            // passed on as chosen, without the folder check used by the download handler.
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.DefaultExt = Path.GetExtension(file.Name);
            saveFileDialog.FileName = Path.GetFileName(file.Name);
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var savePath = saveFileDialog.FileName;

                // With no subscriber, the chosen path is not used.
                if (this.Download != null)
                {
                    DownloadEventArgs args = new DownloadEventArgs();
                    args.SavePath = savePath;
                    args.CloudFileMetadata = file;

                    this.Download(this, args);
                }
            }
        }
        //删除
        private void delete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(DriveUtils.CurrentUser.UserId))
            {
                return;
            }

            if (ScpMessageBox.Show(Window.GetWindow(this),
                    TryFindResource("DeleteWarning") as string, "提示", ScpMessageButtonType.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                // Unlike delete_Click, this deletes only the files of the selected row and ignores
                // the checkbox marks.
                var item = this.dgFileList.SelectedItem as DataGridEntity;
                foreach (var i in item.ListFile)
                {
                    this.docManager.DeleteFile(i.Id);
                }

                ReSetDataSource();

                int totalCount = 0;
                if (this.docManager.TryGetFilesCount(DriveUtils.CurrentUser.UserId, out totalCount))
                {
                    this.dataPager.TotalCount = totalCount;
                }
                else
                {
                    ScpMessageBox.Show(Window.GetWindow(this), this.TryFindResource("GetFileTotalERROR") as string, MessageBoxImage.Hand);
                }
            }
        }
        /// <summary>
        /// 设置每笔记录显示鼠标滑过效果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgFileList_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Removing the handler before adding it keeps a single handler on a row when
            // LoadingRow fires more than once for the same row object.
            e.Row.MouseEnter -= new MouseEventHandler(Row_MouseEnter);
            e.Row.MouseEnter += new MouseEventHandler(Row_MouseEnter);
        }

        /// <summary>
        /// Compares the parent directory of filePath with folder, both made absolute, ignoring case
        /// and trailing separators. For example, C:\Dl\a.txt against C:\Dl\ compares C:\Dl with
        /// C:\Dl and gives true, while C:\Dl\sub\a.txt gives C:\Dl\sub and so false.
        /// </summary>
        private static bool IsDirectlyInFolder(string filePath, string folder)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            var fileDir = Path.GetDirectoryName(Path.GetFullPath(filePath)) ?? string.Empty;
            var folderFull = Path.GetFullPath(folder);
            return string.Equals(fileDir.TrimEnd(separators), folderFull.TrimEnd(separators), StringComparison.OrdinalIgnoreCase);
        }

        private void Row_MouseEnter(object sender, MouseEventArgs e)
        {
            DataGridRow row = (DataGridRow)sender;
            // Hovering a row selects it. The row-level download, save-as and delete handlers all
            // pick their target this way.
            dgFileList.SelectedIndex = row.GetIndex();
        }
    }
}
