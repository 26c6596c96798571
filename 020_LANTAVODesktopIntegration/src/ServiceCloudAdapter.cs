/*
 * Runs a service-cloud adapter executable from the integrate subfolder of a base directory,
 * downloads files into integrate\download, and posts update logs and results to an issue service.
 * Product code 61 or POS selects the CM build of the adapter; any other code selects the standard
 * one. The issue and sub-process services are created or fetched on first use and kept in fields.
 * SaveLog and SaveResult report their outcome only through the log.
 */
using System;
using LANTAVO.Common;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Issue;
using LANTAVO.Desktop.WPF.Utility;

namespace LANTAVO.Desktop.Integration
{
    /// <summary>
    /// 用于60 产品调用serviceccloud
    /// 的类
    /// </summary>
    public class ServiceCloudAdapter
    {
        private const string LOG_NAME = "ServiceCloudAdapter";
        private const string INTEGRATE_FOLDER_NAME = "integrate";
        private const string DOWNLOAD = "download";
        private const string SERVICECLOUDADAPTER_EXE = "ServiceCloudAdapter.exe";
        private const string SERVICECLOUDADAPTER_EXE_CM = "ServiceCloudAdapterCM.exe";

        #region properties

        private IIssueService _issueService;

        /// <summary>
        /// Creates an IssueService on first access and reuses it after that.
        /// </summary>
        private IIssueService IssueService
        {
            get
            {
                if (_issueService == null)
                {
                    _issueService = new IssueService();
                }
                return _issueService;
            }
        }



        private ISubProcessService _subProcessSrv;


        /// <summary>
        /// Fetches SubProcessService.Instance once and keeps the reference.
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
        #endregion

