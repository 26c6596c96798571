/*
 * Checks the files of an installation found through the registry against hash manifests, deletes
 * local files whose hash differs, and shows the progress in this window. The constructor reads the
 * install folder from the registry, builds the Runtime and Update paths, loads each folder's
 * FileManifest.xml and sums their entry counts into the progress maximum. The start button runs a
 * BackgroundWorker whose DoCheck walks the Runtime manifest and then the Update manifest, reports
 * one progress step per file and makes every UI change through the Dispatcher. Counters and error
 * lists are fields shared by the worker and the UI thread. The final summary runs on the UI
 * thread, computes the error total and then calls SaveLog, which writes that total to an operation
 * log entry.
 */
#region < using >

using Zentelix.Mars.AutoUpdate;
using Microsoft.Win32;
using LANTAVO.Common;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

#endregion

namespace LANTAVO.Desktop.Components.Core
{
    public partial class SCPDetectRepair : WindowBase
    {
        #region < 變數 >

        /// <summary>
        /// Log name passed to the operation log writer in SaveLog.
        /// </summary>
        private string LOG_NAME = "UserSCPDetect";
        private Window _parentWindow;
        private int totalkbCount = 0;
        /// <summary>
        /// Entry counts of the Runtime and Update manifests, set in getTotalDetectFileCount;
        /// together with totalkbCount they sum into totalCount, the progress bar maximum.
        /// </summary>
        private int totalRuntimeCount = 0;
        private int totalUpdateCount = 0;
        private int totalCount = 0;
        /// <summary>
        /// Files processed per section; a file whose deletion failed is not counted here, only in
        /// the matching error counter.
        /// </summary>
        private int totalkbDetectCount = 0;
        private int totalRuntimeDetectCount = 0;
        private int totalUpdateDetectCount = 0;
        /// <summary>
        /// Per-section counts of files whose hash differed and whose deletion threw;
        /// totalErrorCount is their sum and is computed in the final summary of DoCheck.
        /// </summary>
        private int totalkbErrorCount = 0;
        private int totalRuntimeErrorCount = 0;
        private int totalUpdateErrorCount = 0;
        private int totalErrorCount = 0;
        /// <summary>
        /// Manifest-relative paths of files that could not be deleted; they are added on the UI
        /// thread and joined with commas by SaveLog.
        /// </summary>
        private List<string> KbErrorFile = new List<string>();
        private List<string> RuntimeErrorFile = new List<string>();
        private List<string> UpdateErrorFile = new List<string>();
        private Uri kbFile;
        /// <summary>
        /// Install root read from the registry, and the Runtime and Update folders that the
        /// manifest paths are combined with.
        /// </summary>
        private string scpPath = "";
        private string runTimePath = "";
        private string updatePath = "";
        private string kbPath = "";
        /// <summary>
        /// Full paths of the two FileManifest.xml files that are loaded during construction.
        /// </summary>
        private string runTimeFile = "";
        private string updateFile = "";
        private string bugFile1 = "";
        private string bugFile2 = "";
        /// <summary>
        /// Parsed manifests; each stays null when its XML file does not exist, and DoCheck then
        /// skips that section.
        /// </summary>
        private FileManifest runTimeManifest;
        private FileManifest updateManifest;
        private FileManifest kbManifest;
        /// <summary>
        /// Runs DoCheck off the UI thread; RunWorkerAsync is called from a UI event handler, so
        /// ProgressChanged is raised back on the UI thread.
        /// </summary>
        private BackgroundWorker _backgroundWorker = new BackgroundWorker();

        #endregion

        #region < 屬性 >

        /// <summary>
        /// Owner window passed to the second constructor; it stays null when only the parameterless
        /// constructor is used.
        /// </summary>
        public Window ParentWindow
        {
            get
            {
                return _parentWindow;
            }
            private set
            {
                _parentWindow = value;
            }
        }

        #endregion

