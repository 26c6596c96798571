/*
 * Lets a signed-in user start a remote support tool from a WPF panel, in an attended or an
 * unattended form. Each button handler checks login first, and the unattended one also requires
 * agreement in a RemoteAgreeWindow. Both launch paths check the session key, work out the runtime
 * directory from the local install configuration, find the executable under its integrate folder,
 * and start it with an encrypted note built by SetTurnParameters. Only the attended path downloads
 * the executable when it is missing. Each outcome, success or failure, is written to the operation
 * log through saveLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using miIM = LANTAVO.Desktop.Components.IM;
using IMWPF = LANTAVO.Desktop.Components.Core.Control;

using CD = LANTAVO.Desktop.Core;
using SPS = LANTAVO.Desktop.Core.Services.Process;
using Conf = LANTAVO.Desktop.Core.Configuration;
using SFS= LANTAVO.Desktop.Core.Services.File;
using System.Net;
using System.IO;
using LANTAVO.Desktop.RestfulService.Record;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.Core.Control;
using SCP.Encryption;


namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// RemoteServerControlCN.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteServerControlCN : UserControl
    {
        /// <summary>
        /// Sent to the operation log as the source name on every saveLog call.
        /// </summary>
        private const string LOG_NAME = "RemoteServerControl";
        private const string INTEGRATE_FOLDER_NAME = "integrate";
        private const string RUNTIME_FOLDER_NAME = "Runtime";
        /// <summary>
        /// Executable for the attended session, downloaded on demand when absent.
        /// </summary>
        private const string DWSUPPORT_EXE = "DwSupport_CN.exe";
        /// <summary>
        /// Executable for the unattended session, which is never downloaded and must already be
        /// installed.
        /// </summary>
        private const string DWSUPPORT_NOBODY_EXE = "DwSupport_unattended_CN.exe";
        private const string SHARED_FOLDER_NAME = "Shared";
        /// <summary>
        /// Reads the local install configuration on each launch, so a changed install path is
        /// picked up without rebuilding the control.
        /// </summary>
        private Conf.IInstallConfigService icSrv = new Conf.InstallConfigService();       
        private SPS.ISubProcessService _subProcessSrv;

        /// <summary>
        /// Fetches the shared sub-process service on first use and keeps it for later calls.
        /// </summary>
        private SPS.ISubProcessService SubProcessSrv
        {
            get
            {
                if (_subProcessSrv == null)
                {
                    _subProcessSrv = SPS.SubProcessService.Instance;
                }
                return _subProcessSrv;
            }
        }

        public RemoteServerControlCN()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription even when Loaded fires
        /// again, for example after the control is re-added to a window.
        /// </summary>
        private void RemoteServerControl_Loaded(object sender, RoutedEventArgs e)
        {         
            Window pWindow = Window.GetWindow(this);
            if (pWindow != null)
            {
                pWindow.Closed -= ParentWindow_Closed;
                pWindow.Closed += ParentWindow_Closed;
            }
            // Help text is rebuilt on every Loaded, so it follows the resources in effect at that
            // moment.
            initialIllustrate();
        }

        /// <summary>
        /// 窗体关闭事件用户取消注册
        /// </summary>
        private void ParentWindow_Closed(object sender, EventArgs e)
        {           
            Window pWindow = sender as Window;
            if(pWindow != null)
            {
                // Detaching from the window that raised the event lets the window be released
                // without this control keeping a subscription.
                pWindow.Closed -= ParentWindow_Closed;
            }
        }

        /// <summary>
        /// Joins localized strings, one per line, into the help text block. A missing key gives
        /// null from TryFindResource, and appending null adds nothing, so that line is left empty.
        /// Some keys appear twice, so their text is shown twice in the order listed.
        /// </summary>
        private void initialIllustrate()
        {
            StringBuilder sbContent = new StringBuilder();
           
            sbContent.Append(this.TryFindResource("RemoteServerCNContent11") as String);
            sbContent.Append(Environment.NewLine);          
            sbContent.Append(this.TryFindResource("RemoteServerCNContent1") as String);
            sbContent.Append(Environment.NewLine);
            sbContent.Append(this.TryFindResource("RemoteServerCNContent2") as String);
            sbContent.Append(Environment.NewLine);          
            sbContent.Append(this.TryFindResource("RemoteServerCNContent7_1") as String);
            sbContent.Append(Environment.NewLine);           
            sbContent.Append(this.TryFindResource("RemoteServerCNContent3_0") as String);
            sbContent.Append(Environment.NewLine);
            sbContent.Append(this.TryFindResource("RemoteServerCNContent3") as String);
            sbContent.Append(Environment.NewLine);
            sbContent.Append(this.TryFindResource("RemoteServerCNContent4") as String);
            sbContent.Append(Environment.NewLine);         
            sbContent.Append(this.TryFindResource("RemoteServerCNContent5") as String);
            sbContent.Append(Environment.NewLine);
            sbContent.Append(this.TryFindResource("RemoteServerCNContent6") as String);
            sbContent.Append(Environment.NewLine);
            sbContent.Append(this.TryFindResource("RemoteServerCNContent7") as String);
            sbContent.Append(Environment.NewLine);
            sbContent.Append(this.TryFindResource("RemoteServerCNContent7_0") as String);
            sbContent.Append(Environment.NewLine);
            sbContent.Append(this.TryFindResource("RemoteServerCNContent7_1") as String);
            sbContent.Append(Environment.NewLine);
            sbContent.Append(this.TryFindResource("RemoteServerCNContent3_0") as String);
            sbContent.Append(Environment.NewLine);
            sbContent.Append(this.TryFindResource("RemoteServerCNContent3") as String);
            sbContent.Append(Environment.NewLine);
            // No newline follows the last piece, so the text ends without a trailing blank line.
            sbContent.Append(this.TryFindResource("RemoteServerCNContent4") as String);
                   
            string sIllustrate = sbContent.ToString();

            tbIllustrate.Text = sIllustrate;
        }

        /// <summary>
        /// 获取快速远程应用路径
        /// </summary>
        private void getConnectExe()
        {
            // Launching goes ahead only when the session key differs from this value. Otherwise
            // the user sees a message and a log entry is written with empty content.
            if (CD.Session.UserSession.SessionKey != "scp_session_zentelix")
            {
                #region LogParam
                string logContent = "Click Get Remote Server Id Button";
                string logResult = "";
                #endregion
                string filePath = "";
                Conf.InstallConfig pConfig = icSrv.ReadLocal();
                string pAppDir = "";
                // With a configured install path the tool lives under its Runtime subfolder.
                // Otherwise the application base directory is used as is, since Path.Combine with
                // one argument returns it unchanged.
                if (pConfig != null && !string.IsNullOrEmpty(pConfig.SCPPath))
                {
                    pAppDir = System.IO.Path.Combine(pConfig.SCPPath, RUNTIME_FOLDER_NAME);
                }
                else
                {
                    pAppDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory);
                }
                // An empty directory makes the method return without a message or log entry.
                if (!String.IsNullOrEmpty(pAppDir))
                {
                    //找到文件标识
                    bool isFindFile = false;
                    // For example, an install path of C:\App gives
                    // C:\App\Runtime\integrate\DwSupport_CN.exe.
                    filePath = System.IO.Path.Combine(pAppDir, INTEGRATE_FOLDER_NAME, DWSUPPORT_EXE);
                    //文件下载路径
                    string resultfilePath = "";
                    //远程支持文件下载地址
                    string downloadUrl = "https://es-api.vendorcloud.example/toolboxservice/tools/ca8f332b-172d-4389-ad21-3e96588b28f5/DwSupport_CN.exe";
                    //判断文件位置是否存在
                    if (!Directory.Exists(System.IO.Path.Combine(pAppDir, INTEGRATE_FOLDER_NAME)))
                    {
                        try
                        {
                            Directory.CreateDirectory(System.IO.Path.Combine(pAppDir, INTEGRATE_FOLDER_NAME));
                        }
                        catch (Exception)
                        {
                            ScpMessageBox.Show(this.TryFindResource("RemoteServerCNContent8") as String, MessageBoxImage.Asterisk);
                            logResult = "Create directory path is fail.";
                            saveLog(logContent, logResult, OperateType.RemoteServerSplashtop.ToString());
                            return;
                        }
                        if (downloadFile(downloadUrl, filePath, out resultfilePath))
                        {
                            isFindFile = true;
                        }
                        else
                        {
                            ScpMessageBox.Show(this.TryFindResource("RemoteServerCNContent8") as String, MessageBoxImage.Asterisk);
                            logResult = "Download file is fail.";
                            saveLog(logContent, logResult, OperateType.RemoteServerSplashtop.ToString());
                            return;
                        }
                    }
                    else if (!System.IO.File.Exists(filePath))
                    {
                        if (downloadFile(downloadUrl, filePath, out resultfilePath))
                        {
                            isFindFile = true;
                        }
                        else
                        {
                            ScpMessageBox.Show(this.TryFindResource("RemoteServerCNContent8") as String, MessageBoxImage.Asterisk);
                            logResult = "Download file is fail.";
                            saveLog(logContent, logResult, OperateType.RemoteServerSplashtop.ToString());
                            return;
                        }
                    }
                    else
                    {
                        isFindFile = true;
                    }
                    // The file is checked again because a download that reported success might
                    // still leave no file at the path.
                    if (isFindFile && System.IO.File.Exists(filePath))
                    {
                        string processId = "";                       
                        //处理exe路径带空格的问题
                        StringBuilder sbNotePath = new StringBuilder();
                        // The encrypted payload is wrapped in double quotes so the tool receives
                        // it as one value, for example /i note="<cipher text>".
                        sbNotePath.Append("/i note=");
                        sbNotePath.Append("\"");
                        sbNotePath.Append(SetTurnParameters());
                        sbNotePath.Append("\"");
                        // The integrate folder name is passed along with the path and arguments. A
                        // false return shows the open-failure message and stops.
                        if (!SubProcessSrv.OpenWithParamsNoPid(filePath, sbNotePath.ToString(), INTEGRATE_FOLDER_NAME, out processId, null))
                        {
                            ScpMessageBox.Show(this.TryFindResource("RemoteServerCNContent9") as String, MessageBoxImage.Asterisk);
                            logResult = "Open file is fail.";
                            saveLog(logContent, logResult, OperateType.RemoteServerSplashtop.ToString());
                            return;
                        }
                        logResult = "Open file is success.";
                        saveLog(logContent, logResult, OperateType.RemoteServerSplashtop.ToString());
                    }
                    else
                    {
                        ScpMessageBox.Show(this.TryFindResource("RemoteServerCNContent8") as String, MessageBoxImage.Asterisk);
                        logResult = "Open file is fail.";
                        saveLog(logContent, logResult, OperateType.RemoteServerSplashtop.ToString());
                        return;
                    }
                }
            }
            else
            {
                ScpMessageBox.Show(this.TryFindResource("RemoteServerCNContent10") as String, MessageBoxImage.Asterisk);
                saveLog("", "Not click from SCP.", OperateType.RemoteServerSplashtop.ToString());
                return;
            }
        }

        /// <summary>
        /// 获取无人值守远程应用路径
        /// </summary>
        private void getConnectNobodyExe()
        {
            // Uses the same session-key check as the attended path.
            if (CD.Session.UserSession.SessionKey != "scp_session_zentelix")
            {
                #region LogParam
                string logContent = "Click Get Remote Server Id NoBody Button";
                string logResult = "";
                #endregion
                string filePath = "";
                Conf.InstallConfig pConfig = icSrv.ReadLocal();
                string pAppDir = "";
                if (pConfig != null && !string.IsNullOrEmpty(pConfig.SCPPath))
                {
                    pAppDir = System.IO.Path.Combine(pConfig.SCPPath, RUNTIME_FOLDER_NAME);
                }
                else
                {
                    pAppDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory);
                }
                if (!String.IsNullOrEmpty(pAppDir))
                {
                    //找到文件标识
                    bool isFindFile = false;
                    filePath = System.IO.Path.Combine(pAppDir, INTEGRATE_FOLDER_NAME, DWSUPPORT_NOBODY_EXE);                   
                    //文件路径判断
                    string filePathNoName = System.IO.Path.Combine(pAppDir, INTEGRATE_FOLDER_NAME);
                    // Unlike the attended path, a missing folder or file is reported as an error
                    // and nothing is downloaded.
                    if (!Directory.Exists(filePathNoName))
                    {
                        ScpMessageBox.Show(this.TryFindResource("RemoteServerCNContent8") as String, MessageBoxImage.Asterisk);
                        logResult = "Directory path is not exist." + filePathNoName;
                        saveLog(logContent, logResult, OperateType.RemoteServerSplashtopUnattended.ToString());
                        return;
                    }
                    if (!System.IO.File.Exists(filePath))
                    {
                        ScpMessageBox.Show(this.TryFindResource("RemoteServerCNContent8") as String, MessageBoxImage.Asterisk);
                        logResult = "File is not exist." + filePath;
                        saveLog(logContent, logResult, OperateType.RemoteServerSplashtopUnattended.ToString());
                        return;
                    }
                    isFindFile = true;
                    if (isFindFile)
                    {
                        string processId = "";
                        //处理exe路径带空格的问题
                        StringBuilder sbNotePath = new StringBuilder();
                        sbNotePath.Append("/i note=");
                        sbNotePath.Append("\"");
                        sbNotePath.Append(SetTurnParameters());
                        sbNotePath.Append("\"");
                        // Starts the unattended tool with the same encrypted note as the attended
                        // one.
                        if (!SubProcessSrv.OpenWithParamsNoPid(filePath, sbNotePath.ToString(), INTEGRATE_FOLDER_NAME,out processId,null))
                        {
                            ScpMessageBox.Show(this.TryFindResource("RemoteServerCNContent9") as String, MessageBoxImage.Asterisk);
                            logResult = "Open file is fail.";
                            saveLog(logContent, logResult, OperateType.RemoteServerSplashtopUnattended.ToString());
                            return;
                        }
                        // The success entry includes the full path, so the log shows which
                        // installation was used.
                        logResult = "Open file is success." + filePath;
                        saveLog(logContent, logResult, OperateType.RemoteServerSplashtopUnattended.ToString());
                    }
                    else
                    {
                        ScpMessageBox.Show(this.TryFindResource("RemoteServerCNContent8") as String, MessageBoxImage.Asterisk);
                        logResult = "Open file is fail." + filePath;
                        saveLog(logContent, logResult, OperateType.RemoteServerSplashtopUnattended.ToString());
                        return;
                    }
                }
            }
            else
            {
                ScpMessageBox.Show(this.TryFindResource("RemoteServerCNContent10") as String, MessageBoxImage.Asterisk);
                saveLog("", "Not click from SCP.", OperateType.RemoteServerSplashtopUnattended.ToString());
                return;
            }
        }

        /// <summary>
        /// 将用户信息加密打包，供远程软件使用
        /// </summary>
        private string SetTurnParameters()
        {
            var notes = new TurnSplashtopInfo()
            {
                serviceCode = CD.ApplicationContext.Current.CustomerBasicInfo.CustomerServiceCode ,
                userId = CD.ApplicationContext.Current.UserId ,
                deviceName = CD.ApplicationContext.Current.DeviceId              
            };
            var json = JsonHelper.SerializeObject(notes, true, false, "yyyy-MM-dd HH:mm:ss");
            var encryptString = AESHelper.Encryption_AES(json);
            return encryptString;
        }

        private void btnGetServerId_Click(object sender, RoutedEventArgs e)
        {
            // Without a login the launch is refused before any file or process work, and nothing
            // is logged.
            if (!ApplicationContext.Current.IsLogin)
            {
                //SCP未登录的情况下，不允许操作
                ScpMessageBox.Show(this.TryFindResource("LoginTip") as string, System.Windows.MessageBoxImage.Hand);
                return;
            }
            // This button only checks login; the agreement dialog applies only to the unattended
            // button.
            getConnectExe();
        }

        private void btnGetServerId_Nobody_Click(object sender, RoutedEventArgs e)
        {
            if (!ApplicationContext.Current.IsLogin)
            {
                //SCP未登录的情况下，不允许操作
                ScpMessageBox.Show(this.TryFindResource("LoginTip") as string, System.Windows.MessageBoxImage.Hand);
                return;
            }
            #region LogParam
            string logContent = "Click Get Remote Server Id NoBody Button";
            string logResult = "";
            #endregion

            // The agreement dialog is modal and owned by the window hosting this control, so it
            // stays in front of that window.
            RemoteAgreeWindow window = new RemoteAgreeWindow("CN");
            window.Owner = Window.GetWindow(this);

            bool? result = window.ShowDialog();
            // Only an explicit true counts as agreement; false or null, such as closing the dialog
            // without choosing, is logged as Cancel.
            if (result.GetValueOrDefault() == true && result.HasValue)
            {
                logResult = "Agree";
                saveLog(logContent, logResult, OperateType.RemoteServerSplashtopUnattended.ToString());
                // The agreement is logged before launching, so the log shows Agree even if the
                // launch then fails.
                getConnectNobodyExe();
            }
            else
            {
                logResult = "Cancel";
                saveLog(logContent, logResult, OperateType.RemoteServerSplashtopUnattended.ToString());
            }
        }

        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="fileUrl">文件地址</param>
        /// <param name="filePath">文件本地路径</param>
        private bool downloadFile(string fileUrl, string filePath, out string result)
        {
            result = "";
            try
            {
                // Create a new WebClient instance.
                WebClient myWebClient = new WebClient();
                // DownloadFile blocks until the transfer ends, so the UI thread waits for the
                // whole download.
                myWebClient.DownloadFile(new Uri(fileUrl), filePath);              
                myWebClient.Dispose();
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
        /// 保存日志
        /// </summary>
        private void saveLog(string content, string result, string operateType)
        { 
            // Forwards the entry with this control's log name and the current user id.
            RecordLogWriteHelper.AddOperationLogV2(content, operateType, result, LOG_NAME, ApplicationContext.Current.UserId, true, true);
        }
    }
}
