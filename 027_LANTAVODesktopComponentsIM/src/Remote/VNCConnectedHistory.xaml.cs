/*
 * Shows today's entries from a remote-connection history XML file so the user can pick one and
 * return it through DialogResult. An edit mode lets the user check rows, delete them, and then
 * save or roll back. ReadVNCHistory fills HistoryDataSource in the constructor.
 * Window_ContentRendered then binds that collection to the grid, checks DefaultSelectedItem and
 * hooks the unsaved-edits prompt on Closing. CheckedItems holds the rows the user has checked, and
 * SelectItem returns its first element. btnEdit_Click snapshots clones before ChangeEditMode;
 * btnSave_Click writes the file, btnCancel_Click restores the snapshot, and both end in
 * ChangeSelectMode, which drops the snapshot.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Services.Folder;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Zentelix.EsClient.Appilication;

namespace LANTAVO.Desktop.Components.IM.Remote
{
    public partial class VNCConnectedHistory : WindowBase
    {
        /// <summary>
        /// ReadVNCHistory and WriteVNCHistory both join this name to FolderSrv.GetDataFolder(), so
        /// they read and write the same file.
        /// </summary>
        private const string VNCHISTORYFILENAME = "VNCHistory.xml";
        /// <summary>
        /// Path markup that Geometry.Parse turns into CheckedIcon; it is the default icon and the
        /// one ChangeSelectMode puts back.
        /// </summary>
        private const string TICKICON = "M 0 5 L 5 10 M 4 10 L 10 0";

        /// <summary>
        /// Path markup that ChangeEditMode parses into CheckedIcon, so a checked row looks
        /// different while rows are being marked for deletion.
        /// </summary>
        private const string FORKICON = "M 0 0 L 10 10 M 0 10 L 10 0";

        /// <summary>
        /// Hidden by default; only ChangeEditMode makes the checkbox column visible, and
        /// ChangeSelectMode hides it again.
        /// </summary>
        public static readonly DependencyProperty CbxHeaderVisibilityProperty =
            DependencyProperty.Register("CbxColumnVisibility", typeof(Visibility), typeof(VNCConnectedHistory), new PropertyMetadata(Visibility.Hidden));

        /// <summary>
        /// Always the opposite of CbxColumnVisibility: visible in select mode, hidden in edit mode.
        /// </summary>
        public static readonly DependencyProperty TxbHeaderVisibilityProperty =
            DependencyProperty.Register("TxbHeaderVisibility", typeof(Visibility), typeof(VNCConnectedHistory), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// The default is the same RGB as HighlightBrush; ChangeEditMode switches to red and
        /// ChangeSelectMode restores HighlightBrush.
        /// </summary>
        public static readonly DependencyProperty CbxCheckedColorProperty =
            DependencyProperty.Register("CbxCheckedColor", typeof(Brush), typeof(VNCConnectedHistory), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(47, 135, 206))));

        /// <summary>
        /// Nullable so the header checkbox can show three states: true when every row is checked,
        /// false when none is, and null when only some are, as set by the row checkbox handlers.
        /// </summary>
        public static readonly DependencyProperty IsColumnCheckedProperty =
            DependencyProperty.Register("IsColumnChecked", typeof(bool?), typeof(VNCConnectedHistory), new PropertyMetadata(false));

        /// <summary>
        /// Set to false when the history is empty (on first render or after a delete) and true when
        /// rows exist or are restored by cancel.
        /// </summary>
        public static readonly DependencyProperty ColumnCheckedEnableProperty =
            DependencyProperty.Register("ColumnCheckedEnable", typeof(bool), typeof(VNCConnectedHistory), new PropertyMetadata(true));

        public static readonly DependencyProperty CheckedIconEnableProperty =
            DependencyProperty.Register("CheckedIcon", typeof(Geometry), typeof(VNCConnectedHistory), new PropertyMetadata(Geometry.Parse(TICKICON)));

        /// <summary>
        /// True only between ChangeEditMode and ChangeSelectMode; the Closing prompt, the checkbox
        /// handlers and Row_Click all branch on it.
        /// </summary>
        private bool _isEditMode;
        /// <summary>
        /// Set only while a header checkbox handler runs SetAllItemsCheckState, so the per-row
        /// Checked/Unchecked events raised by those IsChecked changes return early instead of
        /// editing CheckedItems a second time.
        /// </summary>
        private bool _isCheckAllMode;

        private IFolderService _folderSrv;

        /// <summary>
        /// This brush and the brushes and images below are created on the first read of their
        /// matching properties and reused afterwards.
        /// </summary>
        private SolidColorBrush _highlightBrush;

        private BitmapImage _enableCancelImage;

        private BitmapImage _enableDeleteImage;

        private SolidColorBrush _disableBrush;

        private BitmapImage _disableCancelImage;

        private BitmapImage _disableDeleteImage;

        public VNCConnectedHistory()
        {
            this.InitializeComponent();
            // Loading here, before any rendering, means HistoryDataSource is set once the window
            // is constructed, which AddHistory and RemoveHistory depend on because they
            // dereference it directly.
            this.HistoryDataSource = this.ReadVNCHistory();
        }

        /// <summary>
        /// 进入编辑前数据保存
        /// </summary>
        private VNCHistoryItem[] CloneHistoryDataSource
        {
            // Filled by btnEdit_Click only when the history has rows, and reset to null by
            // ChangeSelectMode; btnCancel_Click restores from it only when it is non-null.
            get;
            set;
        }
        /// <summary>
        /// Id of the entry to check and scroll to on first render; a blank value, or one that
        /// matches no entry's Id, leaves nothing checked.
        /// </summary>
        internal string DefaultSelectedItem
        {
            get;
            set;
        }
        /// <summary>
        /// Creates a FolderService on first use and keeps it for later reads and writes.
        /// </summary>
        private IFolderService FolderSrv
        {
            get
            {
                if (_folderSrv == null)
                {
                    _folderSrv = new FolderService();
                }
                return _folderSrv;
            }
        }
        /// <summary>
        /// 保存远程访问历史记录.
        /// </summary>
        private ObservableCollection<VNCHistoryItem> HistoryDataSource
        {
            // btnCancel_Click replaces the whole collection, so whoever sets it after rendering
            // must also reassign historyGrid.DataContext.
            get;
            set;
        }

        /// <summary>
        /// Created in Window_ContentRendered, so SelectItem, SetAllItemsCheckState and the checkbox
        /// handlers rely on the window having rendered first.
        /// </summary>
        private ObservableCollection<VNCHistoryItem> CheckedItems
        {
            get;
            set;

        }
        /// <summary>
        /// Returns null when nothing is checked. In select mode CheckBox_Checked clears the list
        /// before adding, so the first element is the single row the user picked.
        /// </summary>
        internal VNCHistoryItem SelectItem
        {
            get
            {
                VNCHistoryItem item = null;
                ObservableCollection<VNCHistoryItem> selectedItems = this.CheckedItems;
                if (selectedItems.Count > 0)
                {
                    item = selectedItems[0];
                }

                return item;
            }

        }
        private SolidColorBrush HighlightBrush
        {
            get
            {
                if (_highlightBrush == null)
                {
                    _highlightBrush = new SolidColorBrush(Color.FromRgb(47, 135, 206));
                }
                return _highlightBrush;
            }
        }

        /// <summary>
        /// Each pack URI loads an image built into the component assembly. The Enable images are
        /// shown by ChangeEditMode and the Disable images by ChangeSelectMode.
        /// </summary>
        private BitmapImage EnableCancelImage
        {
            get
            {
                if (_enableCancelImage == null)
                {
                    _enableCancelImage = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/cancelHighlight.png", UriKind.Absolute));
                }
                return _enableCancelImage;
            }
        }

        private BitmapImage EnableDeleteImage
        {
            get
            {
                if (_enableDeleteImage == null)
                {
                    _enableDeleteImage = new BitmapImage(new Uri(@"pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/deleteHighlight.png", UriKind.Absolute));
                }
                return _enableDeleteImage;
            }
        }

        /// <summary>
        /// Grey used for the Cancel and Delete labels while those buttons are disabled in select
        /// mode.
        /// </summary>
        private SolidColorBrush DisableBrush
        {
            get
            {
                if (_disableBrush == null)
                {
                    _disableBrush = new SolidColorBrush(Color.FromRgb(177, 177, 177));
                }
                return _disableBrush;
            }
        }

        private BitmapImage DisableCancelImage
        {
            get
            {
                if (_disableCancelImage == null)
                {
                    _disableCancelImage = new BitmapImage(new Uri("pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/cancel.png", UriKind.Absolute));
                }
                return _disableCancelImage;
            }
        }

        private BitmapImage DisableDeleteImage
        {
            get
            {
                if (_disableDeleteImage == null)
                {
                    _disableDeleteImage = new BitmapImage(new Uri(@"pack://application:,,,/LANTAVO.Desktop.Components.IM;component/Resources/delete.png", UriKind.Absolute));
                }
                return _disableDeleteImage;
            }
        }

        /// <summary>
        /// This property and the ones below are plain wrappers over the dependency properties
        /// declared above; the XAML binds to them.
        /// </summary>
        public Visibility CbxColumnVisibility
        {
            get { return (Visibility)GetValue(CbxHeaderVisibilityProperty); }
            set { SetValue(CbxHeaderVisibilityProperty, value); }
        }

        public Visibility TxbHeaderVisibility
        {
            get { return (Visibility)GetValue(TxbHeaderVisibilityProperty); }
            set { SetValue(TxbHeaderVisibilityProperty, value); }
        }
        public Brush CbxCheckedColor
        {
            get { return (Brush)GetValue(CbxCheckedColorProperty); }
            set { SetValue(CbxCheckedColorProperty, value); }
        }
        public bool? IsColumnChecked
        {
            get { return (bool?)GetValue(IsColumnCheckedProperty); }
            set { SetValue(IsColumnCheckedProperty, value); }
        }

        public bool ColumnCheckedEnable
        {
            get { return (bool)GetValue(ColumnCheckedEnableProperty); }
            set { SetValue(ColumnCheckedEnableProperty, value); }
        }

        public Geometry CheckedIcon
        {
            get { return (Geometry)GetValue(CheckedIconEnableProperty); }
            set { SetValue(CheckedIconEnableProperty, value); }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            ObservableCollection<VNCHistoryItem> data = HistoryDataSource;
            // Binding happens here rather than in the constructor; btnCancel_Click repeats it
            // whenever it swaps in a new collection.
            this.historyGrid.DataContext = data;
            string defaultSelectItem = this.DefaultSelectedItem;

            VNCHistoryItem defaultSelectedHist = null;
            // Recreated on each render, so it starts empty or holds only the default selection.
            this.CheckedItems = new ObservableCollection<VNCHistoryItem>();
            if (!string.IsNullOrWhiteSpace(defaultSelectItem))
            {
                // Only the first entry with a matching Id is used; if two entries share Id "A" and
                // DefaultSelectedItem is "A", only the earlier one is checked.
                defaultSelectedHist = this.HistoryDataSource.FirstOrDefault(x => x.Id == defaultSelectItem);
                if (defaultSelectedHist != null)
                {
                    defaultSelectedHist.IsChecked = true;
                    this.CheckedItems.Add(defaultSelectedHist);
                    this.historyGrid.ScrollIntoView(defaultSelectedHist);
                }
            }

            if (data == null || data.Count == 0)
            {
                this.ColumnCheckedEnable = false;

            }
            else
            {
                this.ColumnCheckedEnable = true;
            }

            // In edit mode, closing asks for confirmation and is cancelled unless the user answers
            // OK. This covers btnExit_Click and the window's own close button alike.
            this.Closing += delegate(object ss, CancelEventArgs ee)
                {
                    if (this._isEditMode)
                    {
                        if (ScpMessageBox.Show(
                            this.TryFindResource("VNCHistoryEditNotSave") as string,
                            this.TryFindResource("VNCWarning") as string,
                            ScpMessageButtonType.OKCancel,
                            MessageBoxImage.Asterisk, null, true) != MessageBoxResult.OK)
                        {
                            ee.Cancel = true;
                        }
                    }
                };
        }

        /// <summary>
        /// Marking double clicks handled in the tunneling preview phase stops them reaching the
        /// grid and other controls inside the window.
        /// </summary>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                e.Handled = true;
            }
        }

        #region HistoryManager
        private ObservableCollection<VNCHistoryItem> ReadVNCHistory()
        {
            #region
            // Returned empty when the data folder or the history file does not exist.
            ObservableCollection<VNCHistoryItem> historys = new ObservableCollection<VNCHistoryItem>();
            string dataFolder = FolderSrv.GetDataFolder();
            if (Directory.Exists(dataFolder))
            {
                string fullName = Path.Combine(dataFolder, VNCHISTORYFILENAME);
                if (!File.Exists(fullName))
                {
                    return historys;
                }
                // Only entries whose ServerLoginTime falls on today's date are kept; an entry from
                // yesterday evening is skipped. Because WriteVNCHistory serializes only
                // HistoryDataSource, a save rewrites the file without the skipped entries.
                DateTime now = DateTime.Today;

                // A read or parse failure is logged with a localized message plus the path, and
                // the method still returns a collection instead of throwing.
                try
                {
                    foreach (VNCHistoryItem item in SerializationUtils.XmlDeserializeFromFile<ObservableCollection<VNCHistoryItem>>(fullName))
                    {
                        if (item.ServerLoginTime.Date == now)
                        {
                            historys.Add(item);
                        }
                    }
                }
                catch (Exception exp)
                {
                    LoggerUtils.ExceptionLog("", (this.TryFindResource("VNCHistoryLoadFail") as string) + fullName, exp);
                }
                if (historys == null)
                {
                    return new ObservableCollection<VNCHistoryItem>();
                }
            }
            return historys;
            #endregion
        }

        public void AddHistory(VNCHistoryItem history, bool updateFile = false)
        {
            #region
            // Entries are matched by Id. A match gets its Pwd and ServerLoginTime overwritten in
            // place and keeps its Nickname; otherwise the new item is appended. With updateFile
            // set, the whole list is then written out.
            VNCHistoryItem item = this.HistoryDataSource.FirstOrDefault(x => x.Id == history.Id);
            if (item != null)
            {
                item.Pwd = history.Pwd;
                item.ServerLoginTime = history.ServerLoginTime;
            }
            else
            {
                this.HistoryDataSource.Add(history);
            }
            if (updateFile)
            {
                this.WriteVNCHistory();
            }
            #endregion
        }

        public void RemoveHistory(VNCHistoryItem history, bool updateFile = false)
        {
            #region
            // When no entry has the same Id, nothing is removed and the file is not written even
            // with updateFile set.
            VNCHistoryItem item = this.HistoryDataSource.FirstOrDefault(x => x.Id == history.Id);
            if (item != null)
            {
                this.HistoryDataSource.Remove(item);
                if (updateFile)
                {
                    this.WriteVNCHistory();
                }
            }
            #endregion
        }

        private void WriteVNCHistory()
        {
            #region
            string dataFolder = FolderSrv.GetDataFolder();
            // Creates the data folder on first save so WriteAllText has somewhere to write.
            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
            }
            string fullName = Path.Combine(dataFolder, VNCHISTORYFILENAME);
            if (File.Exists(fullName))
            {
                // Resetting the attributes to Normal clears flags such as read-only that would
                // make WriteAllText fail on an existing file.
                File.SetAttributes(fullName, FileAttributes.Normal);
            }
            // Serializes the full in-memory list, replacing the file contents; IsChecked is left
            // out by its XmlIgnore attribute.
            File.WriteAllText(fullName, SerializationUtils.XmlSerialize(HistoryDataSource));
            #endregion
        }
        #endregion

        #region 点击事件（删除、编辑、保存、撤销）
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            #region
            // Deletion changes only the in-memory list; the file changes when btnSave_Click writes
            // it. Enumerating CheckedItems is allowed here because RemoveHistory removes from
            // HistoryDataSource, not from this list.
            ObservableCollection<VNCHistoryItem> selectedItems = this.CheckedItems;
            if (selectedItems == null || selectedItems.Count == 0)
            {
                return;
            }
            foreach (var item in selectedItems)
            {
                this.RemoveHistory(item);
            }
            if (this.HistoryDataSource.Count == 0)
            {
                this.ColumnCheckedEnable = false;
            }

            //更新列集合选框状态,防止再次使其为false时不触发事件
            this.IsColumnChecked = false;
            #endregion
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            #region
            var data = this.HistoryDataSource;
            if (data != null)
            {
                int dataCnt = data.Count;
                if (dataCnt != 0)
                {
                    // Each row is cloned so later edits to the live objects cannot alter the
                    // snapshot. For example, with three rows, deleting two and then cancelling
                    // brings back all three.
                    VNCHistoryItem[] arr = new VNCHistoryItem[dataCnt];
                    for (int i = 0; i < dataCnt; i++)
                    {
                        arr[i] = (VNCHistoryItem)data[i].Clone();
                    }
                    this.CloneHistoryDataSource = arr;

                }
            }
            // Runs even when the history is empty, in which case there is no snapshot for cancel
            // to restore.
            ChangeEditMode();
            #endregion
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            #region
            // Writes first, then ChangeSelectMode discards the snapshot, so a later cancel has
            // nothing to roll back to.
            WriteVNCHistory();
            ChangeSelectMode();
            #endregion
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            #region 
            VNCHistoryItem[] arr = this.CloneHistoryDataSource;
            if (arr != null)
            {
                // The grid gets a new collection made from the cloned items, not the objects it
                // was showing; the restored rows start unchecked because Clone does not copy
                // IsChecked.
                this.HistoryDataSource = new ObservableCollection<VNCHistoryItem>(arr);
                this.historyGrid.DataContext = HistoryDataSource;
                if (arr.Length != 0)
                {
                    this.ColumnCheckedEnable = true;
                }

            }
            ChangeSelectMode();
            #endregion
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            #region
            // Setting DialogResult closes the dialog; the caller then reads SelectItem. The select
            // button is hidden in edit mode, so the Closing prompt does not fire on this path.
            this.DialogResult = true;
            #endregion
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // In edit mode the Closing handler still asks for confirmation before this takes
            // effect.
            this.DialogResult = false;
        }
        #endregion

        #region 状态设置
        /// <summary>
        /// 切换为编辑模式
        /// </summary>
        private void ChangeEditMode()
        {
            this.btnSelect.Visibility = this.btnEdit.Visibility = Visibility.Hidden;
            this.btnSave.Visibility = Visibility.Visible;
            this.btnDelete.IsEnabled = this.btnCancel.IsEnabled = true;
            this.imgCancel.Source = EnableCancelImage;
            this.imgDelete.Source = EnableDeleteImage;
            this.txbCancel.Foreground = this.txbDelete.Foreground = HighlightBrush;
            #region
            this.btnExit.Margin = new Thickness(0, 0, 0, 20);
            this.TxbHeaderVisibility = Visibility.Hidden;
            this.CbxColumnVisibility = Visibility.Visible;
            // Index 1 ties this line to the column order in the XAML; the grid is editable only in
            // edit mode.
            this.historyGrid.Columns[1].IsReadOnly = false;
            // Clears every row's check and CheckedItems, so a row picked in select mode does not
            // carry over as marked for deletion.
            SetAllItemsCheckState(false);
            this.IsColumnChecked = false;
            //切换图标
            this.CheckedIcon = Geometry.Parse(FORKICON);
            this.CbxCheckedColor = Brushes.Red;
            this._isEditMode = true;

            #endregion
        }
        /// <summary>
        /// 切换为选取模式
        /// </summary>
        private void ChangeSelectMode()
        {
            this.btnSelect.Visibility = this.btnEdit.Visibility = Visibility.Visible;
            this.btnSave.Visibility = Visibility.Hidden;
            this.btnDelete.IsEnabled = this.btnCancel.IsEnabled = false;
            this.imgCancel.Source = DisableCancelImage;
            this.imgDelete.Source = DisableDeleteImage;
            this.txbCancel.Foreground = this.txbDelete.Foreground = DisableBrush;
            #region
            this.btnExit.Margin = new Thickness(193, 0, 329, 20);
            this.TxbHeaderVisibility = Visibility.Visible;
            this.CbxColumnVisibility = Visibility.Hidden;
            // Making the column read-only again stops DataGrid_GotFocus from starting edits in
            // select mode.
            this.historyGrid.Columns[1].IsReadOnly = true;
            SetAllItemsCheckState(false);
            this.IsColumnChecked = false;
            //编辑前保存数据不需要
            this.CloneHistoryDataSource = null;
            //切换图标
            this.CheckedIcon = Geometry.Parse(TICKICON);
            this.CbxCheckedColor = HighlightBrush;
            this._isEditMode = false;
            #endregion
        }

        /// <summary>
        /// 设置所有行的选中状态
        /// </summary>
        /// <param name="state"></param>
        private void SetAllItemsCheckState(bool state)
        {
            // Clears CheckedItems, then re-adds every row only when state is true; with three rows
            // and true, all three end up in the list.
            ObservableCollection<VNCHistoryItem> data = this.HistoryDataSource;
            this.CheckedItems.Clear();
            foreach (var item in data)
            {
                item.IsChecked = state;
                if (state)
                {
                    this.CheckedItems.Add(item);
                }
            }
        }
        #endregion
    #region 选择事件处理
        private void cbxAll_Checked(object sender, RoutedEventArgs e)
        {
            // The header checkbox acts only in edit mode, and only on events raised by a CheckBox.
            if (!this._isEditMode)
            {
                return;
            }

            if (!(e.OriginalSource is CheckBox))
            {
                return;
            }
            //选中只有在编辑模式下才能使用
            this._isCheckAllMode = true;

            SetAllItemsCheckState(true);

            this._isCheckAllMode = false;
        }

        private void cbxAll_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this._isEditMode)
            {
                return;
            }
            if (!(e.OriginalSource is CheckBox))
            {
                return;
            }
            //只有在编辑模式下才能响应cbxColumn_Checked事件
            this._isCheckAllMode = true;

            SetAllItemsCheckState(false);

            this._isCheckAllMode = false;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            #region
            // Skips events caused by SetAllItemsCheckState during a header checkbox change.
            if (this._isCheckAllMode)
            {
                return;
            }
            CheckBox box = e.OriginalSource as CheckBox;
            if (box == null)
            {
                return;
            }
            VNCHistoryItem item = box.DataContext as VNCHistoryItem;
            if (item == null)
            {
                return;
            }
            ObservableCollection<VNCHistoryItem> selectedItems = this.CheckedItems;

            // In select mode every other checked item is unchecked and the list is emptied, so
            // only the clicked item remains. Walking from the last index down keeps the loop valid
            // if an item leaves the list while it runs.
            if (!this._isEditMode)
            {
                //非编辑模式下只能选择一项
                for (int i = selectedItems.Count - 1; i >= 0; i--)
                {
                    var checkedItem = selectedItems[i];
                    if (checkedItem != item)
                    {
                        checkedItem.IsChecked = false;
                        if (selectedItems.Count == 0)
                        {
                            break;
                        }

                    }
                }
                this.CheckedItems.Clear();

            }
            // Contains stops the same item being added twice when the event repeats.
            if (!selectedItems.Contains(item))
            {
                selectedItems.Add(item);
                box.IsChecked = true;
            }
            // The header state follows the counts: with three rows, three checked gives true and
            // two gives null.
            int historyCnt = this.HistoryDataSource.Count;
            if (this.CheckedItems.Count == historyCnt)
            {
                this.IsColumnChecked = true;
            }
            else
            {
                this.IsColumnChecked = null;
            }
            #endregion
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            #region
            if (this._isCheckAllMode)
            {
                return;
            }
            CheckBox box = e.OriginalSource as CheckBox;
            if (box == null)
            {
                return;
            }
            VNCHistoryItem item = box.DataContext as VNCHistoryItem;
            if (item == null)
            {
                return;
            }
            // The header state can only become false or null here, never true, since a row has
            // just been unchecked.
            this.CheckedItems.Remove(item);

            if (this.CheckedItems.Count == 0)
            {
                this.IsColumnChecked = false;
            }
            else
            {
                this.IsColumnChecked = null;
            }
            #endregion
        }

        private void Row_Click(object sender, MouseButtonEventArgs e)
        {
            #region
            DataGridRow row = sender as DataGridRow;
            if (row == null)
            {
                return;
            }
            VNCHistoryItem item = row.Item as VNCHistoryItem;
            if (item == null)
            {
                return;
            }

            FrameworkElement element = e.OriginalSource as FrameworkElement;
            // In edit mode, a click on a row's checkbox only selects the row and any other click
            // does nothing. In select mode, the row is selected and its IsChecked is toggled
            // unless the click landed on the checkbox, which toggles itself.
            if (this._isEditMode)
            {
                if (element != null && element.TemplatedParent is CheckBox)
                {
                    this.historyGrid.SelectedItem = item;
                    return;
                }

            }
            else
            {
                this.historyGrid.SelectedItem = item;
                if (element != null && element.TemplatedParent is CheckBox)
                {
                    return;
                }
                bool state = item.IsChecked;
                item.IsChecked = !state;
            }

            #endregion
        }
        /// <summary>
        /// Starting an edit as soon as a cell gets focus lets one click begin editing; read-only
        /// columns, which includes all of them in select mode, do not enter edit.
        /// </summary>
        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Lookup for the source to be DataGridCell
            if (e.OriginalSource is DataGridCell)
            {
                DataGrid grid = (DataGrid)sender;
                if (grid == null)
                    return;
                // Starts the Edit on the row;
                grid.BeginEdit(e);
            }
        }
        #endregion
    }


    /// <summary>
    /// One history row. It is stored in the XML file and bound to the grid, and it raises
    /// PropertyChanged only for IsChecked.
    /// </summary>
    public class VNCHistoryItem : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// Matches control characters below 0x20 except tab, line feed and carriage return, the
        /// ones XML 1.0 text cannot carry.
        /// </summary>
        private const string FILTER_CONTROL_REGEX_VALUE = @"[\x00-\x08]|[\x0B-\x0C]|[\x0E-\x1F]";
        public VNCHistoryItem()
        {
        }
        public VNCHistoryItem(string id, string pwd, string nickname, DateTime serverLoginTime)
        {
            this.Id = id;
            this.Pwd = pwd;
            this.Nickname = nickname;
            this.ServerLoginTime = serverLoginTime;
        }
        /// <summary>
        /// GRID绑定列属性（修改需与Column顺序相同）.
        /// </summary>
        public string Id
        {
            get;
            set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string _nickName;

        public string Nickname
        {
            get
            {
                return this._nickName;
            }
            set
            {
                if (value == null)
                {
                    // A null nickname becomes the current local time formatted as yyyy-MM-dd
                    // HH:mm:ss with the invariant culture, so a nickname read back is never null.
                    this._nickName = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                else
                {
                    // Strips characters XML cannot store; "ab\x01c" becomes "abc".
                    this._nickName = CleanInvalidXmlChars(value);
                }
            }
        }
        public static string CleanInvalidXmlChars(string text)
        {
            return System.Text.RegularExpressions.Regex.Replace(
                text,
                FILTER_CONTROL_REGEX_VALUE,
                string.Empty);
        }
        /// <summary>
        /// GRID绑定列属性（修改需与Column顺序相同）.
        /// </summary>
        public string Pwd
        {
            get;
            set;
        }
        /// <summary>
        /// GRID绑定列属性（修改需与Column顺序相同）.
        /// </summary>
        public DateTime ServerLoginTime
        {
            get;
            set;
        }

        private bool _isChecked;

        /// <summary>
        /// Excluded from the file, so every loaded entry starts unchecked.
        /// </summary>
        [XmlIgnore()]
        public bool IsChecked
        {
            get
            {
                return this._isChecked;
            }
            set
            {
                this._isChecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public object Clone()
        {
            // IsChecked is not copied, so a clone always starts unchecked; Nickname goes through
            // its setter again, but it was already cleaned.
            return new VNCHistoryItem(this.Id, this.Pwd, this.Nickname, this.ServerLoginTime);
        }
    }
}