        #region < 建構 >
        /// <summary>
        /// The order matters: initInfo creates the controls that getTotalDetectFileCount writes to,
        /// and initPath must set the manifest paths before getTotalDetectFileCount reads them.
        /// </summary>
        public SCPDetectRepair()
        {
            //取得基礎路徑及各檔案路徑
            initInfo();
            initPath();
            getTotalDetectFileCount();
        }

        /// <summary>
        /// Runs after the parameterless constructor has already built the UI and loaded the
        /// manifests.
        /// </summary>
        public SCPDetectRepair(Window parentWindow)
            : this()
        {
            this.ParentWindow = parentWindow;
        }

        #endregion

        #region < 函數 >

        /// <summary>
        /// 依據傳入的參數, 取得登錄檔內對應的值
        /// </summary>
        /// <param name="key"></param>
        private string GetInstallInfo(string key)
        {
            // Reads a value from the SCP key under HKEY_LOCAL_MACHINE and returns an empty string
            // when the value is absent or any step throws; on a 64-bit OS it reads the Wow6432Node
            // branch, where the keys of 32-bit programs are redirected.
            try
            {
                string result = "";
                bool isWin64 = System.Environment.Is64BitOperatingSystem;

                string subKey = @"SOFTWARE\RENBELIX\SCP";
                if (isWin64)
                {
                    subKey = @"SOFTWARE\Wow6432Node\RENBELIX\SCP";
                }

                RegistryKey hklm = Registry.LocalMachine;
                RegistryKey subRegistryKey = hklm.OpenSubKey(subKey);
                if (subRegistryKey != null && subRegistryKey.GetValue(key) != null)
                {
                    result = subRegistryKey.GetValue(key).ToString();
                }
                // When the subkey does not exist, subRegistryKey is null, so this call throws and
                // the catch returns an empty string.
                subRegistryKey.Close();
                hklm.Close();

                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

        //初始化檔案路徑
        private void initPath()
        {
            // An empty scpPath makes every path below relative, for example
            // Runtime\FileManifest.xml, which is then resolved against the current directory.
            scpPath = GetInstallInfo("SCPPath");
            runTimePath = Path.Combine(scpPath, "Runtime");
            updatePath = Path.Combine(scpPath, "Update");
            kbPath = Path.Combine(scpPath, "ServiceCloudButler");

            runTimeFile = Path.Combine(scpPath, "Runtime", "FileManifest.xml");
            updateFile = Path.Combine(scpPath, "Update", "FileManifest.xml");

            string kbFilePath = "pack://application:,,,/LANTAVO.Desktop.Shell;component/Resources/kbFileManifest.xml";
            kbFile = new Uri(kbFilePath, UriKind.RelativeOrAbsolute);
            bugFile1 = Path.Combine(scpPath, "ServiceCloudButler", "wwlib.dll");
            bugFile2 = Path.Combine(scpPath, "ServiceCloudButler", "povqvk.en");
        }

        //初始化資訊
        private void initInfo()
        {
            // InitializeComponent must run first, because every line after it uses named XAML
            // controls.
            this.InitializeComponent();
            this.stkb.Visibility = Visibility.Collapsed;

            // Counters are reset only here, and this method runs once, from the constructor.
            totalkbCount = 0;
            totalRuntimeCount = 0;
            totalUpdateCount = 0;
            totalCount = 0;
            totalkbDetectCount = 0;
            totalRuntimeDetectCount = 0;
            totalUpdateDetectCount = 0;
            totalkbErrorCount = 0;
            totalRuntimeErrorCount = 0;
            totalUpdateErrorCount = 0;
            totalErrorCount = 0;

            // Initial state: only the start button is visible, all three lists are closed and
            // empty, and the summary texts are hidden.
            btnStop.Visibility = Visibility.Collapsed;
            btnStart.Visibility = Visibility.Visible;
            btnCancel.Visibility = Visibility.Collapsed;
            spDetect.Visibility = Visibility.Collapsed;
            tbStepName.Text = "";

            imgkbOpen.Visibility = Visibility.Visible;
            imgkbClose.Visibility = Visibility.Collapsed;
            listkb.Visibility = Visibility.Collapsed;

            imgRuntimeOpen.Visibility = Visibility.Visible;
            imgRuntimeClose.Visibility = Visibility.Collapsed;
            listRuntime.Visibility = Visibility.Collapsed;

            imgUpdateOpen.Visibility = Visibility.Visible;
            imgUpdateClose.Visibility = Visibility.Collapsed;
            listUpdate.Visibility = Visibility.Collapsed;
            listkb.ItemsSource = null;
            listUpdate.ItemsSource = null;
            listRuntime.ItemsSource = null;

            tbDetectResult2.Visibility = Visibility.Collapsed;
            tbDetectResult3.Visibility = Visibility.Collapsed;
            tbDetectResult4.Visibility = Visibility.Collapsed;
            tbDetectResult5.Visibility = Visibility.Collapsed;

            spkbContent.Visibility = Visibility.Collapsed;
            tbkb1.Visibility = Visibility.Collapsed;
            tbkb2.Visibility = Visibility.Collapsed;
            tbkb3.Visibility = Visibility.Collapsed;
            tbTotalkbDetectCount.Visibility = Visibility.Collapsed;

            spRuntimeContent.Visibility = Visibility.Collapsed;
            tbRuntime1.Visibility = Visibility.Collapsed;
            tbRuntime2.Visibility = Visibility.Collapsed;
            tbRuntime3.Visibility = Visibility.Collapsed;

            spUpdateContent.Visibility = Visibility.Collapsed;
            tbUpdate1.Visibility = Visibility.Collapsed;
            tbUpdate2.Visibility = Visibility.Collapsed;
            tbUpdate3.Visibility = Visibility.Collapsed;

            spScanning.Visibility = Visibility.Collapsed;

            // Cancellation support is required for the CancelAsync calls in AfterWork and
            // WindowBase_Closing, which would throw without it; progress support is required for
            // ReportProgress in DoCheck.
            _backgroundWorker.WorkerSupportsCancellation = true;
            _backgroundWorker.WorkerReportsProgress = true;
            // Handlers are attached once, during construction, so they are not added again each
            // time the worker runs.
            _backgroundWorker.DoWork += new DoWorkEventHandler(DoWork);
            _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AfterWork);
            _backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(Worker_ProgressChanged);
        }

        //當背景作業開始
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread; DoCheck reaches the controls only through
            // Dispatcher.Invoke.
            DoCheck();
        }

