/*
 * Shows instruction text built from localized resource strings and starts one of two support
 * executables from an "integrate" folder under a runtime directory. Both launches pass an
 * AES-encrypted JSON note holding the customer service code, user id and device id. The attended
 * button downloads its executable when it is missing. The unattended button first needs agreement
 * in a dialog and only launches a file that is already on disk. Failures show a resource message
 * box, and outcomes are written to the operation log through saveLog.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using LANTAVO.Desktop.Core.Configuration;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Core.Services.File;
using LANTAVO.Desktop.RestfulService.Record;
using SCP.Encryption;
using LANTAVO.Common;
using System.Text;
using LANTAVO.Desktop.Core;
using System.Net;


namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// RemoteServerControl.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteServerControl : UserControl
    {
        /// <summary>
        /// 日志文件
        /// </summary>
        private const string LOG_NAME = "RemoteServerControl";
        /// <summary>
        /// Folder under the runtime root that holds both executables; it is also passed as the
        /// third argument to OpenWithParamsNoPid.
        /// </summary>
        private const string INTEGRATE_FOLDER_NAME = "integrate";
        private const string RUNTIME_FOLDER_NAME = "Runtime";
        private const string DWSUPPORT_EXE = "DwSupport.exe";
        private const string DWSUPPORT_NOBODY_EXE = "DwSupport_unattended.exe";
        private const string SHARED_FOLDER_NAME = "Shared";
        /// <summary>
        /// Cache behind SubProcessSrv; it stays null until the first launch asks for it.
        /// </summary>
        private ISubProcessService _subProcessSrv;
        /// <summary>
        /// Each launch re-reads the install config through this service, so changes on disk are
        /// picked up without reloading the control.
        /// </summary>
        private IInstallConfigService icSrv = new InstallConfigService();

        public RemoteServerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lazily takes SubProcessService.Instance on first use and returns the cached reference
        /// after that.
        /// </summary>
        private ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is re-added to the
        /// tree, so the handler is removed before being added to keep exactly one subscription per
        /// window.
        /// </summary>
        private void RemoteServerControl_Loaded(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null when the control is not hosted in a Window, and then no
            // Closed handler is attached.
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.Closed -= ParentWindow_Closed;
                window.Closed += ParentWindow_Closed;
            }
            initialIllustrate();
        }

        /// <summary>
        /// Its only work is to detach itself from the closing window.
        /// </summary>
        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            Window window = sender as Window;
            if (window != null)
            {
                window.Closed -= ParentWindow_Closed;
            }
        }
        /// <summary>
        /// Joins the resource strings with newlines; a missing key yields null from the "as string"
        /// cast, and Append(null) adds nothing, which leaves an empty line. Keys
        /// RemoteServerContent3_0, 3 and 4 are appended twice, so those paragraphs appear again at
        /// the end.
        /// </summary>
        private void initialIllustrate()
        {
            var sb = new StringBuilder();
            sb.Append(TryFindResource("RemoteServerContent11") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent1") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent2") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent3_0") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent3") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent4") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent5") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent6") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent7") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent7_0") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent7_1") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent3_0") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent3") as string);
            sb.Append(Environment.NewLine);
            sb.Append(TryFindResource("RemoteServerContent4") as string);

            tbIllustrate.Text = sb.ToString();
        }

        /// <summary>
        /// 打开exe
        /// </summary>
        private void getConnectExe()
        {
            // The launch runs only when the session key differs from this literal; otherwise
            // RemoteServerContent10 is shown and "Not click from SCP." is logged.
            if (UserSession.SessionKey != "scp_session_zentelix")
            {
                string content = "Click Get Remote Server Id Button";
                string result = "";
                string executingDir = "";
                // ReadLocal may return null, and a null config or an empty SCPPath both fall back
                // to the application base directory.
                InstallConfig config = icSrv.ReadLocal();
                string extraPath = "";
                // With SCPPath "D:\App", the executable path becomes
                // "D:\App\Runtime\integrate\DwSupport.exe".
                if (config != null && !string.IsNullOrEmpty(config.SCPPath))
                {
                    extraPath = Path.Combine(config.SCPPath, RUNTIME_FOLDER_NAME);
                }
                else
                {
                    // Path.Combine with a single element returns that element unchanged, so this
                    // is just the base directory, without a Runtime subfolder.
                    extraPath = Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory });
                }
                if (!string.IsNullOrEmpty(extraPath))
                {
                    bool isDownloadSuccess = false;
                    // Holds the full file path of the executable, not a directory.
                    executingDir = Path.Combine(extraPath, INTEGRATE_FOLDER_NAME, DWSUPPORT_EXE);

                    string fileNamePath = "";
                    String fileUrl = "https://downloads.example/toolboxservice/tools/7a2dfc1f-40b4-42eb-ac37-dfc6046171f6/DwSupport.exe";
                    // Three cases: a missing folder is created and the file downloaded; an
                    // existing folder that already has the file uses it; an existing folder
                    // without the file downloads it.
                    if (!Directory.Exists(Path.Combine(extraPath, INTEGRATE_FOLDER_NAME)))
                    {

                        // If the folder cannot be created, RemoteServerContent8 is shown, the
                        // failure is logged and nothing is downloaded.
                        try
                        {
                            //创建指定路径目录
                            Directory.CreateDirectory(Path.Combine(extraPath, INTEGRATE_FOLDER_NAME));
                        }
                        catch (Exception)
                        {
                            //创建指定目录失败
                            ScpMessageBox.Show(TryFindResource("RemoteServerContent8") as string, MessageBoxImage.Asterisk);
                            result = "Create directory path is fail.";
                            saveLog(content, result, OperateType.RemoteServerSplashtop.ToString());
                            return;
                        }
                        // downloadFile turns any exception into false, and this branch then
                        // reports RemoteServerContent8 and returns.
                        if (downloadFile(fileUrl, executingDir, out fileNamePath))
                        {
                            isDownloadSuccess = true;
                        }
                        else
                        {
                            ScpMessageBox.Show(TryFindResource("RemoteServerContent8") as string, MessageBoxImage.Asterisk);
                            result = "Download file is fail.";
                            saveLog(content, result, OperateType.RemoteServerSplashtop.ToString());
                            return;
                        }
                    }
                    else if (File.Exists(executingDir))
                    {
                        isDownloadSuccess = true;
                    }
                    else
                    {
                        if (downloadFile(fileUrl, executingDir, out fileNamePath))
                        {
                            isDownloadSuccess = true;
                        }
                        else
                        {
                            ScpMessageBox.Show(TryFindResource("RemoteServerContent8") as string, MessageBoxImage.Asterisk);
                            result = "Download file is fail.";
                            saveLog(content, result, OperateType.RemoteServerSplashtop.ToString());
                            return;
                        }
                    }

                    // The file's existence on disk is checked again just before launching.
                    if (isDownloadSuccess && File.Exists(executingDir))
                    {
                        string pid = "";
                        //RemoteAgreeControl连接dwsupport.exe
                        var stringBuilder = new StringBuilder();
                        // Builds arguments of the form /i note="<encrypted text>", with the
                        // encrypted text wrapped in literal quotes.
                        stringBuilder.Append($"/i note=");
                        stringBuilder.Append("\"");
                        stringBuilder.Append(SetTurnParameters());
                        stringBuilder.Append("\"");
                        // A false result shows RemoteServerContent9, which is the only place that
                        // resource is used for the attended path.
                        bool isLoadSuccess = SubProcessSrv.OpenWithParamsNoPid(executingDir, stringBuilder.ToString(), INTEGRATE_FOLDER_NAME, out pid);
                        if (!isLoadSuccess)
                        {
                            ScpMessageBox.Show(TryFindResource("RemoteServerContent9") as string, MessageBoxImage.Asterisk);
                            result = "Open file is fail.";
                            saveLog(content, result, OperateType.RemoteServerSplashtop.ToString());
                            return;
                        }
                        result = "Open file is success.";
                        saveLog(content, result, OperateType.RemoteServerSplashtop.ToString());
                        return;
                    }
                    else
                    {
                        ScpMessageBox.Show(TryFindResource("RemoteServerContent8") as string, MessageBoxImage.Asterisk);
                        result = "Open file is fail.";
                        saveLog(content, result, OperateType.RemoteServerSplashtop.ToString());
                        return;
                    }
                }
            }
            else
            {
                // Reached when the session key equals the literal checked above.
                ScpMessageBox.Show(TryFindResource("RemoteServerContent10") as string, MessageBoxImage.Asterisk);
                saveLog("", "Not click from SCP.", OperateType.RemoteServerSplashtop.ToString());
                return;
            }

        }
        /// <summary>
        /// 打开exe  DwSupport_unattended.exe
        /// </summary>
        private void getConnectNobodyExe()
        {
            // Same session-key gate as getConnectExe, but failures are logged under
            // RemoteServerSplashtopUnattended.
            if (UserSession.SessionKey != "scp_session_zentelix")
            {
                string content = "Click Get Remote Server Id NoBody Button";
                string result = "";
                string executingDir = "";
                InstallConfig config = icSrv.ReadLocal();
                string extraPath = "";
                if (config != null && !string.IsNullOrEmpty(config.SCPPath))
                {
                    extraPath = Path.Combine(config.SCPPath, RUNTIME_FOLDER_NAME);
                }
                else
                {
                    extraPath = Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory });
                }
                if (!string.IsNullOrEmpty(extraPath))
                {
                    bool isDownloadSuccess = false;
                    // This path never downloads: both the folder and DwSupport_unattended.exe must
                    // already exist, and each missing piece is logged with its path appended.
                    executingDir = Path.Combine(extraPath, INTEGRATE_FOLDER_NAME, DWSUPPORT_NOBODY_EXE);
                    var exefolder = Path.Combine(extraPath, INTEGRATE_FOLDER_NAME);
                    if (!Directory.Exists(exefolder))
                    {
                        ScpMessageBox.Show(TryFindResource("RemoteServerContent8") as string, MessageBoxImage.Asterisk);
                        result = "Directory path is not exist." + exefolder;
                        saveLog(content, result, OperateType.RemoteServerSplashtopUnattended.ToString());
                        return;
                    }
                    if (!File.Exists(executingDir))
                    {
                        ScpMessageBox.Show(TryFindResource("RemoteServerContent8") as string, MessageBoxImage.Asterisk);
                        result = "File is not exist." + executingDir;
                        saveLog(content, result, OperateType.RemoteServerSplashtopUnattended.ToString());
                        return;
                    }
                    isDownloadSuccess = true;

                    if (isDownloadSuccess)
                    {
                        string pid = "";
                        //RemoteAgreeControl连接DwSupport_unattended.exe
                        var stringBuilder = new StringBuilder();
                        // Same argument format and encrypted note as the attended launch.
                        stringBuilder.Append($"/i note=");
                        stringBuilder.Append("\"");
                        stringBuilder.Append(SetTurnParameters());
                        stringBuilder.Append("\"");
                        bool isLoadSuccess = SubProcessSrv.OpenWithParamsNoPid(executingDir, stringBuilder.ToString(), INTEGRATE_FOLDER_NAME, out pid);

                        if (!isLoadSuccess)
                        {
                            ScpMessageBox.Show(TryFindResource("RemoteServerContent9") as string, MessageBoxImage.Asterisk);
                            result = "Open file is fail.";
                            saveLog(content, result, OperateType.RemoteServerSplashtopUnattended.ToString());
                            return;
                        }
                        // The success log includes the executable path, unlike the attended path.
                        result = "Open file is success." + executingDir;
                        saveLog(content, result, OperateType.RemoteServerSplashtopUnattended.ToString());
                        return;
                    }
                    else
                    {
                        ScpMessageBox.Show(TryFindResource("RemoteServerContent8") as string, MessageBoxImage.Asterisk);
                        result = "Open file is fail." + executingDir;
                        saveLog(content, result, OperateType.RemoteServerSplashtopUnattended.ToString());
                        return;
                    }
                }
            }
            else
            {
                ScpMessageBox.Show(TryFindResource("RemoteServerContent10") as string, MessageBoxImage.Asterisk);
                saveLog("", "Not click from SCP.", OperateType.RemoteServerSplashtopUnattended.ToString());
                return;
            }

        }
        /// <summary>
        /// Copies the service code, user id and device id from ApplicationContext.Current into a
        /// TurnSplashtopInfo, serializes it to JSON and returns the AES-encrypted string. A null
        /// CustomerBasicInfo makes the property access throw NullReferenceException, and nothing
        /// here catches it.
        /// </summary>
        private string SetTurnParameters()
        {
            var stringBuilder = new StringBuilder();
            var paramModel = new TurnSplashtopInfo();
            paramModel.serviceCode = ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode;
            paramModel.userId = ApplicationContext.Current.UserId;
            paramModel.deviceName = ApplicationContext.Current.DeviceId;
            string ss = JsonHelper.SerializeObject(paramModel, true, false, "yyyy-MM-dd HH:mm:ss");
            stringBuilder.Append(AESHelper.Encryption_AES(ss));
            return stringBuilder.ToString();
        }
        /// <summary>
        /// 点击购买绿标用户高级技术支持按钮,并且直接下载安装dwsupport.exe
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetServerId_Click(object sender, RoutedEventArgs e)
        {
            // Only the attended executable is launched here.
            getConnectExe();//这里不连无人值守
        }
        /// <summary>
        /// 点击获取远程无人值守按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetServerId_Nobody_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same content label as getConnectNobodyExe, so the agreement entry and the
            // launch entry share one label in the log.
            string content = "Click Get Remote Server Id NoBody Button";
            string result = "";
            var window = new RemoteAgreeWindow("TW");
            // Setting Owner ties the modal dialog to the host window.
            window.Owner = Window.GetWindow(this);
            var ret = window.ShowDialog();
            // ShowDialog returns bool?; only an explicit true counts as agreement, and false or
            // null is logged as "Cancel" with no launch.
            if (ret.HasValue && ret.Value)
            {
                result = "Agree";
                saveLog(content, result, OperateType.RemoteServerSplashtopUnattended.ToString());
                getConnectNobodyExe();
                return;
            }
            else
            {
                result = "Cancel";
                saveLog(content, result, OperateType.RemoteServerSplashtopUnattended.ToString());
                return;
            }
        }
        /// <summary>
        /// 下载文件方法
        /// </summary>
        /// <param name="fileUrl">远程文件地址</param>
        /// <param name="filePath">本地文件地址</param>
        /// <param name="result">成功失败</param>
        /// <returns></returns>
        private bool downloadFile(string fileUrl, string filePath, out string result)
        {
            result = "";
            try
            {
                WebClient webClient = new WebClient();
                // DownloadFile needs the target folder to exist, which is why getConnectExe
                // creates the integrate folder first; an existing file at that path is
                // overwritten.
                webClient.DownloadFile(new Uri(fileUrl), filePath);
                webClient.Dispose();
                result = filePath;
                return true;
            }
            catch (Exception)
            {
                result = "file download fail";
                return false;
            }
        }

        /// <summary>
        /// 保存操作日志
        /// </summary>
        /// <param name="content">操作内容</param>
        /// <param name="type">操作类型</param>
        private void saveLog(string content, string result, string operateType)
        {
            // Every entry is written under LOG_NAME with the current user id.
            RecordLogWriteHelper.AddOperationLogV2(content, operateType, result, LOG_NAME, ApplicationContext.Current.UserId, true, true);
        }
    }

    /// <summary>
    /// Splashtop json参数
    /// </summary>
    public class TurnSplashtopInfo
    {
        /// <summary>
        /// Filled by SetTurnParameters; these three properties make up the whole JSON note.
        /// </summary>
        public string serviceCode { get; set; }
        public string userId { get; set; }
        public string deviceName { get; set; }
    }
}
