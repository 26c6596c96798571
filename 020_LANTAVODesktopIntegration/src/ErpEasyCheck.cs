/*
 * Starts EasyCheckStarter.exe from the integrate subfolder of a given base directory and passes it
 * a parameter string, after checking that the file exists. The process is started through a
 * sub-process service that is fetched on first use and then kept in a field.
 */
using System;
using LANTAVO.Desktop.Core.Services.Process;
using LANTAVO.Common;

namespace LANTAVO.Desktop.Integration
{
    /// <summary>
    /// 用于 61 产品调用 gk 易跑分的类
    /// </summary>
    public class ErpEasyCheck
    {
        private const string LOG_NAME = "ErpEasyCheck";
        private const string INTEGRATE_FOLDER_NAME = "integrate";
        private const string DOWNLOAD = "download";
        private const string ErpEasyCheck_EXE = "EasyCheckStarter.exe";

        #region properties

        private ISubProcessService _subProcessSrv;


        /// <summary>
        /// Reads SubProcessService.Instance on first access and returns the cached reference after
        /// that.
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
            // For base directory C:\Prod this builds C:\Prod\integrate\EasyCheckStarter.exe.
            var exeFolder = System.IO.Path.Combine(baseDirectory, INTEGRATE_FOLDER_NAME);
            var filePath = System.IO.Path.Combine(exeFolder, ErpEasyCheck_EXE);

            if (!this.CheckProductCenterConnectorExe(filePath))
            {
                // error is "exe not exist" when the file is missing, whatever OpenWithParams
                // reports when starting fails, and empty on success.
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

        #endregion

    }
}