        //當背景作業一完成
        private void AfterWork(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised when DoCheck returns, whether it finished or stopped on cancellation; it
            // requests cancellation on the worker that raised the event.
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker == null)
                return;
            worker.CancelAsync();
        }

        /// <summary>
        /// ProgressPercentage carries the running file index, not a percentage; this works because
        /// btnStart_MouseLeftButtonDown sets progressBar.Maximum to totalCount.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        //取得需檢查檔案數量
        private void getTotalDetectFileCount()
        {
            // File.Exists short-circuits the condition, so a missing manifest never reaches the
            // parser and the field stays null.
            if (File.Exists(runTimeFile) && FileHashCheckHelper.LoadFileManifest(System.IO.File.ReadAllText(runTimeFile), out runTimeManifest))
            {
                totalRuntimeCount = runTimeManifest.Files.Count;
            }

            if (File.Exists(updateFile) && FileHashCheckHelper.LoadFileManifest(System.IO.File.ReadAllText(updateFile), out updateManifest))
            {
                totalUpdateCount = updateManifest.Files.Count;
            }

            // String.Format over a digit string returns it unchanged, so these show plain counts;
            // with 40 Runtime and 60 Update entries, totalCount becomes 100.
            tbTotalkbCount.Text = String.Format(totalkbCount.ToString());
            tbTotalRuntimeCount.Text = String.Format(totalRuntimeCount.ToString());
            tbTotalUpdateCount.Text = String.Format(totalUpdateCount.ToString());
            //總數量
            totalCount = totalkbCount + totalRuntimeCount + totalUpdateCount;

            spkbContent.Visibility = Visibility.Visible;
            spRuntimeContent.Visibility = Visibility.Visible;
            spUpdateContent.Visibility = Visibility.Visible;
        }

