using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LANTAVO.Desktop.Core.Services.Process
{
    /// <summary>
    /// Starts and tracks child processes of the main process. Each Open variant reports failure
    /// through its bool result and an out error message.
    /// </summary>
    public interface ISubProcessService
    {

        /// <summary>
        /// 在主进程打开子进程
        /// </summary>
        /// <param name="filePath">文件全路径</param>
        bool Open(string filePath,out string errorMsg);

        /// <summary>
        /// 在主进程打开子进程
        /// </summary>
        /// <param name="filePath">文件全路径</param>
        /// <param name="workingFolder">工作目录</param>
        bool Open(string filePath, string workingFolder,out string errorMsg);

        /// <summary>
        /// 在主进程打开子进程,带参数
        /// </summary>
        /// <param name="filePath">文件全路径</param>
        /// <param name="paramsStr">参数</param>
        bool OpenWithParams(string filePath, string paramsStr, out string errorMsg);

        /// <summary>
        /// 在主进程打开子进程,带参数
        /// </summary>
        /// <param name="filePath">文件全路径</param>
        /// <param name="paramsStr">参数</param>
        /// <param name="workingFolder">工作目录</param>
        /// <param name="errorMsg">错误消息</param>
        /// <param name="closedEventHandler"></param>
        bool OpenWithParams(string filePath, string paramsStr, string workingFolder, out string errorMsg, EventHandler closedEventHandler = null);

        /// <summary>
        /// 在主进程打开子进程,带参数,不监控进程，暂用于VNCViewer，因为startviewer会关闭原进程，新打开新进程
        /// </summary>
        /// <param name="filePath">文件全路径</param>
        /// <param name="paramsStr">参数</param>
        /// <param name="workingFolder">工作目录</param>
        /// <param name="errorMessage">错误消息</param>
        /// <param name="closedEventHandler"></param>
        bool OpenWithParamsNoPid(string filePath, string paramsStr, string workingFolder, out string errorMessage,
            EventHandler closedEventHandler = null);


        /// <summary>
        /// 关闭子进程
        /// </summary>
        /// <param name="appName">子进程应用名称</param>
        void Close(string appName);

        /// <summary>
        /// 关闭所有子进程
        /// </summary>
        void CloseAll();

        /// <summary>
        /// Reports whether any child process is held.
        /// </summary>
        bool HaveSubProcess { get; }

        /// <summary>
        /// Try pattern: check the result before using titles.
        /// </summary>
        bool TryGetSubProcessTitle(out IList<string> titles);

        /// <summary>
        /// key picks one child process. On false, the process out value is not to be used.
        /// </summary>
        bool TryGetSubProcessByKey(string key, out System.Diagnostics.Process process);

    }
}
