/*
 * Code-behind for an install page that takes the signed-in user's token, account and service code
 * from the application and session context when it is built. Clicking thumbnail images switches
 * panels in a transition container, and the checked icon follows whichever panel is showing.
 * SwitchImage opens a web operations page with those credentials in its query string.
 * DownloadEsclient looks for a setup program in a folder beside the startup folder's parent, runs
 * a downloader first if that program is missing, then runs the setup and raises InstallSuccess or
 * InstallFail. Every external program goes through OpenProcess, which blocks until the program
 * exits.
 */
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.Record;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LANTAVO.Desktop.Components.Core
{
    /// <summary>
    /// InstallPage_Advertise.xaml 的互動邏輯
    /// </summary>
    public partial class InstallPage_Advertise : UserControl
    {
        /// <summary>
        /// These fields default to empty strings, so a value the context does not supply stays ""
        /// rather than null.
        /// </summary>
        private string _serviceCode = "";
        private string _userId = "";
        private string _accessToken = "";
        private string _userName = "";
        private string _product = "";
        private string _account = "";
        /// <summary>
        /// This stays null when UserBasicInfo is null during construction.
        /// </summary>
        private List<string> _roles;
        private const string SHARED_FOLDER_NAME = "Shared";

        private const string LOG_NAME = "InstallPage";
        private const string DOWNLOAD_EXE = "LANTAVO.Desktop.Client.Downloader.exe";
        private const string ESCLIENT = "EsClient";
        private const string ZERO_VERSION = "0.0.0.0";
        private const string QUICK_INSTALL_ZIP = "QuickInstall.zip";

        internal event EventHandler InstallSuccess;
        internal event EventHandler InstallFail;

        public InstallPage_Advertise()
        {
            InitializeComponent();

            // These values are copied once here, so SwitchImage sends the token the context held
            // when this control was built.
            _userId = ApplicationContext.Current.UserId;
            _accessToken = ApplicationContext.Current.AccessToken;
            _serviceCode = LANTAVO.Desktop.Core.Session.UserSession.Current.ServiceCode;
            _account = LANTAVO.Desktop.Core.Session.UserSession.Current.UserName;

            if (ApplicationContext.Current.UserBasicInfo != null)
            {
                _userName = ApplicationContext.Current.UserBasicInfo.NickName;
                _roles = ApplicationContext.Current.UserBasicInfo.Roles;
            }

            if (ApplicationContext.Current.CustomerBasicInfo != null && ApplicationContext.Current.CustomerBasicInfo.ProductInfo != null)
            {
                _product = ApplicationContext.Current.CustomerBasicInfo.ProductInfo.ProductCode;
            }

            // Each panel's Tag must hold the Name of its thumbnail image, so the checked icon also
            // follows panel changes that no click started. A panel without a Tag makes ToString
            // throw.
            _transContainer.TransitionCompleted += (a, d) =>
            {
                if (_transContainer.NextChild != null)
                {
                    SetImageCheckedState(_transContainer.NextChild.Tag.ToString());
                }
            };
        }

        /// <summary>
        /// The clicked image's Name chooses the checked icon, and its Tag names the panel to show.
        /// </summary>
        private void imgoo01_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image imgClicked = sender as Image;
            if (_transContainer == null || imgClicked == null)
            {
                return;
            }
            SetImageCheckedState(imgClicked.Name);

            var to = imgClicked.Tag.ToString();

            // When no panel is showing yet, the transition starts from "".
            var from = _transContainer.NextChild == null ? "" : _transContainer.NextChild.Name;
            _transContainer.ApplyTransition(from, to);
        }

        /// <summary>
        /// Only the image whose Name equals checkedName gets the checked icon, and a name that
        /// matches none leaves all three unchecked. If a resource is missing, TryFindResource gives
        /// null and the Source is cleared.
        /// </summary>
        private void SetImageCheckedState(string checkedName)
        {
            imgoo01.Source = imgoo01.Name == checkedName ? TryFindResource("ImageChecked") as ImageSource : TryFindResource("ImageUnChecked") as ImageSource;
            imgoo02.Source = imgoo02.Name == checkedName ? TryFindResource("ImageChecked") as ImageSource : TryFindResource("ImageUnChecked") as ImageSource;
            imgoo03.Source = imgoo03.Name == checkedName ? TryFindResource("ImageChecked") as ImageSource : TryFindResource("ImageUnChecked") as ImageSource;
        }

        /// <summary>
        /// 轉換至ITOperation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SwitchImage(object sender, MouseButtonEventArgs e)
        {
            StringBuilder itOperation = new StringBuilder(ApplicationParameter.ITOperationURL);

            // A non-blank message means the customer state blocks access. The message is shown as
            // a warning and nothing is opened or logged.
            string message = ApplicationContext.Current.CheckCustomerState(false);

            if (string.IsNullOrWhiteSpace(message))
            {
                // The result is ITOperationURL +
                // "/#/redirect?token=T&eserviceUserName=A&serviceCode=S", with the raw field
                // values put in.
                itOperation.Append("/#/redirect?token=");
                itOperation.Append(_accessToken);
                itOperation.Append("&eserviceUserName=");
                itOperation.Append(_account);
                itOperation.Append("&serviceCode=");
                itOperation.Append(_serviceCode);
            }
            else
            {
                ScpMessageBox.Show(message, MessageBoxImage.Warning);
                return;
            }
            string oplogMsg = "ZentelixCloud ITOperation From WFERP " + ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode;
            Process.Start(itOperation.ToString());
            // The log entry is written only after Process.Start has returned without throwing.
            RecordLogWriteHelper.AddOperationLog(oplogMsg, OperateType.Click.ToString(), LOG_NAME, null, true);
        }

        /// <summary>
        /// The search checks the startup folder, then a subfolder named Shared, matched without
        /// case. If neither holds the downloader, it still returns the startup folder, so the
        /// caller must check that the file exists.
        /// </summary>
        private string FindDownLoadEXEPath()
        {
            string installPath = System.Windows.Forms.Application.StartupPath;
            if (System.IO.File.Exists(System.IO.Path.Combine(installPath, DOWNLOAD_EXE)))
            {
                return installPath;
            }

            string[] directoryPath = Directory.GetDirectories(installPath);
            List<string> folderNames = new List<string>();
            foreach (string item in directoryPath)
            {
                // Each folder name is compared after any extension-like suffix is removed.
                folderNames.Add(Path.GetFileNameWithoutExtension(item));
            }

            foreach (var folderName in folderNames)
            {
                if (SHARED_FOLDER_NAME.Equals(folderName, StringComparison.InvariantCultureIgnoreCase))
                {
                    string sharedPath = System.IO.Path.Combine(installPath, SHARED_FOLDER_NAME);
                    if (System.IO.File.Exists(System.IO.Path.Combine(sharedPath, DOWNLOAD_EXE)))
                    {
                        return sharedPath;
                    }
                }
            }
            return installPath;
        }

        internal void DownloadEsclient()
        {
            string fileVer = "";
            string zipFileName = "Setup.exe";
            string installFileFullName = "Setup.exe";
            string zipPath = "";
            string unZipPath = "";
            bool isNew = false;
            bool isExistNotNew = false;

            int exitCode = -1;
            string errorMsg;

            try
            {
                fileVer = ZERO_VERSION;
                zipPath = ApplicationParameter.EsclientExeDownloadURL + QUICK_INSTALL_ZIP;
                if (!string.IsNullOrEmpty(zipPath))
                {
                    unZipPath = Path.Combine(new DirectoryInfo(System.Windows.Forms.Application.StartupPath).Parent.FullName, ESCLIENT);

                    installFileFullName = Path.Combine(unZipPath, fileVer, zipFileName);

                    // If the folder or the setup file is missing, the downloader runs first. If
                    // the setup already exists, it runs directly.
                    if (Directory.Exists(unZipPath))
                    {
                        if (!File.Exists(installFileFullName))
                        {
                            isNew = true;
                        }
                        else
                        {
                            isExistNotNew = true;
                        }
                    }
                    else
                    {
                        isNew = true;
                    }

                    if (isNew)
                    {
                        // The three paths are Base64-encoded, and the booleans are appended as the
                        // text "False" and "True".
                        StringBuilder oParams = new StringBuilder();
                        oParams.Append(" -dl ");
                        oParams.Append(Base64Helper.EncodeBase64(zipPath));

                        // The temp EsClient folder is created before the downloader starts, so it
                        // already exists when the downloader runs.
                        string downloadFile = Path.Combine(Path.GetTempPath(), ESCLIENT);
                        if (!Directory.Exists(downloadFile))
                        {
                            Directory.CreateDirectory(downloadFile);
                        }
                        oParams.Append(" -df ");
                        oParams.Append(Base64Helper.EncodeBase64(downloadFile));

                        oParams.Append(" -uf ");
                        oParams.Append(Base64Helper.EncodeBase64(unZipPath));
                        oParams.Append(" -ie ");
                        oParams.Append(false);

                        oParams.Append(" -bg ");
                        oParams.Append(true);

                        oParams.Append(" -fn ");
                        oParams.Append("Esclient");

                        string op = Path.Combine(FindDownLoadEXEPath(), DOWNLOAD_EXE);
                        // If no downloader is found, nothing runs, no message appears and neither
                        // event is raised.
                        if (File.Exists(op))
                        {
                            LogHelper.OperationLog(LOG_NAME, op + " " + oParams.ToString());
                            // The calling thread waits here until the downloader exits.
                            OpenProcess(op, oParams.ToString(), out exitCode, out errorMsg);
                            // A failed download does not stop the method. If the setup file exists
                            // afterwards it still runs, so InstallFail and then InstallSuccess can
                            // both be raised.
                            if (exitCode != 0)
                            {
                                ScpMessageBox.Show(TryFindResource("DownloadFail") as string, MessageBoxImage.Error);
                                InstallFail?.Invoke(this, EventArgs.Empty);
                            }
                            if (File.Exists(installFileFullName))
                            {
                                isExistNotNew = true;
                            }
                        }
                    }

                    if (isExistNotNew)
                    {
                        exitCode = -1;
                        // Because the arguments are empty, the setup starts with no arguments, not
                        // even the session-key prefix.
                        OpenProcess(installFileFullName, "", out exitCode, out errorMsg);
                        if (exitCode != 0)
                        {
                            // If the setup ran and exited non-zero, errorMsg is "", so the box
                            // shows empty text.
                            ScpMessageBox.Show(errorMsg, MessageBoxImage.Error);
                            InstallFail?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            InstallSuccess?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged here, and neither event is raised.
                LogHelper.ExceptionLog(LOG_NAME, "Download Esclient error.", ex);
            }
        }

        /// <summary>
        /// Starts the program, waits for it to exit and reports its exit code. Any exception from
        /// starting or waiting becomes exitCode -1, with the exception message in errorMsg.
        /// </summary>
        private void OpenProcess(string exeName, string args, out int exitCode, out string errorMsg)
        {
            try
            {
                ProcessStartInfo output = new ProcessStartInfo(exeName);

                if (!string.IsNullOrEmpty(args))
                {
                    // The session key is added only when there are other arguments.
                    output.Arguments = "-sessionKey scp_session_zentelix " + args;
                }

                Process process = Process.Start(output);

                process.WaitForExit();

                exitCode = process.ExitCode;

                errorMsg = "";
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                exitCode = -1;
            }
        }
    }
}