        //進行檢查作業
        private void DoCheck()
        {
            #region < kb >
            // Processes the Runtime section and then the Update section, one manifest entry at a
            // time, and finally writes the summary and the log on the UI thread. Cancellation is
            // checked before each section and before each file; an early return skips the summary
            // and SaveLog.
            if (_backgroundWorker.CancellationPending)
                return;

            // index runs across both sections, so progress keeps rising: with 40 Runtime and 60
            // Update files it is 40 after Runtime and 100 at the end.
            int index = 0;
            #endregion

            #region < runtime >

            // Invoke is synchronous: the worker waits until the UI thread has applied the change,
            // so displayed counts match the counters at that moment.
            this.Dispatcher.Invoke(() =>
            {
                tbStepName.Text = TryFindResource("DetectTitle18").ToString();
            });

            // The section is skipped when its manifest was not loaded, but its step name is still
            // shown.
            if (runTimeManifest != null)
            {
                #region < RuntimeDetect >
                this.Dispatcher.Invoke(() =>
                {
                    tbRuntime1.Visibility = Visibility.Visible;
                    tbRuntime2.Visibility = Visibility.Visible;
                    tbRuntime3.Visibility = Visibility.Visible;
                    tbTotalRuntimeDetectCount.Text = totalRuntimeDetectCount.ToString();
                    tbTotalRuntimeDetectCount.Visibility = Visibility.Visible;
                });

                try
                {
                    // A new collection for this pass; rows are inserted at index 0, so the newest
                    // file is at the top of the list.
                    ObservableCollection<DetectData> runTimedata = new ObservableCollection<DetectData>();
                    foreach (FileEntry file in runTimeManifest.Files)
                    {
                        if (_backgroundWorker.CancellationPending)
                            return;

                        index++;
                        try
                        {
                            // Reported before the file is checked, so the bar advances even when
                            // processing that file throws.
                            _backgroundWorker.ReportProgress(index);
                            string fileToValid = Path.Combine(runTimePath, file.Path);
                            string extension = Path.GetExtension(fileToValid);
                            // Adds a scanning row; each later outcome replaces it by removing
                            // index 0 and inserting the result row, which relies on no other row
                            // being inserted in between.
                            this.Dispatcher.Invoke(() =>
                            {
                                runTimedata.Insert(0, new DetectData { fileName = fileToValid, detectResult = TryFindResource("DetectScaning").ToString() });
                                listRuntime.ItemsSource = runTimedata;
                            });
                            // Each file takes at least 100 ms, so a 100-entry manifest runs for at
                            // least 10 seconds.
                            Thread.Sleep(100);

                            #region <info>
                            // .ini files are marked normal with no hash check or deletion; the
                            // comparison ignores case, so .INI matches too.
                            if (String.Equals(".ini", extension, StringComparison.OrdinalIgnoreCase))
                            {
                                totalRuntimeDetectCount += 1;
                                this.Dispatcher.Invoke(() =>
                                {
                                    tbTotalRuntimeDetectCount.Text = totalRuntimeDetectCount.ToString();
                                    runTimedata.RemoveAt(0);
                                    runTimedata.Insert(0, new DetectData { fileName = fileToValid, detectResult = TryFindResource("DetectNormal").ToString() });
                                    listRuntime.ItemsSource = runTimedata;
                                });
                                continue;
                            }
                            #endregion

                            #region <文件異常,進行刪除>
                            string localFileMD5 = MD5Helper.GetMD5HashFromFile(fileToValid, true);
                            // When the helper yields no hash, the file is counted and marked
                            // normal instead of being compared or deleted.
                            if (String.IsNullOrEmpty(localFileMD5))
                            {
                                totalRuntimeDetectCount += 1;
                                this.Dispatcher.Invoke(() =>
                                {
                                    tbTotalRuntimeDetectCount.Text = totalRuntimeDetectCount.ToString();
                                    runTimedata.RemoveAt(0);
                                    runTimedata.Insert(0, new DetectData { fileName = fileToValid, detectResult = TryFindResource("DetectNormal").ToString() });
                                    listRuntime.ItemsSource = runTimedata;
                                });
                                continue;
                            }

                            string serverFileMD5 = file.MD5;
                            // Ordinal, case-sensitive comparison; any difference from the manifest
                            // hash leads to deletion of the local file.
                            if (!String.Equals(localFileMD5, serverFileMD5))
                            {
                                try
                                {
                                    // A successful delete falls through to the normal row below,
                                    // so a removed file counts as processed, not as an error.
                                    File.Delete(fileToValid);
                                }
                                catch (Exception)
                                {
                                    // A failed delete is counted as an error, and the continue
                                    // skips the processed count at the end of the loop body.
                                    totalRuntimeErrorCount += 1;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        // The list is changed inside the Dispatcher call, so it is
                                        // written on the UI thread, where SaveLog later reads it.
                                        RuntimeErrorFile.Add(file.Path);
                                        runTimedata.RemoveAt(0);
                                        runTimedata.Insert(0, new DetectData { fileName = fileToValid, detectResult = TryFindResource("DetectError").ToString() });
                                        listRuntime.ItemsSource = runTimedata;
                                    });
                                    continue;
                                }
                            }

                            this.Dispatcher.Invoke(() =>
                            {
                                runTimedata.RemoveAt(0);
                                runTimedata.Insert(0, new DetectData { fileName = fileToValid, detectResult = TryFindResource("DetectNormal").ToString() });
                                listRuntime.ItemsSource = runTimedata;
                            });
                            #endregion
                        }
                        catch
                        {
                        }

                        // Reached on the normal path and after any swallowed exception, so those
                        // files still count as processed.
                        totalRuntimeDetectCount += 1;
                        this.Dispatcher.Invoke(() =>
                        {
                            tbTotalRuntimeDetectCount.Text = totalRuntimeDetectCount.ToString();
                        });
                    }

                    // The section's third line shows the error count between two resource strings,
                    // or is hidden when there were no errors.
                    if (totalRuntimeErrorCount > 0)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            tbRuntime3.Text = TryFindResource("DetectTitle20").ToString() + totalRuntimeErrorCount.ToString() + TryFindResource("DetectTitle21").ToString();
                        });
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            tbRuntime3.Visibility = Visibility.Collapsed;
                        });
                    }
                }
                catch (Exception)
                { }

                #endregion
            }
            #endregion

            #region < update >

            // Catches a cancellation requested after the last check inside the Runtime loop, or
            // while the Runtime section was skipped.
            if (_backgroundWorker.CancellationPending)
                return;

            this.Dispatcher.Invoke(() =>
            {
                tbStepName.Text = TryFindResource("DetectTitle19").ToString();
            });

            // Same per-file steps as the Runtime section, using updatePath, the Update counters,
            // listUpdate and UpdateErrorFile.
            if (updateManifest != null)
            {
                #region < UpdateDetect >
                this.Dispatcher.Invoke(() =>
                {
                    tbUpdate1.Visibility = Visibility.Visible;
                    tbUpdate2.Visibility = Visibility.Visible;
                    tbUpdate3.Visibility = Visibility.Visible;
                    tbTotalUpdateDetectCount.Text = totalUpdateDetectCount.ToString();
                    tbTotalUpdateDetectCount.Visibility = Visibility.Visible;
                });

                try
                {
                    ObservableCollection<DetectData> updatedata = new ObservableCollection<DetectData>();
                    foreach (FileEntry file in updateManifest.Files)
                    {
                        if (_backgroundWorker.CancellationPending)
                            return;

                        // index continues from the Runtime count, so progress does not restart for
                        // this section.
                        index++;
                        try
                        {
                            _backgroundWorker.ReportProgress(index);

                            string fileToValid = Path.Combine(updatePath, file.Path);
                            string extension = Path.GetExtension(fileToValid);
                            this.Dispatcher.Invoke(() =>
                            {
                                updatedata.Insert(0, new DetectData { fileName = fileToValid, detectResult = TryFindResource("DetectScaning").ToString() });
                                listUpdate.ItemsSource = updatedata;
                            });
                            Thread.Sleep(100);

                            #region <info>
                            if (String.Equals(".ini", extension, StringComparison.OrdinalIgnoreCase))
                            {
                                totalUpdateDetectCount += 1;
                                this.Dispatcher.Invoke(() =>
                                {
                                    tbTotalUpdateDetectCount.Text = totalUpdateDetectCount.ToString();
                                    updatedata.RemoveAt(0);
                                    updatedata.Insert(0, new DetectData { fileName = fileToValid, detectResult = TryFindResource("DetectNormal").ToString() });
                                    listUpdate.ItemsSource = updatedata;
                                });
                                continue;
                            }
                            #endregion

                            #region <文件異常,進行刪除>
                            string localFileMD5 = MD5Helper.GetMD5HashFromFile(fileToValid, true);
                            if (String.IsNullOrEmpty(localFileMD5))
                            {
                                totalUpdateDetectCount += 1;
                                this.Dispatcher.Invoke(() =>
                                {
                                    tbTotalUpdateDetectCount.Text = totalUpdateDetectCount.ToString();
                                    updatedata.RemoveAt(0);
                                    updatedata.Insert(0, new DetectData { fileName = fileToValid, detectResult = TryFindResource("DetectNormal").ToString() });
                                    listUpdate.ItemsSource = updatedata;
                                });
                                continue;
                            }

                            string serverFileMD5 = file.MD5;
                            if (!String.Equals(localFileMD5, serverFileMD5))
                            {
                                try
                                {
                                    File.Delete(fileToValid);
                                }
                                catch (Exception)
                                {
                                    totalUpdateErrorCount += 1;
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        UpdateErrorFile.Add(file.Path);
                                        updatedata.RemoveAt(0);
                                        updatedata.Insert(0, new DetectData { fileName = fileToValid, detectResult = TryFindResource("DetectError").ToString() });
                                        listUpdate.ItemsSource = updatedata;
                                    });
                                    continue;
                                }
                            }

                            this.Dispatcher.Invoke(() =>
                            {
                                updatedata.RemoveAt(0);
                                updatedata.Insert(0, new DetectData { fileName = fileToValid, detectResult = TryFindResource("DetectNormal").ToString() });
                                listUpdate.ItemsSource = updatedata;
                            });
                            #endregion
                        }
                        catch
                        {
                        }

                        totalUpdateDetectCount += 1;
                        this.Dispatcher.Invoke(() =>
                        {
                            tbTotalUpdateDetectCount.Text = totalUpdateDetectCount.ToString();
                        });
                    }

                    if (totalUpdateErrorCount > 0)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            tbUpdate3.Text = TryFindResource("DetectTitle20").ToString() + totalUpdateErrorCount.ToString() + TryFindResource("DetectTitle21").ToString();
                        });
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            tbUpdate3.Visibility = Visibility.Collapsed;
                        });
                    }
                }
                catch (Exception)
                { }

                #endregion
            }
            #endregion 

            // The summary runs on the UI thread; totalErrorCount is computed here, before SaveLog
            // reads it, so SaveLog must stay after that line.
            this.Dispatcher.Invoke(() =>
            {
                tbDetect1.Text = TryFindResource("DetectTitle22").ToString();
                tbStepName.Visibility = Visibility.Collapsed;
                tbDetect2.Visibility = Visibility.Collapsed;
                tbDetectResult1.Text = TryFindResource("DetectTitle23").ToString();
                // Displays the processed total, which leaves out files whose deletion failed.
                tbDetectResult2.Text = (totalkbDetectCount + totalRuntimeDetectCount + totalUpdateDetectCount).ToString();
                totalErrorCount = totalkbErrorCount + totalRuntimeErrorCount + totalUpdateErrorCount;
                // With errors, the count is shown between two resource strings; otherwise only the
                // no-error message appears.
                if (totalErrorCount > 0)
                {
                    tbDetectResult3.Text = TryFindResource("DetectTitle24").ToString();
                    tbDetectResult4.Text = totalErrorCount.ToString();
                    tbDetectResult5.Text = TryFindResource("DetectTitle25").ToString();
                    tbDetectResult4.Visibility = Visibility.Visible;
                    tbDetectResult5.Visibility = Visibility.Visible;
                }
                else
                {
                    tbDetectResult3.Text = TryFindResource("DetectTitle26").ToString();
                }
                tbDetectResult2.Visibility = Visibility.Visible;
                tbDetectResult3.Visibility = Visibility.Visible;
                SaveLog();
            });
        }
        #endregion

        #region < 事件 >
        /// <summary>
        /// Sets the progress range from 0 to totalCount and starts the worker only if it is not
        /// already running, so a click during a pass does not start a second one.
        /// </summary>
        private void btnStart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            spDetect.Visibility = Visibility.Visible;

            btnStart.Visibility = Visibility.Collapsed;
            btnCancel.Visibility = Visibility.Collapsed;
            spScanning.Visibility = Visibility.Visible;
            spkbContent.Visibility = Visibility.Visible;
            spRuntimeContent.Visibility = Visibility.Visible;
            spUpdateContent.Visibility = Visibility.Visible;

            progressBar.Value = 0;
            progressBar.Minimum = 0;
            progressBar.Maximum = totalCount;
            if (!_backgroundWorker.IsBusy)
            {
                _backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Only swaps the buttons back; it does not touch the worker.
        /// </summary>
        private void btnCancel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            btnCancel.Visibility = Visibility.Collapsed;
            btnStart.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opening one section's list collapses the other two, so at most one list is open at a
        /// time; the other two open handlers follow the same rule.
        /// </summary>
        private void imgUpdateOpen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgUpdateOpen.Visibility = Visibility.Collapsed;
            imgUpdateClose.Visibility = Visibility.Visible;
            listUpdate.Visibility = Visibility.Visible;

            imgkbOpen.Visibility = Visibility.Visible;
            imgkbClose.Visibility = Visibility.Collapsed;
            listkb.Visibility = Visibility.Collapsed;

            imgRuntimeOpen.Visibility = Visibility.Visible;
            imgRuntimeClose.Visibility = Visibility.Collapsed;
            listRuntime.Visibility = Visibility.Collapsed;
        }

        private void imgRuntimeOpen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgRuntimeOpen.Visibility = Visibility.Collapsed;
            imgRuntimeClose.Visibility = Visibility.Visible;
            listRuntime.Visibility = Visibility.Visible;

            imgkbOpen.Visibility = Visibility.Visible;
            imgkbClose.Visibility = Visibility.Collapsed;
            listkb.Visibility = Visibility.Collapsed;

            imgUpdateOpen.Visibility = Visibility.Visible;
            imgUpdateClose.Visibility = Visibility.Collapsed;
            listUpdate.Visibility = Visibility.Collapsed;
        }

        private void imgkbOpen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgkbOpen.Visibility = Visibility.Collapsed;
            imgkbClose.Visibility = Visibility.Visible;
            listkb.Visibility = Visibility.Visible;

            imgRuntimeOpen.Visibility = Visibility.Visible;
            imgRuntimeClose.Visibility = Visibility.Collapsed;
            listRuntime.Visibility = Visibility.Collapsed;

            imgUpdateOpen.Visibility = Visibility.Visible;
            imgUpdateClose.Visibility = Visibility.Collapsed;
            listUpdate.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Close handlers collapse only their own list and leave the others as they are.
        /// </summary>
        private void imgkbClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgkbOpen.Visibility = Visibility.Visible;
            imgkbClose.Visibility = Visibility.Collapsed;
            listkb.Visibility = Visibility.Collapsed;
        }

        private void imgRuntimeClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgRuntimeOpen.Visibility = Visibility.Visible;
            imgRuntimeClose.Visibility = Visibility.Collapsed;
            listRuntime.Visibility = Visibility.Collapsed;
        }

        private void imgUpdateClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imgUpdateOpen.Visibility = Visibility.Visible;
            imgUpdateClose.Visibility = Visibility.Collapsed;
            listUpdate.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Builds a DetectContent record from the counters and error lists, serializes it to JSON
        /// with the given date format, and writes it as a Repair operation log under LOG_NAME for
        /// the current user. It is called from the final Dispatcher block of DoCheck, so it runs on
        /// the UI thread after totalErrorCount is set.
        /// </summary>
        private void SaveLog()
        {
            DetectContent detectContent = new DetectContent();
            detectContent.DetectCount = (totalkbDetectCount + totalRuntimeDetectCount + totalUpdateDetectCount).ToString();

            string execResult = "";
            // The result is fail when any delete failed; on success only FailCount, which is then
            // 0, is set, and the per-section fields are left unset.
            if (totalErrorCount > 0)
            {
                execResult = "fail";
                detectContent.FailCount = totalErrorCount.ToString();
                detectContent.KbFailCount = totalkbErrorCount.ToString();
                detectContent.RuntimeFailCount = totalRuntimeErrorCount.ToString();
                detectContent.UpdateFailCount = totalUpdateErrorCount.ToString();

                if (totalkbErrorCount > 0)
                {
                    detectContent.KbFailFile = "";
                    int kbFailFileCount = 0;
                    KbErrorFile.ForEach(x =>
                    {
                        kbFailFileCount++;
                        if (detectContent.KbFailFile != null && !"".Equals(detectContent.KbFailFile))
                        {
                            detectContent.KbFailFile+= ",";
                        }
                        detectContent.KbFailFile += x;
                    });
                }

                if (totalRuntimeErrorCount > 0)
                {
                    detectContent.RuntimeFailFile = "";
                    int runtimeFailFileCount = 0;
                    RuntimeErrorFile.ForEach(x =>
                    {
                        runtimeFailFileCount++;
                        // The non-empty check puts a comma only between entries: paths a.dll and
                        // sub\b.exe give a.dll,sub\b.exe.
                        if (detectContent.RuntimeFailFile != null && !"".Equals(detectContent.RuntimeFailFile))
                        {
                            detectContent.RuntimeFailFile += ",";
                        }
                        detectContent.RuntimeFailFile += x;
                    });
                }

                if (totalUpdateErrorCount > 0)
                {
                    detectContent.UpdateFailFile = "";
                    int updateFailFileCount = 0;
                    UpdateErrorFile.ForEach(x =>
                    {
                        updateFailFileCount++;
                        if (detectContent.UpdateFailFile != null && !"".Equals(detectContent.UpdateFailFile))
                        {
                            detectContent.UpdateFailFile += ",";
                        }
                        detectContent.UpdateFailFile += x;
                    });
                }
            }
            else
            {
                execResult = "success";
                detectContent.FailCount = totalErrorCount.ToString();
            }

            RecordLogWriteHelper.AddOperationLogV2(JsonHelper.SerializeObject(detectContent, true, false, "yyyy-MM-dd HH:mm:ss"),
                   OperateType.Repair.ToString(), execResult, LOG_NAME, ApplicationContext.Current.UserId, true, true);
        }

        /// <summary>
        /// Requests cancellation when the window closes during a scan; DoCheck stops at its next
        /// check between files, and the close itself is not cancelled.
        /// </summary>
        private void WindowBase_Closing(object sender, CancelEventArgs e)
        {
            var worker = this._backgroundWorker;
            if (worker != null) 
            {
                if (worker.IsBusy)
                {
                    worker.CancelAsync();
                }
            }
        }
        #endregion
    }
}