        #region Win32 API Declaration
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "BringWindowToTop", SetLastError = true)]
        static extern bool BringWindowToTop(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ShowWindow", SetLastError = true)]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [System.Runtime.InteropServices.DllImport("USER32.DLL", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        #endregion

        #region private methods

        /// <summary>
        /// 检查对应路径的执行文件是否存在
        /// </summary>
        /// <param name="path">执行文件路径</param>
        /// <returns>是否存在</returns>
        private bool CheckProductCenterConnectorExe(string path)
        {
            // Blank or null paths are refused before the file system is checked.
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            if (System.IO.File.Exists(path))
            {
                return true;
            }

            return false;
        }

        #endregion

        #region public methods
        /// <summary>
        /// 打开对应工作目录下的执行文件
        /// </summary>
        public bool OpenProductCenterConnectorExe(string productCode, string baseDirectory, string param, out string error)
        {
            var exeFolder = System.IO.Path.Combine(baseDirectory, INTEGRATE_FOLDER_NAME);
            // The code is trimmed before comparing, so " 61 " also picks
            // ServiceCloudAdapterCM.exe; the match is case-sensitive, so "pos" does not.
            var filePath = "61".Equals(productCode.Trim()) || "POS".Equals(productCode.Trim()) ?
                           System.IO.Path.Combine(exeFolder, SERVICECLOUDADAPTER_EXE_CM) :
                           System.IO.Path.Combine(exeFolder, SERVICECLOUDADAPTER_EXE);

            if (!this.CheckProductCenterConnectorExe(filePath))
            {
                // error is "exe not exist" when the file is missing, whatever the service reports
                // when starting fails, and empty on success.
                error = "exe not exist";
                return false;
            }
            if (!this.SubProcessSrv.OpenWithParams(filePath, param, out error))
            {
                return false;
            }
            error = "";
            return true;
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="fileUrl">文件地址</param>
        /// <param name="baseDirectory">目录</param>
        /// <param name="fileName">文件名</param>
       public bool DownloadFile(string fileUrl, string baseDirectory, string fileName, out string result)
        {
            result = "";
            try
            {
                // Only an exactly empty string is refused here; other bad URLs fail in the Uri
                // constructor or in the download and end up in the catch block.
                if ("".Equals(fileUrl))
                {
                    result = "fileUrl is empty";
                    LogHelper.ExceptionLog(LOG_NAME, result, "");
                    return false;
                }
             

                // WebClient.DownloadFile needs the target folder to exist, so it is created here
                // when missing.
                if (!System.IO.Directory.Exists(System.IO.Path.Combine(baseDirectory, INTEGRATE_FOLDER_NAME, DOWNLOAD)))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(baseDirectory, INTEGRATE_FOLDER_NAME, DOWNLOAD));
                }
                var localFilePath = System.IO.Path.Combine(baseDirectory, INTEGRATE_FOLDER_NAME, DOWNLOAD, fileName);
                // The folder is normalised and given exactly one trailing separator, so a sibling
                // such as integrate\download2 cannot pass the prefix test.
                var downloadFolder = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDirectory, INTEGRATE_FOLDER_NAME, DOWNLOAD))
                                     .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                                     + System.IO.Path.DirectorySeparatorChar;
                // Rejects names that leave the folder. For example, ..\x.exe resolves to
                // integrate\x.exe, and a rooted name replaces the whole path in Path.Combine, so
                // neither starts with the download folder.
                if (!System.IO.Path.GetFullPath(localFilePath).StartsWith(downloadFolder, StringComparison.OrdinalIgnoreCase))
                {
                    result = "fileName is invalid";
                    LogHelper.ExceptionLog(LOG_NAME, result, fileName);
                    return false;
                }
                // An existing file with the same name is replaced rather than kept.
                if (System.IO.File.Exists(localFilePath))
                {
                    System.IO.File.Delete(localFilePath);

                }

                System.Net.WebClient wc = new System.Net.WebClient();
                wc.DownloadFile(new Uri(fileUrl),localFilePath);
                wc.Dispose();
                // On success, result carries the full local path instead of a message.
                result = localFilePath;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from creating the folder or deleting the old file,
                // ends here with a fixed message and the exception logged.
                result = "file download fail";
                LogHelper.ExceptionLog(LOG_NAME, result, ex);
                return false;
            }
            
        }

        /// <summary>
        /// 保存采集到的日志
        /// </summary>
        /// <param name="isusl">日志model</param>
        /// <param name="issueId">issueId</param>
        /// <param name="userId">userId</param>
        public void SaveLog(IssueSelfUpdateSystemLog isusl, string issueId, string userId, string token)
        {
            new AsyncRequestExecuter<BaseResponseV2>()
             .ConfigureRequest(IssueService.SaveIssueUpdateFileLog(isusl, issueId, userId, token))
             .UseResponseHander((res) =>
             {
                 // Success means a response whose status is 200; any other status logs
                 // statusDescription as the detail.
                 if (res.status == 200)
                 {
                     LogHelper.OperationLog(LOG_NAME, "Save ServiceCloudAdapter Log success");
                     return;
                 }

                 LogHelper.ExceptionLog(LOG_NAME, "Save ServiceCloudAdapter Log fail", res.statusDescription);
             })
             .Error((response) =>
             {
                 LogHelper.ExceptionLog(LOG_NAME, "Save ServiceCloudAdapter Log error", response.ErrorException);
             }).Execute();
        }

        /// <summary>
        /// 执行结果
        /// </summary>
        public void SaveResult(string token, string userId, string issueId, string isusfId, IssueSelfUpdateInfo serviceCloudAdapterInfo)
        {
            // Same handling as SaveLog, for the result record identified by issueId and isusfId.
            new AsyncRequestExecuter<BaseResponseV2>()
             .ConfigureRequest(IssueService.SaveIssueUpdateFileInfo(serviceCloudAdapterInfo, issueId, isusfId, userId, token))
             .UseResponseHander((res) =>
             {
                 if (res.status == 200)
                 {
                     LogHelper.OperationLog(LOG_NAME, "Save ServiceCloudAdapter Result success");
                     return;
                 }

                 LogHelper.ExceptionLog(LOG_NAME, "Save ServiceCloudAdapter Result fail", res.statusDescription);
             })
             .Error((response) =>
             {
                 LogHelper.ExceptionLog(LOG_NAME, "Save ServiceCloudAdapter Result error", response.ErrorException);
             }).Execute();
        }
        
        #endregion

    }
}
